/*
 * Holds Inspector-assigned sprites, prefabs and colors for UI screens and hands them out through
 * lookup methods on a Manager singleton, reached elsewhere through Manager<UIData>.Get(). Awake
 * indexes the flag, achievement, ribbon and skill sprite lists into dictionaries keyed by sprite
 * name, so those lookups work only after Awake has run. Most getters fall back to a default asset
 * when a key is missing, while a few return null instead. The tier getters delegate to
 * DynamicImageCacher and the ticket getter to SpecialEventsManager.
 */
using System;
using System.Collections.Generic;
using GameDTO;
using GamePB;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class UIData : Manager<UIData>
{
    /// <summary>
    /// Serializable, so lists of these pairs, a Text label and its translation key, can be edited
    /// in the Inspector.
    /// </summary>
    [System.Serializable]
    public class TextToTranslate
    {
        public Text tfText;
        public string translationId;
    }

    public List<Sprite> emoticons;

    public List<Sprite> hardCurrencyIcons;
    public List<Sprite> softCurrencyIcons;
    public List<GameObject> softCurrencyIconGos;
    public List<GameObject> softCurrencyIconGosNoParticle;
    public List<GameObject> hardCurrencyIconGos;
    public List<GameObject> hardCurrencyIconGosNoParticle;
    [SerializeField]
    public ShopCurrencyIcon[] softCurrencyShopSprite;
    [SerializeField]
    public ShopCurrencyIcon[] hardCurrencyShopSprite;
    public Sprite hardCurrencyBaseIcon;
    public Sprite softCurrencyBaseIcon;
    public GameObject hardCurrencyBaseIconGo;
    public GameObject softCurrencyBaseIconGo;

    /// <summary>
    /// Maps a bundle name to a two-item list, logo then snap; created in Awake and filled by
    /// AddDownloadedTierImages.
    /// </summary>
    Dictionary<string, List<Sprite>> tierImagesMap;
    public List<Sprite> defaultTierLogos;
    public List<Sprite> defaultTierSnaps;
    public List<Color> defaultTierColors;
    public List<Color> careerTierColors;

    public List<BallsManager.UIBallCategoryData> ballsCategorysSpecs;
    public List<Color> ballsLevelColors;
    public Sprite ballDefaultSprite;
    public List<Sprite> timedBagsIcons;
    public Sprite DailySpinSprite;

    [Header("customization")]
    public Sprite SkinIcon;
    public Sprite GlovesIcon;
    public Sprite OutfitIcon;
    public Sprite ShortsIcon;
    public Sprite TshirtIcon;
    public Sprite ShoesIcon;
    public Sprite AddonIcon;
    public Sprite AddonLegIcon;
    public Sprite ArmsIcon;
    public Sprite HairIcon;
    public Sprite StyleIcon;
    public Sprite BeardIcon;
    public Sprite BadgeIcon;
    public Sprite AddOnsTattoosIco;

    public Sprite DefaultAvatarSprite;

    public Sprite CommonBagSprite;
    public Sprite PremiumBagSprite;
    public Sprite VipBagSprite;

    public Sprite CommonBagSpriteBig;
    public Sprite PremiumBagSpriteBig;
    public Sprite VipBagSpriteBig;

    // shop banner ribbon sprite
    public Sprite shopBannerRibbonSprite;

    // Country flags
    public List<Sprite> CountryFlagList;
    public Sprite flagDefaultSprite;
    /// <summary>
    /// Keyed by flag sprite name; built in Awake from CountryFlagList.
    /// </summary>
    Dictionary<string, Sprite> countryFlagDictionary;

    public List<Sprite> SkillsIcons;

    /// <summary>
    /// Keyed by sprite name; null slots of SkillsIcons are left out.
    /// </summary>
    Dictionary<string, Sprite> SkillsIconsMap;
    public Sprite SkillNotFoundIcon;

    public Sprite freeSpinArrow;
    public Sprite premiumSpinArrow;

    public List<Sprite> AchievementsIcons;
    public List<Sprite> AchievementsIconsRibbons;

    Dictionary<string, Sprite> AchievementsIconsMap;
    Dictionary<string, Sprite> AchievementsIconsRibbonMap;

    public Sprite AchiNotFoundIcon;

    public Sprite ticketDefaultIcon;

    public List<Sprite> IngameSpeedArrows;

    void Awake()
    {
        // Runs the base manager's Awake before any lookup map is built.
        base.Awake();
        tierImagesMap = new Dictionary<string, List<Sprite>>();

        countryFlagDictionary = new Dictionary<string, Sprite>();
        int cnt = CountryFlagList.Count;
        for (int i = 0; i < cnt; i++)
        {
            // Each entry's name is read directly, so CountryFlagList must have no null slots, and
            // Add throws ArgumentException when two flags share a name.
            countryFlagDictionary.Add(CountryFlagList[i].name, CountryFlagList[i]);
        }

        AchievementsIconsMap = new Dictionary<string, Sprite>();
        for (int i = 0; i < AchievementsIcons.Count; i++)
        {
            // Null slots are skipped, but two sprites with the same name still make Add throw.
            if (AchievementsIcons[i] != null)
            {
                AchievementsIconsMap.Add(AchievementsIcons[i].name, AchievementsIcons[i]);
            }
        }

        AchievementsIconsRibbonMap = new Dictionary<string, Sprite>();
        for (int i = 0; i < AchievementsIconsRibbons.Count; i++)
        {
            if (AchievementsIconsRibbons[i] != null)
            {
                AchievementsIconsRibbonMap.Add(AchievementsIconsRibbons[i].name, AchievementsIconsRibbons[i]);
            }
        }

        SkillsIconsMap = new Dictionary<string, Sprite>();
        for(int i = 0; i < SkillsIcons.Count; i++)
        {
            if(SkillsIcons[i] != null)
            {
                SkillsIconsMap.Add(SkillsIcons[i].name, SkillsIcons[i]);
            }
        }
    }

    public Sprite GetEmoticon(string name)
    {
        // Starts at 0, so an unmatched name returns the first emoticon; with an empty list the
        // return index throws ArgumentOutOfRangeException.
        int ind = 0;
        for (int i = 0; i < emoticons.Count; i++)
        {
            if (emoticons[i].name == name)
            {
                ind = i;
                break;
            }
        }
        return emoticons[ind];
    }

    /// <summary>
    /// Get the UIBallCategoryData that matches the given cat.
    /// returns the first entry if not found.
    /// </summary>
    public BallsManager.UIBallCategoryData GetBallCategoryData(BallJsonData.BallCategory cat)
    {
        for (int i = 0; i < ballsCategorysSpecs.Count; i++)
        {
            if (ballsCategorysSpecs[i].category == cat)
            {
                return ballsCategorysSpecs[i];
            }
        }
        // An empty list makes this fallback throw ArgumentOutOfRangeException.
        return ballsCategorysSpecs[0];
    }

    public Sprite GetSpecialEventTicketIcon()
    {
        // An active event takes priority. The visible event is checked only when none is active,
        // so an active event without a ticket returns the default even if a visible event has one.
        if (Manager<SpecialEventsManager>.Get().HasActiveEvent())
        {
            var dataResponse = Manager<SpecialEventsManager>.Get().GetEventRamData(
                Manager<SpecialEventsManager>.Get().GetActiveEvent(false).thisEventId);

            // The data reference is tested through its bool conversion before Ticket is read.
            if (dataResponse.data && dataResponse.data.Ticket != null)
            {
                return dataResponse.data.Ticket;
            }
        }
        else if (Manager<SpecialEventsManager>.Get().HasVisibleEvent())
        {
            var visibleDataResponse = Manager<SpecialEventsManager>.Get().GetEventRamData(
                                 Manager<SpecialEventsManager>.Get().GetVisibleEvent().thisEventId);

            if (visibleDataResponse.data && visibleDataResponse.data.Ticket != null)
            {
                return visibleDataResponse.data.Ticket;
            }
        }

        // fallback, no active special event found
        return ticketDefaultIcon;
    }

    public Sprite GetSkillIcon(string strIconName)
    {
        Sprite sp = null;
        if (!string.IsNullOrEmpty(strIconName))
        {
            // TryGetValue leaves sp null on a miss, so an unknown name and an empty name both
            // yield SkillNotFoundIcon.
            SkillsIconsMap.TryGetValue(strIconName, out sp);
        }

        if(sp==null)
        {
            return SkillNotFoundIcon;
        }

        return sp;
    }

    public Sprite GetAchievementIcon(string strIconName)
    {
        Sprite sp = null;
        if (!string.IsNullOrEmpty(strIconName))
        {
            // Same lookup pattern as GetSkillIcon, falling back to AchiNotFoundIcon.
            AchievementsIconsMap.TryGetValue(strIconName, out sp);
        }

        if (sp == null)
        {
            return AchiNotFoundIcon;
        }

        return sp;
    }

    public Sprite GetAchievementIconRibbon(string strName)
    {
        Sprite sp = null;
        if (!string.IsNullOrEmpty(strName))
        {
            AchievementsIconsRibbonMap.TryGetValue(strName, out sp);
        }

        // No fallback here: a missing or empty name returns null, so callers must handle null.
        return sp;
    }

    public Sprite GetCustomizeCategoryIcon(CharacterCustomizationModelSO.EquipmentUICategories cat)
    {
        // Categories outside the three cases keep StyleIcon.
        Sprite sp = StyleIcon;
        switch (cat)
        {
            case CharacterCustomizationModelSO.EquipmentUICategories.style:
            sp = StyleIcon;
            break;
            case CharacterCustomizationModelSO.EquipmentUICategories.outfit:
            sp = OutfitIcon;
            break;
            case CharacterCustomizationModelSO.EquipmentUICategories.addon:
            sp = AddonIcon;
            break;
        }
        return sp;
    }

    public Sprite GetCustomizeIcons(CharacterCustomizationModelSO.EquipmentUIGroups group)
    {
        // Groups that have no case below keep AddonIcon.
        Sprite spIco = AddonIcon;

        switch (group)
        {
            case CharacterCustomizationModelSO.EquipmentUIGroups.gloves:
            spIco = GlovesIcon;
            break;
            case CharacterCustomizationModelSO.EquipmentUIGroups.socks:
            spIco = AddonLegIcon;
            break;
            case CharacterCustomizationModelSO.EquipmentUIGroups.misc:
            spIco = ArmsIcon;
            break;
            case CharacterCustomizationModelSO.EquipmentUIGroups.tattoos:
            spIco = AddOnsTattoosIco;
            break;

            case CharacterCustomizationModelSO.EquipmentUIGroups.shirts:
            spIco = TshirtIcon;
            break;
            case CharacterCustomizationModelSO.EquipmentUIGroups.shoes:
            spIco = ShoesIcon;
            break;
            case CharacterCustomizationModelSO.EquipmentUIGroups.trousers:
            spIco = ShortsIcon;
            break;

            case CharacterCustomizationModelSO.EquipmentUIGroups.beards:
            spIco = BeardIcon;
            break;
            case CharacterCustomizationModelSO.EquipmentUIGroups.hairs:
            spIco = HairIcon;
            break;
            case CharacterCustomizationModelSO.EquipmentUIGroups.skins:
            spIco = SkinIcon;
            break;
            case CharacterCustomizationModelSO.EquipmentUIGroups.badges:
            spIco = BadgeIcon;
            break;
        }
        return spIco;
    }

    public void AddDownloadedTierImages(string imagesBundleName, Sprite logoSprite, Sprite snapSprite)
    {
        // The first registration for a bundle name wins, and later calls with the same name are
        // ignored.
        if (!tierImagesMap.ContainsKey(imagesBundleName))
        {
            List<Sprite> lImages = new List<Sprite>();
            lImages.Add(logoSprite);
            lImages.Add(snapSprite);

            tierImagesMap.Add(imagesBundleName, lImages);
        }
    }

    public Sprite GetTierLogoSprite(TierData tierData)
    {
        // Returns null when no DynamicImageCacher is registered or tierData is null; otherwise
        // returns the cacher's sprite for the logo image name.
        if (Manager<DynamicImageCacher>.Get() != null && tierData != null)
        {
            return Manager<DynamicImageCacher>.Get().GetLoadedSprite(tierData.logoImage);
        }
        else
        {
            return null;
        }
    }

    public Sprite GetTierSnapSprite(TierData tierData)
    {
        // The cacher and tierData are both dereferenced directly, so both must be present.
        return Manager<DynamicImageCacher>.Get().GetLoadedSprite(tierData.backgroundImage);
    }

    public Sprite GetTierSnapSprite(string imageName)
    {
        // Linear search of the built-in snaps by sprite name. The first match wins, and null is
        // returned when nothing matches.
        int cnt = defaultTierSnaps.Count;
        for (int i = 0; i < cnt; i++)
        {
            if (defaultTierSnaps[i].name == imageName)
            {
                return defaultTierSnaps[i];
            }
        }
        return null;
    }

    public Color GetTierTitleColor(TierData tierData)
    {
        return tierData.titleBackgroundColor;
    }

    public Sprite GetTimedBadSprite(BagData.BagCategory cat)
    {
        // A null list gives null. Otherwise index 0 covers every category except timedPremium
        // (index 1) and timedVip (index 2), so those two need a three-entry list.
        if (this.timedBagsIcons == null)
        {
            return null;
        }
        Sprite spBag = timedBagsIcons[0];
        if (cat == BagData.BagCategory.timedPremium)
        {
            spBag = timedBagsIcons[1];
        }
        else if (cat == BagData.BagCategory.timedVip)
        {
            spBag = timedBagsIcons[2];
        }
        return spBag;
    }

    public Sprite GetBagSprite(string productId)
    {
        Sprite spBag = CommonBagSpriteBig;
        // Prefix match: for example, promo_bag_premium_x picks PremiumBagSpriteBig. Premium is
        // tested before vip, any other id keeps the common sprite, and a null id throws.
        if (productId.StartsWith("bag_premium") || productId.StartsWith("promo_bag_premium"))
        {
            spBag = PremiumBagSpriteBig;
        }
        else if (productId.StartsWith("bag_vip") || productId.StartsWith("promo_bag_vip"))
        {
            spBag = VipBagSpriteBig;
        }
        return spBag;
    }

    // Not all countries may be present in the client, so check if the flag exists
    public bool IsCountryFlagDefined(string country)
    {
        // The default string comparer is case-sensitive, so the code must match a flag sprite name
        // exactly.
        return countryFlagDictionary.ContainsKey(country);
    }

    // This function will return the default flag sprite if the given country doesn't exist
    public Sprite GetCountryFlagSprite(string country)
    {
        if (String.IsNullOrEmpty(country))
            return flagDefaultSprite;

        // EN is looked up under the UK key; if no UK sprite exists, EN still gets
        // flagDefaultSprite.
        if (country.Equals("EN"))
            country = "UK";

        if (countryFlagDictionary.ContainsKey(country))
            return countryFlagDictionary[country];

        return flagDefaultSprite;
    }
}
