/*
 * Keeps one persistent MonoBehaviour (Instance) that talks to the game server over a TCP client
 * wrapped in an SslStream, and also runs a ping-based RTT estimate, the online turn timer and a
 * one-at-a-time image download queue. Awake picks the server entry and login tokens from
 * PlayerPrefs; StartServer then starts a background thread that connects, reads length-prefixed
 * protobuf envelopes, unwraps each into a req and queues one Task per message type on
 * TaskExecutorScriptRef instead of handling it on the reader thread. Outgoing messages all pass
 * through SendRequest, which drops everything except CREATE_SESSION until session state has
 * arrived, and either hands the req to FakeServer in bot mode or wraps it in an envelope,
 * zlib-compressed above 80 bytes. The many Send* methods build one req each, and the private
 * *Received handlers forward server data to the managers and UI that own it.
 */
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
using Soccer;
using System.Collections;

[AddComponentMenu("Basketball Stars/ServerConnection")]
public partial class ServerConnection : MonoBehaviour
{
    private const int PLATFORM_IOS = 0;

    private const int PLATFORM_ANDROID = 1;

    private const int PLATFORM_WEB = 2;

    private const int PLATFORM_AMAZON = 3;

    [NonSerialized]
    public float timeoutTime = 4f;

    /// <summary>
    /// Backing field of CurrentState. Awake sets it to Offline, StartServer to Connecting, and
    /// LeaveGameQueue and SendQuitGameFromMatchMaking to Offgame; the reader thread also reads it
    /// to decide whether TURN_START and SHOT_OUTCOME messages are kept.
    /// </summary>
    private ClientState state;

    public ServerData.ServerCategory defaultServerCategory;

    public List<ServerData> serverDataList;

    /// <summary>
    /// Built in Awake from serverDataList by fixed position, index 0 through 11, so the inspector
    /// list must hold at least twelve entries in that category order.
    /// </summary>
    private Dictionary<ServerData.ServerCategory, ServerData> serverDataDictionary;

    public string guestPrefix = "Guest";

    public string profileAvatarUrl = "/v1/user/";

    public bool keepReconnectionOnShop;

    public bool keepReconnectionOnSpinAndWin;

    [NonSerialized]
    public bool isLoggingIn = true;

    private bool DownloadConfigFilesActive = true;

    private bool serverReachable = true;

    /// <summary>
    /// A value of -1 means no matchmaking wait is being timed; LeaveGameQueue puts it back to -1.
    /// </summary>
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

    /// <summary>
    /// Cleared by SendEndGame and LeaveGameQueue.
    /// </summary>
    private bool multiplayerMatchActive;

    private bool connectedToServer;

    private bool tryingConnecting;

    /// <summary>
    /// Set once the client sends REQ_QUIT_MATCH through SendEndGame; read from outside through
    /// IsMatchEnded.
    /// </summary>
    private bool matchEnded;

    /// <summary>
    /// Set when the server's TIME_OUT message arrives; exposed as IsTimeExpired.
    /// </summary>
    private bool waitingForResults;

    /// <summary>
    /// True from an EXTRA_TIME message until TriggerInnerExtraTime closes the window; while true,
    /// CanAiShotForExtraTime returns false.
    /// </summary>
    private bool extraTimeWindow;

    private bool isInExtraTime;

    private bool turnEndSent;

    private bool aiTurnEndSent;

    /// <summary>
    /// When set, ExtraTimeReceived swallows exactly one EXTRA_TIME message and clears the flag.
    /// </summary>
    private bool ignoreNextExtraTimeMessage;

    /// <summary>
    /// Written on the reader thread from the SESSION_STATE_RESPONSE's user id, before that
    /// message's task is queued.
    /// </summary>
    private Guid meGuid;

    private Guid oppGuid;

    /// <summary>
    /// Smoothed round-trip time in milliseconds. A value of 0 or less means no ping answer has
    /// arrived yet, so UpdateRTT takes the first raw sample as it is.
    /// </summary>
    private float lastRTT_LERP;

    /// <summary>
    /// A value of -1 means the opponent's RTT is unknown; the estimate methods clamp it to 0 so it
    /// adds nothing.
    /// </summary>
    private float lastOpponentRTT_LERP = -1f;

    private float lastRTT_Raw;

    private float lastOpponentRTT_Raw = -1f;

    /// <summary>
    /// Weight of each new sample in UpdateRTT: at 0.5 the smoothed value moves halfway toward the
    /// raw value.
    /// </summary>
    private float lerpRTTFactor = 0.5f;

    /// <summary>
    /// Seconds of real time between two pings in ComputeRTTLoop, so time scale and pauses of game
    /// time don't slow it.
    /// </summary>
    private const float frequencyRTTTime = 1f;

    private UnityEngine.UI.Text tfDebug;

    private bool rematchNegotiationReceived;

    private bool rematchNegotiationRequested;

    private free_coins_bonus freeCoinsBonusData;

