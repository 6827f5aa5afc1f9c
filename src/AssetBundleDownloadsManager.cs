/*
 * Moves named asset bundle packs from the network or the disk cache into memory through
 * AssetBundleManager2, one step per frame. Each pack is tracked by an AssetBundlePackState that
 * can be found both by its list position and by its name. Callers register packs with LoadRequest,
 * rank them with SetRequestsPriority and subscribe IListener objects, which are notified in
 * priority order as each pack starts and ends a download, a cache load or a RAM load. Update first
 * waits for the manifest, with a timeout and an offline retry, and then advances at most one
 * in-flight operation per stage, preferring RAM loads over cache loads over downloads. Download
 * errors add points to a pack until it is excluded, and the manager's coarse state is announced
 * through OnDownloadStateChanged, while listener content updates wait for the next UI page change
 * unless immediate mode is on.
 */
using UnityEngine;
using System.Collections.Generic;
using AssetBundles2;
/// <summary>
/// Abstract base. Subclasses can override GetManifestName and the virtual Initialize and Finalize
/// notification hooks, which by default forward to every listener.
/// </summary>
public abstract class AssetBundleDownloadsManager : MonoBehaviour
{
    [HideInInspector]
    public bool EnableAssetBundles = true;
    [HideInInspector]
    public bool CanInitializeManager = true;
    [HideInInspector]
    public bool SynchDownloadedBundlesIdsWithServer = true;

    /// <summary>
    /// Static, so it is shared by every manager instance. It starts true, so Update does no bundle
    /// work until ResumeAssetBundles is called; attaching to the UI manager still happens while
    /// paused.
    /// </summary>
    protected static bool pause = true;
	/// <summary>
	/// Filled by GetManifestName on first use; null means it has not been computed yet.
	/// </summary>
	protected string _kManifestName;

	/// <summary>
	/// Copy of EnableAssetBundles taken by Initialize; every runtime check reads this copy.
	/// </summary>
	protected bool enableAssetBundles;
    protected bool initialized;
	/// <summary>
	/// Non-null while a manifest initialization is in flight. Update clears it once IsDone reports
	/// true and then checks again whether the manifest is actually initialized.
	/// </summary>
	protected AssetBundleLoadManifestOperation initOp;
	/// <summary>
	/// Earliest Time.time for the next manifest initialization attempt. It is only pushed forward,
	/// by one second, when the device has no network.
	/// </summary>
	protected float nextInitTime;
	/// <summary>
	/// Earliest Time.time for starting another network download. It is set one second ahead after a
	/// failed download, a Downloaded pack without a bundle, or a pack missing from the manifest.
	/// </summary>
	protected float retryTime;
	
	/// <summary>
	/// Only ever set to MandatoryActivity, Background or Idle. Paused is produced by GetState and
	/// never stored here.
	/// </summary>
	protected DownloadManagerState myState;
	/// <summary>
	/// Kept sorted by ascending IListener.GetPriority by Subscribe, so every notification loop
	/// visits lower values first.
	/// </summary>
	protected List<IListener> allListeners;

    /// <summary>
    /// Time.time origin for the manifest initialization timeout. It starts at zero and is reset by
    /// InvalidateManifest.
    /// </summary>
    protected float lastManifestInitializationAttemptStartTime;
    /// <summary>
    /// Set on every frame the manifest is not ready. The first frame after the manifest becomes
    /// ready then settles in-flight operations and refreshes cache status against it.
    /// </summary>
    private bool firstAfterManifestInitialization;

	/// <summary>
	/// Set once the manifest has not become ready within assetBundleInitializationTimeout.
	/// Afterwards Update keeps trying to initialize but no longer forces MandatoryActivity; only
	/// Initialize clears it.
	/// </summary>
	protected bool timeouted;
	/// <summary>
	/// Ensures the page-change handler is added to UIManager only once.
	/// </summary>
	protected bool attachedToUIManager;
	/// <summary>
	/// Incremented by each LoadRequest and SetNoNewRequests call that passes the enable checks,
	/// including a LoadRequest with an empty list.
	/// </summary>
	protected int requestsReceived;

	/// <summary>
	/// Set when a network download succeeds. It is passed to OnCurrentRequestsCompleted and then
	/// cleared.
	/// </summary>
	protected bool newContentDownloaded;
	/// <summary>
	/// True from a LoadRequest or SetNoNewRequests call until Update runs out of work and reports
	/// completion to listeners.
	/// </summary>
	protected bool isFulfillingRequest;
	/// <summary>
	/// Nesting counter managed by SetUpdateListenersImmediately. While it is above zero, Update
	/// applies a pending listener update in the same frame instead of waiting for a page change.
	/// </summary>
	protected int updateListenersImmediately;
	/// <summary>
	/// Set whenever listeners are told that requests completed. UpdateListeners clears it after
	/// calling OnUpdateContentAllowed.
	/// </summary>
	protected bool listenerUpdateToDoAtFirstPageChange;

	/// <summary>
	/// Packs are only ever appended, so an index stored in assetBundlePacksByName or in the packOn
	/// fields stays valid while these collections live.
	/// </summary>
	protected List<AssetBundlePackState> allAssetBundlePacks;
	protected Dictionary<string, int> assetBundlePacksByName;

	/// <summary>
	/// Index of the pack whose LoadAllAssetsAsync is running, or -1 for none. The next two fields
	/// likewise hold the single pack loading from cache and the single pack downloading.
	/// </summary>
	protected int packOnLoading;
	protected int packOnLoadingFromCache;
	protected int packOnDownloading;
	
	/// <summary>
	/// Share of new foreground packs that is done, written by ComputeMandatoryPercentage. It is set
	/// to zero while the manifest is not ready.
	/// </summary>
	protected float mandatoryDownloadPerc;
    /// <summary>
    /// Initial loadInRam value for packs created by LoadRequest.
    /// </summary>
    protected bool defaultLoadPackageInRam = true;

    /// <summary>
    /// Measured from lastManifestInitializationAttemptStartTime, and checked only while no
    /// initialization operation is in flight.
    /// </summary>
    protected float assetBundleInitializationTimeout = 20.0f; // seconds
    /// <summary>
    /// When false, Update returns right after attaching to the UI manager. It is cleared when
    /// Update finds nothing to do while Idle, and set again by any call that adds or changes
    /// requests.
    /// </summary>
    protected bool mightHaveSomethingToDo = true;

	/// <summary>
	/// Intrinsic priority of the pack most recently loaded into RAM. Update compares it with the
	/// next download's priority to detect a drop from the BackgroundPrimary tier to the
	/// BackgroundSecondary tier.
	/// </summary>
	protected PackPriority lastPackPriority;
	/// <summary>
	/// Records whether the current background batch has already moved on to packs with error
	/// points, so that this move notifies listeners only once.
	/// </summary>
	protected bool isDownloadingPackWithConsecutiveErrors;

    /// <summary>
    /// Once true, LoadRequest and SetNoNewRequests ignore calls and RecomputeState forces Idle.
    /// Initialize resets it to false.
    /// </summary>
    protected bool simulationModeActivitiesCompleted = false;

    /// <summary>
    /// Per-pack record read by the manager's selectors. It holds the lifecycle state, the priority,
    /// whether the pack should end up in RAM, its pending operations, and an error score that
    /// excludes the pack once it is high enough.
    /// </summary>
    public class AssetBundlePackState
    {
        /// <summary>
        /// Error score at which IsCompromized excludes the pack. For example ten big errors (10 x
        /// 100) or a thousand small ones reach 1000.
        /// </summary>
        private static readonly int MAX_CONSECUTIVE_ERRORS_POINTS = 1000;
        private static readonly int SMALL_ERROR_POINTS = 1;
        private static readonly int BIG_ERROR_POINTS = 100;

