/*
 * Batches requests to unload unused assets: a looping coroutine runs the unload only once a page
 * change has been flagged and requests are pending, after any summed delay, then optionally
 * collects garbage; the Now path unloads at once.
 */
using UnityEngine;
using System.Collections;

public class ResourcesUnloaderManager : Manager<ResourcesUnloaderManager> {

	private int unloadRequests;
	private bool gcCollectRequested;

	private bool pageChangedThisFrame;

	private float delay;

	private void Awake(){
		base.Awake();
		unloadRequests = 0;
		gcCollectRequested = false;
		StartCoroutine(UnloadCheckerCoroutine());
	}

	public void RequestUnloadUnusedAssets(bool gcCollect = false, float delay = 0f){
		unloadRequests ++;
		// Delays add up, so requests with 1 and 2 seconds give one 3-second wait before the next
		// check.
		this.delay += delay;
		gcCollectRequested = gcCollectRequested || gcCollect;
	}

	public void RequestUnloadUnusedAssetsNow(bool gcCollect = false){
		unloadRequests ++;
		gcCollectRequested = gcCollectRequested || gcCollect;
		StartCoroutine(UnloadNowCoroutine());
	}

	public void UIManager_OnChangingPage(object sender, UIManager.OnChangingPageEventArgs e){
		pageChangedThisFrame = true;
	}

	private IEnumerator UnloadCheckerCoroutine(){
		yield return null;
		while(Manager<UIManager>.Get() == null){
			yield return null;
		}
		Manager<UIManager>.Get().OnChangingPage += UIManager_OnChangingPage;
		while(true){
			yield return null;
			if (delay > 0f) {
				float thisDelay = delay;
				delay = 0f;
				yield return new WaitForSeconds(thisDelay);
				// A delay requested during the wait restarts the loop so that it is waited for
				// too.
				if (delay > 0f) {
					continue;
				}
			}
			if (pageChangedThisFrame && unloadRequests > 0){
				pageChangedThisFrame = false;
				unloadRequests = 0;
				yield return Resources.UnloadUnusedAssets();
				// Requests arriving during the unload skip the collection and wait for another
				// page change.
				if (unloadRequests > 0) {
					continue;
				}

				if(gcCollectRequested) {
					gcCollectRequested = false;
					System.GC.Collect();
				}
			}
		}
	}

	private IEnumerator UnloadNowCoroutine(){
		unloadRequests = 0;
		yield return Resources.UnloadUnusedAssets();
	}
}
