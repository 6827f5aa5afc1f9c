using Soccer;
using soccer;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class ServerConnection : MonoBehaviour
{
    public enum AvatarUrlSizeTier
    {
        Default,
        Small,
        Normal,
        Large
    }

    public enum EndGameStatus
    {
        Winner,
        Loser
    }

    public static class State
    {
        public const ClientState STATE_CLOSED = ClientState.Offline;

        public const ClientState STATE_IDLE = ClientState.Offgame;
    }

    public static class STATE
    {
        public const ClientState INIT = ClientState.Connecting;
    }

    public static ServerConnection Instance;

    public static readonly int CLIENT_VERSION_ANDROID = int.Parse(PluginsUtils.GetVersionCode());

    public static int CLIENT_VERSION;

    public const string realmID = "realm_id";

    public const string tokenGuestID = "token_guest_id";

    public const string tokenFBID = "token_fb_id";

    public static bool tokenHasChanged;

    public static bool retryUpgrade;

    public static bool resumeFromPause;

    public static bool initSessionStateArrived;

    public static bool initPlayerDataArrived;

    public static bool disableServerConnectionTimeout;

    private bool readExceptionOccurred;

    private const float FADE_DURATION = 0.5f;

    private IEnumerator ComputeRTTLoop()
    {
        while (ClientIsConnectedSafe())
        {
            SendPingToServer();
            lastPingSent = DateTime.Now;
            pingResponseNotArrived++;
            yield return new WaitForSecondsRealtime(frequencyRTTTime);
        }
    }

    private void UpdateRTT(ping data)
    {
        if (data == null)
            return;
        pingResponseNotArrived = 0;
        lastRTT_Raw = (float)(DateTime.Now.Ticks * 0.0001 - data.timestamp);
        lastRTT_LERP = lastRTT_LERP <= 0f ? lastRTT_Raw : Mathf.Lerp(lastRTT_LERP, lastRTT_Raw, lerpRTTFactor);
    }

    public float GetRTT()
    {
        return lastRTT_LERP;
    }

    public float GetRawRTT()
    {
        return lastRTT_Raw;
    }

    public float GetConnectionRTTEstimation()
    {
        return (lastRTT_LERP + Mathf.Max(lastOpponentRTT_LERP, 0f)) * 0.001f;
    }

    public float GetConnectionRTTTotalSumMS()
    {
        return (lastRTT_Raw + Mathf.Max(lastOpponentRTT_Raw, 0f)) * 0.001f;
    }

    private float ComputeSyncWaitTime(float maxWaitTime)
    {
        float halfRTT = GetConnectionRTTEstimation() * 0.5f;
        return Mathf.Clamp(maxWaitTime - halfRTT, minWaitTime, maxWaitTime);
    }

    private void ResetLastRequest()
    {
        urlsQueue = new List<UrlRequest>();
        currentUrl = null;
        currentCallback = null;
        currentFailedCallback = null;
    }

    public void RequestImage(string url, Action<Texture2D, string> callback, Action<string> failedCallback)
    {
        UrlRequest request = new UrlRequest();
        request.type = UrlRequest.RequestType.Image;
        request.imageUrl = url;
        request.imageCallback = callback;
        request.imageFailedCallback = failedCallback;
        urlsQueue.Add(request);
        if (currentUrl == null)
            StartCoroutine(ProcessUrlsQueue());
    }

    private IEnumerator ProcessUrlsQueue()
    {
        while (urlsQueue.Count > 0)
        {
            UrlRequest request = urlsQueue[0];
            urlsQueue.RemoveAt(0);
            currentUrl = request.imageUrl;
            currentCallback = request.imageCallback;
            currentFailedCallback = request.imageFailedCallback;

            WWW www = new WWW(currentUrl);
            yield return www;

            if (string.IsNullOrEmpty(www.error))
                currentCallback(www.texture, currentUrl);
            else if (currentFailedCallback != null)
                currentFailedCallback(currentUrl);
        }
        ResetLastRequest();
    }

    public LoginManager.ConnectionSituation CheckLastLoginCredentials()
    {
        string savedRealm = PlayerPrefs.GetString(realmID, string.Empty);
        if (savedRealm == string.Empty)
            return LoginManager.ConnectionSituation.None;
        create_session.realm_enum realm = (create_session.realm_enum)Enum.Parse(typeof(create_session.realm_enum), savedRealm);
        if (IsFacebookRealm(realm) && PlayerPrefs.HasKey(tokenFBID))
            return LoginManager.ConnectionSituation.Facebook;
        return LoginManager.ConnectionSituation.Guest;
    }

    private static bool IsFacebookRealm(create_session.realm_enum realm)
    {
        return realm == create_session.realm_enum.FACEBOOK || realm == create_session.realm_enum.FB || realm == create_session.realm_enum.Facebook
            || realm == create_session.realm_enum.facebook || realm == create_session.realm_enum.realm_facebook;
    }

    public void LoginWithCredentials(create_session.realm_enum realm, bool retry = false)
    {
        PlayerData.LoginData loginData = PlayerData.Instance.loginData;
        loginData.realm = realm;
        if (IsFacebookRealm(realm))
            loginData.authentication_token = PlayerPrefs.GetString(tokenFBID, string.Empty);
        else
            loginData.authentication_token = PlayerPrefs.GetString(tokenGuestID, PluginsUtils.GetUserId());
        PlayerPrefs.SetString(realmID, realm.ToString());

        isLoggingIn = true;
        retryConnection = retry;
        if (ClientIsConnectedSafe())
            CreateSession();
        else
            StartServer();
    }

    public void DisableConnectionTimeout()
    {
        disableServerConnectionTimeout = true;
        StopSessionStateCheck();
    }

    public void EnableConnectionTimeout()
    {
        disableServerConnectionTimeout = false;
    }

    private void StartSessionStateCheck()
    {
        StopSessionStateCheck();
        watingForSessionState_coroutine = StartCoroutine(SessionStateCheck());
    }

    private IEnumerator SessionStateCheck()
    {
        yield return new WaitForSecondsRealtime(default_timeout);
        watingForSessionState_coroutine = null;
        if (!sessionStateArrived)
            CatchExceptionEvent("Session state not received", "session state check");
    }

    private void StopSessionStateCheck()
    {
        if (watingForSessionState_coroutine != null)
        {
            StopCoroutine(watingForSessionState_coroutine);
            watingForSessionState_coroutine = null;
        }
    }

    public void StopPlayerStateCheck()
    {
        StopSessionStateCheck();
    }

    public void ForceStopStateChecks()
    {
        StopSessionStateCheck();
        if (watingForMatching_coroutine != null)
        {
            StopCoroutine(watingForMatching_coroutine);
            watingForMatching_coroutine = null;
        }
    }

    private void OnThreadEnded()
    {
        networkThread = null;
        connectedToServer = false;
        threadLooping = true;
        if (CurrentState == ClientState.Connecting && !isLoggingOut)
            StartServer();
    }

    private void UpdateTurnTimer()
    {
        if (!turnTimerActive || turnTimer < 0f)
            return;
        turnTimer -= Time.deltaTime;
        if (turnTimer <= 0f && !isTimeoutExpired)
        {
            isTimeoutExpired = true;
            turnTimerActive = false;
            SendEndTurn(GameManager.EndTurnReason.Timeout, false);
        }
    }

    private void EndTurnTimer()
    {
        turnTimerActive = false;
        turnTimer = -1f;
        fakeTurnTimer = -1f;
    }

    private void TurnTimeoutReceived(turn_timeout data)
    {
        isTimeoutExpired = true;
        if (GameManager.Instance.PlayerAttackerDefenderRole == GameManager.AttackerDefenderRoleType.Attacker)
            shotsTimeoutArrivedPlayer = true;
        else
            shotsTimeoutArrivedOpponent = true;
        EndTurnTimer();
    }

    private void ExtraTimeReceived(extra_time data)
    {
        if (ignoreNextExtraTimeMessage)
        {
            ignoreNextExtraTimeMessage = false;
            return;
        }
        extraTimeWindow = true;
        isInExtraTime = true;
    }

    private void TriggerInnerExtraTime(double startTime)
    {
        extraTimeWindow = false;
        isInExtraTime = true;
        isTimeOut = false;
        StartTurnTimer();
    }

    private void TimeOutReceived(time_out data)
    {
        isTimeOut = true;
        waitingForResults = true;
        EndTurnTimer();
    }

    private void SendEndGame()
    {
        req newReq = new req();
        newReq.type = req.type_enum.REQ_QUIT_MATCH;
        SendRequest(newReq, GameManager.BotEnabled, true);
        multiplayerMatchActive = false;
        matchEnded = true;
    }

    public void SendLeaveGameQueue()
    {
        req newReq = new req();
        newReq.type = req.type_enum.LEAVE_GAME_QUEUE;
        SendRequest(newReq, false, true);
    }

    public void LeaveGameQueue(string targetPage, bool goToPage = false)
    {
        SendLeaveGameQueue();
        if (watingForMatching_coroutine != null)
        {
            StopCoroutine(watingForMatching_coroutine);
            watingForMatching_coroutine = null;
        }
        waitingForMatchingTimer = -1f;
        multiplayerMatchActive = false;
        CurrentState = ClientState.Offgame;
        if (goToPage)
        {
            GameManager.Instance.OnChangingToPage(targetPage, false);
            uiMng.GoToPage(targetPage);
        }
    }

    public void SendQuitGameFromMatchMaking()
    {
        req newReq = new req();
        newReq.type = req.type_enum.REQ_QUIT_MATCH;
        SendRequest(newReq, false, true);
        CurrentState = ClientState.Offgame;
    }

    public void DeclineRematchRequest()
    {
        req newReq = new req();
        newReq.type = req.type_enum.DECLINE_MATCH_REQUEST;
        newReq.decline_match_request_data = new decline_match_request();
        SendRequest(newReq, false, true);
        rematchNegotiationRequested = false;
    }

    public void SendShotOutcome(bool scored, bool saved, bool outOfField, bool blocked, Soccer.Targets.TargetHit targetHit, bool isBot)
    {
        shot_outcome outcome = new shot_outcome();
        outcome.type = shot_outcome.type_enum.SHOT_RESOLVED;
        outcome.scoring_player_id = scored ? (isBot ? TurnManager.Instance.OpponentId : PlayerData.Instance.userData.id) : string.Empty;
        outcome.target_id = targetHit.id;
        SendShotOutcome(outcome, isBot);
    }

    public void SendShotOutcome(bool scored, bool saved, bool outOfField, bool blocked, bool isBot)
    {
        shot_outcome outcome = new shot_outcome();
        outcome.type = shot_outcome.type_enum.SHOT_RESOLVED;
        outcome.scoring_player_id = scored ? (isBot ? TurnManager.Instance.OpponentId : PlayerData.Instance.userData.id) : string.Empty;
        outcome.target_id = -1;
        SendShotOutcome(outcome, isBot);
    }

    private void SendShotOutcome(shot_outcome outcome, bool isBot)
    {
        req newReq = new req();
        newReq.type = req.type_enum.SHOT_OUTCOME;
        newReq.shot_outcome_data = outcome;
        newReq.rtt_data = lastRTT_Raw;
        SendRequest(newReq, isBot);
    }

    public void SendGoalkeeperOutcome(bool saved, Vector3 target, float seconds, int animationId, int hitboxId, Vector2 deltaMovement, float speed, bool mirrored, bool isBot, GameplayManager.StateData data)
    {
        goalkeeper_outcome outcome = new goalkeeper_outcome();
        outcome.ball_saved = saved;
        outcome.target = GetPBVector(target);
        outcome.timestamp = seconds;
        outcome.animation_id = animationId;
        outcome.hitbox_id = hitboxId;
        outcome.delta_movement = GetPBVector(deltaMovement);
        outcome.speed = speed;
        outcome.mirrored = mirrored;

        req newReq = new req();
        newReq.type = req.type_enum.GOALKEEPER_OUTCOME;
        newReq.goalkeeper_outcome_data = outcome;
        newReq.rtt_data = lastRTT_Raw;
        SendRequest(newReq, isBot);
    }

    public void SetupWalls(Soccer.Wall.WallData data)
    {
        wallData = data;
        firstTimeWalls = false;
    }

    public void SetupWalls()
    {
        if (!firstTimeWalls && Manager<Soccer.WallManager>.Get() != null)
            Manager<Soccer.WallManager>.Get().ShowServerWall(wallData);
    }

    public void SendRefereeResponse(Vector3 finalTarget)
    {
        req newReq = new req();
        newReq.type = req.type_enum.REFEREE_RESPONSE;
        newReq.referee_response_data = new referee_response { target = GetPBVector(finalTarget) };
        SendRequest(newReq, false, true);
    }

    public void SendRefereeGolkeeperResponse(bool success)
    {
        req newReq = new req();
        newReq.type = req.type_enum.REFEREE_GOALKEEPER_RESPONSE;
        newReq.referee_response_data = new referee_response { success = success };
        SendRequest(newReq, false, true);
    }

    private void RefereeRequestReceived(referee_request data)
    {
        Referee.OnRefereeRequest(data);
    }

    private void RefereeRequestGoalkeeperReceived(referee_request_goalkeeper data)
    {
        Referee.OnrefereeGoalkeeperRequest(data);
    }

    public void SendClientState(List<target> targets)
    {
        req newReq = new req();
        newReq.type = req.type_enum.CLIENT_STATE;
        newReq.client_state_data.AddRange(targets);
        SendRequest(newReq, false);
    }

    public void SendBundleStatus(List<int> bundleIds)
    {
        req newReq = new req();
        newReq.type = req.type_enum.BUNDLE_STATUS;
        newReq.bundle_status_data.AddRange(bundleIds);
        SendRequest(newReq, false, true);
    }

    public void SendTutorialShown(int stateId, List<int> completedStates)
    {
        req newReq = new req();
        newReq.type = req.type_enum.TUTORIAL_SHOWN;
        newReq.tutorial_shown_data = new tutorial_shown { state_id = stateId, completed_states = completedStates };
        SendRequest(newReq, false, true);
    }

    public void SpinRequest()
    {
        req newReq = new req();
        newReq.type = req.type_enum.SPIN;
        SendRequest(newReq, false, true);
    }

    public void CollectDailyBonus()
    {
        req newReq = new req();
        newReq.type = req.type_enum.COLLECT_DAILY_BONUS;
        SendRequest(newReq, false, true);
    }

    public void PurchaseProduct(string productId)
    {
        req newReq = new req();
        newReq.type = req.type_enum.PURCHASE_PRODUCT;
        newReq.purchase_request_data = new purchase_request { product_id = productId };
        SendRequest(newReq, false, true);
    }

    public void PurchaseProductTest(string productId, int amount, bool updatePlayerData)
    {
        req newReq = new req();
        newReq.type = req.type_enum.PURCHASE_PRODUCT;
        newReq.purchase_request_data = new purchase_request { product_id = productId, amount = amount, test = true };
        SendRequest(newReq, false, true);
    }

    public void PurchaseOtherProduct(string productId, string itemId)
    {
        req newReq = new req();
        newReq.type = req.type_enum.PURCHASE_OTHER;
        newReq.purchase_request_data = new purchase_request { product_id = productId, item_id = itemId };
        SendRequest(newReq, false, true);
    }

    public void UpdateUserInfo(user_info_update.type_enum updateType, int amount)
    {
        req newReq = new req();
        newReq.type = req.type_enum.UPDATE_USER_INFO;
        newReq.user_info_update_data = new user_info_update { type = updateType, delta_amount = amount };
        SendRequest(newReq, false, true);
    }

    private void UserInfoUpdated(user_info_update data)
    {
        if (data != null)
            PlayerData.Instance.UpdateProduct(data.product_id.ToString(), data.type, data.final_amount);
    }

    private void UserInfoReceived(user_data data, string requestedId)
    {
        if (data == null)
            return;
        if (data.user_id == PlayerData.Instance.userData.id)
        {
            PlayerData.UserData userData = PlayerData.Instance.userData;
            userData.diplay_name = data.display_name;
            userData.country_code = data.country_code;
            userData.level = data.level;
            userData.total_winnings = data.total_winnings;
            userData.gamesPlayed = data.games_played;
            userData.goals_scored = data.goals_scored;
            userData.best_win_streak = data.best_win_streak;
            userData.best_result_shooting = data.best_shots;
            userData.best_rank_global = data.best_rank_global;
            userData.best_rank_country = data.best_rank_country;
            playerDataHasBeenReceived = true;
            UIManager.Instance.BroadcastMessage("OnPlayerDataReceived", SendMessageOptions.DontRequireReceiver);
        }
        else if (UIRoot.Instance != null && UIRoot.Instance.userDataPanel.activeSelf)
        {
            UIRoot.Instance.userDataPanel.GetComponent<UIUserDataPanel>().OnDataReceived(data, data.equipped_ball);
        }
    }

    private void LeaderboardReceived(List<leaderboard_entry> entries)
    {
        UIPopup frontPopup = UIManager.Instance.FrontPopup;
        if (frontPopup != null && frontPopup == UIManager.Instance.GetPopup("LeaderboardPopup"))
            frontPopup.SendMessage("OnLeaderboardReceived", entries, SendMessageOptions.DontRequireReceiver);
    }

    public void SendCareerStatusRequest()
    {
        req newReq = new req();
        newReq.type = req.type_enum.CAREER_STATUS;
        SendRequest(newReq, false, true);
    }

    public void SendCareerSPEnded(int playerWin, int stageId)
    {
        req newReq = new req();
        newReq.type = req.type_enum.CAREER_SP_ENDED;
        newReq.career_sp_ended_data = new career_sp_ended { player_win = playerWin, stage_id = stageId };
        SendRequest(newReq, false, true);
    }

    public void SendCareerInfiniteMatchesRequest()
    {
        req newReq = new req();
        newReq.type = req.type_enum.CAREER_INFINITE_MATCHES;
        SendRequest(newReq, false, true);
    }

    public void SendCareerFriendsProgressRequest()
    {
        req newReq = new req();
        newReq.type = req.type_enum.CAREER_FRIENDS_PROGRESS_REQUEST;
        SendRequest(newReq, false, true);
    }

    private void CareerStatusUpdateReceived(career_status_data data)
    {
        CareerManager.Instance.CareerStatusUpdateReceived(data);
    }

    private void CareerRewardReceived(career_reward data)
    {
        CareerManager.Instance.CareerRewardReceived(data);
    }

    private void CareerFriendProgressReceived(career_friends_progress data)
    {
        CareerManager.Instance.OnCareerFriendsProgressReceived(data);
    }

    private void FriendOnlineInfoReceived(friend_online data)
    {
        PlayWithFriendsManager.Instance.FriendOnline(data, false);
    }

    private void FriendsActivityReceived(friends_activity data)
    {
        FriendsActivityData = data;
        foreach (friend_online friend in data.friend_online_activity_data)
            PlayWithFriendsManager.Instance.FriendOnline(friend, true);
    }

    private void ReceiveFreeCoinsResponse(free_coins_bonus data)
    {
        freeCoinsBonusData = data;
        freeCoinsBonusDataReceiveTime = PluginsUtils.GetNativeRealtimeSinceStartup();
    }

    public void AskForTimedBag()
    {
        req newReq = new req();
        newReq.type = req.type_enum.ASK_TIMED_BAG;
        SendRequest(newReq, false, true);
    }

    public void SendStartTimedBag(int slotId)
    {
        req newReq = new req();
        newReq.type = req.type_enum.START_TIMED_BAG_FOR_SLOT;
        newReq.timed_bag_slot_data = slotId;
        SendRequest(newReq, false, true);
    }

    public void SendOpenReadyTimedBag(int slotId)
    {
        req newReq = new req();
        newReq.type = req.type_enum.OPEN_TIMED_BAG_FOR_SLOT;
        newReq.timed_bag_slot_data = slotId;
        SendRequest(newReq, false, true);
    }

    public void SendOpenWaitingTimedBag(int slotId)
    {
        req newReq = new req();
        newReq.type = req.type_enum.OPEN_TIMED_BAG_FOR_PRODUCT;
        newReq.timed_bag_slot_data = slotId;
        SendRequest(newReq, false, true);
    }

    private void ReceivedStartTimedBagResponse(start_timed_bag_for_slot_response data)
    {
        Manager<TimedBagManager>.Get().receivedStartTimedBagResponse(data);
    }

    private void ReceivedOpenReadyTimedBagResponse(bag_response data)
    {
        ReceiveBagResponse(data);
    }

    private void ReceivedOpenWaitingTimedBagResponse(bag_response data)
    {
        ReceiveBagResponse(data);
    }

    private void ReceivedShopCardsUpdate(shop_cards data)
    {
        Manager<DealsManager>.Get().SetupDeals(data);
    }

    private void NewAchievementResponseReceived(new_achievement_result data)
    {
        AchievementsManager.Instance.AchiServerSynchReq();
    }

    private void RewardAchievementResponseReceived(achievement_reward_result data)
    {
        AchievementsManager.Instance.AchiServerSynchReq();
    }

    private void UpdateStateReceived(session_state data)
    {
        if (data.server_timestamp > 0)
            PlayerData.Instance.SyncClientAndServerTime(data.server_timestamp);
        if (data.free_coins_bonus != null)
            ReceiveFreeCoinsResponse(data.free_coins_bonus);
        if (data.shop_card_data != null)
            Manager<DealsManager>.Get().SetupDeals(data.shop_card_data);
        if (data.career_status != null)
            CareerManager.Instance.CareerStatusUpdateReceived(data.career_status);
        if (data.user_timed_bags.Count > 0)
            Manager<TimedBagManager>.Get().Initialize(data.user_timed_bags);
    }

    private void UpdateClientStateReceived(session_state data)
    {
        UpdateStateReceived(data);
    }
}
