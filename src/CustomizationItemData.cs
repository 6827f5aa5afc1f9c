/*
 * Resolved form of an item's settings: where the flat record keeps ids, this one holds direct
 * references to the item's type, group and default item, plus the model asset used to show it.
 */
using UnityEngine;

public class CustomizationItemData
{
    public int id;
    public CustomizationItemType type;
    public CustomizationItemGroup group;
    public string tag;
    public CustomizationItemRarity rarity;
    public CustomizationItemData defaultItem;
    public CharacterFilterFlag availableForCharacters;
    public int sortingOrderInUi;
    public float botEquipChanceMultiplier;
    public int minClientVersion;
    public int maxClientVersion;
    public string package;
    public bool foundInBags;
    public bool ownedByDefault;

    public CharacterCustomizationModelSO model;
}
