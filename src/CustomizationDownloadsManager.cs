/*
 * Registers the contents of customization asset bundles with CharacterCustomizationManager as each
 * pack finishes loading. A static instance is set in Awake and cleared in OnDestroy, with
 * FindObjectOfType as the fallback lookup.
 */
using UnityEngine;
using System.Collections.Generic;
using AssetBundles2;

public class CustomizationDownloadsManager : AssetBundleDownloadsManager
{
	/// <summary>
	/// Returns the cached instance and searches the scene only when none is set, for example before
	/// Awake has run.
	/// </summary>
	public static CustomizationDownloadsManager Get()
	{
		if (null == instance)
		{
			instance = FindObjectOfType<CustomizationDownloadsManager>();
		}
		return instance;
	}

	private static CustomizationDownloadsManager instance = null;
	private static bool isDestroyed = false;

	void Awake()
	{
		instance = this;
		isDestroyed = false;
		base.Awake();
	}

	protected void OnDestroy()
	{
		instance = null;
		isDestroyed = true;
	}

	/// <summary>
	/// The manifest name is the platform name, computed on the first call and reused after that.
	/// </summary>
	protected override string GetManifestName()
	{
		if (_kManifestName == null)
			_kManifestName = Utility.GetPlatformName();

		return _kManifestName;
	}

	/// <summary>
	/// Scans the loaded assets three times. Character models are registered one by one, ball models
	/// are appended to AllBallCustomizationModels, and GameObjects carrying AttachableMesh are
	/// gathered and handed over as one batch, but only when at least one was found. The base call
	/// runs in every case, even when packState or its assets are null.
	/// </summary>
	protected override void FinalizeLoading(AssetBundlePackState packState)
	{
		if (packState != null && packState.loadingOp != null && packState.loadingOp.allAssets != null){
			CharacterCustomizationModelSO characterModel;
			for (int i = 0; i < packState.loadingOp.allAssets.Length; ++i)
			{
				characterModel = packState.loadingOp.allAssets[i] as CharacterCustomizationModelSO;
				if ( characterModel != null )
				{
					Manager<CharacterCustomizationManager>.Get().AddCharacterCustomizationModel(characterModel);
				}
			}

			BallCustomizationModelSO ballCustomizationModel;
			for (int i = 0; i < packState.loadingOp.allAssets.Length; ++i)
			{
				ballCustomizationModel = packState.loadingOp.allAssets[i] as BallCustomizationModelSO;
				if ( ballCustomizationModel != null )
				{
					Manager<CharacterCustomizationManager>.Get().AllBallCustomizationModels.Add(ballCustomizationModel);
				}
			}

			var allAttachableMeshes = new List<AttachableMesh>();
			for (int i = 0; i < packState.loadingOp.allAssets.Length; ++i)
			{
				GameObject tmpGo = packState.loadingOp.allAssets[i] as GameObject;
				if (tmpGo != null)
				{
					AttachableMesh attachableMesh = tmpGo.GetComponent<AttachableMesh>();
					if (attachableMesh != null)
					{
						allAttachableMeshes.Add(attachableMesh);
					}
				}
			}
			if (allAttachableMeshes.Count > 0)
			{
				Manager<CharacterCustomizationManager>.Get().AddAttachableMeshes(allAttachableMeshes);
			}
		}

		base.FinalizeLoading(packState);
	}
}
