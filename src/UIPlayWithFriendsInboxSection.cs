/*
 * Shows a list of gift tokens in a pooled scroller that reuses a small set of item views for all
 * entries. On the first enable the component sizes items so that a whole number of them fills the
 * viewport. Each fill then waits for friend data to finish loading and merges gifts, gift requests
 * and suggestions into one list. It reuses or creates the views and then re-enables scrolling and
 * the buttons. As the scroller's current index changes, views are moved from one end of the pool
 * to the other and bound to new entries. Accept, exit and coin animations share state with the
 * fill, so the list can be rebuilt and the scroll position restored.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Mit_Facebook.Utils;

using soccer;

using UnityEngine.UI;

public class UIPlayWithFriendsInboxSection : MonoBehaviour
{
	public UIGiftRequestItem requestItemPrefab;

	public ScrollerController scrollerController;
	public Transform scrollerContentTransform;
	public GameObject scrollerRootGo;
	public GameObject acceptAllButton;
	public GameObject inviteButton;
	public GameObject requestButton;
	public GameObject noGiftsGo;
	public Text tfNoGiftsTitle;
	public Text tfNoGiftsDescr;

	/// <summary>
	/// Count of item exit animations still pending. StartGiftRequestExitAnim sets it to 1 and
	/// SetWaitingExitAnimCompleted can set any value. OnGiftRequestItemAnimEnded lowers it and
	/// clamps it at zero.
	/// </summary>
	private int waitingTotExitAnimCompleted = 0;

	/// <summary>
	/// The scroller's own out-of-scroll setting, captured on the first enable. FillScroller
	/// switches it off while it works and then restores it.
	/// </summary>
	private bool disactivateItemsOutOfScroll = false;

	/// <summary>
	/// Whole number of items that fit the viewport, kept as a float. It is computed once.
	/// </summary>
	private float howManyItemsOnScreen = 0;

	/// <summary>
	/// While true, Signal_OnActualItemChanged ignores index changes because the pool and entries
	/// are being rebuilt.
	/// </summary>
	private bool fillingScroller = false;
	/// <summary>
	/// Set only by RefillScroller. The run started from OnEnable is not stored here.
	/// </summary>
	private Coroutine fillScrollerCoroutine = null;
	/// <summary>
	/// Saved by StartGiftAcceptedAnim and reset to 0 on every enable. The end of FillScroller
	/// scrolls back to it if it is still in range.
	/// </summary>
	private int lastScrollerActualItemIdx = 0;

	/// <summary>
	/// Item whose accept is in progress. StartAcceptAllCoinsAnim clears it, and
	/// OnFacebookRequestFailure falls back to it.
	/// </summary>
	private UIGiftRequestItem acceptingRequestItem = null;

	/// <summary>
	/// Gifts, then requests, then suggestions. An index into this list is a scroller item index.
	/// </summary>
	private List<GiftToken> scrollerEntries = null;
	private bool isInitialized = false;
	/// <summary>
	/// Set when an item's exit animation ends. FillScroller reads it when the list has become
	/// empty, to drive the gift popup counter.
	/// </summary>
	private bool acceptedAGift = false;

	private void OnEnable()
	{
		// Layout is computed only on the first enable.
		if (!isInitialized)
		{
			disactivateItemsOutOfScroll = scrollerController.disactivateItemsOutOfScroll;

			// get scrollerContent height in screen space
			Vector3[] v = new Vector3[4];
			RectTransform rt = scrollerController.GetComponent<RectTransform>();
			rt.GetWorldCorners(v);
			// Height from the bottom-left corner (0) to the top-left corner (1) in world space.
			// Dividing by the root scale turns it into canvas units.
			float h = v[1].y - v[0].y;

			// Example with a 1100-unit viewport, itemSize 180 and itemsSpace 20: 1100/200 = 5.5,
			// truncated to 5 items. itemSize becomes (1100 - 100)/5 = 200, so the items stretch to
			// fill the height exactly. offset becomes (int)(550 - 110) = 440.
			float rootScaleY = UIRoot.Instance.GetComponent<RectTransform>().localScale.y;

			// how many items on screen
			howManyItemsOnScreen = h / rootScaleY / (scrollerController.itemSize + scrollerController.itemsSpace);

			// integer part
			howManyItemsOnScreen = (int)howManyItemsOnScreen;

			// update item size
			scrollerController.itemSize = (h / rootScaleY - scrollerController.itemsSpace * howManyItemsOnScreen) / howManyItemsOnScreen;

			// update scroller offset
			scrollerController.offset = (int)(h * 0.5f / rootScaleY - (scrollerController.itemSize * 0.5f + scrollerController.itemsSpace * 0.5f));

			acceptedAGift = false;

			isInitialized = true;
		}

		// Labels are localised again on every enable, not just the first.
		acceptAllButton.GetComponentInChildren<Text>().text = LocalizationManager.Instance.GetLocaleString("gifting_accept_all");
		inviteButton.GetComponentInChildren<Text>().text = LocalizationManager.Instance.GetLocaleString("friends_invite_propose_title");
		tfNoGiftsTitle.text = LocalizationManager.Instance.GetLocaleString("gifting_no_gifts_to_collect_title");
		tfNoGiftsDescr.text = LocalizationManager.Instance.GetLocaleString("gifting_no_gifts_to_collect_descr");

		lastScrollerActualItemIdx = 0;
		// Each enable refills from scroll position 0.
		StartCoroutine(FillScroller());

		// A start time of -1 marks the coin animation as idle.
		coinsAnimStartTime = -1;
		coinsAnim.ResetAll();
	}

	private void OnDisable()
	{
		// Stops the coin sound in case the panel closes mid-animation.
		GameAudioManager.Instance.StopSound("menu_money_in");
	}

	public void Signal_OnAcceptAllRelease()
	{
		GiftingManager.Instance.OnAcceptAll();
	}

	public void Signal_OnRequestRelease()
	{
		UIRoot.Instance.ShowSendGiftsPanel(true);
	}

	public void Signal_OnInviteRelease()
	{
		PlayWithFriendsManager.Instance.InviteFriendsByNativeSelector(null);
	}

	/// <summary>
	/// Receives the scroller's new current index. The pool holds the visible views plus
	/// scrollerPlus spares on each side, and pool slot i shows entry idx + i - scrollerPlus.
	/// </summary>
	private void Signal_OnActualItemChanged(int idx)
	{
		// prevActualItemIdx stays at -1 here, so the first change after a fill binds every slot.
		if (fillingScroller)
			return;

		int i, realIdx, itemIdx;
		GameObject childGo;
		if (prevActualItemIdx < 0)
		{
			// startup
			for (i = 0; i < howManyItemsOnScroller; i++)
			{
				itemIdx = i;
				// Example: idx 3 with 5 items on screen gives 7 slots bound to entries 2 through
				// 8.
				realIdx = idx + i - scrollerPlus;

				childGo = scrollerController.GetItemFromPool(itemIdx, false);

				if (childGo != null)
				{
					// Slots outside the entry range are moved to the index -5 position, reparented
					// to the scroller's parent and hidden.
					if (realIdx < 0 || realIdx >= scrollerEntries.Count)
					{
						childGo.transform.localPosition = scrollerController.IdxToLocalPosition(-5);
						childGo.transform.SetParent(scrollerController.transform.parent, false);
						if (childGo.activeSelf)
							childGo.SetActive(false);
					}
					else
					{
						childGo.transform.localPosition = scrollerController.IdxToLocalPosition(realIdx);
						childGo.GetComponent<UIGiftRequestItem>().Setup(scrollerEntries[realIdx]);
						if (!childGo.activeSelf)
							childGo.SetActive(true);
					}
				}
			}
		}
		else if (prevActualItemIdx > idx)
		{
			// Scrolling back moves the last pool view to the front once per step. Example: prev 5,
			// idx 3, 5 on screen. The views for entries 10 and 9 are rebound to entries 3 and then
			// 2, leaving the pool in order 2 through 8.
			for (i = 0; i < prevActualItemIdx - idx; i++)
			{
				childGo = scrollerController.GetItemFromPool(howManyItemsOnScroller - 1, false);
				scrollerController.ItemsPool().RemoveAt(howManyItemsOnScroller - 1);
				scrollerController.ItemsPool().Insert(0, childGo);
				realIdx = prevActualItemIdx - i - scrollerPlus - 1;

				if (realIdx < 0 || realIdx >= scrollerEntries.Count)
				{
					childGo.transform.localPosition = scrollerController.IdxToLocalPosition(-5);
					childGo.transform.SetParent(scrollerController.transform.parent, false);
					if (childGo.activeSelf)
						childGo.SetActive(false);
				}
				else
				{
					childGo.transform.localPosition = scrollerController.IdxToLocalPosition(realIdx);
					childGo.GetComponent<UIGiftRequestItem>().Setup(scrollerEntries[realIdx]);
					if (!childGo.activeSelf)
						childGo.SetActive(true);
				}
			}
		}
		else if (idx > prevActualItemIdx)
		{
			// Scrolling forward moves the first view to the end once per step. Example: prev 3,
			// idx 5, 5 on screen. The views for entries 2 and 3 become entries 3+0+5+1 = 9 and 10.
			for (i = 0; i < idx - prevActualItemIdx; i++)
			{
				childGo = scrollerController.GetItemFromPool(0, false);
				scrollerController.ItemsPool().RemoveAt(0);
				scrollerController.ItemsPool().Add(childGo);
				realIdx = prevActualItemIdx + i + (int)howManyItemsOnScreen + scrollerPlus;

				if (realIdx < 0 || realIdx >= scrollerEntries.Count)
				{
					childGo.transform.localPosition = scrollerController.IdxToLocalPosition(-5);
					childGo.transform.SetParent(scrollerController.transform.parent, false);
					if (childGo.activeSelf)
						childGo.SetActive(false);
				}
				else
				{
					childGo.transform.localPosition = scrollerController.IdxToLocalPosition(realIdx);
					childGo.GetComponent<UIGiftRequestItem>().Setup(scrollerEntries[realIdx]);
					if (!childGo.activeSelf)
						childGo.SetActive(true);
				}
			}
		}

		// Kept so the next call can compute the step count and direction.
		prevActualItemIdx = idx;
	}

	/// <summary>
	/// Number of spare views on each side of the visible ones.
	/// </summary>
	private int scrollerPlus = 1;
	/// <summary>
	/// Target pool size, -1 until the first fill.
	/// </summary>
	private int howManyItemsOnScroller = -1;
	/// <summary>
	/// A value of -1 means the next index change rebinds the whole pool.
	/// </summary>
	private int prevActualItemIdx = -1;
	private IEnumerator FillScroller()
	{
		fillingScroller = true;

		// Blocks the page until the fill ends, where DeactivateBlock is called.
		UIRoot.Instance.PlayWithFriendsPage.ActivateBlock();

		// deactivate buttons
		acceptAllButton.SetActive(false);
		requestButton.SetActive(false);
		inviteButton.SetActive(false);

		// Snapping is off and the content is hidden while views are rebuilt. Both are restored
		// near the end.
		scrollerController.snappingOn = false;

		// deattach everything
		scrollerController.disactivateItemsOutOfScroll = false;

		scrollerController.scrollerContent.SetActive(false);

		noGiftsGo.SetActive(false);
		scrollerRootGo.SetActive(true);

		prevActualItemIdx = -1;

		// Waits one frame at a time while the friends list or pending app requests are still
		// loading.
		while (PlayWithFriendsManager.Instance.IsFriendsRequesting
			|| PlayWithFriendsManager.Instance.IsAskingForPendingApprequests)
		{
			yield return null;
		}

		Dictionary<string, GiftToken> gifts = GiftingManager.Instance.GetGifts();
		Dictionary<string, GiftToken> giftRequests = GiftingManager.Instance.GetGiftRequests();
		Dictionary<string, GiftToken> giftSuggestions = GiftingManager.Instance.GetGiftSuggestions();

		// Dictionary keys are dropped. A token present in two dictionaries is listed twice.
		List<GiftToken> entries = new List<GiftToken>();
		foreach (KeyValuePair<string, GiftToken> kvp in gifts)
		{
			entries.Add(kvp.Value);
		}

		foreach (KeyValuePair<string, GiftToken> kvp in giftRequests)
		{
			entries.Add(kvp.Value);
		}

		foreach (KeyValuePair<string, GiftToken> kvp in giftSuggestions)
		{
			entries.Add(kvp.Value);
		}

		scrollerEntries = entries;

		int howMany = scrollerEntries.Count;
		int howManyChild = scrollerController.ItemsPoolSize();
		// For example, 5 items on screen gives a pool of 5 + 1 + 1 = 7 views.
		howManyItemsOnScroller = (int)howManyItemsOnScreen + scrollerPlus + scrollerPlus;

		int totScrollerEntries = scrollerEntries.Count;
		// The loop runs at least pool-size times. Only the first howManyItemsOnScroller iterations
		// touch views; the rest only count and may yield.
		int tot = Mathf.Max(howManyItemsOnScroller, totScrollerEntries);

		int itemsCount = 0;
		int cc = 0;
		for (int i = 0; i < tot; i++)
		{
			itemsCount++;

			if (i < howManyItemsOnScroller)
			{
				GameObject itemGO;

				if (i < howManyChild)
				{
					// Existing pool children are reused rather than instantiated.
					itemGO = scrollerController.GetItemFromPool(i, true);
				}
				else
				{
					// A new view is placed under the content with zero anchored position, unit
					// scale and the adjusted item height.
					itemGO = (GameObject) Instantiate(requestItemPrefab.gameObject,
						scrollerController.transform.localPosition, Quaternion.identity);
					itemGO.name = "item" + itemsCount;
					itemGO.transform.SetParent(scrollerContentTransform, false);
					RectTransform rt = itemGO.GetComponent<RectTransform>();
					rt.anchoredPosition = new Vector2();
					rt.localScale = Vector3.one;

					rt.sizeDelta = new Vector2(rt.sizeDelta.x, scrollerController.itemSize);

					cc++;
				}
			}

			{
				// Yields a frame after more than 12 views are created in a batch, but not on the
				// last entry.
				if (i < howMany - 1 && cc > 12)
				{
					yield return null;
					cc = 0;
				}
			}
		}

		// destroy
		for (int i = howManyChild - 1; i >= howMany; i--)
		{
			// Walks down from the last pre-existing child to the entry count. Example: 7 children
			// and 0 entries detach children 6 down to 0.
			scrollerController.DeattachChild(i);
		}

		scrollerController.Init(howMany, scrollId: 0);

		noGiftsGo.SetActive(howMany <= 0);

		// Runs only when the list was emptied after an accept. Example: giftPopupCounterWaitTime
		// 3600 and giftPopupCounter 3. At most once per hour the counter rises, and at 3 it resets
		// to 0, showing the panel if someone is giftable. Both are saved.
		if (howMany <= 0 && acceptedAGift)
		{
			acceptedAGift = false;

			int val = ConfigurationManager.Instance.GetGeneralParameter("giftPopupCounterWaitTime", -1);
			if (val != -1)
			{
				// The server timestamp is in milliseconds and is converted to seconds.
				int currentUnixTime = (int)(PlayerData.Instance.currentServerUnixTimestamp / 1000d);
				int lastUpdateUnixTime = Manager<UserPlayerPrefsHandler>.Get().GetGiftPopupLastCounterUpdateDate();

				if ((currentUnixTime - lastUpdateUnixTime) >= val)
				{
					int counter = Manager<UserPlayerPrefsHandler>.Get().GetGiftPopupCounter();
					counter++;

					int val2 = ConfigurationManager.Instance.GetGeneralParameter("giftPopupCounter", -1);
					// If this parameter is -1, the counter still increases and is saved, but it
					// never triggers the panel.
					if (val2 != -1)
					{
						if (counter >= val2)
						{
							// show popup

							if (AreThereSomeAvailableFriendsToGift())
							{
								UIRoot.Instance.ShowSendGiftsPanel(false);
							}

							counter = 0;
						}
					}

					Manager<UserPlayerPrefsHandler>.Get().SetGiftPopupCounter(counter);
					Manager<UserPlayerPrefsHandler>.Get().SetGiftPopupLastCounterUpdateDate(currentUnixTime);
				}
			}
		}

		// activeInHierarchy also depends on noGiftsGo's parents being active.
		scrollerRootGo.SetActive(!noGiftsGo.activeInHierarchy);
		// itemsCount counts every loop iteration, so it is at least the pool size. Drag limits
		// example: 10 entries with 5 on screen gives -0.45 to 6.45. With 2 entries, 2-5+1+0.45 is
		// negative and is clamped to 0.45.
		if (itemsCount > 0)
		{
			// numbers scaled for scroll to take them actually on limits
			scrollerController.SetupMinMaxDragIdx(-0.45f, Mathf.Max(0.45f, (float)totScrollerEntries - (int)howManyItemsOnScreen + 1 + 0.45f));
			// Cleared before the jump, so an index change raised by it is not ignored.
			fillingScroller = false;
			// Example: a saved index of 7 with only 5 entries falls back to 0.
			scrollerController.SetScrollActualItemIdx(lastScrollerActualItemIdx < howMany ? lastScrollerActualItemIdx : 0);
		}

		scrollerController.snappingOn = true;

		scrollerController.disactivateItemsOutOfScroll = disactivateItemsOutOfScroll;
		scrollerController.scrollerContent.SetActive(true);

		// Accept-all shows for two or more entries. Request and invite show for zero or one.
		acceptAllButton.SetActive(howMany > 1);
		requestButton.SetActive(howMany <= 1);
		inviteButton.SetActive(howMany <= 1);

		fillingScroller = false;

		scrollerController.enabled = true;

		UIRoot.Instance.PlayWithFriendsPage.DeactivateBlock();

		GiftingManager.Instance.ResetCoroutineData();
	}

	/// <summary>
	/// Collects game friends and Facebook users enabled for gifting. It returns true exactly when
	/// one of them qualifies, since any count of 1 or more gives a half-count, rounded up, of at
	/// least 1.
	/// </summary>
	private bool AreThereSomeAvailableFriendsToGift()
	{
		List<FriendsData.UIFriendData> users = new List<FriendsData.UIFriendData>();

		List<friend_info> friends = PlayWithFriendsManager.Instance.GetFriendsList();
		// A null list is treated as empty.
		if(friends == null)
			friends = new List<friend_info>();
		
		List<FacebookUser> fbusers = PlayWithFriendsManager.Instance.GetInvitableList();
		if (fbusers == null)
			fbusers = new List<FacebookUser>();

		int friendsTot = friends.Count;
		int fbusersTot = fbusers.Count;

		int i;
		friend_info friend;
		FacebookUser fbuser;

		FriendsData.UIFriendData uiFData;
		for (i = 0; i < friendsTot; i++)
		{
			friend = friends[i];
			if (GiftingManager.Instance.IsFriendUserEnabledForGifting(friend, false))
			{
				uiFData = new FriendsData.UIFriendData{ friendInfo = friend };
				users.Add(uiFData);
			}
		}

		for (i = 0; i < fbusersTot; i++)
		{
			fbuser = fbusers[i];
			if (GiftingManager.Instance.IsFacebookUserEnabledForGifting(fbuser, false))
			{
				uiFData = new FriendsData.UIFriendData{ facebookUser = fbuser };
				users.Add(uiFData);
			}
		}

		int min = users.Count;

		bool gotIt = false;
		for (i = 0; i < min; i++)
		{
			uiFData = users[i];
			// A friend counts if its user_id differs from string.Empty. Any Facebook user counts.
			if (uiFData.friendInfo != null && uiFData.friendInfo.user_id != string.Empty)
				gotIt = true;

			if (uiFData.facebookUser != null)
				gotIt = true;
		}
				
		if (!gotIt)
		{
			users.Clear();
			min = 0;
		}

		int cnt = Mathf.CeilToInt(min * 0.5f);

		users.Clear();

		if (cnt <= 0)
			return false;
		
		return true;
	}

	/// <summary>
	/// Stops only the tracked run and restores the out-of-scroll setting and content visibility.
	/// The next fill sets the rest.
	/// </summary>
	private void StopFillScrollerCoroutine()
	{
		if (fillScrollerCoroutine != null)
		{
			StopCoroutine(fillScrollerCoroutine);
			fillScrollerCoroutine = null;
			fillingScroller = false;

			scrollerController.disactivateItemsOutOfScroll = disactivateItemsOutOfScroll;
			scrollerController.scrollerContent.SetActive(true);
		}
	}

	/// <summary>
	/// Restarts the fill and keeps its handle so a later refill can stop it.
	/// </summary>
	public void RefillScroller()
	{
		StopFillScrollerCoroutine();

		fillScrollerCoroutine = StartCoroutine(FillScroller());
	}

	/// <summary>
	/// Freezes the scroller by turning off snapping and the component. UnlockScroller turns both
	/// back on.
	/// </summary>
	public void LockScroller()
	{
		scrollerController.snappingOn = false;
		scrollerController.enabled = false;
	}

	public void UnlockScroller()
	{
		scrollerController.snappingOn = true;
		scrollerController.enabled = true;
	}

	public void StartGiftRequestExitAnim(UIGiftRequestItem giftRequestItem)
	{
		// Sets the counter to 1 rather than adding to it.
		waitingTotExitAnimCompleted = 1;

		giftRequestItem.StartExitAnim();
	}

	public void SetWaitingExitAnimCompleted(int value)
	{
		waitingTotExitAnimCompleted = value;
	}

	public bool IsWaitingAllExitAnimCompleted()
	{
		return waitingTotExitAnimCompleted > 0;
	}

	/// <summary>
	/// Marks a gift as accepted and parks the finished item at the index -5 position, hidden.
	/// </summary>
	public void OnGiftRequestItemAnimEnded(UIGiftRequestItem giftRequestItem)
	{
		waitingTotExitAnimCompleted--;

		acceptedAGift = true;

		if (waitingTotExitAnimCompleted < 0)
		{
			waitingTotExitAnimCompleted = 0;
		}

		giftRequestItem.gameObject.transform.localPosition = scrollerController.IdxToLocalPosition(-5);
		giftRequestItem.gameObject.SetActive(false);
	}

	/// <summary>
	/// Saves the scroll position so the next fill returns to it. Coin feedback starts at the item's
	/// accept button and the currency bar is refreshed.
	/// </summary>
	public void StartGiftAcceptedAnim(UIGiftRequestItem giftRequestItem)
	{
		// save position
		lastScrollerActualItemIdx = scrollerController.GetActualItemIdx();

		// refresh soft currency label
		acceptingRequestItem = giftRequestItem;

		UICoinsFeedback.Instance.SpawnCoins(100, giftRequestItem.btAccept.transform.position, 0.1f);

		UICurrencyBar currencyBar = UIRoot.Instance.PlayWithFriendsPage.currencyBar;
		currencyBar.updateInterfaceEnabled = true;
		currencyBar.UpdateInterface();
	}

	public bool IsCoinsAnimActive()
	{
		// The start time is -1 when idle, so any positive value means running.
		return coinsAnimStartTime > 0;
	}

	private float coinsAnimStartTime = -1;
	public float coinsAnimDuration = 1;
	/// <summary>
	/// The vertical noise scales with flight distance. At a distance of 6, mult is about 1.0, so
	/// the original noise applies; at 12 it roughly doubles. The originals from Awake keep the
	/// scaling from compounding.
	/// </summary>
	private void StartCoinsAnim(Vector3 startPos)
	{
		// refresh ui
		UICurrencyBar currencyBar = UIRoot.Instance.PlayWithFriendsPage.currencyBar;
		currencyBar.updateInterfaceEnabled = true;
		currencyBar.UpdateInterface();

		// store time anim has started
		coinsAnimStartTime = TimeManager.time;

		// launch UIFloatingImageController
		coinsAnim.transform.position = startPos;
		coinsAnim.startPos = coinsAnim.transform.position;
		coinsAnim.endPos = currencyBar.softCurrencyIcon.transform.position;

		// distance dependent noise
		float dist = (coinsAnim.startPos - coinsAnim.endPos).magnitude;
		float mult = dist * 0.167f;

		coinsAnim.noiseVectorMin.y = noiseVectorMinOrig.y * mult;
		coinsAnim.noiseVectorMax.y = noiseVectorMaxOrig.y * mult;

		coinsAnim.StartSpawn();

		GameAudioManager.Instance.PlaySound("menu_money_in", 1f, false, true);
	}

	/// <summary>
	/// Clears acceptingRequestItem so a later failure is not routed to an earlier item.
	/// </summary>
	public void StartAcceptAllCoinsAnim()
	{
		GameAudioManager.Instance.PlaySound("menu_button_collect", false);

		acceptingRequestItem = null;
		UICoinsFeedback.Instance.SpawnCoins(100, acceptAllButton.transform.position, 0.1f);

		UICurrencyBar currencyBar = UIRoot.Instance.PlayWithFriendsPage.currencyBar;
		currencyBar.updateInterfaceEnabled = true;
		currencyBar.UpdateInterface();
	}

	/// <summary>
	/// Routes a failure to the given item, or else to the item being accepted.
	/// </summary>
	public void OnFacebookRequestFailure(UIGiftRequestItem giftRequestItem)
	{
		if (giftRequestItem != null)
		{
			giftRequestItem.OnFacebookRequestFailure();
		}
		else if (acceptingRequestItem != null)
		{
			acceptingRequestItem.OnFacebookRequestFailure();
		}
	}

	//
	// coinsAnim
	//
	public UIFloatingImageController coinsAnim;
	/// <summary>
	/// Noise bounds copied in Awake, before any StartCoinsAnim call rescales them.
	/// </summary>
	private Vector3 noiseVectorMinOrig;
	private Vector3 noiseVectorMaxOrig;
	private void Awake()
	{
		noiseVectorMinOrig = coinsAnim.noiseVectorMin;
		noiseVectorMaxOrig = coinsAnim.noiseVectorMax;
	}

	private void Update()
	{
		// After coinsAnimDuration seconds, the sound and spawning stop and the animation is marked
		// idle.
		if (coinsAnimStartTime > 0 && (TimeManager.time - coinsAnimStartTime) > coinsAnimDuration)
		{
			GameAudioManager.Instance.StopSound("menu_money_in");

			coinsAnim.StopSpawn();
			coinsAnimStartTime = -1;
		}
	}
}
