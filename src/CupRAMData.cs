/// <summary>
/// A RAMData, built from a package name and an optional listener, that also keeps an optional
/// SpecialEventCupSO.
/// </summary>
public class CupRAMData : RAMData
{
	public SpecialEventCupSO scriptableObject;

	public CupRAMData(string packageName,
						ISpecialEventStateListener initialListener = null,
						SpecialEventCupSO scriptableObject = null) : base(packageName, initialListener)
	{
		this.scriptableObject = scriptableObject;
	}
}
