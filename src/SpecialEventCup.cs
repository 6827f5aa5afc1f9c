/// <summary>
/// Cup tiers ordered None (0), Bronze, Silver, Gold, so a higher tier compares greater.
/// </summary>
[System.Serializable]
public enum SpecialEventCup
{
    None = 0,
    Bronze,
    Silver,
    Gold
}
