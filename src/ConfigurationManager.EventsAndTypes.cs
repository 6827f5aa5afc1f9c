/*
 * Builds the special-event tables from the loaded configuration, answers A/B-tested settings, and
 * declares several nested data types used by the manager. ParseSpecialEvents reads three config
 * lists in a fixed order. Event rows become SpecialEventDescription entries keyed by id, stage
 * rows are attached to events already kept, and cup-type rows are grouped by name with their
 * variants. The results go to SpecialEventsManager when one exists. GetSpecialEventsNotices
 * filters a notices table by event id on each call, and the ParseABTest overloads read a setting
 * either as a plain value or from a per-group table chosen by the player's A/B group.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public partial class ConfigurationManager : MonoBehaviour
{
	private void ParseSpecialEvents()
	{
		// All three lists must be present. If any is missing, nothing is rebuilt and eventsData
		// and cupTypesData keep whatever they held before.
		if (!latestConfiguration.ContainsKey ("cupEventsList")
			|| !latestConfiguration.ContainsKey ("cupEventsStagesList")
			|| !latestConfiguration.ContainsKey ("cupEventsCupTypes")) {
			Debug.LogWarning ("Didn't export special event data in config!");
			return;
		}

		// Events whose clientMinVersion is above this id are skipped, so this build only sees
		// events meant for its version or older.
		int clientVersion = GetClientVersionId (ServerConnection.CLIENT_VERSION);
		eventsData = new Dictionary<int, SpecialEventDescription> ();
		var eventsDefsList = latestConfiguration ["cupEventsList"] as List<object>;
		foreach (var eventDefinition in eventsDefsList)
		{
			var eventDef = eventDefinition as Dictionary<string, object>;
			// The default of 0 means an event row without clientMinVersion is always kept.
			if (ExtractIntFromDictionary ("clientMinVersion", eventDef, 0) > clientVersion) {
				continue;
			}
			SpecialEventDescription eventData = new SpecialEventDescription ();
			eventData.id = ExtractIntFromDictionary ("id", eventDef, 0);
			eventData.nameId = ExtractNullableString ("nameId", eventDef);
			eventData.otherNameId = ExtractNullableString ("otherNameId", eventDef);
			eventData.assetBundlePackageName = ExtractNullableString ("assetBundlePackageName", eventDef);
			eventData.cupTypeName = ExtractNullableString ("cupTypeName", eventDef);
			eventData.cupVariantName = ExtractNullableString ("cupVariantName", eventDef);
			eventData.myCupItemId = ExtractIntFromDictionary ("myCupItemId", eventDef, 0);
			eventData.numberOfLifes = ExtractIntFromDictionary ("numberOfLifes", eventDef, 0);
			eventData.ticketProductId = ExtractNullableString ("ticketProductId", eventDef);
			// The config key read here is clientMinLevel, not minEntryLevel.
			eventData.minEntryLevel = ExtractIntFromDictionary ("clientMinLevel", eventDef, 0);
			eventData.startPushTextId = ExtractNullableString ("startPushTextId", eventDef);
			eventData.endPushTextId = ExtractNullableString ("endPushTextId", eventDef);
			eventData.afterEndPushTextId = ExtractNullableString ("afterEndPushTextId", eventDef);
			eventData.startNotifCustomDate = ExtractGDateFromDictionary ("startNotifCustomDate", eventDef);
			eventData.startNotifTime = ExtractStringFromDictionary ("startNotifTime", eventDef, string.Empty);
			eventData.startDate = ExtractGDateFromDictionary ("startDate", eventDef);
			// Defaults when absent: 12 hours here, 30*60 = 1800 seconds for maxDelaySec, and 13
			// hours for beforeEndNotifHours.
			eventData.hoursBeforeBotCanDisplayCup = ExtractIntFromDictionary ("hoursBeforeBotCanDisplayCup", eventDef, 12);
			eventData.startNotifMaxDelaySec = ExtractIntFromDictionary ("maxDelaySec", eventDef, 30*60);
			eventData.beforeEndNotifHours = ExtractIntFromDictionary ("beforeEndNotifHours", eventDef, 13);	
			// Math.Max clamps negative configured values to 0: -60 becomes 0 and 120 stays 120.
			// The next two fields follow the same rule.
			eventData.beforeEndMaxPrevSecs = Math.Max (0, ExtractIntFromDictionary ("beforeEndMaxPrevSecs", eventDef, 0));	
			eventData.afterEndNotifHours = Math.Max (0, ExtractIntFromDictionary ("afterEndNotifHours", eventDef, 0));
			eventData.afterEndDelaySecs = Math.Max (0, ExtractIntFromDictionary ("afterEndDelaySecs", eventDef, 0));
			eventData.customEventTag = ExtractNullableString ("customEventTag", eventDef);
			eventData.customEventTagFallback = ExtractNullableString ("customEventTagFallback", eventDef);
			// The config key has a capital ID, unlike the field name.
			eventData.scoreboardId = ExtractNullableString ("scoreboardID", eventDef);
			eventData.stages = new List<SpecialEventStageDescription> ();
			// These flags are stored as ints, so any value above 0 is true, and 0, a negative
			// number or a missing entry gives false.
			eventData.isEndless = (ExtractIntFromDictionary ("isEndless", eventDef, 0) > 0);
			eventData.hasFixedLength = (ExtractIntFromDictionary ("hasFixedLength", eventDef, 0) > 0);
			eventData.enterPopupDescription = ExtractNullableString("enterPopupDescription", eventDef);
			eventData.customEnterLabel = ExtractNullableString("customEnterLabel", eventDef);
			// The indexer assignment means a later row with the same id replaces the earlier one
			// instead of throwing.
			eventsData [eventData.id] = eventData;
		}

		var stagesList = latestConfiguration ["cupEventsStagesList"] as List<object>;
		foreach (var stageDefinition in stagesList) {
			var stageDef = stageDefinition as Dictionary<string, object>;
			// chapterId links a stage to an event id. Stages of events skipped by the version
			// filter, or of unknown ids, are dropped.
			int eventId = ExtractIntFromDictionary ("chapterId", stageDef, 0);
			if (eventsData.ContainsKey (eventId)) {
				var stageData = new SpecialEventStageDescription ();
				stageData.stageId = ExtractIntFromDictionary ("id", stageDef, 0);
				stageData.stagePosition = ExtractIntFromDictionary ("position", stageDef, 0);
				// The cup string is formatted with ForceCapitalize before it is matched to
				// SpecialEventCup, with None as the default.
				stageData.cup = ExtractEnumFromDictionary<SpecialEventCup> ("cup", stageDef, SpecialEventCup.None, StringFormatExtraction.ForceCapitalize);
				stageData.prizeId = ExtractNullableString ("prizeId", stageDef);
				stageData.rewardId = ExtractStringFromDictionary ("rewardId", stageDef, string.Empty);
				// Stages go in through InsertSort on the list that was created empty for each
				// event above.
				eventsData [eventId].stages.InsertSort (stageData);
			}
		}

		cupTypesData = new Dictionary<string, CupTypeDescription> ();
		var cupTypesList = latestConfiguration ["cupEventsCupTypes"] as List<object>;
		foreach (var cupTypeDefinition in cupTypesList) {
			var cupTypeDef = cupTypeDefinition as Dictionary<string, object>;
			// cupTypeName is the grouping key, and rows that share it become one
			// CupTypeDescription.
			string name = ExtractNullableString ("cupTypeName", cupTypeDef);

			// For a repeated name only the variant is added, through InsertIfNotPresent. The asset
			// bundle package name of later rows is not read, so the first row's value is kept.
			if (cupTypesData.ContainsKey (name)) {
				var cupData = cupTypesData [name];
				cupData.variants.InsertIfNotPresent (new CupTypeDescription.Variant(ExtractNullableString ("cupVariantName", cupTypeDef)));
			} else {
				var cupData = new CupTypeDescription ();
				cupData.name = name;
				cupData.assetBundlePackageName = ExtractNullableString ("assetBundlePackageName", cupTypeDef);
				cupData.variants = new List<CupTypeDescription.Variant> ();
				cupData.variants.Add (new CupTypeDescription.Variant(ExtractNullableString ("cupVariantName", cupTypeDef)));
				cupTypesData.Add (name, cupData);
			}
		}
		// The handoff happens only when a SpecialEventsManager exists. Otherwise the tables stay
		// on this manager.
		if (Manager<SpecialEventsManager>.Get () != null) {
			Manager<SpecialEventsManager>.Get ().Initialize (eventsData, cupTypesData);
		}
	}
		
	/// <summary>
	/// Returns null when the notices table is missing, but an empty list when the table exists and
	/// no row matches eventId. The list is rebuilt from the config on every call.
	/// </summary>
	public List<EventNoticeData> GetSpecialEventsNotices(int eventId)
	{
		if (!latestConfiguration.ContainsKey ("cupEventsNotices")) {
			Debug.LogWarning ("Didn't find event notices table in config!");
			return null;
		}

		List<EventNoticeData> result = new List<EventNoticeData> ();
		var eventNoticesList = latestConfiguration ["cupEventsNotices"] as List<object>;
		foreach (var eventNoticeDictionary in eventNoticesList) {
			var eventNoticeDef = eventNoticeDictionary as Dictionary<string, object>;
			if (ExtractIntFromDictionary ("eventId", eventNoticeDef, 0) != eventId) {
				continue;
			}
			string timeAnchor = ExtractNullableString ("timeAnchor", eventNoticeDef);
			// Rows whose timeAnchor is not a declared EventNoticeTimeAnchor name are skipped, so
			// the Enum.Parse below only sees valid names.
			if (!Enum.IsDefined (typeof(EventNoticeTimeAnchor), timeAnchor)) {
				continue;
			}
			// maxLevel defaults to int.MaxValue, which leaves no upper level bound. pages splits
			// the comma list, so "a,b" gives two entries and a missing value gives one empty
			// string.
			EventNoticeData noticeData = new EventNoticeData ()
			{
				eventId = eventId,
				id = ExtractIntFromDictionary ("id", eventNoticeDef, 0),
				descriptionId = ExtractNullableString ("descriptionId", eventNoticeDef),
				titleId = ExtractNullableString ("titleId", eventNoticeDef),
				timeQuantity = ExtractFloatFromDictionary ("timeQuantity", eventNoticeDef, 0.0f),
				timeAnchor = (EventNoticeTimeAnchor) System.Enum.Parse (typeof(EventNoticeTimeAnchor), timeAnchor),
				minLevel = ExtractIntFromDictionary ("fromLevel", eventNoticeDef, 0),
				maxLevel = ExtractIntFromDictionary ("toLevel", eventNoticeDef, int.MaxValue),
				pages = ExtractStringFromDictionary ("visibileInPages",eventNoticeDef,string.Empty).Split(',')
			};
			result.Add (noticeData);
		}

		return result;
	}

	/// <summary>
	/// Re-parses the bag, video-ad and social lists, then asks GiftingManager to refresh its own
	/// A/B-tested values after them.
	/// </summary>
	public void ParseABTestedTabs ()
	{
		ParseBagsList ();
		ParseVideoAds ();
		ParseSocialList ();
		GiftingManager.Instance.RefreshABTestedParameters ();
	}

	/// <summary>
	/// Each accessor below reads its key from generalDictionary through ParseABTest, with the
	/// literal as the fallback.
	/// </summary>
	public bool TimedBagsInCareer()
	{
		return ParseABTest ("timedBagsInCareer", generalDictionary, false);
	}
	public int TimedBagsFrequencyPerVictory()
	{
		return ParseABTest ("timedBagsFrequencyPerVictory", generalDictionary, 1);
	}
	public bool MiniChatEnabled()
	{
		return ParseABTest ("miniChatEnabled", generalDictionary, true);
	}
	public bool MiniChatEnabledForFriendsOnly()
	{
		return ParseABTest ("miniChatEnabledForFriendsOnly", generalDictionary, false);
	}
	/// <summary>
	/// Uses the same lookup against socialDictionary, with a key and default supplied by the
	/// caller.
	/// </summary>
	public int GetAbTestedSocialParameter(string parameter, int defaultValue)
	{
		return ParseABTest (parameter, socialDictionary, defaultValue);
	}

	public bool PomPromosEnabled()
	{
		return ParseABTest ("pomPromosEnabled", generalDictionary, true);
	}

	/// <summary>
	/// Example: for {"name":"t1","A":"true","B":"false"} with the player in group B, the result is
	/// false. When t1 is not active, the control group's column is read instead. If the chosen
	/// group has no column, defaultValue is returned, and if the entry is not such a table it is
	/// read as a plain bool.
	/// </summary>
	private bool ParseABTest(string field, Dictionary<string, object> argDict, bool defaultValue = false)
	{
		Dictionary<string, object> abDict = ExtractValue(field, argDict) as Dictionary<string, object>;
		if (abDict != null && abDict.ContainsKey ("name")) 
		{
			string groupValue = string.Empty;
			if (SoccerABTests.Instance.IsAbTestActive (abDict ["name"] as string)) {
				groupValue = SoccerABTests.Instance.GetGroupForAbTest (abDict ["name"] as string);
			} else {
				groupValue = SoccerABTests.Instance.ControlGroupName;
			}

			if (abDict.ContainsKey(groupValue)) {
				string strValue = abDict [groupValue].ToString ();
				bool result = defaultValue;
				// An empty string keeps defaultValue. A non-empty string that bool.TryParse
				// rejects sets result to false, because TryParse writes false on failure.
				if (!string.IsNullOrEmpty (strValue)) {
					bool.TryParse (strValue, out result);
				}
				return result;
			} else {
				return defaultValue;
			}
		} else {
			return ExtractBoolFromDictionary(field, argDict, defaultValue);
		}
	}

	/// <summary>
	/// Int overload with the same group resolution, but its default parameter is -1.
	/// </summary>
	private int ParseABTest(string abtest, Dictionary<string, object> argDict, int defaultValue = -1)
	{
		Dictionary<string, object> abDict = ExtractValue(abtest, argDict) as Dictionary<string, object>;
		if (abDict != null && abDict.ContainsKey ("name")) {
			string groupValue = string.Empty;
			if (SoccerABTests.Instance.IsAbTestActive (abDict ["name"] as string)) {
				groupValue = SoccerABTests.Instance.GetGroupForAbTest (abDict ["name"] as string);
			} else {
				groupValue = SoccerABTests.Instance.ControlGroupName;
			}

			if (abDict.ContainsKey(groupValue)) {
				string strValue = abDict [groupValue].ToString ();
				int result = defaultValue;
				// An empty value keeps defaultValue. A non-empty value that int.TryParse cannot
				// read becomes 0, so "3" gives 3 and "x" gives 0.
				if (!string.IsNullOrEmpty (strValue)) {
					int.TryParse (strValue, out result);
				}
				return result;
			} else {
				return defaultValue;
			}
		} else {
			return ExtractIntFromDictionary(abtest, argDict, defaultValue);
		}
	}

	public static bool IsUploadingConfig = false;

	/// <summary>
	/// Inspector-editable entry that pairs a promo system id with a text asset. The hidden fields
	/// hold per-download state: the request, completion, error and the last received text.
	/// </summary>
	[System.Serializable]
	public class PromoSystemData
	{
		public string PromoSystemID;
		public TextAsset PromoTextAsset;
		[HideInInspector] public bool Downloaded;
		[HideInInspector] public WWW Request;
		[HideInInspector] public bool Error;
		[HideInInspector] public string LatestDataString;
	}

	public enum EquipStatIncreaseTypes
	{
		None = 0,
		MoreGold,
		MoreXpOnWin,
		CoinsProtection
	}

	public class CustomizationInfoData
	{
		public EquipStatIncreaseTypes stat;
		public float lv_0;
		public float lv_1;
		public float lv_2;
		public float lv_3;

		/// <summary>
		/// Maps levels 0 to 3 onto lv_0 through lv_3. Any other level, including negatives, returns
		/// -1.
		/// </summary>
		public float GetAmountByLevel(int iLevel)
		{
			if ( iLevel == 0 )
				return lv_0;
			if ( iLevel == 1 )
				return lv_1;
			if ( iLevel == 2 )
				return lv_2;
			if ( iLevel == 3 )
				return lv_3;

			return -1f;
		}
	}

	public struct IncrementalPriceData
	{
		public uint bracket;
		public uint price;
		public uint previousPrice;
		public uint freePercentage;
		public CostData.CurrencyType currency;
	}

	public struct AISkillsGoalkeeper
	{
		public float baseSaveChance;
	}

	public struct AISkillsStrikerSR
	{
		public float[] baseAngleAccuracy;
		public float[] baseBullseyeFixedAccuracy;
		public float[] baseBullseyeFixedPerfectChance;
		public float nextShotDelayMin;
		public float nextShotDelayMax;
		public float nextShotDelayMinWallsCoeff;
		public float nextShotDelayMaxWallsCoeff;
		public float nextShotDelayMinMovingWallsCoeff;
		public float nextShotDelayMaxMovingWallsCoeff;
	}

	public struct AISkillsStrikerFK
	{
		public float slowShotChance;
		public float normalShotChance;
		public float willGoalChance;
	}

	public struct LagParamsStruct
	{
		public bool InputLagEnabled;
		public float InputLagMaxRTT;
		public float InputLagMinRTT;

		public bool BallInputLagAttackerDefenderEnabled;
		public float BallInputLagAttackerDefenderThreshold;
		public float BallInputLagAttackerDefenderBigThreshold;
		public float BallInputLagAttackerDefenderFactor;
		public float BallInputLagAttackerDefenderBigFactor;

		public bool BallInputLagShootingEnabled;
		public float BallInputLagShootingLastShotWindow;
		public float BallInputLagShootingRTTLerpedAvg;
		public float BallInputLagShootingFactor;

		public bool StealInputLagEnabled;
		public float StealInputLagThreshold;
		public float StealInputLagFactor;
	}

	/// <summary>
	/// Formatting options passed to the Extract helpers, as ParseSpecialEvents does with
	/// ForceCapitalize for cup names.
	/// </summary>
	public enum StringFormatExtraction
	{
		None,
		ForceLowercase,
		ForceUppercase,
		ForceCapitalize,
		ForceLowercaseCapitalized
	}
}
