/// <summary>
/// Rate levels run from None = 0 to Always = 4. Never is an alias of None, so the two compare
/// equal.
/// </summary>
public enum Rate
{
	None = 0,
	LowRate,
	MedRate,
	HighRate,
	Always,
	Never = None
}
