/*
 * Forwards the base downloader's bundle download and unload requests to
 * McPromoBundlesDownloadManager.
 */
using UnityEngine;
using CyveNix;

public class SoccerPromoBundlesDownloader : PromoBundlesDownloader
{
	protected override void TriggerDownload(string bundleId)
	{
        McPromoBundlesDownloadManager.Instance.DownloadPromoBundle(bundleId, false);
    }

	protected override void TriggerUnload(string bundleId)
	{
		McPromoBundlesDownloadManager.Instance.UnloadPromoBundle(bundleId);
	}
}
