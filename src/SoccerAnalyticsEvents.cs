// The game's analytics: keeps each tracked activity's data and records its events through the analytics service (which logs them).
using System.Collections.Generic;
using AnalyticsService;
using JalneLio.Utils;
using Soccer;
using Soccer.Player;
using SoccerAnalytics.EventsData;
using SoccerAnalytics.Utils;
using UnityEngine;

public class SoccerAnalyticsEvents : Manager<SoccerAnalyticsEvents>
{
	const string firstPurchaseKey = "analytics_first_purchase_done";

	readonly MatchData matchData = new MatchData();
	readonly MatchMakingData matchMakingData = new MatchMakingData();
	readonly SpinWinData spinWinData = new SpinWinData();
	readonly SportBagData sportBagData = new SportBagData();
	readonly TutorialData tutorialData = new TutorialData();
	readonly ShopVisitData shopVisitData = new ShopVisitData();
	readonly UpgradeData upgradeData = new UpgradeData();
	readonly VideoAdsEventData videoAdsData = new VideoAdsEventData();
	readonly CustomizationData customizationData = new CustomizationData();
	readonly FacebookChallengeData facebookChallengeData = new FacebookChallengeData();
	readonly CupEventData cupEventData = new CupEventData();
	readonly GiftingData giftingData = new GiftingData();

	bool isPayingCustomer;
	float customizationEnterTime;
	string freeCoinsPlacement = string.Empty;

	public static SoccerAnalyticsEvents Instance
	{
		get { return Manager<SoccerAnalyticsEvents>.Get(); }
	}

	void Track(string eventId, Dictionary<string, object> parameters)
	{
		ParametersBuilder.LogParamsDict(parameters);
		Analytics.LogEvent(eventId, parameters);
	}

	public string GetEquippedSkin(bool striker)
	{
		soccer.PlayerCustomizationDataHolder holder = Manager<soccer.PlayerCustomizationDataHolder>.Get();
		if (holder == null)
			return string.Empty;

		List<int> items = holder.GetDataList((int)(striker ? UICustomizePage.SlotEnum.striker : UICustomizePage.SlotEnum.goalkeaper));
		return items == null ? string.Empty : string.Join("-", items);
	}

	#region Session and purchases

	public void OnSessionStateReceived()
	{
		Analytics.SetUserId(PlayerData.Instance.userData.id);
	}

	public void OnPayingCustomerInfo(bool isPayingCustomer)
	{
		this.isPayingCustomer = isPayingCustomer;
	}

	public void OnInAppPurchase(InAppPurchase purchase)
	{
		bool isFirstPurchase = !isPayingCustomer && PlayerPrefs.GetInt(firstPurchaseKey, 0) == 0;
		PlayerPrefs.SetInt(firstPurchaseKey, 1);
		isPayingCustomer = true;
		Track(EventsIds.InAppPurchase, ParametersBuilder.InAppPurchase(purchase, isFirstPurchase));
	}

	public void OnInAppPurchaseEventId(string eventId)
	{
		ulong id;
		if (ulong.TryParse(eventId, out id))
			shopVisitData.OnInAppPurchaseEventId(id);
	}

	public void OnPromoPurchaseFinished(string promoSystemId, string promoId, string productId, bool success)
	{
		Track(EventsIds.Offer, ParametersBuilder.Offer(promoSystemId, promoId, UIManager.Instance.ActivePageName, false, success));
	}

	public void OnPromoPopupDismissed(string promoSystemId, string offerId)
	{
		Track(EventsIds.Offer, ParametersBuilder.Offer(promoSystemId, offerId, UIManager.Instance.ActivePageName, true, false));
	}

	public void OnPomRewardRedeemed(string promoId)
	{
		Track(EventsIds.PrizeRedeemed, ParametersBuilder.PomRewardRedeemed(promoId));
	}

	#endregion

	#region Matches

	public void OnBotMatchStart(string motivation, string matchId)
	{
		matchData.Clear();
		matchData.OnBotMatchStart(motivation, matchId);
		matchMakingData.OnBotMatchStart(matchId);
	}

