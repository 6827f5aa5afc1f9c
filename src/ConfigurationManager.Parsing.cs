/*
 * Turns the raw configuration in latestConfiguration into typed game data and hands it to the
 * managers that use it; latestConfiguration maps section names to lists of row dictionaries. Row
 * fields are read through ExtractValue or its two string twins, which unwrap a literal "_value" or
 * resolve a "_key" through latestValueMap. ExtractValue yields the string "none" when nothing is
 * found, and the typed helpers at the end build ints, floats, bools, vectors, colours, arrays,
 * enums and dates on top of it, falling back to defaults. Most Parse methods rebuild a dictionary
 * or list field, while some push results straight into singletons such as the official kits, POM,
 * weather, wall and promotion managers. Several depend on earlier work: client-version filtering
 * reads versionMatrixList, shop sections read productsDictionary, and the customization manager is
 * initialized from ParseCustomizationList's dictionaries.
 */
using UnityEngine;
using System.Collections.Generic;
using Soccer;
using GameDTO;
using System;
using Soccer.Targets;
using UnityEngine.Networking;

public partial class ConfigurationManager : MonoBehaviour
{
    /// <summary>
    /// Builds the four dictionaries that InitializeCharacterCustomizationManager later hands over:
    /// customization items, item types, item groups and bot configurations. Template rows are read
    /// first into a local dictionary so both item passes can receive it by reference. The
    /// "customizationList" section is read without a ContainsKey check, so it must exist, while
    /// templates, badges, types, groups and bot configs are optional and leave their dictionaries
    /// empty when absent. Rows go in with Dictionary.Add, so a repeated id in any section throws.
    /// </summary>
    private void ParseCustomizationList()
    {
        List<object> customizationItemListResult;
        Dictionary<string, CharacterCustomizationJsonData> customItemTemplateDict = new Dictionary<string, CharacterCustomizationJsonData>();

        // Templates are optional; when the section is absent the template dictionary stays empty
        // but is still passed to both item passes.
        if(latestConfiguration.ContainsKey("customizationItemTemplates"))
        {
            customizationItemListResult = latestConfiguration["customizationItemTemplates"] as List<object>;
            ParseCustomizationTemplates(customizationItemListResult, ref customItemTemplateDict);
        }
        // customItemDict is recreated before the regular list is parsed and not again before the
        // badges pass, so badge items land in the same dictionary as regular items.
        customItemDict = new Dictionary<int, CharacterCustomizationJsonData>();
        customizationItemListResult = latestConfiguration["customizationList"] as List<object>;
        ParseCustomizationItemsFromList(customizationItemListResult, ref customItemDict, ref customItemTemplateDict);

        // Badge rows go through the same item parser, the same target dictionary and the same
        // templates as the regular list.
        if (latestConfiguration.ContainsKey("customizationBadgesList"))
        {
            customizationItemListResult = latestConfiguration["customizationBadgesList"] as List<object>;
            ParseCustomizationItemsFromList(customizationItemListResult, ref customItemDict, ref customItemTemplateDict);
        }

        // NEW SYSTEM
        customItemTypeDict = new Dictionary<int, CustomizationItemTypeJsonData>();

        if (latestConfiguration.ContainsKey("customizationItemType"))
        {
            customizationItemListResult = latestConfiguration["customizationItemType"] as List<object>;

            foreach (Dictionary<string, object> obj in customizationItemListResult)
            {
                CustomizationItemTypeJsonData itemTypeData = new CustomizationItemTypeJsonData();

                // The id goes through Convert.ToInt32 directly, so a type row without an id makes
                // it convert the string "none" and throw.
                itemTypeData.id = Convert.ToInt32(ExtractValue("id", obj));
                itemTypeData.typeTag = ExtractValue("typeTag", obj) as string;
                // comboCriteria must name a CustomizationItemTypeComboCriteria member with
                // matching case, since Enum.Parse is used without ignoreCase; a missing field is
                // passed to it as "none".
                itemTypeData.comboCriteria = (CustomizationItemTypeComboCriteria)Enum.Parse(typeof(CustomizationItemTypeComboCriteria), ExtractValue("comboCriteria", obj) as string);
                // Each id list is null when its key is absent, a one-element array when the value
                // is not a string, and a comma split otherwise, as done by
                // extractIntArrayFromDictionary.
                itemTypeData.neededItemsIds = extractIntArrayFromDictionary("neededItemsIds", obj);
                itemTypeData.excludedItemsIds = extractIntArrayFromDictionary("excludedItemsIds", obj);
                itemTypeData.excludedTypesIds = extractIntArrayFromDictionary("excludedTypesIds", obj);
                // The config key read here is "fallBack"; when it is missing or not a number the
                // fallback item is -1.
                itemTypeData.unequipFallback = ExtractIntFromDictionary("fallBack", obj, -1);
                // botEquipChance is kept as text: ToString is applied to whatever ExtractValue
                // returns, so a missing field stores "none" and a number stores its string form.
                itemTypeData.botEquipChance = ExtractValue("botEquipChance", obj).ToString();
                itemTypeData.chanceTempChanges = ExtractValue("chanceTempChanges", obj) as string;
                // botFullRandomChance defaults to 0.4 when the field is missing or does not parse
                // as a float.
                itemTypeData.botFullRandomChance = ExtractFloatFromDictionary("botFullRandomChance", obj, 0.4f);

                customItemTypeDict.Add(itemTypeData.id, itemTypeData);
            }
        }

        // Group rows are keyed by id; defaultItemId is nullable so a group can have no default
        // item.
        cusomItemGroupDict = new Dictionary<int, CustomizationItemGroupJsonData>();

        if (latestConfiguration.ContainsKey("customizationItemGroup"))
        {
            customizationItemListResult = latestConfiguration["customizationItemGroup"] as List<object>;

            foreach (Dictionary<string, object> obj in customizationItemListResult)
            {
                CustomizationItemGroupJsonData itemGroupData = new CustomizationItemGroupJsonData();

                itemGroupData.id = Convert.ToInt32(ExtractValue("id", obj));
                itemGroupData.groupTag = ExtractValue("groupTag", obj) as string;
                itemGroupData.categoryTag = ExtractValue("categoryTag", obj) as string;
                int nullableResult;
                // The value is turned to text and parsed, so "12" gives 12, while a missing field
                // reads as "none", fails TryParse and leaves defaultItemId null.
                if(int.TryParse(ExtractValue("defaultItemId", obj).ToString(), out nullableResult))
                {
                    itemGroupData.defaultItemId = nullableResult;
                }
                else
                {
                    itemGroupData.defaultItemId = null;
                }

                cusomItemGroupDict.Add(itemGroupData.id, itemGroupData);
            }
        }

        // Bot configuration rows, keyed by id, carry a level range, a character filter, several
        // chances, and forced or excluded item sets.
        botConfigurationData = new Dictionary<int, CustomizationBotConfiguration>();

        if (latestConfiguration.ContainsKey("customizationBotConfig"))
        {
            customizationItemListResult = latestConfiguration["customizationBotConfig"] as List<object>;

            foreach (Dictionary<string, object> data in customizationItemListResult)
            {
                CustomizationBotConfiguration newConfig = new CustomizationBotConfiguration();
                newConfig.id = Convert.ToInt32(ExtractValue("id", data));
                newConfig.fromLevel = ExtractIntFromDictionary("fromLevel", data, 0);
                newConfig.toLevel = ExtractIntFromDictionary("toLevel", data, 0);
                // With no "characterMask" key the mask stays CharacterFilterFlag.None.
                CharacterFilterFlag flag = CharacterFilterFlag.None;
                if(data.ContainsKey("characterMask"))
                {
                    string characterMaskString = ExtractValue("characterMask", data) as string;
                    // "all" is matched case-insensitively and selects CharacterFilterFlag.All; any
                    // other text is read as a comma list of member names.
                    if(characterMaskString.ToLower() == "all")
                    {
                        flag = CharacterFilterFlag.All;
                    }
                    else
                    { 
                        // Each trimmed name is parsed case-sensitively and OR-ed into the mask, so
                        // a list of two member names yields their bitwise OR; an unknown name
                        // makes Enum.Parse throw out of the whole parse.
                        string[] characterFilterFlags = characterMaskString.Split(new char[] { ',' });
                        for (int i = 0; i < characterFilterFlags.Length; i++)
                        {
                            string characterFilterFlagString = characterFilterFlags[i].Trim();
                            CharacterFilterFlag characterFilterFlag = (CharacterFilterFlag)Enum.Parse(typeof(CharacterFilterFlag), characterFilterFlagString);
                            flag |= characterFilterFlag;
                        }
                    }
                }
                newConfig.characterMask = flag;
                newConfig.premiumPercentage = ExtractIntFromDictionary("premiumPercentage", data, 0);
                newConfig.vipPercentage = ExtractIntFromDictionary("vipPercentage", data, 0);
                // useOnlyDefaults is an integer flag: 1 or more means true, while 0, a missing
                // field or a non-numeric value means false.
                newConfig.useOnlyDefaults = ExtractIntFromDictionary("useOnlyDefaults", data, 0) > 0;
                newConfig.officialKitChance = ExtractFloatFromDictionary("officialKitChance", data, 0f);
                newConfig.randomNumberChance = ExtractFloatFromDictionary("randomNuberChance", data, 0f);
                // overrideFullRandomChance defaults to -1 when absent or unparseable.
                newConfig.overrideFullRandomChance = ExtractFloatFromDictionary("overrideFullRandomChance", data, -1f);

                // forcedItems holds alternative item sets: '/' separates sets and ',' separates
                // ids inside a set, so "1,2/3" gives [[1,2],[3]]. Ids that do not parse are
                // dropped but their set is still added, so a missing field, read as "none", yields
                // one empty set.
                newConfig.forcedItemsConfigurations = new List<List<int>>();
                string forcedItemsString = ExtractValue("forcedItems", data).ToString();
                if(forcedItemsString != null)
                {
                    string[] forcedItemsConfigurations = forcedItemsString.Split(new char[] { '/' });
                    for (int c = 0; c < forcedItemsConfigurations.Length; c++)
                    {
                        newConfig.forcedItemsConfigurations.Add(new List<int>());
                        string[] forcedItemIds = forcedItemsConfigurations[c].Split(new char[] { ',' });
                        int itemId;
                        for (int i = 0; i < forcedItemIds.Length; i++)
                        {
                            if (int.TryParse(forcedItemIds[i].Trim(), out itemId))
                            {
                                // Ids go into the set added just above, the last one in the outer
                                // list.
                                newConfig.forcedItemsConfigurations[newConfig.forcedItemsConfigurations.Count - 1].Add(itemId);
                            }
                        }
                    }
                }

                // excludedItems uses the same '/' and ',' layout as forcedItems, e.g. "4/5,6"
                // gives [[4],[5,6]], and a missing field also gives one empty set.
                newConfig.excludedItemsConfigurations = new List<List<int>>();
                string excludedItemsString = ExtractValue("excludedItems", data).ToString();
                if(excludedItemsString != null)
                {
                    string[] excludedItemsConfigurations = excludedItemsString.Split(new char[] { '/' });
                    for (int c = 0; c < excludedItemsConfigurations.Length; c++)
                    {
                        newConfig.excludedItemsConfigurations.Add(new List<int>());
                        string[] excludedItemIds = excludedItemsConfigurations[c].Split(new char[] {','});
                        int itemId;
                        for(int i=0; i < excludedItemIds.Length; i++)
                        {
                            if(int.TryParse(excludedItemIds[i].Trim(), out itemId))
                            {
                                newConfig.excludedItemsConfigurations[newConfig.excludedItemsConfigurations.Count - 1].Add(itemId);
                            }
                        }
                    }
                }

                // excludedTypeTags is a comma list of trimmed tags; a missing field arrives as
                // "none" and becomes the single tag "none".
                newConfig.excludedTypeTags = new List<string>();
                string excludedTypeTagsString = ExtractValue("excludedTypeTags", data) as string;
                
                string[] types = excludedTypeTagsString.Split(new char[] { ',' });
                for(int i=0; i < types.Length; i++)
                {
                    newConfig.excludedTypeTags.Add(types[i].Trim());
                }

                // Add throws if two bot configuration rows share an id.
                botConfigurationData.Add(newConfig.id, newConfig);
            }
        }
    }

