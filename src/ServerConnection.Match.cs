using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using ProtoBuf;
using soccer;
using Soccer;
using Soccer.Player;
using Soccer.Targets;
using static Soccer.Wall;
using Random = UnityEngine.Random;

public partial class ServerConnection : MonoBehaviour
{
	public void GameStartingReceived(game_starting data)
	{
		opponentConnectionState = OpponentConnectionState.Connected;
		
		Manager<GameplayManager>.Get().GetStateData().positioningType = (PlayerShots.PositioningType)data.position_pattern;
		Manager<GameplayManager>.Get().nextGameWeather = data.game_metadata.weather_condition;
		Manager<GameplayManager>.Get().opponentAppVersion = int.Parse (data.opponent_client_version);
        
        if (data.tricks_list.Count > 0)
        {
            UIRoot.Instance.IngamePage.PrepareFeints(data.tricks_list);
        }
		
		GameplayManager.StateData gameplayState = Manager<GameplayManager>.Get().GetStateData();

		gameplayState.randomSeed = data.random_seed;
		gameplayState.universalRandom = new System.Random(data.random_seed);
		
		gameplayState.playerShots.playerId = data.user_id;
		gameplayState.otherPlayerShots.playerId = (data.user_id + 1) % 2;

        if(UIMatchMakingPage.justExitFromMatchMaking)
            return;
        
		PlayWithFriendsManager.Instance.CheckIfMatchedForChallenge(data.opponent_id);
		PlayWithFriendsManager.Instance.OnMatchAcceptedOrDeclined();
        if(PlayWithFriendsManager.Instance.ChallengeActive)
        {
        }

		SoccerPromotions localInstance = SoccerPromotions.Instance;
        if (localInstance != null)
        {
            SoccerPromotions.Instance.TriggerPromotionEvent("MATCH_STARTING");
        }
		
		currentTurn = 0;

		CurrentState = ClientState.Playing;
		isTimeOut = false;
		firstTimeWalls = true;

        /// NICKNAME LIMIT CHARACTERS FOR IN-GAME SCOREBOARD
        string oldOpponentName = data.opponent_display_name;

        if (!data.opponent_display_name.StartsWith(guestPrefix))
        {
            string characterLimit = ConfigurationManager.Instance.GetUsernameLimitCharacters();
            
            data.opponent_display_name = GameUtils.GetSubstringBeforeLastOcurrenceOf(oldOpponentName, characterLimit);
        }
		
		Manager<LevelPerceptionManager>.Get().OnMatchWithPlayer(data.opponent_id, data.opponent_level, PlayerData.Instance.userData.level);

		TurnManager.Instance.OpponentName = data.opponent_display_name;
        TurnManager.Instance.OpponentId = data.opponent_id;
        TurnManager.Instance.OpponentLevel = data.opponent_level;
        TurnManager.Instance.VisibleOpponentLevel = Manager<LevelPerceptionManager>.Get().GetVisiblePlayerLevel(data.opponent_id, data.opponent_level);
        TurnManager.Instance.SetOpponentClientVersion(data.opponent_client_version);
        
		oppGuid = new Guid(data.opponent_id);
		
		matchDuration = data.match_duration;	
		
		shotsTimeoutArrivedPlayer = false;
		shotsTimeoutArrivedOpponent = false;
        
		if(GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.TargetRace)
		{
			Soccer.Soccer.comboDiminishingMultiplyer = (float)data.game_metadata.fireball_decrease_multiplier;
		}

		bool offerRematch = rematchNegotiationRequested || rematchNegotiationReceived;
		if(offerRematch)
		{
			rematchNegotiationRequested = rematchNegotiationReceived = false;
			CurrentState = ClientState.Playing;
			UIMatchMakingPage.isRematching = true;
			UIMatchMakingPage.matchedOpponent = false; // <- this forces the possibility to accept or decline the rematch
			uiMng.GoToPage("MatchMakingPage");
			GameManager.Instance.OnChangingToPage("MatchMakingPage");
			LevelManager.Instance.ResetPositions();

			Manager<PlayerCustomizationDataHolder>.Get().ReadOpponentDataFromServer(data.opponent_customization, data.opponent_back_writing);		
            uiMatchMakingPage.OnOpponentChoosen(data);
		}
		else
		{
			if(uiMng.ActivePageName != "MatchMakingPage")
			{
				uiMng.GoToPage("MatchMakingPage");
				GameManager.Instance.OnChangingToPage("MatchMakingPage");
				LevelManager.Instance.ResetPositions();
			}
			Manager<PlayerCustomizationDataHolder>.Get().ReadOpponentDataFromServer(data.opponent_customization, data.opponent_back_writing);		
			uiMatchMakingPage.OnOpponentChoosen(data);
		}
        
        uiMatchMakingPage.IsEligibleForLeaderboardWinnings(data.game_metadata.eligible_for_leaderboard_winnings);
    }
	
