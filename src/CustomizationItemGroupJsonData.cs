/// <summary>
/// Group record keyed by id; defaultItemId is nullable, so no default may be set.
/// </summary>
public class CustomizationItemGroupJsonData
{
    public int id;
    public string groupTag;
    public string categoryTag;
    public int? defaultItemId;
}