    /// <summary>
    /// Hands the four customization dictionaries to CharacterCustomizationManager, so
    /// ParseCustomizationList must have run first; nothing happens when Get() does not yield a
    /// manager.
    /// </summary>
    public void InitializeCharacterCustomizationManager()
    {
        if (CharacterCustomizationManager.Get())
        {
            CharacterCustomizationManager.Get().Initialize(customItemDict, customItemTypeDict, cusomItemGroupDict, botConfigurationData);
        }
    }

    /// <summary>
    /// Reads official kit descriptions and per-country kit ordering, starts or skips downloads of
    /// the packages the kits reference, then sets up OfficialKitsManager. Both "officialKits" and
    /// "officialKitsOrdering" are read without a ContainsKey check, so both sections must exist.
    /// </summary>
    private void ParseOfficialKits()
    {
        List<object> officialKitsData = latestConfiguration["officialKits"] as List<object>;
        List<OfficialKitsManager.OfficialKitDescription> officialKitsDescriptions = new List<OfficialKitsManager.OfficialKitDescription>();
        List<string> donwloadableOfficialKitPackageNames = new List<string>();

        foreach (Dictionary<string, object> data in officialKitsData)
        {
            OfficialKitsManager.OfficialKitDescription newKit = new OfficialKitsManager.OfficialKitDescription();
            newKit.id = Convert.ToInt32(ExtractValue("id", data));
            newKit.name = ExtractNullableString("officialKitName", data);
            newKit.packageName = ExtractNullableString("package", data);
            newKit.purchaseId = ExtractNullableString("purchaseId", data);
            // localizedTextsIds and itemIds are null when their key is missing from the row.
            newKit.localizedTextsIds = extractStringArrayFromDictionary("localizedTextsIds", data);
            newKit.itemIds = extractIntArrayFromDictionary("itemIds", data);
            // canBeNew defaults to false; the rewards and client version bounds default to -1 when
            // missing or non-numeric.
            newKit.canBeNew = ExtractBoolFromDictionary("canBeNew", data, false);
            newKit.cashReward = ExtractIntFromDictionary("cashReward", data, -1);
            newKit.coinsReward = ExtractIntFromDictionary("coinsReward", data, -1);
            newKit.minClientVersion = ExtractIntFromDictionary("minClientVersion", data, -1);
            newKit.maxClientVersion = ExtractIntFromDictionary("maxClientVersion", data, -1);
            // Only kits with a real package name take part in downloads; empty names and the
            // literal "none" are skipped.
            if (!string.IsNullOrEmpty(newKit.packageName)
                && !newKit.packageName.Equals("none"))
            {
                // A linear scan keeps the download list free of duplicates, so kits with packages
                // "a", "b", "a" produce the list ["a","b"] and each package is requested once.
                bool pkgExists = false;
                for (int i = 0; i < donwloadableOfficialKitPackageNames.Count; i++)
                {
                    if (donwloadableOfficialKitPackageNames[i].Equals(newKit.packageName))
                    {
                        pkgExists = true;
                        break;
                    }
                }
                if (!pkgExists)
                {
                    donwloadableOfficialKitPackageNames.Add(newKit.packageName);
                }
            }
            officialKitsDescriptions.Add(newKit);
        }

        // Each ordering row pairs a country code with the kit names for that country.
        List<OfficialKitsManager.OfficialKitOrder> officialKitsOrder = new List<OfficialKitsManager.OfficialKitOrder>();
        officialKitsData = latestConfiguration["officialKitsOrdering"] as List<object>;
        foreach (Dictionary<string, object> data in officialKitsData)
        {
            OfficialKitsManager.OfficialKitOrder newKit = new OfficialKitsManager.OfficialKitOrder();
            newKit.countryCode = ExtractNullableString("countryCode", data);
            // Kit names come back trimmed from the comma split; a missing field gives null rather
            // than an empty array.
            newKit.officialKitsNames = extractStringArrayFromDictionary("officialKitNames", data);
            officialKitsOrder.Add(newKit);
        }

        // Downloads are requested only when at least one package was found; otherwise the download
        // manager is told there is nothing new. In both cases OfficialKitsManager is set up
        // afterwards with the full kit list, including kits without packages.
        if (donwloadableOfficialKitPackageNames.Count > 0)
        {
            OfficialKitsDownloadsManager.Get().LoadRequest(donwloadableOfficialKitPackageNames);
        }
        else
        {
            OfficialKitsDownloadsManager.Get().SetNoNewRequests();
        }

        Manager<OfficialKitsManager>.Get().Setup(officialKitsDescriptions, officialKitsOrder);
    }

    /// <summary>
    /// Rebuilds skillList from "skillsList", skipping skills the running client is too old for. The
    /// client version is first mapped to an index in versionMatrixList, so ParseVersionMatrix must
    /// have filled that list before this runs.
    /// </summary>
    private void ParseSkills()
    {
        int clientVersion = this.GetClientVersionId(ServerConnection.CLIENT_VERSION);
        List<object> skillsData = null;


        skillList = new List<Skill>();
        skillsData = latestConfiguration["skillsList"] as List<object>;

        foreach (Dictionary<string, object> data in skillsData)
        {
            int minClietnVersion = 0;
            minClietnVersion = this.ExtractIntFromDictionary("minClientVersion", data, 0);

            // minClientVersion is compared with the matrix index, not the raw client version: with
            // a matrix [100,200,300] and client 250 the index is 1, so a skill with
            // minClientVersion 2 is skipped while 0 or 1 is kept. Zero means no limit.
            if (minClietnVersion > 0 && clientVersion < minClietnVersion)
            {
                continue;
            }

            int id = 0, quantityId = 0;
            SkillTypes type;

            id = this.ExtractIntFromDictionary("id", data, 0);
            quantityId = this.ExtractIntFromDictionary("quantityId", data, 0);
            // type must name a SkillTypes member with matching case; Enum.Parse throws otherwise
            // and aborts the rest of the list.
            type = (SkillTypes)Enum.Parse(typeof(SkillTypes), this.ExtractValue("type", data) as string);

            string maxValuePerLevel, icon, title, desc;
            Color skillColor;

            maxValuePerLevel = this.ExtractValue("maxValuePerLevel", data) as string;
            icon = this.ExtractValue("icon", data) as string;
            title = this.ExtractValue("title", data) as string;
            desc = this.ExtractValue("desc", data) as string;

            // skillColor accepts a comma list of 0–255 components or a hex string, and becomes
            // white when parsing fails.
            skillColor = (Color)ExtractColorFromString("skillColor", data);

			// Extra product info is looked up with the skill id used as the product id.
			OtherProductData opd = GetOtherProductInfoByProductId(id);

			Skill s = new Skill(new SkillData(id, type, maxValuePerLevel, icon, title, desc, skillColor, opd) { QuantityId = quantityId }, 0, 1);
			skillList.Add(s);
        }
    }

    /// <summary>
    /// Returns the field filled by ParseSkills directly, so every caller shares the same list
    /// instance.
    /// </summary>
    public List<Skill> getSkillList()
    {
        return skillList;
    }

    /// <summary>
    /// Rebuilds bagsDictionary from the required "bagsList" section and timedBagsDictionary from
    /// the optional "timedBagsList". Both are keyed by id and Add throws on a repeated id.
    /// </summary>
    private void ParseBagsList()
    {
        bagsDictionary = new Dictionary<int, BagData>();
        List<object> bags = latestConfiguration["bagsList"] as List<object>;

        foreach (Dictionary<string, object> data in bags)
        {
            BagData bData = new BagData();
            bData.id = Convert.ToInt32(ExtractValue("id", data));
            bData.tag = ExtractValue("tag", data) as string;
            // The bag category comes from the "itemsType" field and must name a
            // BagData.BagCategory member exactly.
            bData.category = (BagData.BagCategory)Enum.Parse(typeof(BagData.BagCategory), ExtractValue("itemsType", data) as string);
            bData.ItemNumber = ExtractIntFromDictionary("itemsNumber", data, 0);
            bData.vipCards = ExtractIntFromDictionary("vipCards", data, 0);
            bData.premiumCards = ExtractIntFromDictionary("premiumCards", data, 0);

            bagsDictionary.Add(bData.id, bData);
        }

        // Without "timedBagsList" the timed bag dictionary stays empty rather than null.
        timedBagsDictionary = new Dictionary<int, TimedBagData>();
        if(latestConfiguration.ContainsKey("timedBagsList"))
        {
        bags = latestConfiguration["timedBagsList"] as List<object>;

            foreach (Dictionary<string, object> data in bags)
            {
                TimedBagData bData = new TimedBagData();
                bData.id = Convert.ToInt32(ExtractValue("id", data));
                bData.ItemNumber = ExtractIntFromDictionary("itemsNumber", data, 0);
                // Timed bags read their category from "category", not from "itemsType" as regular
                // bags do.
                bData.setCategory((BagData.BagCategory)Enum.Parse(typeof(BagData.BagCategory), ExtractValue("category", data) as string));
                bData.TimeMax = ParseABTest("time", data, 0);
                bData.OpenPriceType = ExtractValue("priceType", data) as string;
                bData.OpenPricePerTime = ExtractIntFromDictionary("pricePerTime", data, 0);
                bData.TimePerPrice = ExtractIntFromDictionary("timePerPrice", data, 0);
                bData.TierId = ExtractIntFromDictionary("tierId", data, 0);
                // The three prize descriptions are read differently: coins is the value's text
                // ("none" when missing), cards is null when the value is not a string, and cash is
                // parsed as an integer and turned back to text, giving "0" when missing.
                bData.coinsPrizeDesc = ExtractValue("coinsPrizeDesc", data).ToString();
                bData.cardsPrizeDesc = ExtractValue("cardsPrizeDesc", data) as string;
                bData.cashPrizeDesc = ExtractIntFromDictionary("cashPrizeDesc", data, 0).ToString();
                string premiumChance = ExtractValue("canGetPremium", data) as string;
                // Only the exact uppercase string "YES" enables these chances; "yes", "1" or a
                // missing field give false.
                bData.canGetPremium = premiumChance == "YES";
                string vipChance = ExtractValue("canGetVip", data) as string;
                bData.canGetVip = vipChance == "YES";

                timedBagsDictionary.Add(bData.id, bData);
            }
        }
    }

    
    /// <summary>
    /// Exposes the credits section as a flat dictionary: each row replaces the previous one, so the
    /// last row's fields are what remains. Without the section the dictionary is empty.
    /// </summary>
    private void ParseCredits()
    {
        creditsDictionary = new Dictionary<string, object>();
        if (!latestConfiguration.ContainsKey("credits"))
            return;

        List<object> credits = latestConfiguration["credits"] as List<object>;
        foreach (Dictionary<string, object> data in credits)
        {
            creditsDictionary = data as Dictionary<string, object>;
        }
    }


