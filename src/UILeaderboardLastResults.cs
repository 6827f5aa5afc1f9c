/*
 * Shows the results of the previous competition in a popup, as a leaderboard in a recycled,
 * virtualized scroller. OnShow sizes the rows once and starts the FillScroller coroutine. That
 * coroutine fetches and filters the entries, builds or reuses a fixed pool of row objects over
 * several frames, and sets up the player's own pinned rows. Once filling ends,
 * Signal_OnActualItemChanged moves pool rows to the window around the current scroll index. Update
 * turns the loading spinner on and off, shows the pinned player rows, and removes the panel after
 * the exit animation. The fillingScroller flag blocks scroll handling and the pinned-row checks
 * while the pool is being rebuilt.
 */
using GameDTO;
using soccer;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using System;

public class UILeaderboardLastResults : MonoBehaviour
{
	public GameObject LeaderboardItemPrefab;
	public Text tfTitle;
	public GameObject ScrollSection;
	public GameObject loadingFillScroller;
	public Transform playerLeaderboardItemTopParent;
	public Transform playerLeaderboardItemParent;
	public GameObject noResultsGo;
	public Text tfNoResults;
	public GameObject worldGo;
	public GameObject leagueGo;
	public GameObject countryGo;
	public GameObject friendsGo;
	public GameObject[] leagues;
	public Image countryFlag;
	public Animator anim;
	
	/// <summary>
	/// Hashes of the full state paths, compared with fullPathHash in Update to find when the enter
	/// animation ends and when the exit has returned to PopupStart.
	/// </summary>
	static int pageEnterId = Animator.StringToHash("Base Layer.PopupEnter");
	static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");
	
	bool exiting;
	bool checkIfEnterFinished;
	
	bool isInitialized;
	
	Transform scrollerContentTransform;
	ScrollerController scrollerController;
	bool disactivateItemsOutOfScroll;
	Scrollbar scrollBar;
	float howManyItemsOnScreen;
	/// <summary>
	/// Count of extra pooled rows kept beyond each edge of the visible area, so rows are ready
	/// before they scroll into view.
	/// </summary>
	int scrollerPlus = 4;
	/// <summary>
	/// Scroller index of the player's own entry, or -1 when the player is not in the list; negative
	/// values turn off the avatar and pinned-row updates.
	/// </summary>
	int playerLeaderboardItemOnScrollerIdx = -1;
	
	UILeaderboardItem playerLeaderboardItemTop;
	UILeaderboardItem playerLeaderboardItem;
	
	/// <summary>
	/// Pool size, set in FillScroller to the visible count plus scrollerPlus on both sides.
	/// </summary>
	int howManyItemsOnScroller = -1;
	List<leaderboard_entry> scrollerEntries;
	bool fillingScroller;
	/// <summary>
	/// -1 means no window has been laid out yet, so the next index change places every pooled row
	/// instead of shifting a few.
	/// </summary>
	int prevActualItemIdx = -1;
	Coroutine fillScrollerCoroutine;
			
	private UILeaderboardPopup.LeaderboardCategories leaderboardCategory;

	protected void OnBackButtonAction()
	{
		if (exiting)
		{
			return;
		}

		Signal_OnCloseRelease();
	}
	
