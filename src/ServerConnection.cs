using AssetBundles2;
using ProtoBuf;
using soccer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using UnityEngine;

[AddComponentMenu("Basketball Stars/ServerConnection")]
public partial class ServerConnection : MonoBehaviour
{
    private const int PLATFORM_IOS = 0;

    private const int PLATFORM_ANDROID = 1;

    private const int PLATFORM_WEB = 2;

    private const int PLATFORM_AMAZON = 3;

    [NonSerialized]
    public float timeoutTime = 4f;

    private ClientState state;

    public ServerData.ServerCategory defaultServerCategory;

    public List<ServerData> serverDataList;

    private Dictionary<ServerData.ServerCategory, ServerData> serverDataDictionary;

    public string guestPrefix = "Guest";

    public string profileAvatarUrl = "/v1/user/";

    public bool keepReconnectionOnShop;

    public bool keepReconnectionOnSpinAndWin;

    [NonSerialized]
    public bool isLoggingIn = true;

    private bool DownloadConfigFilesActive = true;

    private bool serverReachable = true;

    private float waitingForMatchingTimer = -1f;

    public bool isLoggingOut;

    public uint CompetitionId;

    [NonSerialized]
    public ServerData currentServerData;

    [NonSerialized]
    public string currentServerID;
    public TaskExecutorScript TaskExecutorScriptRef;

    [NonSerialized]
    public bool isTimeOut;

    [NonSerialized]
    public bool shotsTimeoutArrivedPlayer;

    [NonSerialized]
    public bool shotsTimeoutArrivedOpponent;

    [NonSerialized]
    public bool waitingLoginCountryCode;

    [NonSerialized]
    public bool isTimeoutExpired;

    [NonSerialized]
    public bool OpponentDisconnect;

    private UIManager uiMng;

    private UILoadingPopup loadingPopup;

    private UIMatchMakingPage uiMatchMakingPage;

    private GameObject playerRef;

    private LevelManager levelManager;

    private bool shotOutcomeAlreadySent;

    private bool playOfflineActive;

    private bool multiplayerMatchActive;

    private bool connectedToServer;

    private bool tryingConnecting;

    private bool matchEnded;

    private bool waitingForResults;

    private bool extraTimeWindow;

    private bool isInExtraTime;

    private bool turnEndSent;

    private bool aiTurnEndSent;

    private bool ignoreNextExtraTimeMessage;

    private Guid meGuid;

    private Guid oppGuid;

    private float lastRTT_LERP;

    private float lastOpponentRTT_LERP = -1f;

    private float lastRTT_Raw;

    private float lastOpponentRTT_Raw = -1f;

    private float lerpRTTFactor = 0.5f;

    private const float frequencyRTTTime = 1f;

    private UnityEngine.UI.Text tfDebug;

    private bool rematchNegotiationReceived;

    private bool rematchNegotiationRequested;

    private free_coins_bonus freeCoinsBonusData;

    private float freeCoinsBonusDataReceiveTime = -1f;

    private float freeSpinDataReceiveTime = -1f;

    private float freeSpinSecsUntilNext = -1f;

    private float competitionDataReceiveTime = -1f;

    private float competitionSecsUntilNext = -1f;

    private bool isInterstitialActive;

    [NonSerialized]
    public bool problemsWithNetwork;

    private bool canShowWelcomeBackBonus = true;

    private List<IConnectionStateListener> allConnectionStateListener;

    private float lastApplicationPauseTime = -1f;

    private float pauseLengthForNewSession = 300f;

    private string updatedStatData = "none";

    private string rndNumbReceived = string.Empty;

    private string prevUserId = string.Empty;

    private object clientLock = new object();

    private string currentHostId = "crnt_hst_id";

    private string botMatchDataId = "bt_mt_dt_id";

    private string minigameDataId = "mg_dt_id";

    private const bool kUseSSL = true;

    private const int kPacketCompressTreshold = 80;

    private const float kPingInterval = 30f;

    protected TcpClient client;

    protected SslStream stream;

    protected BinaryReader reader;