	public void GameStartedReceived(game_started data)
	{
		matchEnded = false;	
		ignoreNextExtraTimeMessage = false;
		
		Manager<GameplayManager>.Get().GetStateData().ballBonus.ResetParams();
		Manager<GameplayManager>.Get().GetStateData().otherBallBonus.ResetParams();
		
		if(data.server_timestamp > 0)
			PlayerData.Instance.SyncClientAndServerTime((ulong)data.server_timestamp);

		Manager<TargetsManager>.Get().currentTargetWindowTime = (float)data.target_window;

		lastOpponentRTT_Raw = (float)data.opponent_rtt;
        lastOpponentRTT_LERP = (float)data.opponent_rtt;
		
        minWaitTime = 0.5f;
        var waitTime = ComputeSyncWaitTime(1f);

        UIRoot.Instance.IngamePage.SecondsToWait = waitTime;

		turnTime = data.turn_timeout / 1000f;
		
		if(levelManager == null)
			levelManager = LevelManager.Instance;
		
		StartCoroutine(GameStartedReceivedDelayed(data, waitTime));
		
        SoccerPromotions localInstance = SoccerPromotions.Instance;
		if(localInstance != null)
        {
            SoccerPromotions.Instance.TriggerPromotionEvent("MATCH_STARTED");
			
			var tier = ConfigurationManager.Instance.tiersData[GameManager.Instance.CurrentTierId];
			
			string trigger_string = "MATCH_STARTED_$";
			trigger_string = trigger_string.Replace("$", tier.id.ToString());
			localInstance.TriggerPromotionEvent(trigger_string);
			
			if(tier.gameplayType ==  GameManager.GameplayTypes.Penaltykick)
			{
				localInstance.TriggerPromotionEvent("AD_MATCH_STARTED");
				trigger_string = "AD_MATCH_STARTED_$";
				trigger_string = trigger_string.Replace("$", tier.id.ToString());
				localInstance.TriggerPromotionEvent(trigger_string);
			}
			else if(tier.gameplayType ==  GameManager.GameplayTypes.TargetRace)
			{
				localInstance.TriggerPromotionEvent("SH_MATCH_STARTED");
				trigger_string = "SH_MATCH_STARTED_$";
				trigger_string = trigger_string.Replace("$", tier.id.ToString());
				localInstance.TriggerPromotionEvent(trigger_string);
			}
		}
	}
	
	IEnumerator GameExtraTimeStartDelayed(double startTime)
	{
		while(PlayerData.Instance.currentServerUnixTimestamp < startTime)
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		UIRoot.Instance.IngamePage.ShowTimeCountdownForExtraTime(startTime);
		
		while(PlayerData.Instance.currentServerUnixTimestamp < startTime + 3000)
		{
			yield return new WaitForSeconds(0.1f);
		}
		UIRoot.Instance.IngamePage.HideExtraTimeNotice();
		TriggerInnerExtraTime(startTime);
	}

