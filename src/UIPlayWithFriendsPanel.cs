/*
 * Shows a searchable list of game friends followed by invitable Facebook users, with extra
 * isFbSpamInvite entries mixed in, and scrolls it with a small recycled pool of item objects.
 * OnShow measures the scroller once and starts the FillScroller coroutine. FillScroller waits for
 * the friends request to finish, builds scrollerEntries from the filtered and sorted lists, and
 * sizes the pool. Signal_OnActualItemChanged then moves pooled items to new entries as the scroll
 * index changes. Update polls the search text to restart the fill, and watches the animator to
 * tell the active page when the panel has appeared and to remove the panel on exit.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mit_Facebook;
using Mit_Facebook.Utils;

public class UIPlayWithFriendsPanel : MonoBehaviour
{
	public Animator anim;
	public Text tfTitle;
	public Text tfSearch;

	public GameObject removeSearchFocusGo;
	public GameObject focusOnSearchGo;
	public Button btGiveFocusToInputSearch;
	public GameObject FriendItemPrefab;

	public InputField searchInputField;
	public GameObject ScrollSection;
	public GameObject loadingFillScroller;
	public ParticleSystem challengeSentFxPrefab;

	public List<GameObject> disactivablesElements;

	/// <summary>
	/// When true, OnShow jumps straight to the end of the enter animation and sends
	/// OnBigPanelAppeared at once; OnHide clears it.
	/// </summary>
	public static bool NoEnterAnim = false;
	/// <summary>
	/// Static, so it outlives the panel; SaveScrollerActualItemIdx stores it and FillScroller
	/// restores it when it is above 0.
	/// </summary>
	public static int ScrollerActualItemIdx = -1;

	private bool isInitialized = false;
	/// <summary>
	/// Extra pooled items kept on each side of the visible window; the pool holds the on-screen
	/// count plus twice this.
	/// </summary>
	private int scrollerPlus = 5;
	private string searchStr;
	private bool searchStrSetToDefault;
	private Transform scrollerContentTransform;
	private ScrollerController scrollerController;
	private bool disactivateItemsOutOfScroll;
	private Scrollbar scrollBar;
	private float howManyItemsOnScreen;
	private int howManyItemsOnScroller = -1;
	private bool fillingScroller;
	private Coroutine fillScrollerCoroutine;
	private List<FriendsData.UIFriendData> scrollerEntries;
	/// <summary>
	/// -1 tells Signal_OnActualItemChanged to lay out the whole pool instead of recycling from the
	/// previous index.
	/// </summary>
	private int prevActualItemIdx = -1;
	/// <summary>
	/// Nesting depth of DisableElementsForFPS calls, undone one step per ReEnableElementsForFPS.
	/// </summary>
	private int disableElementsCounter;
	private bool checkIfEnterFinished;
	private bool startRemoveMsgSent;
	private bool exiting;
	private int spriteCacheSize;

	private static int pageEnterId = Animator.StringToHash("Base Layer.PopupEnter");
	private static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");

    // Initialization
    // -------------------------------------------------------

    public void StartChallengeSentFxPrefab(Vector3 pos)
    {
		GameAudioManager.Instance.PlaySound("menu_selected_opponent", false);
        var fx = Instantiate(challengeSentFxPrefab);
        fx.transform.SetParent(transform, false);
        fx.transform.position = pos;
        fx.transform.localRotation = Quaternion.identity;
        fx.Play();
        // The effect object is destroyed after 4 seconds whatever its own duration.
        Destroy(fx.gameObject, 4);
    }

	public void UpdateFbSpamInviteBtns()
	{
		// Only items currently in the pool are refreshed; other entries get Setup when they are
		// recycled into view.
		var total = scrollerController.ItemsPoolSize();
		for (int i = 0; i < total; ++i)
		{
			var friendItem = scrollerController.ItemsPool()[i].GetComponent<UIFriendItem>();
			if (friendItem.GetUIFriendData().isFbSpamInvite)
			{
				friendItem.Setup(friendItem.GetUIFriendData());
			}
		}
	}

	public void UpdateInvitablesBtns()
	{
		var total = scrollerController.ItemsPoolSize();
		for (int i = 0; i < total; ++i)
		{
			var friendItem = scrollerController.ItemsPool()[i].GetComponent<UIFriendItem>();
			if (friendItem.GetUIFriendData().facebookUser != null)
			{
				friendItem.Setup(friendItem.GetUIFriendData());
			}
		}
	}

	/// <summary>
	/// Pushes the new status only to pooled items whose friendInfo has the same user_id; entries
	/// outside the pool are not touched.
	/// </summary>
	public void UpdateFriendStatus(soccer.friend_info onlineData)
	{
		var total = scrollerController.ItemsPoolSize();
		for (int i = 0; i < total; ++i)
		{
			var friendItem = scrollerController.ItemsPool()[i].GetComponent<UIFriendItem>();
			if (friendItem.GetUIFriendData().friendInfo != null)
			{
				if (friendItem.GetUIFriendData().friendInfo.user_id == onlineData.user_id)
				{
					friendItem.UpdateStatus(onlineData);
				}
			}
		}
	}

	public void OnInviteRequestSent()
	{
		UpdateFbSpamInviteBtns();
	}

	public void SaveScrollerActualItemIdx()
	{
		ScrollerActualItemIdx = scrollerController.GetActualItemIdx();
	}

	public void SpamInviteRequestSent(bool success, List<string> ids)
	{
		if (success)
		{
			// The cooldown parameter is in seconds; the fallback 60 * 24 * 7 is 10080 seconds.
			DateTime nextInviteDate = DateTime.Now.AddSeconds(ConfigurationManager.Instance.GetGeneralParameter("inviteFriendCooldown", 60 * 24 * 7));

			var invitables = PlayWithFriendsManager.Instance.GetInvitableList();
			var total = invitables.Count;
			var idsList = PlayWithFriendsManager.Instance.GetFbIdsSpamInviteSent();
			var idsTotal = idsList.Count;
			for (int i = 0; i < idsTotal; ++i)
			{
				var idStr = idsList[i];
				for (int j = 0; j < total; ++j)
				{
					// Each id is matched against invitables by Id, but the cooldown is stored
					// under that user's Name.
					if (invitables[j].Id.Equals(idStr))
					{
						PlayWithFriendsManager.Instance.SetFriendCooldown(invitables[j].Name, nextInviteDate);
					}
				}
			}
			// Writes pending PlayerPrefs to disk so the cooldowns are kept.
			PlayerPrefs.Save();

			UpdateFbSpamInviteBtns();
			UpdateInvitablesBtns();
		}
	}

	public void OnShow()
	{
		// A forced re-enable zeroes the nesting counter, so elements left hidden by an earlier
		// show become active again.
		ReEnableElementsForFPS(true);

		tfTitle.text = LocalizationManager.Instance.GetLocaleString("friends_title");
		tfSearch.text = LocalizationManager.Instance.GetLocaleString("friends_search");
		searchStrSetToDefault = true;
		focusOnSearchGo.SetActive(false);
		btGiveFocusToInputSearch.gameObject.SetActive(true);

		if (!isInitialized)
		{
			scrollerController = ScrollSection.transform.Find("scroller").gameObject.GetComponent<ScrollerController>();
			disactivateItemsOutOfScroll = scrollerController.disactivateItemsOutOfScroll;
			scrollBar = ScrollSection.transform.Find("scrollBar").gameObject.GetComponent<Scrollbar>();
			scrollerContentTransform = ScrollSection.transform.Find("scroller/scrollerContent");

			var m_WorldCorners = new Vector3[4];

			var m_RectTransform = scrollerController.GetComponent<RectTransform>();
			m_RectTransform.GetWorldCorners(m_WorldCorners);
			// GetWorldCorners returns bottom-left then top-left first, so this is the panel height
			// in world units.
			float panelHeight = m_WorldCorners[1].y - m_WorldCorners[0].y;

			var uiRootScale = UIRoot.Instance.GetComponent<RectTransform>().localScale.y;

			// Dividing by the root scale gives canvas units. The count of whole items is
			// truncated, then itemSize is stretched to fill the height exactly: height 650,
			// itemSize 100, space 20 gives 5.41 → 5, and itemSize becomes (650 − 100) / 5 = 110.
			howManyItemsOnScreen = panelHeight / uiRootScale / (scrollerController.itemSize + scrollerController.itemsSpace);
			howManyItemsOnScreen = (int)howManyItemsOnScreen;
			scrollerController.itemSize = (panelHeight / uiRootScale - scrollerController.itemsSpace * howManyItemsOnScreen) / howManyItemsOnScreen;

			// Half the panel less half an item and half a space; with the numbers above, 325 − (55
			// + 10) = 260.
			scrollerController.offset = (int)(panelHeight * 0.5f / uiRootScale - (scrollerController.itemSize * 0.5f + scrollerController.itemsSpace * 0.5f));

			isInitialized = true;
		}

		searchStr = string.Empty;
		searchInputField.text = string.Empty;

		// Saved so FillScroller can enlarge the temporary sprite cache and OnDisable can put this
		// size back.
		spriteCacheSize = SpriteCacheManager.Instance.GetCacheSize(SpriteCacheManager.TEMPORARY_CATEGORY);

		loadingFillScroller.SetActive(false);

		// Any running fill is stopped first so two coroutines never rebuild the pool at once.
		StopFillScrollerCoroutine();
		fillScrollerCoroutine = StartCoroutine(FillScroller());

		if (!NoEnterAnim)
		{
			GameAudioManager.Instance.PlaySound("menu_panel", false);
		}
		UIManager.Instance.ActivePage.SendMessage("OnBigPanelAppearing", SendMessageOptions.DontRequireReceiver);
		// Update sends OnBigPanelAppeared once the PopupEnter state finishes; the NoEnterAnim
		// branch does it here and clears the flag.
		checkIfEnterFinished = true;
		startRemoveMsgSent = false;

		if (NoEnterAnim)
		{
			// Normalized time 1 starts the state at its end.
			anim.Play("PopupEnter", 0, 1f);
			UIManager.Instance.ActivePage.SendMessage("OnBigPanelAppeared", SendMessageOptions.DontRequireReceiver);
			checkIfEnterFinished = false;
		}
		else
		{
			anim.Play("PopupStart");
		}
		// ClosePopupInternal and GoToPageInternal clear this bool to leave the entered state.
		anim.SetBool("entering", true);
		exiting = false;

		SoccerPromotions promotions = SoccerPromotions.Instance;
		if (promotions != null)
		{
			promotions.TriggerPromotionEvent("ENTER_PLAY_WITH_FRIENDS");
		}
	}

	public void OnHide()
	{
		NoEnterAnim = false;
		UIRoot.Instance.RemoveUserInfoPanel(false);
		StopFillScrollerCoroutine();
	}

	private void Signal_OnActualItemChanged(int idx)
	{
		// The pool is still being rebuilt, so positions are not touched until FillScroller ends.
		if (fillingScroller) return;

		if (prevActualItemIdx < 0)
		{
			// Pool slot n shows entry idx + n − scrollerPlus; with idx 10, scrollerPlus 5 and a
			// 15-item pool, the slots cover entries 5 to 19.
			for (int n = 0; n < howManyItemsOnScroller; ++n)
			{
				var l = n;
				var idxToLoad = idx + n - scrollerPlus;
				var itemGo = scrollerController.GetItemFromPool(l, false);
				if (idxToLoad < 0 || idxToLoad >= scrollerEntries.Count)
				{
					// Slots with no entry are parked at the position of index −5, moved out of the
					// content and deactivated.
					itemGo.transform.localPosition = scrollerController.IdxToLocalPosition(-5);
					itemGo.transform.SetParent(scrollerController.transform.parent, false);
					if (itemGo.activeSelf)
					{
						itemGo.SetActive(false);
					}
				}
				else
				{
					itemGo.transform.localPosition = scrollerController.IdxToLocalPosition(idxToLoad);
					itemGo.GetComponent<UIFriendItem>().Setup(scrollerEntries[idxToLoad]);
					if (!itemGo.activeSelf)
					{
						itemGo.SetActive(true);
					}
				}
			}
		}
		else
		{
			// Scrolling back: the last pooled item moves to the front and loads the entry just
			// before the window. From 10 to 8 it loads entries 4 and then 3, so the window goes
			// from 5–19 to 3–17, keeping the pool sorted by entry index.
			if (prevActualItemIdx > idx)
			{
				for (int n = 0; n < prevActualItemIdx - idx; ++n)
				{
					var itemGo = scrollerController.GetItemFromPool(howManyItemsOnScroller - 1, false);
					scrollerController.ItemsPool().RemoveAt(howManyItemsOnScroller - 1);
					scrollerController.ItemsPool().Insert(0, itemGo);
					var idxToLoad = prevActualItemIdx - n - scrollerPlus - 1;

					if (idxToLoad < 0 || idxToLoad >= scrollerEntries.Count)
					{
						itemGo.transform.localPosition = scrollerController.IdxToLocalPosition(-5);
						itemGo.transform.SetParent(scrollerController.transform.parent, false);
						if (itemGo.activeSelf)
						{
							itemGo.SetActive(false);
						}
					}
					else
					{
						itemGo.transform.localPosition = scrollerController.IdxToLocalPosition(idxToLoad);
						itemGo.GetComponent<UIFriendItem>().Setup(scrollerEntries[idxToLoad]);
						if (!itemGo.activeSelf)
						{
							itemGo.SetActive(true);
						}
					}
				}
			}
			else if (idx > prevActualItemIdx)
			{
				// Scrolling forward: the first pooled item moves to the end and loads the entry
				// just after the window. With 5 on screen and scrollerPlus 5, going from 10 to 11
				// loads entry 20, so the window goes from 5–19 to 6–20.
				for (int n = 0; n < idx - prevActualItemIdx; ++n)
				{
					var itemGo = scrollerController.GetItemFromPool(0, false);
					scrollerController.ItemsPool().RemoveAt(0);
					scrollerController.ItemsPool().Add(itemGo);
					var idxToLoad = prevActualItemIdx + n + (int)howManyItemsOnScreen + scrollerPlus;

					if (idxToLoad < 0 || idxToLoad >= scrollerEntries.Count)
					{
						itemGo.transform.localPosition = scrollerController.IdxToLocalPosition(-5);
						itemGo.transform.SetParent(scrollerController.transform.parent, false);
						if (itemGo.activeSelf)
						{
							itemGo.SetActive(false);
						}
					}
					else
					{
						itemGo.transform.localPosition = scrollerController.IdxToLocalPosition(idxToLoad);
						itemGo.GetComponent<UIFriendItem>().Setup(scrollerEntries[idxToLoad]);
						if (!itemGo.activeSelf)
						{
							itemGo.SetActive(true);
						}
					}
				}
			}
		}

		prevActualItemIdx = idx;
	}

    public void Signal_OnInputFieldChangeText(string str)
    {
		// Only a change in the trimmed text restarts the fill; Update also calls this on any frame
		// where the text differs.
		var currStr = searchInputField.text.Trim();
		if (!searchStr.Equals(currStr))
		{
			searchStr = currStr;
			StopFillScrollerCoroutine();
			fillScrollerCoroutine = StartCoroutine(FillScroller());
		}
    }

    public void Signal_OnInputFieldEndEdit(string str)
    {
		var currStr = searchInputField.text.Trim();
		if (!searchStr.Equals(currStr))
		{
			searchStr = currStr;
			StopFillScrollerCoroutine();
			fillScrollerCoroutine = StartCoroutine(FillScroller());
		}
    }

	private void OnForcedRemove()
	{
		SoccerPromotions promotions = SoccerPromotions.Instance;
		if (promotions != null)
		{
			promotions.TriggerPromotionEvent("LEAVE_PLAY_WITH_FRIENDS");
		}
	}

	private void OnShopPopupAppeared()
	{
		DisableElementsForFPS();
	}

	private void OnStartRemoveShopPopup()
	{
		ReEnableElementsForFPS();
	}

	protected void OnBackButtonAction()
	{
		Signal_OnBackRelease();
	}

	/// <summary>
	/// Ignored while UIRoot input is invalid or the panel is already closing.
	/// </summary>
	public void Signal_OnBackRelease()
	{
		if (!UIRoot.IsInputValid)
		{
			return;
		}
		if (exiting) return;

		GameAudioManager.Instance.PlaySound("click", false);
		ClosePopupInternal();
	}

	public void Signal_OnHomeRelease()
	{
		if (!UIRoot.IsInputValid)
		{
			return;
		}
		if (exiting) return;

		GameAudioManager.Instance.PlaySound("click", false);
		ServerConnection.Instance.SendEquippedItems();
		GameAudioManager.Instance.PlaySound("click", false);
		// The page change is started before the close animation is triggered.
		GoToPageInternal("MainPage");
		ClosePopupInternal();
	}

	public void Signal_OnFriendRelease()
	{

	}

	public void Signal_OnCustomizeRelease()
	{
		if (!UIRoot.IsInputValid)
		{
			return;
		}
		if (exiting) return;

		GameAudioManager.Instance.PlaySound("click", false);
		UICustomizePage.prevPage = "MainPage";
		// Inputs are turned off before switching to HubPage, and the customize page is told to
		// return to MainPage.
		UIRoot.InputsEnabled = false;
		GoToPageInternal("HubPage");
		ClosePopupInternal();
	}

	public void Signal_OnShopRelease()
	{

	}

	public void Signal_OnClearInputSearch()
	{
		if (exiting) return;

		GameAudioManager.Instance.PlaySound("click", false);
		searchStr = string.Empty;
		searchInputField.text = string.Empty;
		StopFillScrollerCoroutine();
		fillScrollerCoroutine = StartCoroutine(FillScroller());
	}

	public void Signal_OnGiveFocusToInputSearch()
	{
		if (exiting) return;

		// Update sees isFocused on a later frame and swaps the placeholder for the focused state.
		searchInputField.OnSelect(new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current));
	}

	// Private Methods
	// -------------------------------------------------------

	private void SortFriendsList(ref List<soccer.friend_info> aList)
	{
		// Online first, then challengeable, then higher total_winnings (negated so it sorts
		// descending), then display_name. The method replaces the caller's reference with a new
		// list.
		aList = aList.OrderBy(o => o.is_online ? 0 : 1)
				.ThenBy(o => o.challengeable ? 0 : 1)
				.ThenBy(o => o.total_winnings * -1)
				.ThenBy(o => o.display_name).ToList();
	}

	// Coroutines
	// -------------------------------------------------------

    private IEnumerator FillScroller()
    {
		// While set, index changes are ignored and Update spins the loading indicator.
		fillingScroller = true;

		// Snapping, hiding of off-scroll items, the content and the scrollbar stay off during the
		// rebuild and are put back at the end.
		scrollerController.snappingOn = false;
		scrollerController.disactivateItemsOutOfScroll = false;
		scrollerController.scrollerContent.SetActive(false);
		scrollBar.gameObject.SetActive(false);

		// The next index change will lay out the whole pool from scratch.
		prevActualItemIdx = -1;

		yield return new WaitForEndOfFrame();

		// Keeps waiting one frame at a time while a friends request is still running.
		while (PlayWithFriendsManager.Instance.IsFriendsRequesting)
		{
			yield return new WaitForEndOfFrame();
		}

		int cc = 0;

		var friendsList = PlayWithFriendsManager.Instance.GetFriendsList();
		var invitableList = PlayWithFriendsManager.Instance.GetInvitableList();

		SortFriendsList(ref friendsList);
		invitableList.Sort(delegate(FacebookUser x, FacebookUser y) {
			return string.Compare(x.Name, y.Name);
		});

		scrollerEntries = new List<FriendsData.UIFriendData>();

		var totFriends = friendsList.Count;
		for (int l = 0; l < totFriends; ++l)
		{
			var user = friendsList[l];
			// Case-insensitive substring match; an empty search keeps every entry.
			if (searchStr == string.Empty || user.display_name.ToLower().Contains(searchStr.ToLower()))
			{
				var entryItem = new FriendsData.UIFriendData();
				entryItem.friendInfo = user;
				scrollerEntries.Add(entryItem);
			}
		}

		// With no search, one isFbSpamInvite entry goes right after the friends.
		if (searchStr == string.Empty)
		{
			var entryItem = new FriendsData.UIFriendData();
			entryItem.isFbSpamInvite = true;
			scrollerEntries.Add(entryItem);
		}

		// Another isFbSpamInvite entry follows every intervals[k] invitables, never after the last
		// one. The index then moves on until the last interval, which repeats: with {3, 5} entries
		// go after invitables 3, 8, 13 and so on. No extra entries are added when searching or
		// when the array is empty.
		var fbInviteSpamRepeatIntervals = ConfigurationManager.Instance.GetFacebookInviteSpamRepeatIntervals();
		int currentFbInviteSpamRepeatIntervalIdx = 0;
		int fbInviteSpamRepeatCounter = 0;

		var totInvitables = invitableList.Count;
		for (int l = 0; l < totInvitables; ++l)
		{
			var user = invitableList[l];
			if (searchStr == string.Empty || user.Name.ToLower().Contains(searchStr.ToLower()))
			{
				var entryItem = new FriendsData.UIFriendData();
				entryItem.facebookUser = user;
				scrollerEntries.Add(entryItem);
			}

			if (searchStr == string.Empty && l < (totInvitables - 1))
			{
				fbInviteSpamRepeatCounter++;
				if (fbInviteSpamRepeatIntervals.Length > 0 && fbInviteSpamRepeatCounter >= fbInviteSpamRepeatIntervals[currentFbInviteSpamRepeatIntervalIdx])
				{
					var entryItem = new FriendsData.UIFriendData();
					entryItem.isFbSpamInvite = true;
					scrollerEntries.Add(entryItem);

					fbInviteSpamRepeatCounter = 0;
					if (currentFbInviteSpamRepeatIntervalIdx < fbInviteSpamRepeatIntervals.Length - 1)
					{
						currentFbInviteSpamRepeatIntervalIdx++;
					}
				}
			}
		}

		if (spriteCacheSize > 0)
		{
			// Cache is raised to friends plus invitables, capped at 250 but never below the saved
			// size; skipped when the saved size is 0. With 30 friends, 400 invitables and a saved
			// 100: max(min(250, 430), 100) = 250.
			SpriteCacheManager.Instance.SetCacheSize(SpriteCacheManager.TEMPORARY_CATEGORY, Mathf.Max(Mathf.Min(250, totInvitables + totFriends), spriteCacheSize));
		}

		var howMany = scrollerEntries.Count;
		var howManyChild = scrollerController.ItemsPoolSize();
		// On-screen count plus two margins, e.g. 5 + 5 + 5 = 15 pooled items.
		howManyItemsOnScroller = (int)howManyItemsOnScreen + scrollerPlus + scrollerPlus;
		int totScrollerEntries = scrollerEntries.Count;

		var tot = Mathf.Max(howManyItemsOnScroller, totScrollerEntries);

		var itemsCount = 0;
		// Existing pool children are reused and the rest are instantiated, but only up to the pool
		// size; later iterations only count.
		for (int n = 0; n < tot; ++n)
		{
			itemsCount++;
			if (n < howManyItemsOnScroller)
			{
				GameObject nObj;
				if (n < howManyChild)
				{
					nObj = scrollerController.GetItemFromPool(n, true);
					++cc;
				}
				else
				{
					nObj = GameObject.Instantiate(FriendItemPrefab, scrollerController.transform.localPosition, Quaternion.identity) as GameObject;
					nObj.name = "item" + itemsCount;
					nObj.transform.SetParent(scrollerContentTransform, false);
					var rectTransform = nObj.GetComponent<RectTransform>();
					rectTransform.anchoredPosition = new Vector2(0f, 0f);
					rectTransform.localScale = Vector3.one;
					// Uses the stretched itemSize worked out in OnShow.
					rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, scrollerController.itemSize);
					++cc;
				}
			}
			// Yields a frame each time more than 12 items have been handled, spreading
			// instantiation over several frames.
			if (n < (howMany - 1) && cc > 12)
			{
				yield return new WaitForEndOfFrame();
				cc = 0;
			}
		}
		// Detaches children from the end down to the entry count: 20 children and 8 entries detach
		// 19 down to 8.
		for (int n = (howManyChild - 1); n >= howMany; n--)
		{
			scrollerController.DeattachChild(n);
		}

		scrollerController.Init(howMany, 0);
		
		if (itemsCount > 0)
		{
			// Drag range is −0.45 up to entries − onScreen + 1.45, and at least 0.45: 40 entries
			// with 5 on screen gives 36.45.
			scrollerController.SetupMinMaxDragIdx(-.45f, Mathf.Max(.45f, totScrollerEntries - (int)howManyItemsOnScreen + 1 + .45f));
			fillingScroller = false;
			scrollerController.SetScrollActualItemIdx(ScrollerActualItemIdx > 0 ? ScrollerActualItemIdx: 0);
		}

		scrollerController.snappingOn = true;
		scrollerController.disactivateItemsOutOfScroll = disactivateItemsOutOfScroll;
		scrollerController.scrollerContent.SetActive(true);
		// The scrollbar shows only when entries exceed the on-screen count; the right inset of −16
		// instead of −6 makes room for it.
		scrollBar.gameObject.SetActive(howManyItemsOnScreen < totScrollerEntries);

		var scrollerControllerRectTransform = scrollerController.GetComponent<RectTransform>();
		float offsetMaxX = (howManyItemsOnScreen < totScrollerEntries) ? -16f: -6f;
		if (offsetMaxX != scrollerControllerRectTransform.offsetMax.x)
		{
			scrollerControllerRectTransform.offsetMax = new Vector2(offsetMaxX, scrollerControllerRectTransform.offsetMax.y);
		}
		
		fillingScroller = false;
    }

	// Private methods
	// -------------------------------------------------------

	private void StopFillScrollerCoroutine()
	{
		// A stopped coroutine never reaches its tail, so this restores the flag, off-scroll hiding
		// and content visibility that FillScroller turned off.
		if (fillScrollerCoroutine != null)
		{
			StopCoroutine(fillScrollerCoroutine);
			fillScrollerCoroutine = null;
			fillingScroller = false;
			scrollerController.disactivateItemsOutOfScroll = disactivateItemsOutOfScroll;
			scrollerController.scrollerContent.SetActive(true);
		}
	}

	private void ClosePopupInternal()
	{
		// Runs once; startRemoveMsgSent stops OnDisable from sending OnStartRemoveBigPanel again,
		// and Update removes the panel when the exit state is reached.
		if (exiting) return;

		StopFillScrollerCoroutine();
		startRemoveMsgSent = true;
		UIManager.Instance.ActivePage.SendMessage("OnStartRemoveBigPanel", SendMessageOptions.DontRequireReceiver);
		exiting = true;
		anim.SetBool("entering", false);
	}

	private void GoToPageInternal(string pageName)
	{
		GameAudioManager.Instance.PlaySound("menu_side_panel", false);
		anim.SetBool("entering", false);
		UI3DManager.Get().HideScene(true);
		GameManager.Instance.OnChangingToPage(pageName, false);
	}

	private void DisableElementsForFPS()
	{
		// Calls nest: after two shop popups appear the counter is 2, and elements come back only
		// when the second one starts removing and it drops to 0.
		disableElementsCounter++;
		var total = disactivablesElements.Count;
		for (int n = 0; n < total; ++n)
		{
			disactivablesElements[n].SetActive(false);
		}
	}

	private void ReEnableElementsForFPS(bool forced = false)
	{
		if (forced)
		{
			disableElementsCounter = 0;
		}
		else
		{
			disableElementsCounter--;
		}
		if (disableElementsCounter <= 0)
		{
			var total = disactivablesElements.Count;
			for (int n = 0; n < total; ++n)
			{
				disactivablesElements[n].SetActive(true);
			}
			disableElementsCounter = 0;
		}
	}

    private void OnDisable()
    {
        // The page always gets OnBigPanelRemoved, and OnStartRemoveBigPanel first if
        // ClosePopupInternal never sent it, even when the panel is disabled without closing.
        if (UIManager.Instance != null && UIManager.Instance.ActivePage != null)
        {
            if (!startRemoveMsgSent)
            {
                UIManager.Instance.ActivePage.SendMessage("OnStartRemoveBigPanel", SendMessageOptions.DontRequireReceiver);
            }
            UIManager.Instance.ActivePage.SendMessage("OnBigPanelRemoved", SendMessageOptions.DontRequireReceiver);
        }
		// The cache size is only put back once OnShow has run and saved it.
		if (isInitialized)
		{
			SpriteCacheManager.Instance.SetCacheSize(SpriteCacheManager.TEMPORARY_CATEGORY, spriteCacheSize);
		}
    }

	// Update
	// -------------------------------------------------------

	private void Update()
	{
		// Text is polled every frame, so text set without a change event still restarts the fill.
		if (searchInputField.text.Trim() != searchStr)
		{
			Signal_OnInputFieldChangeText(searchInputField.text);
		}

		removeSearchFocusGo.SetActive(searchStr != string.Empty);

		// Swaps the localized placeholder and focus graphics only when focus changes, tracked by
		// searchStrSetToDefault.
		if (searchInputField.isFocused)
		{
			if (searchStrSetToDefault)
			{
				tfSearch.text = string.Empty;
				searchStrSetToDefault = false;
				focusOnSearchGo.SetActive(true);
				btGiveFocusToInputSearch.gameObject.SetActive(false);
			}
		}
		else
		{
			if (!searchStrSetToDefault)
			{
				tfSearch.text = LocalizationManager.Instance.GetLocaleString("friends_search");
				searchStrSetToDefault = true;
				focusOnSearchGo.SetActive(false);
				btGiveFocusToInputSearch.gameObject.SetActive(true);
			}
		}

        if (checkIfEnterFinished && !exiting)
        {
            // OnBigPanelAppeared is sent once, when the PopupEnter state reaches normalized time
            // 1.
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageEnterId)
            {
                if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                {
                    UIManager.Instance.ActivePage.SendMessage("OnBigPanelAppeared", SendMessageOptions.DontRequireReceiver);
                    checkIfEnterFinished = false;
                }
            }
        }

		if (fillingScroller)
		{
			if (!loadingFillScroller.activeInHierarchy)
			{
				loadingFillScroller.SetActive(true);
			}
			// Spins the loader at 150 degrees per second of master-source delta time.
			loadingFillScroller.transform.Rotate(-Vector3.forward, TimeManager.Instance.MasterSource.DeltaTime * 150f, Space.World);
		}
		else
		{
			if (loadingFillScroller.activeInHierarchy)
			{
				loadingFillScroller.SetActive(false);
			}
		}

		if (exiting)
		{
			// Once the animator is back in PopupStart after exiting, the leave event is triggered
			// and UIRoot removes the panel.
			if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
			{
				SoccerPromotions promotions = SoccerPromotions.Instance;
				if (promotions != null)
				{
					promotions.TriggerPromotionEvent("LEAVE_PLAY_WITH_FRIENDS");
				}
				UIRoot.Instance.RemovePlayWithFriendsPanel();
			}
		}
	}
}
