/*
 * Type record that keeps related entries as id arrays; botEquipChance and chanceTempChanges are
 * held as strings, while the resolved type stores them as numbers and level-keyed dictionaries.
 */
using UnityEngine;

public class CustomizationItemTypeJsonData
{
    public int id;
    public string typeTag;
    public CustomizationItemTypeComboCriteria comboCriteria;
    public int[] neededItemsIds;
    public int[] excludedItemsIds;
    public int[] excludedTypesIds;
    public int unequipFallback;
    public string botEquipChance;
    public string chanceTempChanges;
    public float botFullRandomChance;
}