	IEnumerator GameStartedReceivedDelayed(game_started data, float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		
        UIRoot.Instance.IngamePage.ShowTimeCountdown();

        bool isStartingPlayer = data.starting_player_id != TurnManager.Instance.OpponentId;
        
        if (watingForMatching_coroutine != null)
        {
          StopCoroutine(watingForMatching_coroutine);  
        }
		
		multiplayerMatchActive = true;
        uiMng.PopPopup(); // fa scomparire la scritta "matching in progress", ovvero il popup nel quale troviamo l'avversario... (nel caso di "PopLoading").. nel caso di resume non è un popup quindi non verrebbe killato
        
        TurnEnded = false;
        AITurnEnded = false;
		TurnManager.Instance.MatchDuration = matchDuration + data.countdown;

		GameManager.Instance.StartMultiplayerGameplayConfirm(GameManager.Instance.CurrentGameplay, isStartingPlayer);
        StartTurnTimer();
		
		FakeServer.Instance.ActivateBot(false);
		
		if(data.walls != null && GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.Penaltykick)
		{
			WallData newData = new WallData();
			newData.spawnTime = data.walls.spawn_time;
			newData.position = (WallManager.WallPosition)data.walls.position;
			newData.configuration = data.walls.configuration;
			newData.speed = (float)data.walls.speed;
			newData.displacement = (float)data.walls.displacement;

            if (!GameManager.BotEnabled)
            {
                SetupWalls(newData);
            }
		}
	}

	public void GameEndedReceived(game_ended data)
	{
		Debug.LogWarning("**** GameEndedReceived "+ uiMng.ActivePageName + " " + data.type);

		opponentConnectionState = OpponentConnectionState.Connected;
		if (TimedBagManager.AreTimedBagsEnabled)
		{
			if(data.timed_bag_info != null)
			{
				Manager<TimedBagManager>.Get().WhouldWonTimedBag = data.timed_bag_info.would_have_won_timed_bag;
				Manager<TimedBagManager>.Get().HaveWonTimedBag = false;
				Manager<TimedBagManager>.Get().lastBagWon = null;
				if (data.timed_bag_info.new_user_timed_bag != null && Manager<TimedBagManager>.Get().AddBagInSlot((int)data.timed_bag_info.new_user_timed_bag.id))
				{
					Manager<TimedBagManager>.Get().HaveWonTimedBag = true;
				}
			}
		}
		
		if(GameManager.isInCareerMode)
		{
			CareerManager.Instance.WaitingUpdateStatus = true;
		}
		
		RemoveMinimizePanel();

        if (uiMng.ActivePageName == "MatchMakingPage")
            uiMng.ActivePage.SendMessage("AbortMatching");

        if (uiMng.ActivePageName != "IngamePage")
            return;

        multiplayerMatchActive = false;
        
		TurnManager.Instance.ResetTurn();
        isTimeOut = false;

		if (uiMng.FrontPopup != null)
		{
			uiMng.PopPopup();
			Time.timeScale = 1;
		}

        TurnEnded = false;
        AITurnEnded = false;
		
		//Handle la vittoria a tavolino dell avversario
		if (data.type == game_ended.type_enum.FORFAIT && !Manager<GameplayManager>.Get().ToTheBitterEndOngoing)
		{
			UIRoot.Instance.RemoveWaitingPanel();
			UIRoot.Instance.RemoveWaitingMiniPanel();

            UIRoot.AvoidChallenges = true;			
			UIRoot.Instance.ShowFeedbackMessage(LocalizationManager.Instance.GetLocaleString("gameend_opponent_left_title"), LocalizationManager.Instance.GetLocaleString("gameend_opponent_left_descr"), 0.58f, AbortSession);
			OpponentDisconnect = true;
		}
		else if (data.type == game_ended.type_enum.NORMAL || Manager<GameplayManager>.Get().ToTheBitterEndOngoing)
		{
			GameResults();
		}
		
		if(OpponentDisconnect)
		{
			Manager<GameplayManager>.Get().QuitGame(false);
		}

		SoccerAnalyticsEvents.Instance.OnMatchEnded(data.type);
	}

