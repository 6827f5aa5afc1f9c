namespace Soccer.Targets
{
	public class Bullseye : MovableTargetBase
	{
		public int[] GetCurrentCellColumns()
		{
			return new int[] { (int)cellColumn, moveDistance > 0 ? (int)cellColumn + moveDistance : (int)TargetsSpawnLogic.Column.Count };
		}

		public int[] GetCurrentCellRows()
		{
			return new int[] { (int)cellRow, moveYDistance > 0 ? (int)cellRow + moveYDistance : (int)TargetsSpawnLogic.Row.Count };
		}
	}
}