    /// <summary>
    /// Stays at -1 until the first free-coins response; it then holds the native
    /// realtime-since-startup of that response, so elapsed time can be measured against it.
    /// </summary>
    private float freeCoinsBonusDataReceiveTime = -1f;

    private float freeSpinDataReceiveTime = -1f;

    private float freeSpinSecsUntilNext = -1f;

    private float competitionDataReceiveTime = -1f;

    private float competitionSecsUntilNext = -1f;

    private bool isInterstitialActive;

    [NonSerialized]
    public bool problemsWithNetwork;

    private bool canShowWelcomeBackBonus = true;

    /// <summary>
    /// Listeners told by RestartGame that the connection is back. Awake, Subscribe and Unsubscribe
    /// each create the list if it is null.
    /// </summary>
    private List<IConnectionStateListener> allConnectionStateListener;

    private float lastApplicationPauseTime = -1f;

    private float pauseLengthForNewSession = 300f;

    private string updatedStatData = "none";

    private string rndNumbReceived = string.Empty;

    private string prevUserId = string.Empty;

    private object clientLock = new object();

    /// <summary>
    /// Key under which the name of the chosen ServerData.ServerCategory is stored in PlayerPrefs;
    /// Awake reads it to pick currentServerData.
    /// </summary>
    private string currentHostId = "crnt_hst_id";

    private string botMatchDataId = "bt_mt_dt_id";

    private string minigameDataId = "mg_dt_id";

    private const bool kUseSSL = true;

    /// <summary>
    /// AddEnvelope zlib-compresses a serialized req only when it is longer than this many bytes; a
    /// request of exactly 80 bytes is still sent as it is.
    /// </summary>
    private const int kPacketCompressTreshold = 80;

    private const float kPingInterval = 30f;

    protected TcpClient client;

    /// <summary>
    /// The single stream that the reader thread reads envelopes from and that SendRequest writes
    /// envelopes to.
    /// </summary>
    protected SslStream stream;

    protected BinaryReader reader;

    protected BinaryWriter writer;

    /// <summary>
    /// Non-null while a reader thread exists. StartServer will not start a second one, and
    /// OnThreadEnded sets it back to null.
    /// </summary>
    private Thread networkThread;

    /// <summary>
    /// Clearing it asks the reader loop to stop after its current read; OnThreadEnded sets it back
    /// to true for the next thread.
    /// </summary>
    private bool threadLooping = true;

    /// <summary>
    /// Handle of ComputeRTTLoop. StartServer stops it, and EndGame starts a new one after its
    /// StopAllCoroutines call.
    /// </summary>
    private Coroutine ping_coroutine;

    private Coroutine endTurn_coroutine;

    private Coroutine watingForMatching_coroutine;

    /// <summary>
    /// Handle of the running SessionStateCheck, or null; StopSessionStateCheck uses it to cancel
    /// the pending timeout.
    /// </summary>
    private Coroutine watingForSessionState_coroutine;

    private int totalSendBytes;

    private float bpsTimer;

    private int lastSentCalculation;

    private int lastSentCalculationAvgTotal;

    private int totalSentTotal;

    private int totalSeconds;

    private float timeMinimized = -1f;

    private bool resumeArrived = true;

    /// <summary>
    /// Gate in SendRequest: until it is true, only CREATE_SESSION requests are sent.
    /// SessionStateCheck reports a failure if it is still false after the timeout.
    /// </summary>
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

    /// <summary>
    /// Lower bound that ComputeSyncWaitTime never goes below, however large the RTT estimate is.
    /// </summary>
    protected float minWaitTime = 0.5f;

    /// <summary>
    /// Seconds left in the current online turn, counted down by UpdateTurnTimer; a negative value
    /// means no turn is being timed.
    /// </summary>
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

    /// <summary>
    /// Seconds of real time SessionStateCheck waits for session state before it reports a failure.
    /// </summary>
    private const float default_timeout = 10f;

    private bool turnTimerActive;

    private float turnTime;

    private bool updateData;

    /// <summary>
    /// URL of the image being downloaded. Null means the queue is idle, which is the signal
    /// RequestImage uses to start ProcessUrlsQueue.
    /// </summary>
    private string currentUrl;

    private Action<Texture2D, String> currentCallback;

    private Action<String> currentFailedCallback;

    /// <summary>
    /// First-in, first-out list of image requests. It is replaced by a new empty list in
    /// ResetLastRequest, so anything still queued at that point is dropped.
    /// </summary>
    private List<UrlRequest> urlsQueue;

    private System.DateTime lastPingSent = System.DateTime.MinValue;

    private int pingId_RTT;

    /// <summary>
    /// Pings sent since the last answer: ComputeRTTLoop adds one per ping and UpdateRTT resets it
    /// to 0. For example, three pings with no reply leave it at 3.
    /// </summary>
    private int pingResponseNotArrived;

    private bool canLoginToServer = true;

