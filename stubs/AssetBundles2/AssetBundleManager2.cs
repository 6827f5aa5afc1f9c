// Stand-in for the AssetBundles2 asset bundle manager: per manifest, downloads bundles over HTTP into a local cache and loads them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace AssetBundles2
{
	public static class Utility
	{
		public static string GetPlatformName()
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					return "Android";
				case RuntimePlatform.IPhonePlayer:
					return "iOS";
				default:
					return Application.platform.ToString();
			}
		}
	}

	public static class AssetBundleManager2
	{
		const string kBytesDownloadedKey = "AssetBundles2.BytesDownloaded";

		static readonly HttpClient client = new HttpClient();
		static readonly Dictionary<string, HashSet<string>> manifests = new Dictionary<string, HashSet<string>>();
		static readonly Dictionary<string, AssetBundleDownloadOperation> operations = new Dictionary<string, AssetBundleDownloadOperation>();
		static readonly Dictionary<string, AssetBundle> loaded = new Dictionary<string, AssetBundle>();
		static readonly Dictionary<string, string> errors = new Dictionary<string, string>();

		public static event Func<string, string, string> overrideDownloadingURL;

		public static string BaseDownloadingURL { get; private set; }

		public static long BytesDownloadedInThisSession { get; private set; }

		public static long BytesDownloaded
		{
			get
			{
				long bytes;
				long.TryParse(PlayerPrefs.GetString(kBytesDownloadedKey, "0"), out bytes);
				return bytes;
			}
		}

		public static long CacheSpaceOccupied
		{
			get
			{
				DirectoryInfo cache = new DirectoryInfo(CacheRoot);
				if (!cache.Exists)
				{
					return 0;
				}
				long bytes = 0;
				foreach (FileInfo file in cache.GetFiles("*", SearchOption.AllDirectories))
				{
					bytes += file.Length;
				}
				return bytes;
			}
		}

		static string CacheRoot
		{
			get { return Path.Combine(Application.persistentDataPath, "AssetBundles2"); }
		}

		static string Key(string manifestName, string bundleName)
		{
			return manifestName + "/" + bundleName;
		}

		static string CachePath(string manifestName, string bundleName)
		{
			return Path.Combine(CacheRoot, manifestName, bundleName);
		}

		static string GetURL(string manifestName, string bundleName)
		{
			if (overrideDownloadingURL != null)
			{
				foreach (Func<string, string, string> handler in overrideDownloadingURL.GetInvocationList())
				{
					string url = handler(manifestName, bundleName);
					if (url != null)
					{
						return url;
					}
				}
			}
			return BaseDownloadingURL + bundleName;
		}

		internal static void AddDownloadedBytes(long bytes)
		{
			BytesDownloadedInThisSession += bytes;
			PlayerPrefs.SetString(kBytesDownloadedKey, (BytesDownloaded + bytes).ToString());
		}

		public static void SetSourceAssetBundleURL(string absolutePath)
		{
			BaseDownloadingURL = absolutePath + Utility.GetPlatformName() + "/";
		}

		public static AssetBundleLoadManifestOperation Initialize(string manifestName)
		{
			string url = GetURL(manifestName, manifestName);
			Debug.Log("AssetBundles2: loading manifest " + manifestName + " from " + url);
			return new AssetBundleLoadManifestOperation(manifestName, client.GetStringAsync(url));
		}

		internal static void OnManifestFetched(string manifestName, Task<string> fetch)
		{
			if (!fetch.IsCompletedSuccessfully)
			{
				Debug.LogError("AssetBundles2: manifest " + manifestName + " not loaded: " + fetch.Exception.GetBaseException().Message);
				return;
			}
			List<string> bundleNames = new List<string>();
			foreach (string line in fetch.Result.Split('\n'))
			{
				if (line.Trim().Length > 0)
				{
					bundleNames.Add(line.Trim());
				}
			}
			SetAssetBundleManifest(manifestName, bundleNames);
		}

		public static void SetAssetBundleManifest(string manifestName, IEnumerable<string> bundleNames)
		{
			if (bundleNames == null)
			{
				manifests.Remove(manifestName);
				return;
			}
			manifests[manifestName] = new HashSet<string>(bundleNames);
		}

		public static bool IsInitialized(string manifestName)
		{
			return manifestName != null && manifests.ContainsKey(manifestName);
		}

		public static bool BundleBelongsToManifest(string manifestName, string bundleName)
		{
			HashSet<string> bundles;
			return manifestName != null && manifests.TryGetValue(manifestName, out bundles) && bundles.Contains(bundleName);
		}

		public static bool IsAssetBundleInCache(string manifestName, string bundleName)
		{
			return File.Exists(CachePath(manifestName, bundleName));
		}

		static void Poll(string key)
		{
			AssetBundle unloaded;
			if (loaded.TryGetValue(key, out unloaded) && unloaded == null)
			{
				loaded.Remove(key); // unloaded by the engine (a new start)
			}
			AssetBundleDownloadOperation operation;
			if (!operations.TryGetValue(key, out operation) || !operation.IsDone())
			{
				return;
			}
			operations.Remove(key);
			if (string.IsNullOrEmpty(operation.error))
			{
				loaded[key] = operation.assetBundle;
				errors.Remove(key);
			}
			else
			{
				errors[key] = operation.error;
			}
		}

		public static bool IsAssetBundleDownloading(string manifestName, string bundleName)
		{
			string key = Key(manifestName, bundleName);
			Poll(key);
			return operations.ContainsKey(key);
		}

		public static bool IsAssetBundleLoaded(string manifestName, string bundleName)
		{
			string key = Key(manifestName, bundleName);
			Poll(key);
			return loaded.ContainsKey(key);
		}

		public static bool GetAssetBundleError(string manifestName, string bundleName, out string error)
		{
			string key = Key(manifestName, bundleName);
			Poll(key);
			return errors.TryGetValue(key, out error);
		}

		public static AssetBundle GetLoadedAssetBundle(string manifestName, string bundleName, out string error)
		{
			string key = Key(manifestName, bundleName);
			Poll(key);
			errors.TryGetValue(key, out error);
			AssetBundle bundle;
			loaded.TryGetValue(key, out bundle);
			return bundle;
		}

		public static AssetBundleDownloadOperation PreLoadAssetBundle(string manifestName, string bundleName)
		{
			if (!BundleBelongsToManifest(manifestName, bundleName))
			{
				Debug.LogWarning("AssetBundles2: " + bundleName + " is not in manifest " + manifestName);
				return null;
			}
			string key = Key(manifestName, bundleName);
			Poll(key);
			AssetBundleDownloadOperation operation;
			if (operations.TryGetValue(key, out operation))
			{
				return operation;
			}
			AssetBundle bundle;
			if (loaded.TryGetValue(key, out bundle))
			{
				return new AssetBundleDownloadOperation(CachePath(manifestName, bundleName), bundle);
			}
			operation = new AssetBundleDownloadOperation(CachePath(manifestName, bundleName), null);
			if (!IsAssetBundleInCache(manifestName, bundleName))
			{
				string url = GetURL(manifestName, bundleName);
				Debug.Log("AssetBundles2: downloading " + key + " from " + url);
				operation.StartDownload(client, url);
			}
			errors.Remove(key);
			operations[key] = operation;
			return operation;
		}

		public static void AbortAssetBundleDownload(string manifestName, string bundleName)
		{
			string key = Key(manifestName, bundleName);
			AssetBundleDownloadOperation operation;
			if (operations.TryGetValue(key, out operation))
			{
				operation.Abort();
				operations.Remove(key);
			}
		}

		public static void UnloadAssetBundle(string manifestName, string bundleName)
		{
			string key = Key(manifestName, bundleName);
			AssetBundle bundle;
			if (loaded.TryGetValue(key, out bundle))
			{
				loaded.Remove(key);
				if (bundle != null)
				{
					bundle.Unload(false);
				}
			}
		}
	}
}
