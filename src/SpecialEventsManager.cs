/*
 * Tracks the active special event reported by the server and an optional visible event, advances
 * their timers about once a second, and looks up event and cup-type descriptions from
 * configuration. Most public queries call Initialize lazily once ConfigurationManager reports
 * dataReady, so configuration may arrive before or after SetActiveEvent, and whichever comes
 * second runs ConfigureActiveEvent. Per-event and per-cup-type RAM entries keep listener lists, so
 * a package is asked to stay in RAM while a listener holds it and is released when the last one
 * leaves. Per-player counters are kept in PlayerPrefs under keys that start with the player id.
 * Timed notices for the active event are polled every half second and queued as notifications.
 */
using System;
using System.Collections.Generic;
using GameDTO;
using System.Linq;
using SoccerNotification;
using UnityEngine;

internal class SpecialEventsManager : Manager<SpecialEventsManager> {
    /// <summary>
    /// PlayerPrefs key parts, always placed after the player id; the seen and lifes keys also end
    /// with the event id, so player "p1" and event 7 give "p1_se_seen_event_7".
    /// </summary>
    public static readonly string PP_SESSIONS_LAST_WON_CUP_KEY = "_se_sessions_won_cup";
    public static readonly string PP_SEEN_EVENTS_KEY = "_se_seen_event_";
    public static readonly string PP_EVENT_LIFES_KEY = "_se_lifes_event_";
    public ActiveEventState pendingActiveEvent = null;
    /// <summary>
    /// Seconds of TimeManager.time that must pass between two CheckUpEventNotices calls in Update.
    /// </summary>
    private float noticeCheckUpPeriod = 0.5f;
    public bool enableDebug = true;

    private Dictionary<int, SpecialEventDescription> specialEvents = null;
    /// <summary>
    /// Index from each event's myCupItemId to its description; if two events share a cup item id,
    /// the one enumerated last wins.
    /// </summary>
    private Dictionary<int, SpecialEventDescription> specialEventsByCupItemId = null;
    private Dictionary<string, CupTypeDescription> cupTypes = null;
    /// <summary>
    /// Event RAM entries keyed by event id, created on demand by GetEventRamData when a listener
    /// asks for an event.
    /// </summary>
    private Dictionary<int, SpecialEventRAMData> specialEventRamData = null;
    //Each RAMDataHolder<string> (package name) has multiple CupRAMData<string>(cup type)
    private Dictionary<string, RAMDataHolder<string, CupRAMData>> cupRamData = null;

    private ActiveEventState activeSpecialEvent = null;
    /// <summary>
    /// Starts at 0, not -1, until UnsetVisibleEvent runs, which is why HasVisibleEvent also checks
    /// visibleEvent for null.
    /// </summary>
    private int visibleEventId;
    private VisibleEventState visibleEvent = null;
    /// <summary>
    /// Replaced from ConfigurationManager on every ConfigureActiveEvent call.
    /// </summary>
    private List<EventNoticeData> eventNotices;
    private float lastNoticeCheckUp = 0f;
    /// <summary>
    /// updateTimer and visibilityTimer collect Time.deltaTime until at least one second has built
    /// up, then pass the whole amount to the state's UpdateTimers.
    /// </summary>
    private float updateTimer;
    private float visibilityTimer;
    /// <summary>
    /// These flags start true in Awake and are cleared on the first ConfigureActiveEvent, so the
    /// seen counter and the session counter change at most once in this manager's lifetime.
    /// </summary>
    private bool shouldUpdateEventSeen;
    private bool shouldUpdatesessionsFromLastCupWinning;
    private int sessionsFromLastCupWinning;

    public event EventHandler EventConfigured;

    private void Awake() {
        base.Awake();
        shouldUpdateEventSeen = true;
        shouldUpdatesessionsFromLastCupWinning = true;
    }