	void OpponentShot(shot_taken data, float rttOpp)
	{
		Manager<GameplayManager>.Get().OnOpponentShot(data);

		Manager<GameplayManager>.Get().GetStateData().otherBallBonus.SetThunderBonus(data.fireball_active, false);
		Manager<GameplayManager>.Get().GetStateData().otherBallBonus.SetGoldBonus(data.luckyball_active);
	}
	
	public void OpponentPlunge(goalkeeper_outcome data)
	{
		StartCoroutine(Manager<GameplayManager>.Get().OnOpponentPlunge(data));
	}
	
	public void LuckyBallEventReceived(bool isForPlayer)
	{
		if(isForPlayer)		
			Manager<GameplayManager>.Get().GetStateData().ballBonus.ActivateFutureGoldBonus();
		else
			Manager<GameplayManager>.Get().GetStateData().otherBallBonus.ActivateFutureGoldBonus();
	}

	public void OpponentShotOutcome (shot_outcome outcome, float rttOpp)
	{
		if(outcome.type == shot_outcome.type_enum.SHOT_RESOLVED && !matchEnded)
		{
			lastOpponentRTT_Raw = rttOpp;
			
			lastOpponentRTT_LERP = Mathf.Lerp(lastOpponentRTT_LERP, rttOpp, lerpRTTFactor);

			Manager<GameplayManager>.Get().GetStateData().otherBallBonus.SetThunderProgress((int)outcome.fireball_percentage);

			if(outcome.scoring_player_id == "1")
			{
				Manager<GameplayManager>.Get().OnOpponentShotOutcome(outcome);

				if(GameManager.Instance.CurrentGameplay != GameManager.GameplayTypes.TargetRace)
					Instance.SendEndTurn(GameManager.EndTurnReason.Score, GameManager.PlayerRole.Opponent);
			}
            else
            {
            	if(GameManager.Instance.CurrentGameplay != GameManager.GameplayTypes.TargetRace)
					Instance.SendEndTurn(GameManager.EndTurnReason.Out, GameManager.PlayerRole.Opponent);
            }
		}
		else if(outcome.type == shot_outcome.type_enum.MATCH_ENDED)
		{
			if(uiMng.ActivePageName != "IngamePage" && uiMng.ActivePageName != "MatchMakingPage")
				return;

			matchEnded = true;
			
	        Manager<GameplayManager>.Get().ToggleTouchSpeed(false, false);
	        Manager<GameplayManager>.Get().ToggleTouchSpeed(false, true);

			if(!GameManager.BotEnabled)
			{
				Manager<GameplayManager>.Get().OnOpponentShotOutcome(outcome);
                
				CurrentEndGameStatus.SetScores(outcome.final_player_points, outcome.final_opponent_points);
				
				UIRoot.Instance.IngamePage.PlayerHits = outcome.final_player_points;
				UIRoot.Instance.IngamePage.OpponentHits = outcome.final_opponent_points;
				if(UIRoot.Instance.IngamePage.gameObject.activeInHierarchy)
					UIRoot.Instance.IngamePage.UpdateTexts();
			}
			
			if(outcome.winner_id == PlayerData.Instance.userData.id)
			{
				CurrentEndGameStatus.SetMatchWon();
                
				if(GameManager.isInCareerMode)
				{
					int newStars = 0;
					int playerPoints = outcome.final_player_points;
					if(Manager<GameplayManager>.Get().GetStateData().gameType == GameplayManager.GameType.PenaltyKicks)
						playerPoints = outcome.final_opponent_points;
					newStars = Manager<GameplayManager>.Get().checkStars(playerPoints);
					GameManager.Instance.CurrentCareerStageData.starsWon = newStars;
				}
			}
			else if(outcome.winner_id == "draw")
			{
				CurrentEndGameStatus.SetMatchDraw();
			}
			else
			{
				CurrentEndGameStatus.SetMatchLost();
			}
			waitingForResults = true;
		}
        else if(outcome.type == shot_outcome.type_enum.EXTRA_TIME_WINDOW)
		{
			extraTimeWindow = true;
			isInExtraTime = true;

			if(outcome.extra_time_start > 0)
			{
				var state = Manager<GameplayManager>.Get().GetStateData();
				state.playerInputs.DisableInputs();

				ignoreNextExtraTimeMessage = true;
				
				UIRoot.Instance.IngamePage.ShowExtraTimeNotice();
				
				var seconds = (outcome.extra_time_start - PlayerData.Instance.currentServerUnixTimestamp) / 1000f;
				if(seconds >= 3)
				{
					StartCoroutine(GameExtraTimeStartDelayed(outcome.extra_time_start - 3000));
				}
				else
				{
					UIRoot.Instance.IngamePage.ShowTimeCountdownForExtraTime(outcome.extra_time_start - 3000);
					TriggerInnerExtraTime(outcome.extra_time_start - 3000);
				}
			}
            
			UIRoot.Instance.RemoveWaitingMiniPanel(LocalizationManager.Instance.GetLocaleString("ingame_waiting_opponent"));
		}
	}