    public friends_activity FriendsActivityData;

    private Soccer.Wall.WallData wallData;

    /// <summary>
    /// True only outside the extra-time window and while TurnManager reports more than half a
    /// second left. For example, RemainingTime 0.4 gives false, and 0.6 gives true unless
    /// extraTimeWindow is set.
    /// </summary>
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

    /// <summary>
    /// Each frame it writes the debug RTT line and, during an online match, advances the turn
    /// timer.
    /// </summary>
    private void Update()
    {

        float deltaTime = Time.deltaTime;

        string txt = string.Empty;
        // Converts the download counters from bytes to KB and the cache size to MB. For example,
        // 2048 bytes this session shows as 2.00KB, and a 3,145,728-byte cache shows as 3.00MB.
        txt += string.Format("{0:0.00}KB / {1:0.00}KB / {2:0.00}MB\n", AssetBundleManager2.BytesDownloadedInThisSession / 1024f, AssetBundleManager2.BytesDownloaded / 1024f, (AssetBundleManager2.CacheSpaceOccupied / (1024f * 1024f)));


        // In debug mode the RTT label is emptied and the full text, download line included, goes
        // to the debug page; otherwise the label shows only the RTT part.
        if (UIDebugPage.ENABLE_DEBUG)
        {
            if (UIRoot.Instance != null)
                UIRoot.Instance.rttLabel.text = string.Empty;

            UIDebugPage.ShowRTTText(txt + " [ lastRTT_Raw = " + lastRTT_Raw.ToString("F2") + "  lastRTT = " + lastRTT_LERP.ToString("F2") + "  \n lastOpponentRTT_Raw = " + lastOpponentRTT_Raw.ToString("F2") + "\n  MediaRTT = " + Instance.GetConnectionRTTEstimation());
        }
        else if (UIRoot.Instance != null)
            UIRoot.Instance.rttLabel.text = " [ lastRTT_Raw = " + lastRTT_Raw.ToString("F2") + "  lastRTT = " + lastRTT_LERP.ToString("F2") + "  \n lastOpponentRTT_Raw = " + lastOpponentRTT_Raw.ToString("F2") + "\n  MediaRTT = " + Instance.GetConnectionRTTEstimation();

        // The turn timer is only counted down while a multiplayer match is playing, so it freezes
        // outside a match.
        if (IsMultiplayerMatchPlaying())
        {
            UpdateTurnTimer();
        }
    }

    /// <summary>
    /// Sends REQ_QUIT_MATCH and stops the local turn timer for bot penalty kicks and the tutorial,
    /// then stops all this object's coroutines. Because that also stops the ping loop and any
    /// running image download, both are started again afterwards.
    /// </summary>
    public void EndGame()
    {
        SendEndGame();
        if ((GameManager.BotEnabled && GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.Penaltykick) || GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.Tutorial)
        {
            EndTurnTimer();
        }
        base.StopAllCoroutines();
        // StopAllCoroutines can cut ProcessUrlsQueue in the middle of a download while currentUrl
        // is still set. That request is rebuilt and put back at the front, so it is fetched again
        // before the rest of the queue.
        if (currentUrl != null)
        {
            UrlRequest pending = new UrlRequest();
            pending.type = UrlRequest.RequestType.Image;
            pending.imageUrl = currentUrl;
            pending.imageCallback = currentCallback;
            pending.imageFailedCallback = currentFailedCallback;
            urlsQueue.Insert(0, pending);
            StartCoroutine(ProcessUrlsQueue());
        }
        // ComputeRTTLoop only runs while the client is connected; if it is not, this new coroutine
        // ends at once.
        ping_coroutine = StartCoroutine(ComputeRTTLoop());
    }

    public bool CanSendRequest()
    {
        return ClientIsConnectedSafe();
    }