    protected BinaryWriter writer;

    private Thread networkThread;

    private bool threadLooping = true;

    private Coroutine ping_coroutine;

    private Coroutine endTurn_coroutine;

    private Coroutine watingForMatching_coroutine;

    private Coroutine watingForSessionState_coroutine;

    private int totalSendBytes;

    private float bpsTimer;

    private int lastSentCalculation;

    private int lastSentCalculationAvgTotal;

    private int totalSentTotal;

    private int totalSeconds;

    private float timeMinimized = -1f;

    private bool resumeArrived = true;

    private bool sessionStateArrived;

    private bool connectionHasFailed;

    private bool isWaitingForReconnection;

    private int retryReconnections = 4;

    private float retryTimer = 0.5f;

    private string retryFbToken = string.Empty;

    private Coroutine gameResultsDelayedCoroutine;

    [NonSerialized]
    public EndGameResult CurrentEndGameStatus;

    public bool configurationNeedUpdate;

    private bool isUpgradingToFB;

    public bool isUpdatingGuest;

    [NonSerialized]
    public bool exceptionCatched;

    [NonSerialized]
    public string motivation = string.Empty;

    private string botMatchId = string.Empty;

    private chat_message_notification chatMsgOutsideReward;

    private float chatMsgOutsideRewardTime = -1f;

    private bool firstTimeWalls = true;

    protected long endTurnTime = -1L;

    protected float minWaitTime = 0.5f;

    public float turnTimer = -1f;

    private float fakeTurnTimer = -1f;

    private float secondPassedDelayed = -1f;

    private float turnTimeoutGracePeriod = 1f;

    private bool botShotTheBall;

    [NonSerialized]
    public bool retryConnection;

    public bool threadEndWhenInPause;

    private bool sessionStateHasBeenReceived;

    private bool playerDataHasBeenReceived;

    private float matchDuration;

    protected float waitTimeForTurn;

    private Coroutine StartTurnReceivedDelayedCoroutine;

    [NonSerialized]
    public bool SkipFade;

    private int currentTurn;

    private const float default_timeout = 10f;

    private bool turnTimerActive;

    private float turnTime;

    private bool updateData;

    private string currentUrl;

    private Action<Texture2D, String> currentCallback;

    private Action<String> currentFailedCallback;

    private List<UrlRequest> urlsQueue;

    private System.DateTime lastPingSent = System.DateTime.MinValue;

    private int pingId_RTT;

    private int pingResponseNotArrived;

    private bool canLoginToServer = true;

    public friends_activity FriendsActivityData;

    private Soccer.Wall.WallData wallData;

    public bool CanAiShotForExtraTime
    {
        get
        {
            bool timeRemaining = TurnManager.Instance.RemainingTime > 0.5f;
            return !extraTimeWindow && timeRemaining;
        }
    }

    public ClientState CurrentState { get => state; set => state = value; }
    public bool TurnEnded { get { return turnEndSent; } set { turnEndSent = value; } }
    public bool AITurnEnded { get { return aiTurnEndSent; } set { aiTurnEndSent = value; } }

    public bool IsMatchEnded => matchEnded;

    public bool IsTimeExpired => waitingForResults;

    public bool IsOffline => playOfflineActive;

    public bool IsExtraTime => isInExtraTime;

    public free_coins_bonus FreeCoinsBonusData => freeCoinsBonusData;

    public float FreeCoinsBonusDataReceiveTime => freeCoinsBonusDataReceiveTime;

    public float FreeSpinDataReceiveTime => freeSpinDataReceiveTime;

    public float FreeSpinSecsUntilNext => freeSpinSecsUntilNext;

    public float CompetitionDataReceiveTime => competitionDataReceiveTime;

    public float CompetitionSecsUntilNext => competitionSecsUntilNext;

    private GameObject refereeBall;

    private string refereeShotOwner;

    public bool ClientIsConnected => ClientIsConnectedSafe();

