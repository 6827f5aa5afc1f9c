/*
 * Numbers the goal grid rows from Low = 0 up to Top = 3; Count equals 4, the row total.
 */
namespace Soccer.Goalkeeper
{
	public enum GKCellRow : int
	{
		Low = 0,
		Mid,
		High,
		Top,
		Count
	}
}