	/// <summary>
	/// The layout block runs only on the first call, because it overwrites
	/// scrollerController.itemSize and offset. Each call then restarts the fill and the enter
	/// animation.
	/// </summary>
	public void OnShow(UILeaderboardPopup.LeaderboardCategories _leaderboardCategory)
	{
		checkIfEnterFinished = true;
		
		leaderboardCategory = _leaderboardCategory;
		
		if (!isInitialized)
		{
			scrollerController = ScrollSection.transform.Find("scroller").gameObject.GetComponent<ScrollerController>();
			disactivateItemsOutOfScroll = scrollerController.disactivateItemsOutOfScroll;
			scrollBar = ScrollSection.transform.Find("scrollBar").gameObject.GetComponent<Scrollbar>();
			
			scrollerContentTransform = ScrollSection.transform.Find("scroller/scrollerContent");
			
			Vector3[] corners = new Vector3[4];
			RectTransform scrollerControllerRectTransform = scrollerController.GetComponent<RectTransform>();
			scrollerControllerRectTransform.GetWorldCorners(corners);
			float scrollDistance = corners[1].y - corners[0].y;
			float scaleFactor = UIRoot.Instance.GetComponent<RectTransform>().localScale.y;
			
			// Example: a visible height of 500 after scaling, with itemSize 90 and itemsSpace 10,
			// gives 500 / 100 = 5 whole rows. itemSize is then set to (500 - 10*5) / 5 = 90, and
			// offset to (int)(250 - (45 + 5)) = 200.
			howManyItemsOnScreen = scrollDistance / scaleFactor / (scrollerController.itemSize + scrollerController.itemsSpace);
			howManyItemsOnScreen = (int)howManyItemsOnScreen;
			//fit items size
			scrollerController.itemSize = (scrollDistance / scaleFactor - scrollerController.itemsSpace * howManyItemsOnScreen) / howManyItemsOnScreen;
			//align on scroll center
			scrollerController.offset = (int)(scrollDistance * 0.5f / scaleFactor - (scrollerController.itemSize * 0.5f + scrollerController.itemsSpace * 0.5f));
			
			isInitialized = true;
		}
		
		tfTitle.text = LocalizationManager.Instance.GetLocaleString("ranking_last_week_result");
		tfNoResults.text = LocalizationManager.Instance.GetLocaleString("ranking_last_week_no_results");

		noResultsGo.SetActive(false);
		loadingFillScroller.SetActive(false);

		// Any fill that is still running is stopped first, so two coroutines never share the pool
		// and the flags.
		StopFillScrollerCoroutine();
		fillScrollerCoroutine = StartCoroutine(FillScroller());
		
		GameAudioManager.Instance.PlaySound("menu_panel");
		
		anim.SetBool("entering", true);
		anim.Play("PopupStart");
		exiting = false;
	}
	
	public void OnHide()
    {
	    UIRoot.Instance.RemoveUserInfoPanel();
    }
	
	/// <summary>
	/// The exiting guard keeps repeated presses from playing the click again or restarting the exit
	/// animation.
	/// </summary>
	public void Signal_OnCloseRelease()
	{
		if (exiting)
		{
			return;
		}

		GameAudioManager.Instance.PlaySound("click", false);
        ClosePopupInternal();
	}
	
	/// <summary>
	/// Both pinned copies show the player's avatar. They exist only after a fill that found the
	/// player, which the index check ensures.
	/// </summary>
	private void OnPlayerAvatarReceived()
	{
		if (playerLeaderboardItemOnScrollerIdx < 0)
		{
			return;
		}
		
		playerLeaderboardItemTop.SetAvatar(PlayerData.Instance.userData.avatar);
		playerLeaderboardItem.SetAvatar(PlayerData.Instance.userData.avatar);
	}
	