    private void Update()
    {

        float deltaTime = Time.deltaTime;

        string txt = string.Empty;
        txt += string.Format("{0:0.00}KB / {1:0.00}KB / {2:0.00}MB\n", AssetBundleManager2.BytesDownloadedInThisSession / 1024f, AssetBundleManager2.BytesDownloaded / 1024f, (AssetBundleManager2.CacheSpaceOccupied / (1024f * 1024f)));


        if (UIDebugPage.ENABLE_DEBUG)
        {
            if (UIRoot.Instance != null)
                UIRoot.Instance.rttLabel.text = string.Empty;

            UIDebugPage.ShowRTTText(txt + " [ lastRTT_Raw = " + lastRTT_Raw.ToString("F2") + "  lastRTT = " + lastRTT_LERP.ToString("F2") + "  \n lastOpponentRTT_Raw = " + lastOpponentRTT_Raw.ToString("F2") + "\n  MediaRTT = " + Instance.GetConnectionRTTEstimation());
        }
        else if (UIRoot.Instance != null)
            UIRoot.Instance.rttLabel.text = " [ lastRTT_Raw = " + lastRTT_Raw.ToString("F2") + "  lastRTT = " + lastRTT_LERP.ToString("F2") + "  \n lastOpponentRTT_Raw = " + lastOpponentRTT_Raw.ToString("F2") + "\n  MediaRTT = " + Instance.GetConnectionRTTEstimation();

        if (IsMultiplayerMatchPlaying())
        {
            UpdateTurnTimer();
        }
    }

    public void EndGame()
    {
        SendEndGame();
        if ((GameManager.BotEnabled && GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.Penaltykick) || GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.Tutorial)
        {
            EndTurnTimer();
        }
        base.StopAllCoroutines();
        ping_coroutine = StartCoroutine(ComputeRTTLoop());
    }

    public bool CanSendRequest()
    {
        return ClientIsConnectedSafe();
    }

    public void SendRequest(req r, bool isBot = false, bool avoidFakeServer = false)
    {
        if (!sessionStateArrived && r.type != req.type_enum.CREATE_SESSION)
            return;

        if (!ClientIsConnectedSafe() || exceptionCatched)
        {
            CatchExceptionEvent("Server connection lost", r.type.ToString());
            return;
        }

        if (GameManager.BotEnabled && !avoidFakeServer)
        {
            FakeServer.Instance.ReceiveMessages(r, isBot);
        }
        else
        {
            try
            {
                envelope envelope = AddEnvelope(r);
                basketballDTO.SerializeWithLengthPrefix(stream, envelope, typeof(envelope), PrefixStyle.Fixed32BigEndian, 0);
                stream.Flush();
            }
            catch (IOException)
            {
                // Can't send request, because the connection is already closed
            }
            catch (Exception)
            {
                // Can't send request
            }
        }
    }

    public void Subscribe(IConnectionStateListener connectionStateListener)
    {
        if (allConnectionStateListener == null)
        {
            allConnectionStateListener = new List<IConnectionStateListener>();
        }
        if (!allConnectionStateListener.Contains(connectionStateListener))
            allConnectionStateListener.Add(connectionStateListener);
    }

    public void Unsubscribe(IConnectionStateListener connectionStateListener)
    {
        if (allConnectionStateListener == null)
        {
            allConnectionStateListener = new List<IConnectionStateListener>();
            return;
        }
        if (allConnectionStateListener.Contains(connectionStateListener))
            allConnectionStateListener.Remove(connectionStateListener);
    }

    private envelope AddEnvelope(req request)
    {
        MemoryStream temporaryStream = new MemoryStream();
        basketballDTO.Serialize(temporaryStream, request);
        long requestLen = temporaryStream.Position;
        temporaryStream.Seek(0, SeekOrigin.Begin);
        byte[] bytesToCompress = new byte[requestLen];
        int requestLen_int = temporaryStream.Read(bytesToCompress, 0, (int)requestLen);
        if (bytesToCompress.Length > kPacketCompressTreshold)
        {
            byte[] compressedBytes = Ionic.Zlib.ZlibStream.CompressBuffer(bytesToCompress);
            return new envelope { compression_type = soccer.envelope.compression_type_enum.ZLIB, compressed_data = compressedBytes, uncompressed_size = requestLen_int };
        }
        else
        {
            envelope env = new envelope { compression_type = soccer.envelope.compression_type_enum.NONE, uncompressed_data = request };
            return env;
        }
    }

