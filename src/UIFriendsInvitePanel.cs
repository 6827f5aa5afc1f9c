/*
 * Shows a popup that lists invitable friends two per row inside a recycled scroller, with every
 * friend preselected, and sends invite requests for the checked ones. OnShow counts showings in
 * PlayerPrefs, fills the localized texts, starts the enter animation and launches the FillScroller
 * coroutine. FillScroller rebuilds scrollerEntries and the shared selection dictionary, sizes the
 * panel, and creates pooled row objects a few per frame. It then waits until Update sees the enter
 * animation finish before initializing the scroller; until then, invite presses and scroll
 * callbacks are ignored and Update spins a loading indicator. Signal_OnActualItemChanged rotates
 * the pool as the scroll index moves and rebinds rows from the dictionary, so checkbox states
 * survive recycling. Closing clears the animator's entering flag, and Update removes the panel
 * once the exit state is reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mit_Facebook.Utils;
using UnityEngine;
using UnityEngine.UI;

//--------------------------------------------------------------------------------------
// UIFriendsInvitePanel
//--------------------------------------------------------------------------------------
public class UIFriendsInvitePanel : MonoBehaviour
{
	/// <summary>
	/// Static, so it is shared by every panel; when true, OnShow skips the panel sound, and OnHide
	/// resets it so it affects one showing only.
	/// </summary>
	public static bool NoEnterAnim = false;
	
	public Animator anim;
	public RectTransform bgMain;
	public Button btInvite;
	public Text tfTitle;
	public Text tfDescr;
	public Text tfSelectAll;
	public Text tfInvite;
	public GameObject FriendInviteCouplePrefab;
	public RectTransform itemsParent;
	
	public UIToggleGameObjectSwapper selectAllCheck;
	public GameObject selectAllDisabled;
	public Scrollbar scrollBar;
	public ScrollRect scrollRect;
	public ScrollerController scrollerController;
	public GameObject loadingFillScroller;

	/// <summary>
	/// PlayerPrefs key for the number of showings; Awake reads it, and OnShow increments and saves
	/// it.
	/// </summary>
	const string k_count = "invite_friends_count";
	
	private int showCounter;
	
	/// <summary>
	/// Extra rows kept beyond the visible ones on each side; the pool size adds it twice, and it
	/// offsets row indexes when binding.
	/// </summary>
	int scrollerPlus = 5; //can move 100% within // 5 -> 50% within 
	/// <summary>
	/// Stays -1 until FillScroller computes the pool size as whole visible rows plus scrollerPlus
	/// twice.
	/// </summary>
	int howManyItemsOnScroller = -1;
	
	/// <summary>
	/// Copy of the scroller's own flag, taken in OnShow so it can be restored after FillScroller
	/// turns it off, including when a fill is stopped early.
	/// </summary>
	bool disactivateItemsOutOfScroll;
	/// <summary>
	/// Visible rows as a fraction (viewport height over row pitch); it is truncated to int wherever
	/// rows are counted.
	/// </summary>
	float howManyItemsOnScreen;
	
	/// <summary>
	/// Scroll index at the last rebind; -1 makes the next Signal_OnActualItemChanged bind the whole
	/// pool from scratch.
	/// </summary>
	int prevActualItemIdx = -1;
	
	bool fillingScroller = false;
	Coroutine fillScrollerCoroutine;
	
	/// <summary>
	/// Friends in display order; row r shows entries 2r and 2r+1.
	/// </summary>
	List<FacebookUser>			scrollerEntries;
	/// <summary>
	/// Selection per friend; the value is a reference box, so loops can flip .value during
	/// enumeration, which assigning dictionary entries mid-foreach would not allow.
	/// </summary>
	Dictionary<FacebookUser, boolWrap>	friendInviteDictionary;
	
	/// <summary>
	/// Set in OnShow and cleared by Update when the enter state completes; FillScroller waits on it
	/// before showing rows.
	/// </summary>
	bool checkIfEnterFinished;
	bool exiting;
	/// <summary>
	/// Set when an invite is sent, so closing does not report a dismiss.
	/// </summary>
	bool wasSendedInvite = false;
	/// <summary>
	/// Only the value "Popup" triggers the analytics calls.
	/// </summary>
	string orgin;
	
	/// <summary>
	/// Hashes compared with the animator's fullPathHash in Update to detect the end of the enter
	/// animation and the return to the start state on exit.
	/// </summary>
	static int pageEnterId = Animator.StringToHash("Base Layer.PopupEnter");
	static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");
	
	//---------------------------------------------------------------------------------------
	class boolWrap
	{
		public bool value;
	}

	//---------------------------------------------------------------------------------------
	public void OnShow(string originS)
	{
		// Increments the count loaded in Awake and persists it immediately.
		showCounter++;
		PlayerPrefs.SetInt(k_count, showCounter);
		PlayerPrefs.Save();
		wasSendedInvite = false;
		orgin = originS;
		tfTitle.text = LocalizationManager.Instance.GetLocaleString("friends_invite_propose_title");
		string  descr = LocalizationManager.Instance.GetLocaleString("friends_invite_propose_info");
		// The "$" placeholder is replaced by the referral reward coins, formatted with group
		// separators.
		descr = descr.Replace("$", DALTETEC.Core.StringUtils.FormatGroupSeparator(ConfigurationManager.Instance.GetGeneralParameter("facebookReferralRewardCoins", 0)));
		tfDescr.text = descr;
		tfSelectAll.text = LocalizationManager.Instance.GetLocaleString("friends_invite_propose_select_all");
		tfInvite.text = LocalizationManager.Instance.GetLocaleString("friends_invite_propose_invite");

		// Starts on, matching FillScroller marking every friend as selected.
		selectAllCheck.IsOn = true;
		
		if (!NoEnterAnim)
			GameAudioManager.Instance.PlaySound("menu_panel", false);
		
		checkIfEnterFinished 	= true;
		// Restarting from PopupStart and setting entering lets the animator move to PopupEnter,
		// whose completion Update watches.
		anim.Play("PopupStart");
		anim.SetBool("entering", true);
		
		exiting = false;
		// Saved before FillScroller overrides the scroller's flag.
		disactivateItemsOutOfScroll = scrollerController.disactivateItemsOutOfScroll;
		
		loadingFillScroller.SetActive(false);
		// Any fill already running is stopped first, so two coroutines never build the same pool.
		StopFillScrollerCoroutine();
		fillScrollerCoroutine = StartCoroutine(FillScroller());
	}

	//---------------------------------------------------------------------------------------
	public void OnHide()
	{
		// Stops a pending fill so it cannot keep touching the pool after the panel is hidden.
		StopFillScrollerCoroutine();
		NoEnterAnim = false;
	}

	//---------------------------------------------------------------------------------------
	void CheckSelectAllStatus()
	{
		// With no friends, the select-all toggle is swapped for its disabled version, its label is
		// greyed and Invite is disabled.
		if (friendInviteDictionary.Count == 0)
		{
			selectAllCheck.gameObject.SetActive(false);
			selectAllDisabled.SetActive(true);
			tfSelectAll.color = new Color(0.7f, 0.7f, 0.7f, 1.0f);
			btInvite.interactable = false;
			return;
		}
		
		selectAllCheck.gameObject.SetActive(true);
		selectAllDisabled.SetActive(false);
		tfSelectAll.color = Color.white;

		// Invite is enabled if any friend is checked, and the toggle is on only if all are; e.g. 2
		// of 3 checked gives Invite enabled and the toggle off.
		bool setToAllCheched = true;
		bool atLeastOne = false;
		foreach(KeyValuePair<FacebookUser, boolWrap> info in friendInviteDictionary)
		{
			if (info.Value.value)
				atLeastOne = true;
			else
				setToAllCheched = false;
		}
		btInvite.interactable = atLeastOne;
		selectAllCheck.IsOn = setToAllCheched;
	}

	//---------------------------------------------------------------------------------------
	public void OnFriendCheckChanged(FacebookUser fbUser, bool value)
	{
		// Unknown users are ignored, but the toggle and button are still refreshed.
		if (friendInviteDictionary.ContainsKey(fbUser))
			friendInviteDictionary[fbUser].value = value;
		
		CheckSelectAllStatus();
	}

	//---------------------------------------------------------------------------------------
	protected void OnBackButtonAction()
	{
		if (exiting)
			return;
		
		Signal_OnBackRelease();
	}

	//---------------------------------------------------------------------------------------
	public void Signal_OnBackRelease()
	{
		// Input is ignored while UIRoot reports it invalid or the panel is already closing.
		if (!UIRoot.IsInputValid)
			return;
		
		if (exiting)
			return;
		
		GameAudioManager.Instance.PlaySound("click", false);
		
		ClosePopupInternal();
		// Closing through Back also records the invite date.
		GameManager.Instance.SaveLastFacebookFriendsInviteDate();
	}

	//---------------------------------------------------------------------------------------
	void Signal_OnSelectAllSwitch(bool isOn)
	{
		if (exiting)
			return;

		GameAudioManager.Instance.PlaySound("click", false);
		
		// Reads the toggle's current IsOn rather than the argument and applies it to every friend;
		// Invite stays off when the list is empty.
		bool status = selectAllCheck.IsOn;
		foreach(KeyValuePair<FacebookUser, boolWrap> info in friendInviteDictionary)
		{
			info.Value.value = status;
		}
		btInvite.interactable = status && friendInviteDictionary.Count > 0;
		
		// Only rows currently in the pool are updated directly; rows bound later read their state
		// from the dictionary.
		List<GameObject> itemsPool = scrollerController.ItemsPool();
		for (int i = 0; i < itemsPool.Count; i++)
		{
			UIFriendInviteCouple child = itemsPool[i].GetComponent<UIFriendInviteCouple>();
			child.FriendInviteItem1.SetCheckActive(status);
			child.FriendInviteItem2.SetCheckActive(status);
		}
	}

	//---------------------------------------------------------------------------------------
	public void Signal_OnInviteRelease()
	{
		if (!UIRoot.IsInputValid)
			return;
		
		if (exiting)
			return;
		
		// Ignored during a fill because the dictionary and entries are being rebuilt.
		if (fillingScroller)
			return;
		
		GameAudioManager.Instance.PlaySound("click", false);
		
		List<string> facebookIds = new List<string>();
		// Collects the Ids of checked friends that CanInteractWithFriend still allows.
		foreach(KeyValuePair<FacebookUser, boolWrap> info in friendInviteDictionary)
		{
			if (info.Value.value && PlayWithFriendsManager.Instance.CanInteractWithFriend(info.Key.Name))
			{
				facebookIds.Add(info.Key.Id);
			}
		}
		
		if (facebookIds.Count > 0)
		{
			// On success, checked friends get a cooldown, and the scroller is rebuilt from a fresh
			// invitable list with every friend selected again.
			PlayWithFriendsManager.Instance.SendInviteRequest(facebookIds, (success, listResult) =>
			{
				if (success)
				{
					// The cooldown ends now plus inviteFriendCooldown, read as seconds (default
					// 10080).
					DateTime todayPlusCooldownSeconds = System.DateTime.Now.AddSeconds((double)ConfigurationManager.Instance.GetGeneralParameter("inviteFriendCooldown", 10080));
					foreach(KeyValuePair<FacebookUser, boolWrap> info in friendInviteDictionary)
					{
						if (info.Value.value && PlayWithFriendsManager.Instance.CanInteractWithFriend(info.Key.Name))
						{
							PlayWithFriendsManager.Instance.SetFriendCooldown(info.Key.Name, todayPlusCooldownSeconds);
							facebookIds.Add(info.Key.Id);
						}
					}
					
					loadingFillScroller.SetActive(false);
					StopFillScrollerCoroutine();
					fillScrollerCoroutine = StartCoroutine(FillScroller());
					GameAudioManager.Instance.PlaySound("menu_panel", false);
					
					PlayerPrefs.Save();
				}
			});
			// wasSendedInvite is set only when the analytics instance exists, and a click is
			// reported only for origin "Popup".
			if (SoccerAnalyticsEvents.Instance != null)
			{
				wasSendedInvite = true;
				if(orgin.Equals("Popup"))
					SoccerAnalyticsEvents.Instance.OnUIIncentivizationPopupClick("invite_friends");
			}
		}
		
		// The invite date is saved on every press that passes the guards, even when no Id was
		// collected.
		GameManager.Instance.SaveLastFacebookFriendsInviteDate();
	}

	//---------------------------------------------------------------------------------------
	void Signal_OnActualItemChanged(int idx)
	{
		// Rows are bound only after FillScroller has finished.
		if (fillingScroller)
			return;
		
		// First bind: pool slot i gets row idx+i-scrollerPlus; e.g. with idx 0 and scrollerPlus 5,
		// slots 0–4 map to rows -5..-1 and are hidden, and slot 5 shows row 0.
		if (prevActualItemIdx < 0)
		{
			for (int i = 0; i < howManyItemsOnScroller; i++)
			{
				int posIdx = i;
				
				int realIdx = idx + i - scrollerPlus;
				GameObject child = scrollerController.GetItemFromPool(posIdx, false);
				// There are ceil(entries/2) rows; slots outside that range are parked at position
				// -5, reparented next to the scroller and deactivated.
				if (realIdx < 0 || realIdx >= Mathf.CeilToInt(scrollerEntries.Count * 0.5f))
				{
					child.transform.localPosition = scrollerController.IdxToLocalPosition(-5); // activate hide, don't refresh
					child.transform.SetParent(this.scrollerController.transform.parent, false);
					if (child.activeSelf)
						child.SetActive(false);
				}
				else
				{
					child.transform.localPosition = scrollerController.IdxToLocalPosition(realIdx); // activate show, do refresh
					
					// Row r holds entries 2r and 2r+1; with 7 entries, row 3 gives itemIdx 6 ≥ 6,
					// so its second item is hidden.
					int itemIdx = realIdx * 2;
					
					UIFriendInviteCouple child_scriptFriendCouple = child.GetComponent<UIFriendInviteCouple>();
					child_scriptFriendCouple.FriendInviteItem1.Setup(scrollerEntries[itemIdx], friendInviteDictionary[scrollerEntries[itemIdx]].value);
					if (itemIdx >= scrollerEntries.Count-1)
						child_scriptFriendCouple.FriendInviteItem2.gameObject.SetActive(false);
					else
					{
						child_scriptFriendCouple.FriendInviteItem2.gameObject.SetActive(true);
						child_scriptFriendCouple.FriendInviteItem2.Setup(scrollerEntries[itemIdx+1], friendInviteDictionary[scrollerEntries[itemIdx+1]].value);
					}
					if (!child.activeSelf)
						child.SetActive(true);
				}
			}
		}
		else if (prevActualItemIdx > idx)
		{
			for (int i = 0; i < prevActualItemIdx - idx; i++)
			{
				GameObject child = scrollerController.GetItemFromPool(howManyItemsOnScroller-1, false);
				scrollerController.ItemsPool().RemoveAt(howManyItemsOnScroller-1);
				scrollerController.ItemsPool().Insert(0, child);
				
				int realIdx = prevActualItemIdx-i-scrollerPlus-1;
				if (realIdx < 0 || realIdx >= Mathf.CeilToInt(scrollerEntries.Count * 0.5f))
				{
					child.transform.localPosition = scrollerController.IdxToLocalPosition(-5); // activate hide, don't refresh
					child.transform.SetParent(this.scrollerController.transform.parent, false);
					if (child.activeSelf)
						child.SetActive(false);
				}
				else
				{
					child.transform.localPosition = scrollerController.IdxToLocalPosition(realIdx); // activate show, do refresh
					
					int itemIdx = realIdx * 2;
					
					UIFriendInviteCouple child_scriptFriendCouple = child.GetComponent<UIFriendInviteCouple>();
					child_scriptFriendCouple.FriendInviteItem1.Setup(scrollerEntries[itemIdx], friendInviteDictionary[scrollerEntries[itemIdx]].value);
					if (itemIdx >= scrollerEntries.Count-1)
						child_scriptFriendCouple.FriendInviteItem2.gameObject.SetActive(false);
					else
					{
						child_scriptFriendCouple.FriendInviteItem2.gameObject.SetActive(true);
						child_scriptFriendCouple.FriendInviteItem2.Setup(scrollerEntries[itemIdx+1], friendInviteDictionary[scrollerEntries[itemIdx+1]].value);
					}
					if (!child.activeSelf)
						child.SetActive(true);
				}
			}
		}
		else if (idx > prevActualItemIdx)
		{
			for (int i = 0; i < idx - prevActualItemIdx; i++)
			{
				GameObject child = scrollerController.GetItemFromPool(0, false);
				scrollerController.ItemsPool().RemoveAt(0);
				scrollerController.ItemsPool().Add(child);
				
				int realIdx = prevActualItemIdx+i+(int)howManyItemsOnScreen+scrollerPlus;
				if (realIdx < 0 || realIdx >= Mathf.CeilToInt(scrollerEntries.Count * 0.5f))
				{
					child.transform.localPosition = scrollerController.IdxToLocalPosition(-5); // activate hide, don't refresh
					child.transform.SetParent(this.scrollerController.transform.parent, false);
					if (child.activeSelf)
						child.SetActive(false);
				}
				else
				{
					child.transform.localPosition = scrollerController.IdxToLocalPosition(realIdx); // activate show, do refresh
					
					int itemIdx = realIdx * 2;
					
					UIFriendInviteCouple child_scriptFriendCouple = child.GetComponent<UIFriendInviteCouple>();
					child_scriptFriendCouple.FriendInviteItem1.Setup(scrollerEntries[itemIdx], friendInviteDictionary[scrollerEntries[itemIdx]].value);
					if (itemIdx >= scrollerEntries.Count-1)
						child_scriptFriendCouple.FriendInviteItem2.gameObject.SetActive(false);
					else
					{
						child_scriptFriendCouple.FriendInviteItem2.gameObject.SetActive(true);
						child_scriptFriendCouple.FriendInviteItem2.Setup(scrollerEntries[itemIdx+1], friendInviteDictionary[scrollerEntries[itemIdx+1]].value);
					}
					if (!child.activeSelf)
						child.SetActive(true);
				}
			}
		}
		
		// Recorded so the next call knows how many steps to rotate.
		prevActualItemIdx = idx;
	}

	//---------------------------------------------------------------------------------------
	IEnumerator FillScroller()
	{
		// While building, snapping and out-of-view deactivation are off and the list and scrollbar
		// are hidden; Update shows the spinner.
		this.fillingScroller = true;
		scrollerController.snappingOn = false;
		scrollerController.disactivateItemsOutOfScroll = false;
		scrollBar.gameObject.SetActive(false);
		itemsParent.gameObject.SetActive(false);
		
		// Forces the next item-changed callback to do a full bind.
		prevActualItemIdx = -1;
		
		int cc = 0;
		
		List<FacebookUser> invitableList = PlayWithFriendsManager.Instance.GetInvitableList();
		// A null list is treated as empty.
		if (invitableList == null)
			invitableList = new List<FacebookUser>();
		
		scrollerEntries = new List<FacebookUser>();
		// Verify if friends are able to be invited, otherwise discard them
		int totItems = invitableList.Count;
		for (int i = 0; i < totItems; i++)
		{
			FacebookUser friend = invitableList[i];
			// Friends that CanInteractWithFriend rejects are dropped.
			if (PlayWithFriendsManager.Instance.CanInteractWithFriend(friend.Name))
			{
				scrollerEntries.Add(friend);
			}
		}
		
		int maxFriendsNum = ConfigurationManager.Instance.GetGeneralParameter("inviteFriendsLimit", 50);
		// Above the limit (default 50), maxFriendsNum friends are drawn at random without repeats
		// by removing each pick, and that subset stays unsorted; otherwise the list is sorted by
		// name.
		if (scrollerEntries.Count > maxFriendsNum)
		{
			List<FacebookUser>	subList = new List<FacebookUser>();
			for (int i = 0; i < maxFriendsNum; i++)
			{
				int idx = UnityEngine.Random.Range(0, scrollerEntries.Count);
				
				subList.Add(scrollerEntries[idx]);
				scrollerEntries.RemoveAt(idx);
			}
			scrollerEntries = subList;
		}
		else
		{
			scrollerEntries.Sort((x, y) => String.Compare(x.Name, y.Name));
		}
		
		int totInvitables = scrollerEntries.Count;
		// Rebuilt on every fill, so earlier selections are lost and every friend starts checked.
		friendInviteDictionary = new Dictionary<FacebookUser, boolWrap>();
		for (int i = 0; i < totInvitables; i++)
		{
			friendInviteDictionary.Add(scrollerEntries[i], new boolWrap());
			friendInviteDictionary[scrollerEntries[i]].value = true;
		}
		
		
		int totScrollerEntries = scrollerEntries.Count;
		
		// Rows needed; e.g. 7 friends give 4 rows.
		int totCouples = Mathf.CeilToInt(totScrollerEntries * 0.5f);
		
		// ------------------------------ Resize MAIN Elements Active Logic
		float 		yOffset = 200.0f; // estimation of what is on top and below the scroll
		float 		panelScreenMargin = 250.0f; // margin top&down of the panel wrt the screen
		// The panel is sized for at least this many friends, i.e. 3 rows.
		int numMinFriends = 6;
		
		Vector3[] 	screenFourCornersArray = new Vector3[4];
		var 		screenRectTransform = GetComponent<RectTransform>();
		screenRectTransform.GetWorldCorners(screenFourCornersArray);
		// GetWorldCorners returns bottom-left first and top-left second, so this is the height in
		// world units.
		float 		screenHeight = screenFourCornersArray[1].y - screenFourCornersArray[0].y;
		float 		scaleCoeff = UIRoot.Instance.GetComponent<RectTransform>().localScale.y;
		
		// Dividing by the UIRoot scale converts to canvas units; the space left after the margins,
		// over the row pitch, gives whole rows, doubled for two friends per row.
		int 	howManyItemsMax = 2 * (int)((screenHeight / scaleCoeff - panelScreenMargin - yOffset) / (scrollerController.itemSize + scrollerController.itemsSpace));
		// The friend count is clamped between the minimum and that maximum, then halved and
		// rounded up; e.g. 3 friends become 6 and give 3 rows.
		int 	totScrollerEntriesAux = Mathf.CeilToInt(0.5f * Mathf.Clamp(totScrollerEntries, numMinFriends, howManyItemsMax));
		// Height = yOffset + rows × itemSize + (rows − 1) × itemsSpace + itemsMargin at top and
		// bottom.
		float bgMainSizeHeight = 
			yOffset +
			scrollerController.itemSize * totScrollerEntriesAux +
			scrollerController.itemsSpace * (totScrollerEntriesAux - 1) +
			scrollerController.itemsMargin +
			scrollerController.itemsMargin;
		
		bgMain.sizeDelta = new Vector2(bgMain.sizeDelta.x, bgMainSizeHeight);

		// Stuff related to ScrollerController
		Vector3[] 	fourCornersArray = new Vector3[4];
		RectTransform 	rectTransform = itemsParent.parent.GetComponent<RectTransform>();
		rectTransform.GetWorldCorners(fourCornersArray);
		float 		height = fourCornersArray[1].y - fourCornersArray[0].y;
		
		// Uses the viewport (itemsParent's parent) after the resize above.
		howManyItemsOnScreen = height / scaleCoeff / (scrollerController.itemSize + scrollerController.itemsSpace);
		
		// The scrollbar handle is shown only when rows exceed the whole rows that fit.
		bool 		scrollBarVisible = (int)howManyItemsOnScreen < totCouples;
		
		int howMany = totCouples;
		int howManyChild = scrollerController.ItemsPoolSize();
		howManyItemsOnScroller = (int)howManyItemsOnScreen + scrollerPlus+scrollerPlus;
		
		// Whether to sum a margin on ScrollView offset or subtract it from the height
		if (totCouples >= numMinFriends * 0.5f)
			scrollerController.offset = (int)((height * 0.5f / scaleCoeff) - (scrollerController.itemSize * 0.5f + scrollerController.itemsSpace * 0.5f));
		else
			scrollerController.offset = (int)((totCouples-1) * 0.5f * (scrollerController.itemSize + scrollerController.itemsSpace));
		
		// Loops max(pool size, rows) times but only the first howManyItemsOnScroller iterations
		// create pool objects: existing pool entries are reused and the rest are instantiated.
		int tot = Mathf.Max(howManyItemsOnScroller, totCouples);
		int itemsCount = 0;
		for (int i = 0; i < tot; i++)
		{
			itemsCount++;
			if (i < howManyItemsOnScroller)
			{
				GameObject child;
				if (i < howManyChild)
				{
					child = scrollerController.GetItemFromPool(i, true);
					cc++;
				}
				else
				{
					child = GameObject.Instantiate(FriendInviteCouplePrefab, scrollerController.transform.localPosition, Quaternion.identity) as GameObject;
					child.name = "item" + itemsCount;
					child.transform.SetParent(itemsParent, false);
					RectTransform childRectTran = child.GetComponent<RectTransform>();
					childRectTran.anchoredPosition = new Vector2();
					childRectTran.localScale = Vector3.one; // only for prefab editing
					
					childRectTran.sizeDelta = new Vector2(childRectTran.sizeDelta.x, scrollerController.itemSize);
					cc++;
				}
			}
			// Yields a frame once more than 3 objects have been handled, spreading the work across
			// frames.
			if (i < howMany - 1 && cc > 3) // when i == howMany-1 we don't need to yield, we'll yield at the end
			{
				yield return new WaitForEndOfFrame ();
				cc = 0;
			}
		}
		// Existing pool entries at index howMany and above are passed to DeattachChild, from last
		// to first.
		for (int i = howManyChild-1; i >= howMany; i--)
		{
			scrollerController.DeattachChild(i);
		}
		
		// The list's right edge is inset more when the scrollbar is visible.
		RectTransform itemsParentRectTransform = scrollerController.GetComponent<RectTransform>();
		itemsParentRectTransform.offsetMax = new Vector2(
			scrollBarVisible ?   -28.0f :   -10.0f,
			itemsParentRectTransform.offsetMax.y);
		
		while (checkIfEnterFinished) yield return new WaitForEndOfFrame ();
		
		// Reached only after Update has cleared checkIfEnterFinished.
		fillingScroller = false;
		
		itemsParent.gameObject.SetActive(true);
		
		scrollBar.transform.Find("Sliding Area/Handle").gameObject.SetActive(scrollBarVisible);
		// Initialized with the row count, not the friend count.
		scrollerController.Init(howMany,0);
		if (itemsCount > 0)
		{
			// The drag range ends where the last row is visible; e.g. 10 rows with 4.3 visible
			// allow indexes 0–6.
			scrollerController.SetupMinMaxDragIdx(0, Mathf.Max(0, totCouples - (int)howManyItemsOnScreen));
			scrollerController.SetScrollActualItemIdx(0);
		}
		scrollerController.snappingOn = true;
		scrollerController.disactivateItemsOutOfScroll = disactivateItemsOutOfScroll;
		
		// Set first from the row count, then refined by CheckSelectAllStatus from the selection.
		btInvite.interactable = howMany > 0;
		CheckSelectAllStatus();
	}

	//---------------------------------------------------------------------------------------
	void StopFillScrollerCoroutine()
	{
		// Acts only when a fill is running: it clears the filling flag and restores the scroller's
		// deactivation flag.
		if (fillScrollerCoroutine != null)
		{
			StopCoroutine(fillScrollerCoroutine);
			fillScrollerCoroutine = null;
			
			this.fillingScroller = false;
			
			scrollerController.disactivateItemsOutOfScroll = disactivateItemsOutOfScroll;
		}
	}
	
	//---------------------------------------------------------------------------------------
	void ClosePopupInternal()
	{
		if (exiting)
			return;
	
		StopFillScrollerCoroutine();
		// A dismiss is reported only if no invite was sent, analytics exists and the origin is
		// "Popup".
		if(!wasSendedInvite && SoccerAnalyticsEvents.Instance != null && orgin.Equals("Popup"))
			SoccerAnalyticsEvents.Instance.OnUIIncentivizationPopupDismiss("invite_friends");
		exiting = true;
		// Clearing entering drives the animator toward the exit; Update removes the panel when the
		// start state is reached.
		anim.SetBool("entering", false);
	}
	
	
	//---------------------------------------------------------------------------------------
	void Awake()
	{
		// Restores the persisted show count; the dictionary starts empty so handlers work before
		// the first fill.
		showCounter = PlayerPrefs.GetInt(k_count, 0);
		friendInviteDictionary = new Dictionary<FacebookUser, boolWrap>();
	}
	
	//---------------------------------------------------------------------------------------
	void Update()
	{
		// The enter animation counts as finished once the animator is in PopupEnter with
		// normalizedTime ≥ 1; this releases the waiting FillScroller.
		if (checkIfEnterFinished && !exiting)
		{
			if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == UIFriendsInvitePanel.pageEnterId)
			{
				if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
				{
					checkIfEnterFinished = false;
				}
			}
		}
		
		if (fillingScroller)
		{
			if (!loadingFillScroller.activeInHierarchy)
				loadingFillScroller.SetActive(true);
			// Spins the loader 150 degrees per second of the master time source.
			loadingFillScroller.transform.Rotate(-Vector3.forward, TimeManager.Instance.MasterSource.DeltaTime * 150, Space.Self);
		}
		else
		{
			if (loadingFillScroller.activeInHierarchy)
				loadingFillScroller.SetActive(false);
		}
		
		if (exiting)
		{
			// Once exiting and back in the PopupStart state, the panel asks UIRoot to remove it.
			if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == UIFriendsInvitePanel.pageExitId)
			{
				UIRoot.Instance.RemoveFriendsInvitePanel();
			}
		}
	}
}
