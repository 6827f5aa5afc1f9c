/*
 * Runs the play-with-friends panel, which has three tabs: challenge (a searchable, recycled list
 * of friends), send gifts, and inbox. OnShow localizes the labels, builds the currency bar once,
 * and on first use measures the scroller to size its rows. It then restarts the FillScroller
 * coroutine, which builds the entry list (sorted and filtered game friends, invite-prompt rows,
 * invitable Facebook users) and prepares a fixed pool of item objects. As the scroller moves,
 * Signal_OnActualItemChanged rotates that pool and rebinds each item to the entry now under it.
 * Update polls the search field, the enter and exit animation states and the loading spinner.
 * Every restart of the fill goes through StopFillScrollerCoroutine first, because the fill
 * temporarily changes scroller settings that only its own end or that stop method puts back.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using soccer;
using Mit_Facebook.Utils;

/// <summary>
/// A MonoBehaviour that also takes footer callbacks through the explicit FooterHandlerInterface
/// members. Several private methods (OnShow, OnHide, OnGiftSent and the shop and animation
/// handlers) take no direct calls here, so they are reached by name through Unity messaging.
/// </summary>
public class UIPlayWithFriendsPage : MonoBehaviour, FooterHandlerInterface {
    /// <summary>
    /// inviteSection and giftSection are aliases with the same values as sendGiftSection (1) and
    /// inboxSection (2). Because of that, comparisons in SetupSection treat each alias exactly like
    /// the section it shares a value with.
    /// </summary>
    public enum Sections {
        playSection,
        sendGiftSection,
        inboxSection,
        inviteSection = sendGiftSection, giftSection = inboxSection
    }

	#region public vars
    public Animator anim;

    public Text tfTitle;
    public Text tfSearch;
    public Text tfEnteringSearch; // the text setted when the player is writing something in the search text field

    public GameObject removeSearchFocusGo; // x icon
    public Text tfSendSectionDescription;
    public GameObject focusOnSearchGo; // black panel on top of the playing screen (focus on search)
    public Button btGiveFocusToInputSearch;
    public GameObject magnifierIcon; // this is the magnifier (when the searching bar is empty)
    public GameObject textFieldBg; // this is the bg of the search box

    public ButtonStateSwapper btChallenge;
    public ButtonStateSwapper btSend;
    public ButtonStateSwapper btInbox;

    public GameObject currencyBarPrefab;
    public RectTransform currencyBarPlaceholder;
    [HideInInspector] public UICurrencyBar currencyBar;

    public GameObject FriendItemPrefab;
    public InputField searchInputField;
    public GameObject ScrollSection;
    public GameObject loadingFillScroller; // a small "loading" circle to show that the scroll is refreshing its friends lists

    public GameObject blockGo;

    /// <summary>
    /// When true, OnShow jumps straight to the end of PopupEnter and sends OnBigPanelAppeared at
    /// once. OnHide sets it back to false, so it affects only one showing.
    /// </summary>
    public static bool NoEnterAnim = false;
    /// <summary>
    /// Saved scroll position shared across instances. FillScroller restores it only when it is
    /// greater than 0, then resets it to 0, so a saved position is used once.
    /// </summary>
    public static int ScrollerActualItemIdx = -1;

    public ParticleSystem challengeSentFxPrefab;

    public List<GameObject> disactivablesElements;

    // UI : sections
    public GameObject playSection; // this section contains the search UI and the friends scroller. We never hide it. We always check if it's active though.
    public UIPlayWithFriendsSendSection sendSection; // the section for sending/requesting/inviting friends when the sendSection btn is tapped
    public UIPlayWithFriendsInboxSection inboxSection; // the section for the gifts incoming data when the inboxSection btn is tapped
    public Text tfNoGiftsTitle; // empty gifts inbox title message
    public Text tfNoGiftsDescr;
	#endregion

	#region private vars
	/// <summary>
	/// Update compares these hashes with the animator's fullPathHash. The enter state counts as
	/// finished at normalizedTime 1, and reaching the PopupStart state while exiting triggers the
	/// real removal.
	/// </summary>
	private static int pageEnterId = Animator.StringToHash("Base Layer.PopupEnter");
    private static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");

    /// <summary>
    /// Number of extra pooled rows kept above and below the visible ones. The pool size is the
    /// on-screen count plus twice this value, for example 5 + 5 + 5 = 15.
    /// </summary>
    private int scrollerPlus = 5;
    /// <summary>
    /// Stays at -1 until FillScroller computes the pool size. Signal_OnActualItemChanged loops over
    /// this many pool slots.
    /// </summary>
    private int howManyItemsOnScroller = -1;
    /// <summary>
    /// A value of -1 tells Signal_OnActualItemChanged to lay out the whole pool from scratch
    /// instead of rotating it. FillScroller resets it to -1 at the start of every fill.
    /// </summary>
    private int prevActualItemIdx = -1;
    private bool isInitialized = false;
    private string searchStr;
    /// <summary>
    /// True while the search box shows its localized placeholder. Update flips it when the input
    /// field gains or loses focus, so the focus visuals change only once per transition.
    /// </summary>
    private bool searchStrSetToDefault = false;
    private Transform scrollerContentTransform;
    private ScrollerController scrollerController;

    /// <summary>
    /// The scroller's own setting, copied once at initialization. FillScroller turns the setting
    /// off while it rebuilds, and this copy is what gets restored afterwards.
    /// </summary>
    private bool disactivateItemsOutOfScroll;
    /// <summary>
    /// The number of whole rows that fit in the scroller. It is stored as a float but truncated to
    /// an integer when computed.
    /// </summary>
    private float howManyItemsOnScreen;
    private bool fillingScroller;
    private Coroutine fillScrollerCoroutine;
    private List<FriendsData.UIFriendData> scrollerEntries;

    /// <summary>
    /// Nesting count of DisableElementsForFPS calls. The elements come back only when every disable
    /// has been matched by a re-enable, or when a forced re-enable resets the count.
    /// </summary>
    private int disableElementsCounter = 0;

    /// <summary>
    /// Set while Update should watch for the end of the enter animation so it can send
    /// OnBigPanelAppeared once.
    /// </summary>
    private bool checkIfEnterFinished = false;
    /// <summary>
    /// Records that OnStartRemoveBigPanel has already gone out, so OnDisable does not send it a
    /// second time.
    /// </summary>
    private bool startRemoveMsgSent = false;
    /// <summary>
    /// Set by ClosePopupInternal. It blocks most input handlers and makes Update wait for the exit
    /// animation state.
    /// </summary>
    private bool exiting = false;
    /// <summary>
    /// The temporary sprite cache size captured at show time. FillScroller may enlarge the cache,
    /// and OnDisable puts this value back.
    /// </summary>
    private int spriteCacheSize = 0;
    #endregion

    #region mono
    /// <summary>
    /// Rebuilds the panel's state on every showing. The steps are: labels, currency bar, one-time
    /// scroller measurement, cleared search, a fresh fill, the enter animation, then the requested
    /// section.
    /// </summary>
    private void OnShow(UIPage page)
    {
        UIFriendItem.ResetCompromizeCount();

        (this as FooterHandlerInterface).Setup();
        blockGo.SetActive(false);
        // A forced re-enable clears any leftover disable count from an earlier showing, so the
        // FPS-hidden elements always start out visible.
        ReEnableElementsForFPS(true);

        tfTitle.text = LocalizationManager.Instance.GetLocaleString("friends_title");
        tfSearch.text = LocalizationManager.Instance.GetLocaleString("friends_search");
        tfEnteringSearch.text = LocalizationManager.Instance.GetLocaleString("friends_search");
        tfSendSectionDescription.text = LocalizationManager.Instance.GetLocaleString("menu_gift_center_outbox_body_label");

        searchStrSetToDefault = true;
        focusOnSearchGo.SetActive(false);
        btGiveFocusToInputSearch.gameObject.SetActive(true);

        UIBackgroundController.Instance.logoCanvasGroup.gameObject.SetActive(false);

        string locale = LocalizationManager.Instance.GetLocaleString("friends_page_challange");
        // Each ButtonStateSwapper holds normal, over and selected children, each with its own
        // label. All three get the same text so the caption stays the same whatever the button's
        // state.
        btChallenge.transform.Find("normal/tfLabel").GetComponent<Text>().text = locale;
        btChallenge.transform.Find("over/tfLabel").GetComponent<Text>().text = locale;
        btChallenge.transform.Find("selected/tfLabel").GetComponent<Text>().text = locale;

        locale = LocalizationManager.Instance.GetLocaleString("friends_page_gifts");
        btSend.transform.Find("normal/tfLabel").GetComponent<Text>().text = locale;
        btSend.transform.Find("over/tfLabel").GetComponent<Text>().text = locale;
        btSend.transform.Find("selected/tfLabel").GetComponent<Text>().text = locale;

        locale = LocalizationManager.Instance.GetLocaleString("friends_page_inbox");
        btInbox.transform.Find("normal/tfLabel").GetComponent<Text>().text = locale;
        btInbox.transform.Find("over/tfLabel").GetComponent<Text>().text = locale;
        btInbox.transform.Find("selected/tfLabel").GetComponent<Text>().text = locale;

        sendSection.transform.Find("content/SendGifts/tfTitle").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("gifting_send_gifts_btn_label");
        sendSection.transform.Find("content/RequestGifts/tfTitle").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("gifting_request_gifts_btn_label");
        sendSection.transform.Find("content/InviteFriends/tfTitle").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("friends_invite_propose_title");

        inboxSection.transform.Find("bottomBar/btRequestGifts/tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("gifting_request_gifts_btn_title");
        inboxSection.transform.Find("bottomBar/btInviteFriends/tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("friends_invite_propose_title");
        
        // currency bar
        if (currencyBar == null) {
            // Created only once per component. SetAsFirstSibling places it before the
            // placeholder's other children, so those siblings draw over it.
            GameObject go = Instantiate(currencyBarPrefab);
            RectTransform rectTransform = go.GetComponent<RectTransform>();
            rectTransform.SetParent(currencyBarPlaceholder, false);
            rectTransform.localPosition = Vector3.zero;
            rectTransform.localScale = Vector3.one; 
            currencyBar = go.GetComponent<UICurrencyBar>();
            currencyBar.transform.SetAsFirstSibling();
        }

        // Lerping is switched off only around this UpdateInterface call and switched back on
        // afterwards, so later currency changes can lerp again.
        currencyBar.LerpingHardCurrencyEnabled = false;
        currencyBar.LerpingSoftCurrencyEnabled = false;
        currencyBar.UpdateInterface();
        currencyBar.LerpingHardCurrencyEnabled = true;
        currencyBar.LerpingSoftCurrencyEnabled = true;

        // Measures the scroller only on the first showing. The results (row count, row size,
        // offset) are reused by every later fill.
        if (!isInitialized) {
            scrollerController = ScrollSection.transform.Find("scroller").gameObject.GetComponent<ScrollerController>();
            disactivateItemsOutOfScroll = scrollerController.disactivateItemsOutOfScroll;

            scrollerContentTransform = ScrollSection.transform.Find("scroller/scrollerContent");
            Vector3[] worldCorners = new Vector3[4];
            RectTransform r = scrollerController.GetComponent<RectTransform>();
            r.GetWorldCorners(worldCorners);
            // The world-space height is divided by the root canvas scale to get canvas units.
            // Example: height 8 and scale 0.01 give 800 units; with itemSize 140 and itemsSpace
            // 10, 800 / 150 = 5.33, which truncates to 5 rows.
            float height = worldCorners[1].y - worldCorners[0].y;
            float canvasHeight = UIRoot.Instance.GetComponent<RectTransform>().localScale.y;
            howManyItemsOnScreen = height / canvasHeight / (scrollerController.itemSize + scrollerController.itemsSpace);
            howManyItemsOnScreen = (int)howManyItemsOnScreen;

            // The row size is stretched so the whole rows plus their spaces exactly fill the
            // height. With the numbers above, (800 - 10 * 5) / 5 = 150.
            scrollerController.itemSize = (height / canvasHeight - scrollerController.itemsSpace * howManyItemsOnScreen) / howManyItemsOnScreen;
            // Offset is half the height minus half a row and half a space: (int)(400 - (75 + 5)) =
            // 320 in the example above.
            scrollerController.offset = (int)(height * 0.5f / canvasHeight - (scrollerController.itemSize * 0.5f + scrollerController.itemsSpace * 0.5f));

            isInitialized = true;
        }

        // The search always starts empty on show, so the first fill lists everyone and includes
        // the invite-prompt rows.
        searchStr = string.Empty;
        searchInputField.text  = string.Empty;

        // Remembers the cache size before FillScroller may raise it. OnDisable restores this
        // value.
        spriteCacheSize = SpriteCacheManager.Instance.GetCacheSize(SpriteCacheManager.TEMPORARY_CATEGORY);
        loadingFillScroller.SetActive(false);

        // Stopping first means two fills never run at once. It also restores the scroller settings
        // that an interrupted fill left changed.
        StopFillScrollerCoroutine();
        fillScrollerCoroutine = StartCoroutine(FillScroller());

        if (!NoEnterAnim) GameAudioManager.Instance.PlaySound("menu_panel");
        UIManager.Instance.ActivePage.SendMessage("OnBigPanelAppearing", SendMessageOptions.DontRequireReceiver);
        checkIfEnterFinished = true;
        startRemoveMsgSent = false;
        // Without the enter animation, the animator is placed at the end of PopupEnter and the
        // appeared message is sent immediately. Otherwise the animation starts from PopupStart and
        // Update reports when it has finished.
        if (NoEnterAnim) {
            anim.Play("PopupEnter", 0, 1);
            UIManager.Instance.ActivePage.SendMessage("OnBigPanelAppeared", SendMessageOptions.DontRequireReceiver);
            checkIfEnterFinished = false;
        }
        else {        
            anim.Play("PopupStart");
        }
        anim.SetBool("entering", true);
        exiting = false;

        SoccerPromotions promoDatas = SoccerPromotions.Instance;
        if (promoDatas != null) promoDatas.TriggerPromotionEvent("ENTER_PLAY_WITH_FRIENDS");

        if (SoccerAnalyticsEvents.Instance != null) {
            SoccerAnalyticsEvents.Instance.OnUIPlayWithFriendsEnter();
        }

        playSection.SetActive(true);
        // The static requestedSection decides which tab the panel opens on, so other code can set
        // it before showing the page.
        SetupSection(requestedSection);
    }

    /// <summary>
    /// Undoes the page-level side effects of OnShow: the logo, the footer, the running fill and the
    /// one-shot NoEnterAnim.
    /// </summary>
    private void OnHide(UIPage page) {
        NoEnterAnim = false;

        UIBackgroundController.Instance.logoCanvasGroup.gameObject.SetActive(true);
        UIRoot.Instance.RemoveUserInfoPanel(false);
        (this as FooterHandlerInterface).OnHide();

        playSection.SetActive(true);

        StopFillScrollerCoroutine();

        SoccerAnalyticsEvents.Instance.OnUIPlayWithFriendsExit();
    }
    #endregion

    #region buttons callbacks
	#region searching / filtering
    /// <summary>
    /// Keeps the pooled rows bound to entries around idx. Pool slot k covers entry idx -
    /// scrollerPlus + k. Rows whose entry index is out of range are parked at position -5, moved
    /// under the scroller's parent and deactivated.
    /// </summary>
    private void Signal_OnActualItemChanged(int idx) { // this is triggered via SendMessage from scrollerController
        // The pool and the entry list are being rebuilt, so index changes reported during a fill
        // are ignored.
        if (fillingScroller) return;

        // Full layout: every slot is bound directly. For example, idx 0 with scrollerPlus 5 leaves
        // slots 0 to 4 parked (entries -5 to -1) and binds slot 5 to entry 0.
        if(prevActualItemIdx < 0) { // this happens when you enter the page for the 1st time
            for (int i = 0; i < howManyItemsOnScroller; i++) {

                int ii = i;
                int entriesIdx = idx + i - scrollerPlus;

                GameObject itemGo = scrollerController.GetItemFromPool(ii, false);
                if (entriesIdx < 0 || entriesIdx >= scrollerEntries.Count) {
                    itemGo.transform.localPosition = scrollerController.IdxToLocalPosition(-5f);
                    itemGo.transform.SetParent(scrollerController.transform.parent, false);
                    if (itemGo.activeSelf) itemGo.SetActive(false);
                    continue;
                }
                else {
                    itemGo.transform.localPosition = scrollerController.IdxToLocalPosition(entriesIdx);
                    UIFriendItem fi = itemGo.GetComponent<UIFriendItem>();
                    fi.Setup(scrollerEntries[entriesIdx]);
                    if (!itemGo.activeSelf) itemGo.SetActive(true);
                }
            }
        }
        else {            
            // Scrolling back: each step moves the last pool item to the front and binds it to the
            // entry just above the old first one. Example: prev 10 to idx 8 binds entries 4 and
            // then 3.
            if(prevActualItemIdx - idx > 0) {
                for (int i = 0; i < prevActualItemIdx - idx; i++) {
                    GameObject itemGo = scrollerController.GetItemFromPool(howManyItemsOnScroller - 1, false);

                    scrollerController.ItemsPool().RemoveAt(howManyItemsOnScroller - 1);
                    scrollerController.ItemsPool().Insert(0, itemGo);

                    int entriesIdx = prevActualItemIdx - i - scrollerPlus - 1;
                    if (entriesIdx < 0 || entriesIdx >= scrollerEntries.Count) {
                        itemGo.transform.localPosition = scrollerController.IdxToLocalPosition(-5f);
                        itemGo.transform.SetParent(scrollerController.transform.parent, false);
                        if (itemGo.activeSelf) itemGo.SetActive(false);
                        continue;
                    }
                    else {
                        itemGo.transform.localPosition = scrollerController.IdxToLocalPosition(entriesIdx);
                        UIFriendItem fi = itemGo.GetComponent<UIFriendItem>();
                        fi.Setup(scrollerEntries[entriesIdx]);                        
                        if (!itemGo.activeSelf) itemGo.SetActive(true);
                    }
                }
            }
            else if(idx - prevActualItemIdx > 0) {
                // Scrolling forward: each step moves the first pool item to the end and binds it
                // to the entry just past the old last one. Example: prev 10 with 5 on screen
                // covered entries 5 to 19, so step 0 binds entry 20.
                for (int i = 0; i < idx - prevActualItemIdx; i++) {
                    GameObject itemGo = scrollerController.GetItemFromPool(0, false);

                    scrollerController.ItemsPool().RemoveAt(0);
                    scrollerController.ItemsPool().Add(itemGo);

                    int entriesIdx = prevActualItemIdx + i + (int)howManyItemsOnScreen + scrollerPlus;

                    if(entriesIdx < 0 || entriesIdx >= scrollerEntries.Count) {
                        itemGo.transform.localPosition = scrollerController.IdxToLocalPosition(-5f);
                        itemGo.transform.SetParent(scrollerController.transform.parent, false);
                        if (itemGo.activeSelf) itemGo.SetActive(false);
                        continue;
                    }
                    else {
                        itemGo.transform.localPosition = scrollerController.IdxToLocalPosition(entriesIdx);
                        UIFriendItem fi = itemGo.GetComponent<UIFriendItem>();
                        fi.Setup(scrollerEntries[entriesIdx]);
                        if (!itemGo.activeSelf) itemGo.SetActive(true);
                    }
                }
            }
        }

        prevActualItemIdx = idx;
    }

    /// <summary>
    /// Reads the field's own text rather than the argument. Trimmed text equal to the current
    /// search, such as added trailing spaces, does not start a refill.
    /// </summary>
    public void Signal_OnInputFieldChangeText(string str) {
        string trimmed = searchInputField.text.Trim();

        if (searchStr.Equals(trimmed))
            return;

        searchStr = trimmed;

        StopFillScrollerCoroutine();
        fillScrollerCoroutine = StartCoroutine(FillScroller());
    }

    /// <summary>
    /// Uses the same rule as the text-change handler, so an end-edit that changes nothing is
    /// ignored.
    /// </summary>
    public void Signal_OnInputFieldEndEdit(string str) {
        string trimmed = searchInputField.text.Trim();

        if (searchStr.Equals(trimmed))
            return;

        searchStr = trimmed;

        StopFillScrollerCoroutine();
        fillScrollerCoroutine = StartCoroutine(FillScroller());
    }

    /// <summary>
    /// SetupSection sets the same three active states again and also updates the tab buttons, the
    /// currency bar and the list.
    /// </summary>
    public void Signal_OnPlaySectionRelease() {
        GameAudioManager.Instance.PlaySound("click");
        playSection.SetActive(true);
        sendSection.gameObject.SetActive(false);
        inboxSection.gameObject.SetActive(false);
        SetupSection(Sections.playSection);
    }

    public void Signal_OnSendSectionRelease() {
        GameAudioManager.Instance.PlaySound("click");
        sendSection.gameObject.SetActive(true);
        inboxSection.gameObject.SetActive(false);
        playSection.SetActive(false);
        SetupSection(Sections.sendGiftSection);
    }

    public void Signal_OnInboxSectionRelease() {
        GameAudioManager.Instance.PlaySound("click");
        SetupSection(Sections.inboxSection);
    }

    public static Sections requestedSection;
    /// <summary>
    /// Shows exactly one section, marks its tab and shows the currency bar only outside the
    /// challenge tab. It remembers the section in prevSectionBeforeShop. Returning to the challenge
    /// tab re-runs Setup on the visible rows.
    /// </summary>
    public void SetupSection(Sections currentSection) {
        inboxSection.gameObject.SetActive(currentSection == Sections.inboxSection);
        sendSection.gameObject.SetActive(currentSection == Sections.sendGiftSection);
        playSection.SetActive(currentSection == Sections.playSection);
        currencyBar.gameObject.SetActive(currentSection != Sections.playSection);

        btInbox.SetSelected(currentSection == Sections.inboxSection);
        btChallenge.SetSelected(currentSection == Sections.playSection);
        btSend.SetSelected(currentSection == Sections.sendGiftSection);

        prevSectionBeforeShop = currentSection;

        if (currentSection == Sections.playSection) {
            RefreshFriends();
        }

        SoccerAnalyticsEvents.Instance.OnUIPlayWithFriendsSection(currentSection);
    }

    /// <summary>
    /// Last section shown through SetupSection. RefillScroller rebuilds the list only when this is
    /// not the challenge tab.
    /// </summary>
    public static Sections prevSectionBeforeShop = Sections.playSection;

    /// <summary>
    /// Rebinds pooled rows whose Facebook id is in the sent list. The id comes from facebookUser
    /// first, then from friendInfo; rows with neither get an empty string. The effect plays only
    /// when the send-gifts panel is not open.
    /// </summary>
    private void OnGiftSent(List<string> facebookIds) {
        if (playSection.activeInHierarchy) {
            int count = scrollerController.ItemsPoolSize();
            for (int i = 0; i < count; i++) {
                UIFriendItem fi = scrollerController.ItemsPool()[i].GetComponent<UIFriendItem>();
                FriendsData.UIFriendData uifd = fi.GetUIFriendData();
                string fbId = string.Empty;
                if (uifd.facebookUser != null) fbId = uifd.facebookUser.Id;
                else if (uifd.friendInfo != null) fbId = uifd.friendInfo.facebook_id;
                if (facebookIds.Contains(fbId)) {
                    fi.Setup(uifd);
                    if(!UIRoot.Instance.sendGiftsPanel.activeInHierarchy) fi.TriggerGiftSentFx();
                }
            }
        }
    }

    private void OnGiftSendingFailed() { }

    public void ActivateBlock() {
        blockGo.SetActive(true);
    }

    public void DeactivateBlock() {
        blockGo.SetActive(false);
    }

    private void OnForcedRemove() {
        SoccerPromotions promoDatas = SoccerPromotions.Instance;
        if (promoDatas != null) promoDatas.TriggerPromotionEvent("LEAVE_PLAY_WITH_FRIENDS");
    }

    /// <summary>
    /// The effect is parented to the panel with identity rotation, then placed at the given world
    /// position. It is destroyed after 4 seconds.
    /// </summary>
    public void StartChallengeSentFxPrefab(Vector3 pos) {
        GameAudioManager.Instance.PlaySound("menu_selected_opponent");
        ParticleSystem ps = Instantiate(challengeSentFxPrefab);
        ps.transform.SetParent(transform, false);
        ps.transform.position = pos;
        ps.transform.localRotation = Quaternion.identity;
        ps.Play();
        Destroy(ps.gameObject, 4);
    }

    /// <summary>
    /// Paired with OnStartRemoveShopPopup. Each appearance adds one to the disable count and each
    /// removal takes one away.
    /// </summary>
    private void OnShopPopupAppeared() {
        DisableElementsForFPS();
    }

    private void OnStartRemoveShopPopup() {
        ReEnableElementsForFPS();
    }

    /// <summary>
    /// Re-runs Setup only on pooled rows that are invite-prompt entries, so they pick up a changed
    /// invite state.
    /// </summary>
    public void UpdateFbSpamInviteBtns() {
        int count = scrollerController.ItemsPoolSize();
        for (int i = 0; i < count; i++) {
            UIFriendItem fi = scrollerController.ItemsPool()[i].GetComponent<UIFriendItem>();
            if(fi.GetUIFriendData().isFbSpamInvite) {
                fi.Setup(fi.GetUIFriendData());
            }
        }
    }

    /// <summary>
    /// Re-runs Setup only on pooled rows bound to an invitable Facebook user.
    /// </summary>
    public void UpdateInvitablesBtns() {
        int count = scrollerController.ItemsPoolSize();
        for (int i = 0; i < count; i++) {
            UIFriendItem fi = scrollerController.ItemsPool()[i].GetComponent<UIFriendItem>();
            if (fi.GetUIFriendData().facebookUser != null) {
                fi.Setup(fi.GetUIFriendData());
            }
        }
    }

    /// <summary>
    /// GetComponentsInChildren skips inactive objects by default, so only the active rows under the
    /// content are rebound. Parked rows have also been moved out of the content.
    /// </summary>
    public void RefreshFriends() {
        UIFriendItem[] friendItems = scrollerController.scrollerContent.GetComponentsInChildren<UIFriendItem>();
        for(int i = 0; i < friendItems.Length; i++) {
            friendItems[i].Setup(friendItems[i].GetUIFriendData());
        }
    }

    public void RefillScroller() {
        if (prevSectionBeforeShop != Sections.playSection) {
            StopFillScrollerCoroutine();
            fillScrollerCoroutine = StartCoroutine(FillScroller());
		}
    }

    /// <summary>
    /// Matches pooled game-friend rows by user_id and passes the new online data to each match.
    /// </summary>
    public void UpdateFriendStatus(friend_info onlineData) {
        int count = scrollerController.ItemsPoolSize();
        for (int i = 0; i < count; i++) {
            UIFriendItem fi = scrollerController.ItemsPool()[i].GetComponent<UIFriendItem>();
            if (fi.GetUIFriendData().friendInfo != null) {
                if (fi.GetUIFriendData().friendInfo.user_id == onlineData.user_id) {
                    fi.UpdateStatus(onlineData);
                }
            }
        }
    }

    public void OnInviteRequestSent() {
        UpdateFbSpamInviteBtns();
    }

    public void SaveScrollerActualItemIdx() {
        ScrollerActualItemIdx = scrollerController.GetActualItemIdx();
    }

    /// <summary>
    /// Runs only on success. It gives every invitable user whose Id appears in the manager's sent
    /// list a cooldown that ends the configured number of seconds from now. The cooldown is keyed
    /// by the user's Name, and PlayerPrefs is flushed before the rows are rebound.
    /// </summary>
    public void SpamInviteRequestSent(bool success, List<string> ids) {
        if (success) {
            DateTime refractoryDateTime = System.DateTime.Now.AddSeconds(ConfigurationManager.Instance.GetGeneralParameter("inviteFriendCooldown", 60 * 24 * 7));
            List<FacebookUser> invitableList = PlayWithFriendsManager.Instance.GetInvitableList();
            int count = invitableList.Count;
            List<string> friendIds = PlayWithFriendsManager.Instance.GetFbIdsSpamInviteSent();
            int friendIdsCount = friendIds.Count;
            for (int i = 0; i < friendIdsCount; i++) {
                string fId = friendIds[i];
                for (int j = 0; j < count; j++) {
                    if(invitableList[j].Id.Equals(fId)) {
                        PlayWithFriendsManager.Instance.SetFriendCooldown(invitableList[j].Name, refractoryDateTime);
                    }
                }
            }
            PlayerPrefs.Save();
            UpdateFbSpamInviteBtns();
            UpdateInvitablesBtns();
            if (SoccerAnalyticsEvents.Instance != null) {
                // Reports the size of the manager's sent-id list, not the ids argument.
                SoccerAnalyticsEvents.Instance.OnFacebookInviteSend(friendIds.Count);
            }
        }
    }

    /// <summary>
    /// Resets the search to its placeholder state and hides the focus visuals. It then refills the
    /// list unfiltered.
    /// </summary>
    public void Signal_OnClearInputSearch() {
        if (exiting) return;
        GameAudioManager.Instance.PlaySound("click");
        searchStr = string.Empty;
        searchInputField.text = string.Empty;
        // Drops focus explicitly so Update does not see the field as focused and switch the search
        // visuals straight back.
        searchInputField.OnDeselect(new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current));
        tfSearch.text = LocalizationManager.Instance.GetLocaleString("friends_search");
        tfEnteringSearch.text = LocalizationManager.Instance.GetLocaleString("friends_search");
        searchStrSetToDefault = true;
        focusOnSearchGo.SetActive(false);
        btGiveFocusToInputSearch.gameObject.SetActive(true);
        textFieldBg.SetActive(false);

        StopFillScrollerCoroutine();
        fillScrollerCoroutine = StartCoroutine(FillScroller());
    }

    public void Signal_OnGiveFocusToInputSearch() {
        if (exiting) return;
        GameAudioManager.Instance.PlaySound("click");
        searchInputField.OnSelect(new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current));
    }

    /// <summary>
    /// Orders online friends first, then by the manager's recently-online index, then challengeable
    /// ones. Remaining ties go by higher total winnings (negated to sort descending), then by
    /// display name. The ref parameter receives a new list.
    /// </summary>
    private void SortFriendsList(ref List<friend_info> aList) {
        aList = aList.OrderBy(o => o.is_online ? 0f : 1f).
            ThenBy(o => PlayWithFriendsManager.Instance.GetSortIdxForRecentlyOnlineSorting(o)).
            ThenBy(o => o.challengeable ? 0f : 1f).
            ThenBy(o => o.total_winnings * -1f).
            ThenBy(o => o.display_name).ToList();
    }

    /// <summary>
    /// Rebuilds the entries and prepares the item pool across several frames. It hides the content
    /// meanwhile, and Update shows the spinner while fillingScroller is set.
    /// </summary>
    private IEnumerator FillScroller() {

        fillingScroller = true;

        // Snapping and the hiding of out-of-scroll items are off during the rebuild. Both are
        // restored at the end, or by StopFillScrollerCoroutine if the fill is interrupted.
        scrollerController.snappingOn = false;
        scrollerController.disactivateItemsOutOfScroll = false;
        scrollerController.scrollerContent.SetActive(false);

        prevActualItemIdx = -1;
        yield return new WaitForEndOfFrame();

        // Waits until the manager is no longer requesting friends, so the lists read below are
        // complete.
        while (PlayWithFriendsManager.Instance.IsFriendsRequesting) {
            yield return new WaitForEndOfFrame();
        }

        // putting here all item candidates priorly (soocerfriendlist then facebook invitable list)

        int cc = 0;
        List<friend_info> friendsList = PlayWithFriendsManager.Instance.GetFriendsList();
        List<FacebookUser> invitableList = PlayWithFriendsManager.Instance.GetInvitableList();

        // friendlist ordering logic (needs to be done when we already have network and cached data)
        SortFriendsList(ref friendsList);
        // Invitable Facebook users are sorted by name with string.Compare.
        invitableList.Sort(delegate (FacebookUser x, FacebookUser y) {
            return string.Compare(x.Name, y.Name);
        });


        scrollerEntries = new List<FriendsData.UIFriendData>();
        int totFriends = friendsList.Count;
        for (int i = 0; i < totFriends; i++) {
            friend_info fd = friendsList[i];
            // Filtering is a case-insensitive substring match on the lowercased name. An empty
            // search keeps every friend.
            if (searchStr == string.Empty || fd.display_name.ToLower().Contains(searchStr.ToLower())) {
                FriendsData.UIFriendData uid = new FriendsData.UIFriendData();
                uid.friendInfo = fd;
                scrollerEntries.Add(uid);
            }
        }

        // load static data for fb spam invite
        if (searchStr == string.Empty) {
            FriendsData.UIFriendData uid = new FriendsData.UIFriendData();
            uid.isFbSpamInvite = true;
            scrollerEntries.Add(uid);
        }

        // Extra invite prompts appear among the invitables. After each run of N invitables, where
        // N comes from the intervals array, a prompt is inserted; the array index advances and
        // then stays on the last value. Example {3,5}: three names, prompt, five names, prompt,
        // then every five. An empty array adds none.
        int[] fbInviteSpamRepeatIntervals = ConfigurationManager.Instance.GetFacebookInviteSpamRepeatIntervals();
        int currentFbInviteSpamRepeatIntervalIdx = 0;
        int fbInviteSpamRepeatCounter = 0;

        // load for invitables
        int totInvitables = invitableList.Count;
        for (int i = 0; i < totInvitables; i++) {
            FacebookUser fu = invitableList[i];
            if (searchStr == string.Empty || fu.Name.ToLower().Contains(searchStr.ToLower())) {
                FriendsData.UIFriendData uid = new FriendsData.UIFriendData();
                uid.facebookUser = fu;
                scrollerEntries.Add(uid);
            }

            // No prompt is added after the last invitable, and none are added while searching.
            if (searchStr == string.Empty && i < totInvitables - 1) {
                fbInviteSpamRepeatCounter++;
                if (fbInviteSpamRepeatIntervals.Length > 0 && fbInviteSpamRepeatCounter >= fbInviteSpamRepeatIntervals[currentFbInviteSpamRepeatIntervalIdx]) {
                    FriendsData.UIFriendData uid = new FriendsData.UIFriendData();
                    uid.isFbSpamInvite = true;
                    scrollerEntries.Add(uid);
                    fbInviteSpamRepeatCounter = 0;
                    if (currentFbInviteSpamRepeatIntervalIdx < fbInviteSpamRepeatIntervals.Length - 1) {
                        currentFbInviteSpamRepeatIntervalIdx++;
                    }
                }
            }
        }
        // Grows the temporary cache to at least min(250, friends + invitables), never below its
        // original size. Example: original 100 and 300 people give 250. This happens only when the
        // original size is above 0.
        if (spriteCacheSize > 0) {
            SpriteCacheManager.Instance.SetCacheSize(SpriteCacheManager.TEMPORARY_CATEGORY, Mathf.Max(Mathf.Min(250, totInvitables + totFriends), spriteCacheSize));
        }
        // end static data fb invite

        int howMany = scrollerEntries.Count;

        int howManyChild = scrollerController.ItemsPoolSize();
        // Pool size is the visible rows plus scrollerPlus on each side, for example 5 + 10 = 15.
        howManyItemsOnScroller = (int)(howManyItemsOnScreen + scrollerPlus + scrollerPlus);
        int totScrollerEntries = scrollerEntries.Count;
        // The loop runs up to the larger of the pool size and the entry count, but only the first
        // pool-size iterations reuse or create objects.
        int tot = Mathf.Max(howManyItemsOnScroller, totScrollerEntries);

        int itemsCount = 0;

        for (int i = 0; i < tot; i++) {

            itemsCount++;

            if (i < howManyItemsOnScroller) {
                GameObject gridItem;
                if (i < howManyChild) {
                    // Existing pool items are reused. Only missing slots are instantiated below.
                    gridItem = scrollerController.GetItemFromPool(i, true);
                    cc++;
                }
                else {
                    // New rows go under the content at the origin, with their height set to the
                    // computed itemSize.
                    gridItem = Instantiate(FriendItemPrefab, scrollerController.transform.localPosition, Quaternion.identity) as GameObject;
                    gridItem.name = "item" + itemsCount;
                    gridItem.transform.SetParent(scrollerContentTransform, false);
                    RectTransform transform = gridItem.GetComponent<RectTransform>();
                    transform.anchoredPosition = Vector2.zero;
                    transform.localScale = Vector3.one;
                    transform.sizeDelta = new Vector2(transform.sizeDelta.x, scrollerController.itemSize);
                    cc++;
                }
            }

            // After more than 12 rows have been handled, it waits a frame to spread the work.
            if (i < howMany - 1 && cc > 12) {
                yield return new WaitForEndOfFrame();
                cc = 0;
            }
        }
        // Detaches pool items from the end down to the entry count. Example: pool 15 and 4 entries
        // detach indices 14 to 4.
        for (int i = howManyChild - 1; i >= howMany; i--) {
            scrollerController.DeattachChild(i);
        }

        scrollerController.Init(howMany, 0);
        if (itemsCount > 0) {
            // Drag range runs from -0.45 to max(0.45, entries - visible + 1.45). Example: 20
            // entries with 5 visible give 16.45; 3 entries give 0.45.
            scrollerController.SetupMinMaxDragIdx(-0.45f, Mathf.Max(0.45f, (totScrollerEntries - (int)howManyItemsOnScreen) + 1 + 0.45f));            
            // fillingScroller is cleared before the scroll position is set, so any index change
            // that call reports is not ignored.
            fillingScroller = false;
            scrollerController.SetScrollActualItemIdx(ScrollerActualItemIdx > 0 ? ScrollerActualItemIdx : 0);
            ScrollerActualItemIdx = 0;
        }

        scrollerController.snappingOn = true;
        scrollerController.disactivateItemsOutOfScroll = disactivateItemsOutOfScroll;
        scrollerController.scrollerContent.SetActive(true);
        fillingScroller = false;
    }

    /// <summary>
    /// A stopped fill never reaches its closing lines. This method restores the out-of-scroll
    /// setting and the content visibility in its place.
    /// </summary>
    private void StopFillScrollerCoroutine() {
        if (fillScrollerCoroutine != null) {
            StopCoroutine(fillScrollerCoroutine);
            fillScrollerCoroutine = null;
            fillingScroller = false;
            scrollerController.disactivateItemsOutOfScroll = disactivateItemsOutOfScroll;
            scrollerController.scrollerContent.SetActive(true);
        }
    }

    /// <summary>
    /// Starts the exit: it sends the start-remove message once, blocks input through exiting and
    /// drops the entering flag. Update completes the removal when the animator reaches the exit
    /// state.
    /// </summary>
    private void ClosePopupInternal() {
        if (exiting) return;

        StopFillScrollerCoroutine();
        startRemoveMsgSent = true;
        UIManager.Instance.ActivePage.SendMessage("OnStartRemoveBigPanel", SendMessageOptions.DontRequireReceiver);
        exiting = true;
        anim.SetBool("entering", false);
    }

    /// <summary>
    /// Hides the 3D scene, changes page through UIManager and tells GameManager about the change.
    /// </summary>
    private void GoToPageInternal(string pageName) {
        GameAudioManager.Instance.PlaySound("menu_side_panel");
        anim.SetBool("entering", false);
        UI3DManager.Get().HideScene(true);
        UIManager.Instance.GoToPage(pageName);
        GameManager.Instance.OnChangingToPage(pageName, false);
    }

    private void DisableElementsForFPS() {
        disableElementsCounter++;
        for (int i = 0, count = disactivablesElements.Count; i < count; ++i) {
            disactivablesElements[i].SetActive(false);
        }
    }
    /// <summary>
    /// An unforced call only lowers the count. Elements return when the count reaches 0 or below,
    /// and the count is then clamped to 0.
    /// </summary>
    private void ReEnableElementsForFPS(bool forced = false) {
        if (forced) {
            disableElementsCounter = 0;
        }
        else {
            disableElementsCounter--;
        }
        if (disableElementsCounter <= 0) {
            for (int i = 0, count = disactivablesElements.Count; i < count; ++i) {
                disactivablesElements[i].SetActive(true);
            }
            disableElementsCounter = 0;
        }
    }

    /// <summary>
    /// Guarantees that the active page gets both removal messages, without a duplicate start
    /// message. The sprite cache is restored only if OnShow has initialized the panel.
    /// </summary>
    private void OnDisable() {
        if (UIManager.Instance != null && UIManager.Instance.ActivePage != null) {
            if (!startRemoveMsgSent) UIManager.Instance.ActivePage.SendMessage("OnStartRemoveBigPanel", SendMessageOptions.DontRequireReceiver);
            UIManager.Instance.ActivePage.SendMessage("OnBigPanelRemoved", SendMessageOptions.DontRequireReceiver);
        }
        if (isInitialized) {
            SpriteCacheManager.Instance.SetCacheSize(SpriteCacheManager.TEMPORARY_CATEGORY, spriteCacheSize);
        }
    }

    private void Update() {
        // Polling the text each frame catches changes that did not raise the field's events. The
        // handler ignores any text that trims to the current search.
        if (searchInputField.text.Trim() != searchStr) {
            Signal_OnInputFieldChangeText(searchInputField.text);
        }

        removeSearchFocusGo.SetActive(searchStr != string.Empty);
        magnifierIcon.SetActive(searchStr == string.Empty);
        // Focus entry and exit each switch the visuals once, guarded by searchStrSetToDefault.
        if (searchInputField.isFocused) {
            if (searchStrSetToDefault) {
                tfSearch.text = string.Empty;

                searchStrSetToDefault = false;
                focusOnSearchGo.SetActive(true);
                btGiveFocusToInputSearch.gameObject.SetActive(false);
                textFieldBg.SetActive(true);
            }
        }
        else if (!searchInputField.isFocused && !searchStrSetToDefault) {
            tfSearch.text = LocalizationManager.Instance.GetLocaleString("friends_search");
            tfEnteringSearch.text = LocalizationManager.Instance.GetLocaleString("friends_search");
            searchStrSetToDefault = true;
            focusOnSearchGo.SetActive(false);
            btGiveFocusToInputSearch.gameObject.SetActive(true);
            textFieldBg.SetActive(false);
        }

        // Sends OnBigPanelAppeared once the PopupEnter state has played to its end, unless the
        // panel is already exiting.
        if (checkIfEnterFinished) {
            if (!exiting) {
                if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageEnterId) {
                    if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f) {
                        UIManager.Instance.ActivePage.SendMessage("OnBigPanelAppeared", SendMessageOptions.DontRequireReceiver);
                        checkIfEnterFinished = false;
                    }
                }
            }
        }

        if (fillingScroller) {
            if (!loadingFillScroller.activeInHierarchy) loadingFillScroller.SetActive(true);
            // The spinner turns 150 degrees per second of the master time source while a fill
            // runs.
            loadingFillScroller.transform.Rotate(-Vector3.forward, TimeManager.Instance.MasterSource.DeltaTime * 150, Space.Self);
        }
        else {
            if (loadingFillScroller.activeInHierarchy) loadingFillScroller.SetActive(false);
        }

        // Once the exit animation reaches its state, the panel fires the leave promotion event,
        // removes itself and goes to MainPage.
        if (exiting) {
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId) {
                SoccerPromotions promoDatas = SoccerPromotions.Instance;
                if (promoDatas != null) promoDatas.TriggerPromotionEvent("LEAVE_PLAY_WITH_FRIENDS");
                UIRoot.Instance.RemovePlayWithFriendsPanel();
                GoToPageInternal("MainPage"); // the page removed as the panel was: the main page, as its Home
            }
        }
    }
    #endregion
    #endregion

    #region footer
    void FooterHandlerInterface.Initialize() { }

    /// <summary>
    /// Registers this object with the footer in friend status. OnShow calls it through the
    /// interface.
    /// </summary>
    void FooterHandlerInterface.Setup() {
        FooterManager.Instance.Setup(gameObject, FooterBar.FooterStatus.friend);
    }

    void FooterHandlerInterface.OnHide() {
        FooterManager.Instance.HideBar();
    }

    void FooterHandlerInterface.OnHomeClick(object sender, EventArgs e) {
        Signal_OnHomeRelease();
    }

    void FooterHandlerInterface.OnFriendClick(object sender, EventArgs e) { }

    void FooterHandlerInterface.OnCustomizeClick(object sender, EventArgs e) {
        Signal_OnCustomizeRelease();
    }

    void FooterHandlerInterface.OnShopClick(object sender, EventArgs e) {
        Signal_OnShopRelease();
    }
    #endregion
    #region header
    /// <summary>
    /// Treats the header back action the same as the back button.
    /// </summary>
    protected void OnBackButtonAction() {
        Signal_OnBackRelease();
    }

    /// <summary>
    /// Ignored while input is invalid or while already exiting. Otherwise it starts the exit
    /// animation instead of changing page directly.
    /// </summary>
    public void Signal_OnBackRelease() {
        if (!UIRoot.IsInputValid) return;
        if (exiting) return;
        GameAudioManager.Instance.PlaySound("click");
        ClosePopupInternal();
    }
    #endregion
    #region footer buttons
    /// <summary>
    /// Sends the equipped items to the server before going to MainPage.
    /// </summary>
    public void Signal_OnHomeRelease() {
        if (!UIRoot.IsInputValid) return;
        if (exiting) return;
        GameAudioManager.Instance.PlaySound("click");
        ServerConnection.Instance.SendEquippedItems();
        GameAudioManager.Instance.PlaySound("click");
        GoToPageInternal("MainPage");
    }

    public void Signal_OnFriendRelease() {
    }

    /// <summary>
    /// Stores this page's name in UICustomizePage.prevPage before switching to HubPage.
    /// </summary>
    public void Signal_OnCustomizeRelease() {
        if (!UIRoot.IsInputValid) return;
        if (exiting) return;
        GameAudioManager.Instance.PlaySound("click");
        UICustomizePage.prevPage = "PlayWithFriendsPage";
        GoToPageInternal("HubPage");
    }

    /// <summary>
    /// The shop opens as a popup over this page rather than as a page change. shopOpenedFromFooter
    /// is set first.
    /// </summary>
    public void Signal_OnShopRelease() {
        if (!UIRoot.IsInputValid) return;
        if (exiting) return;
        GameAudioManager.Instance.PlaySound("click");
        UIShopScrollerPage.shopOpenedFromFooter = true;
        UIManager.Instance.PushPopup("ShopScrollerPage");
    }
    #endregion
}