    /// <summary>
    /// Entry point for every outgoing request. isBot only matters on the FakeServer path, where it
    /// tells which side sent the message; avoidFakeServer forces the real server even when bots are
    /// enabled.
    /// </summary>
    public void SendRequest(req r, bool isBot = false, bool avoidFakeServer = false)
    {
        // Before session state arrives, any request other than CREATE_SESSION is dropped without
        // notice and without raising an error.
        if (!sessionStateArrived && r.type != req.type_enum.CREATE_SESSION)
            return;

        // A lost connection, or an exception already caught earlier, turns the request into a
        // CatchExceptionEvent carrying the request type's name, and nothing is written.
        if (!ClientIsConnectedSafe() || exceptionCatched)
        {
            CatchExceptionEvent("Server connection lost", r.type.ToString());
            return;
        }

        // In bot mode, requests without avoidFakeServer never reach the network; FakeServer
        // answers them locally.
        if (GameManager.BotEnabled && !avoidFakeServer)
        {
            FakeServer.Instance.ReceiveMessages(r, isBot);
        }
        else
        {
            try
            {
                envelope envelope = AddEnvelope(r);
                // Written as a 4-byte big-endian length followed by the envelope, which is the
                // same framing the reader thread expects on incoming messages.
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

    /// <summary>
    /// Adds the listener only once; subscribing the same listener twice has no effect.
    /// </summary>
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

    /// <summary>
    /// Serializes the req to memory first, only to learn its size. Above the threshold, the bytes
    /// are zlib-compressed and sent with their uncompressed length; otherwise the req object itself
    /// is embedded and serialized again inside the envelope. For example, a 120-byte req goes as
    /// ZLIB, and a 60-byte one as NONE.
    /// </summary>
    private envelope AddEnvelope(req request)
    {
        MemoryStream temporaryStream = new MemoryStream();
        basketballDTO.Serialize(temporaryStream, request);
        // After Serialize, the stream position equals the number of bytes written, which sizes the
        // buffer that is read back.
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

    /// <summary>
    /// Reverses AddEnvelope on the reader thread. NONE returns the embedded req; any other
    /// compression type is inflated with zlib and deserialized into a new req.
    /// </summary>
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

    /// <summary>
    /// Runs before any connection is made. It migrates old tokens, sets the singleton and picks the
    /// current server; StartServer relies on currentServerData and urlsQueue being set here.
    /// </summary>
    private void Awake()
    {
        if (allConnectionStateListener == null)
        {
            allConnectionStateListener = new List<IConnectionStateListener>();
        }
        // Development builds use CLIENT_VERSION_ANDROID, which was parsed once at static
        // initialization; other builds parse the version code here. int.Parse throws if that code
        // isn't numeric.
        if (PluginsUtils.IsDevelopmentBuild())
        {
            ServerConnection.CLIENT_VERSION = ServerConnection.CLIENT_VERSION_ANDROID;
        }
        else
            CLIENT_VERSION = int.Parse(PluginsUtils.GetVersionCode());

        // Moves a token saved under the single "token_id" key into the key for its realm:
        // GUEST_REALM goes to tokenGuestID and every other realm to tokenFBID. The old key is then
        // deleted, so this runs at most once. Enum.Parse throws if the saved realm isn't a
        // realm_enum name.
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

        // Instance is set and the object survives scene loads, so every caller of
        // ServerConnection.Instance reaches this object.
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

        // SetupConfigs must run before the current key is read. The build's key gives the default
        // category, and a category name saved under currentHostId overrides it; a saved name that
        // isn't a ServerCategory member makes Enum.Parse throw.
        BuildConfigurationHandling.SetupConfigs();
        defaultServerCategory = (ServerData.ServerCategory)Enum.Parse(typeof(ServerData.ServerCategory), BuildConfigurationHandling.ServerData.GetCurrentKey());
        currentServerData = serverDataDictionary[(ServerData.ServerCategory)Enum.Parse(typeof(ServerData.ServerCategory), PlayerPrefs.GetString(currentHostId, (defaultServerCategory.ToString())))];

        // Creates urlsQueue, which RequestImage and EndGame use without a null check.
        ResetLastRequest();
        CurrentState = ClientState.Offline;
    }

    private void Start()
    {
    }

    /// <summary>
    /// Marks the client as Connecting, stops the ping loop and resets gameplay, then starts the
    /// reader thread. If a thread already exists, it only asks that thread to stop. When that
    /// thread ends, OnThreadEnded sees the Connecting state and calls StartServer again, so the
    /// reconnect happens after the old thread is gone.
    /// </summary>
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

        // Connect runs on this background thread. Its result is captured in a local variable and
        // handed to a queued task, which calls ClientConnectedCallback or OnConnectionFailed.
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

            // Each pass blocks on one envelope read. The loop ends when threadLooping is cleared
            // or the connection reports closed, which is checked between reads.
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
                            // For these four message types, UpdateStatData is queued ahead of the
                            // message's own task, unless the server sent the "none" marker.
                            if (request.stat_data != "none" &&
                                (request.type == req.type_enum.GAME_STARTING ||
                                request.type == req.type_enum.BOT_MATCH_START_RESPONSE ||
                                request.type == req.type_enum.FIND_REFEREE_MATCH_RESPONSE ||
                                request.type == req.type_enum.TURN_START))
                            {
                                task = new Task(() => UpdateStatData(request.stat_data));
                                TaskExecutorScriptRef.ScheduleTask(task);
                            }

                            // The conditions inside the cases are checked here, on the reader
                            // thread, at the moment the message arrives. A message that fails its
                            // condition is dropped, not deferred.
                            switch (request.type)
                            {
                                case req.type_enum.PING_RESPONSE:
                                    {
                                        task = new Task(() => UpdateRTT(request.pang_data));
                                        break;

                                    }
                                case req.type_enum.SESSION_STATE_RESPONSE:
                                    {
                                        // The user id is turned into a Guid before the task is
                                        // queued; if that throws, the general catch below reports
                                        // it.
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
                                // Unlike SHOT_TAKEN, a shot outcome is also kept when the state is
                                // Playing even though IsMultiplayerMatchPlaying is false.
                                case req.type_enum.SHOT_OUTCOME:
                                    {
                                        if (IsMultiplayerMatchPlaying() || CurrentState == ClientState.Playing)
                                        {
                                            task = new Task(() => OpponentShotOutcome(request.shot_outcome_data, request.rtt_data));
                                        }
                                        break;
                                    }
                                // TURN_START is kept only in the Playing state; the false passed
                                // on marks a turn start that came from the server.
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
                                        // SoccerVideoAds.Instance is read when the task runs, not
                                        // when the message arrives, and the token is dropped if
                                        // there is no instance at that time.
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
                                // Message types not listed leave task null, so nothing is queued
                                // for them.
                                default:
                                    {
                                        break;
                                    }
                            }
                        }
                        // At most one handler task is queued per message, plus the stat-data task
                        // queued earlier.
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

            // Close runs only if a client object exists, before the thread announces its end.
            if (client != null)
                Close(false);

            // Always the last step of the thread. OnThreadEnded clears networkThread and may start
            // a fresh connection.
            TaskExecutorScriptRef.ScheduleTask(new Task(OnThreadEnded));

        });
        // A background thread does not keep the process alive when the application quits.
        networkThread.IsBackground = true;
        networkThread.Start();
    }

    /// <summary>
    /// A timestamp of 0 is ignored, so the client/server time offset is only synced from a real
    /// server time.
    /// </summary>
    private void ServerTimeReceived(ulong server_timestamp)
    {
        if (server_timestamp > 0)
        {
            PlayerData.Instance.SyncClientAndServerTime(server_timestamp);
        }
    }

    /// <summary>
    /// Closes the connection and stops any reconnection attempt that is in progress.
    /// </summary>
    public void DisconnectFromServer()
    {
        Close(true);
        tryingConnecting = false;
    }

    /// <summary>
    /// Tells every subscribed listener the connection is back, closes the waiting panels and
    /// returns the UI to MainPage.
    /// </summary>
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

    /// <summary>
    /// Aliases of ClientState values: STATE_CLOSED is Offline and STATE_IDLE is Offgame.
    /// </summary>
    public static class State
    {
        public const ClientState STATE_CLOSED = ClientState.Offline;

        public const ClientState STATE_IDLE = ClientState.Offgame;
    }

    public static class STATE
    {
        public const ClientState INIT = ClientState.Connecting;
    }

    /// <summary>
    /// Set in Awake; null until this component has awoken.
    /// </summary>
    public static ServerConnection Instance;

    /// <summary>
    /// Parsed once when the class is first used; throws at that point if the version code isn't a
    /// number.
    /// </summary>
    public static readonly int CLIENT_VERSION_ANDROID = int.Parse(PluginsUtils.GetVersionCode());

    public static int CLIENT_VERSION;

    /// <summary>
    /// PlayerPrefs key holding the realm_enum name of the last login; CheckLastLoginCredentials and
    /// LoginWithCredentials read and write it.
    /// </summary>
    public const string realmID = "realm_id";

    /// <summary>
    /// PlayerPrefs key of the guest login token; LoginWithCredentials falls back to the device's
    /// user id when it is missing.
    /// </summary>
    public const string tokenGuestID = "token_guest_id";

    /// <summary>
    /// PlayerPrefs key of the FACEBOOK-realm token; without it, CheckLastLoginCredentials reports
    /// Guest even for that realm.
    /// </summary>
    public const string tokenFBID = "token_fb_id";

    public static bool tokenHasChanged;

    public static bool retryUpgrade;

    public static bool resumeFromPause;

    public static bool initSessionStateArrived;

    public static bool initPlayerDataArrived;

    public static bool disableServerConnectionTimeout;

    /// <summary>
    /// Cleared when a reader thread starts, and set when a read fails with an exception other than
    /// an IO or disposed-stream error.
    /// </summary>
    private bool readExceptionOccurred;

    private const float FADE_DURATION = 0.5f;

    /// <summary>
    /// Sends one ping per second of real time while connected and counts each ping as unanswered
    /// until UpdateRTT clears the count. It ends when the connection drops, and only EndGame in the
    /// code shown starts it again.
    /// </summary>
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

    /// <summary>
    /// The raw RTT is the current time in milliseconds (DateTime ticks × 0.0001, since one tick is
    /// 100 ns) minus the ping's timestamp, so that timestamp must be in the same milliseconds. For
    /// example, now 1,000,250 and timestamp 1,000,100 give 150 ms; a previous smoothed value of 100
    /// then becomes Lerp(100, 150, 0.5) = 125.
    /// </summary>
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

    /// <summary>
    /// Adds own and opponent smoothed RTT in milliseconds and converts the sum to seconds. For
    /// example, 120 ms + 80 ms gives 0.2; with the opponent unknown (-1), 120 ms gives 0.12.
    /// </summary>
    public float GetConnectionRTTEstimation()
    {
        return (lastRTT_LERP + Mathf.Max(lastOpponentRTT_LERP, 0f)) * 0.001f;
    }

    /// <summary>
    /// The same sum as GetConnectionRTTEstimation but with raw samples, also multiplied by 0.001.
    /// </summary>
    public float GetConnectionRTTTotalSumMS()
    {
        return (lastRTT_Raw + Mathf.Max(lastOpponentRTT_Raw, 0f)) * 0.001f;
    }

    /// <summary>
    /// Shortens a wait by half the estimated round trip, kept between minWaitTime and maxWaitTime.
    /// For example, max 2 s and an estimate of 0.4 s give 1.8 s; an estimate of 4 s gives 0, which
    /// is clamped up to 0.5 s.
    /// </summary>
    private float ComputeSyncWaitTime(float maxWaitTime)
    {
        float halfRTT = GetConnectionRTTEstimation() * 0.5f;
        return Mathf.Clamp(maxWaitTime - halfRTT, minWaitTime, maxWaitTime);
    }

    /// <summary>
    /// Puts the image queue back to idle: a new empty list and null current request, which lets the
    /// next RequestImage start processing.
    /// </summary>
    private void ResetLastRequest()
    {
        urlsQueue = new List<UrlRequest>();
        currentUrl = null;
        currentCallback = null;
        currentFailedCallback = null;
    }

    /// <summary>
    /// Appends the request and starts the processor only when nothing is downloading. While a
    /// download runs, currentUrl stays set, so the running loop picks the new request up and no
    /// second processor starts.
    /// </summary>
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

    /// <summary>
    /// Takes requests from the front one at a time and waits for each WWW download. On success it
    /// calls the image callback with the texture and URL; on error it calls the failure callback
    /// only if one was given. Once the queue is empty, it resets to idle.
    /// </summary>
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

    /// <summary>
    /// With no saved realm the result is None. A FACEBOOK realm counts as Facebook only if its
    /// token is saved; every other case, including a FACEBOOK realm without a token, is Guest.
    /// </summary>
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
        return realm == create_session.realm_enum.FACEBOOK;
    }

