/*
 * Runs background downloads of stage asset bundles and answers whether a stage's bundle is cached.
 * StartDownloads takes tier data from ConfigurationManager and preloads at most one bundle, the
 * lowest eligible stage id. That operation and its stage id are kept, so a later Download for the
 * same stage returns the same operation. Other Download calls start preloads on demand and report
 * them as unmanaged. Calls that touch bundles first require AssetBundleManager2 to be initialized
 * for the platform manifest.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using AssetBundles2;

public class DownloadsManager : Manager<DownloadsManager>
{
	/// <summary>
	/// Set to the platform name on the first read.
	/// </summary>
	public static string kManifestName
	{
		get { if (_kManifestName == null) _kManifestName = Utility.GetPlatformName(); return _kManifestName; }
	}
	
	private Dictionary<int, TierData>	tiersData;
	/// <summary>
	/// Stage ids recorded here are left out of automatic downloads, and GetDownloadError reads
	/// their messages.
	/// </summary>
	private Dictionary<int, string>     stagesWithError = new Dictionary<int, string>();

	private AssetBundleDownloadOperation asyncDownload = null;
	private int dlStageId;
	private AssetBundleLoadManifestOperation initOp;
	private float nextInitTime;

	private static string _kManifestName = null;

	/// <summary>
	/// A tier is eligible if it is set to auto-download always, or to auto-download on Wi-Fi while
	/// reachability is local area network, and it has no error, is not downloading and is not
	/// cached. The smallest eligible key wins: with stages 5 and 3 both eligible, 3 is returned
	/// with its lowercased name. Returns null and -1 when no tier qualifies.
	/// </summary>
	private string GetNextBundleToDownload(out int nextStageId)
	{
		string				  strBundleName = null;
		nextStageId = -1;
		
		bool available = Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;

		foreach(KeyValuePair<int, TierData> iter in tiersData)
		{
			var	tier = iter.Value;

			if(tier.package == StagePackage.ExternalAutoDownloadAlways || (available && tier.package == StagePackage.ExternalAutoDownloadWifi))
			{
				var strData = tier.stageName.ToLowerInvariant();
				
				var isDownloading = AssetBundleManager2.IsAssetBundleDownloading(kManifestName, strData);
				var isCached = AssetBundleManager2.IsAssetBundleInCache(kManifestName, strData);
				bool invalid = stagesWithError.ContainsKey(iter.Key);
				if (!invalid && !isDownloading && !isCached)
				{
					if (nextStageId == -1 || iter.Key < nextStageId)
					{
						nextStageId = iter.Key;
						strBundleName = strData;
					}
				}
			}
		}

		return strBundleName;
	}

	public void StartDownloads()
	{
		// tiersData is only assigned here, so IsDownloaded(int) and Download(int) depend on this
		// method having run.
		tiersData = ConfigurationManager.Instance.tiersData;
		if (! AssetBundleManager2.IsInitialized(kManifestName))
		{
			return;
		}
		string next = GetNextBundleToDownload(out dlStageId);
		if (!string.IsNullOrEmpty(next))
		{
			asyncDownload = AssetBundleManager2.PreLoadAssetBundle(kManifestName, next);
		}
	}

	/// <summary>
	/// stageId is -1 when the last completed selection found nothing to fetch.
	/// </summary>
	public AssetBundleDownloadOperation GetCurrentDownloadOperation(out int stageId)
	{
		stageId = dlStageId;
		return asyncDownload;
	}

	public bool GetDownloadError(int stageId, out string error)
	{
		return stagesWithError.TryGetValue(stageId, out error);
	}

	public bool IsDownloaded(int stageId)
	{
		if (! AssetBundleManager2.IsInitialized(kManifestName))
			return false;
		
		// This is a Dictionary indexer, so an unknown stageId throws KeyNotFoundException.
		TierData tier = tiersData[stageId];
		var bundleName = tier.stageName.ToLowerInvariant();

		return AssetBundleManager2.IsAssetBundleInCache(kManifestName, bundleName);
	}

	/// <summary>
	/// Takes the bundle name as given, without lowercasing it.
	/// </summary>
	public bool IsDownloaded(string strBundle)
	{
		if (! AssetBundleManager2.IsInitialized(kManifestName))
			return false;
		
		return AssetBundleManager2.IsAssetBundleInCache(kManifestName, strBundle);
	}

	/// <summary>
	/// We download an assetbudle we need but that the downloadsmanager doesn't know
	/// </summary>
	/// <param name="strBundleName"></param>
	public AssetBundleDownloadOperation Download(string strBundleName, out bool unmanaged)
	{
		if (!AssetBundleManager2.IsInitialized(kManifestName))
		{
			unmanaged = false;
			return null;
		}

		var bundleName = strBundleName.ToLowerInvariant();

		unmanaged = true;
		return AssetBundleManager2.PreLoadAssetBundle(kManifestName, bundleName);
	}

	/// <summary>
	/// unmanaged is false for the queued background stage, whose operation is returned. It is also
	/// false for a bundled tier, which returns null because there is nothing to fetch. It is true
	/// when a separate preload is started here.
	/// </summary>
	public AssetBundleDownloadOperation Download(int stageId, out bool unmanaged)
	{
		if (!AssetBundleManager2.IsInitialized(kManifestName))
		{
			unmanaged = false;
			return null;
		}

		if (dlStageId == stageId)
		{
			unmanaged = false;
			return asyncDownload;
		}
		
		var tier = tiersData[stageId];
		if (tier.package == StagePackage.Bundled)
		{
			unmanaged = false;
			return null;
		}
		
		var bundleName = tier.stageName.ToLowerInvariant();

		unmanaged = true;
		return AssetBundleManager2.PreLoadAssetBundle(kManifestName, bundleName);
	}

	/// <summary>
	/// Returns an operation only for a bundle that is already downloading, by calling
	/// PreLoadAssetBundle again. Otherwise it returns null.
	/// </summary>
	public AssetBundleDownloadOperation GetAssetBundleDownloadOperation(string stageName)
	{
		var bundleName = stageName.ToLowerInvariant();
		if (AssetBundleManager2.IsAssetBundleDownloading(kManifestName, bundleName))
		{
			return AssetBundleManager2.PreLoadAssetBundle(kManifestName, bundleName);	
		}
		return null;
	}

	void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// True when the active UI page has UITiersPage or UIChallengeTiersPage. False when there is no
	/// UIManager or no active page.
	/// </summary>
	private bool InCorrectPage()
	{
		if (UIManager.Instance == null)
			return false;
		UIPage uiPage = UIManager.Instance.ActivePage;
		if (uiPage == null)
			return false;
		return uiPage.GetComponent<UITiersPage>() != null || uiPage.GetComponent<UIChallengeTiersPage>() != null;
	}
}