	/// <summary>
	/// Recycling keeps the pool as a sliding window: pool slot c holds entry idx + c -
	/// scrollerPlus. Rows whose entry index falls outside the list are parked at position -5, moved
	/// under the scroller's parent and hidden.
	/// </summary>
	private void Signal_OnActualItemChanged(int idx)
	{
		if (fillingScroller)
		{
			return;
		}
				
		// Example with 5 visible rows and a pool of 13 at idx 0: slots map to entries -4..8, and
		// the four negative ones are parked.
		if (prevActualItemIdx < 0)
		{
			//first time around
			
			for (int c = 0; c < howManyItemsOnScroller; c++)
			{
				int cacheIndex = c;
				int realIndex = idx + c - scrollerPlus;
				
				GameObject go = scrollerController.GetItemFromPool(cacheIndex, false);
				
				if (realIndex < 0 || realIndex >= scrollerEntries.Count)
				{
					go.transform.localPosition = scrollerController.IdxToLocalPosition(-5);
					go.transform.SetParent(scrollerController.transform.parent, false);

					if (go.activeSelf)
					{
						go.SetActive(false);
					}
					
					continue;
				}
				
				go.transform.localPosition = scrollerController.IdxToLocalPosition(realIndex);
				
				bool isPlayer = (realIndex == playerLeaderboardItemOnScrollerIdx);
				go.GetComponent<UILeaderboardItem>().Setup(scrollerEntries[realIndex], isPlayer, false);
				go.GetComponent<UILeaderboardItem>().RetrieveData();

				if (!go.activeSelf)
				{
					go.SetActive(true);
				}
			}
		}
		else if (prevActualItemIdx > idx)
		{
			//scrolled backwards
			for (int i = 0; i < (prevActualItemIdx - idx); i++)
			{
				// Stepping back by one moves the last pool row to the front and gives it the entry
				// just before the old window. With prev 10 the window is 6..18, and i = 0 gives 10
				// - 4 - 1 = 5.
				GameObject go = scrollerController.GetItemFromPool(howManyItemsOnScroller - 1, false);
				scrollerController.ItemsPool().RemoveAt(howManyItemsOnScroller - 1);
				scrollerController.ItemsPool().Insert(0, go);
				
				int realIndex = (prevActualItemIdx - i) - scrollerPlus - 1;

				if (realIndex < 0 || realIndex >= scrollerEntries.Count)
				{
					go.transform.localPosition = scrollerController.IdxToLocalPosition(-5);
					go.transform.SetParent(scrollerController.transform.parent, false);

					if (go.activeSelf)
					{
						go.SetActive(false);
					}
					
					continue;
				}

				//Move the item to its real position
				go.transform.localPosition = scrollerController.IdxToLocalPosition(realIndex);
				
				bool isPlayer = (realIndex == playerLeaderboardItemOnScrollerIdx);
				go.GetComponent<UILeaderboardItem>().Setup(scrollerEntries[realIndex], isPlayer, false);
				go.GetComponent<UILeaderboardItem>().RetrieveData();

				if (!go.activeSelf)
				{
					go.SetActive(true);
				}
			}
		}
		else if (idx > prevActualItemIdx)
		{
			//scrolled forwards
			for (int i = 0; i < (idx - prevActualItemIdx); i++)
			{
				// Stepping forward moves the first pool row to the end and gives it the entry just
				// past the old window. With prev 0 and 5 visible rows, i = 0 gives 0 + 5 + 4 = 9,
				// one past the old last entry 8.
				GameObject go = scrollerController.GetItemFromPool(0, false);
				scrollerController.ItemsPool().RemoveAt(0);
				scrollerController.ItemsPool().Add(go);
				
				int realIndex = (prevActualItemIdx + i) + (int)howManyItemsOnScreen + scrollerPlus;

				if (realIndex < 0 || realIndex >= scrollerEntries.Count)
				{
					go.transform.localPosition = scrollerController.IdxToLocalPosition(-5);
					go.transform.SetParent(scrollerController.transform.parent, false);

					if (go.activeSelf)
					{
						go.SetActive(false);
					}
					
					continue;
				}

				//Move the item to its real position
				go.transform.localPosition = scrollerController.IdxToLocalPosition(realIndex);
				
				bool isPlayer = (realIndex == playerLeaderboardItemOnScrollerIdx);
				go.GetComponent<UILeaderboardItem>().Setup(scrollerEntries[realIndex], isPlayer, false);
				go.GetComponent<UILeaderboardItem>().RetrieveData();

				if (!go.activeSelf)
				{
					go.SetActive(true);
				}
			}
		}
		
		prevActualItemIdx = idx;
	}

	/// <summary>
	/// Converts the player's row position to world space, then compares it with each pinned copy.
	/// The bottom copy is shown while the real row lies below it, and the top copy while the real
	/// row lies above it. This keeps the player's rank on screen after its row scrolls away.
	/// </summary>
	private void CheckSnappedPlayerItems()
	{
		if (scrollerController.scrollTotItems == 0)
		{
			return;
		}

		if (playerLeaderboardItemOnScrollerIdx < 0)
		{
			return;
		}
		
		Vector3 pos = scrollerController.scrollerContent.transform.TransformPoint(scrollerController.IdxToLocalPosition(playerLeaderboardItemOnScrollerIdx));

		Vector3 relativePos = playerLeaderboardItem.transform.InverseTransformPoint(pos);
		bool disablePlayerItem = relativePos.y < 0;
		playerLeaderboardItemParent.gameObject.SetActive(disablePlayerItem);

		relativePos = playerLeaderboardItemTop.transform.InverseTransformPoint(pos);
		bool disableTopPlayerItem = relativePos.y > 0;
		playerLeaderboardItemTopParent.gameObject.SetActive(disableTopPlayerItem);
	}
	
    /// <summary>
    /// Only starts the exit animation; Update removes the panel once the animator is back in
    /// PopupStart.
    /// </summary>
    private void ClosePopupInternal()
    {
		if (exiting)
		{
			return;
		}

		GameAudioManager.Instance.PlaySound("menu_panel");
		exiting = true;
		anim.SetBool("entering", false);
    }

