/*
 * Pairs a goal grid column and row with the offsets for that cell, as listed in Hitbox.cells.
 */
namespace Soccer.Goalkeeper
{
	[System.Serializable]
	public struct HitboxCell
	{
		public GKCellColumn x;
		public GKCellRow y;
		public CellOffset offsets;
	}
}
