/*
 * Downloads promo asset bundles in the background through AssetBundleManager2. Each frame, the
 * manager's Update first initializes two manifests, "<platform>_promo" and "<platform>_pom",
 * retrying about once a second. It then waits until UIRoot exists before driving each queued
 * McPromoBundle. A bundle's BeginDownload picks the first manifest that contains it and preloads
 * it. An error resets the bundle for another try two seconds later, and a loaded bundle is
 * finished, reported to SoccerPromotions unless silent, and dropped from the active list.
 * DownloadPromoBundle queues or requeues a bundle, and UnloadPromoBundle forgets it and unloads
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using AssetBundles2;

/// <summary>
/// Holds one bundle's download state: which manifest it belongs to, whether its download has
/// started or finished, and when it may retry.
/// </summary>
public class McPromoBundle
{
	public readonly string AssetID;
	/// <summary>
	/// When true, FinishDownload skips the SoccerPromotions notification.
	/// </summary>
	public bool SilentMode = false;
	
	AssetBundleDownloadOperation m_pDownloadOp = null;
	
	string assetBundleManifestName = null;
	
	public McPromoBundle(string assetID)
	{
		AssetID = assetID;
	}
	
	/// <summary>
	/// Stays null until BeginDownload has found a manifest for this asset id.
	/// </summary>
	public AssetBundle LoadedBundle
	{
		get
		{
			string outError = string.Empty;
			return assetBundleManifestName != null ? AssetBundleManager2.GetLoadedAssetBundle(assetBundleManifestName, AssetID, out outError) : null;
		}
	}
	
	public string AssetBundleManifestName
	{
		get{ return assetBundleManifestName; }
	}
		
	/// <summary>
	/// Update skips starting this bundle while realtimeSinceStartup &lt;= this value; -1 means no
	/// wait.
	/// </summary>
	float m_fNextDownloadTime = -1;
	
	public float NextTryDownloadTime
	{
		get{ return m_fNextDownloadTime; }
		set{ m_fNextDownloadTime = value; }
	}
	
	bool m_DownloadStarted = false;
	public bool DownloadStarted
	{
		get{ return m_DownloadStarted; }
	}
		
	bool m_DownloadFinished = false;
	public bool DownloadFinished
	{
		get{ return m_DownloadFinished; }
	}
	
	/// <summary>
	/// Clearing both flags makes the next Update call BeginDownload again; the manifest name is
	/// kept until then.
	/// </summary>
	public void ResetDownload()
	{
		m_pDownloadOp = null;
		m_DownloadStarted = false;
		m_DownloadFinished = false;
	}
	
	public void BeginDownload()
	{
		//determinate manifestName
		assetBundleManifestName = null;
		// Manifests are tried in GetAllManifestNames order, and the first one that lists AssetID
		// wins.
		string[] allManifestNames = McPromoBundlesDownloadManager.GetAllManifestNames();
		for(int i=0;i<allManifestNames.Length;++i)
		{
			if(AssetBundleManager2.BundleBelongsToManifest(allManifestNames[i], AssetID))
			{
				assetBundleManifestName = allManifestNames[i];
				break;
			}
		}
		
		if(assetBundleManifestName == null)
		{
			m_DownloadStarted = true;
			m_DownloadFinished = true;
			m_pDownloadOp = null;
		}
		
		
		if(m_pDownloadOp == null)
		{
			bool alreadyCachedVariant = (AssetBundleManager2.IsAssetBundleInCache(assetBundleManifestName, AssetID));
			
			m_pDownloadOp = AssetBundleManager2.PreLoadAssetBundle(assetBundleManifestName, AssetID );
			m_DownloadStarted = true;
			// If PreLoadAssetBundle returns no operation, the bundle is marked finished right
			// away.
			m_DownloadFinished = (m_pDownloadOp == null);
		}	
	}
    
	/// <summary>
	/// Clears the operation and reports the bundle to SoccerPromotions unless SilentMode is set.
	/// </summary>
	public void FinishDownload()
	{
		m_DownloadFinished = true;
		m_pDownloadOp = null;
		
		if(!SilentMode)
		   SoccerPromotions.Instance.OnPromoBundleDownloaded(this);
	}
		
	public bool IsDownloadedCompleted()
	{
		// With no operation held this is false, so a bundle reset or finished never reads as
		// completed.
		return (m_pDownloadOp != null) && m_pDownloadOp.IsDone();
	}
	
	public bool UpdateDownload()
	{
		bool downloaded = IsDownloadedCompleted();
		if(downloaded)
		{
			FinishDownload();
		}
		
		return downloaded;
	}
}

//---------------------------------------------------------------------
//---------------------------------------------------------------------
//---------------------------------------------------------------------

public class McPromoBundlesDownloadManager : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake, so the last manager to wake is the one reachable here.
	/// </summary>
	public static McPromoBundlesDownloadManager Instance;
	
	static string _kManifestName = null;
	/// <summary>
	/// Built once from the platform name and cached on first use.
	/// </summary>
	public static string kManifestName
	{
		get
		{
			if (_kManifestName == null) 
				_kManifestName = AssetBundles2.Utility.GetPlatformName() + "_promo";
			return _kManifestName;
		}
	}
	
	static string _kPomManifestName = null;
	public static string kPomManifestName
	{
		get
		{
			if (_kPomManifestName == null) 
				_kPomManifestName = AssetBundles2.Utility.GetPlatformName() + "_pom";    //per online message
			return _kPomManifestName;
		}
	}
	
	public static string[] GetAllManifestNames()
	{
		// The order matters: BeginDownload takes the first match, so the promo manifest is
		// preferred over the pom one.
		return new string[]{kManifestName, kPomManifestName};
	}
	
	void Awake()
	{
		Instance = this;
		m_kDownloadedBundles = new Dictionary<string, McPromoBundle>();
		m_kActiveDownloads = new List<McPromoBundle>();
	}
	
	/// <summary>
	/// Every bundle requested and not yet unloaded, keyed by asset id; m_kActiveDownloads is the
	/// subset Update is still driving.
	/// </summary>
	Dictionary<string, McPromoBundle> m_kDownloadedBundles;
	List<McPromoBundle> m_kActiveDownloads;
	
	
	AssetBundleLoadManifestOperation m_pInitOperation = null;
	AssetBundleLoadManifestOperation m_pPomInitOperation = null;
	
	/// <summary>
	/// One retry time is shared by both manifest initializations.
	/// </summary>
	float m_fNextInitTime = 0.0f;
	
	void Update()
	{
		//initialize base
		if ( !AssetBundles2.AssetBundleManager2.IsInitialized(kManifestName) || m_pInitOperation != null )
		{
			if ( m_pInitOperation == null )
			{
				if ( Time.realtimeSinceStartup >= m_fNextInitTime )
				{
					// Offline, the next attempt moves 1 second past the old value, not past now.
					// From 0 at time 10, it becomes 1, which is still due, so reachability is
					// checked again on the next frame.
					if( Application.internetReachability != NetworkReachability.NotReachable)
						m_pInitOperation = AssetBundles2.AssetBundleManager2.Initialize(kManifestName);
					else
						m_fNextInitTime += 1.0F;
				}
			}
			else if ( m_pInitOperation.IsDone() )
			{
				m_pInitOperation = null;
				// The init operation ended without initializing the manifest, so the next attempt
				// is scheduled 1 second from now.
				if ( !AssetBundles2.AssetBundleManager2.IsInitialized(kManifestName) )
				{
					m_fNextInitTime = Time.realtimeSinceStartup+1.0f;
				}
			}
			
			if ( !AssetBundles2.AssetBundleManager2.IsInitialized(kManifestName) )
				return;
		}
		
		//initialize pom
		if ( !AssetBundles2.AssetBundleManager2.IsInitialized(kPomManifestName) || m_pPomInitOperation != null )
		{
			if ( m_pPomInitOperation == null )
			{
				// This uses the same m_fNextInitTime as the base manifest, so a failure on one
				// delays the other.
				if ( Time.realtimeSinceStartup >= m_fNextInitTime )
				{
					if( Application.internetReachability != NetworkReachability.NotReachable)
						m_pPomInitOperation = AssetBundles2.AssetBundleManager2.Initialize(kPomManifestName);
					else
						m_fNextInitTime += 1.0F;
				}
			}
			else if ( m_pPomInitOperation.IsDone() )
			{
				m_pPomInitOperation = null;
				if ( !AssetBundles2.AssetBundleManager2.IsInitialized(kPomManifestName) )
				{
					m_fNextInitTime = Time.realtimeSinceStartup+1.0f;
				}
			}
			
			if ( !AssetBundles2.AssetBundleManager2.IsInitialized(kPomManifestName) )
				return;
		}
					
		if(UIRoot.Instance == null)
			return;//don't try to load before main startup
		
		int activeCount = m_kActiveDownloads.Count;
		
		// The loop walks backwards so RemoveAt(i) does not skip the entry that shifts into slot i.
		for(int i=activeCount-1;i>=0;--i)
		{
			McPromoBundle promoBundle = m_kActiveDownloads[i];
			
			if(!promoBundle.DownloadStarted)
			{
				if(Time.realtimeSinceStartup <= promoBundle.NextTryDownloadTime)
				   continue;
				promoBundle.BeginDownload();
			}
			else
			{
				//wait for the bundle to be loaded
				//check for error
				string error = null;
				// On a load error the bundle stays in the active list but is reset to start over 2
				// seconds later.
				if ((AssetBundleManager2.GetAssetBundleError(promoBundle.AssetBundleManifestName, promoBundle.AssetID, out error)))
				{
					promoBundle.ResetDownload();
					promoBundle.NextTryDownloadTime = Time.realtimeSinceStartup+2.0f;
					continue;
				}
				
				//check if the asset bundle has loaded yet
				if (AssetBundleManager2.IsAssetBundleLoaded(promoBundle.AssetBundleManifestName, promoBundle.AssetID))
				{
					AssetBundle bundle = AssetBundleManager2.GetLoadedAssetBundle(promoBundle.AssetBundleManifestName, promoBundle.AssetID, out error);
			        // A loaded flag without a bundle object leaves the entry active, to be checked
			        // again next frame.
			        if (bundle != null)
					{
						promoBundle.FinishDownload();
						m_kActiveDownloads.RemoveAt(i);
					}
				}
			}
		}
	}
	
	
	public void UnloadPromoBundle(string strAssetID)
	{
		// The indexer throws if the asset id was never requested or was already unloaded.
		string manifestName = m_kDownloadedBundles[strAssetID].AssetBundleManifestName;
		m_kDownloadedBundles[strAssetID] = null;
		m_kDownloadedBundles.Remove(strAssetID);
		AssetBundles2.AssetBundleManager2.UnloadAssetBundle(manifestName, strAssetID);
		// Asks the resource unloader to release assets the removed bundle left unused.
		Manager<ResourcesUnloaderManager>.Get().RequestUnloadUnusedAssets(true, 0f);
	}
	
	public void DownloadPromoBundle(string strAssetID, bool silentMode=false)
	{
		// A repeat request resets the existing bundle and removes it from the active list first,
		// so it is queued only once.
		if(m_kDownloadedBundles.ContainsKey(strAssetID))
		{
			//retry this one
			m_kDownloadedBundles[strAssetID].ResetDownload();
			m_kActiveDownloads.Remove( m_kDownloadedBundles[strAssetID] );
		}
		else
		{
			McPromoBundle newBundle = new McPromoBundle(strAssetID);
			m_kDownloadedBundles.Add(strAssetID, newBundle);
		}
		
		// The silent flag follows the latest request, even for a bundle that was already queued.
		m_kDownloadedBundles[strAssetID].SilentMode = silentMode;
		m_kActiveDownloads.Add(m_kDownloadedBundles[strAssetID]);		
	}
}
