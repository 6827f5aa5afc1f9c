/*
 * Numbers the goal grid columns 0 to 6; Count equals 7, the column total.
 */
namespace Soccer.Goalkeeper
{
	public enum GKCellColumn : int
	{
		_1 = 0,
		_2,
		_3,
		_4,
		_5,
		_6,
		_7,
		Count
	}
}
