/*
 * Answers the promo system's questions about the player and the client using the game's
 * singletons. String properties map names such as login type, paying status or tutorial progress
 * to fixed tokens. Number properties return player level, currency balances, client version or
 * promo equipment counts. A/B test lookups go through SoccerABTests, and unrecognised names yield
 * an empty string or 0. GetPromoAbTestEventsFromConfiguration turns the treatment A/B
 * configuration into a map from active test ids to their post events.
 */
using UnityEngine;
using soccer;
using System.Collections.Generic;
using Data;
using CyveNix;
using CyveNix.Components;

public class SoccerPromoDataAccessDelegate : PromoDataAccess
{
	private CyveNix.PromoAbTestData abTestData;
	
	//-----------------------------------------------------------------------------
	public SoccerPromoDataAccessDelegate()
	{
	}

	public void SetAbTestData(CyveNix.PromoAbTestData abTestData)
	{
		this.abTestData = abTestData;
	}

	//--------
	// PromoDataAccess Methods
	//--------
	public string GetClientLanguage()
	{
		return LocalizationManager.Instance.CurrentLangID_TwoChars;
	}
	
	public string GetCurrentPlatform()
	{
		// Only Android and iPhone players are told apart; any other runtime platform reports
		// unknown.
		RuntimePlatform platform = Application.platform;
		
		if (platform == RuntimePlatform.Android)
		{
			return "Android";
		}
		else if (platform == RuntimePlatform.IPhonePlayer)
		{
			return "iOS";
		}
		else
		{
			return "unknown";
		}
	}

	public string GetStringProperty(string propertyType)
	{
		//Basic mappings
		if (propertyType.Equals("CountryCode"))
		{
			return PlayerData.Instance.userData.country_code;
		}
		else if (propertyType.Equals("Localization"))
		{
			return GetClientLanguage();
		}
		else if(propertyType.Equals("LoginType") && PlayerData.Instance != null)
		{
			switch ((PlayerData.Instance.loginData.realm))
			{
				case create_session.realm_enum.FB:
				return "USER_LOGGED_IN_AS_FACEBOOK";
		
				case create_session.realm_enum.GUEST:
				return "USER_LOGGED_IN_AS_GUEST";
		
				case create_session.realm_enum.GOOGLE:
				return "USER_LOGGED_IN_AS_GOOGLE";
		
				// All three MC realms share one login token.
				case create_session.realm_enum.MC:
				case create_session.realm_enum.MC_EMAIL:
				case create_session.realm_enum.MC_GANG:
				return "USER_LOGGED_IN_AS_NORRONOR";
		
				default:
				return string.Empty;
			}
		}
		else if( propertyType.Equals("PayingUserStatus") && SoccerInApps.Instance != null)
		{
			return (SoccerInApps.Instance.UserIsPurchaser) ? "IS_PAYING_USER" : "IS_NONPAYING_USER";
		}
		else if( propertyType.Equals("TutorialStatus") )
		{
			bool isTutorialDone = Manager<TutorialManager>.Get().GetStateDone(typeof(OpenTimedBagsTutorial));
			return (isTutorialDone) ? "TUTORIAL_DONE" : "TUTORIAL_IN_PROGRESS";
		}
		else
		{
			return string.Empty;
		}
	}
	
	public string GetStringProperty(string propertyType, Dictionary<string, object> propertyInfo)
	{
		if (propertyType.Equals("ABtest"))
		{
			// Only the first key of propertyInfo is used, as the test id; an empty dictionary
			// yields an empty string.
			Dictionary<string, object>.KeyCollection.Enumerator keysEnumerator = propertyInfo.Keys.GetEnumerator();
			if (!keysEnumerator.MoveNext())
			{
				return string.Empty;
			}
			string abTestId = keysEnumerator.Current;
			string abTestGroupValue = propertyInfo[abTestId] as string;
			return GetGroupForAbTest(abTestId);
		}
		else 
		{
			return string.Empty;
		}
	}
	
	public double GetNumberProperty(string propertyType)
	{
		if (PlayerData.Instance == null)
		{
			return 0;
		}
		
		switch (propertyType)
		{
		case "UserLevel":
			return PlayerData.Instance.userData.level;
		
		case "HardCurrencyBalance":
			return PlayerData.Instance.userData.hardCurrency;
		
		case "SoftCurrencyBalance":
			return PlayerData.Instance.userData.softCurrency;

		case "ClientVersion":
			return ConfigurationManager.Instance.GetClientVersionId(ServerConnection.CLIENT_VERSION);

		default:
			// Names take the form Promotion-<id>: e.g. Promotion-12 splits into Promotion and 12,
			// and the owned count of promo equipment 12 is returned.
			if (propertyType.StartsWith("Promotion"))
			{
				string[] info = propertyType.Split('-');
				return ConfigurationManager.Instance.GetNumberPromoEquipOwned(info[1]);
			}
			else
				return 0;
		}
	}
	
	//--------
	// Custom Methods
	//--------
	public string GetGroupForAbTest(string testId)
	{
		if (SoccerABTests.Instance == null)
		{
			return string.Empty;
		}
		
		// Returns empty while the A/B test singleton is not available.
		return SoccerABTests.Instance.GetGroupForAbTest(testId);
	}
	
	public System.Collections.Generic.Dictionary<string, string> GetPromoAbTestEventsFromConfiguration()
	{
		System.Collections.Generic.Dictionary<string, string> eventsByTrigger = new System.Collections.Generic.Dictionary<string, string>();
		
		string rawData = ConfigurationManager.Instance.GetTreatABTestRawTextData();
		if(string.IsNullOrEmpty(rawData))
		{
			return eventsByTrigger;
		}
		
		// The raw data is a property list nested as test id, then group name, then a treatment
		// entry whose postEvent holds a string.
		PList treatAbDefinitions = new PList(rawData);
		
		if(treatAbDefinitions == null)
		{
			return eventsByTrigger;
		}
		
		foreach(string testId in treatAbDefinitions.Keys)
		{
			//Filter by active abTestGroup
			if (SoccerABTests.Instance == null || !SoccerABTests.Instance.IsAbTestActive(testId))
			{
				continue;
			}
			
			PList testInfo = treatAbDefinitions[testId];
			
			if(testInfo.Keys.Count == 0)
			{
				continue;
			}
			
			//Get group
			string abGroupForTest = SoccerABTests.Instance.GetGroupForAbTest(testId);
			
			//Get info for that group
			if(!testInfo.ContainsKey(abGroupForTest))
			{
				continue;
			}
			
			PList treatmentInfo = testInfo[abGroupForTest];
			
			if(treatmentInfo.Keys.Count == 0)
			{
				continue;
			}
			
			//Get postEvent for that treatment (postEvent can be None)
			if(!treatmentInfo.ContainsKey("postEvent"))
			{
				continue;
			}
			
			PList postEventPList = treatmentInfo["postEvent"];
			if(postEventPList == null)
			{
				continue;
			}
			
			string postEventVal = postEventPList.Str;
			eventsByTrigger.Add(testId, postEventVal);
		}
		
		return eventsByTrigger;
	}
	
	public bool PlayerOwnsProduct(string productId)
	{
		int productIdInt = -1;
		
		// An unparsable id leaves productIdInt at 0, and only positive ids are checked against the
		// player's products, so e.g. abc or -5 returns false.
		int.TryParse(productId, out productIdInt);
		
		return (productIdInt>0 && PlayerData.Instance.OwnProduct(productIdInt));
	}
}
