/*
 * Runs the country top-contributors popup. Showing it subscribes to WclManager's update event,
 * requests the leaderboard and plays the entry animation. When the event fires, it fills the
 * scroller and sets up a footer that pins the local player's row. The footer's state reshapes the
 * scroll mask so the pinned row does not cover list items. Closing only flips the animator flag;
 * Update pops the popup once the animator is back in its PopupStart state, and OnHide unsubscribes
 * from the event.
 */
using SmartScrollerNamepace = UI.SmartScroller;
using UnityEngine;
using UnityEngine.UI;
using System;
using soccer;

public class WclTopContributorsPopup : MonoBehaviour {
	public LocalizedText title;
	public SmartScrollerNamepace.SScrollerController controller;
	public SmartScrollerNamepace.SScrollerItemFocus footer;
	public RectTransform scrollerMask;
	public RectTransform scrollerContainer;

	public WclTopContributorItem prefab;

	public Animator anim;
	public Image loading;
	public Image headerFlag;

	private static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");
	private bool exiting;

	void OnShow(UIPopup popup){
		// Subscribing before the request means a reply raised during the call is still caught.
		Manager<WclManager>.Get().OnTopContributorsUpdate += OnDataArrived;
		Manager<WclManager>.Get().OnCountryLeaderboardRequest();
		loading.gameObject.SetActive(true);
		headerFlag.sprite = Manager<UIData>.Get().GetCountryFlagSprite(Manager<WclManager>.Get().userCountry.country_code);

		anim.Play("PopupStart");
		anim.SetBool("entering", true);

		GameAudioManager.Instance.PlaySound("menu_panel", false);

		// Cleared so that ClosePopupInternal can start an exit again for this showing.
		exiting = false;
	}

	void OnHide(UIPopup popup){
		ClosePopupInternal();
		Manager<WclManager>.Get().OnTopContributorsUpdate -= OnDataArrived;
	}

	private void OnDataArrived(){
		loading.gameObject.SetActive(false);
		title.SetLocalizationId("world_top_contributors", "$", Manager<WclManager>.Get().topContributorsData.country_code, true);
		controller.Setup(prefab, Manager<WclManager>.Get().topContributorsData.top_contributors.Count, 0, 0);

		footer.OnStateChanged += OnFooterStateChanged;
		
		int playerIndex = GetPlayerIndex();
		// The footer shows only when the player is in the list; otherwise it is hidden and focus
		// falls back to index 0.
		if(footer.gameObject.activeSelf != playerIndex >= 0)
			footer.gameObject.SetActive(playerIndex >= 0);
		footer.FocusOn(playerIndex < 0 ? 0 : playerIndex, 1, 0.5f);
	}

	private int GetPlayerIndex(){
		for(int i=0; i<Manager<WclManager>.Get().topContributorsData.top_contributors.Count; i++){
			if(Manager<WclManager>.Get().topContributorsData.top_contributors[i].user_id == PlayerData.Instance.userData.id){
				return i;
			}
		}

		return -1;
	}

	private void OnFooterStateChanged(SmartScrollerNamepace.SScrollerItemFocus.State state, SmartScrollerNamepace.SScrollerItemFocus.State prevState){
		// In the Bottom state the mask's lower edge rises by the footer height plus this padding.
		// In the Top state the mask's upper edge drops by the same amount and the container's top
		// grows by it. Any other state resets all three offsets to zero.
		float padding = 2;
		if(state == SmartScrollerNamepace.SScrollerItemFocus.State.Bottom){
			scrollerMask.offsetMin = new Vector2(scrollerMask.offsetMin.x, footer.parentSize.y + padding);
			scrollerMask.offsetMax = new Vector2(scrollerMask.offsetMax.x, 0);

			scrollerContainer.offsetMax = new Vector2(scrollerContainer.offsetMax.x, 0);
		}else if(state == SmartScrollerNamepace.SScrollerItemFocus.State.Top){
			scrollerMask.offsetMin = new Vector2(scrollerMask.offsetMin.x, 0);
			scrollerMask.offsetMax = new Vector2(scrollerMask.offsetMax.x, -(footer.parentSize.y + padding));

			scrollerContainer.offsetMax = new Vector2(scrollerContainer.offsetMax.x, footer.parentSize.y + padding);
		}else{
			scrollerMask.offsetMin = new Vector2(scrollerMask.offsetMin.x, 0);
			scrollerMask.offsetMax = new Vector2(scrollerMask.offsetMax.x, 0);

			scrollerContainer.offsetMax = new Vector2(scrollerContainer.offsetMax.x, 0);
		}
	}

	public void OnBackButtonAction () {
		ClosePopupInternal();
	}

	void ClosePopupInternal(){
		// The click sound plays on every call, even while an exit is already running.
		GameAudioManager.Instance.PlaySound("click", false);

		if(exiting) {
			return;
		}

		exiting = true;
		anim.SetBool("entering", false);
	}

	void Update() {
		if(exiting) {
			// Once exiting, reaching the PopupStart state counts as the end of the exit animation,
			// and only then is the popup removed.
			if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId) {
				UIManager.Instance.PopPopup();
			}
		}
	}
}
