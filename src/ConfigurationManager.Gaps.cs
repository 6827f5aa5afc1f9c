using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using DALTETEC.JSON;
using Soccer;
using Soccer.Targets;

public partial class ConfigurationManager : MonoBehaviour
{
	public static ConfigurationManager Instance;

	private const string cachedConfigurationFile = "configuration.json";

	private const string defaultConfigurationResource = "configuration";

	[NonSerialized]
	public bool dataReady;

	public List<PromoSystemData> mcPromoSystems;

	private int usedConfigurationVersion;

	private bool checkingConfigurationFile;

	private Dictionary<string, object> latestConfiguration;

	private Dictionary<string, object> latestValueMap;

	private Dictionary<string, object> generalDictionary;

	private Dictionary<string, object> socialDictionary;

	public Dictionary<int, TierData> tiersData;

	public Dictionary<string, Dictionary<string, object>> promoDictionary;

	public List<Achievement> parsedAchiList;

	public Dictionary<BallJsonData.BallCategory, BallCategoryBonus> ballsBonusDictionary;

	private Dictionary<string, Dictionary<string, object>> leaderboardPrizeDictionary;

	private Dictionary<string, Dictionary<string, string>> languageDictionary;

	private Dictionary<int, Dictionary<string, List<IncrementalPriceData>>> incrementalPriceDatas;

	private List<string> customizationAssetBundlePackNames = new List<string>();

	private Dictionary<int, SpecialEventDescription> eventsData;

	private Dictionary<string, CupTypeDescription> cupTypesData;

	private List<SpinAndWinData.SpinPrize> spinPrizes;

	private List<SpinAndWinData.SpinPrize> spinPrizesFree;

	private int spinPrizeMaxCat;

	private int spinPrizeFreeMaxCat;

	private Dictionary<int, SpinAndWinData.SpinPrizeProbability> spinPrizeProbabilities;

	private Dictionary<int, SpinAndWinData.SpinPrizeProbability> spinPrizeProbabilitiesFree;

	private int wheelItemOnFirstSectionRandomMin;

	private int wheelItemOnFirstSectionRandomMax;

	private int wheelItemOnFirstSectionFreeRandomMin;

	private int wheelItemOnFirstSectionFreeRandomMax;

	private Dictionary<int, OtherProductData> otherProductsDictionary;

	private Dictionary<int, OtherProductData> otherProductsDictionaryByProductId;

	private Dictionary<string, ProductData> productsDictionary;

	private List<string> extraProductsList;

	private Dictionary<string, Dictionary<string, object>> extraProductsDictionary;

	private Dictionary<int, BallJsonData> ballsJsonsDictionary;

	private Dictionary<int, CharacterCustomizationJsonData> customItemDict;

	private Dictionary<int, CustomizationItemTypeJsonData> customItemTypeDict;

	private Dictionary<int, CustomizationItemGroupJsonData> cusomItemGroupDict;

	private Dictionary<int, CustomizationBotConfiguration> botConfigurationData;

	private List<Skill> skillList;

	private Dictionary<int, BagData> bagsDictionary;

	private Dictionary<int, TimedBagData> timedBagsDictionary;

	private Dictionary<string, object> creditsDictionary;

	private Dictionary<VideoAdsData.VideoAdsType, VideoAdsData> videoAdsDatas;

	private List<int> versionMatrixList = new List<int>();

	private List<ShopSectionData> shopSectionsList;

	private Dictionary<TargetType, TargetData> targetsDictionary;

	private List<string> seasonalCountryLeaderboard;

	private Dictionary<string, AISkillsStrikerSR> AISkillsStrikerSR_Dictionary;

	private Dictionary<string, AISkillsStrikerFK> AISkillsStrikerFK_Dictionary;

	private Dictionary<string, AISkillsGoalkeeper> AISkillsGoalkeeper_Dictionary;

	public int SpinPrizeMaxCat { get { return spinPrizeMaxCat; } }

	public int SpinPrizeFreeMaxCat { get { return spinPrizeFreeMaxCat; } }