    /// <summary>
    /// Stores the configuration, builds the cup item index and requests the referenced bundles. It
    /// then settles any active event that was set before configuration arrived: the event is
    /// configured if its id is known and dropped otherwise. The RAM dictionaries are kept across
    /// repeated calls, so registered listeners are not lost.
    /// </summary>
    public void Initialize(Dictionary<int, SpecialEventDescription> specialEvents, Dictionary<string, CupTypeDescription> cupTypes) {
        this.specialEvents = specialEvents;
        this.cupTypes = cupTypes;
        specialEventsByCupItemId = new Dictionary<int, SpecialEventDescription>();
        foreach (KeyValuePair<int, SpecialEventDescription> keyValuePair in specialEvents) {
            specialEventsByCupItemId[keyValuePair.Value.myCupItemId] = keyValuePair.Value;
        }
        RequestAssetBundles();
        //Fulfill the event data
        if (activeSpecialEvent != null) {
            if (specialEvents.ContainsKey(activeSpecialEvent.thisEventId)) {
                ConfigureActiveEvent();
            } else {
                activeSpecialEvent = null;
            }
        }
    }

    private void RequestAssetBundles() {
        //Initialize dictionaries
        if (specialEventRamData == null) {
            specialEventRamData = new Dictionary<int, SpecialEventRAMData>();
        }
        if (cupRamData == null) {
            cupRamData = new Dictionary<string, RAMDataHolder<string, CupRAMData>>();
        }

        // InsertIfNotPresent collects each package name once, so events and cup types that share a
        // package produce a single request.
        List<string> requestedBundles = new List<string>();
        foreach (KeyValuePair<int, SpecialEventDescription> pair in specialEvents) {
            if (!String.IsNullOrEmpty(pair.Value.assetBundlePackageName)) {
                requestedBundles.InsertIfNotPresent(pair.Value.assetBundlePackageName);
            }
        }
        foreach (KeyValuePair<string, CupTypeDescription> pair in cupTypes) {
            if (!String.IsNullOrEmpty(pair.Value.assetBundlePackageName)) {
                requestedBundles.InsertIfNotPresent(pair.Value.assetBundlePackageName);
            }
        }
        // With no packages to load, the download manager is told there are no new requests instead
        // of being sent an empty list.
        if (requestedBundles.Count > 0) {
            SpecialEventsDownloadsManager.Get().LoadRequest(requestedBundles);
        } else {
            SpecialEventsDownloadsManager.Get().SetNoNewRequests();
        }
    }

    public void UnsetActiveEvent() {
        activeSpecialEvent = null;
    }

    /// <summary>
    /// Replaces the active state with a new one and resets the tick accumulator. If configuration
    /// is ready but not parsed yet, Initialize does the configuring; if it is not ready, the event
    /// stays unconfigured until a later lazy Initialize. An unknown event id leaves thisEvent
    /// unset.
    /// </summary>
    public void SetActiveEvent(int eventId, bool isPlaying, int stageId, uint lifesRemaining,
                               float secsToComingSoon, float secsToStart, float secsToEnd, float secsToEndSession, float secsToUIEnd, float secsToLastContinue,
                               bool freeTicketAvalable, List<int> allowedTierIds, int customFee, int customPrize,
                               int maxStageReached, int lastStageReached, int attemptCount, List<int> rewardCollectedCounters, int playerStartLevel) {
        activeSpecialEvent = new ActiveEventState(eventId, isPlaying, stageId, lifesRemaining, secsToComingSoon, secsToStart, secsToEnd, secsToEndSession, secsToUIEnd, secsToLastContinue,
                                                  freeTicketAvalable, allowedTierIds, customFee, customPrize, maxStageReached, lastStageReached, attemptCount, rewardCollectedCounters, playerStartLevel);
        updateTimer = 0f;
        if (specialEvents == null && ConfigurationManager.Instance.dataReady) {
            Initialize(ConfigurationManager.Instance.GetParsedSpecialEventsData(), ConfigurationManager.Instance.GetParsedCupTypesData());
        } else if (specialEvents != null && specialEvents.ContainsKey(eventId)) {
            ConfigureActiveEvent();
        }
    }

    /// <summary>
    /// Refreshes the existing active state in place, so SetActiveEvent must have run first, since
    /// activeSpecialEvent is used without a null check. Unlike SetActiveEvent, it neither reruns
    /// ConfigureActiveEvent nor resets updateTimer.
    /// </summary>
    public void UpdateActiveEvent(bool isPlaying, int stageId, uint lifesRemaining,
                                  float secsToComingSoon, float secsToStart, float secsToEnd, float secsToEndSession, float secsToUIEnd, float secsToLastContinue,
                                  bool freeTicketAvalable, List<int> allowedTierIds, int customFee, int customPrize,
                                  int maxStageReached, int lastStageReached, int attemptCount, List<int> rewardCollectedCounters, int playerStartLevel) {
        if (specialEvents == null && ConfigurationManager.Instance.dataReady) {
            Initialize(ConfigurationManager.Instance.GetParsedSpecialEventsData(), ConfigurationManager.Instance.GetParsedCupTypesData());
        }
        activeSpecialEvent.SetData(isPlaying, stageId, lifesRemaining, freeTicketAvalable, allowedTierIds, customFee, customPrize,
                                   maxStageReached, lastStageReached, attemptCount, rewardCollectedCounters, playerStartLevel);
        activeSpecialEvent.SetTimers(secsToComingSoon, secsToStart, secsToEnd, secsToEndSession, secsToUIEnd, secsToLastContinue);
    }

