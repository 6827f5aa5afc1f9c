using System;
using UnityEngine;
using Ionic.Zip;
using System.Collections.Generic;

public partial class ConfigurationManager : MonoBehaviour
{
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
            int playerRank = ExtractIntFromDictionary("playerRank", entryDictionary, -1);
            string productId = ExtractNullableString("productId", entryDictionary);
            int productAmount = ExtractIntFromDictionary("productAmount", entryDictionary, -1);
            wcPrizeEntry.wcPrizeEntryData data;
            if (dict.ContainsKey(rank))
            {
                data = dict[rank];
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
                dict[rank] = data;
            }
            else
            {
                if (playerRank <= 100)
                    data = new wcPrizeEntry.wcPrizeEntryData(rank.ToString(), productAmount.ToString(),
                        String.Empty, String.Equals(productId, "cash"), true);
                else
                    data = new wcPrizeEntry.wcPrizeEntryData(rank.ToString(), String.Empty, productAmount.ToString(), true,
                        String.Equals(productId, "cash"));
                dict.Add(rank, data);
            }
        }

        foreach (var item in dict)
        {
            ret.Add(item.Value);
        }
        return ret;
    }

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

            SoccerPom.Promo promo = new SoccerPom.Promo(promoId, rewardProductId, bagCategory, bagCardsCount, rewardPage,
                rewardTable);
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

            if (pomsDictionary.ContainsKey(promoId))
            {
                pomsDictionary[promoId].AddItem(productId, needed, multiplier);
            }
        }

        SoccerPom.Instance.Setup(pomsDictionary);
    }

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

    public Dictionary<int, List<WeatherManager.StadiumWP>> ParseStadiumWeatherConfiguration()
    {
        if (!latestConfiguration.ContainsKey("stadiumConfig"))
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

    public List<StadiumPersonalization.StadiumConfiguration> ParseStadiumConfigs()
    {
        if (!latestConfiguration.ContainsKey("stadiumConfig"))
            return null;

        WeatherManager.Instance.CareeWPS = ParseStadiumWeatherConfiguration();

        List<StadiumPersonalization.StadiumConfiguration> stadiumConfigurations = new List<StadiumPersonalization.StadiumConfiguration>();
        List<object> list = latestConfiguration["stadiumConfig"] as List<object>;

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

                        if (stadiumConfig.tintGroups == null)
                        {
                            stadiumConfig.tintGroups = new List<StadiumPersonalization.StadiumConfiguration.RGBMaskTintGroup>();
                        }

                        stadiumConfig.tintGroups.Add(temp);
                    }
                }
            }

            stadiumConfig.enableOptionalElements = (ExtractIntFromDictionary("optionalElements", entryDictionary, 1) > 0);

            stadiumConfigurations.Add(stadiumConfig);
        }

        return stadiumConfigurations;
    }

    public void ParseWalls()
    {
        List<object> list = latestConfiguration["wallsConfigurationList"] as List<object>;

        foreach (var item in list)
        {
            Dictionary<string, object> entryDictionary = item as Dictionary<string, object>;

            if (Manager<Soccer.WallManager>.Get() != null)
            {
                Manager<Soccer.WallManager>.Get().ResetWallConfigTargetRace();
                Manager<Soccer.WallManager>.Get().ResetWallConfigFreeKicks();
            }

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

            if (!string.IsNullOrEmpty(promoId))
            {
                promoExtraInfo.Add(promoId, new PromoExtraData.Info(hasBubble, blocksTierPromo, isTimeframePromo, isPomPromo));
            }
        }

        if (SoccerPromotions.Instance != null && promoExtraInfo.Count > 0)
        {
            SoccerPromotions.Instance.PromoExtraData.Setup(promoExtraInfo);
        }
    }

    private object ExtractValue(string key, Dictionary<string, object> list)
    {
        if (list.ContainsKey(key))
        {
            if ((list[key] as Dictionary<string, object>).ContainsKey("_value"))
            {
                return (list[key] as Dictionary<string, object>)["_value"];
            }
            else
            {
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

        dict = new Dictionary<string, Dictionary<string, object>>();

        list = latestConfiguration["AISkillsStrikerFK"] as List<object>;
        foreach (var item in list)
        {
            Dictionary<string, object> entryDictionary = item as Dictionary<string, object>;

            string SkillLevel = ExtractValue("skillLevel", entryDictionary) as string;
            dict.Add(SkillLevel, entryDictionary);

            AISkillsStrikerFK temp = new AISkillsStrikerFK();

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
                    floatValues[i] = float.Parse(strValues[i]);

                return floatValues;
            }
        }
        return defaultValue;
    }

    private float ExtractAISkill(Dictionary<string, Dictionary<string, object>> dictionary, string level, string name, float defaultValue)
    {
        if (dictionary.ContainsKey(level) && dictionary[level].ContainsKey(name))
        {
            float temp = ExtractFloatFromDictionary(name, dictionary[level], defaultValue);
            return temp;
        }
        return defaultValue;
    }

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

    public float ExtractFloatFromDictionary(string param, Dictionary<string, object> dictionary, float defaultValue = 0f)
    {
        float retVal;
        if (float.TryParse(ExtractValue(param, dictionary).ToString(), out retVal))
            return retVal;

        return defaultValue;
    }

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

    public Vector3 ExtractVector3FromString(string param, Dictionary<string, object> dictionary)
    {
        try
        {
            string[] values = (ExtractValue(param, dictionary) as string).Split(new char[] { '_' });
            Vector3 result = Vector3.one;

            if (values.Length > 2)
            {
                float.TryParse(values[0], out result.x);
                float.TryParse(values[1], out result.y);
                float.TryParse(values[2], out result.z);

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
    public Vector4 ExtractVector4FromString(string param, Dictionary<string, object> dictionary)
    {
        try
        {
            string[] values = (ExtractValue(param, dictionary) as string).Split(new char[] { '_' });
            Vector4 result = Vector4.one;

            if (values.Length > 3)
            {
                float.TryParse(values[0], out result.x);
                float.TryParse(values[1], out result.y);
                float.TryParse(values[2], out result.z);
                float.TryParse(values[3], out result.w);

                return result;
            }
            else if (values.Length > 0)
            {
                if (float.TryParse(values[0], out result.x))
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
    public Vector2 ExtractVector2FromString(string param, Dictionary<string, object> dictionary)
    {
        try
        {
            string[] values = (ExtractValue(param, dictionary) as string).Split(new char[] { '_' });
            Vector2 result = Vector2.zero;

            if (values.Length > 1)
            {
                float.TryParse(values[0], out result.x);
                float.TryParse(values[1], out result.y);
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

    public Color32 ExtractColorFromString(string param, Dictionary<string, object> dictionary)
    {
        try
        {
            string colorString = ExtractValue(param, dictionary).ToString();
            string[] hexValues = colorString.Split(new char[] { ',' });

            if (hexValues.Length >= 3)
            {
                if (hexValues.Length == 3)
                    return new Color(float.Parse(hexValues[0]) / 255, float.Parse(hexValues[1]) / 255, float.Parse(hexValues[2]) / 255, 1f);
                else return new Color(float.Parse(hexValues[0]) / 255, float.Parse(hexValues[1]) / 255, float.Parse(hexValues[2]) / 255, float.Parse(hexValues[3]) / 255);
            }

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

    public string[] extractStringArrayFromString(string sourceString)
    {
        string[] tempArray = sourceString.Split(new char[] { ',' });
        for (int i = 0; i < tempArray.Length; ++i)
        {
            tempArray[i] = tempArray[i].Trim();
        }
        return tempArray;
    }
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
    public float[] extractFloatArrayFromString(string sourceString)
    {
        string[] tempArr = sourceString.Split(new char[] { ',' });
        float[] floatTempArr = new float[tempArr.Length];
        for (int i = 0; i < tempArr.Length; i++)
        {
            float.TryParse(tempArr[i], out floatTempArr[i]);
        }

        return floatTempArr;
    }

    public enum StringFormatExtraction
    {
        None = 0,
        ForceCapitalize,
        ForceUppercase,
        ForceLowercase,
        ForceLowercaseCapitalized
    }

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

    public DateTime? ExtractGDateFromFloat(float value)
    {
        int timestamp = Mathf.RoundToInt((value - 25569) * 86400);
        DateTime? retVal = GameUtils.GetDateTimeFromUnixTimestamp(timestamp);
        return retVal;
    }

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

    public class IncrementalPriceData : IComparable<IncrementalPriceData>
    {
        public uint bracket;
        public uint cost;

        public int CompareTo(IncrementalPriceData other)
        {
            return ((int)bracket - (int)other.bracket);
        }
    }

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