	/// <summary>
	/// The coroutine turns off out-of-scroll deactivation and hides the content. Stopping it
	/// partway would leave them that way, so both are restored here.
	/// </summary>
	void StopFillScrollerCoroutine()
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
	/// The scroller's content is hidden and snapping turned off while rows are rebuilt, so nothing
	/// half-built is seen or snapped. The end-of-frame wait lets the hidden state take effect
	/// before the heavier work.
	/// </summary>
	IEnumerator FillScroller()
	{
		fillingScroller = true;
		scrollerController.snappingOn = false;
		scrollerController.disactivateItemsOutOfScroll = false;
		scrollerController.scrollerContent.SetActive(false);
		scrollBar.gameObject.SetActive(false);
		
		playerLeaderboardItemOnScrollerIdx = -1;
		playerLeaderboardItemParent.gameObject.SetActive(false);
		playerLeaderboardItemTopParent.gameObject.SetActive(false);
		
		prevActualItemIdx = -1;
		
		yield return new WaitForEndOfFrame();
		
		string localizationKey = String.Empty;
		List<leaderboard_entry> entries = new List<leaderboard_entry>();
		
		List<leaderboard_entry> entriesTemp = new List<leaderboard_entry>();
		// Categories with no mapping here (Country) keep the full result type.
		leaderboard_result.result_type leaderboardType = leaderboard_result.result_type.result_type_full;
		if (leaderboardCategory == UILeaderboardPopup.LeaderboardCategories.League)
		{
			leaderboardType = leaderboard_result.result_type.result_type_league;
		}
		else if (leaderboardCategory == UILeaderboardPopup.LeaderboardCategories.World)
		{
			leaderboardType = leaderboard_result.result_type.result_type_world;
		}
		else if (leaderboardCategory == UILeaderboardPopup.LeaderboardCategories.Friends)
		{
			leaderboardType = leaderboard_result.result_type.result_type_friends;
		}
		
		bool noresult = false;
		
		// A negative time to the next competition is treated as having no previous result.
		float secsToNextCompetition = GameManager.Instance.TimeToNextCompetition();
		if (secsToNextCompetition < 0)
		{
			noresult = true;
		}
		else
		{
			// The previous competition is one before the current id. Only entries ranked below
			// 100, plus the player's own entry at any rank, are kept, and a successful fetch that
			// keeps nothing is still shown as no results.
			bool getResult = PlayerData.Instance.GetCompetitionResult((int)ServerConnection.Instance.CompetitionId - 1, leaderboardType, ref entriesTemp, ref localizationKey);
			for (int i = 0; i < entriesTemp.Count; i++)
			{
				if (entriesTemp[i].rank < 100 || entriesTemp[i].user_id == PlayerData.Instance.userData.id)
				{
					entries.Add(entriesTemp[i]);
				}
			}
			
			entriesTemp.Clear();
			
			if (getResult && entries.Count == 0)
			{
				getResult = false;
			}
			
			if (!getResult)
			{
				noresult = true;
			}
		}
			
		worldGo.SetActive(leaderboardCategory == UILeaderboardPopup.LeaderboardCategories.World);
		leagueGo.SetActive(leaderboardCategory == UILeaderboardPopup.LeaderboardCategories.League);
		countryGo.SetActive(leaderboardCategory == UILeaderboardPopup.LeaderboardCategories.Country);
		friendsGo.SetActive(leaderboardCategory == UILeaderboardPopup.LeaderboardCategories.Friends);

		if (leaderboardCategory == UILeaderboardPopup.LeaderboardCategories.League)
		{
			// With a result, the returned key is parsed as the league index. Without one, the
			// league is taken from the player's level. Exactly one leagues element, the one at
			// that index, is made active.
			int leagueId;
			if (noresult)
			{
				leagueId = ConfigurationManager.Instance.GetLeagueIdFromLevel(PlayerData.Instance.userData.level);
			}
			else
			{
				leagueId = int.Parse(localizationKey);
			}

			if (leaderboardCategory == UILeaderboardPopup.LeaderboardCategories.League)
			{
				int len = leagues.Length;
				for (int i = 0; i < len; i++)
				{
					leagues[i].SetActive(leagueId == i);
				}
			}
		}
		else if (leaderboardCategory == UILeaderboardPopup.LeaderboardCategories.Country)
		{
			// The country flag comes from the returned key, or from the player's own country code
			// when there is no result.
			countryFlag.sprite = noresult ? Manager<UIData>.Get().GetCountryFlagSprite(PlayerData.Instance.userData.country_code) : Manager<UIData>.Get().GetCountryFlagSprite(localizationKey);
		}
		
		if (noresult)
		{
			noResultsGo.SetActive(true);
			fillingScroller = false;
		}
		else
		{
			int playerIdx = -1;
			
			int cc = 0;
			int howMany = entries.Count;
			int howManyChild = scrollerController.ItemsPoolSize();
			// Example: 5 visible rows gives a pool of 5 + 4 + 4 = 13. The loop runs to the larger
			// of the pool size and the entry count, so it also scans every entry for the player.
			howManyItemsOnScroller = (int)howManyItemsOnScreen + scrollerPlus + scrollerPlus;
			scrollerEntries = entries;
			int totScrollerEntries = scrollerEntries.Count;
			
			int tot = Mathf.Max(howManyItemsOnScroller, totScrollerEntries);
			
			int itemsCount = 0;
			for (int i = 0; i < tot; i++)
			{
				itemsCount++;
			
				//create / reuse item prefab instances
				if (i < howManyItemsOnScroller)
				{
					GameObject go;
					// Existing pool children are reused first; new prefab instances are made only
					// past the current pool size.
					if (i < howManyChild)
					{
						go = scrollerController.GetItemFromPool(i, true);
						cc++;
					}
					else
					{
						go = Instantiate(LeaderboardItemPrefab, scrollerController.transform.localPosition, Quaternion.identity) as GameObject;
						go.name = "item" + (itemsCount + 1);
						//must add item first thing after instantiating prefab
						go.transform.SetParent(scrollerContentTransform, false);

						RectTransform rt = go.GetComponent<RectTransform>();
						rt.anchoredPosition = Vector2.zero;
						rt.localScale = Vector3.one;
						// New rows take the height computed in OnShow, so each row matches the
						// spacing the scroller uses.
						rt.sizeDelta = new Vector2(rt.sizeDelta.x, scrollerController.itemSize);
						
						cc++;
					}
					
				}
				
				//setup item
				if (i < totScrollerEntries)
				{
					leaderboard_entry entry = entries[i];
					// A match on either user_id or facebook_id against the player's id marks the
					// player's row.
					if (entry.user_id == PlayerData.Instance.userData.id || entry.facebook_id == PlayerData.Instance.userData.id)
					{
						playerIdx = i;
						playerLeaderboardItemOnScrollerIdx = i;
					}
				}

				// cc counts rows obtained since the last wait and is reset after it, so the work
				// is spread over frames. No wait happens for the last entry, and none once only
				// entries are being scanned.
				if (i < (howMany - 1) && cc > 4)
				{
					//at each 4 instances, wait for the next frame
					yield return new WaitForEndOfFrame();
					cc = 0;
				}
			}
			
			//destroy unused instances in pool
			for (int i = howManyChild - 1; i >= howMany; i--)
			{
				scrollerController.DeattachChild(i);
			}
			
			//setup the player item
			if (playerLeaderboardItem == null)
			{
				// The pinned player rows are made once and kept across later fills. The bottom
				// parent is raised and the top parent lowered by half a row height.
				GameObject goPlayer = Instantiate(LeaderboardItemPrefab, playerLeaderboardItemParent.position, playerLeaderboardItemParent.rotation) as GameObject;
				goPlayer.name = "player_item";
				//must add item first thing after instantiating prefab
				goPlayer.transform.SetParent(playerLeaderboardItemParent, false);
				goPlayer.transform.localPosition = Vector3.zero;
				goPlayer.transform.localRotation = Quaternion.identity;
				goPlayer.transform.localScale = Vector3.one;
				
				playerLeaderboardItem = goPlayer.GetComponent<UILeaderboardItem>();
				RectTransform rtPlayer = goPlayer.GetComponent<RectTransform>();
				rtPlayer.sizeDelta = new Vector2(rtPlayer.sizeDelta.x, scrollerController.itemSize);
				goPlayer.transform.SetAsLastSibling();

				rtPlayer = playerLeaderboardItemParent.GetComponent<RectTransform>();
				rtPlayer.anchoredPosition = new Vector2(rtPlayer.anchoredPosition.x, scrollerController.itemSize * 0.5f);
				rtPlayer.sizeDelta = new Vector2(rtPlayer.sizeDelta.x, scrollerController.itemSize);
				
				goPlayer = Instantiate(LeaderboardItemPrefab, playerLeaderboardItemTopParent.position, playerLeaderboardItemTopParent.rotation) as GameObject;
				goPlayer.name = "player_item_top";
				//must add item first thing after instantiating prefab
				goPlayer.transform.SetParent(playerLeaderboardItemTopParent, false);
				goPlayer.transform.localPosition = Vector3.zero;
				goPlayer.transform.localRotation = Quaternion.identity;
				goPlayer.transform.localScale = Vector3.one;
				
				playerLeaderboardItemTop = goPlayer.GetComponent<UILeaderboardItem>();
				rtPlayer = goPlayer.GetComponent<RectTransform>();
				rtPlayer.sizeDelta = new Vector2(rtPlayer.sizeDelta.x, scrollerController.itemSize);
				goPlayer.transform.SetAsLastSibling();
				
				rtPlayer = playerLeaderboardItemTopParent.GetComponent<RectTransform>();
				rtPlayer.anchoredPosition = new Vector2(rtPlayer.anchoredPosition.x, -scrollerController.itemSize * 0.5f);
				rtPlayer.sizeDelta = new Vector2(rtPlayer.sizeDelta.x, scrollerController.itemSize);
			}
			
			if (playerIdx < 0)
			{
			}
			else
			{
				playerLeaderboardItem.Setup(entries[playerIdx], true, false);
				playerLeaderboardItemTop.Setup(entries[playerIdx], true, false);
				//position fill
				playerLeaderboardItemParent.gameObject.SetActive(true);
			}
			
			// Example for the drag range: 20 entries with 5 visible give a maximum of 20 - 5 + 1 +
			// 0.45 = 16.45. With 3 entries the expression is -0.55, so it is clamped to 0.45.
			scrollerController.Init(howMany);
			
			if (itemsCount > 0)
			{
				//offset range by 1 => first idx will be 0 so we get 1 extra item in the end.
				scrollerController.SetupMinMaxDragIdx(-0.45f, Mathf.Max(0.45f, totScrollerEntries - (int)howManyItemsOnScreen + 1 + 0.45f));
				fillingScroller = false;
				scrollerController.SetScrollActualItemIdx(0);
			}
			
			scrollerController.snappingOn = true;
			scrollerController.disactivateItemsOutOfScroll = disactivateItemsOutOfScroll;
			fillingScroller = false;
			scrollerController.scrollerContent.SetActive(true);
			// The scrollbar is shown only when there are more entries than visible rows, and the
			// scroller's right edge is inset further (28 instead of 18) to leave it room.
			scrollBar.gameObject.SetActive(howManyItemsOnScreen < totScrollerEntries);
			
			RectTransform scrollerControllerRectTransform = scrollerController.GetComponent<RectTransform>();
			scrollerControllerRectTransform.offsetMax = howManyItemsOnScreen < totScrollerEntries ? new Vector2(-28, scrollerControllerRectTransform.offsetMax.y) : new Vector2(-18, scrollerControllerRectTransform.offsetMax.y);
		}
	}
	
	private void OnDisable()
	{
	}
	
    /// <summary>
    /// The spinner rotates with the game's master time source, at 150 degrees per unit of its delta
    /// time, only while filling. Pinned rows are checked only when filling has finished.
    /// </summary>
    private void Update()
    {
		if (checkIfEnterFinished && !exiting)
		{
			if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == UILeaderboardLastResults.pageEnterId)
			{
				if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
				{
					checkIfEnterFinished = false;
				}
			}
		}

        if (!fillingScroller)
        {
			CheckSnappedPlayerItems();
		}
		
		if (fillingScroller)
		{
			if (!loadingFillScroller.activeInHierarchy)
			{
				loadingFillScroller.SetActive(true);
			}
			loadingFillScroller.transform.Rotate(-Vector3.forward, TimeManager.Instance.MasterSource.DeltaTime * 150f);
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
			// PopupStart is both the first state played in OnShow and the one the exit returns to.
			// The exiting flag tells the two apart.
			if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == UILeaderboardLastResults.pageExitId)
			{
				UIRoot.Instance.RemoveLeaderboardLastResultsPanel();
			}
		}
    }
}
