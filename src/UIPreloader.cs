/*
 * Runs the startup loading screen. Awake sets the screen and frame-rate options, and Start clears
 * any leftover waiting panel and then launches LoadLevel. LoadLevel sets the asset bundle URLs and
 * waits for configuration data. It then starts downloads and logins and, when needed, loads the
 * main scene additively while the frozen loader clip acts as a progress bar. Finally it starts the
 * session and destroys the preloader's parent object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static BuildConfigurationHandling;
using LorreLio;
using AssetBundles2;

public class UIPreloader : MonoBehaviour
{
	public static string DEFAULT_SCENE		= "Stage_02";
	public static string DEFAULT_PAGE		= "MainPage";
	
	public static bool isHighQuality;
	public GameObject loadingIcon;
	public Animation loader;
	protected string loaderClip;
	protected AsyncOperation asyncLoad;

	public static bool preloading = false;

	string 	strSceneNameLoaded;

	void Awake()
	{
		Screen.fullScreen = true;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		strSceneNameLoaded = Application.loadedLevelName;
		
		float	frequency = 1.0f; //GHz
		string	processorType = SystemInfo.processorType;
		// Extracts a clock speed from text such as "CPU @ 2.40GHz": iPosGHz finds "GHz", iPostGHz
		// the last space or '@' before it, and the text between them, "2.40", is parsed; otherwise
		// frequency stays at 1 GHz.
		int		iPosGHz = processorType.LastIndexOf("GHz");
		int		iPostGHz = iPosGHz > 0 ? processorType.LastIndexOfAny(" @".ToCharArray(), iPosGHz) : -1;
		if (iPosGHz > -1 && iPostGHz > -1)
		{
			string	frequencyStr = processorType.Substring(iPostGHz + 1, iPosGHz - iPostGHz - 1);
			if (!float.TryParse(frequencyStr, out frequency))
			{
				frequency = 1.0f; //if the frequency is not parsable default to 1Ghz
			}
		}
		int coreCount = SystemInfo.processorCount;
		Application.targetFrameRate = 60;	

		isHighQuality = true;
		
		loaderClip = loader.clip.name;
	}

	void Start()
	{
		TimeManager.Instance.avoidApplicationPause = true;

		GameObject waitingPanel = GameObject.Find("DontDestroyOnLoad");
		if (waitingPanel != null)
		{
			UIRoot.Instance.RemoveWaitingPanel();
			DestroyImmediate(waitingPanel);
		}

		// The coroutine is hosted by ServerConnection, so its lifetime follows that object rather
		// than this component.
		ServerConnection.Instance.StartCoroutine(LoadLevel());
	}
	
	void Update()
	{
		if (loadingIcon.activeInHierarchy)
		{
			UIRoot.loadingRotZ += TimeManager.Instance.MasterSource.DeltaTime * 150.0f % 360.0f;
			loadingIcon.transform.eulerAngles = new Vector3(0.0f, 0.0f, -UIRoot.loadingRotZ);
		}
	}
	
	void OnDestroy()
	{
		preloading = false;
	}
	
	IEnumerator LoadLevel()
	{
		preloading = true;
		
		loader.Play(loaderClip);
		// Speed 0 freezes the clip so normalizedTime can be set by hand as a 0 to 1 progress
		// value.
		loader[loaderClip].speed = 0.0f;
		loader[loaderClip].normalizedTime = 0.0f;

		AssetBundleManager2.overrideDownloadingURL += AssetBundleManager2_overrideDownloadingURL;
		// Slashes are normalised so that base "A/" or "A" with postfix "/B/" both give "A/B/".
		AssetBundleManager2.SetSourceAssetBundleURL(AssetBundlePathData.GetCurrentValue().TrimEnd('/') + "/" + AssetBundlePostfixData.GetCurrentValue().Trim('/') + "/");

		yield return new WaitForEndOfFrame();

		while (!ConfigurationManager.Instance.dataReady)
		{
			yield return new WaitForEndOfFrame();
		}

		Manager<DownloadsManager>.Get().StartDownloads();

		if (SoccerSocialPlatformManager.Instance != null && SoccerSocialPlatformManager.Instance.IsLoggedIn == false)
		{
			SoccerSocialPlatformManager.Instance.Initialize();
			SoccerSocialPlatformManager.Instance.PreloaderLogin();
		}

		SoccerFacebook.Instance.Initialize();

		yield return new WaitForEndOfFrame();

		// Only when started from the preloader scene is "main" loaded, and additively, so the
		// preloader objects stay alive until destroyed below.
		if (strSceneNameLoaded == "preloader")
		{
			AsyncOperation asyncLoad = null;
			asyncLoad = Application.LoadLevelAdditiveAsync("main");
			while(!asyncLoad.isDone)
			{
				loader[loaderClip].normalizedTime = asyncLoad.progress;
				yield return new WaitForEndOfFrame();
			}
			asyncLoad = null;
		}
		
		loader[loaderClip].normalizedTime = 1.0f;
		
		yield return new WaitForEndOfFrame();
		
		GameManager.Instance.InitSession();
		
		LoginManager.Instance.PreloaderLogin("Preloader", true);

		preloading = false;

		Manager<ResourcesUnloaderManager>.Get().RequestUnloadUnusedAssetsNow(false);
		
		Destroy(transform.parent.gameObject);
	}

	/// <summary>
	/// When the manifest name starts with the platform name, the base URL is cut before its last
	/// occurrence of that name and manifest/bundle is appended: base ".../v1/Plat/" with manifest
	/// "Plat" gives ".../v1/Plat/bundle". Other manifests return null. The base URL must contain
	/// the platform name, or Substring receives -1.
	/// </summary>
	private static string AssetBundleManager2_overrideDownloadingURL(string manifest, string bundleName)
    {
		string platformName = AssetBundles2.Utility.GetPlatformName();
		if (manifest.IndexOf(platformName) == 0)
		{
			string baseURL = AssetBundleManager2.BaseDownloadingURL;
			baseURL = baseURL.Substring(0, baseURL.LastIndexOf(platformName));

			return baseURL + manifest + "/" + bundleName;
		}
		else
		{
			return null;
		}
    }

	/// <summary>
	/// Calls to Log are compiled in only when UNITY_EDITOR or ZALLENO is defined.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("ZALLENO")]
	private static void Log(string logStr)
	{
	}
}
