/*
 * Downloads and loads asset bundles for the "kits" manifest through the base manager, keeping one
 * static instance. After a pack loads, it scans the assets for GameObjects named
 * "data_<number>..." and passes each one's first child RectTransform to OfficialKitsManager as
 * that kit's banner, then finishes with the base finalization.
 */
using UnityEngine;
using AssetBundles2;

public class OfficialKitsDownloadsManager : AssetBundleDownloadsManager 
{
	private static OfficialKitsDownloadsManager instance = null;
	
	// Whether this instance has been destroyed
	private static bool isDestroyed = false;
	
	void Awake()
	{
		// The last Awake wins. The destroyed flag is cleared so that a recreated manager counts as
		// alive.
		instance = this;
		isDestroyed = false;
		// Here we don't LoadPackInRam because we need the previous kits version loaded and running for the gameplay
		defaultLoadPackageInRam = false;

		// The flag is set before base.Awake so the value is already in place when the base runs.
		base.Awake();
	}
	
	protected void OnDestroy()
	{
		instance = null;
		isDestroyed = true;
	}

	public static OfficialKitsDownloadsManager Get()
	{
		// Falls back to a scene search when no instance is registered, e.g. before Awake or after
		// OnDestroy; it can still return null.
		if(null == instance)
		{
			instance = GameObject.FindObjectOfType<OfficialKitsDownloadsManager>();
		}
		
		return instance;
	}

	protected override string GetManifestName()
	{
		if(_kManifestName == null)
		{
			// Built once and cached, e.g. platform name P gives "P_kits".
			_kManifestName = Utility.GetPlatformName() + "_" + "kits";
		}
		
		return _kManifestName;
	}

	protected override void FinalizeLoading(AssetBundleDownloadsManager.AssetBundlePackState packState)
	{
		if (packState != null && packState.loadingOp != null && packState.loadingOp.allAssets != null)
		{
			for (int i = 0; i < packState.loadingOp.allAssets.Length; i++)
			{
				GameObject assetGO = packState.loadingOp.allAssets[i] as GameObject;
				if (assetGO != null)
				{
					if (assetGO.name.StartsWith("data_"))
					{
						// "data_12_x" splits into "data", "12" and "x", giving kitId 12. A
						// non-numeric second part or a childless object is skipped.
						string[] data = assetGO.name.Split(new char[]{'_'});
						if (data.Length >= 2)
						{
							int kitId;
							if (int.TryParse(data[1], out kitId) && assetGO.transform.childCount > 0)
							{
								RectTransform kitBannerRect = assetGO.transform.GetChild(0).transform as RectTransform;
								if (kitBannerRect != null)
								{
									Manager<OfficialKitsManager>.Get().BannerPrefabLoaded(kitId, kitBannerRect);
								}
							}
						}
					}
				}
			}
		}

		// Runs for every packState, including null or one without assets.
		base.FinalizeLoading(packState);
	}
}
