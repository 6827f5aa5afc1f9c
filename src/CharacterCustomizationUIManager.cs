/*
 * Tracks the customization screen's UI state: which category and which group per category the
 * player last picked, both kept in PlayerPrefs, and how many items flagged new each group or
 * category holds. GetUIEquipGroups maps each category to a fixed list of groups, and the counting
 * and default-group lookups both rely on it. New-item counts come from a group-to-items dictionary
 * that Awake creates empty, and each item's new flag is read from PlayerData.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterCustomizationUIManager : Manager<CharacterCustomizationUIManager>
{
    /// <summary>
    /// Maps each UI group to the items shown in it; a missing key or a null list counts as zero new
    /// items.
    /// </summary>
    private Dictionary<CharacterCustomizationModelSO.EquipmentUIGroups, List<CustomizationItemData>> m_kAllEquipsInUIGroups;

    /// <summary>
    /// Set on the first read so PlayerPrefs is queried once; later reads use the cached category.
    /// </summary>
    private bool m_bLoadedLastSelectedCat;
    private CharacterCustomizationModelSO.EquipmentUICategories m_eLastSelectedUICategory;
    public CharacterCustomizationModelSO.EquipmentUICategories LastSelectedUICategory
    {
        get
        {
            if (!m_bLoadedLastSelectedCat)
            {
                m_bLoadedLastSelectedCat = true;
                // With no stored value the appearance category is the default.
                m_eLastSelectedUICategory = (CharacterCustomizationModelSO.EquipmentUICategories)PlayerPrefs.GetInt("LastSelectedUICategory", (int)CharacterCustomizationModelSO.EquipmentUICategories.appereance);
            }
            return m_eLastSelectedUICategory;
        }
        set
        {
            m_eLastSelectedUICategory = value;
            // The cache and PlayerPrefs are updated together, so later reads and later sessions
            // see the same value.
            PlayerPrefs.SetInt("LastSelectedUICategory", (int)value);
        }
    }

    /// <summary>
    /// Sums the new-item counts of the category's groups, e.g. outfit adds shirts, trousers, shoes
    /// and socks; a category with no groups gives 0.
    /// </summary>
    public int HowManyNewEquipsByUICategories(CharacterCustomizationModelSO.EquipmentUICategories cat)
    {
        int iCount = 0;
        List<CharacterCustomizationModelSO.EquipmentUIGroups> kGroups = GetUIEquipGroups(cat);
        for (int i = 0, icnt = kGroups.Count; i < icnt; i++)
            iCount += HowManyNewEquipsByUISlotGroup(kGroups[i]);
        return iCount;
    }

    public int HowManyNewEquipsByUISlotGroup(CharacterCustomizationModelSO.EquipmentUIGroups eGroup)
    {
        int iCount = 0;
        if (m_kAllEquipsInUIGroups == null)         return 0;
        if (!m_kAllEquipsInUIGroups.ContainsKey(eGroup)) return 0;

        List<CustomizationItemData> kItemPrefabs = m_kAllEquipsInUIGroups[eGroup];
        if (kItemPrefabs == null) return 0;
        for (int i = 0, icnt = kItemPrefabs.Count; i < icnt; i++)
        {
            // An item counts as new only if PlayerData returns product info for its id and that
            // info is flagged new; items with no info are skipped.
            PlayerData.ProductInfo kInfo = PlayerData.Instance.GetProductInfo(kItemPrefabs[i].id);
            if (kInfo != null && kInfo.isNew)  iCount++;
        }

        return iCount;
    }

    private void Awake()
    {
        // Created empty here, so the counting methods can run at once and return 0 for every group
        // until the dictionary is filled.
        m_kAllEquipsInUIGroups = new Dictionary<CharacterCustomizationModelSO.EquipmentUIGroups, List<CustomizationItemData>>();
    }

    public CharacterCustomizationModelSO.EquipmentUIGroups GetLastSelectedUIGroup(CharacterCustomizationModelSO.EquipmentUICategories eCat)
    {
        // The key joins the category's enum name with a fixed suffix, giving one stored group per
        // category, e.g. "outfitLastSelectedUIGroup". The fallback, the category's first group, is
        // computed before the lookup, so for a category outside the three handled in
        // GetUIEquipGroups the list is empty and indexing it throws even when a value is stored.
        CharacterCustomizationModelSO.EquipmentUIGroups eGroup = (CharacterCustomizationModelSO.EquipmentUIGroups)PlayerPrefs.GetInt("" + eCat + "LastSelectedUIGroup", (int)GetUIEquipGroups(eCat)[0]);
        return eGroup;
    }

    public void SetLastSelectedUIGroup(CharacterCustomizationModelSO.EquipmentUICategories eCat, CharacterCustomizationModelSO.EquipmentUIGroups eGroup)
    {
        PlayerPrefs.SetInt("" + eCat + "LastSelectedUIGroup", (int)eGroup);
    }

    public List<CharacterCustomizationModelSO.EquipmentUIGroups> GetUIEquipGroups(CharacterCustomizationModelSO.EquipmentUICategories eCat)
    {
        // Builds a new list on each call holding the category's fixed groups in a set order; any
        // other category yields an empty list.
        List<CharacterCustomizationModelSO.EquipmentUIGroups> kReturn = new List<CharacterCustomizationModelSO.EquipmentUIGroups>();

        if (eCat == CharacterCustomizationModelSO.EquipmentUICategories.outfit)
        {
            kReturn.Add(CharacterCustomizationModelSO.EquipmentUIGroups.shirts);
            kReturn.Add(CharacterCustomizationModelSO.EquipmentUIGroups.trousers);
            kReturn.Add(CharacterCustomizationModelSO.EquipmentUIGroups.shoes);
            kReturn.Add(CharacterCustomizationModelSO.EquipmentUIGroups.socks);
        }
        else if (eCat == CharacterCustomizationModelSO.EquipmentUICategories.appereance)
        {
            kReturn.Add(CharacterCustomizationModelSO.EquipmentUIGroups.skins);
            kReturn.Add(CharacterCustomizationModelSO.EquipmentUIGroups.hairs);
            kReturn.Add(CharacterCustomizationModelSO.EquipmentUIGroups.beards);
        }
        else if (eCat == CharacterCustomizationModelSO.EquipmentUICategories.addon)
        {
            kReturn.Add(CharacterCustomizationModelSO.EquipmentUIGroups.gloves);
            kReturn.Add(CharacterCustomizationModelSO.EquipmentUIGroups.misc);
            kReturn.Add(CharacterCustomizationModelSO.EquipmentUIGroups.tattoos);
            kReturn.Add(CharacterCustomizationModelSO.EquipmentUIGroups.badges);
        }

        return kReturn;
    }
}
