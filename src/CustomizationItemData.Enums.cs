/*
 * Rarity tiers and combination rules for customization items, as plain enums.
 */
using UnityEngine;
using System;

public enum CustomizationItemRarity
{
    common,
    premium,
    vip
}

public enum CustomizationItemTypeComboCriteria
{
    Additive,
    Exclusive,
    Single,
    Multiple
}