    /// <summary>
    /// Rebuilds videoAdsDatas keyed by ad type, so Add throws when two rows name the same type.
    /// prize, chance, minDay and timeFromLast go through Convert.ToInt32 directly, so a missing one
    /// ("none") throws, while the two A/B-tested fields are passed defaults of false and 20.
    /// </summary>
    private void ParseVideoAds()
    {
        videoAdsDatas = new Dictionary<VideoAdsData.VideoAdsType, VideoAdsData>();
        if (!latestConfiguration.ContainsKey("videoAds"))
            return;

        List<object> videoAds = latestConfiguration["videoAds"] as List<object>;
        foreach (Dictionary<string, object> data in videoAds)
        {
			int id = Convert.ToInt32(ExtractValue("id", data));
            VideoAdsData vad = new VideoAdsData(id);
            vad.Type = (VideoAdsData.VideoAdsType)Enum.Parse(typeof(VideoAdsData.VideoAdsType), ExtractValue("type", data) as string);
            vad.IsEnabled = ParseABTest("enabled", data, false);
            vad.Prize = Convert.ToInt32(ExtractValue("prize", data));
            vad.Chance = Convert.ToInt32(ExtractValue("chance", data));
            vad.DailyMax = ParseABTest("daylyMax", data, 20);
            vad.MinDay = Convert.ToInt32(ExtractValue("minDay", data));
            vad.TimeFromLast = Convert.ToInt32(ExtractValue("timeFromLast", data));

			videoAdsDatas.Add(vad.Type, vad);
        }
    }

    /// <summary>
    /// Builds languageDictionary from language id to a small map with "countryCode", "languageName"
    /// and "languageIcon". When the configuration has no "languageList", eight built-in languages
    /// are used instead.
    /// </summary>
    private void ParseLanguages()
    {
        languageDictionary = new Dictionary<string, Dictionary<string, string>>();
        string languageListKey = "languageList";

        if (latestConfiguration.ContainsKey(languageListKey))
        {
            List<object> languages = latestConfiguration[languageListKey] as List<object>;
            foreach (Dictionary<string, object> data in languages)
            {
                Dictionary<string, string> langData = new Dictionary<string, string>();
                langData.Add("countryCode", ExtractValue("countryCode", data) as string);
                langData.Add("languageName", ExtractValue("languageName", data) as string);
                langData.Add("languageIcon", ExtractValue("languageIcon", data) as string);

                // The outer key is the row's "id" field; a missing id would key the entry as
                // "none", and a second such row would make Add throw.
                languageDictionary.Add(ExtractValue("id", data) as string, langData);
            }
        }
        else
        {
            // FALLBACK: HARDCODING BASIC LANGUAGES

            string language = "en";
            // Each fallback entry uses its two-letter code as both the dictionary key and its
            // countryCode.
            Dictionary<string, string> langData = new Dictionary<string, string>();
            langData.Add("countryCode", language);
            langData.Add("languageName", "English");
            langData.Add("languageIcon", "UK");
            languageDictionary.Add(language, langData);

            language = "de";
            langData = new Dictionary<string, string>();
            langData.Add("countryCode", language);
            langData.Add("languageName", "Deutsch");
            langData.Add("languageIcon", "DE");
            languageDictionary.Add(language, langData);

            language = "es";
            langData = new Dictionary<string, string>();
            langData.Add("countryCode", language);
            langData.Add("languageName", "Español");
            langData.Add("languageIcon", "ES");
            languageDictionary.Add(language, langData);

            language = "fr";
            langData = new Dictionary<string, string>();
            langData.Add("countryCode", language);
            langData.Add("languageName", "Français");
            langData.Add("languageIcon", "FR");
            languageDictionary.Add(language, langData);

            language = "it";
            langData = new Dictionary<string, string>();
            langData.Add("countryCode", language);
            langData.Add("languageName", "Italiano");
            langData.Add("languageIcon", "IT");
            languageDictionary.Add(language, langData);

            language = "pt";
            langData = new Dictionary<string, string>();
            langData.Add("countryCode", language);
            langData.Add("languageName", "Português");
            langData.Add("languageIcon", "PT");
            languageDictionary.Add(language, langData);

            language = "ru";
            langData = new Dictionary<string, string>();
            langData.Add("countryCode", language);
            langData.Add("languageName", "Русский");
            langData.Add("languageIcon", "RU");
            languageDictionary.Add(language, langData);

            language = "tr";
            langData = new Dictionary<string, string>();
            langData.Add("countryCode", language);
            langData.Add("languageName", "Türkçe");
            langData.Add("languageIcon", "TR");
            languageDictionary.Add(language, langData);
        }
    }

    /// <summary>
    /// Rebuilds parsedAchiList from the required "achievementsList" section. Each row yields an
    /// Achievement with per-level ids, objectives and rewards, and the number of rewards follows
    /// the number of prizes.
    /// </summary>
    private void ParseAchievementsList()
    {
        parsedAchiList = new List<Achievement>();
        List<object> achievements = latestConfiguration["achievementsList"] as List<object>;
        foreach (Dictionary<string, object> data in achievements)
        {
            int id = Convert.ToInt32(ExtractValue("id", data));
            // idAndroid and the list fields go through ToString before parsing, so a missing field
            // is parsed from the text "none".
            string[] idAndroid = ParseStringArray(ExtractValue("idAndroid", data).ToString());
            bool hidden = ExtractIntFromDictionary("hidden", data, 0) > 0;
            // actionType is resolved as a type name with Type.GetType, which returns null when the
            // name cannot be resolved; that null is passed on to the Achievement.
            Type actionType = System.Type.GetType(ExtractValue("actionType", data) as string);
            string actionData = ExtractValue("actionData", data) as string;
            bool hasProgressBar = ExtractIntFromDictionary("progressBar", data, 0) > 0;
            string titleTag = ExtractValue("titleTag", data) as string;
            string descTag = ExtractValue("descriptionTag", data) as string;
            int[] levelIds = ParseIntArray(ExtractValue("levelIds", data).ToString());
            int[] levelObjectives = ParseIntArray(ExtractValue("levelObjectives", data).ToString());
            int[] prizes = ParseIntArray(ExtractValue("prizes", data).ToString());
            string[] prizeTypes = ParseStringArray(ExtractValue("prizeTypes", data).ToString());
            // Reward i pairs prizes[i] with prizeTypes[i], and when there are fewer types than
            // prizes the last type is reused: prizes [10,20,30] with types ["cash","coins"] give
            // cash, coins, coins. A type counts as cash when it equals "cash" after trimming and
            // lowercasing.
            Achievement.AchiReward[] rewards = new Achievement.AchiReward[prizes.Length];
            for (int i = 0; i < prizes.Length; i++)
            {
                rewards[i] = new Achievement.AchiReward(prizes[i], prizeTypes[System.Math.Min(i, prizeTypes.Length - 1)].Trim().ToLower().Equals("cash"));
            }
            int order = Convert.ToInt32(ExtractValue("sortingOrder", data));
            int minVersion = this.ExtractIntFromDictionary("minVersion", data, 0);
            int maxVersion = this.ExtractIntFromDictionary("maxVersion", data, 0);
            // Android ids are spread per level, so the resulting array has one slot per entry of
            // levelIds.
            string[] androidIds = ParseAndroidAchievementsIds(idAndroid, levelIds.Length);

            Achievement achi = new Achievement(id, androidIds, hidden, actionType, actionData, hasProgressBar, titleTag, descTag, levelIds, levelObjectives, rewards, order, minVersion, maxVersion);

            parsedAchiList.Add(achi);
        }
    }

    /// <summary>
    /// Spreads Android achievement ids over levels. Each entry is either a bare id, which goes to
    /// level 0, or "level:id". Levels outside 0..numberOfLevels-1 and entries with more than one
    /// colon are dropped, later entries overwrite earlier ones for the same level, and levels
    /// without an entry stay null. For example ["a","2:b"] with three levels gives ["a", null,
    /// "b"].
    /// </summary>
    private static string[] ParseAndroidAchievementsIds(string[] androidIdsByLevel, int numberOfLevels)
    {
        string[] androidIdForLevel = new string[numberOfLevels];

        for (int i = 0; i < androidIdsByLevel.Length; i++)
        {
            if (!string.IsNullOrEmpty(androidIdsByLevel[i]))
            {
                string[] levelAndId = androidIdsByLevel[i].Split(new char[] { ':' });
                int level = -1;
                string id = string.Empty;
                if (levelAndId.Length == 1)
                {
                    level = 0;
                    id = levelAndId[0];
                }
                else if (levelAndId.Length == 2)
                {
                    // When the level part is not a number, TryParse sets level to 0 and id stays
                    // empty, so slot 0 receives an empty string.
                    if (int.TryParse(levelAndId[0], out level))
                    {
                        id = levelAndId[1];
                    }
                }
                if (level >= 0 && level < androidIdForLevel.Length)
                {
                    androidIdForLevel[level] = id;
                }
            }
        }
        return androidIdForLevel;
    }

    private void ParseEquipPacksList()
    {
    }

    /// <summary>
    /// Rebuilds versionMatrixList from each row's "androidVersion", in configuration order.
    /// GetClientVersionId scans this list from the end, so rows are read as ascending versions;
    /// without the section the list is empty and every lookup returns 0.
    /// </summary>
    private void ParseVersionMatrix()
    {
        versionMatrixList = new List<int>();

        if (latestConfiguration.ContainsKey("versionMatrixList"))
        {
            List<object> dataList = latestConfiguration["versionMatrixList"] as List<object>;

            foreach (Dictionary<string, object> data in dataList)
            {
                int ver = 0;
                // A row without "androidVersion" makes Convert.ToInt32 receive "none" and throw.
                ver = Convert.ToInt32(ExtractValue("androidVersion", data));

                versionMatrixList.Add(ver);
            }
        }
    }