	public void OnGameStart(GameplayManager.GameType type, GameplayManager.GameStartFlags flags, TierData tierData)
	{
		matchData.OnGameStart(type, tierData, flags, string.Empty);
	}

	public void OnMatchMakingEnd(string result, string matchId)
	{
		matchMakingData.OnMatchMakingEnd(result, matchId);
		matchData.OnMatchMakingEnd(matchId);
		Track(EventsIds.MatchMaking, ParametersBuilder.MatchMaking(matchMakingData));
		matchMakingData.Clear();
	}

	public void OnMatchShot(bool isPlayer, PlayerShots.ShotData shotData)
	{
		matchData.OnShot(isPlayer, shotData);
	}

	public void OnMatchShotSaved(bool isPlayer, float strength)
	{
		matchData.OnShotSaved(isPlayer, strength);
	}

	public void OnMatchTargetHit(bool isPlayer)
	{
		if (isPlayer)
			matchData.OnTargetHit();
	}

	public void OnMatchTargetMiss(bool isPlayer)
	{
		if (isPlayer)
			matchData.OnTargetMiss();
	}

	public void OnMatchWallHit(bool isPlayer)
	{
		if (isPlayer)
			matchData.OnWallHit();
	}

	public void OnMatchReplay()
	{
		matchData.OnReplay();
	}

	public void OnKicksSpecialMovePrepared(Soccer.Soccer.specialMoves specialMove)
	{
		matchData.OnKicksSpecialMove(specialMove);
	}

	public void OnKicksGoal(bool isPlayer, float strength)
	{
		matchData.OnKicksGoal(isPlayer, strength);
	}

	public void OnKicksMiss(bool isPlayer, PlayerShots.ShotData shotData)
	{
		matchData.OnKicksMiss(isPlayer, shotData);
	}

	public void OnKicksTooEarly()
	{
		matchData.OnTooEarly();
	}

	public void OnKicksTooLate()
	{
		matchData.OnTooLate();
	}

	public void OnKicksTooHigh()
	{
		matchData.OnKicksTooHigh();
	}

	public void OnKicksTooLow()
	{
		matchData.OnKicksTooLow();
	}

	public void OnKicksWrongDirection()
	{
		matchData.OnKicksWrongDirection();
	}

	public void OnMatchAborted()
	{
		matchData.SetEndReason(MatchData.EndReason.Aborted);
		tutorialData.OnMatchQuit();
	}

	public void OnMatchEnded(soccer.game_ended.type_enum endType)
	{
		matchData.SetEndReason(endType);
		EndMatch();
	}

	public void OnBotMatchEnded()
	{
		matchData.SetEndReason(MatchData.EndReason.BotEnd);
		EndMatch();
	}

	void EndMatch()
	{
		string eventId = matchData.GameType == GameplayManager.GameType.PenaltyKicks ? EventsIds.MatchFreeKicks : EventsIds.MatchShootingRace;
		Track(eventId, ParametersBuilder.MatchEnd(matchData));
		matchData.Clear();
	}

	#endregion

	#region Tutorial

	public void OnShootingRaceTutorialBegin()
	{
		tutorialData.Clear();
	}

	public void OnTutorialShootingRaceWrongShot()
	{
		tutorialData.OnWrongShot();
	}

	public void OnTutorialTimedBagPayToOpen()
	{
		tutorialData.OnUserPayToOpen();
	}

	public void OnTutorialMatchWin()
	{
		tutorialData.OnMatchWin();
	}

	public void OnTutorialMatchLost()
	{
		tutorialData.OnMatchLost();
	}

	public void OnTutorialStateDone()
	{
		tutorialData.State = Manager<TutorialManager>.Get().GetTutorialStateType().Name;
		Track(EventsIds.Tutorial, ParametersBuilder.Tutorial(tutorialData));
		tutorialData.Clear();
	}

	#endregion

	#region Career, cups, achievements

	public void OnCareerLevelUp(int currentLevel)
	{
		Track(EventsIds.CareerLevelUp, ParametersBuilder.CareerLevelUp(currentLevel));
	}

