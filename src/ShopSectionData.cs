using System.Collections.Generic;

public class ShopSectionData
{
    public int id;
    public string sectionName;
    public string sectionDescription;
    public string sectionID;
    public string sectionPrefabName;
    public string itemPrefabName;
    public float spaceBelow;
    public float forceSize;
    public List<ProductData> purchases;
}
