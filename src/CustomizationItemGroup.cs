/*
 * Groups items under a UI group and category, keeping both the text tags and the enum values, plus
 * a default item and the member list.
 */
using System.Collections.Generic;

public class CustomizationItemGroup
{
    public int id;
    public string groupTag;
    public CharacterCustomizationModelSO.EquipmentUIGroups group;
    public string categoryTag;
    public CharacterCustomizationModelSO.EquipmentUICategories category;
    public CustomizationItemData defaultItem;
    public List<CustomizationItemData> itemsInThisGroup;
}