    private req RemoveEnvelope(envelope envelope)
    {
        if (envelope.compression_type == envelope.compression_type_enum.NONE)
        {
            req request = envelope.uncompressed_data;
            return request;
        }
        byte[] uncommpressedData = Ionic.Zlib.ZlibStream.UncompressBuffer(envelope.compressed_data);
        req request2 = new req();
        MemoryStream temporaryStream = new MemoryStream();
        temporaryStream.Write(uncommpressedData, 0, uncommpressedData.Length);
        temporaryStream.Seek(0, SeekOrigin.Begin);
        basketballDTO.Deserialize(temporaryStream, request2, typeof(req));
        return request2;
    }

    private void Awake()
    {
        if (allConnectionStateListener == null)
        {
            allConnectionStateListener = new List<IConnectionStateListener>();
        }
        if (PluginsUtils.IsDevelopmentBuild())
        {
            ServerConnection.CLIENT_VERSION = ServerConnection.CLIENT_VERSION_ANDROID;
        }
        else
            CLIENT_VERSION = int.Parse(PluginsUtils.GetVersionCode());

        string savedLoginId = PlayerPrefs.GetString("token_id", String.Empty);
        string savedRealmId = PlayerPrefs.GetString(ServerConnection.realmID, String.Empty);

        if (savedLoginId != String.Empty && savedRealmId != string.Empty)
        {
            var realm = (create_session.realm_enum)Enum.Parse(typeof(create_session.realm_enum), savedRealmId);
            if (realm == create_session.realm_enum.GUEST_REALM)
                PlayerPrefs.SetString(ServerConnection.tokenGuestID, savedLoginId);
            else
                PlayerPrefs.SetString(ServerConnection.tokenFBID, savedLoginId);
            PlayerPrefs.DeleteKey("token_id");
        }

        Instance = this;
        DontDestroyOnLoad(base.gameObject);
        serverDataDictionary = new Dictionary<ServerData.ServerCategory, ServerData>();
        serverDataDictionary.Add(ServerData.ServerCategory.Local, serverDataList[0]);
        serverDataDictionary.Add(ServerData.ServerCategory.Development, serverDataList[1]);
        serverDataDictionary.Add(ServerData.ServerCategory.Staging, serverDataList[2]);
        serverDataDictionary.Add(ServerData.ServerCategory.Live, serverDataList[3]);
        serverDataDictionary.Add(ServerData.ServerCategory.Test, serverDataList[4]);
        serverDataDictionary.Add(ServerData.ServerCategory.Jaldetec, serverDataList[5]);
        serverDataDictionary.Add(ServerData.ServerCategory.NVirginia, serverDataList[6]);
        serverDataDictionary.Add(ServerData.ServerCategory.Gentile, serverDataList[7]);
        serverDataDictionary.Add(ServerData.ServerCategory.Dalmenex, serverDataList[8]);
        serverDataDictionary.Add(ServerData.ServerCategory.Lorledor, serverDataList[9]);
        serverDataDictionary.Add(ServerData.ServerCategory.Renvedex, serverDataList[10]);
        serverDataDictionary.Add(ServerData.ServerCategory.Dev_db_nv, serverDataList[11]);

        BuildConfigurationHandling.SetupConfigs();
        defaultServerCategory = (ServerData.ServerCategory)Enum.Parse(typeof(ServerData.ServerCategory), BuildConfigurationHandling.ServerData.GetCurrentKey());
        currentServerData = serverDataDictionary[(ServerData.ServerCategory)Enum.Parse(typeof(ServerData.ServerCategory), PlayerPrefs.GetString(currentHostId, (defaultServerCategory.ToString())))];

        ResetLastRequest();
        CurrentState = ClientState.Offline;
    }

