using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Soccer;
using soccer;

public class GameManager : MonoBehaviour
{
	public enum GameplayTypes
	{
		None,
		Penaltykick,
		TargetRace,
		Practice,
		Tutorial,
		MiniGame
	}

	public enum GameplayRuleTypes
	{
		None
	}

	public enum PlayerRole
	{
		HOST,
		Player,
		Opponent,
		Buddie
	}

	public enum AttackerDefenderRoleType
	{
		Attacker,
		Defender
	}

	public enum EndTurnReason
	{
		Score,
		Out,
		Timeout
	}

	public static GameManager Instance;

	public static bool isInCareerMode;
	public static bool wasInCareerModeBefore;
	public static bool isInSpecialEventMode;
	public static bool BotEnabled;
	public static bool ForceBotEnabled;
	public static bool NoBotLogicEnabled;
	public static bool WaveModeEnabled;
	public static bool TestSessionFlag;
	public static bool changedHost;
	public static bool CanShowAchiUI;

	public static bool ReceiveFriendsOnlineStatusEnabled = true;
	public static bool SendMyOnlineStatusEnabled = true;

	public static bool FreeSpinAvailable;
	public static bool CanShowFreeSpinAvailable;
	public static bool FirstSessionGiftAvailable;
	public static int DailyBonusQuantity;
	public static session_state.daily_bonus_enum DailyBonusType;
	public static bool receivedSpecialEventReward;

	public static bool ShowUpgradeInfoPanel;
	public static int UpgradeGamePrize;
	public static bool UpgradeGameInvite;
	public static int FacebookLoginPrize;
	public static bool FacebookLoginName;
	public static bool ShowFacebookFriendsInvite;
	public static bool ShowFacebookInviteLogin;
	public static List<referral_reward_info> FacebookInviteRewardList;
	public static bool mustShowGiftIncentive;

	public static int LeaguePromoIdx = -1;
	public static leaderboard_results CompetitionResultInfo;
	public static List<leaderboard_result> CompetitionAwardResultList;
	public static bool ShowLastCompetitionLeagueResult;
	public static DateTime CompetitionNotifDateTime;

	public static string PromoPackName = string.Empty;

	private const float USER_INFO_UPDATE_DELAY = 1f;

	public GameplayTypes CurrentGameplay = GameplayTypes.None;
	public GameplayTypes GameplayTypeForOffgame = GameplayTypes.Penaltykick;
	public GameplayTypes GameplayTypeForOffgameChallenge = GameplayTypes.Penaltykick;
	public int CurrentTierId;
	public CareerStageData CurrentCareerStageData;
	public AttackerDefenderRoleType PlayerAttackerDefenderRole;
	public friend_info ChallengingFriendInfo;
	public bool ChallengingFromOnlineNotif;
	public bool BoughtAPromoBag;
	public bool IsInCutScene;
	public int PlayerHits;
	public int OpponentHits;

	private bool isOffgame = true;
	private string pendingPurchaseId;
	private BagData.BagCategory pendingBagCategory;
	private double promoEndRealtime = -1;

	public bool IsOffgame { get { return isOffgame; } }

	public bool IsInPracticeGameplay { get { return !isOffgame && CurrentGameplay == GameplayTypes.Practice; } }

	public bool IsGameplayWithTurn { get { return CurrentGameplay == GameplayTypes.Penaltykick; } }

	public bool IsGameplayWithTime { get { return CurrentGameplay == GameplayTypes.TargetRace; } }

	public bool IsBotBattle { get { return BotEnabled; } }