    /// <summary>
    /// Fills the login data with the realm and its saved token: for FACEBOOK the token or an empty
    /// string, otherwise the guest token or the device user id. It saves the realm, then creates a
    /// session on the open connection, or opens a new connection if there is none.
    /// </summary>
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
            LoginToServer(); // a new connection, its last one's lost state (exceptionCatched) cleared
    }

    /// <summary>
    /// Sets the static flag and cancels any pending session-state timeout right away.
    /// </summary>
    public void DisableConnectionTimeout()
    {
        disableServerConnectionTimeout = true;
        StopSessionStateCheck();
    }

    public void EnableConnectionTimeout()
    {
        disableServerConnectionTimeout = false;
    }

    /// <summary>
    /// Cancels any earlier check first, so only one session-state timeout is running at a time.
    /// </summary>
    private void StartSessionStateCheck()
    {
        StopSessionStateCheck();
        watingForSessionState_coroutine = StartCoroutine(SessionStateCheck());
    }

    /// <summary>
    /// After the timeout, clears its own handle before checking, so a later StopSessionStateCheck
    /// doesn't try to stop a coroutine that has already finished.
    /// </summary>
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

    /// <summary>
    /// Cancels both the session-state timeout and the matchmaking wait coroutine, if either is
    /// running.
    /// </summary>
    public void ForceStopStateChecks()
    {
        StopSessionStateCheck();
        if (watingForMatching_coroutine != null)
        {
            StopCoroutine(watingForMatching_coroutine);
            watingForMatching_coroutine = null;
        }
    }

    /// <summary>
    /// Runs after the reader thread has finished. It clears the thread handle and restores
    /// threadLooping so StartServer can create a new thread; if the state is still Connecting and
    /// no logout is in progress, it reconnects at once.
    /// </summary>
    private void OnThreadEnded()
    {
        networkThread = null;
        connectedToServer = false;
        threadLooping = true;
        if (CurrentState == ClientState.Connecting && !isLoggingOut)
            StartServer();
    }

    /// <summary>
    /// Counts down with scaled frame time. On the frame it reaches zero, and only if no timeout has
    /// been recorded, it stops the timer and sends one Timeout end-turn. For example, 0.05 s left
    /// and a 0.1 s frame give -0.05, which sends it.
    /// </summary>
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

    /// <summary>
    /// Returns the timer to its inactive values (-1), which UpdateTurnTimer's guard treats as
    /// nothing to count.
    /// </summary>
    private void EndTurnTimer()
    {
        turnTimerActive = false;
        turnTimer = -1f;
        fakeTurnTimer = -1f;
    }

    /// <summary>
    /// Setting isTimeoutExpired stops UpdateTurnTimer from sending its own Timeout afterwards. The
    /// side whose shots timed out is taken from the player's role when the message is handled: as
    /// Attacker it is the player, otherwise the opponent.
    /// </summary>
    private void TurnTimeoutReceived(turn_timeout data)
    {
        isTimeoutExpired = true;
        if (GameManager.Instance.PlayerAttackerDefenderRole == GameManager.AttackerDefenderRoleType.Attacker)
            shotsTimeoutArrivedPlayer = true;
        else
            shotsTimeoutArrivedOpponent = true;
        EndTurnTimer();
    }

    /// <summary>
    /// Opens the extra-time window unless one message was flagged to be skipped.
    /// </summary>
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

    /// <summary>
    /// Closes the extra-time window, clears the time-out flag and starts a new turn timer for the
    /// extra-time turn.
    /// </summary>
    private void TriggerInnerExtraTime(double startTime)
    {
        extraTimeWindow = false;
        isInExtraTime = true;
        isTimeOut = false;
        StartTurnTimer();
        // The player waiting to shoot gets its inputs back, which the extra time's window took (a shot in flight gets them as it ends).
        GameplayManager.StateData state = Manager<GameplayManager>.Get().GetStateData();
        if (!state.ballPhysics.physicsEnabled)
            state.playerInputs.EnableInputs();
    }

    /// <summary>
    /// Marks the match as out of time and waiting for results, and stops the turn timer.
    /// </summary>
    private void TimeOutReceived(time_out data)
    {
        isTimeOut = true;
        waitingForResults = true;
        EndTurnTimer();
    }

    /// <summary>
    /// avoidFakeServer is true, so the quit goes to the real server connection even in bot mode.
    /// The match flags change whether or not SendRequest actually wrote anything.
    /// </summary>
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

    /// <summary>
    /// Besides sending the leave request, it stops the matchmaking wait, resets its timer to -1,
    /// clears the match flag and sets the state to Offgame. It changes page only when goToPage is
    /// true.
    /// </summary>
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

    /// <summary>
    /// Sends an empty decline payload and clears the local flag that a rematch was requested.
    /// </summary>
    public void DeclineRematchRequest()
    {
        req newReq = new req();
        newReq.type = req.type_enum.DECLINE_MATCH_REQUEST;
        newReq.decline_match_request_data = new decline_match_request();
        SendRequest(newReq, false, true);
        rematchNegotiationRequested = false;
    }

    /// <summary>
    /// The scorer is the opponent's id for the bot's shot and the player's own id otherwise; an
    /// empty id means nobody scored. This overload also sends the id of the target that was hit.
    /// </summary>
    public void SendShotOutcome(bool scored, bool saved, bool outOfField, bool blocked, Soccer.Targets.TargetHit targetHit, bool isBot)
    {
        shot_outcome outcome = new shot_outcome();
        outcome.type = shot_outcome.type_enum.SHOT_RESOLVED;
        outcome.scoring_player_id = scored ? (isBot ? TurnManager.Instance.OpponentId : PlayerData.Instance.userData.id) : string.Empty;
        outcome.target_id = targetHit.id;
        SendShotOutcome(outcome, isBot);
    }

    /// <summary>
    /// Same as the overload above, but the target id is -1 because no target was hit.
    /// </summary>
    public void SendShotOutcome(bool scored, bool saved, bool outOfField, bool blocked, bool isBot)
    {
        shot_outcome outcome = new shot_outcome();
        outcome.type = shot_outcome.type_enum.SHOT_RESOLVED;
        outcome.scoring_player_id = scored ? (isBot ? TurnManager.Instance.OpponentId : PlayerData.Instance.userData.id) : string.Empty;
        outcome.target_id = -1;
        SendShotOutcome(outcome, isBot);
    }

    /// <summary>
    /// Adds the latest raw RTT. avoidFakeServer stays false, so in bot mode FakeServer receives the
    /// outcome.
    /// </summary>
    private void SendShotOutcome(shot_outcome outcome, bool isBot)
    {
        req newReq = new req();
        newReq.type = req.type_enum.SHOT_OUTCOME;
        newReq.shot_outcome_data = outcome;
        newReq.rtt_data = lastRTT_Raw;
        SendRequest(newReq, isBot);
    }

    /// <summary>
    /// Converts Unity vectors with GetPBVector and sends the keeper's save result, animation,
    /// hitbox and movement, along with the raw RTT.
    /// </summary>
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

    /// <summary>
    /// Stores the server's wall layout and marks it as received; the overload without arguments
    /// then shows it.
    /// </summary>
    public void SetupWalls(Soccer.Wall.WallData data)
    {
        wallData = data;
        firstTimeWalls = false;
    }

    /// <summary>
    /// Shows the stored wall only after SetupWalls(data) has run and while a WallManager exists.
    /// </summary>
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

    /// <summary>
    /// The success flag travels in a referee_response, the same payload type as the target reply.
    /// </summary>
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

    /// <summary>
    /// avoidFakeServer is false, so in bot mode these targets go to FakeServer instead of the
    /// network.
    /// </summary>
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

    public void SendAchievementReward(int levelId)
    {
        req newReq = new req();
        newReq.type = req.type_enum.ACHIEVEMENT_REWARD;
        newReq.achievement_level_id_data = levelId;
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

    /// <summary>
    /// Same request as PurchaseProduct, but it also sends an amount and sets the test flag.
    /// </summary>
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

    /// <summary>
    /// Sends a change by delta_amount; the server's USER_INFO_UPDATE reply carries the resulting
    /// total, which UserInfoUpdated applies.
    /// </summary>
    public void UpdateUserInfo(user_info_update.type_enum updateType, int amount)
    {
        req newReq = new req();
        newReq.type = req.type_enum.UPDATE_USER_INFO;
        newReq.user_info_update_data = new user_info_update { type = updateType, delta_amount = amount };
        SendRequest(newReq, false, true);
    }

    /// <summary>
    /// Passes the product id on as a string together with the final amount; a null update is
    /// ignored.
    /// </summary>
    private void UserInfoUpdated(user_info_update data)
    {
        if (data != null)
            PlayerData.Instance.UpdateProduct(data.product_id.ToString(), data.type, data.final_amount);
    }

    /// <summary>
    /// When the data belongs to the logged-in user, it is copied field by field into PlayerData,
    /// marked as received and broadcast to the UI. Whoever it belongs to, it then goes to the user
    /// data panel if that panel is open.
    /// </summary>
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
        if (UIRoot.Instance != null && UIRoot.Instance.userDataPanel.activeSelf) // the panel shows any player, the player too (its own leaderboard row)
        {
            UIRoot.Instance.userDataPanel.GetComponent<UIUserDataPanel>().OnDataReceived(data, data.equipped_ball);
        }
    }

    /// <summary>
    /// Delivered only when the leaderboard popup is the front popup; otherwise the entries are
    /// dropped.
    /// </summary>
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

    /// <summary>
    /// Stores the whole activity snapshot and reports each online friend with true, unlike a single
    /// FRIEND_ONLINE message, which passes false.
    /// </summary>
    private void FriendsActivityReceived(friends_activity data)
    {
        FriendsActivityData = data;
        foreach (friend_online friend in data.friend_online_activity_data)
            PlayWithFriendsManager.Instance.FriendOnline(friend, true);
    }

    /// <summary>
    /// Keeps the bonus data and the native realtime at which it arrived.
    /// </summary>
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

    /// <summary>
    /// The three timed-bag requests differ only in type; each sends the slot index in
    /// timed_bag_slot_data.
    /// </summary>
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

    /// <summary>
    /// A ready bag's open result is handled like any other bag response.
    /// </summary>
    private void ReceivedOpenReadyTimedBagResponse(bag_response data)
    {
        ReceiveBagResponse(data);
    }

    // A timed bag paid open: shown on OpenBagPage as a free open's (its slot freed on leaving), its items handed to the page.
    private void ReceivedOpenWaitingTimedBagResponse(bag_response data)
    {
        TimedBag bag = Manager<TimedBagManager>.Get().currentSelectedBag;
        // Opens the bag page only if something was won, a bag is selected and MainPage is active;
        // the bag response is processed in every case.
        if (data.items_won.Count > 0 && bag != null && UIManager.Instance.ActivePageName == "MainPage")
        {
            UIOpenBagPage.FromTimedBags = true;
            UIRoot.Instance.MainPage.GetComponent<UIMainPage>().ShowOpenBagPage(bag);
        }
        ReceiveBagResponse(data);
    }

    private void ReceivedShopCardsUpdate(shop_cards data)
    {
        Manager<DealsManager>.Get().SetupDeals(data);
    }

    /// <summary>
    /// Any new-achievement response makes AchievementsManager sync with the server again.
    /// </summary>
    private void NewAchievementResponseReceived(new_achievement_result data)
    {
        AchievementsManager.Instance.AchiServerSynchReq();
    }

    /// <summary>
    /// Passes on the level id and whether collecting the reward succeeded.
    /// </summary>
    private void RewardAchievementResponseReceived(achievement_reward_result data)
    {
        AchievementsManager.Instance.RewardCollectResponse(data.achievement_level_id, data.success);
    }

    // An online shooting race's targets, as its server places them (TargetsManager.OnStartGame: SpawningLogic.ServerSide).
    private void UpdateStateReceived(List<target> data)
    {
        Manager<Soccer.Targets.TargetsManager>.Get().UpdateState(data);
    }

    // The targets of the client that spawns them, for the other (SpawningLogic.ClientSideSlave).
    private void UpdateClientStateReceived(List<target> data)
    {
        Manager<Soccer.Targets.TargetsManager>.Get().UpdateClientState(data);
    }
}