    private void Start()
    {
    }

    public void StartServer()
    {
        CurrentState = ClientState.Connecting; //setting

        if (ping_coroutine != null)
            StopCoroutine(ping_coroutine);

        FindReferences();
        GameManager.Instance.ResetGameplay();
        connectionHasFailed = false;

        if (networkThread != null)
        {
            threadLooping = false;
            return;
        }

        networkThread = new Thread(delegate ()
        {
            readExceptionOccurred = false;
            Connect();

            bool clientIsConnected = ClientIsConnectedSafe();
            TaskExecutorScriptRef.ScheduleTask(new Task(
                delegate
                {
                    if (clientIsConnected)
                        ClientConnectedCallback();
                    else
                        OnConnectionFailed();
                }));

            while (threadLooping && ClientIsConnectedSafe())
            {
                try
                {
                    envelope envelope = null;
                    if (ClientIsConnectedSafe())
                    {
                        envelope = new envelope();
                        basketballDTO.DeserializeWithLengthPrefix(stream, envelope, typeof(envelope), PrefixStyle.Fixed32BigEndian, 0);
                    }

                    if (envelope != null)
                    {
                        req request = RemoveEnvelope(envelope);

                        Task task = null;

                        if (request != null)
                        {
                            if (request.stat_data != "none" &&
                                (request.type == req.type_enum.GAME_STARTING ||
                                request.type == req.type_enum.BOT_MATCH_START_RESPONSE ||
                                request.type == req.type_enum.FIND_REFEREE_MATCH_RESPONSE ||
                                request.type == req.type_enum.TURN_START))
                            {
                                task = new Task(() => UpdateStatData(request.stat_data));
                                TaskExecutorScriptRef.ScheduleTask(task);
                            }

                            switch (request.type)
                            {
                                case req.type_enum.PING_RESPONSE:
                                    {
                                        task = new Task(() => UpdateRTT(request.pang_data));
                                        break;

                                    }
                                case req.type_enum.SESSION_STATE_RESPONSE:
                                    {
                                        meGuid = new Guid(request.session_state_data.user_id);
                                        task = new Task(() => SessionStateReceived(request.session_state_data));
                                        break;
                                    }
                                case req.type_enum.SERVER_TIME_RESPONSE:
                                    {
                                        task = new Task(() => ServerTimeReceived(request.server_timestamp));
                                        break;
                                    }
                                case req.type_enum.ENTER_GAME_QUEUE_RESPONSE:
                                    {
                                        task = new Task(() => EnterGameQueueResultReceived(request.enter_game_queue_response_data, request.user_info_request_data));
                                        break;
                                    }
                                case req.type_enum.GAME_STARTING:
                                    {
                                        task = new Task(() => GameStartingReceived(request.game_starting_data));
                                        break;
                                    }
                                case req.type_enum.GAME_STARTED:
                                    {
                                        task = new Task(() => GameStartedReceived(request.game_started_data));
                                        break;
                                    }
                                case req.type_enum.CLIENT_DISCONNECT:
                                    {
                                        task = new Task(() => ClientDisconnectReceived(request.disconnect_data));
                                        break;

                                    }
                                case req.type_enum.SHOT_TAKEN:
                                    {
                                        if (IsMultiplayerMatchPlaying())
                                        {
                                            task = new Task(() => OpponentShot(request.shot_taken_data, request.rtt_data));
                                        }
                                        break;
                                    }
                                case req.type_enum.SHOT_OUTCOME:
                                    {
                                        if (IsMultiplayerMatchPlaying() || CurrentState == ClientState.Playing)
                                        {
                                            task = new Task(() => OpponentShotOutcome(request.shot_outcome_data, request.rtt_data));
                                        }
                                        break;
                                    }
                                case req.type_enum.TURN_START:
                                    {
                                        if (CurrentState == ClientState.Playing)
                                        {
                                            task = new Task(() => StartTurnReceived(request.turn_start_data, request.rtt_data, false));
                                        }
                                        break;
                                    }
                                case req.type_enum.TURN_TIMEOUT:
                                    {
                                        if (IsMultiplayerMatchPlaying())
                                        {
                                            task = new Task(() => TurnTimeoutReceived(request.turn_timeout_data));
                                        }
                                        break;
                                    }
                                case req.type_enum.EXTRA_TIME:
                                    {
                                        if (IsMultiplayerMatchPlaying())
                                        {
                                            task = new Task(() => ExtraTimeReceived(request.extra_time_data));
                                        }
                                        break;
                                    }
                                case req.type_enum.TIME_OUT:
                                    {
                                        if (IsMultiplayerMatchPlaying())
                                        {
                                            task = new Task(() => TimeOutReceived(request.time_out_data));
                                        }
                                        break;
                                    }
                                case req.type_enum.GAME_ENDED:
                                    {
                                        task = new Task(() => GameEndedReceived(request.game_ended_data));
                                        break;
                                    }
                                case req.type_enum.BOT_MATCH_START_RESPONSE:
                                    {
                                        task = new Task(() => BotMatchStartResponse(request.bot_match_start_data));
                                        break;
                                    }
                                case req.type_enum.BOT_MATCH_REWARD_RESPONSE:
                                    {
                                        task = new Task(() => BotMatchRewardResponse(request.bot_match_reward_data));
                                        break;
                                    }
                                case req.type_enum.CAREER_STATUS_UPDATED:
                                    {
                                        task = new Task(() => CareerStatusUpdateReceived(request.career_status_update_data));
                                        break;
                                    }
                                case req.type_enum.CAREER_REWARD:
                                    {
                                        task = new Task(() => CareerRewardReceived(request.career_reward_data));
                                        break;
                                    }
                                case req.type_enum.CAREER_FRIENDS_PROGRESS:
                                    {
                                        task = new Task(() => CareerFriendProgressReceived(request.career_friends_progress_data));
                                        break;
                                    }
                                case req.type_enum.USER_INFO_RESPONSE:
                                    {
                                        task = new Task(() => UserInfoReceived(request.user_info_response_data, request.user_info_request_data));
                                        break;
                                    }
                                case req.type_enum.GET_LEADERBOARD_RESPONSE:
                                    {
                                        task = new Task(() => LeaderboardReceived(request.get_leaderboard_response_data));
                                        break;

                                    }
                                case req.type_enum.USER_INFO_UPDATE:
                                    {
                                        task = new Task(() => UserInfoUpdated(request.user_info_update_data));
                                        break;
                                    }
                                case req.type_enum.GET_FRIENDS_RESPONSE:
                                    {
                                        task = new Task(() => PlayWithFriendsManager.Instance.FriendsResponseReceived(request.get_friend_response_data));
                                        break;
                                    }
                                case req.type_enum.REFEREE_REQUEST:
                                    {
                                        task = new Task(() => RefereeRequestReceived(request.referee_request_data));
                                        break;
                                    }
                                case req.type_enum.REFEREE_GOALKEEPER_REQUEST:
                                    {
                                        task = new Task(() => RefereeRequestGoalkeeperReceived(request.referee_request_goalkeeper_data));
                                        break;
                                    }
                                case req.type_enum.FRIEND_ONLINE:
                                    {
                                        task = new Task(() => FriendOnlineInfoReceived(request.friend_online_data));
                                        break;
                                    }
                                case req.type_enum.FRIENDS_ACTIVITY:
                                    {
                                        task = new Task(() => FriendsActivityReceived(request.friends_activity_data));
                                        break;
                                    }
                                case req.type_enum.COLLECT_FREE_COINS_RESPONSE:
                                    {
                                        task = new Task(() => ReceiveFreeCoinsResponse(request.collect_free_coins_response_data));
                                        break;
                                    }
                                case req.type_enum.BAG_RESPONSE:
                                    {
                                        task = new Task(() => ReceiveBagResponse(request.bag_response_data));
                                        break;
                                    }
                                case req.type_enum.SPIN_RESPONSE:
                                    {
                                        task = new Task(() => SpinResponse(request.spin_response_data));
                                        break;
                                    }
                                case req.type_enum.UPDATE_COLLECT_DAILY_BONUS:
                                    {
                                        task = new Task(() => DailyBonusTriggerEvent());
                                        break;
                                    }
                                case req.type_enum.SERVER_POLICY_UPDATED:
                                    {
                                        task = new Task(() => ConfigurationChangedReceived(request.configuration_changed_data));
                                        break;
                                    }
                                case req.type_enum.UPGRADE_GUEST_RESPONSE:
                                    {
                                        task = new Task(() => UpgradeGuestResponse(request.upgrade_guest_response_data));
                                        break;
                                    }
                                case req.type_enum.SERVER_MINIMIZED:
                                    {
                                        task = new Task(() => MinimizeGameReceived(request.minimize_game_data));
                                        break;
                                    }
                                case req.type_enum.CHAT_MESSAGE_OUTSIDE_GAME:
                                    {
                                        task = new Task(() => OnChatReceived(request.chat_message_notification_data));
                                        break;
                                    }
                                case req.type_enum.PURCHASE_PRODUCT_RESPONSE:
                                    {
                                        task = new Task(() => PurchaseProductResponse(request.purchase_product_response_data));
                                        break;
                                    }
                                case req.type_enum.PURCHASE_OTHER_RESPONSE:
                                    {
                                        task = new Task(() => PurchaseOtherResponse(request.purchase_other_response_data));
                                        break;
                                    }
                                case req.type_enum.VALIDATE_TRANSACTION_RESPONSE:
                                    {
                                        task = new Task(() => ReceiveValidateTransactionResult(request.validate_transaction_response_data));
                                        break;
                                    }
                                case req.type_enum.MATCH_REQUEST:
                                    {
                                        task = new Task(() => MatchRequestReceived(request.match_request_data));
                                        break;
                                    }
                                case req.type_enum.MATCH_REQUEST_DECLINED:
                                    {
                                        task = new Task(() => RematchDeclinedReceived(request.match_request_declined_data));
                                        break;
                                    }
                                case req.type_enum.GIFT_ACTION_RESPONSE:
                                    {
                                        task = new Task(() => GiftingManager.Instance.GiftResponseReceived(request.gift_action_response_data));
                                        break;
                                    }
                                case req.type_enum.GIFT_BROADCAST:
                                    {
                                        task = new Task(() => GiftingManager.Instance.OnGiftReceived(request.gift_action_request_data));
                                        break;
                                    }
                                case req.type_enum.UPDATE_STATE:
                                    {
                                        task = new Task(() => UpdateStateReceived(request.update_state_data));
                                        break;
                                    }
                                case req.type_enum.UPDATE_CLIENT_STATE:
                                    {
                                        task = new Task(() => UpdateClientStateReceived(request.update_client_state_data));
                                        break;
                                    }
                                case req.type_enum.GOALKEEPER_OUTCOME:
                                    {
                                        task = new Task(() => OpponentPlunge(request.goalkeeper_outcome_data));
                                        break;
                                    }
                                case req.type_enum.LUCKY_BALL_EVENT:
                                    {
                                        task = new Task(() => LuckyBallEventReceived(request.lucky_ball_data.is_player));
                                        break;
                                    }
                                case req.type_enum.START_TIMED_BAG_FOR_SLOT_RESPONSE:
                                    {
                                        task = new Task(() => ReceivedStartTimedBagResponse(request.start_timed_bag_for_slot_response_field));
                                        break;
                                    }
                                case req.type_enum.OPEN_TIMED_BAG_FOR_SLOT_RESPONSE:
                                    {
                                        task = new Task(() => ReceivedOpenReadyTimedBagResponse(request.open_timed_bag_for_slot_response_field));
                                        break;
                                    }
                                case req.type_enum.OPEN_TIMED_BAG_FOR_PRODUCT_RESPONSE:
                                    {
                                        task = new Task(() => ReceivedOpenWaitingTimedBagResponse(request.open_timed_bag_for_product_response_field));
                                        break;
                                    }
                                case req.type_enum.SHOP_CARD_DATA:
                                    {
                                        task = new Task(() => ReceivedShopCardsUpdate(request.shop_card_data));
                                        break;
                                    }
                                case req.type_enum.ADS_REWARD_TOKEN:
                                    {
                                        task = new Task(() =>
                                        {
                                            SoccerVideoAds adsRef = SoccerVideoAds.Instance;
                                            if (adsRef != null)
                                                adsRef.OnVideoAdsTokenReceived(request.ads_reward_token_data);
                                        });
                                        break;
                                    }
                                case req.type_enum.NEW_ACHIEVEMENT_RESPONSE:
                                    {
                                        task = new Task(() => NewAchievementResponseReceived(request.new_achievement_response_data));
                                        break;
                                    }
                                case req.type_enum.ACHIEVEMENT_REWARD_RESPONSE:
                                    {
                                        task = new Task(() => RewardAchievementResponseReceived(request.achievement_reward_response_data));
                                        break;
                                    }
                                case req.type_enum.OPPONENT_LEAVE:
                                    {
                                        task = new Task(() => OpponentLeaveReceived());
                                        break;
                                    }
                                case req.type_enum.CUP_EVENT_STATUS_UPDATE:
                                    {
                                        task = new Task(() => OnSpecialEventUpdate(request.cup_event_status_update_data));
                                        break;
                                    }
                                case req.type_enum.SPECIAL_EVENT_AWARD_RESPONSE:
                                    {
                                        task = new Task(() => SpecialEventAwardResponse(request.seasonal_leaderboard_result_data));
                                        break;
                                    }
                                case req.type_enum.SPECIAL_EVENT_REWARD:
                                    {
                                        task = new Task(() => OnSpecialEventReward(request.bag_response_data));
                                        break;
                                    }
                                case req.type_enum.GET_SEASONAL_LEADERBOARD_RESPONSE:
                                    {
                                        task = new Task(() => SeasonalLeaderboardResponse(request.seasonal_leaderboard_response_data));
                                        break;
                                    }
                                case req.type_enum.GET_SEASONAL_LEADERBOARD_COUNTRY:
                                    {
                                        task = new Task(() => SeasonalLeaderboardTopContributorsResponse(request.seasonal_leaderboard_country_response_data));
                                        break;
                                    }
                                default:
                                    {
                                        break;
                                    }
                            }
                        }
                        if (task != null)
                        {
                            TaskExecutorScriptRef.ScheduleTask(task);
                        }
                    }
                }
                catch (ObjectDisposedException)
                {
                }
                catch (IOException)
                {
                }
                catch (Exception e)
                {
                    readExceptionOccurred = true;
                    Task task = new Task(delegate ()
                    {
                        CatchExceptionEvent("2 -> message" + e.Message, "writing stream");
                    });
                    TaskExecutorScriptRef.ScheduleTask(task);
                }
            }

            if (client != null)
                Close(false);

            TaskExecutorScriptRef.ScheduleTask(new Task(OnThreadEnded));

        });
        networkThread.IsBackground = true;
        networkThread.Start();
    }

    private void ServerTimeReceived(ulong server_timestamp)
    {
        if (server_timestamp > 0)
        {
            PlayerData.Instance.SyncClientAndServerTime(server_timestamp);
        }
    }

    public void DisconnectFromServer()
    {
        Close(true);
        tryingConnecting = false;
    }

    public void RestartGame()
    {
        for (int i = 0; i < this.allConnectionStateListener.Count; i++)
        {
            this.allConnectionStateListener[i].OnConnectionAcquired();
        }
        UIRoot.Instance.waitConnectionPanelGo.GetComponent<UIWaitConnectionPanel>().OnConnectionToServerDone();
        UIRoot.Instance.RemoveWaitingPanel();

        string currentPage = "MainPage";
        GameManager.Instance.OnChangingToPage(currentPage, false);
        uiMng.GoToPage(currentPage);
    }

    private OpponentConnectionState opponentConnectionState;
}