	public void OnCupEventServerUpdate()
	{
		ActiveEventState activeEvent = Manager<SpecialEventsManager>.Get().GetActiveEvent();
		if (activeEvent != null && activeEvent.currentProgress != null)
			cupEventData.OnServerUpdate(activeEvent.thisEventId, activeEvent.attemptCount, activeEvent.currentProgress.currentStageId);
	}

	public void OnCupEventStart_Free()
	{
		cupEventData.OnStart(true, 0);
		Track(EventsIds.CupEventProgress, ParametersBuilder.CupEventStart(cupEventData));
	}

	public void OnCupEventMatchFinished(bool won)
	{
		cupEventData.OnMatchFinished(won, matchData.GameType == GameplayManager.GameType.PenaltyKicks, matchData.MatchId, SpecialEventCup.None);
		Track(EventsIds.CupEventProgress, ParametersBuilder.CupEventMatch(cupEventData));
	}

	public void OnAchievementCompleted(string achievementId, int rewardAmount, bool isHardCurrency)
	{
		Track(EventsIds.Achievement, ParametersBuilder.Achievement(new AchievementData("completed", achievementId, rewardAmount, isHardCurrency)));
	}

	public void OnAchievementCollected(string achievementId, int rewardAmount, bool isHardCurrency)
	{
		Track(EventsIds.Achievement, ParametersBuilder.Achievement(new AchievementData("collected", achievementId, rewardAmount, isHardCurrency)));
	}

	#endregion

	#region Shop, bags, upgrades, spin and win

	public void OnUIShopEnter(string sectionEntry)
	{
		shopVisitData.OnShopEnter(UIManager.Instance.PreviousPageName, sectionEntry);
	}

	public void OnUIShopExit()
	{
		shopVisitData.OnShopExit();
		Track(EventsIds.ShopVisit, ParametersBuilder.ShopVisit(shopVisitData));
		shopVisitData.Clear();
	}

	public void OnUIPromoBagProposeEnter()
	{
		sportBagData.placement = "promo_bag_propose";
	}

	public void OnSportBagsOpened(string bagCategory, List<BagsProduct> bags)
	{
		if (string.IsNullOrEmpty(sportBagData.placement))
			sportBagData.placement = UIManager.Instance.ActivePageName;
		sportBagData.OnOpened(bagCategory, bags);
		Track(EventsIds.SportBags, ParametersBuilder.SportBags(sportBagData));
		sportBagData.Clear();
	}

	public void OnUpgradeStat(int id, bool isHardCurrency, int upgradeCost)
	{
		upgradeData.OnUpgradeStat(id, isHardCurrency, upgradeCost);
		Track(EventsIds.Upgrade, ParametersBuilder.Upgrade(upgradeData));
	}

	public void OnUpgradeBall(int id, bool isHardCurrency, int upgradeCost)
	{
		upgradeData.OnUpgradeBall(id, isHardCurrency, upgradeCost);
		Track(EventsIds.Upgrade, ParametersBuilder.Upgrade(upgradeData));
	}

	public void OnSpinAndWinSpin()
	{
		spinWinData.SetPlacement(UIManager.Instance.ActivePageName);
	}

	public void OnSpinAndWinPrize(bool isGoldSpin, string prizeType, int prizeAmount)
	{
		spinWinData.OnSpinAndWinReceived(isGoldSpin, prizeType, prizeAmount);
		Track(EventsIds.SpinWin, ParametersBuilder.SpinWin(spinWinData));
		spinWinData.OnSpinAndWinDone();
	}

	public void OnSpinAndWinDismissed()
	{
		spinWinData.OnSpinAndWinDismissed();
		Track(EventsIds.SpinWin, ParametersBuilder.SpinWin(spinWinData));
	}

	#endregion

	#region Free coins and video ads

	public void OnUIFreeCoinsPopupEnter()
	{
		freeCoinsPlacement = UIManager.Instance.ActivePageName;
		Track(EventsIds.FreeCoins, ParametersBuilder.FreeCoins("popup_enter", freeCoinsPlacement, 0));
	}

	public void OnUIFreeCoinsCollectClick(int amount)
	{
		Track(EventsIds.FreeCoins, ParametersBuilder.FreeCoins("collect", freeCoinsPlacement, amount));
	}