    /// <summary>
    /// set the amount of times [seen]
    /// </summary>
    public void SetEventSeen(int eventId, int value) {
        string playerId = PlayerData.Instance.userData.id;
        // The count is kept per player and per event.
        string ppKey = playerId + PP_SEEN_EVENTS_KEY + eventId;
        PlayerPrefs.SetInt(ppKey, value);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// add one to the amount of times [seen]
    /// </summary>
    public void AddEventSeen(int eventId) {
        string playerId = PlayerData.Instance.userData.id;
        string ppKey = playerId + PP_SEEN_EVENTS_KEY + eventId;
        // A missing key reads as 0, so the first call stores 1.
        PlayerPrefs.SetInt(ppKey, PlayerPrefs.GetInt(ppKey) + 1);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// 0 = never showed, 1+ = showed X times
    /// </summary>
    public int GetEventSeen(int eventId) {
        string playerId = PlayerData.Instance.userData.id;
        string ppKey = playerId + PP_SEEN_EVENTS_KEY + eventId;
        return PlayerPrefs.GetInt(ppKey);
    }

    /// <summary>
    /// Saves the current lives only while the event is ongoing; ShouldShowRetryPopup later compares
    /// against this saved value.
    /// </summary>
    public void SaveRemainingLifes() {
        if (activeSpecialEvent == null || !activeSpecialEvent.IsInOngoingState()) {
            return;
        }
        string key = PlayerData.Instance.userData.id + PP_EVENT_LIFES_KEY + activeSpecialEvent.thisEventId;
        PlayerPrefs.SetInt(key, (int) activeSpecialEvent.currentProgress.lifesRemaining);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Returns true when the saved lives were positive and the current lives are zero, for an
    /// ongoing event that is not being played and has no custom enter page. For example, saved 2
    /// and current 0 clears the saved value and returns true; the next call reads 0 and returns
    /// false.
    /// </summary>
    public bool ShouldShowRetryPopup() {
        if (activeSpecialEvent == null || !activeSpecialEvent.IsInOngoingState() || activeSpecialEvent.IsPlaying()) {
            return false;
        }
        // An event with a custom enter page name does not get the generic retry popup.
        if (!string.IsNullOrEmpty(Manager<CustomViewManager>.Get().GetSpecialEventEnterPageName(activeSpecialEvent.thisEvent.customEventTag))) {
            return false;
        }
        string key = PlayerData.Instance.userData.id + PP_EVENT_LIFES_KEY + activeSpecialEvent.thisEventId;
        int saveLifes = PlayerPrefs.GetInt(key, 0);
        if (saveLifes > 0 && activeSpecialEvent.currentProgress.lifesRemaining <= 0) {
            // Clearing the saved lives makes the popup fire only once for each time the lives run
            // out.
            PlayerPrefs.SetInt(key, 0);
            PlayerPrefs.Save();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Does not initialize lazily, so this returns null until Initialize has run.
    /// </summary>
    public Dictionary<int, SpecialEventDescription> GetAllEvents() {
        return specialEvents;
    }

    public void SetCupReward(List<BagsProduct> reward) {
        if (specialEvents != null && activeSpecialEvent != null) {
            activeSpecialEvent.SetCupReward(reward);
        }
    }

    /// <summary>
    /// Initializes lazily when it can, then is true only for a visible active event;
    /// GetActiveEvent(true) also returns a hidden one.
    /// </summary>
    public bool HasActiveEvent() {
        if (specialEvents == null && ConfigurationManager.Instance.dataReady) {
            Initialize(ConfigurationManager.Instance.GetParsedSpecialEventsData(), ConfigurationManager.Instance.GetParsedCupTypesData());
        }
        return activeSpecialEvent != null && activeSpecialEvent.IsVisible();
    }
    public ActiveEventState GetActiveEvent(bool includeNonVisible = false) {
        if (specialEvents == null && ConfigurationManager.Instance.dataReady) {
            Initialize(ConfigurationManager.Instance.GetParsedSpecialEventsData(), ConfigurationManager.Instance.GetParsedCupTypesData());
        }
        if (activeSpecialEvent != null && (includeNonVisible || activeSpecialEvent.IsVisible())) {
            return activeSpecialEvent;
        }
        return null;
    }

    /// <summary>
    /// thisEvent is null when configuration is not loaded or the id is unknown; the visibility tick
    /// accumulator starts again from zero.
    /// </summary>
    public void SetVisibleEvent(int id, long secs) {
        visibleEventId = id;
        visibleEvent = new VisibleEventState(id, secs);
        visibleEvent.thisEvent = GetEvent(id);
        visibilityTimer = 0f;
    }
    public void UnsetVisibleEvent() {
        visibleEvent = null;
        // -1 is the value HasVisibleEvent treats as no visible event.
        visibleEventId = -1;
    }
    public bool HasVisibleEvent() {
        return visibleEventId != -1 && visibleEvent != null;
    }
    public VisibleEventState GetVisibleEvent() {
        return visibleEvent;
    }

    public SpecialEventDescription GetEvent(int id) {
        if (specialEvents == null && ConfigurationManager.Instance.dataReady) {
            Initialize(ConfigurationManager.Instance.GetParsedSpecialEventsData(), ConfigurationManager.Instance.GetParsedCupTypesData());
        }
        if (specialEvents != null && specialEvents.ContainsKey(id)) {
            return specialEvents[id];
        }
        return null;
    }

    /// <summary>
    /// Only a visible active event counts; a hidden one gives false even when the id matches.
    /// </summary>
    public bool IsEventActive(int id) {
        if (specialEvents == null && ConfigurationManager.Instance.dataReady) {
            Initialize(ConfigurationManager.Instance.GetParsedSpecialEventsData(), ConfigurationManager.Instance.GetParsedCupTypesData());
        }

        if (activeSpecialEvent != null && activeSpecialEvent.IsVisible()) {
            return activeSpecialEvent.thisEventId == id;
        }
        return false;
    }

    /// <summary>
    /// specialEvent is dereferenced whenever a visible event is active, so it must not be null
    /// then.
    /// </summary>
    public bool IsEventActive(SpecialEventDescription specialEvent) {
        if (specialEvents == null && ConfigurationManager.Instance.dataReady) {
            Initialize(ConfigurationManager.Instance.GetParsedSpecialEventsData(), ConfigurationManager.Instance.GetParsedCupTypesData());
        }

        if (activeSpecialEvent != null && activeSpecialEvent.IsVisible()) {
            return activeSpecialEvent.thisEventId == specialEvent.id;
        }
        return false;
    }

    /// <summary>
    /// Needs the index built by Initialize; unlike the other lookups, it does not initialize
    /// lazily.
    /// </summary>
    public SpecialEventDescription GetEventFromCupItemId(int cupItemId) {
        if (specialEventsByCupItemId.ContainsKey(cupItemId)) {
            return specialEventsByCupItemId[cupItemId];
        }
        return null;
    }

    /// <summary>
    /// Returns null before initialization or for an unknown event; otherwise InRam with the asset,
    /// Loading, or Error. An existing entry only gains the listener. Without an entry a listener is
    /// required: it creates the entry, takes the asset straight from the download manager if the
    /// package is already in RAM, and otherwise asks for a load that arrives through
    /// OnEventRamDataLoaded. A call with no listener and no entry gives Error, so a poller such as
    /// CheckUpEventNotices only sees InRam after some listener has registered.
    /// </summary>
    public RamDataResponse<SpecialEventDataSO> GetEventRamData(int eventId, ISpecialEventStateListener listener = null) {
        if (specialEvents == null && ConfigurationManager.Instance.dataReady) {
            Initialize(ConfigurationManager.Instance.GetParsedSpecialEventsData(), ConfigurationManager.Instance.GetParsedCupTypesData());
        }

        if (specialEvents == null || !specialEvents.ContainsKey(eventId) || specialEventRamData == null) {
            return null;
        }
        if (specialEventRamData.ContainsKey(eventId)) {
            if (listener != null) {
                specialEventRamData[eventId].AddListenerIfNotPresent(listener);
            }
            if (specialEventRamData[eventId].scriptableObject != null) {
                return new RamDataResponse<SpecialEventDataSO>(RamDataResponse<SpecialEventDataSO>.DataState.InRam, specialEventRamData[eventId].scriptableObject);
            } else {
                // The entry exists but its package has not delivered the asset yet.
                return new RamDataResponse<SpecialEventDataSO>(RamDataResponse<SpecialEventDataSO>.DataState.Loading);
            }
        } else if (listener != null) {
            string packageName = specialEvents[eventId].assetBundlePackageName;
            specialEventRamData[eventId] = new SpecialEventRAMData(packageName, eventId, listener);
            //Check if is requested and available in RAM
            if (SpecialEventsDownloadsManager.Get().GetIsRequestInRam(packageName)) {
                UnityEngine.Object[] loadedAssets = SpecialEventsDownloadsManager.Get().GetRequestLoadedAssets(packageName);
                if (loadedAssets != null) {
                    for (int i = 0; i < loadedAssets.Length; i++) {
                        // The first SpecialEventDataSO found in the package becomes this event's
                        // data.
                        SpecialEventDataSO specialEventAsset = loadedAssets[i] as SpecialEventDataSO;
                        if (specialEventAsset != null) {
                            specialEventRamData[eventId].scriptableObject = specialEventAsset;
                            return new RamDataResponse<SpecialEventDataSO>(RamDataResponse<SpecialEventDataSO>.DataState.InRam, specialEventRamData[eventId].scriptableObject);
                        }
                    }
                }
            }
            //If is not, request it
            SpecialEventsDownloadsManager.Get().SetRequestLoadInRam(packageName, true);
            return new RamDataResponse<SpecialEventDataSO>(RamDataResponse<SpecialEventDataSO>.DataState.Loading);
        } else {
            return new RamDataResponse<SpecialEventDataSO>(RamDataResponse<SpecialEventDataSO>.DataState.Error);
        }
    }

    /// <summary>
    /// Several events can share one package, so every entry whose package name matches gets the
    /// asset, and its listeners are called from last to first.
    /// </summary>
    public void OnEventRamDataLoaded(string packageName, SpecialEventDataSO scriptableObject) {
        foreach (KeyValuePair<int, SpecialEventRAMData> pair in specialEventRamData) {
            if (pair.Value.packageName != null && pair.Value.packageName.Equals(packageName)) {
                pair.Value.scriptableObject = scriptableObject;
                List<ISpecialEventStateListener> listeners = pair.Value.GetAllListeners();
                for (int i = listeners.Count - 1; i >= 0; i--) {
                    listeners[i].OnEventRamDataLoaded(pair.Value.eventId, scriptableObject);
                }
            }
        }
    }

    /// <summary>
    /// If the listener is the entry's only one, the entry is removed, and the package is released
    /// from RAM once no other event entry uses it; otherwise only the listener is removed. For
    /// example, if events 3 and 4 share package P, removing 3's last listener keeps P loaded
    /// because 4's entry remains.
    /// </summary>
    public void RemoveEventRamData(int eventId, ISpecialEventStateListener listener) {
        if (specialEvents == null && ConfigurationManager.Instance.dataReady) {
            Initialize(ConfigurationManager.Instance.GetParsedSpecialEventsData(), ConfigurationManager.Instance.GetParsedCupTypesData());
        }

        if (specialEvents == null || !specialEvents.ContainsKey(eventId) || specialEventRamData == null) {
            return;
        }
        if (specialEventRamData.ContainsKey(eventId)) {
            if (specialEventRamData[eventId].HasThisOnlyListener(listener)) {
                string packageName = specialEventRamData[eventId].packageName;
                specialEventRamData.Remove(eventId);
                //Check if. after removing, there is any remaining RAMData corresponding with that package
                int remaining = 0;
                foreach (KeyValuePair<int, SpecialEventRAMData> pair in specialEventRamData) {
                    if (pair.Value.packageName != null && pair.Value.packageName.Equals(packageName)) {
                        remaining++;
                    }
                }
                //If there are none, we request to remove it from RAM
                if (remaining == 0) {
                    SpecialEventsDownloadsManager.Get().SetRequestLoadInRam(packageName, false);
                }
            } else {
                specialEventRamData[eventId].RemoveListener(listener);
            }
        }
    }

    /// <summary>
    /// Cup data is stored in two levels, package name then cup type, and a whole package is marked
    /// loaded at once. Returns null when the event is unknown or its cup type has no description;
    /// otherwise the result works like GetEventRamData.
    /// </summary>
    public RamDataResponse<SpecialEventCupSO> GetCupRamData(int eventId, ISpecialEventStateListener listener = null) {
        if (specialEvents == null && ConfigurationManager.Instance.dataReady) {
            Initialize(ConfigurationManager.Instance.GetParsedSpecialEventsData(), ConfigurationManager.Instance.GetParsedCupTypesData());
        }

        if (specialEvents == null || !specialEvents.ContainsKey(eventId) || cupRamData == null) {
            return null;
        }
        string cupType = specialEvents[eventId].cupTypeName;
        if (!cupTypes.ContainsKey(cupType)) {
            return null;
        }
        string packageName = cupTypes[cupType].assetBundlePackageName;
        if (cupRamData.ContainsKey(packageName)) {
            if (cupRamData[packageName].ramDataValues.ContainsKey(cupType)) {
                if (listener != null) {
                    cupRamData[packageName].ramDataValues[cupType].AddListenerIfNotPresent(listener);
                }
            } else if (listener != null) {
                cupRamData[packageName].ramDataValues.Add(cupType, new CupRAMData(packageName, listener));
            }
            // isLoaded belongs to the package; the cup type's own entry supplies the asset, which
            // stays null if the package held no cup of that type.
            if (cupRamData[packageName].isLoaded) {
                return new RamDataResponse<SpecialEventCupSO>(RamDataResponse<SpecialEventCupSO>.DataState.InRam, cupRamData[packageName].ramDataValues[cupType].scriptableObject);
            } else {
                return new RamDataResponse<SpecialEventCupSO>(RamDataResponse<SpecialEventCupSO>.DataState.Loading);
            }
        } else if (listener != null) {
            // A new package holder starts with only this cup type registered.
            RAMDataHolder<string, CupRAMData> holder = new RAMDataHolder<string, CupRAMData>(false);
            holder.ramDataValues.Add(cupType, new CupRAMData(packageName, listener));
            
            cupRamData.Add(packageName, holder);
            //Check if is requested and available in RAM
            if (SpecialEventsDownloadsManager.Get().GetIsRequestInRam(packageName)) {
                UnityEngine.Object[] loadedAssets = SpecialEventsDownloadsManager.Get().GetRequestLoadedAssets(packageName);
                if (loadedAssets != null) {
                    // Every cup asset in the package is gathered, and cup types no one asked for
                    // are still stored without a listener so that later requests find them.
                    List<SpecialEventCupSO> cupsData = new List<SpecialEventCupSO>();
                    for (int i = 0; i < loadedAssets.Length; i++) {
                        SpecialEventCupSO cupData = loadedAssets[i] as SpecialEventCupSO;
                        if (cupData != null) {
                            cupsData.Add(cupData);
                        }
                    }
                    // A package with no cup assets falls through to the load request and returns
                    // Loading.
                    if (cupsData.Count > 0) {
                        cupRamData[packageName].isLoaded = true;
                        for (int i = 0; i < cupsData.Count; i++) { //Assign loaded cups data to their corresponding listeners
                            if (cupRamData[packageName].ramDataValues.ContainsKey(cupsData[i].CupType)) {
                                cupRamData[packageName].ramDataValues[cupsData[i].CupType].scriptableObject = cupsData[i];
                            } else {
                                cupRamData[packageName].ramDataValues.Add(cupsData[i].CupType, new CupRAMData(packageName, null, cupsData[i]));
                            }
                        }
                        if (cupRamData[packageName].ramDataValues.ContainsKey(cupType)) {
                            return new RamDataResponse<SpecialEventCupSO>(RamDataResponse<SpecialEventCupSO>.DataState.InRam, cupRamData[packageName].ramDataValues[cupType].scriptableObject);
                        }
                    }
                }
            }
            //If is not, request it
            SpecialEventsDownloadsManager.Get().SetRequestLoadInRam(packageName, true);
            return new RamDataResponse<SpecialEventCupSO>(RamDataResponse<SpecialEventCupSO>.DataState.Loading);
        } else {
            return new RamDataResponse<SpecialEventCupSO>(RamDataResponse<SpecialEventCupSO>.DataState.Error);
        }
    }

    /// <summary>
    /// Packages that no one registered for are ignored. Otherwise the package is marked loaded,
    /// each matching cup type gets its asset and notifies its listeners, and unrequested cup types
    /// are stored without listeners.
    /// </summary>
    public void OnCupRamDataLoaded(string packageName, List<SpecialEventCupSO> scriptableObjects) {
        if (cupRamData.ContainsKey(packageName)) {
            cupRamData[packageName].isLoaded = true;
            for (int i = 0; i < scriptableObjects.Count; i++) { //Assign loaded cups data to their corresponding listeners
                if (cupRamData[packageName].ramDataValues.ContainsKey(scriptableObjects[i].CupType)) {
                    cupRamData[packageName].ramDataValues[scriptableObjects[i].CupType].scriptableObject = scriptableObjects[i];
                    List<ISpecialEventStateListener> listeners = cupRamData[packageName].ramDataValues[scriptableObjects[i].CupType].GetAllListeners();
                    for (int j = 0; j < listeners.Count; j++) {
                        listeners[j].OnCupRamDataLoaded(scriptableObjects[i]);
                    }
                } else {
                    cupRamData[packageName].ramDataValues.Add(scriptableObjects[i].CupType, new CupRAMData(packageName, null, scriptableObjects[i]));
                }
            }
        }
    }

    /// <summary>
    /// Removes the listener from every cup type in the event's package, not only the event's own
    /// cup type. The package and its RAM request are dropped only when no cup type has listeners
    /// left, which can also happen with the default null listener.
    /// </summary>
    public void RemoveCupRamData(int eventId, ISpecialEventStateListener listener = null) {
        if (specialEvents == null && ConfigurationManager.Instance.dataReady) {
            Initialize(ConfigurationManager.Instance.GetParsedSpecialEventsData(), ConfigurationManager.Instance.GetParsedCupTypesData());
        }

        if (specialEvents == null || !specialEvents.ContainsKey(eventId) || cupRamData == null) {
            return;
        }
        string cupType = specialEvents[eventId].cupTypeName;
        if (!cupTypes.ContainsKey(cupType)) {
            return;
        }
        string packageName = cupTypes[cupType].assetBundlePackageName;
        if (cupRamData.ContainsKey(packageName)) {
            bool removeAssetBundle = true;
            foreach (KeyValuePair<string, CupRAMData> pair in cupRamData[packageName].ramDataValues) {
                pair.Value.RemoveListener(listener);
                if (pair.Value.GetAllListeners().Count > 0) {
                    removeAssetBundle = false;
                }
            }
            if (removeAssetBundle) {
                cupRamData.Remove(packageName);
                SpecialEventsDownloadsManager.Get().SetRequestLoadInRam(packageName, false);
            }
        }
    }

    /// <summary>
    /// In-memory value, loaded from PlayerPrefs only during the first ConfigureActiveEvent, so it
    /// reads 0 before that.
    /// </summary>
    public int GetSessionsFromLastCupWinning() {
        return sessionsFromLastCupWinning;
    }

    /// <summary>
    /// Updates both the field and the stored PlayerPrefs value.
    /// </summary>
    public void SetSessionsFromLastCupWinning(int value) {
        sessionsFromLastCupWinning = value;
        PlayerPrefs.SetInt(PlayerData.Instance.userData.id + PP_SESSIONS_LAST_WON_CUP_KEY, sessionsFromLastCupWinning);
        PlayerPrefs.Save();
    }

    //Update event data on receive from server
    private void ConfigureActiveEvent() {
        // Callers make sure activeSpecialEvent is not null and that its id is in specialEvents
        // before this runs.
        activeSpecialEvent.thisEvent = specialEvents[activeSpecialEvent.thisEventId];
        activeSpecialEvent.IsEndless = activeSpecialEvent.thisEvent.isEndless;
        // Records completion as it stands in the server data at configuration time.
        activeSpecialEvent.wasCompletedInLastSession = activeSpecialEvent.IsCompleted();

        //Seen
        if (shouldUpdateEventSeen) {
            // The flag is cleared before the ongoing check, so if the first configuration is not
            // ongoing, no view is counted for the rest of this lifetime.
            shouldUpdateEventSeen = false;
            if (activeSpecialEvent.IsInOngoingState()) {
                AddEventSeen(activeSpecialEvent.thisEventId);
            }
        }
        //Sessions from last cup won
        if (shouldUpdatesessionsFromLastCupWinning) {
            shouldUpdatesessionsFromLastCupWinning = false;
            // For example, a stored 3 becomes 4 on the first configuration after startup; later
            // configurations leave it as it is.
            sessionsFromLastCupWinning = PlayerPrefs.GetInt(PlayerData.Instance.userData.id + PP_SESSIONS_LAST_WON_CUP_KEY, 0);
            sessionsFromLastCupWinning++;
            PlayerPrefs.SetInt(PlayerData.Instance.userData.id + PP_SESSIONS_LAST_WON_CUP_KEY, sessionsFromLastCupWinning);
            PlayerPrefs.Save();
        }

        eventNotices = ConfigurationManager.Instance.GetSpecialEventsNotices(activeSpecialEvent.thisEventId);

        if (EventConfigured != null) {
            // Raised with null event arguments.
            EventConfigured(this, null);
        }
    }

    private void CheckUpEventNotices() {
        // The check time is stamped first, so Update waits another period even when there are no
        // notices.
        lastNoticeCheckUp = TimeManager.time;
        if (eventNotices == null || eventNotices.Count == 0) {
            return;
        }
        // Seconds left until the UI end, read once for all notices.
        float timeToBeCheckedUp = activeSpecialEvent.secsToUIEnd;
        foreach (var notice in eventNotices) {
            if (notice.shown) {
                continue;
            }

            // Ignore unless the active event is in ongoing state
            if (!Manager<SpecialEventsManager>.Get().activeSpecialEvent.IsInOngoingState()) {
                continue;
            }

            // When to show message?
            EventNoticeTimeAnchor timeAnchor = notice.timeAnchor;
            switch (timeAnchor) {
            case EventNoticeTimeAnchor.BeforeEnd: // Before the event is over, period includes the countdown
                // Fires inside a 5-second window just before the threshold: with timeQuantity 60,
                // it triggers while secsToUIEnd is above 55 and below 60. If the window passes
                // between checks, the notice stays unshown.
                if (timeToBeCheckedUp < notice.timeQuantity && timeToBeCheckedUp + 5f > notice.timeQuantity) {
                    // A notice that fails the level or page check is still marked shown, so it is
                    // not retried.
                    if (notice.canBeShown) {
                        var specialEventData = GetEventRamData(activeSpecialEvent.thisEventId, null);
                        // break leaves shown false while the event art is not in RAM, so the
                        // notice is tried again at the next check inside the window.
                        if (specialEventData.dataState != RamDataResponse<SpecialEventDataSO>.DataState.InRam) {
                            break;
                        }

                        NotificationsManager.Instance.EnqueueNotification(new SpecialEventNotifData(notice.titleId, notice.descriptionId, specialEventData.data.Logo, 0, -1));
                    }
                    notice.shown = true;
                }

                break;

            // Other anchors are not handled and never show.
            default:
                continue;
            }
        }
    }

    /// <summary>
    /// Timers move forward by the whole accumulated delta once it reaches a second, so no time is
    /// lost; frames that add up to 1.02 s pass 1.02 to UpdateTimers. Notice checks run on
    /// TimeManager.time instead.
    /// </summary>
    private void Update() {
        if (activeSpecialEvent != null) {
            updateTimer += Time.deltaTime;
            if (updateTimer >= 1f) {
                activeSpecialEvent.UpdateTimers(updateTimer);
                updateTimer = 0f;
            }
            if (TimeManager.time - lastNoticeCheckUp > noticeCheckUpPeriod) {
                CheckUpEventNotices();
            }
        }
        if (visibleEvent != null) {
            visibilityTimer += Time.deltaTime;
            if (visibilityTimer >= 1f) {
                visibleEvent.UpdateTimers(visibilityTimer);
                visibilityTimer = 0f;
            }
        }
    }

    /// <summary>
    /// Result of a RAM lookup; data is filled only with InRam, while Loading and Error carry
    /// default(T).
    /// </summary>
    public class RamDataResponse<T> {
        public DataState dataState;
        public T data;

        public RamDataResponse(DataState dataState, T data = default(T)) {
            this.dataState = dataState;
            this.data = data;
        }

        public enum DataState {
            Error, Loading, InRam
        }
    }
}