	public int WheelItemOnFirstSectionRandomMin { get { return wheelItemOnFirstSectionRandomMin; } }

	public int WheelItemOnFirstSectionRandomMax { get { return wheelItemOnFirstSectionRandomMax; } }

	public int WheelItemOnFirstSectionFreeRandomMin { get { return wheelItemOnFirstSectionFreeRandomMin; } }

	public int WheelItemOnFirstSectionFreeRandomMax { get { return wheelItemOnFirstSectionFreeRandomMax; } }

	private void Awake()
	{
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	private void Start()
	{
		string cachedPath = Path.Combine(Application.persistentDataPath, cachedConfigurationFile);
		string json = null;
		if (File.Exists(cachedPath))
		{
			json = File.ReadAllText(cachedPath);
		}
		else
		{
			TextAsset defaultConfiguration = Resources.Load<TextAsset>(defaultConfigurationResource);
			if (defaultConfiguration != null)
				json = defaultConfiguration.text;
		}

		if (json != null && ApplyConfiguration(json))
			dataReady = true;
		else
			CheckConfigurationFile();
	}

	public void CheckConfigurationFile()
	{
		if (checkingConfigurationFile)
			return;
		StartCoroutine(DownloadConfiguration());
	}

	private IEnumerator DownloadConfiguration()
	{
		checkingConfigurationFile = true;
		IsUploadingConfig = true;

		string baseUrl = BuildConfigurationHandling.ConfigurationData.GetCurrentValue().TrimEnd('/') + "/";
		UnityWebRequest latestRequest = UnityWebRequest.Get(baseUrl + BuildConfigurationHandling.LatestFileNameData.GetCurrentValue());
		yield return latestRequest.SendWebRequest();

		if (string.IsNullOrEmpty(latestRequest.error) && latestRequest.responseCode == 200)
		{
			string configurationFileName = latestRequest.downloadHandler.text.Trim();
			UnityWebRequest configurationRequest = UnityWebRequest.Get(baseUrl + configurationFileName);
			yield return configurationRequest.SendWebRequest();

			if (string.IsNullOrEmpty(configurationRequest.error) && configurationRequest.responseCode == 200)
			{
				string json = configurationRequest.downloadHandler.text;
				if (ApplyConfiguration(json))
				{
					File.WriteAllText(Path.Combine(Application.persistentDataPath, cachedConfigurationFile), json);
					dataReady = true;
				}
			}
			else
			{
				Debug.LogWarning("Configuration download failed: " + configurationRequest.error);
			}
		}
		else
		{
			Debug.LogWarning("Configuration version check failed: " + latestRequest.error);
		}

		IsUploadingConfig = false;
		checkingConfigurationFile = false;
	}

	private bool ApplyConfiguration(string json)
	{
		Dictionary<string, object> file = Json.Deserialize(json) as Dictionary<string, object>;
		if (file == null || !file.ContainsKey("configuration"))
		{
			Debug.LogError("Configuration file not readable");
			return false;
		}

		latestConfiguration = file["configuration"] as Dictionary<string, object>;
		latestValueMap = file.ContainsKey("valueMap") ? file["valueMap"] as Dictionary<string, object> : new Dictionary<string, object>();
		usedConfigurationVersion = file.ContainsKey("version") ? Convert.ToInt32(file["version"]) : 0;

		generalDictionary = FirstRow("general");
		socialDictionary = FirstRow("social");
		customizationAssetBundlePackNames = new List<string>();

		ParseVersionMatrix();
		ParseGeneral();
		ParseLanguages();
		ParseOtherProductsList();
		ParseProductsList();
		ParseExtraProductslList();
		ParseShopSections();
		ParseIncrementalPrices();
		ParseCostAndWinningsList();
		ParseLeaderboardPrizes();
		ParsePromoData();
		ParsePromoExtraData();
		ParseSpinPrizes();
		ParseSpinPrizesProbability();
		ParseBallPropertiesList();
		ParseCustomItemsModifiers();
		ParseCustomizationList();
		ParseSkills();
		ParseBagsList();
		ParseCredits();
		ParseVideoAds();
		ParseSocialList();
		ParseAchievementsList();
		ParseTargets();
		ParseAISkills();
		ParseSpecialEvents();
		ParseWeatherFallbacks();
		ParseSeasonalCountryLeaderboard();
		if (latestConfiguration.ContainsKey("officialKits"))
			ParseOfficialKits();
		if (GiftingManager.Instance != null)
			ParseFakeUser();
		if (SoccerPom.Instance != null)
			ParsePom();
		if (SkillsManager.Instance != null)
			SkillsManager.Instance.Initialize(skillList);
		if (CustomizationDownloadsManager.Get() != null)
			InitializeBallmanager();
		if (CareerManager.Instance != null)
			ParseCareer();
		return true;
	}

	private void ParseCareer()
	{
		Dictionary<int, CareerChapterData> chapters = new Dictionary<int, CareerChapterData>();
		Dictionary<int, CareerStageData> stages = new Dictionary<int, CareerStageData>();
		List<object> chapterRows = latestConfiguration.ContainsKey("careerChapters") ? latestConfiguration["careerChapters"] as List<object> : new List<object>();
		foreach (Dictionary<string, object> row in chapterRows)
		{
			CareerChapterData chapter = new CareerChapterData { ID = ExtractIntFromDictionary("ID", row), requiredStars = ExtractIntFromDictionary("requiredStars", row) };
			chapters[chapter.ID] = chapter;
		}
		List<object> stageRows = latestConfiguration.ContainsKey("careerStages") ? latestConfiguration["careerStages"] as List<object> : new List<object>();
		foreach (Dictionary<string, object> row in stageRows)
		{
			CareerStageData stage = new CareerStageData
			{
				ID = ExtractIntFromDictionary("ID", row),
				chapterID = ExtractIntFromDictionary("chapterID", row),
				numIdx = ExtractIntFromDictionary("numIdx", row),
				stageType = ExtractStringFromDictionary("stageType", row, "single") == "multi" ? CareerManager.CareerStageTypes.multi : CareerManager.CareerStageTypes.single,
				multiPlayerTierId = ExtractIntFromDictionary("multiPlayerTierId", row),
				entryFee = ExtractIntFromDictionary("entryFee", row),
				winPrize = ExtractIntFromDictionary("winPrize", row)
			};
			stages[stage.ID] = stage;
			if (chapters.ContainsKey(stage.chapterID))
				chapters[stage.chapterID].stages.Add(stage);
		}
		CareerManager.Instance.Initialize(chapters, stages, new Dictionary<int, CareerChapterUiData>(), new Dictionary<string, CareerManager.CareerPrizeData>());
		CareerManager.Instance.OnConfigDataParsed();
	}

	private Dictionary<string, object> FirstRow(string sheet)
	{
		List<object> rows = latestConfiguration.ContainsKey(sheet) ? latestConfiguration[sheet] as List<object> : null;
		if (rows == null || rows.Count == 0)
			return new Dictionary<string, object>();
		return rows[0] as Dictionary<string, object>;
	}

	private void ParseGeneral()
	{
		generalDictionary = FirstRow("general");
	}

	private void ParseSocialList()
	{
		socialDictionary = FirstRow("social");
	}

	public int GetUsedConfigurationVersion()
	{
		return usedConfigurationVersion;
	}

	public int GetGeneralParameter(string name, int defaultValue = 0)
	{
		return ExtractIntFromDictionary(name, generalDictionary, defaultValue);
	}

	public float GetGeneralParameter(string name, float defaultValue)
	{
		return ExtractFloatFromDictionary(name, generalDictionary, defaultValue);
	}

	public bool GetGeneralParameter(string name, bool defaultValue)
	{
		return ExtractBoolFromDictionary(name, generalDictionary, defaultValue);
	}

	public bool GetBool(string name)
	{
		return ParseABTest(name, generalDictionary, false);
	}

	public int GetInt(string name, int defaultValue = 0)
	{
		return ParseABTest(name, generalDictionary, defaultValue);
	}

	public string GetUsernameLimitCharacters()
	{
		return ExtractStringFromDictionary("usernameLimitCharacters", generalDictionary, string.Empty);
	}

	public float GetMaxWaitingForMatching()
	{
		return ExtractFloatFromDictionary("maxWaitingForMatching", generalDictionary, 30f);
	}

	public float GetMaxExitTierTime()
	{
		return ExtractFloatFromDictionary("maxExitTierTime", generalDictionary, 3f);
	}

	public int GetMaxPingInactivityTime()
	{
		return ExtractIntFromDictionary("maxPingInactivityTime", generalDictionary, 30);
	}

	public int GetBotNameRandomMin()
	{
		return ExtractIntFromDictionary("botNameRandomMin", generalDictionary, 0);
	}

	public int GetBotNameRandomMax()
	{
		return ExtractIntFromDictionary("botNameRandomMax", generalDictionary, 0);
	}

	public bool IsUpgradeInfoPopupEnabled()
	{
		return ParseABTest("upgradeInfoPopupEnabled", generalDictionary, false);
	}

	public bool IsFacebookInvitePrizePopupEnabled()
	{
		return ParseABTest("facebookInvitePrizePopupEnabled", socialDictionary, false);
	}

	public int[] GetFacebookInviteSpamRepeatIntervals()
	{
		return extractIntArrayFromDictionary("facebookInviteSpamRepeatIntervals", socialDictionary);
	}

	public bool IsLeaderboardWorldEnabled()
	{
		return ParseABTest("leaderboardWorldEnabled", generalDictionary, true);
	}

	public bool IsLeaderboardFriendsEnabled()
	{
		return ParseABTest("leaderboardFriendsEnabled", generalDictionary, true);
	}

	public bool IsRealPopulationForced()
	{
		return ParseABTest("forceRealPopulation", generalDictionary, false);
	}

	public bool NoDerisionChatEnabled()
	{
		return ParseABTest("noDerisionChatEnabled", generalDictionary, false);
	}

	public int[] NoDerisionChat()
	{
		return extractIntArrayFromDictionary("noDerisionChat", generalDictionary);
	}

	public int GetUpgradeCashReward()
	{
		return ExtractIntFromDictionary("upgradeCashReward", generalDictionary, 0);
	}

	public int GetXPToNextLevel()
	{
		int level = PlayerData.Instance.userData.level;
		List<object> levels = latestConfiguration.ContainsKey("levelsList") ? latestConfiguration["levelsList"] as List<object> : null;
		if (levels != null)
		{
			foreach (Dictionary<string, object> data in levels)
			{
				if (ExtractIntFromDictionary("level", data, -1) == level)
					return ExtractIntFromDictionary("xpToNextLevel", data, 1);
			}
		}
		return ExtractIntFromDictionary("xpToNextLevel", generalDictionary, 1);
	}

	public string GetUserRank(int level)
	{
		string rank = string.Empty;
		int rankLevel = int.MinValue;
		List<object> ranks = latestConfiguration.ContainsKey("userRanks") ? latestConfiguration["userRanks"] as List<object> : null;
		if (ranks != null)
		{
			foreach (Dictionary<string, object> data in ranks)
			{
				int fromLevel = ExtractIntFromDictionary("fromLevel", data, 0);
				if (fromLevel <= level && fromLevel > rankLevel)
				{
					rankLevel = fromLevel;
					rank = LocalizationManager.Instance.GetLocaleString(ExtractStringFromDictionary("rankTag", data, string.Empty));
				}
			}
		}
		return rank;
	}

	public int GetLeagueIdFromLevel(int level)
	{
		int leagueId = 0;
		int leagueLevel = int.MinValue;
		List<object> leagues = latestConfiguration.ContainsKey("leagues") ? latestConfiguration["leagues"] as List<object> : null;
		if (leagues != null)
		{
			foreach (Dictionary<string, object> data in leagues)
			{
				int fromLevel = ExtractIntFromDictionary("fromLevel", data, 0);
				if (fromLevel <= level && fromLevel > leagueLevel)
				{
					leagueLevel = fromLevel;
					leagueId = ExtractIntFromDictionary("id", data, 0);
				}
			}
		}
		return leagueId;
	}

	public string GetTierName(int tierId)
	{
		TierData tier;
		if (tiersData != null && tiersData.TryGetValue(tierId, out tier))
			return tier.stageName;
		return UIPreloader.DEFAULT_SCENE;
	}

	public ProductData GetProductInfo(string productId)
	{
		ProductData data;
		if (productsDictionary != null && productsDictionary.TryGetValue(productId, out data))
			return data;
		return null;
	}

	public ProductData GetProductInfo(int productId)
	{
		foreach (ProductData data in productsDictionary.Values)
		{
			if (data.productId == productId)
				return data;
		}
		return null;
	}

	public CostData GetProductCost(string productId)
	{
		ProductData data = GetProductInfo(productId);
		if (data == null)
			return null;
		return new CostData(data.price, data.currency);
	}

	public bool IsPackPurchase(string productId)
	{
		return extraProductsDictionary != null && extraProductsDictionary.ContainsKey(productId);
	}

	public List<string> GetAllInappProductIds()
	{
		List<string> ids = new List<string>();
		foreach (ProductData data in productsDictionary.Values)
		{
			if (data.purchaseType == "inapp_purchase")
				ids.Add(data.id);
		}
		ids.AddRange(extraProductsList);
		return ids;
	}

	public List<soccer.user_info_update> BuyFakeInApp(string productId)
	{
		List<soccer.user_info_update> updates = new List<soccer.user_info_update>();
		ProductData data = GetProductInfo(productId);
		if (data != null)
		{
			soccer.user_info_update update = new soccer.user_info_update();
			update.type = soccer.user_info_update.type_enum.PRODUCT;
			update.product_id = data.productId;
			update.delta_amount = data.amount;
			updates.Add(update);
		}
		return updates;
	}

	public OtherProductData GetOtherProductInfo(int id)
	{
		OtherProductData data;
		if (otherProductsDictionary != null && otherProductsDictionary.TryGetValue(id, out data))
			return data;
		return null;
	}

	public OtherProductData GetOtherProductInfoByProductId(int productId)
	{
		OtherProductData data;
		if (otherProductsDictionaryByProductId != null && otherProductsDictionaryByProductId.TryGetValue(productId, out data))
			return data;
		return null;
	}

	public BagData GetBagInfo(int productId)
	{
		BagData data;
		if (bagsDictionary != null && bagsDictionary.TryGetValue(productId, out data))
			return data;
		return null;
	}

	public BagData GetBagInfo(BagData.BagCategory category)
	{
		foreach (BagData data in bagsDictionary.Values)
		{
			if (data.category == category)
				return data;
		}
		return null;
	}

	public TimedBagData GetTimedBagInfo(int id)
	{
		TimedBagData data;
		if (timedBagsDictionary != null && timedBagsDictionary.TryGetValue(id, out data))
			return data;
		return null;
	}

	public List<ShopSectionData> GetAllShopSections()
	{
		return shopSectionsList;
	}

	public List<SpinAndWinData.SpinPrize> GetSpinPrizes()
	{
		return spinPrizes;
	}

	public List<SpinAndWinData.SpinPrize> GetSpinPrizesFree()
	{
		return spinPrizesFree;
	}

	public Dictionary<int, SpinAndWinData.SpinPrizeProbability> GetSpinPrizeProbabilities()
	{
		return spinPrizeProbabilities;
	}

	public Dictionary<int, SpinAndWinData.SpinPrizeProbability> GetSpinPrizeProbabilitiesFree()
	{
		return spinPrizeProbabilitiesFree;
	}

	public Dictionary<int, SpecialEventDescription> GetParsedSpecialEventsData()
	{
		return eventsData;
	}

	public Dictionary<string, CupTypeDescription> GetParsedCupTypesData()
	{
		return cupTypesData;
	}

	public int GetPromoDiscountValue(string promoId)
	{
		Dictionary<string, object> promo;
		if (promoDictionary != null && promoDictionary.TryGetValue(promoId, out promo))
			return ExtractIntFromDictionary("discount", promo, 0);
		return 0;
	}

	public int GetNumberPromoEquipOwned(string promoId)
	{
		Dictionary<string, object> promo;
		if (promoDictionary == null || !promoDictionary.TryGetValue(promoId, out promo))
			return 0;
		int owned = 0;
		foreach (int itemId in extractIntArrayFromDictionary("equipItemIds", promo))
		{
			if (PlayerData.Instance.GetProductInfo(itemId) != null)
				owned++;
		}
		return owned;
	}

	public string GetTreatABTestRawTextData()
	{
		return ExtractNullableString("treatABTestData", generalDictionary);
	}

	public Dictionary<string, PromoSystemData> GetMcPromoSystemData()
	{
		Dictionary<string, PromoSystemData> result = new Dictionary<string, PromoSystemData>();
		if (mcPromoSystems != null)
		{
			foreach (PromoSystemData data in mcPromoSystems)
				result[data.PromoSystemID] = data;
		}
		return result;
	}

	public void ParseEndlessInfiniteMatchesForCareer(out bool enabled, out int productId)
	{
		enabled = ParseABTest("endlessInfiniteMatchesEnabled", generalDictionary, false);
		productId = ExtractIntFromDictionary("endlessInfiniteMatchesProductId", generalDictionary, -1);
	}

	public LevelPerceptionManager.Configuration ParseLevelPerceptionConfiguration()
	{
		LevelPerceptionManager.Configuration configuration = new LevelPerceptionManager.Configuration();
		Dictionary<string, object> data = FirstRow("levelPerception");
		configuration.maxDataInRam = ExtractIntFromDictionary("maxDataInRam", data, 0);
		configuration.maxDataOnDisk = ExtractIntFromDictionary("maxDataOnDisk", data, 0);
		configuration.maxTimePeriod = ExtractIntFromDictionary("maxTimePeriod", data, 0);
		configuration.recoveryPeriod = ExtractIntFromDictionary("recoveryPeriod", data, 0);
		return configuration;
	}

	public List<SpecialEventLoopPrizeConfigurationInformations> GetAllPossibleSpecialEventLoopPrizes(string rewardId)
	{
		List<SpecialEventLoopPrizeConfigurationInformations> prizes = new List<SpecialEventLoopPrizeConfigurationInformations>();
		if (!latestConfiguration.ContainsKey("cupEventsLoopPrizes"))
			return prizes;

		foreach (Dictionary<string, object> data in latestConfiguration["cupEventsLoopPrizes"] as List<object>)
		{
			if (ExtractStringFromDictionary("rewardId", data, string.Empty) != rewardId)
				continue;
			SpecialEventLoopPrizeConfigurationInformations prize = new SpecialEventLoopPrizeConfigurationInformations();
			prize.rewardId = rewardId;
			prize.fromLevel = ExtractIntFromDictionary("fromLevel", data, 0);
			prize.toLevel = ExtractIntFromDictionary("toLevel", data, int.MaxValue);
			prize.fromAttempt = ExtractIntFromDictionary("fromAttempt", data, 0);
			prize.toAttempt = ExtractIntFromDictionary("toAttempt", data, int.MaxValue);
			prize.coins = ExtractIntFromDictionary("coins", data, 0);
			prize.commonCards = ExtractIntFromDictionary("commonCards", data, 0);
			prize.premiumCards = ExtractIntFromDictionary("premiumCards", data, 0);
			prize.vipCards = ExtractIntFromDictionary("vipCards", data, 0);
			prize.randomCards = ExtractIntFromDictionary("randomCards", data, 0);
			prize.extraItemId = ExtractIntFromDictionary("extraItemId", data, 0);
			prize.extraItemQuantity = ExtractIntFromDictionary("extraItemQuantity", data, 0);
			prize.prizeId = ExtractNullableString("prizeId", data);
			prize.infoPopupTextId = ExtractNullableString("infoPopupTextId", data);
			prizes.Add(prize);
		}
		return prizes;
	}
}