	public void OnVideoAdsPopupShown(SoccerVideoAds.Placement placement)
	{
		videoAdsData.OnVideoAdsPopupShown(placement);
	}

	public void OnVideoAdsRequested()
	{
		videoAdsData.OnVideoRequested();
	}

	public void OnVideoAdsResult(VideoAdsEventData.VideoResult result)
	{
		videoAdsData.OnVideoResult(result);
	}

	public void OnVideoAdsPopupDismissed()
	{
		Track(EventsIds.VideoAds, ParametersBuilder.VideoAds(videoAdsData));
	}

	#endregion

	#region UI pages

	public void OnUICareerPageEnter()
	{
		Debug.Log("Analytics: career page entered");
	}

	public void OnUITiersPageEnter()
	{
		Debug.Log("Analytics: tiers page entered");
	}

	public void OnUICustomizationEnter(string placement)
	{
		customizationData.placement = placement;
		customizationData.category = string.Empty;
		customizationEnterTime = PluginsUtils.GetNativeRealtimeSinceStartup();
	}

	public void OnUICustomizationExit()
	{
		customizationData.category = UIManager.Instance.ActivePageName;
		customizationData.duration = PluginsUtils.GetNativeRealtimeSinceStartup() - customizationEnterTime;
		Track(EventsIds.Customization, ParametersBuilder.Customization(customizationData));
	}

	#endregion

	#region Friends and Facebook

	public void OnUIPlayWithFriendsEnter()
	{
		giftingData.Clear();
	}

	public void OnUIPlayWithFriendsSection(UIPlayWithFriendsPage.Sections section)
	{
		giftingData.LastPlayWithFriendsSection = section;
	}

	public void OnUIPlayWithFriendsExit()
	{
		Track(EventsIds.GiftAction, ParametersBuilder.GiftAction_None(giftingData));
	}

	public void OnGiftActionBegin()
	{
		GiftingManager gifting = GiftingManager.Instance;
		giftingData.Clear();
		giftingData.OnInbox(gifting.GetGifts().Count + gifting.GetGiftRequests().Count, gifting.GetGiftSuggestions().Count);
	}

	public void OnGiftActionEnd()
	{
		Track(EventsIds.GiftAction, ParametersBuilder.GiftAction_Sending(giftingData));
	}

	public void OnUIIncentivizationPopupClick(string type)
	{
		Track(EventsIds.Incentivization, ParametersBuilder.Incentivization(new IncentivizationData(type, UIManager.Instance.ActivePageName, true)));
	}

	public void OnUIIncentivizationPopupDismiss(string type)
	{
		Track(EventsIds.Incentivization, ParametersBuilder.Incentivization(new IncentivizationData(type, UIManager.Instance.ActivePageName, false)));
	}

	public void OnUIFacebookChallengeClick(string placement)
	{
		facebookChallengeData.OnPlacement(placement);
	}

	public void OnFacebookChallengeSend(bool isFreeKicks, int tierId)
	{
		facebookChallengeData.OnSent(isFreeKicks, tierId);
		Track(EventsIds.FacebookChallenge, ParametersBuilder.FacebookChallenge(facebookChallengeData));
	}

	public void OnFacebookFriendsUpdate(int friendsCount)
	{
		Track(EventsIds.FacebookDetails, ParametersBuilder.FacebookDetails(new FacebookDetailsData(friendsCount, SoccerFacebook.Instance.InvitableFriendsById.Count)));
	}

	public void OnFacebookInviteSend(int friendsCount)
	{
		Track(EventsIds.FacebookInviteSent, ParametersBuilder.FacebookInviteSent(friendsCount, UIManager.Instance.ActivePageName));
	}

	public void OnFacebookFriendStatusFromNotification()
	{
		Track(EventsIds.FacebookFriendStatus, ParametersBuilder.FacebookFriendStatus(new FacebookFriendStatusData(true, "open")));
	}

	public void OnFacebookFriendStatusNotificationDismiss()
	{
		Track(EventsIds.FacebookFriendStatus, ParametersBuilder.FacebookFriendStatus(new FacebookFriendStatusData(false, "dismiss")));
	}

	#endregion
}