	public void OpponentPositionAlternative (turn_start data)
	{
		if(GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.Penaltykick && 
		   GameManager.Instance.PlayerAttackerDefenderRole == GameManager.AttackerDefenderRoleType.Attacker)
        {
            return;
		}
		else
		{
			FindReferences();
			
			if(GameManager.BotEnabled == true)
			{	
				ServerConnection.Instance.AITurnEnded = false;	
			}
		}
	}

	void MatchRequestReceived(match_request data)
	{		
		if(data.is_rematch)
		{
			UIRewardPage rewardsPage = uiMng.ActivePage.GetComponent<UIRewardPage>();
			if(rewardsPage != null)
			{
				rematchNegotiationReceived = true;
				CurrentState = ClientState.Rematching;
				rewardsPage.OnRematchOpponentRequested();
			}
		}
		else
		{
			PlayWithFriendsManager.Instance.PlayWithFriendReceived(data);
		}
	}

	void RematchDeclinedReceived(match_request_declined data)
	{
		if(uiMng == null || uiMng.ActivePage == null)
			return;

		UIRewardPage rewardsPage = uiMng.ActivePage.GetComponent<UIRewardPage>();
		if(rewardsPage != null)
		{
			rewardsPage.OnRematchOpponentRefused();
			
			CurrentState = ClientState.Offgame;
			rematchNegotiationRequested = false;
		}
		else if(!data.is_rematch)
		{
			UIMatchMakingPage matchMakingPage = uiMng.ActivePage.GetComponent<UIMatchMakingPage>();
			if(matchMakingPage != null)
			{
				PlayWithFriendsManager.Instance.DeclineInviteReceived(data);
				
				if(PlayWithFriendsManager.Instance.ChallengeActive)
				{
					if(PlayWithFriendsManager.Instance.IsCurrentOpponent(data.opponent_id))
					{
						LeaveGameQueue("MainPage", false);
					}
				}
			}
			else
			{
				PlayWithFriendsManager.Instance.DeclineInviteReceived(data);
			}
		}
	}

	void PurchaseProductResponse(purchase_product_result data)
	{
		if (!Manager<DealsManager>.Get().IsDealBought(data))
		{
			for(int i = 0; i < data.product_updates.Count; i++)
			{
				user_info_update product_update = data.product_updates[i];
				PlayerData.Instance.UpdateProduct(data.purchase_id, product_update.type, product_update.final_amount);
			}
		}
		else
		{
			for(int i = 0; i < data.product_updates.Count; i++)
			{
				user_info_update product_update = data.product_updates[i];
				if (product_update.type == user_info_update.type_enum.BALL)
				{
					PlayerData.Instance.UpdateProduct(data.product_updates[i].product_id.ToString(), product_update.type, product_update.delta_amount);
					UIOpenBagPage.SendBallCollectedAchievementEvent(Manager<BallsManager>.Get().GetBallByQuantityId(data.product_updates[i].product_id));
				}
				else
				{
					PlayerData.Instance.UpdateProduct(data.product_updates[i].product_id.ToString(), product_update.type, product_update.final_amount);
				}
			}
			Manager<DealsManager>.Get().BoughtResult(data);
		}
		GameManager.Instance.OnPurchaseProductResponse(data, data.product_updates);
	}

