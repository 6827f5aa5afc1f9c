/*
 * Resolved item type: combo rules, needed and excluded items and types as direct references, an
 * unequip fallback, bot equip chances overall and per level, and the items of this type.
 */
using System.Collections.Generic;

public class CustomizationItemType
{
    public int id;
    public string typeTag;
    public CustomizationItemTypeComboCriteria comboCriteria;
    public CustomizationItemData[] neededItems;
    public CustomizationItemData[] excludedItems;
    public CustomizationItemType[] excludedTypes;
    public CustomizationItemData unequipFallback;
    public float botEquipChance;
    public Dictionary<int, float> botEquipChanceByLevel;
    public float botFullRandomChance;
    public Dictionary<int, float> chanceTempChanges;

    public List<CustomizationItemData> itemsWithThisType;
}