    /// <summary>
    /// Builds shopSectionsList for sections the client version index allows, then attaches each
    /// product from productsDictionary to the section named by its shopSection, so
    /// productsDictionary must already be filled. When "shopSections" is missing the method only
    /// logs a warning and returns, leaving shopSectionsList as it was.
    /// </summary>
    private void ParseShopSections()
    {
        if (!latestConfiguration.ContainsKey("shopSections"))
        {
            Debug.LogWarning("Didn't export shop sections in config!");
            return;
        }

        shopSectionsList = new List<ShopSectionData>();
        Dictionary<string, ShopSectionData> dict = new Dictionary<string, ShopSectionData>();

        int clientVersion = this.GetClientVersionId(ServerConnection.CLIENT_VERSION);

        List<object> listOfShopSections = latestConfiguration["shopSections"] as List<object>;
        foreach(Dictionary<string, object> data in listOfShopSections)
        {
            int minClientVersion = this.ExtractIntFromDictionary("minClientVersion", data, 0);
            // Both bounds are matrix indexes as returned by GetClientVersionId; a missing minimum
            // means 0 and a missing maximum means int.MaxValue, so a section with neither is never
            // filtered out.
            int maxClientVersion = this.ExtractIntFromDictionary("maxClientVersion", data, int.MaxValue);

            if (clientVersion > maxClientVersion || clientVersion < minClientVersion)
            {
                continue;
            }

            ShopSectionData shopSectionData = new ShopSectionData();
            shopSectionData.id = this.ExtractIntFromDictionary("id", data, 0);
            shopSectionData.sectionName = ExtractValue("sectionName", data) as string;
            shopSectionData.sectionDescription = ExtractValue("sectionDescription", data) as string;
            shopSectionData.sectionID = ExtractValue("sectionID", data) as string;
            shopSectionData.sectionPrefabName = ExtractValue("sectionPrefabName", data) as string;
            shopSectionData.itemPrefabName = ExtractValue("itemPrefabName", data) as string;
            shopSectionData.spaceBelow = ExtractFloatFromDictionary("spaceBelow", data, 0f);
            // forceSize defaults to 400 and spaceBelow to 0 when missing.
            shopSectionData.forceSize = ExtractFloatFromDictionary("forceSize", data, 400f);
            shopSectionData.purchases = new List<ProductData>();
            this.shopSectionsList.Add(shopSectionData);

            // sectionID is the lookup key for products below; two admitted sections with the same
            // sectionID make Add throw.
            dict.Add(shopSectionData.sectionID, shopSectionData);
        }

        // second step, add the purchases to the section
        foreach (var item in this.productsDictionary.Values)
        {
            if (!string.IsNullOrEmpty(item.shopSection))
            {
                ShopSectionData shopSection = null;

                // Products naming a section that was filtered out or never configured are skipped,
                // and products with no section are ignored above.
                if (!dict.TryGetValue(item.shopSection, out shopSection))
                {
                    continue;
                }

                shopSection.purchases.Add(item);
            }
        }
    }

    /// <summary>
    /// Maps a raw client version to an index in versionMatrixList: the highest index whose entry is
    /// not above versionId. With [100,200,300], 250 gives 1, 300 gives 2 and 50 gives 0; an empty
    /// list also gives 0, so a version below the first entry and one matching it give the same
    /// index.
    /// </summary>
    public int GetClientVersionId(int versionId)
    {
        int count = versionMatrixList.Count;

        for (int i = count - 1; i >= 0; i--)
        {
            if (versionId >= versionMatrixList[i])
            {
                return i;
            }
        }

        return 0;
    }