	void PurchaseOtherResponse(purchase_other_result data)
	{
		if (PlayerData.ProductIsSkill(int.Parse(data.purchase_id)))
		{
			SkillsManager.Instance.OnUpgradeSkillResults(data);
		}
		if (PlayerData.ProductIsBall(int.Parse(data.purchase_id)))
		{
			Manager<BallsManager>.Get().OnUpgradeBallResults(data);
		}
	}

	public void PurchaseProductResponseEnterprise(purchase_product_result data, List<user_info_update> products)
	{
		Manager<DealsManager>.Get().BoughtResult(data);
		for(int i = 0; i < products.Count; i++)
		{
			user_info_update product_update = products[i];
			PlayerData.Instance.UpdateProduct(data.purchase_id, product_update.type, product_update.final_amount);
		}
		GameManager.Instance.OnPurchaseProductResponse(data, products);
	}

	public void SendEndTurn(GameManager.EndTurnReason reason, bool isBot)
	{
		SendEndTurn(reason, GameManager.PlayerRole.Buddie, isBot);
	}

	public void SendEndTurn(GameManager.EndTurnReason reason, GameManager.PlayerRole role = GameManager.PlayerRole.Buddie, bool isBot = false)
	{
		turn_end.turn_end_type localreason = turn_end.turn_end_type.NO_SCORE;
		switch(reason)
		{
			case GameManager.EndTurnReason.Score:
				minWaitTime = 1f;
				if(GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.TargetRace)
				{
					minWaitTime = 0.65f;
				}
				localreason = turn_end.turn_end_type.SCORE;
				break;
			case GameManager.EndTurnReason.Out:
				minWaitTime = 0.5f;
				if(GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.TargetRace)
				{
					minWaitTime = 0.0f;
				}
				localreason = turn_end.turn_end_type.OUT;
				break;
			case GameManager.EndTurnReason.Timeout:
				localreason = turn_end.turn_end_type.TIMEOUT;
				minWaitTime = 1.5f;
				break;
		}

		bool isSlamDunk = GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.TargetRace;
		
		bool buddieScored = reason == GameManager.EndTurnReason.Score && GameManager.Instance.PlayerAttackerDefenderRole == GameManager.AttackerDefenderRoleType.Attacker;
		bool opponentScored = reason != GameManager.EndTurnReason.Score && GameManager.Instance.PlayerAttackerDefenderRole == GameManager.AttackerDefenderRoleType.Defender;
		
		bool isBookedTurn = GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.Penaltykick && 
						    (buddieScored || opponentScored);

		bool isBotBattle = GameManager.BotEnabled;	
		
		bool isAntogonisticTurn = GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.Penaltykick &&
				!isBookedTurn &&
				isBotBattle;
		
		int lateralIndex = -1;
		int distanceIndex = -1;
		
		if(isSlamDunk || isBookedTurn)
		{
			lateralIndex = levelManager.GetCurrentLateralIndex(GameManager.PlayerRole.Player);	
			distanceIndex = (int)levelManager.CurrentDistanceType(GameManager.PlayerRole.Player);
		}
		else if(isAntogonisticTurn)
		{
			lateralIndex = levelManager.GetCurrentLateralIndex(GameManager.PlayerRole.Opponent);	
			distanceIndex = (int)levelManager.CurrentDistanceType(GameManager.PlayerRole.Opponent);			
		}

		if(isBot)
		{
			if(GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.TargetRace)
			{												
				if(AITurnEnded)
				{
					return;
				}
				
				AITurnEnded = true;
				
				var turnEndDto = new turn_end();
				turnEndDto.type = localreason;
				turnEndDto.lateralIndex = lateralIndex;
				turnEndDto.distance = distanceIndex;
				
				var req = new req();
				req.type = req.type_enum.END_TURN;
				req.turn_end_data = turnEndDto;
				req.rtt_data = lastRTT_Raw;

				SendRequest(req, isBot);
				return;
			}
		}
		
		if(TurnEnded)
			return;
		#if !DORLERIA_UNITY_WEBGL
		endTurnTime = DateTime.Now.Ticks;
		#endif

		if(GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.Tutorial)
		{
			TurnEnded = true;
			StartTurnReceived(null, 0f, false);
		}
		else
		{
			TurnEnded = true;
			
			var turnEndDto = new turn_end();
			turnEndDto.type = localreason;
			turnEndDto.lateralIndex = lateralIndex;
			turnEndDto.distance = distanceIndex;
			
			var req = new req();
			req.type = req.type_enum.END_TURN;
			req.turn_end_data = turnEndDto;
			req.rtt_data = lastRTT_Raw;

			SendRequest(req, isBot);
		}
	}
	
