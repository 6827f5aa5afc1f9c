// Stand-in for the CyveNix promo system: asks the game to download the promo bundles and keeps the ones that arrived.
using System;
using System.Collections.Generic;

namespace CyveNix
{
	public abstract class PromoBundlesDownloader
	{
		readonly Dictionary<string, object> bundles = new Dictionary<string, object>();
		readonly HashSet<string> requested = new HashSet<string>();

		internal event Action<string> BundleAvailable;

		protected abstract void TriggerDownload(string bundleId);
		protected abstract void TriggerUnload(string bundleId);

		internal void Request(string bundleId)
		{
			if (bundles.ContainsKey(bundleId) || !requested.Add(bundleId))
			{
				return;
			}
			TriggerDownload(bundleId);
		}

		internal void Release(string bundleId)
		{
			requested.Remove(bundleId);
			if (bundles.Remove(bundleId))
			{
				TriggerUnload(bundleId);
			}
		}

		internal object GetBundleData(string bundleId)
		{
			object data;
			bundles.TryGetValue(bundleId, out data);
			return data;
		}

		public bool IsBundleAvailable(string bundleId)
		{
			return bundles.ContainsKey(bundleId);
		}

		public void OnBundleDownloaded(string bundleId, object bundleData)
		{
			requested.Remove(bundleId);
			bundles[bundleId] = bundleData;
			if (BundleAvailable != null)
			{
				BundleAvailable(bundleId);
			}
		}
	}
}
