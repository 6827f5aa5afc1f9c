/*
 * Drives the shop popup: on show it builds the currency bar and the section widgets once, picks an
 * entry section from static routing flags set by the caller, and plays the enter animation; on
 * hide it clears all those flags. GoToState is the single switch between the menu, hard currency,
 * soft currency, bags and balls sections, playing their enter and exit animations and firing
 * promotion events. Signal_OnBackRelease walks back through the one-level return targets saved by
 * the navigation methods. Update watches the animator to report when entering ends, to pop the
 * popup once exiting ends, and to hide sections whose exit clip has finished. The balls list is
 * filled by a coroutine over a fixed pool of items, which Signal_OnActualItemChanged then recycles
 * as the scroll index moves.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

#pragma warning disable 108


using DALTETEC.Core;

public class UIShopPopup : MonoBehaviour
{
    /// <summary>
    /// Written by the three bag buttons before they buy or open a bag; CheckIfBagDiscountEnabled
    /// reads it to decide which single bag tier may show a discount, so it has to be set before the
    /// first show for a discount to appear.
    /// </summary>
    [NonSerialized]
    public static BagData.BagCategory SelectedBagCategory = BagData.BagCategory.common;

    // false if coming from the shop button of the main menu
    public static bool NoEnterAnim = false;

    // true if coming from clicking a ball in customize panel
    public static bool fromCustomizeBall = false;

    // true if coming from clicking a bag in customize panel
    public static bool fromCustomizeBag = false;

    // true if coming from clicking a bag in minigames main menu
    public static bool fromMinigamesMenu = false;

    // true if coming from clicking bag left side in openbag
    public static bool fromOpenBag = false;

    // true if coming from clicking + in balls panel
    public static bool backToBallsPanel = false;

    // true if coming from clicking + in skills panel
    public static bool backToSkillsPanel = false;

    // true if coming from clicking + in timed bag panel
    public static bool backToTimedBagPanel = false;

    // true if coming from promo panel and need to redirect to another currency
    public static bool fromPromoRedirect = false;

    // true if want to go to softcurrency directly
    public static bool gotoSoftCurrency = false;

    // true if want to go to hardcurrency directly
    public static bool gotoHardCurrency = false;

    // true if want to go to balls directly
    public static bool gotoBalls = false;

    // true if want to go to bags directly
    public static bool gotoBags = false;

    /// <summary>
    /// Reset to false on both show and hide; this class never sets it to true.
    /// </summary>
    public static bool buyingObject = false;

    // this is the number of ui popup used
    public static int howManyCurrencyItems = 6;


    /// <summary>
    /// Opt-in for the discount check in CheckIfBagDiscountEnabled; Signal_OnHide clears it, so a
    /// caller has to set it again before each show.
    /// </summary>
    public static bool BagDiscountEnabled = false;


    /// true if come from timed bags panel
    public static bool FromTimedBagPanel = false;


    /// true if come from the balls panel
    public static bool FromBallsPanel = false;

    /// true if come from the skills panel
    public static bool FromSkillsPanel = false;

    /// true if come from the skills "+" panel
    public static bool FromSkillsInvitePanel = false;

    /// <summary>
    /// Tab selection for the balls section; the chosen value is kept in SavedBallCategoryTab and
    /// read back during the one-time init.
    /// </summary>
    private enum BallCategories
    {
        Standard = 0,
        Premium = 1,
        Country = 2,
        Owned = 3
    }

    /// <summary>
    /// NONE means closed: Awake, Signal_OnHide and the final back press set it, and GoToState plays
    /// no section exit animation when moving to it.
    /// </summary>
    public enum State
    {
        NONE,
        MenuPage,
        HardCurrency,
        SoftCurrency,
        Bags,
        Balls
    }

    /// <summary>
    /// Read-only view of the section GoToState last switched to.
    /// </summary>
    public State CurrentState
    {
        get
        {
            return currentState;
        }
    }

    public GameObject currencyBarPrefab;
    public RectTransform currencyBarPlaceholder;

    /// <summary>
    /// Instantiated from currencyBarPrefab in the first Signal_OnShow and reused on later shows.
    /// </summary>
    [HideInInspector]
    public UICurrencyBar currencyBar;

    public Text tfTitle;

    public UIFreeCashButton btFreeCashButton;

    /*    MenuSection *******************/
    public GameObject MenuSection;

    public ParticleSystem hardCurrencyMenyParticles;
    public ParticleSystem softCurrencyMenuParticles;
    public ParticleSystem bagMenuParticles;

    public Text tfCashBtnLabel;
    public Text tfGoldBtnLabel;
    public Text tfBallsBtnLabel;
    public Text tfBagsBtnLabel;
    public Text tfPromoBtnLabel;

    public RectTransform MenuRoot;

    public RectTransform BagsBtnRectTransform;
    public RectTransform CashRectTransform;
    public RectTransform GoldRectTransform;
    public RectTransform BallsRectTransform;
    public RectTransform BagsRectTransform;

    public GameObject PromoGo;
    public GameObject defaultPromoBtn;

    /*    CashGoldSection *******************/
    public GameObject CurrenciesSection;

    public GameObject ShopCashGoldItemPrefab;

    /*    BagSection *******************/
    public GameObject BagsSection;

    public ParticleSystem bagPremiumParticles;
    public ParticleSystem bagVipParticles;

    public GameObject bagStandardDiscountRoot;
    public GameObject bagPremiumDiscountRoot;
    public GameObject bagVipDiscountRoot;

    /*    BallSection *******************/
    public GameObject BallsSection;

    public ButtonStateSwapper btStandardBalls;
    public ButtonStateSwapper btPremiumBalls;
    public ButtonStateSwapper btCountryBalls;
    public ButtonStateSwapper btOwnedBalls;

    public GameObject ShopBallItemPrefab;

    public GameObject loadingFillScroller;

    public Button btInfoBall;

    public Animator anim;

    /// <summary>
    /// True from show until the animator finishes the PopupEnter state, or cleared at once when
    /// NoEnterAnim is set; while true, the section buttons and the back handlers return early.
    /// </summary>
    bool checkIfEnterFinished = false;
    /// <summary>
    /// Set by ClosePopupInternal so Signal_OnHide doesn't send OnStartRemoveShopPopup a second
    /// time; reset on each show.
    /// </summary>
    bool startRemoveMsgSent = false;
    /// <summary>
    /// Guards the one-time setup in Signal_OnShow; it is never cleared, so that setup, including
    /// InitBagSection, runs only on the first show.
    /// </summary>
    bool isInitialized = false;

    UIShopCashGoldItem[] shopCashGoldItems;

    Animation cashGoldSectionAnim;
    Animation menuSectionAnim;
    Animation bagsSectionAnim;
    Animation ballsSectionAnim;

    // NOTE: change this value to show more balls in a cycle, but never goes under 4
    int scrollerPlus = 4;
    /// <summary>
    /// Pool size the balls scroller keeps: visible items plus scrollerPlus above and below; -1
    /// until FillBallsScroller computes it.
    /// </summary>
    int howManyItemsOnScroller = -1;
    /// <summary>
    /// Scroll index seen by the last Signal_OnActualItemChanged; -1 means the next call lays out
    /// the whole pool instead of shifting it.
    /// </summary>
    int prevActualItemIdx = -1;
    /// <summary>
    /// Scroll index to restore when the balls list is next filled; FillBallsScroller uses it once
    /// and resets it to -1, and the standard, premium and country tabs clear it too.
    /// </summary>
    int wantBuyBallActualScrollerIdx = -1;

    Transform ballsScrollerContentTransform;
    ScrollerController ballsScrollerController;
    Scrollbar ballsScrollBar;
    /// <summary>
    /// Visible item count, snapped in Signal_OnShow to a value ending in .5 so half an item always
    /// shows at the edge.
    /// </summary>
    float howManyShopBallItemsOnScreen;
    /// <summary>
    /// The scroller's own disactivateItemsOutOfScroll setting, saved so it can be restored after
    /// FillBallsScroller turns it off.
    /// </summary>
    bool disactivateItemsOutOfScroll;
    List<BallJsonData> scrollerEntries;
    BallCategories ballCategory;
    private BallCategories SavedBallCategoryTab;

    /// <summary>
    /// notEnough and notEnoughPrevState form a one-level return target set by the
    /// not-enough-currency entry points and consumed by Signal_OnBackRelease.
    /// </summary>
    bool notEnough = false;
    State notEnoughPrevState = State.NONE;

    /// <summary>
    /// True when the popup opened straight into a section; back from that section then closes the
    /// popup instead of going to the menu page.
    /// </summary>
    bool showDirectlySection = false;

    /// <summary>
    /// Return target for the currency bar plus buttons, consumed by Signal_OnBackRelease while a
    /// currency section is shown.
    /// </summary>
    bool hardSoftCurrencyInternal;
    State hardSoftCurrencyInternalPrevState;

    /// <summary>
    /// Return target for GoToWantedSectionWhenAlreadyOpened; Signal_OnBackRelease checks it before
    /// the other return targets.
    /// </summary>
    bool goneToWantedSection;
    State wantedSectionPrevState = State.NONE;

    State currentState = State.NONE;

    /// <summary>
    /// True while FillBallsScroller runs; it blocks Signal_OnActualItemChanged and makes Update
    /// show and spin the loading circle.
    /// </summary>
    bool fillingBallsScroller = false;
    Coroutine fillBallsScrollerCoroutine;

    /// <summary>
    /// Hashes of full animator state paths, compared with fullPathHash in Update: the end of
    /// PopupEnter finishes entering, and reaching PopupStart while exiting pops the popup.
    /// </summary>
    static int pageEnterId = Animator.StringToHash("Base Layer.PopupEnter");
    static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");

    /// <summary>
    /// Set by ClosePopupInternal when the exit starts; blocks input handlers and a second close,
    /// and is cleared on the next show.
    /// </summary>
    bool exiting = false;
    /// <summary>
    /// False while Signal_OnShow is running so OnBackButtonAction can't act on a half-built popup.
    /// </summary>
    bool onShowCompleted = false;

    /// <summary>
    /// Per-tier discount flags computed by CheckIfBagDiscountEnabled; at most one is true, the one
    /// matching SelectedBagCategory.
    /// </summary>
    bool standardBagDiscountActive = false;
    bool premiumBagDiscountActive = false;
    bool vipBagDiscountActive = false;


    /// <summary>
    /// Refreshes bag counts after a promo purchase, only for the section currently shown; other
    /// sections pick up new counts on their next GoToState.
    /// </summary>
    public void UpdateOnPromoPurchase()
    {
        if (currentState == State.MenuPage)
        {
            SetupMenuSection();
        }
        else if (currentState == State.Bags)
        {
            SetupBagSection();
        }
    }

    public void RefreshCashGoldUI()
    {
        // Rebuilds the six currency items only while a currency section is open, keeping the hard
        // or soft variant already shown.
        if (currentState == State.HardCurrency || currentState == State.SoftCurrency)
        {
            SetupCashGoldSection(currentState == State.HardCurrency);
        }
    }

    public void GoToBallSectionFromCustomizePage()
    {
        // Plays the internal section animator state before switching; the switch is not immediate,
        // so the section enter animation and the panel sound play.
        anim.Play("ShopPageInternalSection");
        GoToState(State.Balls, false);
    }

    public void GoToWantedSectionWhenAlreadyOpened(State wantedSection)
    {
        // Switching to the section already shown would save the current state as its own return
        // target, so the call is ignored.
        if (wantedSection == currentState)
            return;

        goneToWantedSection = true;
        wantedSectionPrevState = currentState;
        GoToState(wantedSection);
    }

    public void OnNotEnoughSoftCurrency()
    {
        // Remembers the section the player was in so back from the soft currency section returns
        // there; a second call before that back press overwrites the saved state.
        notEnough = true;
        notEnoughPrevState = currentState;
        GoToState(State.SoftCurrency);
    }

    public void OnNotEnoughHardCurrency()
    {
        notEnough = true;
        notEnoughPrevState = currentState;
        GoToState(State.HardCurrency);
    }

    /// <summary>
    /// Recycles the fixed pool of ball items as the scroller's current index moves, so only
    /// howManyItemsOnScroller objects exist however long the list is. The pool list is kept in data
    /// order, slot 0 holding the lowest index. On the first call every slot is placed; afterwards
    /// only the slots that scrolled out on one side move to the other side, one per index step.
    /// Calls are ignored while FillBallsScroller rebuilds the pool.
    /// </summary>
    void Signal_OnActualItemChanged(int idx)
    {
        if (fillingBallsScroller == true)
            return;

        if (prevActualItemIdx < 0f)
        {
            // First layout: slot i gets data index idx + i - scrollerPlus, so scrollerPlus items
            // sit above the visible ones as a buffer. With idx 6, scrollerPlus 4 and a pool of 11,
            // slots 0 to 10 get indices 2 to 12.
            for (int i = 0; i < howManyItemsOnScroller; i++)
            {
                int realIdx = i;
                int dataIdx = idx + i - scrollerPlus;

                GameObject itemGo = ballsScrollerController.GetItemFromPool(realIdx);

                // An index outside the entry list has no ball to show: the item is parked at index
                // -5, moved out of the content under the scroller's parent and hidden.
                if (dataIdx < 0 || dataIdx >= scrollerEntries.Count)
                {
                    itemGo.transform.localPosition = ballsScrollerController.IdxToLocalPosition(-5f);
                    itemGo.transform.SetParent(ballsScrollerController.transform.parent, false);

                    if (itemGo.activeSelf == true)
                        itemGo.SetActive(false);
                }
                else
                {
                    itemGo.transform.localPosition = ballsScrollerController.IdxToLocalPosition(dataIdx);

                    if (itemGo.activeSelf == false)
                        itemGo.SetActive(true);
                }
            }
        }
        else if (prevActualItemIdx > idx)
        {
            // Scrolling back: once per step the last slot moves to the front and takes the index
            // just above the current top buffer. With prev 10, idx 8 and scrollerPlus 4, the two
            // moved items get indices 5 and then 4.
            int newMax = prevActualItemIdx - idx;

            for (int i = 0; i < newMax; i++)
            {
                GameObject itemGo = ballsScrollerController.GetItemFromPool(howManyItemsOnScroller - 1);

                ballsScrollerController.ItemsPool().RemoveAt(howManyItemsOnScroller - 1);
                ballsScrollerController.ItemsPool().Insert(0, itemGo);

                int dataIdx = prevActualItemIdx - i - scrollerPlus - 1;

                if (dataIdx < 0 || dataIdx >= scrollerEntries.Count)
                {
                    itemGo.transform.localPosition = ballsScrollerController.IdxToLocalPosition(-5f);
                    itemGo.transform.SetParent(ballsScrollerController.transform.parent, false);

                    if (itemGo.activeSelf == true)
                        itemGo.SetActive(false);
                }
                else
                {
                    itemGo.transform.localPosition = ballsScrollerController.IdxToLocalPosition(dataIdx);

                    if (itemGo.activeSelf == false)
                        itemGo.SetActive(true);
                }
            }
        }
        else if (idx > prevActualItemIdx)
        {
            // Scrolling forward: once per step the first slot moves to the end and takes the index
            // below the visible items and bottom buffer. With prev 10, idx 12, 3.5 items on screen
            // and scrollerPlus 4, the moved items get 10 + 0 + 3 + 4 = 17 and then 18.
            int newMax = idx - prevActualItemIdx;

            for (int i = 0; i < newMax; i++)
            {
                GameObject itemGo = ballsScrollerController.GetItemFromPool(0);

                ballsScrollerController.ItemsPool().RemoveAt(0);
                ballsScrollerController.ItemsPool().Add(itemGo);

                int dataIdx = prevActualItemIdx + i + (int)howManyShopBallItemsOnScreen + scrollerPlus;

                if (dataIdx < 0 || dataIdx >= scrollerEntries.Count)
                {
                    itemGo.transform.localPosition = ballsScrollerController.IdxToLocalPosition(-5f);
                    itemGo.transform.SetParent(ballsScrollerController.transform.parent, false);

                    if (itemGo.activeSelf == true)
                        itemGo.SetActive(false);
                }
                else
                {
                    itemGo.transform.localPosition = ballsScrollerController.IdxToLocalPosition(dataIdx);

                    if (itemGo.activeSelf == false)
                        itemGo.SetActive(true);
                }
            }
        }

        // Kept so the next call can count how many steps to shift.
        prevActualItemIdx = idx;
    }

    /// <summary>
    /// Hardware back entry point: ignored while closing, while Signal_OnShow is still running and
    /// while the enter animation plays, otherwise handled like the on-screen back button.
    /// </summary>
    protected void OnBackButtonAction()
    {
        if (exiting == true)
            return;

        if (onShowCompleted == false)
            return;

        if (checkIfEnterFinished == false)
            Signal_OnBackRelease();
    }

    /// <summary>
    /// Runs on every show. It resets purchase and reconnection flags, builds the one-time widgets
    /// on first show, relabels every text, picks the entry section from the static routing flags
    /// and starts the enter animation. Order matters: all sections are hidden and their animations
    /// stopped before GoToState activates the entry one, and onShowCompleted is set last so back
    /// presses during setup are ignored.
    /// </summary>
    void Signal_OnShow(UIPopup popup)
    {
        buyingObject = false;

        onShowCompleted = false;

        // Kept true while the shop is shown; Signal_OnHide sets it back to false.
        ServerConnection.Instance.keepReconnectionOnShop = true;

        // SetAsFirstSibling places the new bar before any other child of the placeholder, so those
        // draw over it.
        if (currencyBar == null)
        {
            GameObject currencyBarGo = (GameObject)UnityEngine.Object.Instantiate(currencyBarPrefab);
            RectTransform currencyBarRT = currencyBarGo.GetComponent<RectTransform>();
            currencyBarRT.SetParent(currencyBarPlaceholder, false);
            currencyBarRT.localPosition = Vector3.zero;
            currencyBarRT.localScale = Vector3.one;

            currencyBar = currencyBarGo.GetComponent<UICurrencyBar>();
            currencyBar.transform.SetAsFirstSibling();
        }

        currencyBar.UpdateCurrencyBar(false);

        // Offline mode counts as disconnected even with a live server connection; then the bar's
        // plus buttons and the free cash button are disabled.
        bool connected = (ServerConnection.Instance.IsConnected() && !PlayerData.Instance.loginData.offlineMode);

        if (!connected)
        {
            currencyBar.DisableSoftCurrencyPlusButton();
            currencyBar.DisableHardCurrencyPlusButton();
        }
        else
        {
            currencyBar.EnableSoftCurrencyPlusButton();
            currencyBar.EnableHardCurrencyPlusButton();
        }

        // The free cash button is set up and made interactable by connection state, but left
        // hidden.
        btFreeCashButton.Setup(gameObject);
        btFreeCashButton.button.interactable = connected;
        btFreeCashButton.gameObject.SetActive(false);

        if (!isInitialized)
        {
            // init shop menu
            {
                menuSectionAnim = MenuSection.GetComponent<Animation>();
            }

            // init cash gold section
            {
                cashGoldSectionAnim = CurrenciesSection.GetComponent<Animation>();
                // The array is fixed at six entries and SetupCashGoldSection sets up indices 0 to
                // 5, so howManyCurrencyItems must stay at six and CurrenciesSection needs at least
                // that many placeholder children.
                shopCashGoldItems = new UIShopCashGoldItem[6];

                for (int i = 0; i < howManyCurrencyItems; i++)
                {
                    // Each placeholder child is replaced by a prefab instance copying its local
                    // position, rotation and scale, then hidden; the placeholders only mark the
                    // layout.
                    GameObject field = CurrenciesSection.transform.GetChild(i).gameObject;
                    GameObject prefabGo = (GameObject)Instantiate(ShopCashGoldItemPrefab);
                    RectTransform prefabRT = prefabGo.GetComponent<RectTransform>();
                    prefabRT.SetParent(field.transform.parent, false);
                    prefabGo.transform.localPosition = field.transform.localPosition;
                    prefabGo.transform.localRotation = field.transform.localRotation;
                    prefabGo.transform.localScale = field.transform.localScale;
                    field.SetActive(false);

                    UIShopCashGoldItem item = prefabGo.GetComponent<UIShopCashGoldItem>();
                    item.shopPopup = this;
                    shopCashGoldItems[i] = item;
                }
            }

            //init bags
            {
                bagsSectionAnim = BagsSection.GetComponent<Animation>();
                // Discount flags and bag prices are computed only here, so they reflect
                // BagDiscountEnabled and SelectedBagCategory as they stand on the first show.
                InitBagSection();
            }

            // init balls 
            {
                ballsSectionAnim = BallsSection.GetComponent<Animation>();

                ballCategory = GetSavedBallCategoryTab();

                ballsScrollerController = BallsSection.transform.Find("scroller").gameObject.GetComponent<ScrollerController>();
                disactivateItemsOutOfScroll = ballsScrollerController.disactivateItemsOutOfScroll;
                ballsScrollBar = BallsSection.transform.Find("scrollBar").gameObject.GetComponent<Scrollbar>();

                ballsScrollerContentTransform = BallsSection.transform.Find("scroller/scrollerContent");

                // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so v[1].y
                // - v[0].y is the scroller's world height; dividing by the root scale turns it
                // back into canvas units.
                Vector3[] v = new Vector3[4];
                RectTransform rt = BallsSection.transform.Find("scroller").gameObject.GetComponent<RectTransform>();
                rt.GetWorldCorners(v);
                float scrollerHeight = v[1].y - v[0].y;

                float rootScale = UIRoot.Instance.GetComponent<RectTransform>().localScale.y;

                // Visible item count is the height divided by the item pitch, size plus spacing.
                howManyShopBallItemsOnScreen = scrollerHeight / rootScale / (ballsScrollerController.itemSize + ballsScrollerController.itemsSpace);

                float hmToView = 0.5f;

                int hmItems = (int)howManyShopBallItemsOnScreen;

                // Snaps the count to the nearest value ending in .5 at or below it: 4.3 becomes
                // 3.5 because 4.5 would exceed it, while 4.7 becomes 4.5.
                if ((float)hmItems + hmToView > howManyShopBallItemsOnScreen)
                    howManyShopBallItemsOnScreen = hmItems - (1f - hmToView);
                else
                    howManyShopBallItemsOnScreen = hmItems + hmToView;

                // Resizes items so exactly that many fill the height: with 700 units, spacing 20
                // and 3.5 items, (700 - 3.5 * 20) / 3.5 = 180.
                ballsScrollerController.itemSize = (scrollerHeight / rootScale - ballsScrollerController.itemsSpace * howManyShopBallItemsOnScreen) / howManyShopBallItemsOnScreen;
                // Offset from the centre to the first item: with the same numbers, 350 - (90 + 10)
                // = 250.
                ballsScrollerController.offset = (int)(scrollerHeight * 0.5f / rootScale - (ballsScrollerController.itemSize * 0.5f + ballsScrollerController.itemsSpace * 0.5f));
            }

            // Exit clips run faster than enter clips; Update deactivates a section once its exit
            // clip reaches normalized time 1.
            menuSectionAnim["shop_menusection_enter"].speed = 3.0f;
            menuSectionAnim["shop_menusection_exit"].speed = 4.0f;

            cashGoldSectionAnim["shop_section_enter"].speed = 3.0f;
            cashGoldSectionAnim["shop_section_exit"].speed = 4.0f;

            bagsSectionAnim["shop_section_enter"].speed = 3.0f;
            bagsSectionAnim["shop_section_exit"].speed = 4.0f;

            ballsSectionAnim["shop_section_enter"].speed = 3.0f;
            ballsSectionAnim["shop_section_exit"].speed = 4.0f;

            isInitialized = true;
        }

        // Picks the skills variant of each bag description when skills are unlocked.
        bool areSkillsUnlocked = Soccer.SkillsManager.Instance.AreSkillsUnlocked();

        // locale
        {
            tfTitle.text = LocalizationManager.Instance.GetLocaleString("shop_title");

            tfCashBtnLabel.text = LocalizationManager.Instance.GetLocaleString("shop_bt_cash");
            tfGoldBtnLabel.text = LocalizationManager.Instance.GetLocaleString("shop_bt_gold");
            tfBallsBtnLabel.text = LocalizationManager.Instance.GetLocaleString("shop_bt_balls");
            tfBagsBtnLabel.text = LocalizationManager.Instance.GetLocaleString("shop_bt_bags");
            tfPromoBtnLabel.text = LocalizationManager.Instance.GetLocaleString("shop_bt_promo");

            btStandardBalls.transform.Find("normal/tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("shop_balls_tab_standard");
            btStandardBalls.transform.Find("over/tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("shop_balls_tab_standard");
            btStandardBalls.transform.Find("selected/tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("shop_balls_tab_standard");

            btPremiumBalls.transform.Find("normal/tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("shop_balls_tab_premium");
            btPremiumBalls.transform.Find("over/tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("shop_balls_tab_premium");
            btPremiumBalls.transform.Find("selected/tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("shop_balls_tab_premium");

            btOwnedBalls.transform.Find("normal/tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("shop_balls_tab_owned");
            btOwnedBalls.transform.Find("over/tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("shop_balls_tab_owned");
            btOwnedBalls.transform.Find("selected/tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("shop_balls_tab_owned");

            btPremiumBalls.transform.Find("bestBalls/tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("shop_best_balls");

            BagsSection.transform.Find("StandardBag/group/tfTitle").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("shop_balls_standard_title");
            BagsSection.transform.Find("StandardBag/group/tfDescr").GetComponent<Text>().text = areSkillsUnlocked ? LocalizationManager.Instance.GetLocaleString("shop_balls_standard_descr_skills") : LocalizationManager.Instance.GetLocaleString("shop_balls_standard_descr");

            BagsSection.transform.Find("PremiumBag/group/tfTitle").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("shop_balls_premium_title");
            BagsSection.transform.Find("PremiumBag/group/tfDescr").GetComponent<Text>().text = areSkillsUnlocked ? LocalizationManager.Instance.GetLocaleString("shop_balls_premium_descr_skills") : LocalizationManager.Instance.GetLocaleString("shop_balls_premium_descr");

            BagsSection.transform.Find("VipBag/group/tfTitle").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("shop_balls_vip_title");
            BagsSection.transform.Find("VipBag/group/tfDescr").GetComponent<Text>().text = areSkillsUnlocked ? LocalizationManager.Instance.GetLocaleString("shop_balls_vip_descr_skills") : LocalizationManager.Instance.GetLocaleString("shop_balls_vip_descr");
        }

        // hide loading circle
        {
            loadingFillScroller.SetActive(false);
        }

        // setup/reset flags

        hardSoftCurrencyInternal = false;
        // Any flag that opens straight into a section also makes back from it close the popup
        // instead of returning to the menu page; fromOpenBag opens the bags section but is not
        // part of this check.
        showDirectlySection = false;
        if (fromCustomizeBall || fromCustomizeBag || gotoSoftCurrency || gotoHardCurrency || gotoBalls || gotoBags || fromMinigamesMenu)
            showDirectlySection = true;

        // animations
        {
            // All four sections start hidden with animations stopped, so only the entry section
            // chosen below becomes active.
            MenuSection.SetActive(false);
            CurrenciesSection.SetActive(false);
            BagsSection.SetActive(false);
            BallsSection.SetActive(false);

            menuSectionAnim.Stop();
            cashGoldSectionAnim.Stop();
            bagsSectionAnim.Stop();
            ballsSectionAnim.Stop();
        }

        SoccerPromotions spromos = SoccerPromotions.Instance;

        if (spromos != null)
            spromos.TriggerPromotionEvent("ENTER_SHOP");

        // setup entry state
        {
            // from customize ball panel
            if (fromCustomizeBall || gotoBalls)
            {
                // Flags are checked in priority order: balls, then bags, hard currency, soft
                // currency, else the menu page; with both gotoBalls and gotoBags set, balls opens.
                // Each branch switches immediately, jumping the section enter clip to its end.
                GoToState(State.Balls, true);
            }
            // from customize bag panel
            else if (gotoBags || fromCustomizeBag || fromOpenBag || fromMinigamesMenu)
            {
                GoToState(State.Bags, true);
            }
            // from menu cash
            else if (gotoHardCurrency)
            {
                GoToState(State.HardCurrency, true);
            }
            // from menu cash
            else if (gotoSoftCurrency)
            {
                GoToState(State.SoftCurrency, true);
            }
            // from menu item
            else
            {
                GoToState(State.MenuPage, true);
            }
        }

        if (NoEnterAnim == false)
        {
            GameAudioManager.Instance.PlaySound("menu_panel");
        }

        startRemoveMsgSent = false;

        // entering stays true until ClosePopupInternal sets it false to start the exit.
        checkIfEnterFinished = true;
        anim.SetBool("entering", true);

        if (NoEnterAnim == true)
        {
            // Without the enter animation the animator jumps to the end of PopupEnter and the page
            // is told at once that the shop appeared, so checkIfEnterFinished is cleared here
            // instead of in Update.
            anim.Play("PopupEnter", 0, 1f);

            UIManager.Instance.ActivePage.SendMessage("OnShopPopupAppeared", SendMessageOptions.DontRequireReceiver);
            checkIfEnterFinished = false;
        }
        else
        {
            anim.Play("PopupStart");
        }

        exiting = false;

        // Sent on every show, and before OnShopPopupAppeared when the enter animation plays.
        UIManager.Instance.ActivePage.SendMessage("OnShopPopupAppearing", SendMessageOptions.DontRequireReceiver);

        onShowCompleted = true;
    }

    /// <summary>
    /// Resets every static routing flag, so each caller has to set its flags again before showing
    /// the shop. The notEnough and wanted-section return targets are cleared here, while
    /// hardSoftCurrencyInternal is reset by the next Signal_OnShow.
    /// </summary>
    void Signal_OnHide(UIPopup popup)
    {
        ServerConnection.Instance.keepReconnectionOnShop = false;

        NoEnterAnim = false;
        backToBallsPanel = false;
        backToSkillsPanel = false;
        backToTimedBagPanel = false;

        BagDiscountEnabled = false;
        FromBallsPanel = false;
        FromSkillsPanel = false;
        FromTimedBagPanel = false;
        FromSkillsInvitePanel = false;

        fromCustomizeBall = false;
        fromCustomizeBag = false;
        fromMinigamesMenu = false;
        fromOpenBag = false;
        fromPromoRedirect = false;

        gotoSoftCurrency = false;
        gotoHardCurrency = false;
        gotoBalls = false;
        gotoBags = false;

        notEnough = false;

        goneToWantedSection = false;

        currentState = State.NONE;

        // Sends OnStartRemoveShopPopup only if ClosePopupInternal didn't, covering hides that skip
        // the back and purchase paths.
        if (startRemoveMsgSent == false)
        {
            UIManager.Instance.ActivePage.SendMessage("OnStartRemoveShopPopup", SendMessageOptions.DontRequireReceiver);
        }

        UIManager.Instance.ActivePage.SendMessage("OnShopPopupRemoved", SendMessageOptions.DontRequireReceiver);

        buyingObject = false;
    }

    public void Signal_OnFreeCoinsRelease()
    {
        // just deactivated
        return;
    }

    /// <summary>
    /// Resolves back in a fixed priority. From a balls or bags section opened by another panel it
    /// closes the popup, reopening the skills, balls or timed bag panel when asked. Next it returns
    /// to a saved target: a wanted section first, then the state before a not-enough-currency
    /// redirect, then the state before a plus-button redirect. Otherwise it goes to the menu page,
    /// or closes when already there or when the popup opened straight into a section.
    /// </summary>
    public void Signal_OnBackRelease()
    {
        if (UIRoot.IsInputValid == false)
            return;

        if (exiting == true)
            return;

        // wait for the end of enter animation of this panel
        if (checkIfEnterFinished == true)
            return;

        GameAudioManager.Instance.PlaySound("click");

        if (currentState == State.Balls)
        {
            if (fromCustomizeBall == true)
            {
                StopFillBallsScrollerCoroutine();
                ClosePopupInternal();
                return;
            }
        }
        else if (currentState == State.Bags)
        {
            if (fromCustomizeBag == true || backToSkillsPanel == true || backToBallsPanel == true || backToTimedBagPanel == true)
            {
                if (backToSkillsPanel == true)
                {
                    // The skills panel is reopened without its enter animation, and only when it
                    // is not already active.
                    if (UIRoot.Instance.skillsPanel.activeSelf == false)
                    {
                        UISkillsPanel.NoEnterAnim = true;
                        UIRoot.Instance.ShowSkillsPanel();
                    }
                }
                else if (backToBallsPanel == true)
                {
                    UIRoot.Instance.ShowBallsPanel();
                }
                else if (backToTimedBagPanel == true)
                {
                    UIRoot.Instance.ShowTimedBagsPanel();
                }

                ClosePopupInternal();
                return;
            }
            else if (fromMinigamesMenu == true)
            {
                // TRIGGER MINIGAME => BAGS

                SoccerPromotions spromos = SoccerPromotions.Instance;

                if (spromos != null)
                {
                    spromos.TriggerPromotionEvent("LEAVE_MINIGAME");

                    // Builds the key LEAVE_MINIGAME_BAGS, sent after the general LEAVE_MINIGAME
                    // event.
                    string eventkey = "LEAVE_MINIGAME_$";
                    eventkey = eventkey.Replace("$", "BAGS");

                    spromos.TriggerPromotionEvent(eventkey);
                }

                ClosePopupInternal();
                return;
            }
        }

        if (goneToWantedSection == true)
        {
            goneToWantedSection = false;
            GoToState(wantedSectionPrevState);
            return;
        }

        // The not-enough return applies only while still in a currency section; after moving
        // elsewhere the flag stays set until hide.
        if (notEnough == true)
        {
            if (currentState == State.HardCurrency || currentState == State.SoftCurrency)
            {
                notEnough = false;

                GoToState(notEnoughPrevState);
                return;
            }
        }

        if (currentState == State.HardCurrency || currentState == State.SoftCurrency)
        {
            if (hardSoftCurrencyInternal == true)
            {
                hardSoftCurrencyInternal = false;
                GoToState(hardSoftCurrencyInternalPrevState);
                return;
            }
        }

        // Example: opened from the main menu and now in bags, back goes to the menu page; opened
        // with gotoBags, back from bags closes the popup.
        if (currentState != State.MenuPage && showDirectlySection == false)
        {
            GoToState(State.MenuPage);
        }
        else
        {
            // State becomes NONE before closing, so GoToState plays no section exit clip and the
            // visual exit is left to the animator change in ClosePopupInternal.
            GoToState(State.NONE);
            ClosePopupInternal();
        }
    }

    /// <summary>
    /// Shared guard pattern of the section buttons: ignore the press when UIRoot reports input
    /// invalid, while closing, or before the enter animation ends. Reaching a currency section this
    /// way saves no return target, so back goes to the menu page.
    /// </summary>
    public void Signal_OnHardCurrencyRelease()
    {
        if (UIRoot.IsInputValid == false)
            return;

        if (exiting == true)
            return;

        // wait for the end of enter animation of this panel (can cause bugs)
        if (checkIfEnterFinished == true)
            return;

        GameAudioManager.Instance.PlaySound("click");

        GoToState(State.HardCurrency);
    }

    public void Signal_OnSoftCurrencyRelease()
    {
        if (UIRoot.IsInputValid == false)
            return;

        if (exiting == true)
            return;

        // wait for the end of enter animation of this panel (can cause bugs)
        if (checkIfEnterFinished == true)
            return;

        GameAudioManager.Instance.PlaySound("click");

        GoToState(State.SoftCurrency);
    }

    public void Signal_OnBallsRelease()
    {
        // just deactivated
        return;
    }

    public void Signal_OnBagsRelease()
    {
        if (UIRoot.IsInputValid == false)
            return;

        if (exiting == true)
            return;

        // wait for the end of enter animation of this panel (can cause bugs)
        if (checkIfEnterFinished == true)
            return;

        GameAudioManager.Instance.PlaySound("click");

        GameManager.Instance.BoughtAPromoBag = false;

        GoToState(State.Bags);
    }

    public void Signal_OnPromotionsRelease()
    {
        Signal_OnPromotionsRelease(GameManager.PromoPackName);
    }

    /// <summary>
    /// Opens the named promo panel; of the usual guards, only the enter animation check applies
    /// here.
    /// </summary>
    public void Signal_OnPromotionsRelease(string name)
    {
        if (checkIfEnterFinished == true)
            return;

        GameAudioManager.Instance.PlaySound("click");

        PromoManager.Instance.ShowPromoPanel(name);
    }

    /// <summary>
    /// Buys a standard bag when the player owns none, otherwise opens one. Normal and promo bags
    /// count together: with 0 normal and 1 promo the total is 1, so OnBagBought goes to the open
    /// bag page. With none, the promo category is bought only when the standard discount is active.
    /// Missing internet reachability stops the action before SelectedBagCategory changes.
    /// </summary>
    public void Signal_OnStandardBagRelease()
    {
        if (UIRoot.IsInputValid == false)
            return;

        if (exiting == true)
            return;

        // wait for the end of enter animation of this panel (can cause bugs)
        if (checkIfEnterFinished == true)
            return;

        GameManager.Instance.BoughtAPromoBag = false;

        GameAudioManager.Instance.PlaySound("click");

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            GameManager.Instance.OnNetworkNotReachable();
            return;
        }

        SelectedBagCategory = BagData.BagCategory.common;

        PlayerData.ProductInfo pi = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.common).id);
        PlayerData.ProductInfo pipromo = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.commonPromo).id);

        int valToCompare = 0;

        if (pi != null)
        {
            valToCompare += pi.quantity;
        }

        if (pipromo != null)
        {
            valToCompare += pipromo.quantity;
        }

        if (valToCompare == 0)
        {
            BagData.BagCategory b = BagData.BagCategory.common;

            if (standardBagDiscountActive == true)
                b = BagData.BagCategory.commonPromo;

            GameManager.Instance.BuyBag(b);
        }
        else
            OnBagBought();
    }

    /// <summary>
    /// Same flow as the standard bag, using the premium and premiumPromo categories and the premium
    /// discount flag.
    /// </summary>
    public void Signal_OnPremiumBagRelease()
    {
        if (UIRoot.IsInputValid == false)
            return;

        if (exiting == true)
            return;

        // wait for the end of enter animation of this panel (can cause bugs)
        if (checkIfEnterFinished == true)
            return;

        GameManager.Instance.BoughtAPromoBag = false;

        GameAudioManager.Instance.PlaySound("click");

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            GameManager.Instance.OnNetworkNotReachable();
            return;
        }

        SelectedBagCategory = BagData.BagCategory.premium;

        PlayerData.ProductInfo pi = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.premium).id);
        PlayerData.ProductInfo pipromo = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.premiumPromo).id);

        int valToCompare = 0;

        if (pi != null)
        {
            valToCompare += pi.quantity;
        }

        if (pipromo != null)
        {
            valToCompare += pipromo.quantity;
        }

        if (valToCompare == 0)
        {
            BagData.BagCategory b = BagData.BagCategory.premium;

            if (premiumBagDiscountActive == true)
                b = BagData.BagCategory.premiumPromo;

            GameManager.Instance.BuyBag(b);
        }
        else
            OnBagBought();
    }

    /// <summary>
    /// Same flow as the standard bag, using the vip and vipPromo categories and the vip discount
    /// flag.
    /// </summary>
    public void Signal_OnVipBagRelease()
    {
        if (UIRoot.IsInputValid == false)
            return;

        if (exiting == true)
            return;

        // wait for the end of enter animation of this panel (can cause bugs)
        if (checkIfEnterFinished == true)
            return;

        GameManager.Instance.BoughtAPromoBag = false;

        GameAudioManager.Instance.PlaySound("click");

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            GameManager.Instance.OnNetworkNotReachable();
            return;
        }

        SelectedBagCategory = BagData.BagCategory.vip;

        PlayerData.ProductInfo pi = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.vip).id);
        PlayerData.ProductInfo pipromo = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.vipPromo).id);

        int valToCompare = 0;

        if (pi != null)
        {
            valToCompare += pi.quantity;
        }

        if (pipromo != null)
        {
            valToCompare += pipromo.quantity;
        }

        if (valToCompare == 0)
        {
            BagData.BagCategory b = BagData.BagCategory.vip;

            if (vipBagDiscountActive == true)
                b = BagData.BagCategory.vipPromo;

            GameManager.Instance.BuyBag(b);
        }
        else
            OnBagBought();
    }

    /// <summary>
    /// Each tab stores its category and refills the scroller from scratch; the saved wanted index
    /// is dropped so the new list starts from its default position.
    /// </summary>
    public void Signal_OnTabStandardBallsRelease()
    {
        if (UIRoot.IsInputValid == false)
            return;

        wantBuyBallActualScrollerIdx = -1;

        GameAudioManager.Instance.PlaySound("click");

        ballCategory = BallCategories.Standard;
        SetSavedBallCategortyTab(ballCategory);

        SetupBallSection();
    }

    public void Signal_OnTabPremiumBallsRelease()
    {
        if (UIRoot.IsInputValid == false)
            return;

        wantBuyBallActualScrollerIdx = -1;

        GameAudioManager.Instance.PlaySound("click");

        ballCategory = BallCategories.Premium;
        SetSavedBallCategortyTab(ballCategory);

        SetupBallSection();
    }

    public void Signal_OnTabCountryBallsRelease()
    {
        if (UIRoot.IsInputValid == false)
            return;

        wantBuyBallActualScrollerIdx = -1;

        GameAudioManager.Instance.PlaySound("click");

        ballCategory = BallCategories.Country;
        SetSavedBallCategortyTab(ballCategory);

        SetupBallSection();
    }

    /// <summary>
    /// Unlike the other tabs, this one leaves wantBuyBallActualScrollerIdx as it is.
    /// </summary>
    public void Signal_OnTabOwnedBallsRelease()
    {
        if (UIRoot.IsInputValid == false)
            return;

        GameAudioManager.Instance.PlaySound("click");

        ballCategory = BallCategories.Owned;
        SetSavedBallCategortyTab(ballCategory);

        SetupBallSection();
    }

    public void Signal_OnBallsInfoRelease()
    {
        if (UIRoot.IsInputValid == false)
            return;

        // wait for the end of enter animation of this panel (can cause bugs)
        if (checkIfEnterFinished == true)
            return;

        GameAudioManager.Instance.PlaySound("click");

        UIRoot.Instance.ShowInfoBallsPanel();
    }

    void OnUpdateUiForMcPromo()
    {
    }

    /// <summary>
    /// Called from the currency bar's plus button. The return target is saved only when leaving a
    /// non-currency section, so hopping between the two currency sections keeps the first one:
    /// Bags, soft plus, hard plus, then back returns to Bags. Pressing the plus of the section
    /// already shown does nothing.
    /// </summary>
    void OnHardCurrencyPlusRelease()
    {
        if (currentState != State.HardCurrency)
        {
            if (currentState != State.SoftCurrency)
            {
                hardSoftCurrencyInternal = true;
                hardSoftCurrencyInternalPrevState = currentState;
            }
            GameAudioManager.Instance.PlaySound("click");
            GoToState(State.HardCurrency);
        }
    }

    /// <summary>
    /// Mirror of OnHardCurrencyPlusRelease for the soft currency section.
    /// </summary>
    void OnSoftCurrencyPlusRelease()
    {
        if (currentState != State.SoftCurrency)
        {
            if (currentState != State.HardCurrency)
            {
                hardSoftCurrencyInternal = true;
                hardSoftCurrencyInternalPrevState = currentState;
            }
            GameAudioManager.Instance.PlaySound("click");
            GoToState(State.SoftCurrency);
        }
    }

    /// <summary>
    /// The promo button is hidden on every menu section setup.
    /// </summary>
    void OnUpdatePromo()
    {
        PromoGo.SetActive(false);
    }

    int GetLastBallsScrollerActiveIdx(BallCategories ballCategory)
    {
        return 0;
    }

    void CheckPromoBtnActivation()
    {
    }

    BallCategories GetSavedBallCategoryTab()
    {
        return SavedBallCategoryTab;
    }

    void SetSavedBallCategortyTab(BallCategories ballCategory)
    {
        SavedBallCategoryTab = ballCategory;
    }

    /// <summary>
    /// Refreshes the three bag cards from owned counts, adding normal and promo quantities per
    /// tier. A tier with bags shows a badge with its count and the open button; a tier with none
    /// shows the buy button instead, so exactly one of the two is active. Example: 2 premium and 1
    /// premiumPromo give a badge of 3 and the open button.
    /// </summary>
    void SetupBagSection()
    {
        PlayerData.ProductInfo pi = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.common).id);
        PlayerData.ProductInfo pipromo = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.commonPromo).id);
        PlayerData.ProductInfo pim = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.premium).id);
        PlayerData.ProductInfo pimpromo = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.premiumPromo).id);
        PlayerData.ProductInfo piv = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.vip).id);
        PlayerData.ProductInfo pivpromo = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.vipPromo).id);

        int howManyStandardBags = 0;

        if (pi != null)
        {
            howManyStandardBags += pi.quantity;
        }

        if (pipromo != null)
        {
            howManyStandardBags += pipromo.quantity;
        }

        int howManyPremiumBags = 0;

        if (pim != null)
        {
            howManyPremiumBags += pim.quantity;
        }

        if (pimpromo != null)
        {
            howManyPremiumBags += pimpromo.quantity;
        }

        int howManyVipBags = 0;

        if (piv != null)
        {
            howManyVipBags += piv.quantity;
        }

        if (pivpromo != null)
        {
            howManyVipBags += pivpromo.quantity;
        }

        BagsSection.transform.Find("StandardBag/badge").gameObject.SetActive(howManyStandardBags > 0);

        if (howManyStandardBags > 0)
            BagsSection.transform.Find("StandardBag/badge/tfValue").GetComponent<Text>().text = howManyStandardBags.ToString();

        BagsSection.transform.Find("PremiumBag/badge").gameObject.SetActive(howManyPremiumBags > 0);

        if (howManyPremiumBags > 0)
            BagsSection.transform.Find("PremiumBag/badge/tfValue").GetComponent<Text>().text = howManyPremiumBags.ToString();

        BagsSection.transform.Find("VipBag/badge").gameObject.SetActive(howManyVipBags > 0);

        if (howManyVipBags > 0)
            BagsSection.transform.Find("VipBag/badge/tfValue").GetComponent<Text>().text = howManyVipBags.ToString();

        // buy buttons
        GameObject btCost = BagsSection.transform.Find("StandardBag/btCost").gameObject;
        GameObject btCostPremium = BagsSection.transform.Find("PremiumBag/btCost").gameObject;
        GameObject btCostVip = BagsSection.transform.Find("VipBag/btCost").gameObject;

        btCost.SetActive(howManyStandardBags == 0);
        btCostPremium.SetActive(howManyPremiumBags == 0);
        btCostVip.SetActive(howManyVipBags == 0);

        // Labels are set only on the buttons left active.
        if (btCost.activeSelf == true)
            btCost.transform.Find("tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("menu_buy");
        if (btCostPremium.activeSelf == true)
            btCostPremium.transform.Find("tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("menu_buy");
        if (btCostVip.activeSelf == true)
            btCostVip.transform.Find("tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("menu_buy");

        GameObject btOpen = BagsSection.transform.Find("StandardBag/btOpen").gameObject;
        GameObject btOpenPremium = BagsSection.transform.Find("PremiumBag/btOpen").gameObject;
        GameObject btOpenVip = BagsSection.transform.Find("VipBag/btOpen").gameObject;

        btOpen.SetActive(howManyStandardBags > 0);
        btOpenPremium.SetActive(howManyPremiumBags > 0);
        btOpenVip.SetActive(howManyVipBags > 0);

        if (btOpen.activeSelf == true)
            btOpen.transform.Find("tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("menu_open");
        if (btOpenPremium.activeSelf == true)
            btOpenPremium.transform.Find("tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("menu_open");
        if (btOpenVip.activeSelf == true)
            btOpenVip.transform.Find("tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("menu_open");
    }

    /// <summary>
    /// Clears all three flags, then, only when BagDiscountEnabled is set, may turn on the one for
    /// SelectedBagCategory. That tier needs SoccerABTests.ArePromoBagsAvailable to report true for
    /// its base bag id, UIOpenBagPage.fromGifgBag to be false, and zero owned normal and promo bags
    /// of that tier. Any category other than premium or vip is checked against the common bag ids.
    /// </summary>
    void CheckIfBagDiscountEnabled()
    {
        standardBagDiscountActive = false;
        premiumBagDiscountActive = false;
        vipBagDiscountActive = false;

        if (BagDiscountEnabled == true)
        {
            BagData.BagCategory bagCategory = BagData.BagCategory.common;
            BagData.BagCategory bagCategoryPromo = BagData.BagCategory.commonPromo;

            if (SelectedBagCategory == BagData.BagCategory.premium)
            {
                bagCategory = BagData.BagCategory.premium;
                bagCategoryPromo = BagData.BagCategory.premiumPromo;
            }
            else if (SelectedBagCategory == BagData.BagCategory.vip)
            {
                bagCategory = BagData.BagCategory.vip;
                bagCategoryPromo = BagData.BagCategory.vipPromo;
            }

            PlayerData.ProductInfo pi = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(bagCategory).id);
            PlayerData.ProductInfo pipromo = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(bagCategoryPromo).id);

            int valToCompare = 0;

            if (pi != null)
            {
                valToCompare += pi.quantity;
            }

            if (pipromo != null)
            {
                valToCompare += pipromo.quantity;
            }

            if (SoccerABTests.Instance.ArePromoBagsAvailable(ConfigurationManager.Instance.GetBagInfo(bagCategory).id) == true
            && UIOpenBagPage.fromGifgBag == false
            && valToCompare == 0)
            {
                if (SelectedBagCategory == BagData.BagCategory.common)
                    standardBagDiscountActive = true;
                else if (SelectedBagCategory == BagData.BagCategory.premium)
                    premiumBagDiscountActive = true;
                else if (SelectedBagCategory == BagData.BagCategory.vip)
                    vipBagDiscountActive = true;
            }
        }
    }

    /// <summary>
    /// Sets the price display of each tier. The product key starts as the tier's bag key, gains the
    /// _abtest suffix when that bag is A/B tested and the promo_ prefix when its discount is
    /// active, e.g. promo_bag_premium_abtest. The cost icon follows the cost's currency type. With
    /// a discount, the discount root shows the old price, strike line, percentage and new cost
    /// while the plain cost text is hidden; otherwise only the plain cost shows.
    /// </summary>
    void InitBagSection()
    {
        CheckIfBagDiscountEnabled();

        bagStandardDiscountRoot.SetActive(standardBagDiscountActive);
        bagPremiumDiscountRoot.SetActive(premiumBagDiscountActive);
        bagVipDiscountRoot.SetActive(vipBagDiscountActive);

        string k = "bag_common";

        if (SoccerABTests.Instance != null)
        {
            if (SoccerABTests.Instance.IsBagABTested(k) == true)
            {
                k = "bag_common_abtest";
            }
        }

        if (standardBagDiscountActive == true)
            k = "promo_" + k;

        CostData co = ConfigurationManager.Instance.GetProductCost(k);

        Text standardBagCostText = BagsSection.transform.Find("StandardBag/btCost/costRoot/tfCost").GetComponent<Text>();
        GameObject standardBagCostHC = BagsSection.transform.Find("StandardBag/btCost/costRoot/icon_bucks").gameObject;
        GameObject standardBagCostSC = BagsSection.transform.Find("StandardBag/btCost/costRoot/icon_coins").gameObject;

        standardBagCostHC.SetActive(co.currencyType == CostData.CurrencyType.HardCurrency);
        standardBagCostSC.SetActive(co.currencyType == CostData.CurrencyType.SoftCurrency);

        if (standardBagDiscountActive == true)
        {
            ProductData productData = (ProductData)ConfigurationManager.Instance.GetProductInfo(k);

            Text cost = bagStandardDiscountRoot.transform.Find("tfCost").gameObject.GetComponent<Text>();
            Text previousPrice = bagStandardDiscountRoot.transform.Find("tfPreviousPrice").gameObject.GetComponent<Text>();
            Text discount = bagStandardDiscountRoot.transform.Find("tfDiscount").gameObject.GetComponent<Text>();
            RectTransform line = bagStandardDiscountRoot.transform.Find("line").gameObject.GetComponent<RectTransform>();

            previousPrice.text = productData.previousPrice.FormatGroupSeparator();
            // The strike line follows the old price text width plus 4, capped at 164: a text 80
            // wide gives 84, one 200 wide gives 164.
            float lineScale = Mathf.Min(previousPrice.preferredWidth + 4f, 164f);

            line.sizeDelta = new Vector2(lineScale, 2f);

            string percText = LocalizationManager.Instance.GetLocaleString("menu_discount_perc");
            // The localized percentage string has its $ replaced by freePercentage.
            percText = percText.Replace("$", productData.freePercentage.ToString());
            discount.text = percText;

            cost.text = co.cost.FormatGroupSeparator();

            standardBagCostText.gameObject.SetActive(false);
        }
        else
        {
            standardBagCostText.text = co.cost.FormatGroupSeparator();
            standardBagCostText.gameObject.SetActive(true);
        }

        // Premium repeats the standard steps with its own key, icons and discount root.
        k = "bag_premium";

        if (SoccerABTests.Instance != null)
        {
            if (SoccerABTests.Instance.IsBagABTested(k) == true)
            {
                k = "bag_premium_abtest";
            }
        }

        if (premiumBagDiscountActive == true)
            k = "promo_" + k;

        co = ConfigurationManager.Instance.GetProductCost(k);

        Text premiumBagCostText = BagsSection.transform.Find("PremiumBag/btCost/costRoot/tfCost").GetComponent<Text>();
        GameObject premiumBagCostHC = BagsSection.transform.Find("PremiumBag/btCost/costRoot/icon_bucks").gameObject;
        GameObject premiumBagCostSC = BagsSection.transform.Find("PremiumBag/btCost/costRoot/icon_coins").gameObject;

        premiumBagCostHC.SetActive(co.currencyType == CostData.CurrencyType.HardCurrency);
        premiumBagCostSC.SetActive(co.currencyType == CostData.CurrencyType.SoftCurrency);

        if (premiumBagDiscountActive == true)
        {
            ProductData productData = (ProductData)ConfigurationManager.Instance.GetProductInfo(k);

            Text cost = bagPremiumDiscountRoot.transform.Find("tfCost").gameObject.GetComponent<Text>();
            Text previousPrice = bagPremiumDiscountRoot.transform.Find("tfPreviousPrice").gameObject.GetComponent<Text>();
            Text discount = bagPremiumDiscountRoot.transform.Find("tfDiscount").gameObject.GetComponent<Text>();
            RectTransform line = bagPremiumDiscountRoot.transform.Find("line").gameObject.GetComponent<RectTransform>();

            previousPrice.text = productData.previousPrice.FormatGroupSeparator();
            float lineScale = Mathf.Min(previousPrice.preferredWidth + 4f, 164f);

            line.sizeDelta = new Vector2(lineScale, 2f);

            string percText = LocalizationManager.Instance.GetLocaleString("menu_discount_perc");
            percText = percText.Replace("$", productData.freePercentage.ToString());
            discount.text = percText;

            cost.text = co.cost.FormatGroupSeparator();

            premiumBagCostText.gameObject.SetActive(false);
        }
        else
        {
            premiumBagCostText.text = co.cost.FormatGroupSeparator();
            premiumBagCostText.gameObject.SetActive(true);
        }

        // VIP repeats the same steps with its own key, icons and discount root.
        k = "bag_vip";

        if (SoccerABTests.Instance != null)
        {
            if (SoccerABTests.Instance.IsBagABTested(k) == true)
            {
                k = "bag_vip_abtest";
            }
        }

        if (vipBagDiscountActive == true)
            k = "promo_" + k;

        co = ConfigurationManager.Instance.GetProductCost(k);

        Text vipBagCostText = BagsSection.transform.Find("VipBag/btCost/costRoot/tfCost").GetComponent<Text>();
        GameObject vipBagCostHC = BagsSection.transform.Find("VipBag/btCost/costRoot/icon_bucks").gameObject;
        GameObject vipBagCostSC = BagsSection.transform.Find("VipBag/btCost/costRoot/icon_coins").gameObject;

        vipBagCostHC.SetActive(co.currencyType == CostData.CurrencyType.HardCurrency);
        vipBagCostSC.SetActive(co.currencyType == CostData.CurrencyType.SoftCurrency);

        if (vipBagDiscountActive == true)
        {
            ProductData productData = (ProductData)ConfigurationManager.Instance.GetProductInfo(k);

            Text cost = bagVipDiscountRoot.transform.Find("tfCost").gameObject.GetComponent<Text>();
            Text previousPrice = bagVipDiscountRoot.transform.Find("tfPreviousPrice").gameObject.GetComponent<Text>();
            Text discount = bagVipDiscountRoot.transform.Find("tfDiscount").gameObject.GetComponent<Text>();
            RectTransform line = bagVipDiscountRoot.transform.Find("line").gameObject.GetComponent<RectTransform>();

            previousPrice.text = productData.previousPrice.FormatGroupSeparator();
            float lineScale = Mathf.Min(previousPrice.preferredWidth + 4f, 164f);

            line.sizeDelta = new Vector2(lineScale, 2f);

            string percText = LocalizationManager.Instance.GetLocaleString("menu_discount_perc");
            percText = percText.Replace("$", productData.freePercentage.ToString());
            discount.text = percText;

            cost.text = co.cost.FormatGroupSeparator();

            vipBagCostText.gameObject.SetActive(false);
        }
        else
        {
            vipBagCostText.text = co.cost.FormatGroupSeparator();
            vipBagCostText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Central section switch. currentState is updated first, then the new section is activated,
    /// set up and its enter clip played, jumped to its end when immediately is true. After that, if
    /// the state changed and is not NONE, the previous section plays its exit clip and fires its
    /// leave event. Re-entering the current state reruns setup and the enter clip without any exit,
    /// and enter events fire either way.
    /// </summary>
    void GoToState(State newState, bool immediately = false)
    {
        State prevState = currentState;
        currentState = newState;

        // The ball info button is shown only in the balls section.
        btInfoBall.gameObject.SetActive(currentState == State.Balls);

        // Immediate switches skip the panel sound.
        if (immediately == false)
        {
            GameAudioManager.Instance.PlaySound("menu_panel");
        }

        SoccerPromotions spromos = SoccerPromotions.Instance;

        #region ENTER CURRENCIES STATE

        if (currentState == State.HardCurrency || currentState == State.SoftCurrency)
        {
            CurrenciesSection.SetActive(true);

            SetupCashGoldSection(currentState == State.HardCurrency ? true : false);

            cashGoldSectionAnim.Play("shop_section_enter");
            if (immediately == true)
                cashGoldSectionAnim["shop_section_enter"].normalizedTime = 1f;

            // The hard currency title uses the menu_coins key and the soft one menu_cash, while
            // promotion events name hard currency CASH and soft currency GOLD.
            tfTitle.text = currentState == State.HardCurrency ? LocalizationManager.Instance.GetLocaleString("menu_coins") : LocalizationManager.Instance.GetLocaleString("menu_cash");

        }
        #endregion

        #region ENTER BAGS STATE

        else if (currentState == State.Bags)
        {
            BagsSection.SetActive(true);

            bagsSectionAnim.Play("shop_section_enter");
            if (immediately == true)
                bagsSectionAnim["shop_section_enter"].normalizedTime = 1f;

            tfTitle.text = LocalizationManager.Instance.GetLocaleString("shop_bags");

            SetupBagSection();
        }

        #endregion

        #region ENTER BALLS STATE

        else if (currentState == State.Balls)
        {
            // The fill coroutine runs on this component, so it can start before BallsSection is
            // activated.
            SetupBallSection();

            BallsSection.SetActive(true);

            ballsSectionAnim.Play("shop_section_enter");
            if (immediately == true)
                ballsSectionAnim["shop_section_enter"].normalizedTime = 1f;

            tfTitle.text = LocalizationManager.Instance.GetLocaleString("shop_balls");
        }

        #endregion

        #region ENTER MENU PAGE STATE

        else if (currentState == State.MenuPage)
        {
            MenuSection.SetActive(true);

            SetupMenuSection();

            menuSectionAnim.Play("shop_menusection_enter");
            if (immediately == true)
                menuSectionAnim["shop_menusection_enter"].normalizedTime = 1f;

            tfTitle.text = LocalizationManager.Instance.GetLocaleString("shop_title");
        }

        #endregion

        #region LEAVE STATES

        // No section exit plays when closing to NONE or staying in the same state.
        if (currentState != State.NONE)
        {
            // if we are passing from a section to another section
            if (currentState != prevState)
            {
                // TRIGGER AWAY PREV SECION

                if (prevState == State.HardCurrency)
                {
                    if (spromos != null)
                    {
                        string leaveEventKey = "LEAVE_SHOP_$";
                        leaveEventKey = leaveEventKey.Replace("$", "CASH");

                        spromos.TriggerPromotionEvent(leaveEventKey);
                    }
                }
                else if (prevState == State.SoftCurrency)
                {
                    if (spromos != null)
                    {
                        string leaveEventKey = "LEAVE_SHOP_$";
                        leaveEventKey = leaveEventKey.Replace("$", "GOLD");

                        spromos.TriggerPromotionEvent(leaveEventKey);
                    }
                }

                // Hard and soft currency share CurrenciesSection, so switching between them keeps
                // it and plays no exit clip.
                if (prevState == State.HardCurrency || prevState == State.SoftCurrency)
                {
                    if (currentState != State.HardCurrency && currentState != State.SoftCurrency)
                        cashGoldSectionAnim.CrossFade("shop_section_exit", 0.1f);
                }
                else if (prevState == State.Bags)
                {
                    if (spromos != null)
                    {
                        string leaveEventKey = "LEAVE_SHOP_$";
                        leaveEventKey = leaveEventKey.Replace("$", "BAGS");

                        spromos.TriggerPromotionEvent(leaveEventKey);
                    }

                    bagsSectionAnim.CrossFade("shop_section_exit", 0.1f);
                }
                else if (prevState == State.Balls)
                {
                    if (spromos != null)
                    {
                        string leaveEventKey = "LEAVE_SHOP_$";
                        leaveEventKey = leaveEventKey.Replace("$", "BALLS");

                        spromos.TriggerPromotionEvent(leaveEventKey);
                    }

                    // A fill still running is stopped when leaving balls, restoring the scroller
                    // settings it changed.
                    StopFillBallsScrollerCoroutine();
                    ballsSectionAnim.CrossFade("shop_section_exit", 0.1f);
                }
                else if (prevState == State.MenuPage)
                {
                    menuSectionAnim.CrossFade("shop_menusection_exit", 0.1f);
                }
            }
        }

        #endregion

        #region ENTER EVENTS
        // Enter events fire for currency, bags and balls on every call, even without a state
        // change; the menu page has none.
        if (spromos != null)
        {
            // TRIGGER ENTER NEW SECTION

            if (currentState == State.HardCurrency || currentState == State.SoftCurrency)
            {
                string enterEventKey = "ENTER_SHOP_$";
                enterEventKey = enterEventKey.Replace("$", currentState == State.HardCurrency ? "CASH" : "GOLD");

                spromos.TriggerPromotionEvent(enterEventKey);
            }
            else if (currentState == State.Bags)
            {
                string enterEventKey = "ENTER_SHOP_$";
                enterEventKey = enterEventKey.Replace("$", "BAGS");

                spromos.TriggerPromotionEvent(enterEventKey);
            }
            else if (currentState == State.Balls)
            {
                string enterEventKey = "ENTER_SHOP_$";
                enterEventKey = enterEventKey.Replace("$", "BALLS");

                spromos.TriggerPromotionEvent(enterEventKey);
            }
        }

        #endregion
    }

    /// <summary>
    /// The bags button badge shows the total of all six bag products and is hidden when that total
    /// is 0. Example: 1 common and 2 vip promo give 3.
    /// </summary>
    void SetupMenuSection()
    {
        PlayerData.ProductInfo pi = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.common).id);
        int howManyStandardBags = pi == null ? 0 : pi.quantity;

        PlayerData.ProductInfo pim = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.premium).id);
        int howManyPremiumBags = pim == null ? 0 : pim.quantity;

        PlayerData.ProductInfo pim2 = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.vip).id);
        int howManyVipBags = pim2 == null ? 0 : pim2.quantity;

        PlayerData.ProductInfo pipromo = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.commonPromo).id);
        int howManyStandardPromoBags = pipromo == null ? 0 : pipromo.quantity;

        PlayerData.ProductInfo pimpromo = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.premiumPromo).id);
        int howManyPremiumPromoBags = pimpromo == null ? 0 : pimpromo.quantity;

        PlayerData.ProductInfo pimpromo2 = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.vipPromo).id);
        int howManyVipPromoBags = pimpromo2 == null ? 0 : pimpromo2.quantity;

        int howManyBags = howManyStandardBags + howManyPremiumBags + howManyVipBags + howManyStandardPromoBags + howManyPremiumPromoBags + howManyVipPromoBags;

        GameObject badgeObject = MenuSection.transform.Find("MenuRoot/btBags/badge").gameObject;
        badgeObject.SetActive(howManyBags > 0);

        if (badgeObject.activeSelf == true)
        {
            Text badgeText = badgeObject.transform.Find("tfValue").GetComponent<Text>();
            badgeText.text = howManyBags.ToString();
        }

        OnUpdatePromo();
    }

    /// <summary>
    /// Starts the exit: notifies the page, marks startRemoveMsgSent so Signal_OnHide won't resend,
    /// and sets the animator's entering to false; Update pops the popup once the animator reaches
    /// PopupStart. A second call while exiting does nothing.
    /// </summary>
    void ClosePopupInternal()
    {
        if (exiting == true)
            return;

        // From the timed bag panel the page gets OnChangingPanelOnPage instead, and since
        // startRemoveMsgSent is still set, Signal_OnHide won't send OnStartRemoveShopPopup either.
        if (FromTimedBagPanel == true)
        {
            // we need to anticipate saving boosters bag & others because exit animation is too slow and not trigerrerd if this panel has been deactivated (the second exit anim triggerd after a click)
            UIManager.Instance.ActivePage.SendMessage("OnChangingPanelOnPage", SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            UIManager.Instance.ActivePage.SendMessage("OnStartRemoveShopPopup", SendMessageOptions.DontRequireReceiver);
        }

        startRemoveMsgSent = true;

        GameAudioManager.Instance.PlaySound("menu_panel");

        exiting = true;
        anim.SetBool("entering", false);
    }

    /// <summary>
    /// Needs the six items built by the one-time init in Signal_OnShow.
    /// </summary>
    void SetupCashGoldSection(bool isBucks)
    {
        shopCashGoldItems[0].Setup(isBucks, 0);
        shopCashGoldItems[1].Setup(isBucks, 1);
        shopCashGoldItems[2].Setup(isBucks, 2);
        shopCashGoldItems[3].Setup(isBucks, 3);
        shopCashGoldItems[4].Setup(isBucks, 4);
        shopCashGoldItems[5].Setup(isBucks, 5);
    }

    /// <summary>
    /// Selects the matching tab and restarts the fill, stopping any fill still running so two never
    /// work on the pool at once.
    /// </summary>
    void SetupBallSection()
    {
        btStandardBalls.SetSelected(ballCategory == BallCategories.Standard);
        btPremiumBalls.SetSelected(ballCategory == BallCategories.Premium);
        btCountryBalls.SetSelected(ballCategory == BallCategories.Country);
        btOwnedBalls.SetSelected(ballCategory == BallCategories.Owned);

        StopFillBallsScrollerCoroutine();

        fillBallsScrollerCoroutine = StartCoroutine(FillBallsScroller());
    }

    /// <summary>
    /// Function of UI pressed directly
    /// </summary>
    /// <param name="ballData"></param>
    public void OnEquipBall(BallJsonData ballData)
    {
    }

    /// <summary>
    /// Leaves the shop for the open bag page; the bag buttons also call it when a bag is already
    /// owned. The popup starts closing first, an open skills or balls panel is removed so it isn't
    /// left under the bag page, and the routing flags are copied into UIOpenBagPage while they
    /// still hold the values Signal_OnHide clears. prevPage is not overwritten when already on
    /// OpenBagPage.
    /// </summary>
    public void OnBagBought()
    {
        UIManager.Instance.ActivePage.SendMessage("IgnoreNewsFeedUrgent", SendMessageOptions.DontRequireReceiver);
        ClosePopupInternal();

        // avoids to stay a level down to skills('+')
        if (UIRoot.Instance.skillsPanel.activeSelf == true)
        {
            UIRoot.Instance.RemoveSkillsPanel();
        }
        else if (UIRoot.Instance.ballsPanel.activeInHierarchy == true)
        {
            UIRoot.Instance.RemoveBallsPanel();
        }

        UIOpenBagPage.isShopFromCustomizeBag = fromCustomizeBag;
        UIOpenBagPage.isShopFromMinigamesMenu = fromMinigamesMenu;

        string currentPage = UIManager.Instance.ActivePage.name;

        if (currentPage != "OpenBagPage")
            UIOpenBagPage.prevPage = currentPage;

        // isShopFromRedirectBag is only set here, when both the promo redirect and gotoBags flags
        // are true; this method never clears it.
        if (fromPromoRedirect == true && gotoBags == true)
            UIOpenBagPage.isShopFromRedirectBag = true;

        UIOpenBagPage.isInCareer = false;

        UIManager.Instance.GoToPage("OpenBagPage");
        GameManager.Instance.OnChangingToPage("OpenBagPage");

        UIOpenBagPage.FromBallsPanel = FromBallsPanel;
        UIOpenBagPage.FromSkillsInvitePanel = FromSkillsInvitePanel;
        UIOpenBagPage.isShopBackToBallsPanel = backToBallsPanel;
        UIOpenBagPage.FromSkillsPanel = FromSkillsPanel;
        UIOpenBagPage.isShopBackToSkillsPanel = backToSkillsPanel;
        UIOpenBagPage.isShopBackToTimedBagsPanel = backToTimedBagPanel;
    }

    /// <summary>
    /// Stopping the coroutine skips its own cleanup, so the filling flag, the saved out-of-scroll
    /// setting and the content visibility are restored here; nothing happens when no fill was
    /// started.
    /// </summary>
    void StopFillBallsScrollerCoroutine()
    {
        if (fillBallsScrollerCoroutine != null)
        {
            StopCoroutine(fillBallsScrollerCoroutine);
            fillBallsScrollerCoroutine = null;

            fillingBallsScroller = false;
            ballsScrollerController.disactivateItemsOutOfScroll = disactivateItemsOutOfScroll;
            ballsScrollerController.scrollerContent.SetActive(true);
        }
    }

    void SortBallDataList(ref List<BallJsonData> aList)
    {
        aList = aList.OrderBy(o => (o.levelToUnlock * 100000f + (((ProductData)ConfigurationManager.Instance.GetProductInfo(o.id)).price * 0.01f))).ToList();
    }

    void SortOwnedBallDataList(ref List<BallJsonData> aList)
    {
    }

    /// <summary>
    /// Rebuilds the balls list over several frames while the content and scroll bar are hidden and
    /// snapping is off. It reuses pool items and instantiates missing ones up to
    /// howManyItemsOnScroller, detaches surplus children, initializes the controller with the entry
    /// count, picks and clamps the start index and sets drag limits. After the end of the frame it
    /// shows the content and reapplies the scroll position.
    /// </summary>
    IEnumerator FillBallsScroller()
    {
        fillingBallsScroller = true;

        // -10 marks the position as unset; a real position read from the controller replaces it
        // and is reapplied at the end.
        float forcedNormalizedScrollValue = -10f;

        ballsScrollerController.snappingOn = false;

        ballsScrollerController.disactivateItemsOutOfScroll = false;
        ballsScrollerController.scrollerContent.SetActive(false);
        ballsScrollBar.gameObject.SetActive(false);

        prevActualItemIdx = -1;

        int totScrollerEntries = 0;

        // scroller's data update
        {
            List<BallJsonData> ballDatas = new List<BallJsonData>();

            int equippedIdx = -1;

            int cc = 0;
            int howMany = ballDatas.Count;
            int howManyChild = ballsScrollerController.ItemsPoolSize();

            int ballCount = 0;

            // Pool size: with 3.5 items on screen and scrollerPlus 4, (int)3.5 + 4 + 4 = 11.
            howManyItemsOnScroller = (int)howManyShopBallItemsOnScreen + scrollerPlus + scrollerPlus;

            scrollerEntries = ballDatas;

            totScrollerEntries = scrollerEntries.Count;

            // The loop runs over the larger of pool size and entry count, but takes or creates
            // items only for the first howManyItemsOnScroller.
            int tot = Mathf.Max(howManyItemsOnScroller, totScrollerEntries);

            for (int i = 0; i < tot; i++)
            {
                ballCount++;

                GameObject s;

                if (i < howManyItemsOnScroller)
                {
                    if (i < howManyChild)
                    {
                        s = ballsScrollerController.GetItemFromPool(i, true);
                        cc++;
                    }
                    else
                    {
                        // Missing pool items are instantiated under the scroller content and sized
                        // to the itemSize computed in Signal_OnShow.
                        s = (GameObject)Instantiate(ShopBallItemPrefab, ballsScrollerController.transform.localPosition, Quaternion.identity);
                        s.name = "item" + i;
                        s.transform.SetParent(ballsScrollerContentTransform, false);

                        RectTransform t = s.GetComponent<RectTransform>();
                        t.anchoredPosition = new Vector2(0f, 0f);
                        t.localScale = Vector3.one;
                        t.sizeDelta = new Vector2(t.sizeDelta.x, ballsScrollerController.itemSize);

                        cc++;
                    }
                }

                // After every third item taken or created the coroutine waits one frame to spread
                // the work; no wait follows the last entry.
                if (i < howMany - 1)
                {
                    if (cc > 2)
                    {
                        yield return null;
                        cc = 0;
                    }
                }
            }

            // Pool children from index howMany upward are detached, walking down from the last
            // index.
            for (int i = howManyChild - 1; i >= howMany; i--)
            {
                ballsScrollerController.DeattachChild(i);
            }

            ballsScrollerController.Init(howMany);

            if (ballCount > 0)
            {
                // Start index order: the equipped ball, then the saved wanted index, used once,
                // then the last active index for the category.
                int scrollerInitIdx = equippedIdx;

                if (scrollerInitIdx < 0)
                {
                    scrollerInitIdx = wantBuyBallActualScrollerIdx;
                    wantBuyBallActualScrollerIdx = -1;
                }

                if (scrollerInitIdx < 0)
                {
                    scrollerInitIdx = GetLastBallsScrollerActiveIdx(ballCategory);
                }

                // Clamped so the last page is full: with 20 entries and 3.5 on screen the start is
                // at most 20 - 3 = 17; below, it is raised to 0 if negative.
                if (scrollerInitIdx > howMany - (int)howManyShopBallItemsOnScreen)
                {
                    scrollerInitIdx = howMany - (int)howManyShopBallItemsOnScreen;
                }

                if (scrollerInitIdx < 0)
                    scrollerInitIdx = 0;

                // Cleared before the index is set so Signal_OnActualItemChanged is no longer
                // ignored; prevActualItemIdx was reset to -1 at the start, so its next call lays
                // out the whole pool.
                fillingBallsScroller = false;

                ballsScrollerController.SetScrollActualItemIdx(scrollerInitIdx);

                forcedNormalizedScrollValue = ballsScrollerController.GetNormalizedScrollPos();

                // Drag range extends 0.45 past each end: with 20 entries and 3.5 on screen the
                // maximum is 20 - 3 + 1 + 0.45 = 18.45, and short lists keep at least 0.45.
                ballsScrollerController.SetupMinMaxDragIdx(-0.45f, Mathf.Max(0.45f, (float)totScrollerEntries - (int)howManyShopBallItemsOnScreen + 1 + 0.45f));
            }
        }

        ballsScrollerController.snappingOn = true;

        ballsScrollerController.disactivateItemsOutOfScroll = disactivateItemsOutOfScroll;
        RectTransform scrollerControllerRectTransform = ballsScrollerController.GetComponent<RectTransform>();

        // The scroll bar shows only when entries outnumber visible items, and the scroller's right
        // edge moves in 10 units to make room for it.
        scrollerControllerRectTransform.offsetMax = ((howManyShopBallItemsOnScreen < totScrollerEntries)) ? new Vector2(-10f, scrollerControllerRectTransform.offsetMax.y) : new Vector2(0f, scrollerControllerRectTransform.offsetMax.y);
        ballsScrollBar.gameObject.SetActive((howManyShopBallItemsOnScreen < totScrollerEntries));

        // Waiting for the end of the frame lets the layout settle before the content is shown and
        // the saved position reapplied.
        yield return new WaitForEndOfFrame();

        fillingBallsScroller = false;
        ballsScrollerController.scrollerContent.SetActive(true);

        if (forcedNormalizedScrollValue > -10f)
        {
            ballsScrollerController.SetNormalizedScrollPos(forcedNormalizedScrollValue);
        }
    }

    void Awake()
    {
        currentState = State.NONE;
    }

    void Update()
    {
        #region ENTER STATE WATCHER
        // execute it only the first time anim has been executed once
        if (checkIfEnterFinished == true && exiting == false)
        {
            // Entering ends once the animator is in PopupEnter at normalized time 1 or more; the
            // page then gets OnShopPopupAppeared once and the input handlers are unblocked.
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageEnterId)
            {
                if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
                {
                    UIManager.Instance.ActivePage.SendMessage("OnShopPopupAppeared", SendMessageOptions.DontRequireReceiver);

                    // just one time at the state start
                    checkIfEnterFinished = false;
                }
            }
        }
        #endregion

        #region LOADING CIRCLE WATCHER

        // While a fill runs the loading circle is shown and spun at 150 degrees per second of the
        // master time source; otherwise it is hidden.
        if (fillingBallsScroller == false)
        {
            GameObject loadingTapBalls = loadingFillScroller;

            if (loadingTapBalls.activeInHierarchy == true)
            {
                loadingTapBalls.SetActive(false);
            }
        }
        else
        {
            GameObject loadingTapBalls = loadingFillScroller;

            if (loadingTapBalls.activeInHierarchy == false)
            {
                loadingTapBalls.SetActive(true);
            }

            loadingTapBalls.transform.Rotate(-Vector3.forward, TimeManager.Instance.MasterSource.DeltaTime * 150.0f, Space.Self);
        }
        #endregion

        #region EXIT SECTION WATCHER
        if (exiting == true)
        {
            // While exiting, reaching the PopupStart state means the exit has played: the
            // LEAVE_SHOP event fires and the popup is popped.
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
            {
                SoccerPromotions spromos = SoccerPromotions.Instance;

                if (spromos != null)
                    spromos.TriggerPromotionEvent("LEAVE_SHOP");

                Manager<UIManager>.Get().PopPopup();
            }
        }
        else
        {
            // When not closing, each section is deactivated once its exit clip has played to the
            // end; GoToState only starts the clip.
            if (MenuSection.activeSelf == true)
            {
                if (menuSectionAnim.IsPlaying("shop_menusection_exit") && menuSectionAnim["shop_menusection_exit"].normalizedTime >= 1.0f)
                {
                    MenuSection.SetActive(false);
                }
            }

            if (BagsSection.activeSelf == true)
            {
                if (bagsSectionAnim.IsPlaying("shop_section_exit") && bagsSectionAnim["shop_section_exit"].normalizedTime >= 1.0f)
                {
                    BagsSection.SetActive(false);
                }
            }

            if (BallsSection.activeSelf == true)
            {
                if (ballsSectionAnim.IsPlaying("shop_section_exit") && ballsSectionAnim["shop_section_exit"].normalizedTime >= 1.0f)
                {
                    BallsSection.SetActive(false);
                }
            }

            if (CurrenciesSection.activeSelf == true)
            {
                if (cashGoldSectionAnim.IsPlaying("shop_section_exit") && cashGoldSectionAnim["shop_section_exit"].normalizedTime >= 1.0f)
                {
                    CurrenciesSection.SetActive(false);
                }
            }
        }
        #endregion
    }
}
