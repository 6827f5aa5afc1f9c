/*
 * Shows the player's or another user's achievements in a popup list that scrolls using a small
 * pool of recycled item views. OnShow uses what Configure supplied to decide whose data to show,
 * subscribes to reward-collection events and fills the completed/total counter. It also measures
 * the scroller on first show and starts the FillScroller coroutine, which builds or reuses pool
 * items over several frames before handing control back to the scroller. While scrolling,
 * Signal_OnActualItemChanged moves pool items from one end of the pool to the other and binds them
 * to new entries. Closing sets the exiting flag and clears the animator's entering bool, and
 * Update removes the menu once the animator reaches the exit state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIAchievementsMenu : MonoBehaviour
{
	public Text tfAchievements;

    public Text tfTotalAchies;

	public GameObject backButton;

	public GameObject AchiItemPrefab;

    public Text tfTitle;

    public GameObject ScrollSection;

    public GameObject loadingFillScroller;

	public Animator anim;

    /// <summary>
    /// When true, OnShow jumps the enter animation straight to its last frame instead of playing it
    /// from the start state.
    /// </summary>
    public static bool NoEnterAnim = false;

    /// <summary>
    /// Full-path hashes compared with the animator's current state in Update; the exit check waits
    /// for the animator to be back in PopupStart.
    /// </summary>
    private int pageEnterId = Animator.StringToHash("Base Layer.PopupEnter");
	private int pageExitId = Animator.StringToHash("Base Layer.PopupStart");

    // SCROLLER SECTION //
    private bool isInitialized = false;

    // SCROLLER SECTION //
    Transform scrollerContentTransform;
    ScrollerController scrollerController;
    private bool disactivateItemsOutOfScroll;
    private UnityEngine.UI.Scrollbar scrollBar;
    /// <summary>
    /// Spare pool items kept above and below the visible ones; the pool holds howManyItemsOnScreen
    /// plus two of these.
    /// </summary>
    private int scrollerPlus = 1;
    /// <summary>
    /// Whole number of items that fit the scroller's height, measured once on first show; it stays
    /// -1 until then.
    /// </summary>
    float howManyItemsOnScreen = -1;
    private int howManyItemsOnScroller = -1;
    /// <summary>
    /// Leading scroll index seen last by Signal_OnActualItemChanged; -1 means the next call lays
    /// out every pool item from scratch.
    /// </summary>
    private int prevActualItemIdx = -1;
    List<Achievement> scrollerEntries;
    /// <summary>
    /// True while FillScroller runs; it suppresses item-change handling and makes Update show the
    /// spinning loader.
    /// </summary>
    bool fillingScroller = false;
    Coroutine fillScrollerCoroutine = null;

	protected void OnBackButtonAction()
	{
        if (exiting) return;

		Signal_OnBackRelease();
	}

    bool exiting = false;

    bool checkIfEnterFinished = false;

    private bool subscribedToManager = false;

    private int collectWaiting = 0;

    /// <summary>
    /// Must be called before OnShow; other-user mode needs bShowingMyData false and a non-null
    /// kCustomData.
    /// </summary>
    public void Configure(bool bShowingMyData, soccer.user_data kCustomData)
    {
        customData = kCustomData;
        showingMyData = bShowingMyData;
    }

    private bool isOtherUserData = false;
    private bool showingMyData = false;

    private soccer.user_data customData = null;

    /// <summary>
    /// Fetched on first show and reused on later shows rather than fetched again.
    /// </summary>
    private List<Achievement> internalListCopy = null;

	void OnShow(UIPopup popup)
	{
        tfAchievements.text = LocalizationManager.Instance.GetLocaleString("achievements");

        isOtherUserData = (!showingMyData && customData != null);

        // Subscribes only once per instance, so reopening the menu does not add duplicate
        // handlers.
        if (!subscribedToManager)
        {
            AchievementsManager.Instance.OnAchievementRewardCollected += AchievementManager_OnAchievementRewardCollected;
            AchievementsManager.Instance.OnAchievementRewardCollectRequest += Instance_OnAchievementRewardCollectRequest;
            subscribedToManager = true;
        }

        if(isOtherUserData)
        {
            // Loads the other user's data into the manager before the counts and list are read
            // from it.
            AchievementsManager.Instance.SetUpAchievementsForOtherUser(customData.achievements_data);
        }

        if (internalListCopy == null)
        {
            internalListCopy = AchievementsManager.Instance.GetAchievementsListCopy(false);
        }

        int doneCount = AchievementsManager.Instance.GetCompletedAchievementsCount(isOtherUserData, false);

        // Yellow completed count over a white total; for example, 7 done out of 40 shows as "7 /
        // 40" with the two numbers coloured.
        string info = "<color=#FEFE01>" + doneCount + "</color> / <color=#FFFFFF>" + AchievementsManager.Instance.GetTotalAchievementsCount(false) + "</color>";
        tfTotalAchies.text = info;
        
        backButton.SetActive(true);

        // First show only: converts the scroller's on-screen height to UI units, then derives how
        // many items fit and the centring offset.
        if (!isInitialized)
        {
            // SCROLLER SECTION //
            scrollerController = ScrollSection.transform.Find("scroller").gameObject.GetComponent<ScrollerController>();
            disactivateItemsOutOfScroll = scrollerController.disactivateItemsOutOfScroll;
            scrollBar = ScrollSection.transform.Find("scrollBar").gameObject.GetComponent<Scrollbar>();
            scrollerContentTransform = ScrollSection.transform.Find("scroller/scrollerContent");

            Vector3[] worldCorners = new Vector3[4];
            RectTransform rectTransform = scrollerController.GetComponent<RectTransform>();
            rectTransform.GetWorldCorners(worldCorners);

            // In GetWorldCorners order, corner 1 is top-left and corner 0 is bottom-left, so the
            // difference is the scroller's world height.
            float scrollerScreenSizeY = worldCorners[1].y - worldCorners[0].y;
            float scaleY = UIRoot.Instance.GetComponent<RectTransform>().localScale.y;

            // Example: 900 on screen at a root scale of 1.5 is 600 units; with itemSize 110 and
            // itemsSpace 10 (a pitch of 120), 5 items fit.
            howManyItemsOnScreen = (scrollerScreenSizeY / scaleY) / (scrollerController.itemSize + scrollerController.itemsSpace);
            howManyItemsOnScreen = (int)howManyItemsOnScreen;

            // Half the scroller height minus half an item pitch; with the same numbers, 300 minus
            // 60 gives an offset of 240.
            scrollerController.offset = (int)((scrollerScreenSizeY * 0.5f) / scaleY - (scrollerController.itemSize * 0.5f + scrollerController.itemsSpace * 0.5f));
            
            isInitialized = true;
        }

        loadingFillScroller.SetActive(false);

        SetupScrollSection();
        // SCROLLER SECTION //

        GameAudioManager.Instance.PlaySound("menu_panel");

        // Update clears this flag once PopupEnter has played through; with NoEnterAnim it is
        // cleared at once because the animation starts at its end.
        checkIfEnterFinished = true;
        if (NoEnterAnim)
        {
            anim.Play("PopupEnter", 0, 1.0f);
            checkIfEnterFinished = false;
        }
        else
        {
            anim.Play("PopupStart");
        }
        anim.SetBool("entering", true);

        exiting = false;

    }

    void OnHide(UIPopup popup)
    {
        UIUserProfilePanel.panelStillOpened = false;
    }

    /// <summary>
    /// Counts pending collect requests; the collected handler below decrements the count.
    /// </summary>
    private void Instance_OnAchievementRewardCollectRequest(object sender, AchievementsManager.AchievementEventArgs e)
    {
        collectWaiting++;
    }

    private void AchievementManager_OnAchievementRewardCollected(object sender, AchievementsManager.AchievementEventArgs e)
    {
        // Refreshes the counter after a reward is collected, then lowers the pending count without
        // letting it go below zero.
        int doneCount = AchievementsManager.Instance.GetCompletedAchievementsCount(isOtherUserData, false);

        string info = "<color=#FEFE01>" + doneCount + "</color> / <color=#FFFFFF>" + AchievementsManager.Instance.GetTotalAchievementsCount(false) + "</color>";
        tfTotalAchies.text = info;

        collectWaiting--;
        if(collectWaiting < 0)
        {
            collectWaiting = 0;
        }
    }

    /// <summary>
    /// Ignored while UI input is invalid or the menu is already closing. For another user's data
    /// the back button is hidden first; for own data the profile badge is refreshed as well.
    /// </summary>
    public void Signal_OnBackRelease()
	{
        if (!UIRoot.IsInputValid)
            return;

        if (exiting) return;

        if (isOtherUserData)
        {
            backButton.gameObject.SetActive(false);

            UIRoot.Instance.UserProfilePanel.GetComponent<UIUserProfilePanel>().ActivateChildren();
        }
        else
        {
            UIRoot.Instance.UserProfilePanel.GetComponent<UIUserProfilePanel>().ActivateChildren();
            UIRoot.Instance.UserProfilePanel.GetComponent<UIUserProfilePanel>().UpdateAchievementsBadge();
        }

        GameAudioManager.Instance.PlaySound("click");

        ClosePopupInternal();
	}

    /// <summary>
    /// Only plays the click sound, behind the same input and exiting guards as the back button.
    /// </summary>
    public void Signal_OnInfoRelease()
    {
        if (!UIRoot.IsInputValid)
            return;

        if (exiting) return;

        GameAudioManager.Instance.PlaySound("click");
    }

    /// <summary>
    /// Rebinds pool items to list entries when the scroller's leading index changes, so that pool
    /// slot i shows entry idx + i - scrollerPlus. Slots whose entry falls outside the list are
    /// moved off the content to position -5 and deactivated. Calls are ignored while FillScroller
    /// runs.
    /// </summary>
    void Signal_OnActualItemChanged(int idx)
    {
        if (fillingScroller)
            return;

        // First call after a fill binds every pool slot; for example, idx 0 with scrollerPlus 1
        // parks slot 0 (entry -1) and puts slot 1 on entry 0.
        if (prevActualItemIdx < 0f)
        {
            for (int i = 0; i < howManyItemsOnScroller; i++)
            {
                int actualItemIdx = i;
                int actualContainerIdx = idx + i - scrollerPlus;

                GameObject childGo = scrollerController.GetItemFromPool(actualItemIdx, false);

                if (actualContainerIdx < 0 || actualContainerIdx >= scrollerEntries.Count)
                {
                    childGo.transform.localPosition = scrollerController.IdxToLocalPosition(-5f);
                    childGo.transform.SetParent(scrollerController.transform.parent, false);
                    if (childGo.activeSelf)
                    {
                        childGo.SetActive(false);
                    }
                    continue;
                }

                childGo.transform.localPosition = scrollerController.IdxToLocalPosition(actualContainerIdx);

                childGo.GetComponent<UIAchievementItem>().Setup(scrollerEntries[actualContainerIdx], isOtherUserData, showingMyData);

                if (!childGo.activeSelf)
                {
                    childGo.SetActive(true);
                }
            }
        }
        else if (prevActualItemIdx > idx)
        {
            // Scrolled back: each step moves the last pool item to the front and binds it to the
            // entry just above the old window. For example, prev 5, idx 3 and scrollerPlus 1 give
            // entries 3 then 2, so slot 0 ends on idx - 1 = 2.
            for (int i = 0; i < prevActualItemIdx - idx; i++)
            {

                GameObject childGo = scrollerController.GetItemFromPool(howManyItemsOnScroller - 1, false);

                scrollerController.ItemsPool().RemoveAt(howManyItemsOnScroller - 1);
                scrollerController.ItemsPool().Insert(0, childGo);

                int actualContainerIdx = (prevActualItemIdx - i) - scrollerPlus - 1;

                if (actualContainerIdx < 0 || actualContainerIdx >= scrollerEntries.Count)
                {
                    childGo.transform.localPosition = scrollerController.IdxToLocalPosition(-5f);
                    childGo.transform.SetParent(scrollerController.transform.parent, false);
                    if (childGo.activeSelf)
                    {
                        childGo.SetActive(false);
                    }
                    continue;
                }

                childGo.transform.localPosition = scrollerController.IdxToLocalPosition(actualContainerIdx);

                childGo.GetComponent<UIAchievementItem>().Setup(scrollerEntries[actualContainerIdx], isOtherUserData, showingMyData);

                if (!childGo.activeSelf)
                {
                    childGo.SetActive(true);
                }
            }

        }
        else if (idx > prevActualItemIdx)
        {
            // Scrolled forward: each step moves the first pool item to the end and binds it past
            // the old window. For example, prev 3, idx 5, 5 items on screen and scrollerPlus 1
            // give entries 9 and 10, which are the last slots of a 7-item pool starting at entry
            // 4.
            for (int i = 0; i < (idx - prevActualItemIdx); i++)
            {
                GameObject childGo = scrollerController.GetItemFromPool(0, false);

                scrollerController.ItemsPool().RemoveAt(0);
                scrollerController.ItemsPool().Add(childGo);

                int actualContainerIdx = prevActualItemIdx + i + (int)howManyItemsOnScreen + scrollerPlus;

                if (actualContainerIdx < 0 || actualContainerIdx >= scrollerEntries.Count)
                {
                    childGo.transform.localPosition = scrollerController.IdxToLocalPosition(-5f);
                    childGo.transform.SetParent(scrollerController.transform.parent, false);
                    if (childGo.activeSelf)
                    {
                        childGo.SetActive(false);
                    }
                    continue;
                }

                childGo.transform.localPosition = scrollerController.IdxToLocalPosition(actualContainerIdx);

                childGo.GetComponent<UIAchievementItem>().Setup(scrollerEntries[actualContainerIdx], isOtherUserData, showingMyData);

                if (!childGo.activeSelf)
                {
                    childGo.SetActive(true);
                }
            }
        }

        prevActualItemIdx = idx;
    }

    
	/// <summary>
	/// Starts the exit. The own-data view restores the profile panel buttons and any fill in
	/// progress is stopped. Update finishes the removal once the animator reaches the exit state,
	/// and repeated calls do nothing.
	/// </summary>
	void ClosePopupInternal()
	{
        if (exiting) return;

        if (isOtherUserData)
        {
        }
        else
        {
            UIRoot.Instance.UserProfilePanel.RestoreBtns();
        }
        
        StopFillScrollerCoroutine();

        GameAudioManager.Instance.PlaySound("menu_panel");

        exiting = true;
        anim.SetBool("entering", false);
    }

    #region SCROLLER
    
    void SetupScrollSection()
    {
        StopFillScrollerCoroutine();
        fillScrollerCoroutine = StartCoroutine(FillScroller());
    }


    /// <summary>
    /// A fill stopped midway would leave the content hidden and out-of-scroll deactivation off, so
    /// both are restored here.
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
    /// Builds the item pool over several frames while the content is hidden, then sets the drag
    /// limits, the starting position and the scrollbar.
    /// </summary>
    IEnumerator FillScroller()
    {
        fillingScroller = true;
        scrollerController.snappingOn = false;
        scrollerController.disactivateItemsOutOfScroll = false;
        scrollerController.scrollerContent.SetActive(false);
        scrollBar.gameObject.SetActive(false);

        // Forces the next index change to lay out the whole pool.
        prevActualItemIdx = -1;

        // Waits until the end of the frame, with the content already hidden, before building.
        yield return new WaitForEndOfFrame();

        int cc = 0;
        int howMany = internalListCopy.Count;
        int howManyChild = scrollerController.ItemsPoolSize();
        
        // Example: 5 items on screen give a pool of 7.
        howManyItemsOnScroller = (int)(howManyItemsOnScreen) + scrollerPlus + scrollerPlus;

        scrollerEntries = internalListCopy;
        int totScrollerEntries = scrollerEntries.Count;

        // Loops far enough to cover both pool creation and the list length; iterations past the
        // pool size only add to itemsCount.
        int tot = Mathf.Max(howManyItemsOnScroller, totScrollerEntries);

        int itemsCount = 0;
        for (int i = 0; i < tot; i++)
        {
            itemsCount++;
            if (i < howManyItemsOnScroller)
            {
                GameObject bu = null;
                // Missing pool items are created from the prefab under the content and sized to
                // itemSize; existing pool items are reused.
                if (i >= howManyChild)
                {
                    bu = (GameObject)Instantiate(AchiItemPrefab, scrollerController.transform.localPosition, Quaternion.identity);
                    bu.name = "item" + itemsCount;
                    bu.transform.SetParent(scrollerContentTransform, false);

                    RectTransform rectTrans = bu.GetComponent<RectTransform>();
                    rectTrans.anchoredPosition = new Vector2();
                    rectTrans.localScale = Vector3.one;
                    rectTrans.sizeDelta = new Vector2(rectTrans.sizeDelta.x, scrollerController.itemSize);
                    cc++;
                }
                else{
                    bu = scrollerController.GetItemFromPool(i, true);
                    cc++;
                }
            }
            if (i < howMany - 1)
            {
                // Yields after every four pool items, except at the list's last index, so
                // instantiation is spread over several frames.
                if (cc > 3)
                {
                    yield return new WaitForEndOfFrame();
                    cc = 0;
                }
            }
        }

        // Detaches existing pool children whose index is at or above the entry count, highest
        // index first.
        for (int i = howManyChild - 1; i >= howMany; i--)
        {
            scrollerController.DeattachChild(i);
        }

        scrollerController.Init(howMany);

        if (itemsCount > 0)
        {
            // The drag range runs from just above the first entry to the last start index that
            // still fills a screen. For example, 20 entries with 5 on screen allow up to 16.45,
            // and the upper bound is never below 0.45.
            scrollerController.SetupMinMaxDragIdx((float)-(0.45f), (float)(Mathf.Max(0.45f, (totScrollerEntries - (int)(howManyItemsOnScreen) + 1) + 0.45f)));
            // Cleared before moving the scroller, so Signal_OnActualItemChanged stops ignoring
            // index changes from here on.
            fillingScroller = false;
            scrollerController.SetScrollActualItemIdx(0);

            // When rewards are waiting, scrolls to the first collectable entry; if that entry is
            // in the last screenful, scrolls to Count minus the number of items that fit instead.
            // For example, 20 entries, 5 fitting and a first collectable at 18 start the list at
            // 15.
            if(AchievementsManager.Instance.GetCollectableAchievementsCount(false) > 0)
            {
                int additionalItems = (int)(scrollerController.GetComponent<RectTransform>().rect.height / AchiItemPrefab.GetComponent<RectTransform>().rect.height);
                for (int i = 0; i < internalListCopy.Count; i++)
                {
                    if (internalListCopy[i].GetIsCollectable(false))
                    {
                        if (i >= internalListCopy.Count - additionalItems)
                        {
                            scrollerController.SetScrollActualItemIdx(internalListCopy.Count - additionalItems);
                        }
                        else
                        {
                            scrollerController.SetScrollActualItemIdx(i);
                        }
                        break;
                    }
                }
            }

        }

        scrollerController.snappingOn = true;
        scrollerController.disactivateItemsOutOfScroll = disactivateItemsOutOfScroll;
        scrollerController.scrollerContent.SetActive(true);
        // The scrollbar shows only when the list is longer than what fits; the scroller's right
        // edge then leaves 28 units for it instead of 18.
        scrollBar.gameObject.SetActive(howManyItemsOnScreen < totScrollerEntries);

        RectTransform scrollerControllerRectTransform = scrollerController.GetComponent<RectTransform>();

        float offsetMaxX = (howManyItemsOnScreen < totScrollerEntries) ? -28 : -18;
        if (offsetMaxX != scrollerControllerRectTransform.offsetMax.x)
        {
            scrollerControllerRectTransform.offsetMax = new Vector2(offsetMaxX, scrollerControllerRectTransform.offsetMax.y);
        }

        fillingScroller = false;
    }

	/// <summary>
	/// Tracks when the enter animation finishes and spins the loader while filling at 150 degrees
	/// per unit of the time manager's delta. Once exiting and the animator is back at PopupStart,
	/// it removes the menu.
	/// </summary>
	void Update()
    {
        if (checkIfEnterFinished && !exiting)
        {
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageEnterId)
            {
                if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
                {
                    checkIfEnterFinished = false;
                }
            }
        }

        if (fillingScroller)
        {
            if (!loadingFillScroller.activeInHierarchy)
                loadingFillScroller.SetActive(true);

            loadingFillScroller.transform.Rotate(-Vector3.forward, TimeManager.Instance.MasterSource.DeltaTime * 150);
        }
        else
        {
            if (loadingFillScroller.activeInHierarchy)
                loadingFillScroller.SetActive(false);
        }

        if (exiting)
        {

            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
            {
                UIUserProfilePanel.panelStillOpened = false;
                UIRoot.Instance.RemoveAchievementsMenu();
            }

        }
    }

    #endregion

}