        public string packageName;
        /// <summary>
        /// Parsed from the name by ExtractPackageNumericId. It is -1 when no number is found, and
        /// such packs are left out of the server sync.
        /// </summary>
        public int packageNumericId;
        /// <summary>
        /// True when the pack was not in the cache when checked against the manifest. Only new
        /// foreground packs count toward the mandatory percentage.
        /// </summary>
        public bool isNew;
        public State state;
        public PackPriority intrinsicPriority;
        /// <summary>
        /// When false, the pack is never picked for cache or RAM loading, so it stops after
        /// downloading.
        /// </summary>
        public bool loadInRam;
	    /// <summary>
	    /// downloadOp and loadFromCacheOp both come from AssetBundleManager2.PreLoadAssetBundle.
	    /// The field in use tells Update which stage the pack is in.
	    /// </summary>
	    public AssetBundleDownloadOperation downloadOp;
	    public AssetBundleDownloadOperation loadFromCacheOp;
	    public AssetBundle assetBundle;
        /// <summary>
        /// Kept after loading so GetRequestLoadedAssets can return allAssets from it.
        /// </summary>
        public AssetBundleRequest loadingOp;
	    /// <summary>
	    /// Sum of error points. LoadRequest resets it to zero when the pack is requested again.
	    /// </summary>
	    public int consecutiveErrorsCounter;

	    /// <summary>
	    /// Usual path: None, Downloading, Downloaded, Loading, Loaded. A pack already on disk goes
	    /// Cached, LoadingFromCache, Downloaded and then on to Loading. DownloadError packs are
	    /// picked again for a network download.
	    /// </summary>
	    public enum State
	    {
		    None,
		    Downloading,
		    DownloadError,
		    Downloaded,
		    Cached,
		    LoadingFromCache,
		    Loading,
		    Loaded
	    }

	    /// <summary>
	    /// Every new pack starts as Foreground until SetRequestsPriority changes it.
	    /// </summary>
	    public AssetBundlePackState(string name, State state = State.None)
	    {
		    packageName = name;
            packageNumericId = ExtractPackageNumericId(name);
		    this.state = state;
		    intrinsicPriority = PackPriority.Foreground;
		    consecutiveErrorsCounter = 0;
	    }

        /// <summary>
        /// Uses the last underscore-separated token if it is an integer, otherwise the first. For
        /// example "pack_12" gives 12 and "12_pack" gives 12, while "pack" (a single token) or
        /// "a_b" gives -1.
        /// </summary>
        private int ExtractPackageNumericId(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return -1;
            }

            string[] tokens = str.Split('_');
            if (tokens.Length < 2)
            {
                return -1;
            }

            int number;
            if (int.TryParse(tokens[tokens.Length - 1], out number))
            {
                return number;
            }
            else if (int.TryParse(tokens[0], out number))
            {
                return number;
            }
            else
            {
                return -1;
            }
        }

	    /// <summary>
	    /// Effective priority used for scheduling. A Loaded pack drops to NotDefined, the lowest
	    /// value. A pack that is downloaded, cached or mid-load counts as Foreground whatever its
	    /// intrinsic value, so a BackgroundSecondary pack in Cached reports Foreground and
	    /// finishing it outranks background downloads.
	    /// </summary>
	    public PackPriority GetPackPriority()
	    {
		    if (state == State.Loaded)
		    {
			    return PackPriority.NotDefined;
		    }
		    if (intrinsicPriority == PackPriority.Foreground)
		    {
			    return PackPriority.Foreground;
		    }
		    if (state == State.Cached ||
			    state == State.Downloaded ||
			    state == State.LoadingFromCache ||
			    state == State.Loading)
		    {
			    return PackPriority.Foreground;
		    }
		
		    return intrinsicPriority;
	    }

	    public void ResetErrorPoints()
	    {
		    consecutiveErrorsCounter = 0;
	    }

	    public void AddSmallError()
	    {
		    consecutiveErrorsCounter += SMALL_ERROR_POINTS;
	    }

	    public void AddBigError()
	    {
		    consecutiveErrorsCounter += BIG_ERROR_POINTS;
	    }

	    /// <summary>
	    /// True after a single small error. The download selector uses this to put error-free packs
	    /// first when priorities are equal.
	    /// </summary>
	    public bool HasConsecutiveErrors()
	    {
		    return consecutiveErrorsCounter > 0;
	    }

