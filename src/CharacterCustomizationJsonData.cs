/*
 * A flat customization item record of ids, tags, rarity, version bounds and flags;
 * CopyFromTemplate lets one record take over another record's shared settings while keeping its
 * own identity.
 */
using UnityEngine;

public class CharacterCustomizationJsonData
{
    public int id;
    public int typeId;
    public int groupId;
    public string tag;
    public CustomizationItemRarity rarity;
    public int defaultItemId;
    public CharacterFilterFlag availableForCharacters;
    public int characterMask;
    public int sortingOrderInUi;
    public float botEquipChanceMultiplier;
    public int minClientVersion;
    public int maxClientVersion;
    public string package;
    public bool foundInBags;
    public bool ownedByDefault;

    /// <summary>
    /// Copies every field except id and tag, so the record keeps its own identity but takes all
    /// other values from template, overwriting whatever was set before; a null template throws on
    /// the first read.
    /// </summary>
    public void CopyFromTemplate(CharacterCustomizationJsonData template)
    {
        typeId = template.typeId;
        groupId = template.groupId;
        rarity = template.rarity;
        defaultItemId = template.defaultItemId;
        availableForCharacters = template.availableForCharacters;
        characterMask = template.characterMask;
        sortingOrderInUi = template.sortingOrderInUi;
        botEquipChanceMultiplier = template.botEquipChanceMultiplier;
        minClientVersion = template.minClientVersion;
        maxClientVersion = template.maxClientVersion;
        package = template.package;
        foundInBags = template.foundInBags;
        ownedByDefault = template.ownedByDefault;
    }
}