    /// <summary>
    /// Rebuilds incrementalPriceDatas as product id, then A/B group name, then a list of price
    /// brackets. Only "price" objects whose "name" ends with the fixed suffix are used; every other
    /// key in such an object is a group name whose value is that group's price for this row's
    /// bracket. Rows add to the lists in configuration order, which GetIncrementalPriceData scans
    /// as ascending brackets.
    /// </summary>
    private void ParseIncrementalPrices()
    {
        incrementalPriceDatas = new Dictionary<int, Dictionary<string, List<IncrementalPriceData>>>();

        string incrementalPricesKey = "incrementalPrices";
        if (latestConfiguration.ContainsKey(incrementalPricesKey))
        {
            List<object> incrementalPricesList = latestConfiguration[incrementalPricesKey] as List<object>;
            foreach (Dictionary<string, object> data in incrementalPricesList)
            {
                int productId = Convert.ToInt32(ExtractValue("productId", data));
                Dictionary<string, object> incremental = ExtractValue("price", data) as Dictionary<string, object>;
                Dictionary<string, object> previousPrice = ExtractValue("previousPrice", data) as Dictionary<string, object>;

                // Once a price object exists its "name" entry must be present, because EndsWith is
                // called on it directly.
                if(incremental != null && (incremental["name"] as string).EndsWith("incremental_price-bag_common"))
                {
                    foreach(KeyValuePair<string, object> price in incremental)
                    {
                        // The "name" entry is the marker checked above, not a group, so it is not
                        // stored as a price.
                        if(price.Key.Equals("name"))
                            continue;

                        // The inner dictionary and list are created the first time a product or
                        // group is seen, so later rows append to them.
                        if (!incrementalPriceDatas.ContainsKey(productId))
                        {
                            incrementalPriceDatas.Add(productId, new Dictionary<string, List<IncrementalPriceData>>());
                        }

                        if (!incrementalPriceDatas[productId].ContainsKey(price.Key))
                        {
                            incrementalPriceDatas[productId].Add(price.Key, new List<IncrementalPriceData>());
                        }

                        IncrementalPriceData ipd = new IncrementalPriceData();
                        ipd.bracket = (uint)System.Convert.ToInt32(ExtractValue("bracket", data));
                        ipd.price = (uint)System.Convert.ToInt32(price.Value);
                        // Only the exact string "cash" selects hard currency; anything else,
                        // including a missing field, selects soft currency.
                        ipd.currency = ((ExtractValue("currency", data) as string) == "cash") ? CostData.CurrencyType.HardCurrency : CostData.CurrencyType.SoftCurrency;

                        // Previous price and free percentage are set only when the previous-price
                        // object carries the same suffix and has a value for this group; otherwise
                        // they keep the values of a new IncrementalPriceData.
                        if (previousPrice != null && (previousPrice["name"] as string).EndsWith("incremental_price-bag_common")
                            && previousPrice.ContainsKey(price.Key))
                        {
                            ipd.previousPrice = (uint)System.Convert.ToInt32(previousPrice[price.Key]);
                            string freePercentageVal = ExtractValue("freePercentage", data) as string;
                            // A freePercentage of "none", which is also what a missing field reads
                            // as, gives 0; any other value is converted to an integer.
                            ipd.freePercentage = (uint)((freePercentageVal != null && freePercentageVal.Equals("none")) ? 0 : System.Convert.ToInt32(ExtractValue("freePercentage", data)));
                        }

                        incrementalPriceDatas[productId][price.Key].Add(ipd);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds targetsDictionary from the required "targetsData" section, keeping rows whose
    /// minClientVersion, a matrix index defaulting to 0, the client reaches. Entries are keyed by
    /// target type, so two admitted rows of the same type make Add throw.
    /// </summary>
    private void ParseTargets()
    {
        targetsDictionary = new Dictionary<TargetType, TargetData>();

        List<object> targets = latestConfiguration["targetsData"] as List<object>;
        int clientVersion = this.GetClientVersionId(ServerConnection.CLIENT_VERSION);

        foreach (Dictionary<string, object> data in targets)
        {
            if (clientVersion >= this.ExtractIntFromDictionary("minClientVersion", data, 0))
            {
                TargetData tData = new TargetData();
                tData.type = (TargetType)Enum.Parse(typeof(TargetType), ExtractValue("targetType", data) as string);
                tData.innerPoints = System.Convert.ToInt32(ExtractValue("innerPoints", data));
                tData.outerPoints = System.Convert.ToInt32(ExtractValue("outerPoints", data));

                targetsDictionary.Add(tData.type, tData);
            }
        }
    }

    /// <summary>
    /// Copies "fakeUserName" from generalDictionary to GiftingManager; does nothing when
    /// generalDictionary has not been loaded or lacks the key.
    /// </summary>
    public void ParseFakeUser()
    {
        if (generalDictionary == null)
            return;

        if (!generalDictionary.ContainsKey("fakeUserName"))
            return;

        GiftingManager.Instance.fakeUserName = ExtractValue("fakeUserName", generalDictionary) as string;
    }

    /// <summary>
    /// Fills WeatherManager's static name-fallback map from "weatherFallbacks". The map is created
    /// only once and never cleared here, so on a later call existing mappings are kept and only new
    /// names are added.
    /// </summary>
    public void ParseWeatherFallbacks()
    {
        if (!latestConfiguration.ContainsKey("weatherFallbacks"))
            return;

        List<object> weatherFallbacksList = latestConfiguration["weatherFallbacks"] as List<object>;

        if(WeatherManager.weatherNameFallbacks == null)
        {
            WeatherManager.weatherNameFallbacks = new Dictionary<string, string>();
        }

        foreach (Dictionary<string, object> data in weatherFallbacksList)
        {
            string original = ExtractValue("original", data) as string;
            string fallback = ExtractValue("fallback", data) as string;

            // Rows with an empty original or fallback name are ignored.
            if (!string.IsNullOrEmpty(original) && !string.IsNullOrEmpty(fallback))
            {
                // Both names go through the Capitalize extension first, so lookups must use names
                // in that same form.
                original = original.Capitalize();
                fallback = fallback.Capitalize();

                // The first mapping for a name wins; later rows for the same name are ignored.
                if (!WeatherManager.weatherNameFallbacks.ContainsKey(original))
                {
                    WeatherManager.weatherNameFallbacks.Add(original, fallback);
                }
            }
        }
    }
    
    /// <summary>
    /// Processes a data object from the server
    /// and adds any countries from the configuration which currently
    /// have no entry in the winnings leaderboard.
    /// This ensures that all countries are listed in the winnings leaderboard.
    /// </summary>
    /// <returns>The complete list of countries.</returns>
    /// <param name="data">The object containing the seasonal winnings leaderboard and user data.</param>
    public List<soccer.leaderboard_country_entry> GetSeasonalCountryLeaderboard(soccer.seasonal_leaderboard_response data, out soccer.leaderboard_country_entry userCountry, out int realPlayerCountryRank)
    {
        // The country list is parsed on first use and then reused until
        // ParseSeasonalCountryLeaderboard runs again.
        if(seasonalCountryLeaderboard == null)
        {
            ParseSeasonalCountryLeaderboard();
        }
        
        // The server's own list is extended in place and returned, so data.country_leaderboard
        // itself gains the added entries.
        List<soccer.leaderboard_country_entry> countryEntries = data.country_leaderboard;
        HashSet<string> countryCodes = new HashSet<string>();
        realPlayerCountryRank = 0;
        userCountry = null;
        
        // userCountry follows the country of data.user_leaderboard, while realPlayerCountryRank
        // follows the local player's country from PlayerData; the two can differ.
        foreach(soccer.leaderboard_country_entry countryEntry in countryEntries)
        {
            countryCodes.Add(countryEntry.country_code);
            if(data.user_leaderboard != null && countryEntry.country_code == data.user_leaderboard.country_code)
            {
                userCountry = countryEntry;
            }
            if(countryEntry.country_code == PlayerData.Instance.userData.country_code)
            {
                realPlayerCountryRank = (int)countryEntry.rank;
            }
        }
        
        foreach(string country in seasonalCountryLeaderboard)
        {
            if(!countryCodes.Contains(country))
            {
                soccer.leaderboard_country_entry country_entry = new soccer.leaderboard_country_entry();
                country_entry.country_code = country;
                country_entry.winnings = 0UL;
                // Added entries get zero winnings and ranks that continue after the codes already
                // seen: with three server entries the first missing country gets rank 4 and the
                // next gets 5.
                country_entry.rank = (uint)(countryCodes.Count + 1);
                countryCodes.Add(country);
                countryEntries.Add(country_entry);
                if(data.user_leaderboard != null && country_entry.country_code == data.user_leaderboard.country_code)
                {
                    userCountry = country_entry;
                }
                if(country_entry.country_code == PlayerData.Instance.userData.country_code)
                {
                    realPlayerCountryRank = (int)country_entry.rank;
                }
            }
        }
        
        return countryEntries;
    }

    /// <summary>
    /// Rebuilds seasonalCountryLeaderboard with the country codes of rows whose leaderboardID
    /// equals WclManager's current server scoreboard or "all". A code listed under both is added
    /// twice; GetSeasonalCountryLeaderboard copes because it skips codes it has already seen.
    /// </summary>
    public void ParseSeasonalCountryLeaderboard()
    {
        seasonalCountryLeaderboard = new List<string>();

        if (!latestConfiguration.ContainsKey("seasonalLeaderboardsCountries"))
            return;

        List<object> list = latestConfiguration["seasonalLeaderboardsCountries"] as List<object>;

        foreach (var item in list)
        {
            Dictionary<string, object> entryDictionary = item as Dictionary<string, object>;
            string leaderboardId = ExtractNullableString("leaderboardID", entryDictionary);
            if (leaderboardId == Manager<WclManager>.Get().serverScoreboard || leaderboardId == "all")
            {
                string countryCode = ExtractNullableString("countryCode", entryDictionary);
                seasonalCountryLeaderboard.Add(countryCode);
            }
        }
    }

    /// <summary>
    /// Builds the prize rows for one special event: rows with that event id are grouped by country
    /// rank, and each group holds one amount for players within the top 100 and one for the others.
    /// Returns null when the prize section is missing and an empty list when no row matches the
    /// event.
    /// </summary>
    public List<wcPrizeEntry.wcPrizeEntryData> GetSeasonalLeadeboardPrize(int id)
    {
        List<wcPrizeEntry.wcPrizeEntryData> ret = new List<wcPrizeEntry.wcPrizeEntryData>();
        Dictionary<int, wcPrizeEntry.wcPrizeEntryData> dict = new Dictionary<int, wcPrizeEntry.wcPrizeEntryData>();
        if (!latestConfiguration.ContainsKey("seasonalLeaderboardsPrizes"))
            return null;

        List<object> list = latestConfiguration["seasonalLeaderboardsPrizes"] as List<object>;

        foreach (var item in list)
        {
            Dictionary<string, object> entryDictionary = item as Dictionary<string, object>;
            int eventId = ExtractIntFromDictionary("specialEventId", entryDictionary, -1);
            if (eventId != id) continue;
            int rank = ExtractIntFromDictionary("countryRank", entryDictionary, -1);
            // A missing playerRank reads as -1, which the check below counts as within the top
            // 100.
            int playerRank = ExtractIntFromDictionary("playerRank", entryDictionary, -1);
            string productId = ExtractNullableString("productId", entryDictionary);
            int productAmount = ExtractIntFromDictionary("productAmount", entryDictionary, -1);
            wcPrizeEntry.wcPrizeEntryData data;
            if (dict.ContainsKey(rank))
            {
                data = dict[rank];
                // A later row for the same country rank and player bracket overwrites the earlier
                // amount and cash flag.
                if (playerRank <= 100)
                {
                    data.top100 = productAmount.ToString();
                    data.isTop100Cash = String.Equals(productId, "cash");
                }
                else
                {
                    data.others = productAmount.ToString();
                    data.isOthersCash = String.Equals(productId, "cash");
                }
                // The entry is written back because it was read out of the dictionary; this keeps
                // the change even if wcPrizeEntryData is a value type.
                dict[rank] = data;
            }
            else
            {
                // The first row for a country rank creates the entry with only its own bracket's
                // amount set and an empty string for the other amount.
                if (playerRank <= 100)
                    data = new wcPrizeEntry.wcPrizeEntryData(rank.ToString(), productAmount.ToString(),
                        String.Empty, String.Equals(productId, "cash"), true);
                else
                    data = new wcPrizeEntry.wcPrizeEntryData(rank.ToString(), String.Empty, productAmount.ToString(), true,
                        String.Equals(productId, "cash"));
                dict.Add(rank, data);
            }
        }

        // The returned list follows the dictionary's enumeration order.
        foreach (var item in dict)
        {
            ret.Add(item.Value);
        }
        return ret;
    }

    /// <summary>
    /// Sets up SoccerPom from two sections: "pomRewards" defines one promo per promoId and
    /// "pomProductsList" attaches products to those promos. Both sections must exist or nothing
    /// happens. All promos are built before any product is attached, so a promo row that replaces
    /// an earlier one for the same id loses no products.
    /// </summary>
    public void ParsePom()
    {

        if (!latestConfiguration.ContainsKey("pomRewards") || !latestConfiguration.ContainsKey("pomProductsList"))
            return;

        Dictionary<string, SoccerPom.Promo> pomsDictionary = new Dictionary<string, SoccerPom.Promo>();
        List<object> list = latestConfiguration["pomRewards"] as List<object>;

        foreach (var item in list)
        {
            Dictionary<string, object> entryDictionary = item as Dictionary<string, object>;

            string promoId = ExtractNullableString("promoId", entryDictionary);
            int rewardProductId = Convert.ToInt32(ExtractValue("rewardProductId", entryDictionary));
            int bagCardsCount = Convert.ToInt32(ExtractValue("promoBagCardsCount", entryDictionary));
            string bagCategory = ExtractNullableString("promoBagCategory", entryDictionary);
            string rewardTable = ExtractNullableString("promoRewardTable", entryDictionary);
            string rewardPage = ExtractNullableString("promoRewardPage", entryDictionary);

            // Numeric fields go through Convert.ToInt32 directly, so a missing rewardProductId or
            // promoBagCardsCount throws.
            SoccerPom.Promo promo = new SoccerPom.Promo(promoId, rewardProductId, bagCategory, bagCardsCount, rewardPage,
                rewardTable);
            // A later row with the same promoId replaces the earlier promo.
            if (pomsDictionary.ContainsKey(promoId))
            {
                pomsDictionary[promoId] = promo;
            }
            else
            {
                pomsDictionary.Add(promoId, promo);
            }
        }

        List<object> itemsList = latestConfiguration["pomProductsList"] as List<object>;
        foreach (var item in itemsList)
        {
            Dictionary<string, object> entryDictionary = item as Dictionary<string, object>;

            string promoId = ExtractNullableString("promoId", entryDictionary);
            int productId = Convert.ToInt32(ExtractValue("productId", entryDictionary));
            int needed = Convert.ToInt32(ExtractValue("productNeededQuantity", entryDictionary));
            int multiplier = Convert.ToInt32(ExtractValue("valueMultiplier", entryDictionary));

            // Product rows whose promoId has no promo are skipped.
            if (pomsDictionary.ContainsKey(promoId))
            {
                pomsDictionary[promoId].AddItem(productId, needed, multiplier);
            }
        }

        SoccerPom.Instance.Setup(pomsDictionary);
    }

    /// <summary>
    /// Returns the raw rows of the top-level section named tableName whose promoId equals pomId.
    /// Returns null for a null or unknown table name, and rows without a promoId never match.
    /// </summary>
    public List<object> ParsePomRewardTable(string tableName, string pomId)
    {
        if (tableName == null || !latestConfiguration.ContainsKey(tableName))
            return null;

        List<object> ret = new List<object>();
        List<object> list = latestConfiguration[tableName] as List<object>;

        foreach (var item in list)
        {
            Dictionary<string, object> entryDictionary = item as Dictionary<string, object>;

            string promoId = ExtractNullableString("promoId", entryDictionary);

            if (!String.IsNullOrEmpty(promoId) && promoId == pomId)
                ret.Add(entryDictionary);
        }
        return ret;
    }

    /// <summary>
    /// Groups weather chances by chapter: each row adds one weather type and its probability to its
    /// chapterId's list, with a missing chapterId counting as chapter 0. Returns null without
    /// "weatherCareer".
    /// </summary>
    public Dictionary<int, List<WeatherManager.StadiumWP>> ParseStadiumWeatherConfiguration()
    {
        if (!latestConfiguration.ContainsKey("weatherCareer"))
            return null;

        List<object> list = latestConfiguration["weatherCareer"] as List<object>;

        Dictionary<int, List<WeatherManager.StadiumWP>> dict = new Dictionary<int, List<WeatherManager.StadiumWP>>();
        foreach (var item in list)
        {
            Dictionary<string, object> entryDictionary = item as Dictionary<string, object>;
            int chapterId = ExtractIntFromDictionary("chapterId", entryDictionary, 0);
            int weatherChance = ExtractIntFromDictionary("weatherChance", entryDictionary, 0);
            string weatherType = ExtractValue("weatherType", entryDictionary) as string;

            if (!dict.ContainsKey(chapterId)) dict[chapterId] = new List<WeatherManager.StadiumWP>();
            var stad = new WeatherManager.StadiumWP();
            stad.weatherType = weatherType;
            stad.weatherProbability = weatherChance;
            dict[chapterId].Add(stad);
        }

        return dict;
    }

    /// <summary>
    /// Builds stadium configurations from "stadiumConfig" and, along the way, loads the career
    /// weather table, update interval and minimum weather level into WeatherManager. Without
    /// "stadiumConfig" it returns null before touching WeatherManager.
    /// </summary>
    public List<StadiumPersonalization.StadiumConfiguration> ParseStadiumConfigs()
    {
        if (!latestConfiguration.ContainsKey("stadiumConfig"))
            return null;

        // The career weather table is replaced on every call, and becomes null when
        // "weatherCareer" is missing.
        WeatherManager.Instance.CareeWPS = ParseStadiumWeatherConfiguration();

        List<StadiumPersonalization.StadiumConfiguration> stadiumConfigurations = new List<StadiumPersonalization.StadiumConfiguration>();
        List<object> list = latestConfiguration["stadiumConfig"] as List<object>;

        // The interval defaults to 8 and the minimum level to 4 when generalDictionary lacks them.
        WeatherManager.Instance.CareerUpdateInterval = ExtractFloatFromDictionary("careerWeaterUpdateInterval",
            generalDictionary, 8f);
        WeatherManager.Instance.minLevel = ExtractIntFromDictionary("minLevelForWeather", generalDictionary, 4);

        foreach (var item in list)
        {
            Dictionary<string, object> entryDictionary = item as Dictionary<string, object>;
            StadiumPersonalization.StadiumConfiguration stadiumConfig = new StadiumPersonalization.StadiumConfiguration();
            stadiumConfig.configName = ExtractValue("configName", entryDictionary) as string;
            stadiumConfig.id = ExtractIntFromDictionary("id", entryDictionary);
            stadiumConfig.packageName = ExtractNullableString("package", entryDictionary);
            stadiumConfig.flagTextureId = ExtractValue("flagTextureId", entryDictionary) as string;
            stadiumConfig.bannerTextureId = ExtractValue("bannerTextureId", entryDictionary) as string;
            stadiumConfig.fieldTextureId = ExtractValue("fieldTextureId", entryDictionary) as string;
            stadiumConfig.particleTint = (Color)ExtractColorFromString("bengalaTint", entryDictionary);

            // tintGroups is a comma list of tag names; each tag is also the key of a field in the
            // same row holding up to three comma-separated hex colours. A tag "groupA" whose field
            // is "#FF0000,#00FF00" sets tint1 and tint2. Tags whose field is missing or "none" are
            // skipped.
            string tintGroupsList = ExtractValue("tintGroups", entryDictionary) as string;
            if (!string.IsNullOrEmpty(tintGroupsList))
            {
                var tintGorupsTags = tintGroupsList.Split(new char[] { ',' });

                for (int tintGroup = 0; tintGroup < tintGorupsTags.Length; tintGroup++)
                {
                    string tintGroupTintColorsString = ExtractValue(tintGorupsTags[tintGroup].Trim(), entryDictionary) as string;
                    if (tintGroupTintColorsString != null && !tintGroupTintColorsString.Equals("none"))
                    {

                        StadiumPersonalization.StadiumConfiguration.RGBMaskTintGroup temp = new StadiumPersonalization.StadiumConfiguration.RGBMaskTintGroup()
                        {
                            groupTag = tintGorupsTags[tintGroup].Trim()
                        };

                        var tintGroupColorsElements = tintGroupTintColorsString.Split(new char[] { ',' });

                        // Colours beyond the third are ignored, and a colour with non-hex digits
                        // becomes white through the single-argument ExtractColorFromString.
                        if (tintGroupColorsElements.Length > 0)
                        {
                            temp.tint1 = (UnityEngine.Color)ExtractColorFromString(tintGroupColorsElements[0]);
                        }

                        if (tintGroupColorsElements.Length > 1)
                        {
                            temp.tint2 = (UnityEngine.Color)ExtractColorFromString(tintGroupColorsElements[1]);
                        }

                        if (tintGroupColorsElements.Length > 2)
                        {
                            temp.tint3 = (UnityEngine.Color)ExtractColorFromString(tintGroupColorsElements[2]);
                        }

                        // tintGroups stays null for a stadium with no usable group.
                        if (stadiumConfig.tintGroups == null)
                        {
                            stadiumConfig.tintGroups = new List<StadiumPersonalization.StadiumConfiguration.RGBMaskTintGroup>();
                        }

                        stadiumConfig.tintGroups.Add(temp);
                    }
                }
            }

            // optionalElements defaults to 1, so optional elements are enabled unless the row
            // gives 0 or a negative number.
            stadiumConfig.enableOptionalElements = (ExtractIntFromDictionary("optionalElements", entryDictionary, 1) > 0);

            stadiumConfigurations.Add(stadiumConfig);
        }

        return stadiumConfigurations;
    }

    /// <summary>
    /// Loads wall configurations from the required "wallsConfigurationList" into WallManager. Both
    /// wall lists are reset at the start of every row, so after the loop only the last row's
    /// configurations remain.
    /// </summary>
    public void ParseWalls()
    {
        List<object> list = latestConfiguration["wallsConfigurationList"] as List<object>;

        foreach (var item in list)
        {
            Dictionary<string, object> entryDictionary = item as Dictionary<string, object>;

            // The null checks let parsing proceed when no WallManager exists; the values are then
            // read but not stored.
            if (Manager<Soccer.WallManager>.Get() != null)
            {
                Manager<Soccer.WallManager>.Get().ResetWallConfigTargetRace();
                Manager<Soccer.WallManager>.Get().ResetWallConfigFreeKicks();
            }

            // targetRace and freeKicks are ';'-separated entries; each entry loses its first and
            // last character and the rest is read as a comma list of ints, so "[1,2];[3]" gives
            // [1,2] and [3].
            string list_targetRace_string = ExtractValue("targetRace", entryDictionary) as string;
            string[] tempList_targetRace = list_targetRace_string.Split(new char[] { ';' });
            foreach (var tempItem_targetRace in tempList_targetRace)
            {
                string tempTargetRace = tempItem_targetRace.Substring(1, tempItem_targetRace.Length - 2);
                int[] arrayTaegetRace = extractIntArrayFromString(tempTargetRace);

                if (Manager<Soccer.WallManager>.Get() != null)
                {
                    Manager<Soccer.WallManager>.Get().SetWallConfigTargetRace(arrayTaegetRace);
                }
            }

            string list_freeKicks_String = ExtractValue("freeKicks", entryDictionary) as string;
            string[] tempList_freeKicks = list_freeKicks_String.Split(new char[] { ';' });

            foreach (var tempItem_freeKicks in tempList_freeKicks)
            {
                string tempFreeKicks = tempItem_freeKicks.Substring(1, tempItem_freeKicks.Length - 2);
                int[] arrayFreeKicks = extractIntArrayFromString(tempFreeKicks);

                if (Manager<Soccer.WallManager>.Get() != null)
                {
                    Manager<Soccer.WallManager>.Get().SetWallConfigFreeKicks(arrayFreeKicks);
                }
            }
        }
    }

    /// <summary>
    /// Reads per-promo flags from "promoExtraData" and hands them to SoccerPromotions. hasBubble
    /// and blocksTierPromo default to true, isTimeframePromo and isPomPromo to false.
    /// </summary>
    private void ParsePromoExtraData()
    {
        if (!latestConfiguration.ContainsKey("promoExtraData"))
            return;

        Dictionary<string, PromoExtraData.Info> promoExtraInfo = new Dictionary<string, PromoExtraData.Info>();

        List<object> promoExtraDataList = latestConfiguration["promoExtraData"] as List<object>;

        foreach (var item in promoExtraDataList)
        {
            Dictionary<string, object> promoExtraDataDictionary = item as Dictionary<string, object>;

            string promoId = ExtractNullableString("promoId", promoExtraDataDictionary);
            bool hasBubble = ExtractBoolFromDictionary("hasBubble", promoExtraDataDictionary, true);
            bool blocksTierPromo = ExtractBoolFromDictionary("blocksTierPromo", promoExtraDataDictionary, true);
            bool isTimeframePromo = ExtractBoolFromDictionary("isTimeframePromo", promoExtraDataDictionary, false);
            bool isPomPromo = ExtractBoolFromDictionary("isPomPromo", promoExtraDataDictionary, false);

            // Rows without promoId are skipped; a repeated promoId makes Add throw.
            if (!string.IsNullOrEmpty(promoId))
            {
                promoExtraInfo.Add(promoId, new PromoExtraData.Info(hasBubble, blocksTierPromo, isTimeframePromo, isPomPromo));
            }
        }

        // Setup is skipped when SoccerPromotions has no instance or no row was usable, so previous
        // promo data stays in place.
        if (SoccerPromotions.Instance != null && promoExtraInfo.Count > 0)
        {
            SoccerPromotions.Instance.PromoExtraData.Setup(promoExtraInfo);
        }
    }

    /// <summary>
    /// Central field reader. Each row field is itself a dictionary holding either a literal under
    /// "_value" or a reference under "_key" resolved through latestValueMap. A missing field or an
    /// unresolved reference yields the string "none", which many callers treat as no value. A field
    /// value that is not such a dictionary makes the cast null and throws.
    /// </summary>
    private object ExtractValue(string key, Dictionary<string, object> list)
    {
        if (list.ContainsKey(key))
        {
            // A literal takes priority when both "_value" and "_key" are present.
            if ((list[key] as Dictionary<string, object>).ContainsKey("_value"))
            {
                return (list[key] as Dictionary<string, object>)["_value"];
            }
            else
            {
                // Without "_value" the wrapper must hold "_key"; its value is the key looked up in
                // latestValueMap.
                string valKey = (list[key] as Dictionary<string, object>)["_key"] as string;
                if (latestValueMap.ContainsKey(valKey))
                {
                    return latestValueMap[valKey];
                }
                return "none";
            }
        }
        else return "none";
    }

    /// <summary>
    /// Same lookup as ExtractValue but returns the value's text, so numbers come back as their
    /// ToString form, and null rather than "none" for a missing field or reference.
    /// </summary>
    public string ExtractAsString(string key, Dictionary<string, object> list)
    {
        if (list.ContainsKey(key))
        {
            if ((list[key] as Dictionary<string, object>).ContainsKey("_value"))
            {
                return (list[key] as Dictionary<string, object>)["_value"].ToString();
            }
            else
            {
                string valKey = (list[key] as Dictionary<string, object>)["_key"].ToString();
                if (latestValueMap.ContainsKey(valKey))
                {
                    return (latestValueMap[valKey].ToString());
                }
                return null;
            }
        }
        else return null;
    }

    /// <summary>
    /// Same lookup as ExtractValue but returns null, not "none", when the field or reference is
    /// missing or when the value is not a string.
    /// </summary>
    public string ExtractNullableString(string key, Dictionary<string, object> list)
    {
        if (list.ContainsKey(key))
        {
            if ((list[key] as Dictionary<string, object>).ContainsKey("_value"))
            {
                return (list[key] as Dictionary<string, object>)["_value"] as string;
            }
            else
            {
                string valKey = (list[key] as Dictionary<string, object>)["_key"] as string;
                if (latestValueMap.ContainsKey(valKey))
                {
                    return (latestValueMap[valKey]) as string;
                }
                return null;
            }
        }
        else return null;
    }

    /// <summary>
    /// The three getters index the AI skill dictionaries directly, so an unknown skill level throws
    /// KeyNotFoundException.
    /// </summary>
    public AISkillsStrikerSR GetAISkillsStrikerSR(string skillLevel)
    {
        return AISkillsStrikerSR_Dictionary[skillLevel];
    }

    public AISkillsStrikerFK GetAISkillsStrikerFK(string skillLevel)
    {
        return AISkillsStrikerFK_Dictionary[skillLevel];
    }

    public AISkillsGoalkeeper GetAISkillsGoalkeeper(string skillLevel)
    {
        return AISkillsGoalkeeper_Dictionary[skillLevel];
    }


    /// <summary>
    /// Rebuilds the three AI skill dictionaries from the required striker SR, striker FK and
    /// goalkeeper sections, keyed by skillLevel. Each row is first registered in a local
    /// level-to-row map so ExtractAISkill can look its fields up, and fields missing from a row
    /// take the defaults written below. A repeated skill level within one section makes Add throw.
    /// </summary>
    private void ParseAISkills()
    {
        AISkillsStrikerSR_Dictionary = new Dictionary<string, AISkillsStrikerSR>();
        AISkillsStrikerFK_Dictionary = new Dictionary<string, AISkillsStrikerFK>();
        AISkillsGoalkeeper_Dictionary = new Dictionary<string, AISkillsGoalkeeper>();

        Dictionary<string, Dictionary<string, object>> dict = new Dictionary<string, Dictionary<string, object>>();

        List<object> list = latestConfiguration["AISkillsStrikerSR"] as List<object>;
        foreach (var item in list)
        {
            Dictionary<string, object> entryDictionary = item as Dictionary<string, object>;

            string SkillLevel = ExtractValue("skillLevel", entryDictionary) as string;
            dict.Add(SkillLevel, entryDictionary);

            AISkillsStrikerSR temp = new AISkillsStrikerSR();

            // Array skills are comma lists of invariant-culture floats such as "77,69,64"; each
            // default holds three values.
            temp.baseAngleAccuracy = ExtractAISkill(dict, SkillLevel, "baseAngleAccuracy", new float[] { 77, 69, 64 });
            temp.baseBullseyeFixedAccuracy = ExtractAISkill(dict, SkillLevel, "baseBullseyeFixedAccuracy", new float[] { 80, 75, 70 });
            temp.baseBullseyeFixedPerfectChance = ExtractAISkill(dict, SkillLevel, "baseBullseyeFixedPerfectChance", new float[] { 69, 65, 60 });

            temp.nextShotDelayMin = ExtractAISkill(dict, SkillLevel, "nextShotDelayMin", 0.37f);
            temp.nextShotDelayMax = ExtractAISkill(dict, SkillLevel, "nextShotDelayMax", 0.6f);
            temp.nextShotDelayMinWallsCoeff = ExtractAISkill(dict, SkillLevel, "nextShotDelayMinWallsCoeff", 1.13f);
            temp.nextShotDelayMaxWallsCoeff = ExtractAISkill(dict, SkillLevel, "nextShotDelayMaxWallsCoeff", 1.17f);
            temp.nextShotDelayMinMovingWallsCoeff = ExtractAISkill(dict, SkillLevel, "nextShotDelayMinMovingWallsCoeff", 1.16f);
            temp.nextShotDelayMaxMovingWallsCoeff = ExtractAISkill(dict, SkillLevel, "nextShotDelayMaxMovingWallsCoeff", 1.32f);

            AISkillsStrikerSR_Dictionary.Add(SkillLevel, temp);
        }

        // The level map is recreated per section so levels of one section are not mixed with those
        // of another.
        dict = new Dictionary<string, Dictionary<string, object>>();

        list = latestConfiguration["AISkillsStrikerFK"] as List<object>;
        foreach (var item in list)
        {
            Dictionary<string, object> entryDictionary = item as Dictionary<string, object>;

            string SkillLevel = ExtractValue("skillLevel", entryDictionary) as string;
            dict.Add(SkillLevel, entryDictionary);

            AISkillsStrikerFK temp = new AISkillsStrikerFK();

            // These integer defaults go through the single-float overload of ExtractAISkill.
            temp.slowShotChance = ExtractAISkill(dict, SkillLevel, "slowShotChance", 20);
            temp.normalShotChance = ExtractAISkill(dict, SkillLevel, "normalShotChance", 50);
            temp.willGoalChance = ExtractAISkill(dict, SkillLevel, "willGoalChance", 76);

            AISkillsStrikerFK_Dictionary.Add(SkillLevel, temp);
        }

        dict = new Dictionary<string, Dictionary<string, object>>();

        list = latestConfiguration["AISkillsGoalkeeper"] as List<object>;
        foreach (var item in list)
        {
            Dictionary<string, object> entryDictionary = item as Dictionary<string, object>;

            string SkillLevel = ExtractValue("skillLevel", entryDictionary) as string;
            dict.Add(SkillLevel, entryDictionary);

            AISkillsGoalkeeper temp = new AISkillsGoalkeeper();

            temp.baseSaveChance = ExtractAISkill(dict, SkillLevel, "baseSaveChance", 59);

            AISkillsGoalkeeper_Dictionary.Add(SkillLevel, temp);
        }
    }

    /// <summary>
    /// Reads a comma list of floats for one level and field using the invariant culture, so "1.5,
    /// 2" gives [1.5, 2]. Returns defaultValue when the level or field is missing, empty or "none";
    /// an element that is not a number makes float.Parse throw.
    /// </summary>
    private float[] ExtractAISkill(Dictionary<string, Dictionary<string, object>> dictionary, string level, string name, float[] defaultValue)
    {
        if (dictionary.ContainsKey(level) && dictionary[level].ContainsKey(name))
        {
            string temp = ExtractValue(name, dictionary[level]) as string;

            if (!string.IsNullOrEmpty(temp) && temp != "none")
            {
                var strValues = temp.Split(new char[] { ',' });
                int count = strValues.Length;
                float[] floatValues = new float[strValues.Length];

                for (int i = 0; i < count; i++)
                    floatValues[i] = float.Parse(strValues[i], System.Globalization.CultureInfo.InvariantCulture);

                return floatValues;
            }
        }
        return defaultValue;
    }

    /// <summary>
    /// Single-float variant: returns defaultValue for a missing level or field, otherwise
    /// ExtractFloatFromDictionary with the same default.
    /// </summary>
    private float ExtractAISkill(Dictionary<string, Dictionary<string, object>> dictionary, string level, string name, float defaultValue)
    {
        if (dictionary.ContainsKey(level) && dictionary[level].ContainsKey(name))
        {
            float temp = ExtractFloatFromDictionary(name, dictionary[level], defaultValue);
            return temp;
        }
        return defaultValue;
    }

    /// <summary>
    /// Reads a boolean from a string field: "true" or "false" in any case, or "1" as true. A
    /// missing field, "none", an empty string or a non-string value gives defaultValue. Any other
    /// text gives false even when defaultValue is true, because a failed bool.TryParse sets its out
    /// argument to false.
    /// </summary>
    public bool ExtractBoolFromDictionary(string paramName, Dictionary<string, object> dictionary, bool defaultValue = false)
    {
        bool newValue = defaultValue;
        string valueString = ExtractValue(paramName, dictionary) as string;
        if (!string.IsNullOrEmpty(valueString) && !valueString.Equals("none"))
        {
            if (!bool.TryParse(valueString, out newValue))
                if (valueString.Equals("1"))
                    newValue = true;
        }

        return newValue;
    }

    /// <summary>
    /// Parses the field's text as a float with the current culture and returns defaultValue when it
    /// does not parse, which includes a missing field read as "none".
    /// </summary>
    public float ExtractFloatFromDictionary(string param, Dictionary<string, object> dictionary, float defaultValue = 0f)
    {
        float retVal;
        if (float.TryParse(ExtractValue(param, dictionary).ToString(), out retVal))
            return retVal;

        return defaultValue;
    }

    /// <summary>
    /// Converts the field with Convert.ToInt32, so numeric strings and boxed numbers both work, and
    /// a fractional number is rounded to the nearest integer with ties to even. A missing field
    /// ("none") or any other conversion failure returns defaultValue.
    /// </summary>
    public int ExtractIntFromDictionary(string param, Dictionary<string, object> dictionary, int defaultValue = 0)
    {
        try
        {
            return Convert.ToInt32(ExtractValue(param, dictionary));
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// Returns the field as a string, or defaultValue when it is missing, "none", empty or not a
    /// string.
    /// </summary>
    public string ExtractStringFromDictionary(string paramName, Dictionary<string, object> dictionary, string defaultValue = "")
    {
        string newValue = defaultValue;
        string valueString = ExtractValue(paramName, dictionary) as string;
        if (!string.IsNullOrEmpty(valueString) && !valueString.Equals("none"))
        {
            newValue = valueString;
        }

        return newValue;
    }

    /// <summary>
    /// Reads an underscore-separated vector such as "1_2.5_-3". It needs at least three parts;
    /// extra parts are ignored and a part that does not parse becomes 0. Fewer parts, a non-string
    /// value or any exception return Vector3.one.
    /// </summary>
    public Vector3 ExtractVector3FromString(string param, Dictionary<string, object> dictionary)
    {
        try
        {
            string[] values = (ExtractValue(param, dictionary) as string).Split(new char[] { '_' });
            Vector3 result = Vector3.one;

            if (values.Length > 2)
            {
                float.TryParse(values[0], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out result.x);
                float.TryParse(values[1], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out result.y);
                float.TryParse(values[2], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out result.z);

                return result;
            }
            else
            {
                Debug.LogWarning("Failed parsing position! return default vector3.zero");
                return Vector3.one;
            }
        }
        catch (Exception)
        {
            Debug.LogWarning("Failed parsing position! return default vector3.zero");
            return Vector3.one;
        }
    }
    /// <summary>
    /// Reads an underscore-separated Vector4, where four or more parts fill x, y, z and w. With
    /// fewer parts only the first is used and copied to all four components, so "0.5" or "0.5_2"
    /// give (0.5, 0.5, 0.5, 0.5). An unparseable first part, a non-string value or an exception
    /// return Vector4.zero.
    /// </summary>
    public Vector4 ExtractVector4FromString(string param, Dictionary<string, object> dictionary)
    {
        try
        {
            string[] values = (ExtractValue(param, dictionary) as string).Split(new char[] { '_' });
            Vector4 result = Vector4.one;

            if (values.Length > 3)
            {
                float.TryParse(values[0], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out result.x);
                float.TryParse(values[1], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out result.y);
                float.TryParse(values[2], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out result.z);
                float.TryParse(values[3], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out result.w);

                return result;
            }
            else if (values.Length > 0)
            {
                if (float.TryParse(values[0], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out result.x))
                {
                    result.y = result.z = result.w = result.x;
                    return result;
                }
                else
                    return Vector4.zero;
            }
            else
            {
                return Vector4.zero;
            }
        }
        catch (Exception)
        {
            return Vector4.zero;
        }
    }
    /// <summary>
    /// Reads "x_y" into a Vector2; fewer than two parts, a non-string value or an exception give
    /// Vector2.zero, and a part that does not parse becomes 0.
    /// </summary>
    public Vector2 ExtractVector2FromString(string param, Dictionary<string, object> dictionary)
    {
        try
        {
            string[] values = (ExtractValue(param, dictionary) as string).Split(new char[] { '_' });
            Vector2 result = Vector2.zero;

            if (values.Length > 1)
            {
                float.TryParse(values[0], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out result.x);
                float.TryParse(values[1], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out result.y);
                return result;
            }
            else
            {
                Debug.LogWarning("Failed parsing position! return default vector3.zero");
                return Vector2.zero;
            }
        }
        catch (Exception)
        {
            Debug.LogWarning("Failed parsing position! return default vector3.zero");
            return Vector2.zero;
        }
    }

    /// <summary>
    /// Accepts two colour formats. A comma list of three or more numbers is read as 0–255
    /// components, so "255,128,0" gives (1, 0.502, 0, 1) before conversion to Color32. Otherwise
    /// the text is read as hex with an optional "#" or "0x" prefix, so "#FF800080" gives
    /// (255,128,0,128). A parse failure, a too-short string or a missing field ("none") returns
    /// white.
    /// </summary>
    public Color32 ExtractColorFromString(string param, Dictionary<string, object> dictionary)
    {
        try
        {
            string colorString = ExtractValue(param, dictionary).ToString();
            string[] hexValues = colorString.Split(new char[] { ',' });

            if (hexValues.Length >= 3)
            {
                // Exactly three parts give full alpha; with four or more the fourth is the alpha
                // and further parts are ignored.
                if (hexValues.Length == 3)
                    return new Color(float.Parse(hexValues[0], System.Globalization.CultureInfo.InvariantCulture) / 255, float.Parse(hexValues[1], System.Globalization.CultureInfo.InvariantCulture) / 255, float.Parse(hexValues[2], System.Globalization.CultureInfo.InvariantCulture) / 255, 1f);
                else return new Color(float.Parse(hexValues[0], System.Globalization.CultureInfo.InvariantCulture) / 255, float.Parse(hexValues[1], System.Globalization.CultureInfo.InvariantCulture) / 255, float.Parse(hexValues[2], System.Globalization.CultureInfo.InvariantCulture) / 255, float.Parse(hexValues[3], System.Globalization.CultureInfo.InvariantCulture) / 255);
            }

            // Alpha stays 255 unless at least eight hex digits remain after the prefix is removed.
            colorString = colorString.ToUpper();
            colorString = colorString.Replace("0X", String.Empty);
            colorString = colorString.Replace("#", String.Empty);
            byte alpha = 255;
            byte red = byte.Parse(colorString.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            byte green = byte.Parse(colorString.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            byte blue = byte.Parse(colorString.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);

            if (colorString.Length >= 8)
                alpha = byte.Parse(colorString.Substring(6, 2), System.Globalization.NumberStyles.AllowHexSpecifier);

            return new Color32(red, green, blue, alpha);
        }
        catch (Exception)
        {
            Debug.LogWarning("Failed parsing color! return default Color.white");
            return Color.white;
        }
    }

    /// <summary>
    /// Parses a hex colour string without any dictionary lookup, returning white for null, fewer
    /// than six characters or any pair that is not hex.
    /// </summary>
    public Color32 ExtractColorFromString(string hex)
    {
        if (string.IsNullOrEmpty(hex) || hex.Length < 6)
        {
            return Color.white;
        }
        hex = hex.ToUpper();
        hex = hex.Replace("0X", String.Empty);
        hex = hex.Replace("#", String.Empty);
        byte alpha = 255;

        // TryParse makes bad digits return white instead of throwing; "00FF00" gives
        // (0,255,0,255).
        if (!byte.TryParse(hex.Substring(0, 2),
            System.Globalization.NumberStyles.AllowHexSpecifier, null, out byte red))
            return Color.white;
        if (!byte.TryParse(hex.Substring(2, 2),
            System.Globalization.NumberStyles.AllowHexSpecifier, null, out byte green))
            return Color.white;
        if (!byte.TryParse(hex.Substring(4, 2),
            System.Globalization.NumberStyles.AllowHexSpecifier, null, out byte blue))
            return Color.white;

        if (hex.Length >= 8 && !byte.TryParse(hex.Substring(6, 2),
            System.Globalization.NumberStyles.AllowHexSpecifier, null, out alpha))
            return Color.white;

        return new Color32(red, green, blue, alpha);
    }

    /// <summary>
    /// Reads an int list: null when the key is missing, and a one-element array when the value is
    /// not a string, so a boxed 7 gives [7]. A string goes through extractIntArrayFromString, so
    /// "none" gives [0].
    /// </summary>
    public int[] extractIntArrayFromDictionary(string param, Dictionary<string, object> dictionary)
    {
        if (dictionary.ContainsKey(param))
        {
            string temp = ExtractValue(param, dictionary) as string;

            if (temp == null)
            {
                int intTemp = ExtractIntFromDictionary(param, dictionary, 0);
                return new int[] { intTemp };
            }
            else
            {
                return extractIntArrayFromString(temp);
            }
        }
        else
            return null;
    }

    /// <summary>
    /// Returns null when the key is missing or the value is not a string; a "none" value comes back
    /// as the single element ["none"].
    /// </summary>
    public string[] extractStringArrayFromDictionary(string param, Dictionary<string, object> dictionary)
    {
        if (dictionary.ContainsKey(param))
        {
            string temp = ExtractValue(param, dictionary) as string;

            if (temp != null)
            {
                return extractStringArrayFromString(temp);
            }
        }

        return null;
    }

    /// <summary>
    /// Float counterpart of extractIntArrayFromDictionary: null for a missing key, a one-element
    /// array for a non-string value, otherwise the invariant-culture comma split.
    /// </summary>
    public float[] extractFloatArrayFromDictionary(string param, Dictionary<string, object> dictionary)
    {
        if (dictionary.ContainsKey(param))
        {
            string temp = ExtractValue(param, dictionary) as string;

            if (temp == null)
            {
                float floatTemp = ExtractFloatFromDictionary(param, dictionary, 0f);
                return new float[] { floatTemp };
            }
            else return extractFloatArrayFromString(temp);
        }
        else
            return null;
    }

    /// <summary>
    /// Splits on commas and trims each part; empty parts are kept, so "a, ,b" gives ["a","","b"].
    /// </summary>
    public string[] extractStringArrayFromString(string sourceString)
    {
        string[] tempArray = sourceString.Split(new char[] { ',' });
        for (int i = 0; i < tempArray.Length; ++i)
        {
            tempArray[i] = tempArray[i].Trim();
        }
        return tempArray;
    }
    /// <summary>
    /// Splits on commas and parses each part, a part that fails becoming 0: "3, 5,x" gives [3,5,0]
    /// and an empty string gives [0].
    /// </summary>
    public int[] extractIntArrayFromString(string sourceString)
    {
        string[] tempArr = sourceString.Split(new char[] { ',' });
        int[] intTempArr = new int[tempArr.Length];
        for (int i = 0; i < tempArr.Length; i++)
        {
            int.TryParse(tempArr[i], out intTempArr[i]);
        }
        return intTempArr;
    }
    /// <summary>
    /// Each part is parsed with the invariant culture, and a part that fails becomes 0, so "1.5,x"
    /// gives [1.5, 0].
    /// </summary>
    public float[] extractFloatArrayFromString(string sourceString)
    {
        string[] tempArr = sourceString.Split(new char[] { ',' });
        float[] floatTempArr = new float[tempArr.Length];
        for (int i = 0; i < tempArr.Length; i++)
        {
            float.TryParse(tempArr[i], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out floatTempArr[i]);
        }

        return floatTempArr;
    }

    /// <summary>
    /// Parses an enum name after an optional case change, returning defaultValue for null, empty or
    /// unknown names. Enum.Parse is case-sensitive here, so the StringFormatExtraction option is
    /// how callers match member casing; numeric strings are also accepted by Enum.Parse.
    /// </summary>
    public T ExtractEnumFromString<T>(string sourceString, T defaultValue = default(T), StringFormatExtraction stringFormatExtraction = StringFormatExtraction.None)
    {
        if (string.IsNullOrEmpty(sourceString))
            return defaultValue;

        switch (stringFormatExtraction)
        {
            case StringFormatExtraction.ForceCapitalize:
                sourceString = sourceString.Capitalize();
                break;

            case StringFormatExtraction.ForceLowercase:
                sourceString = sourceString.ToLower();
                break;

            case StringFormatExtraction.ForceUppercase:
                sourceString = sourceString.ToUpper();
                break;

            case StringFormatExtraction.ForceLowercaseCapitalized:
                sourceString = sourceString.ToLower().Capitalize();
                break;

            default:
                break;
        }

        try
        {
            return (T)Enum.Parse(typeof(T), sourceString);
        }
        catch
        {
            return defaultValue;
        }

    }

    /// <summary>
    /// Returns defaultValue when the key is missing or the value is not a string, and otherwise
    /// behaves like ExtractEnumFromString on the value.
    /// </summary>
    public T ExtractEnumFromDictionary<T>(string param, Dictionary<string, object> dictionary, T defaultValue = default(T), StringFormatExtraction stringFormatExtraction = StringFormatExtraction.None)
    {
        if (dictionary.ContainsKey(param))
        {
            string temp = ExtractValue(param, dictionary) as string;

            if (temp != null)
            {
                return ExtractEnumFromString(temp, defaultValue, stringFormatExtraction);
            }
            else return defaultValue;
        }
        else return defaultValue;
    }

    /// <summary>
    /// Converts a day count in this numeric date format into a DateTime by subtracting 25569 and
    /// multiplying by 86400 to form the timestamp given to GameUtils, so 25570.5 gives 129600.
    /// Returns null when the text is not a float in the current culture.
    /// </summary>
    public DateTime? ExtractGDateFromString(string stringValue)
    {
        float dateCoeficient;
        if (float.TryParse(stringValue, out dateCoeficient))
        {
            int timestamp = Mathf.RoundToInt((dateCoeficient - 25569) * 86400);
            DateTime? retVal = GameUtils.GetDateTimeFromUnixTimestamp(timestamp);
            return retVal;
        }
        return null;
    }

    /// <summary>
    /// Same conversion as ExtractGDateFromString for a value already parsed; RoundToInt turns the
    /// result into an int timestamp.
    /// </summary>
    public DateTime? ExtractGDateFromFloat(float value)
    {
        int timestamp = Mathf.RoundToInt((value - 25569) * 86400);
        DateTime? retVal = GameUtils.GetDateTimeFromUnixTimestamp(timestamp);
        return retVal;
    }

    /// <summary>
    /// Returns null for a missing key and for values that are zero, negative or unparseable, since
    /// all of these read as 0 or less.
    /// </summary>
    public DateTime? ExtractGDateFromDictionary(string param, Dictionary<string, object> dictionary)
    {
        if (dictionary.ContainsKey(param))
        {
            float temp = ExtractFloatFromDictionary(param, dictionary, 0f);

            if (temp > 0)
            {
                return ExtractGDateFromFloat(temp);
            }
            else return null;
        }
        else return null;
    }

    /// <summary>
    /// Looks up the incremental price for a product at a given bracket value. The product's
    /// A/B-test group selects the inner list; without a group, or without data for that product and
    /// group, it returns false and leaves incrementalPriceData unchanged.
    /// </summary>
    public bool GetIncrementalPriceData(int productId, uint bracketValue, ref IncrementalPriceData incrementalPriceData)
    {
        bool retVal = false;

        string groupBagIncrementalPrices = string.Empty;

        if (SoccerABTests.Instance.UseBagIncrementalPrices(productId))
        {
            groupBagIncrementalPrices = SoccerABTests.Instance.GetGroupBagIncrementalPrices(productId);
        }

        if (string.IsNullOrEmpty(groupBagIncrementalPrices))
            return false;

        if (incrementalPriceDatas.ContainsKey(productId) && incrementalPriceDatas[productId].ContainsKey(groupBagIncrementalPrices))
        {
            var incrementalPriceDatesList = incrementalPriceDatas[productId][groupBagIncrementalPrices];
            int listCount = incrementalPriceDatesList.Count;
            // The list is scanned as ascending brackets: the chosen entry is the first one whose
            // successor's bracket exceeds bracketValue, or else the last entry. With brackets
            // [0,5,10], a value of 7 picks bracket 5, 12 picks 10 and 3 picks 0; a value below the
            // first bracket still picks the first entry.
            for (int i = 0; i < listCount; i++)
            {
                if (i == listCount - 1)
                {
                    incrementalPriceData = incrementalPriceDatesList[i];
                    retVal = true;
                    break;
                }

                if (bracketValue < incrementalPriceDatesList[i + 1].bracket)
                {
                    incrementalPriceData = incrementalPriceDatesList[i];
                    retVal = true;
                    break;
                }
            }
        }

        return retVal;
    }
}
