/*
 * Builds outgoing server requests and handles several incoming responses for the connection class.
 * Each sender fills a req with a type and a typed payload and passes it to SendRequest. Bot
 * matches run through FakeServer: BotMatchStartResponse passes it a simulated queue request
 * through ReceiveMessages, and SendBotMatchEnded reports the result and then resets it. State
 * shared across these methods includes botMatchId (set at bot start, sent and cleared at bot end),
 * CurrentState (Matching gates the bot start, Logging guards CreateSession), pingId_RTT and
 * lastRTT_Raw, and a one-message chat buffer. Bag and cup rewards credit currencies or products on
 * PlayerData before handing the item list to UI or SpecialEventsManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using soccer;

public partial class ServerConnection : MonoBehaviour
{
    private void BotMatchStartResponse(soccer.bot_match_start data)
    {
        // A bot start that arrives in any state other than Matching is ignored, so none of the
        // setup below runs.
        if (CurrentState == ClientState.Matching)
        {
            // FakeServer gets the match weather and positioning first, so the bot match it
            // simulates uses the server's values.
            FakeServer.Instance.SetWeatherCondition(data.weather_condition);
            FakeServer.Instance.SetPositioningType(data.position_pattern);
            // Clears the network-problem flag and enables bot mode before the bot AI is unfrozen.
            // OnChatReceived and SendChat later read GameManager.BotEnabled.
            problemsWithNetwork = false;
            GameManager.BotEnabled = true;

            Manager<Soccer.GameplayManager>.Get().GetStateData().otherPlayerAI.UnfreezeBot();

            // UnityEngine.Random.Range with int arguments excludes the maximum. For example, a min
            // of 1 and a max of 100 gives 1 to 99.
            int minNameRange = ConfigurationManager.Instance.GetBotNameRandomMin();
            int maxNameRange = ConfigurationManager.Instance.GetBotNameRandomMax();

            int randomNumber = UnityEngine.Random.Range(minNameRange, maxNameRange);           

            // Stored so that SendBotMatchEnded can send the same match id back as
            // bot_match_end.match_id.
            botMatchId = data.match_id;
            // For guest players, the number after the last underscore of the display name is
            // parsed, and the bot number is redrawn until it differs. For example, "Guest_42"
            // gives playerNr 42, so a draw of 42 is repeated. int.Parse throws if that suffix
            // isn't numeric.
            if (PlayerData.Instance.loginData.realm == create_session.realm_enum.GUEST)
            {
                string playerName = PlayerData.Instance.userData.diplay_name;
                int index = playerName.LastIndexOf("_");
                int playerNr = int.Parse(playerName.Substring(index + 1, playerName.Length - index - 1));

                do
                {
                    randomNumber = UnityEngine.Random.Range(minNameRange, maxNameRange);
                }
                while (playerNr == randomNumber);
            }
            // The bot gets the same "Guest_" plus number form as guest players, and its difficulty
            // string is stored unchanged.
            FakeServer.Instance.botData.name = "Guest_" + randomNumber;
            FakeServer.Instance.botData.difficulty = data.type;

            // Medium is the fallback when data.type matches none of the six strings below,
            // including a null type.
            Soccer.Soccer.AISkillLevel randomAISkillLevel = Soccer.Soccer.AISkillLevel.medium;

            switch (data.type)
            {
                case "very_easy":
                    randomAISkillLevel = Soccer.Soccer.AISkillLevel.very_easy;
                    break;
                case "easy":
                    randomAISkillLevel = Soccer.Soccer.AISkillLevel.easy;
                    break;
                case "medium":
                    randomAISkillLevel = Soccer.Soccer.AISkillLevel.medium;
                    break;
                case "hard":
                    randomAISkillLevel = Soccer.Soccer.AISkillLevel.hard;
                    break;
                case "very_hard":
                    randomAISkillLevel = Soccer.Soccer.AISkillLevel.very_hard;
                    break;

                case "ultra_hard":
                    randomAISkillLevel = Soccer.Soccer.AISkillLevel.ultra_hard;
                    break;
            }          


            // The opposing outfield AI and goalkeeper AI get the same skill level.
            Manager<Soccer.GameplayManager>.Get().GetStateData().otherPlayerAI.skillLevel = randomAISkillLevel;
            Manager<Soccer.GameplayManager>.Get().GetStateData().otherGoalkeeperAI.skillLevel = randomAISkillLevel;
            UIDebugPage.ShowDebugText("SERVER SAYS: " + data.type +" \n AI SKILL IS: " + randomAISkillLevel  , 5f);

            SoccerAnalyticsEvents.Instance.OnBotMatchStart(data.motivation, data.match_id);

            //Simulate EnterGameQueue
            enter_game_queue_request egqr = new enter_game_queue_request();
            // This queue request is not sent over the network. It goes straight to
            // FakeServer.ReceiveMessages with tier -1, no rematch and no challenge. Customization
            // and back writing are filled from PlayerCustomizationDataHolder as in the real queue
            // requests.
            egqr.tier_id = -1;
            egqr.is_rematch = false;
            egqr.is_challenge = false;
            egqr.use_cash_conversion = true;

            player_customization playerC = new player_customization();
            Manager<PlayerCustomizationDataHolder>.Get().FillInPlayerCustomization(ref playerC);
            egqr.player_customization = playerC;
            player_customization playerBackWriting = new player_customization();
            Manager<PlayerCustomizationDataHolder>.Get().FillInPlayerBackwriting(ref playerBackWriting);
            egqr.player_back_writing = playerBackWriting;

            req newReq = new req();
            newReq.type = req.type_enum.ENTER_GAME_QUEUE;
            newReq.enter_game_queue_request_data = egqr;
            FakeServer.Instance.ReceiveMessages(newReq, true);

            // Marks a bot match as pending only after FakeServer has taken the simulated request.
            SetPendingMatch(ServerConnection.PendingMatch.Bot);
        }
    }

    private void BotMatchRewardResponse(soccer.bot_match_reward data)
    {               
        // The timed-bag flags are reset on every reward that carries timed_bag_info, so a bag won
        // in an earlier match isn't shown again. HaveWonTimedBag becomes true only when
        // AddBagInSlot accepts the new bag's id. A refused bag is logged and the flag stays false.
        if (TimedBagManager.AreTimedBagsEnabled)
        {
            if (data.timed_bag_info != null)
            {
                //update info about wether the player won to display it on the reward screen
                Manager<TimedBagManager>.Get().WhouldWonTimedBag = data.timed_bag_info.would_have_won_timed_bag;
                Manager<TimedBagManager>.Get().HaveWonTimedBag = false;
                Manager<TimedBagManager>.Get().lastBagWon = null;//no tb won

                //if the player won the timed bag add it here
                if (data.timed_bag_info.new_user_timed_bag != null)
                {
                    if (Manager<TimedBagManager>.Get().AddBagInSlot((int)data.timed_bag_info.new_user_timed_bag.id))
                    {
                        Manager<TimedBagManager>.Get().HaveWonTimedBag = true;
                    } 
                    else
                    {
                        Debug.LogError("cant add bag ");
                    }
                }
            }
        }

        // In career mode, CareerManager is told to wait for the status update that follows this
        // reward.
        if(GameManager.isInCareerMode)
        {//wait for response 
            CareerManager.Instance.WaitingUpdateStatus = true;
        }

		// Runs before the page check, so the minimize panel is removed even when the in-game page
		// isn't active.
		RemoveMinimizePanel ();

        //Make sure match is really ongoing
        if (uiMng.ActivePageName == "IngamePage")
        {
            // The match-end steps run only while IngamePage is the active page. They clear the
            // multiplayer, timeout and turn flags before GameResults so that it starts from a
            // finished-turn state.
            multiplayerMatchActive = false;
            TurnManager.Instance.ResetTurn();
            isTimeOut = false;

            // If a popup is in front, it is popped and time scale is set back to 1, so the results
            // flow doesn't run at a changed time scale.
            if (uiMng.FrontPopup != null)
            {
                uiMng.PopPopup();
                Time.timeScale = 1f;
            }
            TurnEnded = false;
            AITurnEnded = false;
            GameResults();

            SoccerAnalyticsEvents.Instance.OnBotMatchEnded();
        }
    }

    /// <summary>
    /// Converts each won item into a BagsProduct. Hard and soft currency are added to the wallet
    /// and mark receivedSpecialEventReward. Any other id is recorded as a TIMED_BAG product update
    /// with its quantity. Every item, whatever its kind, ends up in the list handed to the UI.
    /// </summary>
    public void ReceiveBagResponse(bag_response data)
    {
        List<BagsProduct> bags = new List<BagsProduct>();
        foreach (item_won itemW in data.items_won)
        {
            BagsProduct b;
            b = new BagsProduct();
            b.id = itemW.items_id;
            b.quantity = itemW.quantity;
            b.setproductTypeById();

            if (PlayerData.ProductIsHardCurrency(b.id))
            {
                PlayerData.Instance.AddHardCurrency(b.quantity);
                GameManager.receivedSpecialEventReward = true;
            }
            else if (PlayerData.ProductIsSoftCurrency(b.id))
            {
                PlayerData.Instance.AddSoftCurrency(b.quantity);
                GameManager.receivedSpecialEventReward = true;
            }
            else
            {
                PlayerData.Instance.UpdateProduct(b.id.ToString(), user_info_update.type_enum.TIMED_BAG, b.quantity);
            }

            // A customization item goes into the new-items list only when IsEquipped(2, id) is
            // false and its product info is flagged new. UpdateItemsList runs after each addition.
            if (PlayerData.ProductIsCustomizationItem(b.id))
            {
                bool equipped = (Manager<PlayerCustomizationDataManager>.Get().IsEquipped(2, b.id) || (Manager<PlayerCustomizationDataManager>.Get().IsEquipped(2, b.id)));
                if (!equipped && PlayerData.Instance.GetProductInfo(b.id).isNew)
                {
                    Manager<UserPlayerPrefsHandler>.Get().AddNewItem(b.id);
                    Manager<UserPlayerPrefsHandler>.Get().UpdateItemsList();
                }
            }

            bags.Add(b);
        }

        // Analytics is null-checked here, and the event uses the bag category last selected in the
        // shop popup.
        if (SoccerAnalyticsEvents.Instance != null)
        {
            SoccerAnalyticsEvents.Instance.OnSportBagsOpened(UIShopPopup.SelectedBagCategory.ToString(), bags);
        }

        // The reward picker page is only notified and reads the data on its own. Any other page
        // sends the item list to the open-bag menu.
        if (UIManager.Instance.ActivePageName == "RewardPickerPage")
        {
            UIManager.Instance.ActivePage.GetComponent<UIRewardPickerPage>().OnBagDataResponse();
        }
        else
        {
            UIRoot.Instance.OpenBagMenu.ReceivedItems(bags);
        }

        // The bag inventory is updated from data.products after every won item has been credited.
        PlayerData.Instance.UpdateBags(data.products);

        if (SoccerPom.Instance != null)
        {
            SoccerPom.Instance.OnPrizesReceived(data.items_won);
        }

    }
	
	/// <summary>
	/// A negative lastTierId (the default) means the current tier. For example, -1 with
	/// CurrentTierId 3 uses tier 3. If the tiersData entry isn't a TierData, nothing is sent, but
	/// FakeServer is still reset and botMatchId is still cleared below.
	/// </summary>
	public void SendBotMatchEnded(int playerWin, int playerPoints, int opponentPoints, int playerPointsForBest, int opponentPointsForBest, bool quitRequested, int lastTierId = -1, int careerStage = -1, bool recoveryMessage = false)
    {
        int tierId = lastTierId; //this is used in case of a match with the bot which does not need to update the lastTierId variable
        if (lastTierId < 0)
        {
            tierId = GameManager.Instance.CurrentTierId;
        }

        TierData td = ConfigurationManager.Instance.tiersData[tierId] as TierData;
        if (td != null)
        {
            soccer.bot_match_end be = new soccer.bot_match_end();
            be.player_wins = playerWin;
            be.player_points = playerPoints;
            be.opponent_points = opponentPoints;
            be.player_points_for_best = playerPointsForBest;
            be.opponent_points = opponentPoints;
            be.opponent_points_for_best = opponentPointsForBest;
            be.quit_requested = quitRequested; // true if this is not the end of the match but the player just quited, false if it is a normal end
            be.match_id = botMatchId;

            // The pot defaults to the tier prize after taxes. A careerStage of 0 or more with
            // stage data replaces it with that stage's winPrize. For example, stage 2 with
            // winPrize 500 sends 500, and stage -1 keeps the taxed tier prize.
            int taxedPrize = td.GetTierPrizeWithTaxes();

            if (careerStage > -1)
            {
                //if we are in career mode we use the prize in the data
                CareerStageData stg = CareerManager.Instance.GetStageData(careerStage);
                if (stg != null)
                {
                    taxedPrize = stg.winPrize;
                }
            }

            be.pot = taxedPrize;
            be.player_shots = FakeServer.Instance.GetPlayerShotsScored();
            be.career_stage = careerStage;
            // Outside career mode, when the active special event is playing and special-event mode
            // is on, career_stage carries the event's current stage id instead of careerStage.
            bool eventHasPriority = Manager<SpecialEventsManager>.Get().HasActiveEvent() && Manager<SpecialEventsManager>.Get().GetActiveEvent(false).IsPlaying() && GameManager.isInSpecialEventMode;
            if (!GameManager.isInCareerMode && eventHasPriority)
            {

                be.career_stage = Manager<SpecialEventsManager>.Get().GetActiveEvent(false).currentProgress.currentStageId;
            }
            be.tier_id = tierId;

            // A career-stage result makes CareerManager wait for the status update that answers
            // this request.
            if (careerStage > -1)
            {//wait for response 
                CareerManager.Instance.WaitingUpdateStatus = true;
            }

            req newReq = new req();
            newReq.type = req.type_enum.BOT_MATCH_END;
            newReq.bot_match_end_data = be;

            // This request also fills set_accept_challenges_data with the tier id, stat_data with
            // updatedStatData, and add_friend_data with the session id and rndNumbReceived joined
            // by " :: ".
            newReq.set_accept_challenges_data = tierId;
            newReq.stat_data = updatedStatData;
            newReq.add_friend_data = PlayerData.Instance.userData.session_id + " :: " + rndNumbReceived;

            SendRequest(newReq, false, true);

            FakeServer.Instance.isExtraTime = false;

            // The scores are stored before the tutorial checks because GetGameWon below reads
            // them.
            CurrentEndGameStatus.SetScores(be.player_points, be.opponent_points);    

            //Check if tutorial
            if(!quitRequested)
            {
                // Tutorial handling is skipped for quits and for friend challenges. In either
                // match state the win or loss is reported and then TutorialManager.Step advances.
                // Outside those states, an unfinished TimedBagsTutorial moves the tutorial to
                // BeforeTimedBagsTutorial.
                if(Manager<TutorialManager>.Get().IsInTutorial() && !Manager<PlayWithFriendsManager>.Get().ChallengeActive)
                {
                    // 3rd match in the tutorial
                    if(Manager<TutorialManager>.Get().IsInState(typeof(MatchWithBotShootingRace)))
                    {
                        if(CurrentEndGameStatus.GetGameWon())
                        {
                            SoccerAnalyticsEvents.Instance.OnTutorialMatchWin();
                        }
                        else
                        {
                            SoccerAnalyticsEvents.Instance.OnTutorialMatchLost();
                        }

                        Manager<TutorialManager>.Get().Step();
                    }
                    // 4th match in the tutorial
                    else if(Manager<TutorialManager>.Get().IsInState(typeof(MatchWithBotFreeKicks)))
                    {
                        if(CurrentEndGameStatus.GetGameWon())
                        {
                            SoccerAnalyticsEvents.Instance.OnTutorialMatchWin();
                        }
                        else
                        {
                            SoccerAnalyticsEvents.Instance.OnTutorialMatchLost();
                        }

                        Manager<TutorialManager>.Get().Step();
                    }
                    else if (!Manager<TutorialManager>.Get().GetStateDone(typeof(TimedBagsTutorial)))
                    {
                        Manager<TutorialManager>.Get().GoToState(typeof(BeforeTimedBagsTutorial));
                    }
                }
            }
        }

        // Unity's SendMessage calls a method named Reset on FakeServer's game object. This line
        // and the clearing of botMatchId run whether or not tier data was found.
        FakeServer.Instance.SendMessage("Reset");

        //Clear match id
        botMatchId = String.Empty;
	}	

    public void SendEquippedItems()
    {
    }

    /// <summary>
    /// Sends one SEND_EQUIPPED request per tuple, with First as the slot and Second as the item
    /// data. new_items_data is set to an empty string. An empty list sends nothing.
    /// </summary>
    public void SendAllEquipments(List<DALTETEC.Core.Tuple<int,string>> data)
    {
        for (int i = 0; i < data.Count; i++)
        {
            req newReq = new req();
            newReq.type = req.type_enum.SEND_EQUIPPED;
            newReq.equipped_items_slot = data[i].First;
            newReq.equipped_items_data = data[i].Second;
            newReq.new_items_data = String.Empty;
            SendRequest(newReq, false, true);
        }
    }

    /// <summary>
    /// Same one-request-per-tuple pattern as SendAllEquipments, but with UPDATE_BACK_WRITING and
    /// without setting new_items_data.
    /// </summary>
    public void SendAllBackWriting(List<DALTETEC.Core.Tuple<int,string>> data)
    {
        for (int i = 0; i < data.Count; i++)
        {
            req newReq = new req();
            newReq.type = req.type_enum.UPDATE_BACK_WRITING;
            newReq.equipped_items_slot = data[i].First;
            newReq.equipped_items_data = data[i].Second;
            SendRequest(newReq, false, true);
        }
    }
    
    
    public void SeasonalLeaderboardRequest()
    {
        req newReq = new req();
        newReq.type = req.type_enum.SEASONAL_LEADERBOARD_INFO;
        SendRequest(newReq, false, true);
    }

    /// <summary>
    /// The seasonal leaderboard reply is passed unchanged to WclManager.
    /// </summary>
    public void SeasonalLeaderboardResponse(seasonal_leaderboard_response response)
    {
        Manager<WclManager>.Get().OnLeaderboardReceived(response);
    }

    /// <summary>
    /// Asks for one country's seasonal leaderboard. The reply, seasonal_leaderboard_country_result,
    /// is forwarded by SeasonalLeaderboardTopContributorsResponse.
    /// </summary>
    public void SeasonalLeaderboardTopContributorsRequest(string countryCode)
    {
        req newReq = new req();
        newReq.type = req.type_enum.SEASONAL_LEADERBOARD_COUNTRY_INFO;
        newReq.seasonal_leaderboard_country_code = countryCode;
        SendRequest(newReq, false, true);
    }

    public void SeasonalLeaderboardTopContributorsResponse(seasonal_leaderboard_country_result response)
    {
        Manager<WclManager>.Get().OnCountryLeaderboardReceived(response);
    }

    public void SpecialEventEntryRequest()
    {
        req newReq = new req();

        newReq.type = req.type_enum.MARK_CUP_EVENT;
        SendRequest(newReq, false, true);
    }

    public void SpecialEventStatusRequest()
    {
        req newReq = new req();

        newReq.type = req.type_enum.GET_CUP_EVENT;
        SendRequest(newReq, false, true);
    }

    /// <summary>
    /// The award claim uses the SEASONAL_LEADERBOARD_CLAIM_REWARD request type, and the result
    /// arrives as seasonal_leaderboard_result.
    /// </summary>
    public void SpecialEventAwardRequest()
    {
        req newReq = new req();
        newReq.type = req.type_enum.SEASONAL_LEADERBOARD_CLAIM_REWARD;
        SendRequest(newReq, false, true);
    }

    /// <summary>
    /// WclManager gets the result first. The end-reward page is also notified only when the active
    /// page has a UIWCEndRewardPage component; otherwise GetComponent returns null and this step is
    /// skipped.
    /// </summary>
    public void SpecialEventAwardResponse(seasonal_leaderboard_result data)
    {
        Manager<WclManager>.Get().OnRewardReceived(data);
        UIWCEndRewardPage wcEndRewardPage = ((Component)Manager<UIManager>.Get().ActivePage).GetComponent<UIWCEndRewardPage>();
        if (wcEndRewardPage != null)
        {
            wcEndRewardPage.OnRewardResponse(data);
        }
    }

    public void OnSpecialEventUpdate(cup_event_status_data data)
    {
        // A null status means no event. A pending event fires its end and is dropped before the
        // active event is unset.
        if (data == null)
        {
            if (Manager<SpecialEventsManager>.Get().pendingActiveEvent != null)
            {
                Manager<SpecialEventsManager>.Get().pendingActiveEvent.FireOnEventEnd();
                Manager<SpecialEventsManager>.Get().pendingActiveEvent = null;
            }

            Manager<SpecialEventsManager>.Get().UnsetActiveEvent();
        }
        else
        {
            // counts is the same list object as data.winnings_count, so padding changes the
            // received data too. An empty list becomes [0, 0, 0], while a list with one entry is
            // passed on unchanged.
            List<int> counts = data.winnings_count;
            if (data.winnings_count.Count == 0)
            {
                counts.Add(0);
                counts.Add(0);
                counts.Add(0);
            }

            // With an event already active, a pending event is dropped without firing its end and
            // the active event is updated in place. With no active event, a pending event fires
            // its end and a new active event is set from current_chapter_id.
            if (Manager<SpecialEventsManager>.Get().HasActiveEvent())
            {
                if (Manager<SpecialEventsManager>.Get().pendingActiveEvent != null)
                {
                    Manager<SpecialEventsManager>.Get().pendingActiveEvent = null;
                }
                Manager<SpecialEventsManager>.Get().UpdateActiveEvent(data.is_playing, data.current_stage_id, data.lives, data.secs_to_coming_soon, data.secs_to_start, data.secs_to_end, data.secs_to_end_session, 
                                                                      data.secs_to_ui_end, data.secs_to_last_continue, data.free_ticket_available, data.allowed_tier_ids, 
                                                                      data.custom_fee, data.custom_prize, data.max_stage_id, data.previous_stage_id, data.attempt_count, counts, data.start_level);
                
                // Either flag opens the progress page and both flags are cleared. The page opens
                // only if CustomViewManager returns a non-empty page name for the event's custom
                // tag.
                if (UISpecialEventEnterPopup.ShouldShowProgressPage || UISpecialEventEnterPage.ShouldShowProgressPage)
                {
                    GameAudioManager.Instance.PlaySound("menu_career_crowd");
                    UISpecialEventEnterPopup.ShouldShowProgressPage = false;
                    UISpecialEventEnterPage.ShouldShowProgressPage = false;

                    string eventTag = Manager<SpecialEventsManager>.Get().GetActiveEvent(false).thisEvent.customEventTag;
                    string pageName = Manager<CustomViewManager>.Get().GetSpecialEventProgressPageName(eventTag);
                    if (!string.IsNullOrEmpty(pageName))
                    {
                        UIManager.Instance.GoToPage(pageName);
                    }
                }
            }
            else
            {
                if (Manager<SpecialEventsManager>.Get().pendingActiveEvent != null)
                {
                    Manager<SpecialEventsManager>.Get().pendingActiveEvent.FireOnEventEnd();
                    Manager<SpecialEventsManager>.Get().pendingActiveEvent = null;
                }

                Manager<SpecialEventsManager>.Get().SetActiveEvent(data.current_chapter_id, data.is_playing, data.current_stage_id, data.lives, data.secs_to_coming_soon, data.secs_to_start, data.secs_to_end, 
                                                                   data.secs_to_end_session, data.secs_to_ui_end, data.secs_to_last_continue, data.free_ticket_available, data.allowed_tier_ids,
                                                                   data.custom_fee, data.custom_prize, data.max_stage_id, data.previous_stage_id, data.attempt_count, counts, data.start_level);
                // The special-event badge is configured only if the main page is currently active
                // in the hierarchy.
                if (UIRoot.Instance.MainPage.gameObject.activeInHierarchy)
                {
                    UIRoot.Instance.MainPage.ConfigureSpecialEventBadge(true);
                }
            }
            // The analytics update runs after both the update and the set branches, but not for a
            // null status.
            SoccerAnalyticsEvents.Instance.OnCupEventServerUpdate();
        }
    }

    /// <summary>
    /// Credits items the same way as ReceiveBagResponse. The resulting list goes to
    /// SpecialEventsManager.SetCupReward instead of the UI, with no bag-opened analytics and no
    /// UpdateBags call.
    /// </summary>
    public void OnSpecialEventReward(bag_response data)
    {
        List<BagsProduct> bags = new List<BagsProduct>();
        foreach (item_won itemW in data.items_won)
        {
            BagsProduct b;
            b = new BagsProduct();
            b.id = itemW.items_id;
            b.quantity = itemW.quantity;
            b.setproductTypeById();
            bags.Add(b);

            if (PlayerData.ProductIsHardCurrency(b.id))
            {
                PlayerData.Instance.AddHardCurrency(b.quantity);
                GameManager.receivedSpecialEventReward = true;
            }
            else if (PlayerData.ProductIsSoftCurrency(b.id))
            {
                PlayerData.Instance.AddSoftCurrency(b.quantity);
                GameManager.receivedSpecialEventReward = true;
            }
            else
            {
                PlayerData.Instance.UpdateProduct(b.id.ToString(), user_info_update.type_enum.TIMED_BAG, b.quantity);
            }

            if (PlayerData.ProductIsCustomizationItem(b.id))
            {
                bool equipped = (Manager<PlayerCustomizationDataManager>.Get().IsEquipped(2, b.id) || (Manager<PlayerCustomizationDataManager>.Get().IsEquipped(2, b.id)));
                if (!equipped && PlayerData.Instance.GetProductInfo(b.id).isNew)
                {
                    Manager<UserPlayerPrefsHandler>.Get().AddNewItem(b.id);
                    Manager<UserPlayerPrefsHandler>.Get().UpdateItemsList();
                }
            }
        }

        Manager<SpecialEventsManager>.Get().SetCupReward(bags);

        if (SoccerPom.Instance != null)
        {
            SoccerPom.Instance.OnPrizesReceived(data.items_won);
        }
    }

    public void SendLatestAchievements(string lasAchievements)
    {
       
    }

    public void SendPingToServer()
    {
        // No ping is built while offline, and pingId_RTT doesn't advance.
        if( CurrentState == ClientState.Offline )
            return;

        // RTT ping to calculate the lag
        soccer.ping newPing;
        newPing = new soccer.ping();
        // Each sent ping carries the current pingId_RTT, which is incremented after sending so
        // that the next ping gets a new id. The last raw RTT goes both in the ping and in
        // rtt_data.
        newPing.id = pingId_RTT;
        newPing.player_rtt = lastRTT_Raw;
        // current time in milliseconds
        newPing.timestamp = System.DateTime.Now.Ticks * 0.0001; 

        req newReq;
        newReq = new req();
        newReq.type = req.type_enum.PING;
        newReq.ping_data = newPing;
        
        newReq.rtt_data = lastRTT_Raw;
        SendRequest(newReq, false, true);

        pingId_RTT++;
    }

    public void CreateSession()
    {
        // Returns without sending when disconnected or when a login is already in progress. The
        // state is set to Logging before the request goes out, so a second call in between returns
        // early.
        if (!IsConnected())
            return;

        if (CurrentState == ClientState.Logging)
            return;

        CurrentState = ClientState.Logging;

        PlayerData.LoginData loginData = PlayerData.Instance.loginData;

        soccer.create_session session = new soccer.create_session();
        session.realm = loginData.realm;
        session.push_notification_token = loginData.push_notification_token;
        session.authentication_token = loginData.authentication_token;
        session.username = loginData.username;
        session.password = loginData.password;
        session.client_version = CLIENT_VERSION;

        string platformName = String.Empty;
        // Platform code 1 and the name "Android" are fixed here. The device name has the form
        // Android+model+operating system. openuid and iad both come from GetUserId, and language
        // and region both come from GetLocale.
        session.device_platform = 1;
        platformName = "Android";
        session.openuid = PluginsUtils.GetUserId();
        string deviceName = platformName + "+" + SystemInfo.deviceModel + "+" + SystemInfo.operatingSystem;
        session.device_name = deviceName;
        session.iad = PluginsUtils.GetUserId();

        locale_info locale = new locale_info();
        locale.language_code = PluginsUtils.GetLocale();
        locale.region_code = PluginsUtils.GetLocale();
        session.locale = locale;

        login_context context = new login_context();
        string notificationType = PluginsUtils.GetOnStartFromNotificationType();
        string notificationMessageId = PluginsUtils.GetOnStartFromNotificationMessageId();
        // "reminders" and "special_offers" mark a marketing notification entry, and
        // "friends_updates" and "gifts_rewards" a social one, each with the message id as entry
        // point. Any other value, including null, gives a normal entry.
        switch (notificationType)
        {
            case "reminders":
            case "special_offers":
                context.entry = login_context.type_entry.NOTIFICATION;
                context.type = login_context.notification_type.MARKETING;
                context.entry_point = notificationMessageId;
                break;
            case "friends_updates":
            case "gifts_rewards":
                context.entry = login_context.type_entry.NOTIFICATION;
                context.type = login_context.notification_type.SOCIAL;
                context.entry_point = notificationMessageId;
                break;
            default:
                context.entry = login_context.type_entry.NORMAL;
                break;
        }
        session.context = context;

        req newReq = new req();
        newReq.type = req.type_enum.CREATE_SESSION;
        newReq.create_session_data = session;
        SendRequest(newReq, false, true);

        // The session-state timeout check starts after the request is sent unless timeouts are
        // disabled.
        if (!disableServerConnectionTimeout)
        {
            StartSessionStateCheck();
        }
    }

    void EnterGameQueueFriendrequest()
    {
        // A friend challenge leaves career mode: wasInCareerModeBefore records it and both career
        // and special-event modes are cleared before queuing.
        CurrentState = ClientState.Matching;

        GameManager.BotEnabled = false;

        if(GameManager.isInCareerMode)
        {
            GameManager.wasInCareerModeBefore = true;
            GameManager.isInCareerMode = false;
            GameManager.isInSpecialEventMode = false;
        }

        soccer.enter_game_queue_request egqr;
        egqr = new soccer.enter_game_queue_request();        
        // Tier and opponent come from the current friend request, and the request is marked as a
        // multiplayer challenge without cash conversion and with no career stage.
        egqr.tier_id = PlayWithFriendsManager.Instance.CurrentRequestData.tier_id;
        egqr.opponent_id = PlayWithFriendsManager.Instance.CurrentRequestData.opponent_id;
        egqr.is_rematch = false;
        egqr.is_challenge = true;
        egqr.use_cash_conversion = false;
        egqr.game_type = enter_game_queue_request.game_type_enum.MULTIPLAYER;

        player_customization playerC = new player_customization();
        Manager<PlayerCustomizationDataHolder>.Get().FillInPlayerCustomization(ref playerC);
        egqr.player_customization = playerC;
        player_customization playerBackWriting = new player_customization();
        Manager<PlayerCustomizationDataHolder>.Get().FillInPlayerBackwriting(ref playerBackWriting);
        egqr.player_back_writing = playerBackWriting;
        egqr.last_career_stage = -1;

        req newReq = new req();
        newReq.type = req.type_enum.ENTER_GAME_QUEUE;
        newReq.enter_game_queue_request_data = egqr;

        SendRequest(newReq, false, false);

        waitingForResults = false;
        extraTimeWindow = false;
        isInExtraTime = false;


        // The previous matching timeout is stopped first, so only one AbortConnection coroutine is
        // running.
        if(watingForMatching_coroutine!=null)
        {
            StopCoroutine(watingForMatching_coroutine);
        }
        // A negative timer is replaced with the configured maximum wait. A timer that is already
        // set is reused as is.
        if(waitingForMatchingTimer<0)
        {
            waitingForMatchingTimer = ConfigurationManager.Instance.GetMaxWaitingForMatching();
        }
        watingForMatching_coroutine = StartCoroutine(AbortConnection(waitingForMatchingTimer, false));
        // wait for matching for a reasonable ammount of time before firing the timeout warning
        OpponentDisconnect = false;
    }

    void EnterGameQueue(int roomID)
    {
        CurrentState = ClientState.Matching;

        GameManager.BotEnabled = false;       

        soccer.enter_game_queue_request egqr;
        egqr = new soccer.enter_game_queue_request();
        egqr.tier_id = roomID;
        egqr.is_rematch = false;
        egqr.is_challenge = false;
        egqr.use_cash_conversion = true;

        // ForceBotEnabled asks the server for a bot game, and NoBotLogicEnabled is passed on as
        // disable_bot_logics.
        if (GameManager.ForceBotEnabled)
        {
            egqr.game_type = enter_game_queue_request.game_type_enum.BOT;
        }
        else
        {
            egqr.game_type = enter_game_queue_request.game_type_enum.MULTIPLAYER;
        }        

        egqr.disable_bot_logics = GameManager.NoBotLogicEnabled;

        player_customization playerC = new player_customization();
        Manager<PlayerCustomizationDataHolder>.Get().FillInPlayerCustomization(ref playerC);
        egqr.player_customization = playerC;
        player_customization playerBackWriting = new player_customization();
        Manager<PlayerCustomizationDataHolder>.Get().FillInPlayerBackwriting(ref playerBackWriting);
        egqr.player_back_writing = playerBackWriting;
        // The career stage id is sent in career mode and -1 otherwise. Outside career mode, a
        // playing special event in event mode replaces it with the event's stage. For example,
        // event stage 4 sends 4.
        egqr.last_career_stage = GameManager.isInCareerMode ? GameManager.Instance.CurrentCareerStageData.ID : -1;
        bool eventHasPriority = Manager<SpecialEventsManager>.Get().HasActiveEvent() && Manager<SpecialEventsManager>.Get().GetActiveEvent(false).IsPlaying();
        if (!GameManager.isInCareerMode && eventHasPriority && GameManager.isInSpecialEventMode)
        {

            egqr.last_career_stage = Manager<SpecialEventsManager>.Get().GetActiveEvent(false).currentProgress.currentStageId;
        }

        req newReq = new req();
        newReq.type = req.type_enum.ENTER_GAME_QUEUE;
        newReq.enter_game_queue_request_data = egqr;

        SendRequest(newReq, false, true);

        // Clears the result and extra-time flags once the request has been sent.
        waitingForResults = false;
        extraTimeWindow = false;
        isInExtraTime = false;
    }

    // The reward page's rematch: the last opponent asked for a match in the same tier; once both have asked, the next GAME_STARTING
    // is the rematch (GameStartingReceived). After a bot match FakeServer takes it, as the bot's server.
    public void SendRematchRequest()
    {
        // The flag is set before the request is built. The request uses the current tier and the
        // last opponent's id from TurnManager, with no career stage.
        rematchNegotiationRequested = true;

        soccer.enter_game_queue_request egqr = new soccer.enter_game_queue_request();
        egqr.tier_id = GameManager.Instance.CurrentTierId;
        egqr.opponent_id = TurnManager.Instance.OpponentId;
        egqr.is_rematch = true;
        egqr.game_type = enter_game_queue_request.game_type_enum.MULTIPLAYER;
        egqr.last_career_stage = -1;

        player_customization playerC = new player_customization();
        Manager<PlayerCustomizationDataHolder>.Get().FillInPlayerCustomization(ref playerC);
        egqr.player_customization = playerC;
        player_customization playerBackWriting = new player_customization();
        Manager<PlayerCustomizationDataHolder>.Get().FillInPlayerBackwriting(ref playerBackWriting);
        egqr.player_back_writing = playerBackWriting;

        req newReq = new req();
        newReq.type = req.type_enum.ENTER_GAME_QUEUE;
        newReq.enter_game_queue_request_data = egqr;
        SendRequest(newReq, false, false);
    }

    /// <summary>
    /// GetUserInfo and GetOpponentInfo send the same GET_USER_INFO type and differ only in the id
    /// sent.
    /// </summary>
    public void GetUserInfo()
    {
        req newReq = new req();
        newReq.type = req.type_enum.GET_USER_INFO;
        newReq.user_info_request_data = PlayerData.Instance.userData.id;
        SendRequest(newReq, false, true);
    }

    public void GetOpponentInfo(string oppId)
    {
        req newReq = new req();
        newReq.type = req.type_enum.GET_USER_INFO;
        newReq.user_info_request_data = oppId;
        SendRequest(newReq, false, false);
    }

    public void GetLeaderboardRequest(UILeaderboardPopup.LeaderboardCategories category)
    {
        req newReq = new req();
        newReq.type = req.type_enum.GET_LEADERBOARD_INFO;
        newReq.user_info_request_data = PlayerData.Instance.userData.id;
        // The leaderboard category enum is sent as its integer value, along with the player's own
        // id.
        newReq.leaderboard_category_data = (int)category;
        SendRequest(newReq, false, false);
    }

    public void SendPlayerFeint()
    {        
    }

    public void SendPlayerSteal()
    {        
    }

    public void SendPlayerFakeBlock()
    {        
    }

    public void SendPlayerStealOutcome(bool bIsStolen)
    {        
    }

    public void SendPlayerBlock(bool bIsBlocked, bool bIsMistake)
    {        
    }

    public void SendChat(ChatManager.ChatIDs eChat, ChatManager.ChatCategories eCategory)
    {
        // Chat is sent only while the reward page is active. In a bot match it goes to ChatManager
        // as bot chat and no request is made.
        if (!UIRoot.Instance.RewardPage.gameObject.activeSelf)
            return;

        if (GameManager.BotEnabled)
        {
            Manager<ChatManager>.Get().NotifyBotChat((int)eChat);
            return;
        }

        req newReq = new req();
        newReq.type = req.type_enum.CHAT_MESSAGE;
        chat_message chat = new chat_message();
        chat.user_id_to = TurnManager.Instance.OpponentId;
        chat.message_category = (int)eCategory;
        chat.message_type = (int)eChat;
        newReq.chat_message_data = chat;

        SendRequest(newReq, false, false);
    }

    public void OnBotChat(soccer.chat_message_notification kChat)
    {
        // fromBot is true so that the message gets past the BotEnabled filter in OnChatReceived.
        OnChatReceived(kChat, true);
    }

    private void OnChatReceived(soccer.chat_message_notification kChat, bool fromBot = false)
    {
        // A null message is dropped, and so is a network message during a bot match.
        if (kChat == null)
            return;
        if (GameManager.BotEnabled && !fromBot)
            return;

        // Outside the reward page, only the latest message and its arrival time are kept, and a
        // newer message replaces an older one. Once the reward page is active, the buffer is
        // cleared and the message is shown as the opponent's chat.
        if (!UIRoot.Instance.RewardPage.gameObject.activeSelf)
        {
            chatMsgOutsideRewardTime = PluginsUtils.GetNativeRealtimeSinceStartup();
            chatMsgOutsideReward = kChat;
            return;
        }
        else
        {
            chatMsgOutsideRewardTime = -1f;
            chatMsgOutsideReward = null;
        }

        ChatManager.ChatCategories eCategory = (ChatManager.ChatCategories) kChat.message_category;
        ChatManager.ChatIDs eChat = (ChatManager.ChatIDs) kChat.message_type;


        UIRoot.Instance.RewardPage.chatMenu.ShowChat(GameManager.PlayerRole.Opponent, eChat);
    }

    public void CheckChatMsgOutsideReward()
    {
        // A time of -1 marks an empty buffer. A buffered message is shown only if it arrived less
        // than kPingInterval ago, on the same clock, and the buffer is cleared either way. For
        // example, with an interval of 5, a message 3 old is shown and one 7 old is dropped.
        if (chatMsgOutsideRewardTime > 0f)
        {
            if (PluginsUtils.GetNativeRealtimeSinceStartup() - chatMsgOutsideRewardTime < kPingInterval)
            {
                ChatManager.ChatCategories eCategory = (ChatManager.ChatCategories)chatMsgOutsideReward.message_category;
                ChatManager.ChatIDs eChat = (ChatManager.ChatIDs)chatMsgOutsideReward.message_type;
                UIRoot.Instance.RewardPage.chatMenu.ShowChat(GameManager.PlayerRole.Opponent, eChat);
            }
            chatMsgOutsideRewardTime = -1f;
            chatMsgOutsideReward = null;
        }
    }

    /// <summary>
    /// Each component goes through ConvertFloatToDouble, so a NaN component is sent as 0.
    /// </summary>
    public soccer.vector GetPBVector(Vector3 data)
    {
        var v = new soccer.vector();
        v.x = ConvertFloatToDouble(data.x);
        v.y = ConvertFloatToDouble(data.y);
        v.z = ConvertFloatToDouble(data.z);
        return v;
    }

    public soccer.vector GetPBVector(Vector2 data)
    {
        var v = new soccer.vector();
        v.x = ConvertFloatToDouble(data.x);
        v.y = ConvertFloatToDouble(data.y);
        // The Vector2 overload fills z with 0.
        v.z = ConvertFloatToDouble(0.0f);
        return v;
    }

    public double FloatToDoublePBClamped(float value, double defaultValue = 0.0f)
    {
        double finalValue = defaultValue;
        // Mathf.Clamp raises negatives to 0, so -2.5 becomes 0 and 3.2 stays 3.2. NaN passes the
        // clamp, and NaN or an infinite result is replaced by defaultValue.
        finalValue = Mathf.Clamp(value, 0.0f, float.MaxValue);
        if (double.IsNaN(finalValue) || double.IsInfinity(finalValue))
        {
            finalValue = defaultValue;
        }
        return finalValue;
    }

   

    public double ConvertFloatToDouble(float data)
    {
        // Only NaN is replaced with 0. Infinities pass through unchanged.
        var finalValue = Convert.ToDouble(data);
        if (double.IsNaN(finalValue))
        {
            return 0.0f;
        }

        return finalValue;
    }

    public void SendStartShotAnimation()
    {
        // The shot-animation notice is sent only during a multiplayer match, together with the
        // last raw RTT.
        if (IsMultiplayerMatchPlaying())
        {
            //Send to server            
            req newReq = new req();
            newReq.type = req.type_enum.START_SHOT_ANIMATION;
            
            newReq.rtt_data = lastRTT_Raw;
            SendRequest(newReq, false, false);
        }
    }

    public void SendShotTaken(Soccer.Player.PlayerShots.ShotData data, float time, float inputLag, float timeMultiplier,int animId)
    {
        // shotOutcomeAlreadySent is reset on every call, even when no shot is sent because the
        // match isn't multiplayer or results are pending.
        shotOutcomeAlreadySent = false;

        if (IsMultiplayerMatchPlaying() && !waitingForResults)
        {
            //Send to server
            shot_taken shotData = new shot_taken();
            shotData.player_id = PlayerData.Instance.userData.id;
            shotData.animation_id = animId;
			shotData.start = GetPBVector (data.start); 
            shotData.target = GetPBVector(data.target);
            shotData.lateral_force = GetPBVector(data.lateralForce);
			shotData.flyingTime = data.flyingTime;
            shotData.exitAngle = data.exitAngle;
            shotData.strength = data.strength;
            shotData.directShot = data.directShot;
            // distance goes through Soccer.ConvertServerDistance before sending, and the
            // ball-bonus flags are read from the gameplay state at send time.
            shotData.distance = Soccer.Soccer.ConvertServerDistance(data.distance);
            shotData.position_index = data.positionIndex;
            shotData.final_target = GetPBVector(data.finalTarget);
            shotData.timestamp = time;
			shotData.input_lag = inputLag;
            shotData.time_multiplier = timeMultiplier;
            shotData.fireball_active = Manager<Soccer.GameplayManager>.Get().GetStateData().ballBonus.thunderBonus;
            shotData.luckyball_active = Manager<Soccer.GameplayManager>.Get().GetStateData().ballBonus.goldBonus;
            shotData.speed = data.speed;
            shotData.compute_hit_wall = data.willHitWall;

            // The last touch's vectors go through GetPBVector, and its scalars through
            // FloatToDoublePBClamped, so a negative duration, speed, length or lateralInput is
            // sent as 0.
            var touchData = Manager<Soccer.GameplayManager>.Get().GetStateData().playerInputs.lastTouch;
            shotData.input_start_pos = GetPBVector(touchData.startPostion);
            shotData.input_end_pos = GetPBVector(touchData.endPosition);
            shotData.input_duration = FloatToDoublePBClamped(touchData.duration);
            shotData.input_speed = FloatToDoublePBClamped(touchData.speed);
            shotData.input_length = FloatToDoublePBClamped(touchData.length);
            shotData.lateral_input = FloatToDoublePBClamped(touchData.lateralInput);

            // Screen and aim values come from the static LastRefereeAdditionalData. myResult
            // carries the same final target as final_target.
            var refereeData = Soccer.RefereeAdditionalData.LastRefereeAdditionalData;
            shotData.screen_size = GetPBVector(refereeData.screenSize);
            shotData.screen_inches = FloatToDoublePBClamped(refereeData.screenInches);
            shotData.adjust_y_val = FloatToDoublePBClamped(refereeData.adjustYval);
            shotData.screen_to_units = FloatToDoublePBClamped(refereeData.screenToUnits);
            shotData.last_destination = GetPBVector(refereeData.lastDestination);
            shotData.game_type = (int)refereeData.gameType;
            shotData.ball_id = refereeData.ballId;
            shotData.ball_level = refereeData.ballLevel;
            shotData.auto_aim_offset = GetPBVector(refereeData.autoAimOffset);
            shotData.myResult = GetPBVector(data.finalTarget);

            req newReq = new req();
            newReq.type = req.type_enum.SHOT_TAKEN;
            newReq.shot_taken_data = shotData;
            newReq.rtt_data = lastRTT_Raw;
            SendRequest(newReq, false, false);
        }
    }

    public void DebugMessageReceived(string message)
    {
    }
}
