namespace Soccer.Targets
{
	public class Bullseye : MovableTargetBase
	{
		bool movesOverCells { get { return moveDistance > 0 || moveYDistance > 0; } }

		public int[] GetCurrentCellColumns()
		{
			return new int[] { (int)cellColumn, movesOverCells ? (int)cellColumn + moveDistance : (int)TargetsSpawnLogic.Column.Count };
		}

		public int[] GetCurrentCellRows()
		{
			return new int[] { (int)cellRow, movesOverCells ? (int)cellRow + moveYDistance : (int)TargetsSpawnLogic.Row.Count };
		}
	}
}