	public void StartTurnReceived(turn_start data, float rttOpp, bool isBot)
	{
        bool discardStartTurnResponse = (CurrentState != ClientState.Playing) && (GameManager.Instance.CurrentGameplay != GameManager.GameplayTypes.Tutorial)
            &&!(GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.Practice);

        if (discardStartTurnResponse)
            return;
        
		float waitTime = 0f;

		if(data == null)
		{
            waitTime = minWaitTime;
			turnTime = default_timeout;
        }	
		else if(GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.TargetRace)
		{
			waitTime = minWaitTime;
			turnTime = 0; // no turn, no turn time
		}
		else
		{
			waitTime = ComputeSyncWaitTime(1f);
			turnTime = data.turn_timeout / 1000f;
		}
		waitTimeForTurn = waitTime;
		
        if(GameManager.BotEnabled && data != null)
        {
            waitTimeForTurn = minWaitTime;
            turnTime = data.turn_timeout / 1000f;
        }
			
		StartTurnReceivedDelayedCoroutine = StartCoroutine(StartTurnReceivedDelayed(data, waitTime));
	}

	public void StopStartTurnReceivedDelayedCoroutine()
	{
		if(StartTurnReceivedDelayedCoroutine != null)
		{
			StopCoroutine(StartTurnReceivedDelayedCoroutine);
			StartTurnReceivedDelayedCoroutine = null;
		}
	}

    
	IEnumerator StartTurnReceivedDelayed(turn_start data, float waitTime)
	{
        currentTurn++;

		if(!multiplayerMatchActive && data != null)
			yield break;
        
        if ( data != null && (data.swap_roles == false) )
        {
            SkipFade = true;
        }

        float fFadeDurationPart = waitTime;

		while(opponentConnectionState == OpponentConnectionState.Waiting)
			yield return null;

        if(!SkipFade)
        {
            fFadeDurationPart = FADE_DURATION;

            float fPart1 = waitTime - fFadeDurationPart;
            yield return new WaitForSeconds(fPart1);

            UIFader.FadeToBlack(fFadeDurationPart);
        }

        yield return new WaitForSeconds(fFadeDurationPart);

		bool wasInConnecting = false;
		while(opponentConnectionState == OpponentConnectionState.Waiting)
		{
			wasInConnecting = true;
			yield return null;
		}

		if(wasInConnecting)
		{
			yield return null;

			while(opponentConnectionState == OpponentConnectionState.Waiting)
				yield return null;
		}

		if(!Manager<GameplayManager>.Get().GetStateData().aiEnabled)
			UIRoot.Instance.ShowWaitingMiniPanel(LocalizationManager.Instance.GetLocaleString("ingame_waiting_opponent"), 20);

		bool bSwitchRoles = data != null && data.swap_roles;
        bool newPos = (currentTurn %2 ==0);

		if(!GameManager.BotEnabled && data != null)
		{
			uiMng.ActivePage.GetComponent<UIIngamePage>().PlayerHits = data.player_points;
			uiMng.ActivePage.GetComponent<UIIngamePage>().OpponentHits = data.opponent_points;
			uiMng.ActivePage.GetComponent<UIIngamePage>().UpdateTexts();
			UIRoot.Instance.IngamePage.UpdateGKUiFromServer(data.player_shots_list,data.opponent_shots_list);
		}

		if(bSwitchRoles == true)
		{
			GameManager.Instance.SwitchRoles(newPos);	
		}
		else
		{
			GameManager.Instance.KeepRoles(newPos);	
		}

		if(data != null && data.walls != null)
		{
			WallData newData = new WallData();
			newData.spawnTime = data.walls.spawn_time;
			newData.position = (WallManager.WallPosition)data.walls.position;
			newData.configuration = data.walls.configuration;
			newData.speed = (float)data.walls.speed;
			newData.displacement = (float)data.walls.displacement;

            if (!GameManager.BotEnabled)
            {
                SetupWalls(newData);
            }
		}

		UIRoot.Instance.IngamePage.OnNextTurn();
        NextTurn(GameManager.PlayerRole.Buddie);

        if(GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.Penaltykick)
            OpponentPositionAlternative(data);

        TurnEnded = false;

        if (!Manager<GameplayManager>.Get().GetStateData().aiEnabled)
            UIRoot.Instance.RemoveWaitingMiniPanel(LocalizationManager.Instance.GetLocaleString("ingame_waiting_opponent"));

        if(!SkipFade)
            UIFader.FadeToTransparent(0.5f);

        if (SkipFade)
            SkipFade = false;

        StartTurnReceivedDelayedCoroutine = null;
	}

