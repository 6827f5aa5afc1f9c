/*
 * Bot customization rule for a level range and character mask, with tier percentages and item and
 * type restrictions; its methods test whether the rule applies and turn the percentages into
 * bounded probabilities.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomizationBotConfiguration
{
    public int id;
    public int fromLevel;
    public int toLevel;
    public CharacterFilterFlag characterMask;
    public float premiumPercentage;
    public float vipPercentage;
    public bool useOnlyDefaults;
    public float officialKitChance;
    public float randomNumberChance;
    public float overrideFullRandomChance;

    public List<List<int>> forcedItemsConfigurations;
    public List<List<int>> excludedItemsConfigurations;
    public List<string> excludedTypeTags;

    public bool CanBeUsed(CharacterFilterFlag characters, int level)
    {
        // Needs a shared character bit and fromLevel <= level < toLevel, where toLevel 0 or below
        // means no upper bound; e.g. range 5 to 10 accepts 5 through 9 but rejects 10.
        return (characters & characterMask) != 0 && level >= fromLevel && (toLevel <= 0 || level < toLevel);
    }

    public float GetCommonProbability()
    {
        // Common gets what VIP and premium leave of 100, floored at 0: 20 premium and 30 VIP give
        // 50, while 70 and 50 give 0.
        return Mathf.Max(100 - vipPercentage - premiumPercentage, 0f);
    }

    public float GetPremiumProbability()
    {
        return Mathf.Min(Mathf.Max(premiumPercentage, 0f), 100f);
    }

    public float GetVipProbability()
    {
        return Mathf.Min(Mathf.Max(vipPercentage, 0f), 100f);
    }

    public bool CanEquipType(CustomizationItemType type)
    {
        // A null exclusion list allows every type.
        return excludedTypeTags == null || !excludedTypeTags.Contains(type.typeTag);
    }
}