	public TierData CurrentTierData
	{
		get
		{
			TierData tierData;
			ConfigurationManager.Instance.tiersData.TryGetValue(CurrentTierId, out tierData);
			return tierData;
		}
	}

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}

	#region Session

	public void InitSession()
	{
		ReceiveFriendsOnlineStatusEnabled = PlayerPrefs.GetInt("ReceiveFriendsOnlineStatus", 1) == 1;
		SendMyOnlineStatusEnabled = PlayerPrefs.GetInt("SendMyOnlineStatus", 1) == 1;
		NoBotLogicEnabled = PlayerPrefs.GetInt("BotLogicEnabled", 0) == 1;

		CurrentGameplay = GameplayTypes.None;
		SetupForOffgame(true);
		ConfigurationManager.Instance.ApplyToManagers();
		StageGraphicManager.Instance.LoadLastStage();
	}

	public void OnUserChanged()
	{
		isInCareerMode = false;
		wasInCareerModeBefore = false;
		isInSpecialEventMode = false;
		CurrentCareerStageData = null;
		ChallengingFriendInfo = null;
		ChallengingFromOnlineNotif = false;
		BoughtAPromoBag = false;
		pendingPurchaseId = null;

		CheckPromoActivation();
	}

	public void OnConnectionLost(bool disconnectedByServer, bool showNetworkError = false)
	{
		if (IsInPracticeGameplay && !disconnectedByServer)
			return;

		pendingPurchaseId = null;
		ChallengingFromOnlineNotif = false;

		if (!isOffgame)
		{
			if (Manager<GameplayManager>.Get() != null && Manager<GameplayManager>.Get().IsGameStarted())
				Manager<GameplayManager>.Get().QuitGame(true);

			if (TurnManager.Instance != null)
				TurnManager.Instance.ResetTurn();

			SetupForOffgame(true);
		}

		if (showNetworkError && UIRoot.Instance != null)
			UIRoot.Instance.ShowNetworkError(UINetworkError.NetworkErrorTypes.SERVER_PROBLEMS);
	}

	public void OnNetworkNotReachable()
	{
		UIRoot.Instance.ShowNetworkError(UINetworkError.NetworkErrorTypes.NETWORK_NOT_REACHABLE);
	}

	public void OnChangeLanguage()
	{
		if (UIManager.Instance != null)
			UIManager.Instance.BroadcastMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);

		if (FooterManager.Instance != null)
			FooterManager.Instance.SetupLanguage();
	}

	public void SaveLastFacebookFriendsInviteDate()
	{
		ShowFacebookFriendsInvite = false;
		PlayerPrefs.SetString(PlayerData.Instance.userData.id + "_last_fb_friends_invite", DateTime.Now.ToBinary().ToString());
		PlayerPrefs.Save();
	}

	public static void CheckUserInfoUpdateDataDelayed()
	{
		if (Instance == null)
			return;

		Instance.CancelInvoke("UpdateUserInfoInterface");
		Instance.Invoke("UpdateUserInfoInterface", USER_INFO_UPDATE_DELAY);
	}

	public static void ResetUserInfoUpdateDelayed()
	{
		if (Instance != null)
			Instance.CancelInvoke("UpdateUserInfoInterface");
	}

	private void UpdateUserInfoInterface()
	{
		if (UIManager.Instance != null)
			UIManager.Instance.BroadcastMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);

		if (FooterManager.Instance != null)
			FooterManager.Instance.RequestUpdate();
	}

	public void UpdateUIForGifts()
	{
		UpdateUserInfoInterface();
	}

	public void UpdateUiForMcPromo()
	{
		UpdateUserInfoInterface();
	}

	#endregion

	#region Pages

	public void OnChangingToPage(string pageName, bool fromGameplay = false)
	{
		if (fromGameplay)
			SetupForOffgame(true);

		if (UIBackgroundController.Instance != null && pageName != "IngamePage")
			UIBackgroundController.Instance.State = GetBackgroundState(pageName);

		// The special event's mode, set by its progress page's play, ends with the way back to the main page (the tiers page's back too).
		if (pageName == "MainPage")
			isInSpecialEventMode = false;

		if (pageName == "MainPage" && PlayerData.Instance.dataPlayerReady)
		{
			if (CompetitionAwardResultList != null && CompetitionAwardResultList.Count > 0)
				CheckCompetitionPrize();
			else
				CheckLeaguePromo();
		}
	}

	private static UIBackgroundController.States GetBackgroundState(string pageName)
	{
		switch (pageName)
		{
			case "MainPage":
				return UIBackgroundController.States.Offgame_MainPage;
			case "CustomizePage":
				return UIBackgroundController.States.Offgame_CustomizePage;
			case "OpenBagPage":
				return UIBackgroundController.States.Offgame_OpenBagPage;
			case "HubPage":
				return UIBackgroundController.States.Offgame_HubPage;
			case "ChallengeTiersPage":
				return UIBackgroundController.States.Offgame_ChallengeTiersPage;
			case "PlayWithFriendsPage":
				return UIBackgroundController.States.Offgame_PlayWithFriendsPage;
			default:
				return UIBackgroundController.States.Offgame_OtherPage;
		}
	}

	public void SetupForOffgame(bool offgame = false)
	{
		isOffgame = offgame;

		if (offgame)
		{
			IsInCutScene = false;

			if (GameAudioManager.Instance != null)
				GameAudioManager.Instance.PlayOffgameMusic();
		}

		if (GraphicPerformanceManager.Instance != null)
			GraphicPerformanceManager.Instance.OnSetupForOffGame(offgame);

		// The stage is shown in game only.
		StageGraphicManager.Instance.SetStageActive(!offgame);

		if (Manager<GameplayManager>.Get() != null && Manager<GameplayManager>.Get().GetStateData() != null && Manager<GameplayManager>.Get().GetStateData().goalNet != null)
			Manager<GameplayManager>.Get().IngameElementsHandling(!offgame);
	}

	#endregion

	#region Gameplay

	public void StartGameplay(TierData tierData, int roomId)
	{
		CurrentTierId = tierData.id;
		CurrentGameplay = tierData.gameplayType;
		PlayerHits = 0;
		OpponentHits = 0;

		if (CurrentGameplay == GameplayTypes.Practice || CurrentGameplay == GameplayTypes.MiniGame)
		{
			StartSinglePlayerGameplay(tierData);
			return;
		}

		ServerConnection.Instance.StartMultiplayerSession(roomId);
	}

	private void StartSinglePlayerGameplay(TierData tierData)
	{
		GameplayManager.GameType gameType = GameplayManager.GameType.MiniGame;
		GameplayManager.GameStartFlags flags = GameplayManager.GameStartFlags.SinglePlayer;

		if (CurrentGameplay == GameplayTypes.MiniGame && isInCareerMode && CurrentCareerStageData != null)
		{
			// A career stage's minigame: the stage's rules (its type, lives, crossbar) played on the MiniGame tier.
			tierData.miniGameType = CurrentCareerStageData.minigameData.minigameType;
			tierData.miniGameData = CurrentCareerStageData.minigameData;
		}
		if (CurrentGameplay == GameplayTypes.Practice)
		{
			// Shots at the targets, alone: a practice free kick would pass the turn to a striker that practice never places.
			gameType = GameplayManager.GameType.Targets;
			flags |= GameplayManager.GameStartFlags.Practice;
		}

		SetupForOffgame(false);
		Manager<GameplayManager>.Get().StartGame(gameType, flags, tierData);
		GoToIngamePage();
	}

	public void StartMultiplayerGameplayConfirm(GameplayTypes gameplay, bool isStartingPlayer)
	{
		CurrentGameplay = gameplay;
		SetupForOffgame(false);
		PlayerAttackerDefenderRole = isStartingPlayer ? AttackerDefenderRoleType.Attacker : AttackerDefenderRoleType.Defender;

		GameplayManager.GameType gameType = gameplay == GameplayTypes.TargetRace ? GameplayManager.GameType.Targets : GameplayManager.GameType.PenaltyKicks;
		GameplayManager.GameStartFlags flags = GameplayManager.GameStartFlags.MultiPlayer;
		if (BotEnabled)
			flags |= GameplayManager.GameStartFlags.AgainstBot;
		if (gameType == GameplayManager.GameType.PenaltyKicks && !isStartingPlayer)
			flags |= GameplayManager.GameStartFlags.StartAsGoalkeeper;

		TurnManager.Instance.SwapLogic = gameplay == GameplayTypes.TargetRace ? TurnManager.TurnSwapLogic.Together : TurnManager.TurnSwapLogic.AttackerDefender;
		TurnManager.Instance.StartTurn();

		if (Manager<CrowdManager>.Get() != null)
			Manager<CrowdManager>.Get().OnGameStarted();

		Manager<GameplayManager>.Get().StartGame(gameType, flags, CurrentTierData);
		GoToIngamePage();
	}

	private void GoToIngamePage()
	{
		if (UIManager.Instance.ActivePageName == "IngamePage")
			return;

		OnChangingToPage("IngamePage");
		UIManager.Instance.GoToPage("IngamePage");
	}

	public void SwitchRoles(bool newPos)
	{
		PlayerAttackerDefenderRole = PlayerAttackerDefenderRole == AttackerDefenderRoleType.Attacker ? AttackerDefenderRoleType.Defender : AttackerDefenderRoleType.Attacker;
		KeepRoles(newPos);
	}

	public void KeepRoles(bool newPos)
	{
		if (PlayerAttackerDefenderRole == AttackerDefenderRoleType.Attacker)
			Manager<GameplayManager>.Get().SwitchToStriker(newPos);
		else
			Manager<GameplayManager>.Get().SwitchToGoalkeeper(newPos);
	}

	public void ResetGameplay()
	{
		PlayerHits = 0;
		OpponentHits = 0;
		PlayerAttackerDefenderRole = AttackerDefenderRoleType.Attacker;
		IsInCutScene = false;

		if (!isOffgame)
		{
			if (Manager<GameplayManager>.Get() != null && Manager<GameplayManager>.Get().IsGameStarted())
				Manager<GameplayManager>.Get().QuitGame(true);

			SetupForOffgame(true);
		}
	}

	public void EndGameplay(bool showRewards)
	{
		if (ServerConnection.Instance.CurrentState == ClientState.Playing)
			ServerConnection.Instance.EndGame();

		if (Manager<GameplayManager>.Get().IsGameStarted())
			Manager<GameplayManager>.Get().QuitGame(!showRewards);

		TurnManager.Instance.ResetTurn();
		ServerConnection.Instance.CurrentState = ClientState.Offgame;

		if (showRewards)
		{
			OnChangingToPage("RewardPage", true);
			UIManager.Instance.GoToPage("RewardPage");
		}
		else
		{
			SetupForOffgame(true);
		}
	}

	public void OnAbortMatch(string motivation)
	{
		Debug.Log("Match aborted: " + motivation);

		if (SoccerAnalyticsEvents.Instance != null)
			SoccerAnalyticsEvents.Instance.OnMatchAborted();

		if (CurrentGameplay == GameplayTypes.Tutorial || CurrentGameplay == GameplayTypes.Practice || CurrentGameplay == GameplayTypes.MiniGame)
		{
			if (CurrentGameplay == GameplayTypes.MiniGame && isInCareerMode && CurrentCareerStageData != null)
			{
				ServerConnection.Instance.SendCareerSPEnded(0, CurrentCareerStageData.ID);
				ServerConnection.Instance.RemovePendingMatch(ServerConnection.PendingMatch.Minigame);
			}

			if (Manager<GameplayManager>.Get().IsGameStarted())
				Manager<GameplayManager>.Get().QuitGame(true);

			string pageName = isInCareerMode ? "Career3DPage" : "MainPage";
			OnChangingToPage(pageName, true);
			UIManager.Instance.GoToPage(pageName);
		}
		else if (BotEnabled)
		{
			ServerConnection.Instance.SendBotMatchEnded(0, UIRoot.Instance.IngamePage.PlayerHits, UIRoot.Instance.IngamePage.OpponentHits,
				UIRoot.Instance.IngamePage.PlayerHits, UIRoot.Instance.IngamePage.OpponentHits, true, CurrentTierId,
				isInCareerMode && CurrentCareerStageData != null ? CurrentCareerStageData.ID : -1);
			ServerConnection.Instance.RemovePendingMatch(ServerConnection.PendingMatch.Bot);
		}
		else
		{
			req quitData = new req();
			quitData.type = req.type_enum.REQ_QUIT_MATCH;
			ServerConnection.Instance.SendRequest(quitData, BotEnabled, true);
			ServerConnection.Instance.StopStartTurnReceivedDelayedCoroutine(); // a turn's start under way: the match it starts is left
		}
	}

	public IEnumerator Reward()
	{
		IsInCutScene = true;

		if (Manager<CrowdManager>.Get() != null)
			Manager<CrowdManager>.Get().OnGameEnded(ServerConnection.Instance.CurrentEndGameStatus.GetGameWon());

		GameplayManager gameplayManager = Manager<GameplayManager>.Get();
		if (gameplayManager != null && gameplayManager.GetStateData() != null && gameplayManager.GetStateData().cameraManager != null)
			gameplayManager.GetStateData().cameraManager.SetState(Soccer.Cameras.CamStates.FinishGameCutscene);

		if (isInCareerMode)
		{
			float waitStart = Time.realtimeSinceStartup;
			while (CareerManager.Instance.WaitingUpdateStatus && Time.realtimeSinceStartup - waitStart < ConfigurationManager.Instance.GetMaxWaitingForMatching())
				yield return null;
		}

		IsInCutScene = false;
		// Offgame comes with the callers' change to RewardPage: a minigame's end runs this on the stage, which offgame switches off.
		CheckUserInfoUpdateDataDelayed();
	}

	#endregion

	#region Shop

	public void BuyBag(BagData.BagCategory bagCategory)
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			OnNetworkNotReachable();
			return;
		}

		BagData bagData = ConfigurationManager.Instance.GetBagInfo(bagCategory);
		ProductData productData = bagData != null ? ConfigurationManager.Instance.GetProductInfo(bagData.id) : null;
		if (productData == null)
		{
			Debug.LogError("BuyBag: no product for bag " + bagCategory);
			return;
		}

		CostData cost = new CostData(productData.price, productData.currency);
		if (!PlayerData.Instance.CanAfford(cost.currencyType, cost.cost))
		{
			ShowNotEnoughCurrency(cost.currencyType);
			return;
		}

		pendingBagCategory = bagCategory;
		pendingPurchaseId = productData.id;
		ServerConnection.Instance.PurchaseProduct(productData.id);
	}

	public void BuyDealProduct(string dealName, int price, string currency)
	{
		CostData cost = new CostData(price, currency);
		if (!PlayerData.Instance.CanAfford(cost.currencyType, cost.cost))
		{
			ShowNotEnoughCurrency(cost.currencyType);
			return;
		}

		pendingPurchaseId = dealName;
		ServerConnection.Instance.PurchaseProduct(dealName);
	}

	public void BuyProductByPurchaseId(string purchaseId, int shopIndex, float delay)
	{
		StartCoroutine(BuyProductByPurchaseIdDelayed(purchaseId, shopIndex, delay));
	}

	private IEnumerator BuyProductByPurchaseIdDelayed(string purchaseId, int shopIndex, float delay)
	{
		yield return new WaitForSeconds(delay);

		ProductData productData = ConfigurationManager.Instance.GetProductInfo(purchaseId);
		if (productData == null)
		{
			Debug.LogError("BuyProductByPurchaseId: unknown product " + purchaseId + " (shop index " + shopIndex + ")");
			yield break;
		}

		CostData cost = new CostData(productData.price, productData.currency);
		if (cost.currencyType == CostData.CurrencyType.Matrix)
		{
			SoccerInApps.Instance.PurchaseProduct(productData.id);
			yield break;
		}

		if (!PlayerData.Instance.CanAfford(cost.currencyType, cost.cost))
		{
			ShowNotEnoughCurrency(cost.currencyType);
			yield break;
		}

		pendingPurchaseId = productData.id;
		ServerConnection.Instance.PurchaseProduct(productData.id);
	}

	private void ShowNotEnoughCurrency(CostData.CurrencyType currencyType)
	{
		string area = currencyType == CostData.CurrencyType.HardCurrency ? "Cash" : "Coins";

		UIPopup frontPopup = UIManager.Instance.FrontPopup;
		if (frontPopup != null && frontPopup.GetComponent<UIShopScrollerPage>() != null)
		{
			UIRoot.Instance.ShopScrollerPage.shopScroller.AnimateTo(area, 0.3f);
			return;
		}

		UIShopScrollerPage.areaToBeShownAtStartup = area;
		UIShopScrollerPage.shopOpenedFromFooter = false;
		UIManager.Instance.PushPopup("ShopScrollerPage");
	}

	public void OnPurchaseProductResponse(purchase_product_result data, List<user_info_update> products)
	{
		bool wasPending = pendingPurchaseId != null && pendingPurchaseId == data.purchase_id;
		pendingPurchaseId = null;

		CheckUserInfoUpdateDataDelayed();

		if (!wasPending)
			return;

		BagData bagData = ConfigurationManager.Instance.GetBagInfo(pendingBagCategory);
		ProductData bagProduct = bagData != null ? ConfigurationManager.Instance.GetProductInfo(bagData.id) : null;
		if (bagProduct == null || bagProduct.id != data.purchase_id)
			return;

		UIShopPopup.SelectedBagCategory = pendingBagCategory;

		UIPopup frontPopup = UIManager.Instance.FrontPopup;
		if (frontPopup != null && (frontPopup.GetComponent<UIShopPopup>() != null || frontPopup.GetComponent<UIShopScrollerPage>() != null))
		{
			frontPopup.SendMessage("OnBagBought", SendMessageOptions.DontRequireReceiver);
		}
		else if (UIManager.Instance.ActivePageName != "OpenBagPage")
		{
			OnChangingToPage("OpenBagPage");
			UIManager.Instance.GoToPage("OpenBagPage");
		}
	}

	public void OnEquipBall(BallJsonData ballData)
	{
		Manager<BallsManager>.Get().onEquipBall(ballData.id);
	}

	#endregion

	#region Bonuses and competitions

	public float TimeToNextFreeSpin()
	{
		if (ServerConnection.Instance.FreeSpinDataReceiveTime < 0f)
			return -1f;

		return ServerConnection.Instance.FreeSpinSecsUntilNext - (PluginsUtils.GetNativeRealtimeSinceStartup() - ServerConnection.Instance.FreeSpinDataReceiveTime);
	}

	public float TimeToNextCompetition()
	{
		if (ServerConnection.Instance.CompetitionDataReceiveTime < 0f)
			return -1f;

		return ServerConnection.Instance.CompetitionSecsUntilNext - (PluginsUtils.GetNativeRealtimeSinceStartup() - ServerConnection.Instance.CompetitionDataReceiveTime);
	}

	public float TimeToNextFreeCoinsBonus()
	{
		if (ServerConnection.Instance.FreeCoinsBonusData == null || ServerConnection.Instance.FreeCoinsBonusDataReceiveTime < 0f)
			return -1f;

		return ServerConnection.Instance.FreeCoinsBonusData.secs_until_next_bonus - (PluginsUtils.GetNativeRealtimeSinceStartup() - ServerConnection.Instance.FreeCoinsBonusDataReceiveTime);
	}

	public bool IsFreeCoinsBonusReady(bool ignoreConnection)
	{
		if (!ignoreConnection && (!ServerConnection.Instance.IsConnected() || PlayerData.Instance.loginData.offlineMode))
			return false;

		return ServerConnection.Instance.FreeCoinsBonusData != null && TimeToNextFreeCoinsBonus() <= 0f;
	}

	public static leaderboard_award GetLeaderboardAward(leaderboard_result result)
	{
		if (result == null)
			return null;

		return result.award;
	}

	public void CheckCompetitionPrize()
	{
		if (CompetitionAwardResultList == null || CompetitionAwardResultList.Count == 0)
			return;

		List<leaderboard_result> results = CompetitionAwardResultList;
		CompetitionAwardResultList = null;
		UIRoot.Instance.ShowCompetitionPrizePanel(results);
	}

	public void CheckLeaguePromo()
	{
		if (LeaguePromoIdx < 1)
			return;

		int leagueIdx = LeaguePromoIdx;
		LeaguePromoIdx = -1;
		UIRoot.Instance.ShowLeaguePromoPanel(leagueIdx);
	}

	#endregion

	#region Promotions

	public void CheckPromoActivation()
	{
		promoEndRealtime = -1;

		if (PromoManager.Instance == null)
			return;

		UIPromoPanelInterface promoPanel = PromoManager.Instance.GetActivePromoPanel();
		if (promoPanel == null)
			return;

		string promoId = promoPanel.GetPromoId();
		string productId = PromoManager.Instance.GetConfigData(promoId, "purchase_id_" + promoPanel.GetBoughtItemIdx());
		if (!string.IsNullOrEmpty(productId) && IsPromoPurchased(productId))
		{
			PromoManager.Instance.RemovePromoPanel(promoId);
			return;
		}

		float duration;
		if (float.TryParse(PromoManager.Instance.GetConfigData(promoId, "duration"), out duration))
			promoEndRealtime = PluginsUtils.GetNativeRealtimeSinceStartup() + duration;
	}

	public float GetPromoElapseTime()
	{
		if (promoEndRealtime < 0)
			return -1f;

		return (float)(promoEndRealtime - PluginsUtils.GetNativeRealtimeSinceStartup());
	}

	public void SavePromoPurchased(string productId)
	{
		PlayerPrefs.SetInt(PlayerData.Instance.userData.id + "_promo_purchased_" + productId, 1);
		PlayerPrefs.Save();
	}

	private bool IsPromoPurchased(string productId)
	{
		return PlayerPrefs.GetInt(PlayerData.Instance.userData.id + "_promo_purchased_" + productId, 0) == 1;
	}

	#endregion

	#region Time strings

	public string GetTimeString(TimeSpan time, bool showSeconds = false)
	{
		int hours = Math.Max((int)time.TotalHours, 0);
		int minutes = Math.Max(time.Minutes, 0);
		int seconds = Math.Max(time.Seconds, 0);

		string result = string.Empty;
		if (hours > 0)
			result += GetTimeUnitString("time_hour_text", hours, false) + " ";

		if (hours > 0 || minutes > 0)
			result += GetTimeUnitString("time_minute_text", minutes, hours > 0);

		if (showSeconds || hours == 0)
		{
			if (result.Length > 0 && !result.EndsWith(" "))
				result += " ";
			result += GetTimeUnitString("time_second_text", seconds, hours > 0 || minutes > 0);
		}

		return result.Trim();
	}

	public string GetLimitedTimeString(TimeSpan time, int maxUnits, bool padded)
	{
		int[] values = { Math.Max((int)time.TotalHours, 0), Math.Max(time.Minutes, 0), Math.Max(time.Seconds, 0) };
		string[] keys = { "time_hour_text", "time_minute_text", "time_second_text" };

		int first = 0;
		while (first < values.Length - 1 && values[first] == 0)
			first++;

		string result = string.Empty;
		for (int i = first; i < values.Length && i < first + maxUnits; i++)
		{
			if (result.Length > 0)
				result += " ";
			result += GetTimeUnitString(keys[i], values[i], padded || i > first);
		}
		return result;
	}

	private static string GetTimeUnitString(string key, int value, bool twoDigits)
	{
		string valueString = twoDigits && value < 10 ? "0" + value : value.ToString();
		return LocalizationManager.Instance.GetLocaleString(key).Replace("$", valueString);
	}

	#endregion
}
