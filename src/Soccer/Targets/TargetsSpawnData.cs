/*
 * Spawn grid layout: valid column and row values stored as bytes, plus the cell offset and size
 * stored as shorts.
 */
namespace Soccer.Targets
{
	public struct TargetsSpawnData
	{	
		public byte validColumns;
		public byte validRows;
		
		public short cellOffsetX;
		public short cellOffsetY;
		public short cellsWidth;
		public short cellsHeight;
	}
}
