/*
 * Stores unfinished bot-match and minigame results in PlayerPrefs and sends them to the server on
 * the next session. It also applies the server's session_state snapshot to the client's managers,
 * UI and flags, and handles disconnect and queue-entry results. SetPendingMatch writes a
 * comma-separated record. Near its end, SessionStateReceived calls CheckForPendingMatch for both
 * kinds, which parses the record, resends it and then calls RemovePendingMatch. RemovePendingMatch
 * deletes keys only after sessionStateArrived is set and the network looks usable, so
 * SessionStateReceived sets that flag first. ClientDisconnectReceived branches on the disconnect
 * reason, then resets the shared connection state on every path that does not return early.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GameDTO;
using soccer;
using SoccerNotification;

public partial class ServerConnection : MonoBehaviour
{
	/// <summary>
	/// Selects which PlayerPrefs record (botMatchDataId or minigameDataId) the pending-match
	/// methods write, read or delete.
	/// </summary>
	public enum PendingMatch {Bot, Minigame};
	
	/// <summary>
	/// Stores the current match outcome so it can be resent if the session is interrupted. Any
	/// earlier record of the same kind is overwritten.
	/// </summary>
	public void SetPendingMatch(PendingMatch matchType)
	{
		switch (matchType)
		{
			case PendingMatch.Bot:
						
			// -1 means no career stage. CheckForPendingMatch uses careerStageID > -1 to decide
			// whether the stage's entry fee replaces the tier's fee.
			int careerStageID = GameManager.isInCareerMode ? GameManager.Instance.CurrentCareerStageData.ID : -1;
			
			// In special event mode with an active event, the event's current stage id replaces
			// the career stage id, so the stored result refers to the event stage.
			if (GameManager.isInSpecialEventMode)
			{
				if (Manager<SpecialEventsManager>.Get().HasActiveEvent())
				{
					careerStageID = Manager<SpecialEventsManager>.Get().GetActiveEvent().currentProgress.currentStageId;
				}
			}
					
			// The field order is fixed and read back by position: player hits, opponent hits,
			// player hits for best, opponent hits for best, tier id, stage id, match id. For
			// example, "3,1,3,1,2,-1,abc" is tier 2 outside career mode. The reader splits on ',',
			// so no field may contain a comma.
			string botMatchDataString = UIRoot.Instance.IngamePage.PlayerHits + "," +
													UIRoot.Instance.IngamePage.OpponentHits + "," +
													UIRoot.Instance.IngamePage.PlayerHitsForBest + "," +
													UIRoot.Instance.IngamePage.OpponentHitsForBest + "," +
													GameManager.Instance.CurrentTierId + "," +
													careerStageID + "," +
													botMatchId;
					
			PlayerPrefs.SetString(botMatchDataId, botMatchDataString);
			
			break;
			
			case PendingMatch.Minigame:
			
			// Two fields: the last minigame result, then the career stage id. This branch reads
			// CurrentCareerStageData without checking the mode, so career stage data must be set.
			string minigameDataString = Manager<Soccer.GameplayManager>.Get().lastMinigameResult + "," +
										GameManager.Instance.CurrentCareerStageData.ID;
					
			PlayerPrefs.SetString(minigameDataId, minigameDataString);
			
			break;
		}
	}
		
	/// <summary>
	/// Deletes the record only after a session state has arrived, the device reports reachability
	/// and no network problem is flagged. Otherwise the record is kept for a later
	/// CheckForPendingMatch to resend.
	/// </summary>
	public void RemovePendingMatch(PendingMatch matchType)
	{
		if (!sessionStateArrived)
		{
			return;
		}
		
		if (Application.internetReachability != NetworkReachability.NotReachable && !problemsWithNetwork)
		{
			switch (matchType)
			{
				case PendingMatch.Bot:
				
				PlayerPrefs.DeleteKey(botMatchDataId);
				
				break;
				
				case PendingMatch.Minigame:
				
				PlayerPrefs.DeleteKey(minigameDataId);
				
				break;
			}
		}
	}
	
	/// <summary>
	/// Resends a stored result to the server. The key is deleted before parsing, so a record that
	/// makes int.Parse throw is dropped rather than retried on every session.
	/// </summary>
	public void CheckForPendingMatch(PendingMatch matchType)
	{
		switch (matchType)
		{
			case PendingMatch.Bot:
			
			string botMatchDataString = PlayerPrefs.GetString(botMatchDataId,string.Empty);
			
			// The empty-string default passed to GetString signals that no record was stored.
			if (botMatchDataString != string.Empty)
			{
				PlayerPrefs.DeleteKey(botMatchDataId);
				
				string[] botMatchDataValues = botMatchDataString.Split(new char[]{','});
				
				int careerStageID = -1;
				
				if (botMatchDataValues.Length > 4)
				{
					careerStageID = int.Parse(botMatchDataValues[5]);
				}
				
				if (GameManager.isInCareerMode)
				{
					GameManager.Instance.CurrentCareerStageData.starsWon = 0;
				}
				
				// Restores the shared botMatchId field from the seventh field, the value
				// SetPendingMatch wrote out, before the resend.
				botMatchId = botMatchDataValues[6];
				
				// The arguments map back to record positions: indexes 0 to 3 are the hit counts
				// and index 4 is the tier id, followed by the parsed stage id.
				SendBotMatchEnded(0,
								int.Parse(botMatchDataValues[0]),
								int.Parse(botMatchDataValues[1]),
								int.Parse(botMatchDataValues[2]),
								int.Parse(botMatchDataValues[3]),
								true,
								int.Parse(botMatchDataValues[4]),
								careerStageID,
								true);
				
				GetUserInfo();
				// The fee defaults to the stored tier's fee. For example, tier field "2" reads
				// tiersData[2].entryFee. If the stage id is above -1 and CareerManager returns
				// data for it, that stage's fee is used instead. The chosen amount is then passed
				// to SpendSoftCurrency.
				int entryFee = (ConfigurationManager.Instance.tiersData[int.Parse(botMatchDataValues[4])].entryFee);
				
				// In case we are in career mode
				if (careerStageID > -1)
				{
					CareerStageData careerStageData = CareerManager.Instance.GetStageData(careerStageID);
					
					if (careerStageData != null)
					{
						entryFee = careerStageData.entryFee;
					}
				}
				
				PlayerData.Instance.SpendSoftCurrency(entryFee);
			}
						
			// Runs whether or not a record was found. RemovePendingMatch applies its own session
			// and network checks.
			RemovePendingMatch(PendingMatch.Bot);
			
			break;
			
			case PendingMatch.Minigame:
			
			string minigameDataString = PlayerPrefs.GetString(minigameDataId,string.Empty);
			
			if (minigameDataString != string.Empty)
			{
				PlayerPrefs.DeleteKey(minigameDataId);
				
				string[] minigameDataValues = minigameDataString.Split(new char[]{','});
				
				// Index 0 is the minigame result and index 1 is the career stage id, in the order
				// SetPendingMatch wrote them.
				SendCareerSPEnded(int.Parse(minigameDataValues[0]), int.Parse(minigameDataValues[1]));
			}
			
			RemovePendingMatch(PendingMatch.Minigame);
			
			break;
		}
	}
	
	
	/// <summary>
	/// Keeps the raw data in rndNumbReceived and an Md5Sum of the session id followed directly by
	/// the data in updatedStatData. For example, session id "s1" and data "42" hash the string
	/// "s142".
	/// </summary>
	private void UpdateStatData(string data)
	{
		updatedStatData = GameUtils.Md5Sum(PlayerData.Instance.userData.session_id + string.Empty + data);
		
		rndNumbReceived = data;
	}

    /// <summary>
    /// Applies a session_state message, and does nothing unless threadLooping is set. Order matters
    /// in several places. sessionStateArrived is set before CheckForPendingMatch runs, so removal
    /// can proceed. prevUserId is compared before it is overwritten. lastIsLoggingIn captures
    /// isLoggingIn before it is cleared, so the login promotion events further down can still fire.
    /// </summary>
    private void SessionStateReceived(session_state data)
    {
        if (!threadLooping)
			return;				
						
		Manager<DealsManager>.Get().SetupDeals(data.shop_card_data);
				
		if(!disableServerConnectionTimeout)
			StopSessionStateCheck();
	
		if (uiMng == null)
			uiMng = UIManager.Instance;
	
		sessionStateArrived = true;		
        resumeFromPause = false;

        // During a Facebook login, this message only triggers a fresh credential login. Everything
        // below is skipped, but the flags set above stay set.
        if (LoginManager.Instance.isLoggingingFacebook)
		{								
			Instance.LoginWithCredentials(soccer.create_session.realm_enum.Facebook, true);
			
			return;
		}

        if (data.settings != null)
        {
            for (int i = 0; i < data.settings.Count; i++)
            {
                switch (data.settings[i].name)
                {
                    // Each stored flag is the negation of the server's bool_value and is mirrored
                    // to PlayerPrefs as 1 or 0. Other setting names are ignored.
                    case setting.setting_enum.RECEIVE_FRIENDS_ONLINE_STATUS:
                        GameManager.ReceiveFriendsOnlineStatusEnabled = !data.settings[i].value.bool_value;
                        PlayerPrefs.SetInt("ReceiveFriendsOnlineStatus", (GameManager.ReceiveFriendsOnlineStatusEnabled ? 1 : 0));
                        break;
                    case setting.setting_enum.SEND_ONLINE_STATUS:
                        GameManager.SendMyOnlineStatusEnabled = !data.settings[i].value.bool_value;
                        PlayerPrefs.SetInt("SendMyOnlineStatus", (GameManager.SendMyOnlineStatusEnabled ? 1 : 0));
                        break;
                    default:
                        break;
                }
            }
        }
        

        // CancelInvoke with no arguments cancels every pending Invoke on this MonoBehaviour. Any
        // running RTT coroutine is stopped before a new one starts, so only one ComputeRTTLoop
        // runs.
        CancelInvoke();

        if (ping_coroutine != null)
            StopCoroutine(ping_coroutine);

        ping_coroutine = StartCoroutine(ComputeRTTLoop());
				
		bool lastIsLoggingIn = isLoggingIn;							
						
		GameManager.ResetUserInfoUpdateDelayed();
						
		// Both values come from prevUserId before it is replaced. firstLogged is true while
		// prevUserId is still string.Empty, and in that case userChanged is true as well.
		bool userChanged = prevUserId != data.user_id;
		
		bool firstLogged = prevUserId == string.Empty;

		prevUserId = data.user_id;						
						
		// When the user changed, promotion events are deferred here. They are triggered further
		// down through OnSessionStateReceived and TriggerPromotionEvent.
		if(SoccerPromotions.Instance != null && userChanged)
		{
			SoccerPromotions.Instance.DeferPromotionEventsToInitializationEnd();
		}
						
		// Completes a login. The wait panel is told the connection is done, and the front popup,
		// if any, receives LoginCallback(true). DontRequireReceiver means no error is raised if
		// nothing handles that message.
		if (isLoggingIn)
		{
			UIRoot.Instance.waitConnectionPanelGo.GetComponent<UIWaitConnectionPanel>().OnConnectionToServerDone();
			isLoggingIn = false;
			
			if (uiMng.FrontPopup != null)
			{
				uiMng.FrontPopup.SendMessage("LoginCallback", true, SendMessageOptions.DontRequireReceiver);
			}
		}
						
		if (DownloadConfigFilesActive) {
			
			int testVersion = ConfigurationManager.Instance.GetUsedConfigurationVersion();
			
			// The configuration file is checked only when the server advertises a newer version
			// than the one in use, and only while config downloads are active.
			if (data.latest_configuration > testVersion)
			{
				ConfigurationManager.Instance.CheckConfigurationFile();
			}
		}
		
		CareerManager.Instance.SetupEndlessInfiniteMatches();
		
		GameManager.ShowUpgradeInfoPanel = false;
		
		string versionString = PluginsUtils.GetVersionString();
		
		// The upgrade info panel is flagged at most once per app version per realm. The
		// first_time_guest_ and first_time_fb_ keys for this version default to 1 and are set to 0
		// after this check, and last_upgrade_info_shown must differ from the current version.
		// Guests also need the shooting race tutorial done; Facebook users need tokenHasChanged.
		if (PlayerData.Instance.loginData.realm != soccer.create_session.realm_enum.Facebook)
		{
			bool firstGuest = PlayerPrefs.GetInt("first_time_guest_" + versionString, 1) == 1;
			
			if (firstGuest && Manager<TutorialManager>.Get().GetStateDone(typeof(ShootingRaceTutorial))
				&& ConfigurationManager.Instance.IsUpgradeInfoPopupEnabled()
				&& PlayerPrefs.GetString("last_upgrade_info_shown", string.Empty) != versionString)
			{				
				GameManager.ShowUpgradeInfoPanel = true;				
			}			
			
			PlayerPrefs.SetInt("first_time_guest_" + versionString, 0);
		}
		else {
			
			bool firstFacebook = PlayerPrefs.GetInt("first_time_fb_" + versionString, 1) == 1;
			
			if (firstFacebook && tokenHasChanged
				&& ConfigurationManager.Instance.IsUpgradeInfoPopupEnabled()
				&& PlayerPrefs.GetString("last_upgrade_info_shown", string.Empty) != versionString)
			{				
				GameManager.ShowUpgradeInfoPanel = true;					
			}	
			
			PlayerPrefs.SetInt("first_time_fb_" + versionString, 0);				
		}
		
		// Set after the check, so the Facebook branch above sees the value from before this
		// session state.
		tokenHasChanged = true;
						
		// With the test session flag set and the goalkeeping tutorial done, NoBotLogicEnabled is
		// set and stored in PlayerPrefs as BotLogicEnabled = 1.
		if (GameManager.TestSessionFlag && Manager<TutorialManager>.Get().GetStateDone(typeof(GoalkeepingTutorial)))
		{
			GameManager.NoBotLogicEnabled = true;
			PlayerPrefs.SetInt("BotLogicEnabled", 1);
		}
		
		freeCoinsBonusData = data.free_coins_bonus;
		
		// Records native realtime since startup at the moment the bonus data was applied.
		freeCoinsBonusDataReceiveTime = PluginsUtils.GetNativeRealtimeSinceStartup();
		
		// Skills are reset only when switching from one user to another, not on the first login.
		if (userChanged && !firstLogged) {
			Soccer.SkillsManager.Instance.ResetSkills();
		}
		
		PlayerData.Instance.Initialize(data);
		
		if (data.cup_event_status != null)
		{
			List<int> winningsCount = data.cup_event_status.winnings_count;
			
			// An empty winnings list is padded to three zeros in place on the received data before
			// SetActiveEvent. A non-empty list is passed on unchanged.
			if (winningsCount.Count == 0)
			{
				winningsCount.Add(0);
				winningsCount.Add(0);
				winningsCount.Add(0);
			}
			
			Manager<SpecialEventsManager>.Get()
			.SetActiveEvent(data.cup_event_status.current_chapter_id,
			                data.cup_event_status.is_playing,
			                data.cup_event_status.current_stage_id,
			                data.cup_event_status.lives,
							data.cup_event_status.secs_to_coming_soon,
			                data.cup_event_status.secs_to_start,
			                data.cup_event_status.secs_to_end,
			                data.cup_event_status.secs_to_end_session,
			                data.cup_event_status.secs_to_ui_end,
			                data.cup_event_status.secs_to_last_continue,
			                data.cup_event_status.free_ticket_available,
			                data.cup_event_status.allowed_tier_ids,
			                data.cup_event_status.custom_fee,
			                data.cup_event_status.custom_prize,
							data.cup_event_status.max_stage_id,
							data.cup_event_status.previous_stage_id,
							data.cup_event_status.attempt_count,
							winningsCount,
							data.cup_event_status.start_level);
			
			SoccerAnalyticsEvents.Instance.OnCupEventServerUpdate();
			
			
		}
		else
		{
			// Without cup event status or visibility data, the active and visible events are
			// unset, so no event state carries over from an earlier session.
			Manager<SpecialEventsManager>.Get().UnsetActiveEvent();
		}
		
		if (data.cup_event_visibility != null)
		{
			int visibleChapter = data.cup_event_visibility.visible_chapter_id;
			long endVisibility = data.cup_event_visibility.secs_to_end_visibility;
			
			Manager<SpecialEventsManager>.Get().SetVisibleEvent(visibleChapter, endVisibility);
		}
		else
		{
			Manager<SpecialEventsManager>.Get().UnsetVisibleEvent();
		}
		
		
		// The achievement lists go into static fields, so they are stored even when no
		// AchievementsManager instance exists. Initialize and the sync request run only when an
		// instance exists.
		AchievementsManager.completedAchiesLevels = data.achievements;
		AchievementsManager.achiLevelsToCollect = data.achievements_to_collect;
		
		if (AchievementsManager.Instance != null)
		{
			AchievementsManager.Instance.Initialize();
			AchievementsManager.Instance.AchiServerSynchReq();
		}
		
		
		ConfigurationManager.Instance.InitializeCharacterCustomizationManager();
		Manager<PlayerCustomizationDataHolder>.Get().ReadPlayerDataFromServer(data);
		
		if (SoccerAnalyticsEvents.Instance != null)
		{
			SoccerAnalyticsEvents.Instance.OnSessionStateReceived();
		}
		
		if (SoccerAnalyticsEvents.Instance)
		{
			SoccerAnalyticsEvents.Instance.OnPayingCustomerInfo(data.is_paying_customer);
		}
		
		if (SoccerNewsfeed.Instance)
		{
			SoccerNewsfeed.Instance.SetPayingUser(data.is_paying_customer);
		}
		
		if (SoccerInApps.Instance != null)
		{
			SoccerInApps.Instance.OnSessionStateReceived();
			
			SoccerInApps.Instance.SetIsPurchaserFlag(data.is_paying_customer);
		}
		
		SoccerABTests.Instance.TreatABTestData(data.user_abtests);
		
		CareerManager.Instance.SetupEndlessInfiniteMatches();
		
		ConfigurationManager.Instance.ParseABTestedTabs();							
		
		Manager<ChatManager>.Get().RefreshActiveFlags();
		
		// With no timed bags, the manager is initialized empty and the feature is turned off
		// globally. Otherwise the manager is initialized with the user's bags.
		if (data.user_timed_bags.Count == 0)
		{
			Manager<TimedBagManager>.Get().Initialize();
			TimedBagManager.AreTimedBagsEnabled = false;
		}
		else
		{
			Manager<TimedBagManager>.Get().Initialize(data.user_timed_bags);
		}
						
		bool logged_in_realm_is_facebook = PlayerData.Instance.loginData.realm == soccer.create_session.realm_enum.Facebook;
		
		// Applies only to a Facebook realm with a positive delta. It turns off the first-session
		// like and gifting popups, passes the delta to SpendHardCurrency, records the prize and
		// clears canShowWelcomeBackBonus.
		if (logged_in_realm_is_facebook && data.facebook_bonus != null
			&& data.facebook_bonus.delta_amount > 0)
		{
			if (SoccerFacebook.Instance != null)
			{
				SoccerFacebook.Instance.DisableLikeForFirstSessionAfterFirstLogin();
			}
			
			if (GiftingManager.Instance != null)
			{
				GiftingManager.Instance.DisableGiftingPopupForFirstSessionAfterFirstLogin();
			}
			
			PlayerData.Instance.SpendHardCurrency(data.facebook_bonus.delta_amount);
			GameManager.FacebookLoginPrize  = data.facebook_bonus.delta_amount;

			GameManager.FacebookLoginName = true;
			
			canShowWelcomeBackBonus = false;
		}
		
		if (data.upgrade_bonus != null)
		{
			PlayerData.Instance.SpendHardCurrency(data.upgrade_bonus.delta_amount);
			GameManager.UpgradeGamePrize  = data.upgrade_bonus.delta_amount;
			
			canShowWelcomeBackBonus = false;
			
			if (ConfigurationManager.Instance.IsUpgradeInfoPopupEnabled())
			{
				GameManager.ShowUpgradeInfoPanel = true;
			}
		}
		
		if (data.is_client_update_available)
		{
			// The Facebook bonus, the upgrade bonus and an available client update each clear
			// canShowWelcomeBackBonus, which controls CanShowFreeSpinAvailable below.
			canShowWelcomeBackBonus = false;
			
			GameManager.UpgradeGameInvite  = true;
		}
	
		OnServerPropsReceived(data.server_props);
		
		GameManager.CanShowFreeSpinAvailable = false;
		GameManager.FirstSessionGiftAvailable = false;
		
		GameManager.DailyBonusQuantity = data.daily_bonus_quantity;
		GameManager.DailyBonusType = data.daily_bonus_type;
		
		freeSpinDataReceiveTime = PluginsUtils.GetNativeRealtimeSinceStartup();
		freeSpinSecsUntilNext = data.secs_until_next_free_bonus_spin;
		
		GameManager.FreeSpinAvailable = false;
		
		// The seconds value selects the free-spin state. -1 makes a spin available. 0 also makes
		// one available, and marks it for showing if no earlier bonus cleared the welcome-back
		// flag and no tutorial is running. Any other value leaves both flags false.
		if (data.secs_until_next_free_bonus_spin == -1) {
			GameManager.FirstSessionGiftAvailable = false;
			GameManager.FreeSpinAvailable = true;
		} else if (data.secs_until_next_free_bonus_spin == 0) {
			
			GameManager.FreeSpinAvailable = true;
	
			if (canShowWelcomeBackBonus && !Manager<TutorialManager>.Get().IsInTutorial())
			{
				GameManager.CanShowFreeSpinAvailable = true;
				canShowWelcomeBackBonus = false;
			}			
		}
			
		CareerManager.Instance.SetupCareerStatus(data.career_status);														
						
		CompetitionId = data.competition_id;
				
		// The competition result flags are reset on every session state and are set again only
		// from leaderboard_result_data below.
		GameManager.LeaguePromoIdx = -1;
		GameManager.CompetitionResultInfo = null;
		GameManager.CompetitionAwardResultList = null;
		GameManager.ShowLastCompetitionLeagueResult = false;
		
		if (data.leaderboard_result_data != null)
		{		
			bool awardDelivered = false;
			
			bool hasPrize = data.leaderboard_result_data.winnings != 0;
			
			List<leaderboard_result> list = data.leaderboard_result_data.leaderboards;
			
			// Skips null entries, and friends or world results whose leaderboard type is disabled
			// in the configuration. Each remaining award with a positive amount is cast to int and
			// passed to SpendHardCurrency for DELTA_AMOUNT_HARD, or to SpendSoftCurrency for any
			// other type. The result is then added to CompetitionAwardResultList, which is created
			// on first use.
			for (int i = 0; i < list.Count; i++)
			{
				leaderboard_result lboardResult = list[i];
				
				if (lboardResult == null)
				continue;
				
				if (lboardResult.type == leaderboard_result.result_type.FRIENDS && (!ConfigurationManager.Instance.IsLeaderboardFriendsEnabled()))
				continue;
				
				if (lboardResult.type == leaderboard_result.result_type.WORLD && (!ConfigurationManager.Instance.IsLeaderboardWorldEnabled()))
				continue;
				
				leaderboard_award lboardAward = GameManager.GetLeaderboardAward(lboardResult);
				
				if (lboardAward != null 
					&& lboardAward.amount > 0)
				{
					if (lboardAward.type == leaderboard_award.result_type.DELTA_AMOUNT_HARD)
					{	
						PlayerData.Instance.SpendHardCurrency((int)lboardAward.amount);
					}
					else 
					{
						PlayerData.Instance.SpendSoftCurrency((int)lboardAward.amount);
					}
					
					if (GameManager.CompetitionAwardResultList == null)
					{
						GameManager.CompetitionAwardResultList = new List<leaderboard_result>();
					}
					
					GameManager.CompetitionAwardResultList.Add(lboardResult);
					
					awardDelivered = true;
				}							
			}
			
			// The league result is shown only when the server reports nonzero winnings but none of
			// the kept results delivered an award.
			if (hasPrize && !awardDelivered)
			{
				GameManager.ShowLastCompetitionLeagueResult = true;
			}
			
			GameManager.CompetitionResultInfo = data.leaderboard_result_data;
			
			PlayerData.Instance.SaveCompetitionResult(CompetitionId, GameManager.CompetitionResultInfo);

			// The highest league seen is kept per user id in PlayerPrefs, so each promotion is
			// flagged once. For example, stored 2 and current_league 3 set LeaguePromoIdx to 3 and
			// store 3; a later session still at 3 leaves LeaguePromoIdx at -1.
			if (data.current_league >= 1)
			{
				int currentLeagueNumber = (int) data.current_league;
				int playerLeagueCompleted = PlayerPrefs.GetInt(PlayerData.Instance.userData.id+"_current_league", 0);
				
				if (currentLeagueNumber > playerLeagueCompleted)
				{
					PlayerPrefs.SetInt(PlayerData.Instance.userData.id+"_current_league", currentLeagueNumber);
					
					PlayerPrefs.Save();
					
					GameManager.LeaguePromoIdx = currentLeagueNumber;
				}
			}
		}
		
		// Marks the client as connected and idle before the tutorial session starts and the
		// pending matches are resent.
		CurrentState = ClientState.Offgame;
		tryingConnecting = false;
		connectedToServer = true;
		waitingForResults = false;
										
		Manager<TutorialManager>.Get().SessionStart(data.tutorial_data.index, data.tutorial_data.completed_states);
		
		// TRIGGER PROMOTION EVENTS
		SoccerPromotions soccerPromotions = SoccerPromotions.Instance;
		
		if (soccerPromotions != null && userChanged)
		{
			soccerPromotions.OnSessionStateReceived(firstLogged);
			
			// Uses lastIsLoggingIn because isLoggingIn was cleared earlier in this method. These
			// login-only events fire only when the user also changed.
			if (lastIsLoggingIn)
			{
				soccerPromotions.TriggerPromotionEvent("SESSION_STARTED");
				soccerPromotions.TriggerPromotionEvent("USER_LOGGED_IN");
				
				if (PlayerData.Instance.loginData.realm == soccer.create_session.realm_enum.Facebook)
				{
					soccerPromotions.TriggerPromotionEvent("USER_LOGGED_IN_AS_FACEBOOK");
				}
				else if (PlayerData.Instance.loginData.realm == soccer.create_session.realm_enum.Guest)
				{
					soccerPromotions.TriggerPromotionEvent("USER_LOGGED_IN_AS_GUEST");
				}
				
				waitingLoginCountryCode = true;

				soccerPromotions.TriggerPromotionEvent(data.is_paying_customer ? "IS_PAYING_USER" : "IS_NONPAYING_USER");
			}
		}
		
		if(soccerPromotions != null)
			soccerPromotions.OnAbTestData(data.user_abtests);
		
		competitionDataReceiveTime = PluginsUtils.GetNativeRealtimeSinceStartup();
		competitionSecsUntilNext = data.seconds_to_competition_end;
		
		// The notification time is the first Monday at 19:00 on or after the day the competition
		// ends. If the end falls on a Monday at or after 19:00, it moves a week later. daySpan
		// counts days forward to Monday, mod 7. For example, an end on Wednesday gives (1 - 3 + 7)
		// % 7 = 5, so the time is 19:00 five days later.
		DayOfWeek day = DayOfWeek.Monday;											
		int hour = 19;
		
        DateTime competitionsLimitDateTime = DateTime.Now.AddSeconds(competitionSecsUntilNext);
		
		DateTime _competitionNotifDateTime;
		
		int daySpan = ((int)day - (int)competitionsLimitDateTime.DayOfWeek + 7) % 7;
		int hourSpan = hour - competitionsLimitDateTime.Hour;
		
		if (daySpan == 0)
		{
			_competitionNotifDateTime = new DateTime(competitionsLimitDateTime.Year, competitionsLimitDateTime.Month, 
				competitionsLimitDateTime.Day, hour, 0, 0);			
			
			if (hourSpan <= 0)
			{
				_competitionNotifDateTime = _competitionNotifDateTime.AddDays(7);
			}
		}
		else 
		{	
			_competitionNotifDateTime = new DateTime(competitionsLimitDateTime.Year, competitionsLimitDateTime.Month, 
				competitionsLimitDateTime.Day, hour, 0, 0);
            _competitionNotifDateTime = _competitionNotifDateTime.AddDays(daySpan);
        }
		
		GameManager.CompetitionNotifDateTime = _competitionNotifDateTime;
						   
		// Removes panels left over from before this session state.
		UIRoot.Instance.RemoveNetworkErrorPanel();
		UIRoot.Instance.RemoveWaitingMiniPanel();
		UIRoot.Instance.RemoveFeedbackMessage();
		UIRoot.Instance.RemoveWatchVideoPanel();
		UIRoot.Instance.RemoveSendGiftsPanel();
		UIRoot.Instance.RemoveMatchScoreNotice();
		UIRoot.Instance.RemoveMatchScoreNotice();
		UIRoot.Instance.RemoveWatchVideoPanel();
		UIRoot.Instance.RemoveVideoAdsCareerRefillPanel();
				
		// On a user switch, including the first login, per-user state is reset: tiers-page
		// first-time flags, friend challenge notifications, the friends list and the
		// play-with-friends data.
		if(userChanged)
		{
			UITiersPage.FirstTimeInTiersPageShooting = true;
			UITiersPage.FirstTimeInTiersPageAttackerDefender = true;
			
			NotificationsManager.Instance.RemoveNotificationsOfType(NotificationType.FriendChallange);
			PlayWithFriendsManager.Instance.ClearFriendsList();
			PlayWithFriendsManager.Instance.ResetPlayWithFriendsData();
			GameManager.Instance.OnUserChanged();
	
			CareerManager.Instance.OnUserChanged();
		}
		
		if (watingForMatching_coroutine != null)
		{
			StopCoroutine(watingForMatching_coroutine);
		}
		
		if (SoccerVideoAds.Instance != null)
		{
			SoccerVideoAds.Instance.SetUserId(PlayerData.Instance.userData.id);
		}
		
		// During a guest upgrade or linking retry, the jump to the main page is skipped and the
		// upgrade request is resent after the pending matches are replayed.
		bool activeUpgradeOrLinking = retryUpgrade || isUpdatingGuest;
		
		// Navigates to MainPage only for the first session state after player data arrives. The
		// two flags below prevent repeat navigation until initPlayerDataArrived is set again.
		if (initPlayerDataArrived && !initSessionStateArrived && !activeUpgradeOrLinking)
		{
			GameManager.Instance.OnChangingToPage("MainPage", false);
			uiMng.GoToPage("MainPage");
		}
		
		initSessionStateArrived = true;
		initPlayerDataArrived = false;
			
		Instance.CheckForPendingMatch(PendingMatch.Bot);
		Instance.CheckForPendingMatch(PendingMatch.Minigame);
		
		if (activeUpgradeOrLinking)
		{
			SendUpgradeGuestRequest(retryFbToken);
		}
		else if (UIManager.Instance.ActivePage != null && UIManager.Instance.ActivePage.GetComponent<UIMainPage>() != null)
		{
			UIManager.Instance.ActivePage.GetComponent<UIMainPage>().RefreshButtons();
		}
		
        UIRoot.AvoidChallenges = false;

        GameManager.FacebookInviteRewardList = null;
        GameManager.ShowFacebookFriendsInvite = false;
        GameManager.ShowFacebookInviteLogin = false;

        GameManager.mustShowGiftIncentive = false;
        
		if (PlayerData.Instance.loginData.realm == soccer.create_session.realm_enum.Facebook)
		{
			PlayWithFriendsManager.Instance.SendFriendsRequest();	
			
			NotificationsManager.Instance.RemoveNotificationsOfType(NotificationType.FriendChallange);
			
			GiftingManager.Instance.UpdateLastRequests(data);
			
			bool prizePopupEnabled = ConfigurationManager.Instance.IsFacebookInvitePrizePopupEnabled();

			// Referral coins are passed to SpendSoftCurrency only when the invite prize popup is
			// enabled. The same condition decides whether the list is kept for display.
			if (data.facebook_referral_rewards != null && prizePopupEnabled)
			{
				for (int i = 0, n = data.facebook_referral_rewards.Count; i < n; i++)
				{
					PlayerData.Instance.SpendSoftCurrency(data.facebook_referral_rewards[i].coins);
				}
			}
		
			GameManager.FacebookInviteRewardList = prizePopupEnabled ? data.facebook_referral_rewards : null;
		}
		
		SoccerRewardedLinks.Instance.OnSessionStateReceived();
		SoccerStoreChanges.Instance.RefreshReplacements();

        // Client and server time are synced only when the server sends a positive timestamp.
        if (data.server_timestamp > 0)
        {
            PlayerData.Instance.SyncClientAndServerTime(data.server_timestamp);
        }

        // If the matchmaking page is open, the queue is left and the app returns to MainPage.
        if (UIManager.Instance.ActivePage != null && UIManager.Instance.ActivePage.GetComponent<UIMatchMakingPage>() != null)
        {
            LeaveGameQueue("MainPage", true);
        }
        
        // The referee ball is found by tag once and then cached. SetActive relies on an object
        // with that tag existing.
        if (refereeBall == null)
	    {
	        refereeBall = GameObject.FindGameObjectWithTag("BallReferee");
	    }
        refereeBall.SetActive(false);
        
        UIWCEndRewardPage.AwardConsumed = false;
        
     	if (data.seasonal_leaderboard_registration_data != null)
     	{
     		Manager<WclManager>.Get().serverScoreboard = data.seasonal_leaderboard_registration_data.seasonal_leaderboard_id;
     	}
        
        if (data.seasonal_leaderboard_result_data != null)
        {
            Manager<WclManager>.Get().OnLeaderboardsEnded(data.seasonal_leaderboard_result_data);
        }
        
        // Bundle ids are synced with the server only while the customization downloader is idle.
        if (CustomizationDownloadsManager.Get().GetState() == AssetBundleDownloadsManager.DownloadManagerState.Idle)
        {
        	CustomizationDownloadsManager.Get().SynchBundleIdsWithServer();
        }
    }
			
	public void OpponentLeaveReceived()
	{
		Manager<Soccer.GameplayManager>.Get().OnOpponentLeaveReceived();
	}
	
	/// <summary>
	/// Handles a server disconnect according to its reason. A timeout shows a relogin message.
	/// LOGIN_PROBLEM either retries the Facebook login or clears the stored tokens and restarts the
	/// preloader. USER_BANNED stops coroutines and shows the ban message.
	/// SECONDARY_CONN_KILLS_FIRST reports the loss. Any other reason closes the stream and returns
	/// to the login page. Apart from the Facebook retry, which returns early, every path then goes
	/// offline and notifies listeners.
	/// </summary>
	public void ClientDisconnectReceived(soccer.disconnect disconnectData)
	{
		StopSessionStateCheck();
		
		bool lostConnectionOnline = false;

        if (disconnectData.reason == soccer.disconnect.reason_enum.TIMEOUT || // If Keep-Alive fails
			(int)disconnectData.reason == 203)
		{
			// A match in progress is closed with a BOT_MATCH_ENDED request before the state goes
			// offline.
			if (CurrentState == ClientState.Playing)
			{
				soccer.req newReq = new soccer.req();
				
				newReq.type = soccer.req.type_enum.BOT_MATCH_ENDED;
				
				SendRequest(newReq, GameManager.BotEnabled, true);
			}
			
			// Only this branch passes true to the listeners' OnConnectionLost.
			lostConnectionOnline = true;
			
			if (gameResultsDelayedCoroutine != null)
			{
				StopCoroutine(gameResultsDelayedCoroutine);
				gameResultsDelayedCoroutine = null;
			}
			
			GameManager.Instance.OnConnectionLost(true);
			
			if (Manager<Soccer.GameplayManager>.Get() != null)
			{
				Manager<Soccer.GameplayManager>.Get().OnDisconnected();
			}
							
			UIRoot.Instance.ShowFeedbackMessage(
				LocalizationManager.Instance.GetLocaleString("feedback_relogin_title"),
				LocalizationManager.Instance.GetLocaleString("feedback_relogin_descr"),
				0.9f, ReLoginCallback);
			
			if (watingForMatching_coroutine != null)
			{
				StopCoroutine(watingForMatching_coroutine);
			}
		}
		else if (disconnectData.reason == soccer.disconnect.reason_enum.LOGIN_PROBLEM)
		{
			if (PlayerData.Instance.loginData.realm == soccer.create_session.realm_enum.Facebook && SoccerFacebook.Instance.IsInitialized && SoccerFacebook.Instance.IsLoggedIn)
			{
				// It was an error about login with Facebook user and we are currently logged to Facebook
				ForceStopStateChecks();
				
				SoccerFacebook.Instance.LogOut();
				UIRoot.Instance.ShowWaitConnectionPanel(true);
				
				LoginManager.Instance.LoginWithFacebook(LoginManager.ConnectionSituation.FacebookPrize);
				return;
			}
			
			// Only the token for the current realm is deleted, together with the stored realm, so
			// the preloader has to log in again.
			if (PlayerData.Instance.loginData.realm == soccer.create_session.realm_enum.Guest)
			{
				PlayerPrefs.DeleteKey(tokenGuestID);
			}
			else
			{
				PlayerPrefs.DeleteKey(tokenFBID);
			}
			
			PlayerPrefs.DeleteKey(realmID);
			
			// Launching Preloader
			LoginManager.Instance.PreloaderLogin("incorrect login", false);
		}
		else if (disconnectData.reason == soccer.disconnect.reason_enum.USER_BANNED)
		{
			StopAllCoroutines();
			
			UIRoot.Instance.RemoveAllPanels();
			isWaitingForReconnection = false;
			
			UIRoot.Instance.ShowFeedbackMessage(
				LocalizationManager.Instance.GetLocaleString("banned_title"),
				LocalizationManager.Instance.GetLocaleString("banned_text"),
				1.0f, BannedCallback);
		}
		else if (disconnectData.reason == soccer.disconnect.reason_enum.SECONDARY_CONN_KILLS_FIRST)
		{
			GameManager.Instance.OnConnectionLost(true);
			
			StopAllCoroutines();
		}
		else
		{
			if (CurrentState == ClientState.Playing)
			{
				soccer.req newReq = new soccer.req();
				
				newReq.type = soccer.req.type_enum.BOT_MATCH_ENDED;
				
				SendRequest(newReq, GameManager.BotEnabled, true);
			}
			
			if (gameResultsDelayedCoroutine != null)
			{
				StopCoroutine(gameResultsDelayedCoroutine);
				gameResultsDelayedCoroutine = null;
			}
			
			if (Manager<Soccer.GameplayManager>.Get() != null)
			{
				Manager<Soccer.GameplayManager>.Get().OnDisconnected();
			}
			
			GameManager.Instance.OnConnectionLost(true);
					
			if (watingForMatching_coroutine != null)
			{
				StopCoroutine(watingForMatching_coroutine);
			}
			
			CloseSSLStream();
			
			UIRoot.Instance.ShowNetworkError(UINetworkError.NetworkErrorTypes.NO_NETWORK);
			
			UIManager.Instance.GoToPage("LoginPage");
			GameManager.Instance.OnChangingToPage("LoginPage", false);			
		}
		
		// This shared tail runs for every reason except the early Facebook return.
		multiplayerMatchActive = false;	
		
		CurrentState = ClientState.Offline;
		
		PlayerData.Instance.OnClientDisconnectReceived(disconnectData);
		
		if (gameResultsDelayedCoroutine != null)
		{
			StopCoroutine(gameResultsDelayedCoroutine);
			gameResultsDelayedCoroutine = null;
		}
		
		for (int i = 0; i < allConnectionStateListener.Count; i++)
			allConnectionStateListener[i].OnConnectionLost(lostConnectionOnline);
		
		if (Manager<Soccer.GameplayManager>.Get() != null)
		{
			Manager<Soccer.GameplayManager>.Get().OnDisconnected();
		}

		// The wait panel receives the raw disconnect reason.
		UIRoot.Instance.waitConnectionPanelGo.GetComponent<UIWaitConnectionPanel>().OnClientDisconnectReceived(disconnectData.reason);
	}
	
	/// <summary>
	/// Clears every panel, then returns to the login page.
	/// </summary>
	private void ReLoginCallback()
	{
	    UIRoot.Instance.RemoveAllPanels();

	    UIManager.Instance.GoToPage("LoginPage");
		GameManager.Instance.OnChangingToPage("LoginPage", false);
	}
	
	/// <summary>
	/// Removes only the wait connection panel, so other panels stay open on the way to the login
	/// page.
	/// </summary>
	private void BannedCallback()
	{
		UIRoot.Instance.RemoveWaitConnectionPanel();
		
		UIManager.Instance.GoToPage("LoginPage");
		GameManager.Instance.OnChangingToPage("LoginPage", false);
	}
	
	/// <summary>
	/// On any result, targets are freed and the matching-wait coroutine is stopped. On failure,
	/// OnExitGameQueue runs on GameManager with the result value in its message; success needs
	/// nothing more here.
	/// </summary>
	public void EnterGameQueueResultReceived(soccer.enter_game_queue_result result, string rttLevel)
	{
		Manager<Soccer.Targets.TargetsManager>.Get().freeAllTarget(true);

		if (watingForMatching_coroutine != null)
		{
			StopCoroutine(watingForMatching_coroutine);
		}
		
		if (result.result != soccer.enter_game_queue_result.result_enum.SUCCESS)
		{
			GameManager.Instance.StartCoroutine( OnExitGameQueue("ERROR: " + result.result) );
		}
	}	
}