	private void NextTurn(GameManager.PlayerRole role = GameManager.PlayerRole.Buddie)
	{
		ResetTurnTimer();
	}

	private IEnumerator NextTurnDelayed(GameManager.PlayerRole role = GameManager.PlayerRole.Buddie, float waitTime = 1f)
	{
		yield return new WaitForSeconds(waitTime);
		
        if (CurrentState == ClientState.Playing)
        {
            if (role != GameManager.PlayerRole.Opponent)
            {
                LevelManager.Instance.BroadcastMessage("SetupNewShotPlayer");
                uiMng.ActivePage.GetComponent<UIIngamePage>().SendMessage("OnSetupNewShot");
            }
            else
            {
                LevelManager.Instance.BroadcastMessage("SetupNewShotOpponent");
            }
        }
	}
	
	public void StartTurnTimer()
	{
		if(!GameManager.Instance.IsGameplayWithTurn)
		{
			return;
		}

		turnTimerActive = GameManager.Instance.PlayerAttackerDefenderRole == GameManager.AttackerDefenderRoleType.Attacker;
        isTimeoutExpired = false;
		turnTimer = turnTime;
        
        //TEST: PENALTY TURN_TIMEOUT NEW SETTING (SHOOT_GRACE)
        if ( (GameManager.Instance.IsBotBattle == false) && (GameManager.Instance.PlayerAttackerDefenderRole == GameManager.AttackerDefenderRoleType.Defender) )
        {
            turnTimer += turnTimeoutGracePeriod;
        }

		fakeTurnTimer = -1;
    }

	void ResetTurnTimer()
	{
		if(!GameManager.Instance.IsGameplayWithTurn)
		{
			return;
		}

		if((
			GameManager.BotEnabled &&
			GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.Penaltykick
			) || 
			IsMultiplayerMatchPlaying())
		{
			turnTimerActive = GameManager.Instance.PlayerAttackerDefenderRole == GameManager.AttackerDefenderRoleType.Attacker;
            isTimeoutExpired = false;
			turnTimer = turnTime;
			fakeTurnTimer = -1;
            
            //TEST: PENALTY TURN_TIMEOUT NEW SETTING (SHOOT_GRACE)
            if ( (GameManager.Instance.IsBotBattle == false) && (GameManager.Instance.PlayerAttackerDefenderRole == GameManager.AttackerDefenderRoleType.Defender) )
            {
                turnTimer += turnTimeoutGracePeriod;
            }

            if (secondPassedDelayed > 0)
            {
                turnTimer -= secondPassedDelayed;
                secondPassedDelayed = -1f;
            }
        }
	}
}