	    /// <summary>
	    /// A non-positive limit would turn the check off. With 1000, the pack is skipped by every
	    /// selector once its score reaches that value.
	    /// </summary>
	    public bool IsCompromized()
	    {
		    if (MAX_CONSECUTIVE_ERRORS_POINTS <= 0)
		    {
			    return false;
		    }
		    return consecutiveErrorsCounter >= MAX_CONSECUTIVE_ERRORS_POINTS;
	    }
    }

    /// <summary>
    /// Raised only when myState actually changes, carrying the new and the previous state. Every
    /// state assignment in this class follows the same compare, assign, raise pattern.
    /// </summary>
    public event System.EventHandler<OnDownloadStateChangedEventArgs> OnDownloadStateChanged;

    public class OnDownloadStateChangedEventArgs : System.EventArgs
    {
        public DownloadManagerState newState;
        public DownloadManagerState oldState;

        public OnDownloadStateChangedEventArgs(DownloadManagerState newState, DownloadManagerState oldState)
        {
            this.newState = newState;
            this.oldState = oldState;
        }
    }

    /////////////////////////////////////////////////////////////////////////

    public void Awake()
    {
        // Unity calls Awake before Update. Subscribe or another public call may already have run
        // Initialize, and skipping it then keeps the existing listeners and packs.
        if (!initialized)
        {
            Initialize();
        }
    }

    /// <summary>
    /// Each frame, Update waits for the manifest and settles in-flight operations once after it
    /// arrives. It then advances the first stage that has work, in this order: finish a RAM load,
    /// start one, finish a cache load, start one, track a download, start one; otherwise it reports
    /// completion. Many paths return early, so later stages wait for a later frame.
    /// </summary>
    void Update()
    {
        if (!enableAssetBundles)
        {
            return;
        }

        if (!initialized)
        {
            Initialize();
        }

        if (!mightHaveSomethingToDo)
        {
            return;
        }

        //Attach to the UI manager once it is available.
        if (!attachedToUIManager && Manager<UIManager>.Get() != null)
        {
            // Checked every frame because the UI manager may appear later. The handler applies a
            // pending listener update on each page change.
            Manager<UIManager>.Get().OnChangingPage += new System.EventHandler<UIManager.OnChangingPageEventArgs>(UIManager_OnChangingPage);
            attachedToUIManager = true;
        }

        //Pause
        if (pause)
        {
            // Placed after the UI hook, so pausing stops bundle work without blocking the
            // page-change attachment.
            return;
        }

        
		// While the manifest is not ready or an initialization is still running, the state stays
		// MandatoryActivity (unless timed out) and nothing else happens this frame.
		if (!AssetBundleManager2.IsInitialized(GetManifestName()) || initOp != null)
        {
			firstAfterManifestInitialization = true;

			if (!timeouted && myState != DownloadManagerState.MandatoryActivity)
            {
                var oldState = myState;
				myState = DownloadManagerState.MandatoryActivity;
                if (OnDownloadStateChanged != null)
                {
                    OnDownloadStateChanged(this, new OnDownloadStateChangedEventArgs(myState, oldState));
                }
            }
			mandatoryDownloadPerc = 0.0f;
            if (initOp == null)
            {
				// With the default 20 seconds and a start time of 0, the first frame after
				// Time.time 20 with no operation in flight switches to Background and sets
				// timeouted. This branch then does not run again until Initialize.
				if (!timeouted && Time.time - lastManifestInitializationAttemptStartTime > assetBundleInitializationTimeout)
                {
                    timeouted = true;
                    if (myState != DownloadManagerState.Background)
                    {
                        var oldState = myState;
                        myState = DownloadManagerState.Background;
                        if (OnDownloadStateChanged != null)
                        {
                            OnDownloadStateChanged(this, new OnDownloadStateChangedEventArgs(myState, oldState));
                        }
                    }
                    return;
                }
				// Try to initialize
				if (CanInitializeManager && Time.time >= nextInitTime)
				{
					// Offline attempts are postponed by one second. When online, a new attempt can
					// start on the frame after a failed one, since nextInitTime is not moved
					// forward.
					if (Application.internetReachability != NetworkReachability.NotReachable)
					{
						initOp = AssetBundleManager2.Initialize(GetManifestName());
					}
					else
					{
						nextInitTime = Time.time + 1.0f;
					}
				}
			}
			else if (initOp.IsDone())
			{
				// Clearing the operation lets the next frame check IsInitialized again; if the
				// manifest is still not ready, another attempt starts.
				initOp = null;
			}

            return;
        }

		AssetBundlePackState packState;
		
		// After the init has finished, check cache
		if (firstAfterManifestInitialization)
		{
			// Load/download started before the manifest arrived can now be completed/aborted
			if (packOnLoading >= 0)
			{
				// Same completion logic as the RAM-load stage below, applied first to work begun
				// before the manifest arrived. An unfinished load returns, and because the flag is
				// still set, this whole pass runs again next frame.
				packState = allAssetBundlePacks[packOnLoading];
				if (packState.loadingOp != null)
				{
					if (!packState.loadingOp.isDone || Manager<DynamicImageCacher>.Get() == null)
					{
						return;
					}
					packState.state = AssetBundlePackState.State.Loaded;
					FinalizeLoading(packState);
					lastPackPriority = packState.intrinsicPriority;
					packOnLoading = -1;
				}
				else
				{
					// Without a loading operation the pack goes back to Downloaded, so it is
					// picked for RAM loading again.
					packState.state = AssetBundlePackState.State.Downloaded;
					packState.loadingOp = null;
					packOnLoading = -1;
				}
			}
			if (packOnLoadingFromCache >= 0)
			{
				packState = allAssetBundlePacks[packOnLoadingFromCache];
				// A failed or missing cache operation returns the pack to Cached for another
				// attempt.
				if (packState.loadFromCacheOp != null && string.IsNullOrEmpty(packState.loadFromCacheOp.error))
				{
					if (!packState.loadFromCacheOp.IsDone())
					{
						return;
					}
					packState.state = AssetBundlePackState.State.Downloaded;
					packState.assetBundle = packState.loadFromCacheOp.assetBundle;
					FinalizeLoadFromCache(packState);
					packOnLoadingFromCache = -1;
				}
				else
				{
					packState.state = AssetBundlePackState.State.Cached;
					packState.loadFromCacheOp = null;
					packOnLoadingFromCache = -1;
				}
			}
			if (packOnDownloading >= 0)
			{
				packState = allAssetBundlePacks[packOnDownloading];
				// A download that is still running keeps this pass pending; only foreground packs
				// update the mandatory percentage.
				if (packState.downloadOp != null && string.IsNullOrEmpty(packState.downloadOp.error) && !packState.downloadOp.IsDone())
				{
					if(packState.intrinsicPriority == PackPriority.Foreground)
					{
						ComputeMandatoryPercentage(packState.downloadOp.progress);
					}
					
					return;
				}
				
				// A failed download here costs only a small error, and unlike the main download
				// stage it does not set retryTime.
				if (packState.downloadOp == null || !string.IsNullOrEmpty(packState.downloadOp.error))
				{
					packState.state = AssetBundlePackState.State.DownloadError;
					FinalizeDownloadError(packState);
					
					packState.AddSmallError();
					
					packOnDownloading = -1;
					AssetBundleManager2.AbortAssetBundleDownload(GetManifestName(), packState.packageName);
					packState.downloadOp = null;
				}
				else
				{
					packState.state = AssetBundlePackState.State.Downloaded;
					if(packState.intrinsicPriority == PackPriority.Foreground)
					{
						ComputeMandatoryPercentage(1.0f);
					}
					
					FinalizeDownloadSuccess(packState);
					packState.assetBundle = packState.downloadOp.assetBundle;
					newContentDownloaded = true;
					packOnDownloading = -1;
				}
			}

			// Refreshes cache status for every pack not already in or entering RAM. Packs found in
			// both the manifest and the cache become Cached if still None and are marked not new.
			// All others are marked new, which counts them toward the mandatory percentage.
			for (int i=0; i<allAssetBundlePacks.Count; i++)
			{
				if ((allAssetBundlePacks[i].state == AssetBundlePackState.State.Loaded) ||
				    (allAssetBundlePacks[i].state == AssetBundlePackState.State.Loading) ||
				    (allAssetBundlePacks[i].state == AssetBundlePackState.State.LoadingFromCache)) 
				{
					continue;
				}

				if (AssetBundleManager2.BundleBelongsToManifest(GetManifestName(), allAssetBundlePacks[i].packageName) && 
					AssetBundleManager2.IsAssetBundleInCache(GetManifestName(), allAssetBundlePacks[i].packageName) ) //if in cache
				{
					if (allAssetBundlePacks[i].state == AssetBundlePackState.State.None)
					{
						allAssetBundlePacks[i].state = AssetBundlePackState.State.Cached;
					}
					allAssetBundlePacks[i].isNew = false;
				}
				else //if not in cache
				{
					allAssetBundlePacks[i].isNew = true;
				}
			}
			// Reached only after every in-flight operation has settled, because each pending
			// branch above returns first.
			firstAfterManifestInitialization = false;
		}
		
		// Finish the running RAM load.
		if (packOnLoading >= 0)
		{
			packState = allAssetBundlePacks[packOnLoading];

			if (packState.loadingOp != null)
			{
				// Completion also waits until a DynamicImageCacher manager is available.
				if (!packState.loadingOp.isDone || Manager<DynamicImageCacher>.Get() == null)
				{
					return;
				}
				packState.state = AssetBundlePackState.State.Loaded;
				FinalizeLoading(packState);
				// Remembered so the download stage can detect a drop from the primary background
				// tier to the secondary one.
				lastPackPriority = packState.intrinsicPriority;
				packOnLoading = -1;
			}
			else
			{
				packState.state = AssetBundlePackState.State.Downloaded;
				packState.loadingOp = null;
				packOnLoading = -1;
			}
		}
		else if ((packState = GetNextPackToLoadInRAM()) != null)
		{
			// Start a RAM load. A Downloaded pack without a bundle goes back to DownloadError with
			// a small error and a one-second retry delay, so it will be downloaded again.
			if (packState.assetBundle == null)
			{
				packState.state = AssetBundlePackState.State.DownloadError;
				packState.AddSmallError();
				retryTime = Time.time + 1.0f; // Try again in 1 seconds
				
				// Compares list indices, and frees the download slot if this same pack still holds
				// it.
				if (packOnDownloading == assetBundlePacksByName[packState.packageName])
				{
					packOnDownloading = -1;
				}
				packState.downloadOp = null;
				return;
			}
			// Loads every asset of the bundle asynchronously. Storing the index lets the first
			// stage track the load from the next frame.
			packState.loadingOp = packState.assetBundle.LoadAllAssetsAsync();
			packState.state = AssetBundlePackState.State.Loading;
			InitializeLoading(packState);
			packOnLoading = assetBundlePacksByName[packState.packageName];
		}
		else if (packOnLoadingFromCache >= 0)
		{
			// Finish the running cache load, with the same rules as the earlier pass after the
			// manifest arrives.
			packState = allAssetBundlePacks[packOnLoadingFromCache];

			if (packState.loadFromCacheOp != null && string.IsNullOrEmpty(packState.loadFromCacheOp.error))
			{
				if (!packState.loadFromCacheOp.IsDone())
				{
					return;
				}
				packState.state = AssetBundlePackState.State.Downloaded;
				packState.assetBundle = packState.loadFromCacheOp.assetBundle;
				FinalizeLoadFromCache(packState);
				packOnLoadingFromCache = -1;
			}
			else
			{
				packState.state = AssetBundlePackState.State.Cached;
				packState.loadFromCacheOp = null;
				packOnLoadingFromCache = -1;
			}
		}
		else if ((packState = GetNextPackToGetFromCache()) != null)
		{
			// Start a cache load. A pack missing from the manifest gets a big error instead, so
			// ten such frames exclude it.
			if (packState.assetBundle == null)
			{
				if (!AssetBundleManager2.BundleBelongsToManifest(GetManifestName(), packState.packageName))
				{
					packState.AddBigError();
					return;
				}
				packState.loadFromCacheOp = AssetBundleManager2.PreLoadAssetBundle(GetManifestName(), packState.packageName);
				packState.state = AssetBundlePackState.State.LoadingFromCache;
				packOnLoadingFromCache = assetBundlePacksByName[packState.packageName];
				InitializeLoadFromCache(packState);
				return;
			}
			// A pack that already holds a bundle gets its start and end notifications in the same
			// frame and goes straight to Downloaded, ready for RAM loading.
			packState.state = AssetBundlePackState.State.LoadingFromCache;
			InitializeLoadFromCache(packState);
			packState.state = AssetBundlePackState.State.Downloaded;
			packState.assetBundle = packState.loadFromCacheOp.assetBundle;
			
			FinalizeLoadFromCache(packState);
		}
		else if (packOnDownloading >= 0)
		{
			// Track the running download.
			packState = allAssetBundlePacks[packOnDownloading];
			
			if (packState.downloadOp != null && string.IsNullOrEmpty(packState.downloadOp.error) && !packState.downloadOp.IsDone())
			{
				if(packState.intrinsicPriority == PackPriority.Foreground)
				{
					ComputeMandatoryPercentage(packState.downloadOp.progress);
				}
				else
				{
                    // When foreground work has raised the state to MandatoryActivity, a running
                    // background download is aborted and reset to None. This frees the single
                    // download slot for the foreground pack.
                    if (myState == DownloadManagerState.MandatoryActivity)
                    {
                        packOnDownloading = -1;
                        packState.state = AssetBundlePackState.State.None;
                        AssetBundleManager2.AbortAssetBundleDownload(GetManifestName(), packState.packageName);
                        packState.downloadOp = null;
                    }
				}
				
				return;
			}
			
			if (packState.downloadOp == null || !string.IsNullOrEmpty(packState.downloadOp.error))
			{
				packState.state = AssetBundlePackState.State.DownloadError;
				// An error text containing "403" counts as a big error, 100 points, instead of 1.
				if(packState.downloadOp != null && packState.downloadOp.error.Contains("403"))
				{
					packState.AddBigError();
				}
				else
				{
					packState.AddSmallError();
				}
				FinalizeDownloadError(packState);
				retryTime = Time.time + 1.0f; // Try again in 1 seconds

				packOnDownloading = -1;
				AssetBundleManager2.AbortAssetBundleDownload(GetManifestName(), packState.packageName);
				packState.downloadOp = null;
			}
			else
			{
				packState.state = AssetBundlePackState.State.Downloaded;
				
				if(packState.intrinsicPriority == PackPriority.Foreground)
				{
					ComputeMandatoryPercentage(1.0f);
				}

				FinalizeDownloadSuccess(packState);
				packState.assetBundle = packState.downloadOp.assetBundle;
				newContentDownloaded = true;
				packOnDownloading = -1;
			}
		}
		else if ((packState = GetNextPackToDownloadFromNet()) != null)
		{
			// Start a download only after retryTime and while the device has a network. Otherwise
			// nothing happens this frame, and the same pack is likely to be selected again next
			// time.
			if (Time.time >= retryTime && Application.internetReachability != NetworkReachability.NotReachable)
			{
				// The choice uses effective priority: a foreground pack forces MandatoryActivity.
				if (packState.GetPackPriority() == PackPriority.Foreground)
				{
					if (myState != DownloadManagerState.MandatoryActivity)
                    {
                        var oldState = myState;
						myState = DownloadManagerState.MandatoryActivity;
                        if (OnDownloadStateChanged != null)
                        {
                            OnDownloadStateChanged(this, new OnDownloadStateChangedEventArgs(myState, oldState));
                        }
                    }
				}
				else
				{
					// Listeners are told that the current requests completed in three cases: when
					// moving into background downloads, when falling from the BackgroundPrimary
					// tier to BackgroundSecondary, and on the first switch to packs with error
					// points. Their content update then waits for the next page change.
					if (myState == DownloadManagerState.MandatoryActivity || 
					    (lastPackPriority == PackPriority.BackgroundPrimary && packState.intrinsicPriority == PackPriority.BackgroundSecondary) ||
					    (!isDownloadingPackWithConsecutiveErrors && packState.HasConsecutiveErrors()))
					{
						isDownloadingPackWithConsecutiveErrors = packState.HasConsecutiveErrors();
						for (int i=0; i<allListeners.Count; i++)
						{
							allListeners[i].OnCurrentRequestsCompleted(newContentDownloaded);
						}
						newContentDownloaded = false;
						listenerUpdateToDoAtFirstPageChange = true;
					}
					if (myState != DownloadManagerState.Background)
                    {
                        var oldState = myState;
						myState = DownloadManagerState.Background;
                        if (OnDownloadStateChanged != null)
                        {
                            OnDownloadStateChanged(this, new OnDownloadStateChangedEventArgs(myState, oldState));
                        }
                    }
				}
				// A pack the manifest does not list gets a big error and a one-second delay
				// instead of a download.
				if (!AssetBundleManager2.BundleBelongsToManifest(GetManifestName(), packState.packageName))
				{
					packState.AddBigError();
					retryTime = Time.time + 1.0f;
					return;
				}
				packState.downloadOp = AssetBundleManager2.PreLoadAssetBundle(GetManifestName(), packState.packageName);
				// If PreLoadAssetBundle returns null, the pack keeps its state and can be selected
				// again later.
				if (packState.downloadOp != null)
				{
					packState.state = AssetBundlePackState.State.Downloading;
					InitializeDownload(packState);
					packOnDownloading = assetBundlePacksByName[packState.packageName];
				}
			}
		}
		else
		{
			// No stage had work. If a request was being fulfilled, the manager goes Idle and tells
			// listeners once that it completed.
			if (isFulfillingRequest)
			{
				if (myState != DownloadManagerState.Idle)
				{
                    var oldState = myState;
					myState = DownloadManagerState.Idle;
                    if (OnDownloadStateChanged != null)
                    {
                        OnDownloadStateChanged(this, new OnDownloadStateChangedEventArgs(myState, oldState));
                    }
                }
				for (int i=0; i<allListeners.Count; i++)
				{
					allListeners[i].OnCurrentRequestsCompleted(newContentDownloaded);
				}
				newContentDownloaded = false;
				listenerUpdateToDoAtFirstPageChange = true;
				isFulfillingRequest = false;
			}
            // Update can skip its work at the top only after reaching Idle; new requests set the
            // flag again.
            if (myState == DownloadManagerState.Idle && mightHaveSomethingToDo)
            {
                mightHaveSomethingToDo = false;
            }
		}

		// In immediate mode, a pending listener update runs this frame instead of at the next page
		// change.
		if (updateListenersImmediately > 0 && listenerUpdateToDoAtFirstPageChange)
		{
			UpdateListeners();
		}
	}

    /// <summary>
    /// Defaults to the platform name from AssetBundles2.Utility, computed once. Subclasses can
    /// override it to use another manifest.
    /// </summary>
    protected virtual string GetManifestName()
    {
        if (_kManifestName == null)
        {
            _kManifestName = AssetBundles2.Utility.GetPlatformName();
        }
        return _kManifestName;
    }

	/// <summary>
	/// Derives the coarse state without changing any pack. The result is Idle after simulation
	/// completes; MandatoryActivity while the manifest is not ready or any pack has Foreground
	/// effective priority; Background while any other pack is not Loaded; otherwise Idle. For
	/// example, packs {Loaded, BackgroundSecondary in None} give Background.
	/// </summary>
	protected void RecomputeState()
	{
        if (simulationModeActivitiesCompleted)
        {
            if (myState != DownloadManagerState.Idle)
            {
                var oldState = myState;
                myState = DownloadManagerState.Idle;
                if (OnDownloadStateChanged != null)
                {
                    OnDownloadStateChanged(this, new OnDownloadStateChangedEventArgs(myState, oldState));
                }
            }
            return;
        }

        if (!AssetBundleManager2.IsInitialized(GetManifestName()) || initOp != null)
		{
			if (myState != DownloadManagerState.MandatoryActivity)
			{
                var oldState = myState;
				myState = DownloadManagerState.MandatoryActivity;
                if (OnDownloadStateChanged != null)
                {
                    OnDownloadStateChanged(this, new OnDownloadStateChangedEventArgs(myState, oldState));
                }
            }

			return;
		}
		int inactiveBundlesCount = 0;
		for (int i=0; i<allAssetBundlePacks.Count; i++)
		{
			// The first pack with Foreground effective priority decides the result immediately.
			// Loaded packs report NotDefined and never trigger this.
			if (allAssetBundlePacks[i].GetPackPriority() == PackPriority.Foreground)
			{
				if (myState != DownloadManagerState.MandatoryActivity)
                {
                    var oldState = myState;
					myState = DownloadManagerState.MandatoryActivity;
                    if (OnDownloadStateChanged != null)
                    {
                        OnDownloadStateChanged(this, new OnDownloadStateChangedEventArgs(myState, oldState));
                    }
                }

				return;
			}
			if (allAssetBundlePacks[i].state != AssetBundlePackState.State.Loaded)
			{
				inactiveBundlesCount++;
			}
		}
		if (inactiveBundlesCount > 0)
		{
			if (myState != DownloadManagerState.Background)
            {
                var oldState = myState;
				myState = DownloadManagerState.Background;
                if (OnDownloadStateChanged != null)
                {
                    OnDownloadStateChanged(this, new OnDownloadStateChangedEventArgs(myState, oldState));
                }
            }

			return;
		}

		if (myState != DownloadManagerState.Idle)
        {
            var oldState = myState;
			myState = DownloadManagerState.Idle;
            if (OnDownloadStateChanged != null)
            {
                OnDownloadStateChanged(this, new OnDownloadStateChangedEventArgs(myState, oldState));
            }
        }
	}

	/// <summary>
	/// Picks, among Downloaded, RAM-bound and non-compromised packs, the one with the highest
	/// effective priority, keeping the earliest on ties. GetPackPriority reports every Downloaded
	/// pack as Foreground, so all candidates tie and the first in list order wins.
	/// </summary>
	protected AssetBundlePackState GetNextPackToLoadInRAM()
	{
		if (!enableAssetBundles)
		{
			return null;
		}

		AssetBundlePackState maxPriorityPackState = null;
		PackPriority maxPriority = PackPriority.NotDefined;
		
		for (int i=0; i<allAssetBundlePacks.Count; i++)
		{
			if (allAssetBundlePacks[i].state == AssetBundlePackState.State.Downloaded && allAssetBundlePacks[i].loadInRam && !allAssetBundlePacks[i].IsCompromized())
			{
				if (maxPriorityPackState == null || maxPriority < allAssetBundlePacks[i].GetPackPriority())
				{
					maxPriorityPackState = allAssetBundlePacks[i];
					maxPriority = allAssetBundlePacks[i].GetPackPriority();
				}
			}
		}
		
		return maxPriorityPackState;
	}

	/// <summary>
	/// Same selection over Cached packs. Cached also reports Foreground, so the first eligible pack
	/// in list order is returned.
	/// </summary>
	protected AssetBundlePackState GetNextPackToGetFromCache()
	{
		if (!enableAssetBundles)
		{
			return null;
		}

		AssetBundlePackState maxPriorityPackState = null;
		PackPriority maxPriority = PackPriority.NotDefined;
		
		for (int i=0; i<allAssetBundlePacks.Count; i++)
		{
			if (allAssetBundlePacks[i].state == AssetBundlePackState.State.Cached && allAssetBundlePacks[i].loadInRam && !allAssetBundlePacks[i].IsCompromized())
			{
				if (maxPriorityPackState == null || maxPriority < allAssetBundlePacks[i].GetPackPriority())
				{
					maxPriorityPackState = allAssetBundlePacks[i];
					maxPriority = allAssetBundlePacks[i].GetPackPriority();
				}
			}
		}
		
		return maxPriorityPackState;
	}

	/// <summary>
	/// Chooses from None and DownloadError packs that are not compromised. A candidate replaces the
	/// current choice if its effective priority is strictly higher, or equal while the current
	/// choice is in error (or has error points) and it is not. DownloadError packs stay candidates
	/// only until a non-error pack is chosen. Example: [A None BackgroundSecondary, B DownloadError
	/// Foreground] picks A.
	/// </summary>
	protected AssetBundlePackState GetNextPackToDownloadFromNet()
	{
		if (!enableAssetBundles)
		{
			return null;
		}

		AssetBundlePackState maxPriorityPackState = null;
		PackPriority maxPriority = PackPriority.NotDefined;
		
		bool priorityActiveForError = true;
		bool priorityActiveForConsecutiveError = true;
		for (int i=0; i<allAssetBundlePacks.Count; i++)
		{
			if ((allAssetBundlePacks[i].state == AssetBundlePackState.State.None || ( priorityActiveForError && allAssetBundlePacks[i].state == AssetBundlePackState.State.DownloadError)))
			{
				if (!allAssetBundlePacks[i].IsCompromized() &&
				    (maxPriorityPackState == null ||
				     (priorityActiveForError && 
				      allAssetBundlePacks[i].state != AssetBundlePackState.State.DownloadError && maxPriority <= allAssetBundlePacks[i].GetPackPriority()) ||
					 (priorityActiveForConsecutiveError && 
					  !allAssetBundlePacks[i].HasConsecutiveErrors() && maxPriority <= allAssetBundlePacks[i].GetPackPriority()) ||
					 maxPriority < allAssetBundlePacks[i].GetPackPriority()))

				{
					priorityActiveForError = allAssetBundlePacks[i].state == AssetBundlePackState.State.DownloadError;
					priorityActiveForConsecutiveError = allAssetBundlePacks[i].HasConsecutiveErrors();
					maxPriorityPackState = allAssetBundlePacks[i];
					maxPriority = allAssetBundlePacks[i].GetPackPriority();
				}
			}
		}
		return maxPriorityPackState;
	}

	/// <summary>
	/// Progress over new foreground packs is the finished share plus the current download's share.
	/// Example: 4 such packs, 1 Loaded and current progress 0.5 give 1/4 + 0.5/4 = 0.375. With no
	/// such packs it reports 1.
	/// </summary>
	protected void ComputeMandatoryPercentage(float progress)
	{
		int currentPackNewFinishedCount = 0;
		int currentCount = 0;
		for (int i=0; i<allAssetBundlePacks.Count; i++)
		{
			if (allAssetBundlePacks[i].isNew && allAssetBundlePacks[i].intrinsicPriority == PackPriority.Foreground)
			{
				currentCount++;
				if (allAssetBundlePacks[i].state == AssetBundlePackState.State.Loaded)
				{
					currentPackNewFinishedCount++;
				}
			}
		}
		if (currentCount > 0)
		{
			var floatFinishedCount = (float)currentPackNewFinishedCount/currentCount;
			mandatoryDownloadPerc = floatFinishedCount + progress/currentCount;
		}
		else
		{
			mandatoryDownloadPerc = 1.0f;
		}
	}

    /// <summary>
    /// The Initialize and Finalize hooks below are virtual so subclasses can add work. By default
    /// each one forwards to every listener in priority order.
    /// </summary>
    protected virtual void FinalizeLoading(AssetBundlePackState packState)
    {
        for (int i = 0; i < allListeners.Count; i++)
        {
            allListeners[i].OnPackageLoadInRAMEnded(packState.packageName);
        }
    }

    protected virtual void InitializeLoading(AssetBundlePackState packState)
    {
        for (int i = 0; i < allListeners.Count; i++)
        {
            allListeners[i].OnPackageLoadInRAMStarted(packState.packageName);
        }
    }

    protected virtual void FinalizeLoadFromCache(AssetBundlePackState packState)
    {
        for (int i = 0; i < allListeners.Count; i++)
        {
            allListeners[i].OnPackageLoadFromCacheEnded(packState.packageName);
        }
    }

    protected virtual void InitializeLoadFromCache(AssetBundlePackState packState)
    {
        for (int i = 0; i < allListeners.Count; i++)
        {
            allListeners[i].OnPackageLoadFromCacheStarted(packState.packageName);
        }
    }

    protected virtual void FinalizeDownloadError(AssetBundlePackState packState)
    {
        for (int i = 0; i < allListeners.Count; i++)
        {
            // Listeners always receive a non-null error on failure: the text "NULL" when there is
            // no operation.
            allListeners[i].OnPackageDownloadEnded(packState.packageName, packState.downloadOp == null ? "NULL" : packState.downloadOp.error);
        }
    }

    protected virtual void FinalizeDownloadSuccess(AssetBundlePackState packState)
    {
        for (int i = 0; i < allListeners.Count; i++)
        {
            // A null error signals success.
            allListeners[i].OnPackageDownloadEnded(packState.packageName, null);
        }
    }

    protected virtual void InitializeDownload(AssetBundlePackState packState)
    {
        for (int i = 0; i < allListeners.Count; i++)
        {
            allListeners[i].OnPackageDownloadStarted(packState.packageName);
        }
    }

	/// <summary>
	/// Runs on every UIManager page change once attached, and does nothing unless a listener update
	/// is pending.
	/// </summary>
	public void UIManager_OnChangingPage(object sender, UIManager.OnChangingPageEventArgs e)
	{
		if (listenerUpdateToDoAtFirstPageChange)
		{
			UpdateListeners();
		}
	}
	
	/// <summary>
	/// Clears the pending flag first, then lets listeners apply new content, then optionally
	/// reports the ids of loaded packs.
	/// </summary>
	public void UpdateListeners()
	{
		listenerUpdateToDoAtFirstPageChange = false;
		
		for (int i=0; i<allListeners.Count; i++)
		{
			allListeners[i].OnUpdateContentAllowed();
		}

        if (SynchDownloadedBundlesIdsWithServer)
        {
            SynchBundleIdsWithServer();
        }
	}

    /// <summary>
    /// Collects the numeric ids of Loaded packs, skipping -1 values, and sends them only if at
    /// least one exists. For example, Loaded packs "a_3" and "b" send [3].
    /// </summary>
    public void SynchBundleIdsWithServer()
    {
        List<int> bundleIds = new List<int>();
        for (int i = 0; i < allAssetBundlePacks.Count; ++i)
        {
            if (allAssetBundlePacks[i].state == AssetBundlePackState.State.Loaded && 
                allAssetBundlePacks[i].packageNumericId >= 0)
            {
                bundleIds.Add(allAssetBundlePacks[i].packageNumericId);
            }
        }

        if (bundleIds.Count > 0)
        {
            ServerConnection.Instance.SendBundleStatus(bundleIds);
        }
    }

    /////////////////////////////////////////////////////////////////////////

	
	public void OnConnectionAcquired()
	{
		// Only refreshes the coarse state. Downloads continue through Update once retryTime and
		// reachability allow.
		RecomputeState();
	}

    /// <summary>
    /// Static, so it affects every manager. While paused, GetState reports Paused unless the state
    /// is Idle.
    /// </summary>
    public static void PauseAssetBundles()
    {
        pause = true;
    }

    public static bool AreAssetBundlesPaused()
    {
        return pause;
    }

    public static void ResumeAssetBundles()
    {
        pause = false;
    }

    /////////////////////////////////////////////////////////////////////////

    public void Initialize()
    {
        // Resets every field and replaces the listener and pack collections, so calling it again
        // drops existing subscribers and pack states. Awake, Update and the public entry points
        // call it lazily.
        enableAssetBundles = EnableAssetBundles;
        myState = DownloadManagerState.MandatoryActivity;
        mandatoryDownloadPerc = 0;
        timeouted = false;
        allListeners = new List<IListener>();
        requestsReceived = 0;
        allAssetBundlePacks = new List<AssetBundlePackState>();
        assetBundlePacksByName = new Dictionary<string, int>();
        nextInitTime = Time.time;
        retryTime = Time.time;
        // -1 marks an empty stage slot.
        packOnLoading = -1;
        packOnLoadingFromCache = -1;
        packOnDownloading = -1;
        attachedToUIManager = false;
        initialized = true;
        mightHaveSomethingToDo = true;
        simulationModeActivitiesCompleted = false;

        if (!enableAssetBundles)
        {
            myState = DownloadManagerState.Idle;
        }
    }

    //------------------------------------------------------
    public enum DownloadManagerState
    {
        /// <summary>
        /// Never stored in myState; GetState returns it while the static pause flag is set.
        /// </summary>
        Paused,
        Idle,
        Background,
        MandatoryActivity,
    }

    /// <summary>
    /// Declaration order matters, because the code compares values: NotDefined &lt;
    /// BackgroundSecondary &lt; BackgroundPrimary &lt; Foreground.
    /// </summary>
    public enum PackPriority
    {
        NotDefined,
        BackgroundSecondary,
        BackgroundPrimary,
        Foreground
    }

    public interface IListener
    {
        /// <summary>
        /// Lower values are notified first; see Subscribe.
        /// </summary>
        int GetPriority();

        void OnRequestReceived();

        /// <summary>
        /// Only called after a LoadRequest has been explicitly triggered by the application and at least one asset bundle
        /// needs to be downloaded
        /// </summary>
        /// <param name="packageName"></param>
        void OnPackageDownloadStarted(string packageName);

        /// <summary>
        /// Only called after a LoadRequest has been explicitly triggered by the application and at least one asset bundle
        /// needs to be downloaded
        /// </summary>
        /// <param name="packageName"></param>
        /// <param name="error"></param>
        void OnPackageDownloadEnded(string packageName, string error);

        /// <summary>
        /// Only called after a LoadRequest has been explicitly triggered by the application
        /// </summary>
        /// <param name="packageName"></param>
        void OnPackageLoadFromCacheStarted(string packageName);

        /// <summary>
        /// Only called after a LoadRequest has been explicitly triggered by the application
        /// </summary>
        /// <param name="packageName"></param>
        void OnPackageLoadFromCacheEnded(string packageName);

        /// <summary>
        /// Only called after a LoadRequest has been explicitly triggered by the application
        /// </summary>
        /// <param name="packageName"></param>
        void OnPackageLoadInRAMStarted(string packageName);

        /// <summary>
        /// Only called after a LoadRequest has been explicitly triggered by the application
        /// </summary>
        /// <param name="packageName"></param>
        void OnPackageLoadInRAMEnded(string packageName);

        /// <summary>
        /// Called when a batch of requests finishes, or when work drops to a lower background tier.
        /// The flag says whether anything new was downloaded since the last call.
        /// </summary>
        void OnCurrentRequestsCompleted(bool newContentDownloaded);

        /// <summary>
        /// Called from UpdateListeners, either on a page change or at once while immediate mode is
        /// on.
        /// </summary>
        void OnUpdateContentAllowed();
    }

    /// <summary>
    /// Inserts before the first listener with a higher GetPriority value, keeping the list
    /// ascending; equal priorities go after the existing ones. Example: priorities [1, 3] plus a
    /// new 2 give [1, 2, 3]. A listener already present is ignored.
    /// </summary>
    public void Subscribe(IListener listener)
    {
        if (!initialized)
        {
            Initialize();
        }
        if (allListeners.Count == 0)
        {
            allListeners.Add(listener);
        }
        else if (!allListeners.Contains(listener))
        {
            int priority = listener.GetPriority();
            for (int i = 0; i < allListeners.Count; i++)
            {
                if (allListeners[i].GetPriority() > priority)
                {
                    allListeners.Insert(i, listener);
                    return;
                }
            }
            allListeners.Add(listener);
        }
    }

    public bool IsSubscribed(IListener listener)
    {
        if (!initialized)
        {
            Initialize();
        }
        return allListeners.Contains(listener);
    }

    public void Unsubscribe(IListener listener)
    {
        if (!initialized)
        {
            Initialize();
        }
        if (allListeners.Contains(listener))
        {
            allListeners.Remove(listener);
        }
    }

    /// <summary>
    /// Marks a request as being fulfilled without adding packs. If none was in progress, it raises
    /// MandatoryActivity and clears the new-content flag. It always wakes Update.
    /// </summary>
    public void SetNoNewRequests()
    {
		if (!enableAssetBundles || simulationModeActivitiesCompleted)
		{
			return;
		}

        requestsReceived++;
        if (!isFulfillingRequest)
        {
            if (myState != DownloadManagerState.MandatoryActivity)
            {
                var oldState = myState;
                myState = DownloadManagerState.MandatoryActivity;
                if (OnDownloadStateChanged != null)
                {
                    OnDownloadStateChanged(this, new OnDownloadStateChangedEventArgs(myState, oldState));
                }
            }
            newContentDownloaded = false;
        }
        mightHaveSomethingToDo = true;
        isFulfillingRequest = true;
    }

    /// <summary>
    /// Registers packs by name and starts fulfilling a request. Each unknown name gets a new
    /// Foreground pack, whose cache status is set now if the manifest is ready, otherwise on the
    /// first frame after it arrives. Known names only have their error points reset, which gives
    /// compromised packs another chance.
    /// </summary>
    public void LoadRequest(List<string> packageNames)
    {
		if (!enableAssetBundles || simulationModeActivitiesCompleted)
		{
			return;
		}

        requestsReceived++;

        if (packageNames == null || packageNames.Count <= 0)
        {
            return;
        }

        if (!initialized)
        {
            Initialize();
        }
        
        // The per-batch fields are reset only when a batch starts, not for requests that arrive
        // while one is being fulfilled.
        if (!isFulfillingRequest)
        {
            if (myState != DownloadManagerState.MandatoryActivity)
            {
                var oldState = myState;
                myState = DownloadManagerState.MandatoryActivity;
                if (OnDownloadStateChanged != null)
                {
                    OnDownloadStateChanged(this, new OnDownloadStateChangedEventArgs(myState, oldState));
                }
            }
            newContentDownloaded = false;
            lastPackPriority = PackPriority.NotDefined;
            isDownloadingPackWithConsecutiveErrors = false;
        }
        
        for (int i=0; i<allListeners.Count; i++)
        {
            allListeners[i].OnRequestReceived();
        }

        for (int i=0; i<packageNames.Count; i++)
        {
            if (!assetBundlePacksByName.ContainsKey(packageNames[i]))
            {
                var packState = new AssetBundlePackState(packageNames[i], AssetBundlePackState.State.None);
                packState.loadInRam = defaultLoadPackageInRam;
                allAssetBundlePacks.Add(packState);
                // The name-to-index entry must match the list position. A name repeated in
                // packageNames creates only one pack, and the repeat resets its errors.
                assetBundlePacksByName.Add(packState.packageName, allAssetBundlePacks.Count-1);

                if (AssetBundleManager2.IsInitialized(GetManifestName()))
                {
                    if (AssetBundleManager2.BundleBelongsToManifest(GetManifestName(), packState.packageName) && 
						AssetBundleManager2.IsAssetBundleInCache(GetManifestName(), packState.packageName)) //if in cache
                    {
                        packState.state = AssetBundlePackState.State.Cached;
                        packState.isNew = false;
                    }
                    else //if not in cache
                    {
                        packState.isNew = true;
                    }
                }
            }
            else
            {
                //reset the error counters because this is an explicit request for downloading the asset bundles and we are willing to try again and reset the error count
                allAssetBundlePacks[assetBundlePacksByName[packageNames[i]]].ResetErrorPoints();
            }
        }
        mightHaveSomethingToDo = true;
        
        isFulfillingRequest = true;
        RecomputeState();
    }

    /// <summary>
    /// Listed foreground names become Foreground, listed background-primary names become
    /// BackgroundPrimary, and every other pack becomes BackgroundSecondary. Foreground is applied
    /// second, so a name in both lists ends up Foreground. With promoteOnly a pack is only raised:
    /// a Foreground pack named in the primary list stays Foreground. Unknown names are ignored.
    /// </summary>
    public void SetRequestsPriority(List<string> foregroundRequests, List<string> backgroundPrimaryRequests, bool promoteOnly = false)
    {
        if (!enableAssetBundles)
        {
            return;
        }

        List<int> allRequests = new List<int>();
        if (backgroundPrimaryRequests != null)
        {
            for (int i = 0; i < backgroundPrimaryRequests.Count; i++)
            {
                if (assetBundlePacksByName.ContainsKey(backgroundPrimaryRequests[i]))
                {
                    if (!promoteOnly || allAssetBundlePacks[assetBundlePacksByName[backgroundPrimaryRequests[i]]].intrinsicPriority < PackPriority.BackgroundPrimary)
                        allAssetBundlePacks[assetBundlePacksByName[backgroundPrimaryRequests[i]]].intrinsicPriority = PackPriority.BackgroundPrimary;
                    allRequests.Add(assetBundlePacksByName[backgroundPrimaryRequests[i]]);
                }
            }
        }
        if (foregroundRequests != null)
        {
            for (int i = 0; i < foregroundRequests.Count; i++)
            {
                if (assetBundlePacksByName.ContainsKey(foregroundRequests[i]))
                {
                    if (!promoteOnly || allAssetBundlePacks[assetBundlePacksByName[foregroundRequests[i]]].intrinsicPriority < PackPriority.Foreground)
                        allAssetBundlePacks[assetBundlePacksByName[foregroundRequests[i]]].intrinsicPriority = PackPriority.Foreground;
                    allRequests.Add(assetBundlePacksByName[foregroundRequests[i]]);
                }
            }
        }

        for (int i = 0; i < allAssetBundlePacks.Count; i++)
        {
            if (!allRequests.Contains(i))
            {
                if (!promoteOnly || allAssetBundlePacks[i].intrinsicPriority < PackPriority.BackgroundSecondary)
                    allAssetBundlePacks[i].intrinsicPriority = PackPriority.BackgroundSecondary;
            }
        }
        mightHaveSomethingToDo = true;
        RecomputeState();
    }

    public bool GetIsRequestInRam(string requestName)
	{
		if (!enableAssetBundles)
		{
			return false;
		}

        if (assetBundlePacksByName.ContainsKey(requestName))
        {
            AssetBundlePackState packState = allAssetBundlePacks[assetBundlePacksByName[requestName]];

            if (packState.state == AssetBundlePackState.State.Loaded)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns assets only for a Loaded, RAM-bound pack that still holds its loading operation;
    /// otherwise it returns null.
    /// </summary>
    public Object[] GetRequestLoadedAssets(string requestName)
	{
		if (!enableAssetBundles)
		{
			return null;
		}

        if (assetBundlePacksByName.ContainsKey(requestName))
        {
            var packState = allAssetBundlePacks[assetBundlePacksByName[requestName]];

            if (packState.state == AssetBundlePackState.State.Loaded)
            {
                if (packState.loadInRam)
                {
                    if (packState.loadingOp != null)
                    {
                        return packState.loadingOp.allAssets;
                    }
                }
            }
        }

        return null;
    }

	/// <summary>
	/// Turning RAM loading off for a Loaded pack unloads the bundle with Unload(true), which also
	/// destroys the assets loaded from it, and sets the pack back to Cached. Turning the flag on
	/// again lets the cache stage reload it.
	/// </summary>
	public void SetRequestLoadInRam(string requestName, bool loadInRamState)
	{
		if (!enableAssetBundles)
		{
			return;
		}

        if (assetBundlePacksByName.ContainsKey(requestName))
        {
            AssetBundlePackState packState = allAssetBundlePacks[assetBundlePacksByName[requestName]];
            packState.loadInRam = loadInRamState;

            if (packState.state == AssetBundlePackState.State.Loaded && loadInRamState == false)
            {
                if (packState.assetBundle != null)
                {
                    packState.assetBundle.Unload(true);
                    packState.loadingOp = null;
                    packState.assetBundle = null;
                }
                packState.state = AssetBundlePackState.State.Cached;
            }
            mightHaveSomethingToDo = true;
        }
    }

    /// <summary>
    /// Applies a pending listener update at once, if one is waiting.
    /// </summary>
    public void UpdateListenersImmediately()
    {
        if (listenerUpdateToDoAtFirstPageChange)
        {
            UpdateListeners();
        }
    }

    /// <summary>
    /// Each true adds one and each false removes one, never going below zero. Immediate mode stays
    /// on until every true has been matched.
    /// </summary>
    public void SetUpdateListenersImmediately(bool value)
    {
        if (value)
        {
            updateListenersImmediately++;
        }
        else if(updateListenersImmediately > 0)
        {
            updateListenersImmediately--;
        }
    }

    public void DisableAllUpdateListenersImmediately()
    {
        updateListenersImmediately = 0;
    }

    /// <summary>
    /// Applies the same RAM flag to every pack, unloading any Loaded pack and returning it to
    /// Cached when the flag is false. It does not check enableAssetBundles.
    /// </summary>
    public void SetAllRequestsLoadInRam(bool loadInRamState)
    {
        for (int i = 0; i < allAssetBundlePacks.Count; i++)
        {
            allAssetBundlePacks[i].loadInRam = loadInRamState;
            if (allAssetBundlePacks[i].state == AssetBundlePackState.State.Loaded && loadInRamState == false)
            {
                if (allAssetBundlePacks[i].assetBundle != null)
                {
                    allAssetBundlePacks[i].assetBundle.Unload(true);
                    allAssetBundlePacks[i].assetBundle = null;
                }
                allAssetBundlePacks[i].state = AssetBundlePackState.State.Cached;
            }
        }
        mightHaveSomethingToDo = true;
    }
	
	public bool GetIsPackLoaded(string packName)
	{
		if (!assetBundlePacksByName.ContainsKey(packName))
		{
			return false;
		}
		return allAssetBundlePacks[assetBundlePacksByName[packName]].state == AssetBundlePackState.State.Loaded;
	}

	/// <summary>
	/// An empty list returns true; any unknown name returns false.
	/// </summary>
	public bool GetArePacksLoaded(List<string> packNames)
	{
		for (int i=0; i<packNames.Count; i++)
		{
			if (!assetBundlePacksByName.ContainsKey(packNames[i]) || allAssetBundlePacks[assetBundlePacksByName[packNames[i]]].state != AssetBundlePackState.State.Loaded)
			{
				return false;
			}
		}
		return true;
	}

	public bool GetMightHaveSomethingToDo()
	{
		return mightHaveSomethingToDo;
	}

    public bool HasAssetBundles()
    {
		if (!enableAssetBundles)
		{
			return false;
		}

        if (!initialized)
        {
            Initialize();
        }
        return allAssetBundlePacks.Count > 0;
    }

    public int GetAssetBundlePacksCount()
    {
		if (!enableAssetBundles)
		{
			return 0;
		}

        if (!initialized)
        {
            Initialize();
        }
        return allAssetBundlePacks.Count;
    }

	/// <summary>
	/// True while any pack still needs the network: None, Downloading or DownloadError.
	/// </summary>
	public bool GetHasDownloadsToDo()
	{
		if (!enableAssetBundles)
		{
			return false;
		}

		if (!initialized)
		{
			Initialize();
		}
		int res = 0;
		for (int i=0; i<allAssetBundlePacks.Count; i++)
		{
			if (allAssetBundlePacks[i].state == AssetBundlePackState.State.None ||
			    allAssetBundlePacks[i].state == AssetBundlePackState.State.Downloading ||
			    allAssetBundlePacks[i].state == AssetBundlePackState.State.DownloadError)
			{
				res++;
			}
		}
		
		return res > 0;
	}

    /// <summary>
    /// Counts packs waiting for or in a RAM load (Cached, Downloaded, Loading) and, when asked,
    /// those still needing the network. LoadingFromCache is not among the listed states.
    /// </summary>
    public bool GetHasLoadingToDo(bool countWebDownloadsToo)
    {
		if (!enableAssetBundles)
		{
			return false;
		}

        if (!initialized)
        {
            Initialize();
        }
        int res = 0;
        for (int i = 0; i < allAssetBundlePacks.Count; i++)
        {
            if (allAssetBundlePacks[i].state == AssetBundlePackState.State.Cached ||
                allAssetBundlePacks[i].state == AssetBundlePackState.State.Downloaded ||
                allAssetBundlePacks[i].state == AssetBundlePackState.State.Loading ||
				(countWebDownloadsToo && 
				 (allAssetBundlePacks[i].state == AssetBundlePackState.State.None ||
				 allAssetBundlePacks[i].state == AssetBundlePackState.State.Downloading ||
				 allAssetBundlePacks[i].state == AssetBundlePackState.State.DownloadError)))
            {
                res++;
            }
        }

        return res > 0;
    }

    public bool IsAssetBundleManagerInitialized()
    {
        return AssetBundleManager2.IsInitialized(GetManifestName());
    }

    /// <summary>
    /// Clearing the manifest makes Update treat it as not initialized and start a new
    /// initialization, with the timeout clock restarted from now. timeouted itself is not cleared.
    /// </summary>
    public void InvalidateManifest()
    {
        lastManifestInitializationAttemptStartTime = Time.time;
        AssetBundleManager2.SetAssetBundleManifest(GetManifestName(), null);
    }
	
	/// <summary>
	/// Zero while the manifest is not ready, and 1 when no new foreground packs exist.
	/// </summary>
	public float GetMandatoryPercentage()
	{
		return mandatoryDownloadPerc;
	}

	public bool HasTimeouted()
	{
		return timeouted;
	}

    /// <summary>
    /// Reports Paused while the static flag is set, except when already Idle, so an idle manager
    /// never appears paused.
    /// </summary>
    public DownloadManagerState GetState()
    {
        if (pause && myState != DownloadManagerState.Idle)
        {
            return DownloadManagerState.Paused;
        }
        else 
        {
            return myState;
        }
        
    }
}
