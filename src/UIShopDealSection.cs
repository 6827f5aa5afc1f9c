/*
 * Builds the shop's deals section for a scroller. OnCreate picks a full or reduced title, sizes
 * the section and subscribes to DealsManager. OnInstantiate is then called once per phase to
 * create and place the deal items, and OnShow reveals them phase by phase. Item content is read
 * from DealsManager's current deal, and read again when the manager reports that deals changed or
 * a card was updated. While shown, Update refreshes the countdown and fades the items out in the
 * last five seconds; OnDealsChanged restores them, and OnDestroy unsubscribes and destroys the
 * items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIShopDealSection : UIScrollableArea, DealsManager.IListener
{ 
    /// <summary>
    /// Number of slots reserved and instantiated; both the section height and the end of
    /// OnInstantiate depend on it, not on the deal's actual card count.
    /// </summary>
    public static readonly int DEALS_TO_SHOW = 3;

    //Private members
    private ShopSectionData myData = null;
    private RectTransform myRectTransform = null;
    /// <summary>
    /// Items in phase order, so index i is the slot for deal card i; created empty in OnCreate and
    /// filled by OnInstantiate.
    /// </summary>
    private List<UIShopBallItem> allShopBallItems = null;
    /// <summary>
    /// CanvasGroup on childContainer, possibly null; when present it carries the end-of-deal fade
    /// and the input lock.
    /// </summary>
    private CanvasGroup childCanvasGroup = null;
    private Vector2 elementSize;

    //Inspector fields
    [SerializeField] private RectTransform titleTransform = null;
    [SerializeField] private RectTransform reducedTitleTransform = null;
    [SerializeField] private RectTransform footerTransform = null;
    [SerializeField] private RectTransform childContainer = null;
    [SerializeField] private Text tfSectionName = null;
    
    public GameObject DealsImageGO = null;
    public Text tfReducedTitle = null;
    public Text tfReducedSubtitle = null;
    public Text tfSubtitle = null;
    public Text tfTimer = null;
    public UIShopBallItem shopBallItemPrefab = null;

    /// <summary>
    /// Set in OnCreate; decides which title block is shown and where the countdown is written.
    /// </summary>
    private bool isReduced;
    /// <summary>
    /// True from OnShow phase 0 until OnHide; Update only runs the timer and fade while it is set.
    /// </summary>
    private bool shown;

    private Vector2 spacing = new Vector2(10, 10);
    private int maxCols = 3;

    #region Scroller

    public override void OnCreate(System.Object data, UIRoyaleScroller royaleScrollerReference)
    {
        myData = (ShopSectionData)data;
        if (myData == null)
        {
            UnityEngine.Debug.LogError("Initialized with wrong data type!");
            return;
        }

        shown = false;

        //Configure title
        isReduced = SoccerPom.Instance.ExistsActivePromo && SoccerPromotions.Instance.GetBadgeRemainingTimeForPromo(SoccerPom.Instance.GetActivePromoId()) > 0.0f;
        // The reduced layout is used only when a promo is active and its badge still has time
        // left; the child container is pushed down by the height of whichever title is shown, so
        // items start below it.
        if(!isReduced)
        {
            titleTransform.gameObject.SetActive(true);
            reducedTitleTransform.gameObject.SetActive(false);
            childContainer.anchoredPosition = new Vector2(childContainer.anchoredPosition.x, -titleTransform.rect.height);
            tfSectionName.text = LocalizationManager.Instance.GetLocaleString("shop_category_deals");
            tfSubtitle.text = LocalizationManager.Instance.GetLocaleString("shop_deals_subtitle");
        }
        else
        {
            titleTransform.gameObject.SetActive(false);
            reducedTitleTransform.gameObject.SetActive(true);
            childContainer.anchoredPosition = new Vector2(childContainer.anchoredPosition.x, -reducedTitleTransform.rect.height);
            tfReducedTitle.text = LocalizationManager.Instance.GetLocaleString("shop_category_deals");
            tfReducedSubtitle.text = LocalizationManager.Instance.GetLocaleString("shop_deals_subtitle");
        }

        //Configure section height
        myRectTransform = GetComponent<RectTransform>();
        RectTransform rectSize = shopBallItemPrefab.GetComponent<RectTransform>();
        childCanvasGroup = childContainer.GetComponent<CanvasGroup>();
        if(childCanvasGroup != null)
        {
            childCanvasGroup.interactable = true;
            childCanvasGroup.blocksRaycasts = true;
            childCanvasGroup.alpha = 1.0f;
        }
        
        elementSize = rectSize.sizeDelta;
        // Example: 3 deals and 3 columns give (3 + 2) / 3 = 1 row, so the height is (item height +
        // 10) + title height + footer height.
        int rows = (DEALS_TO_SHOW + maxCols - 1) / maxCols; //divide by maxCols and round up
        myRectTransform.sizeDelta = new Vector2(myRectTransform.sizeDelta.x, ((rectSize.sizeDelta.y + spacing.y) * rows) +
            (isReduced ? reducedTitleTransform.sizeDelta.y : titleTransform.sizeDelta.y) + footerTransform.sizeDelta.y);

        //Start listening
        allShopBallItems = new List<UIShopBallItem>();
        // From here OnDealsChanged and OnDealCardUpdated can arrive; OnDestroy removes the
        // subscription.
        Manager<DealsManager>.Get().Subscribe(this);
    }

    public override bool OnInstantiate(int phase)
    {
        // Instantiate prefab, position and setup
        UIShopBallItem instance = GameObject.Instantiate(shopBallItemPrefab, childContainer, false);
        allShopBallItems.Add(instance);

        // A slot is filled only when the current deal has a card at this index; otherwise the
        // empty instance stays in the list, keeping indexes aligned with cards.
        if (Manager<DealsManager>.Get().GetThisDealNumberOfCards() > phase)
        {
            DealsManager.ShopCard shopCard = Manager<DealsManager>.Get().GetThisDealCard(phase);
            ProductData productData = new ProductData();
            productData.id = shopCard.serverData.id.ToString();
            productData.productId = shopCard.serverData.id;
            productData.amount = shopCard.GetQuantity();
            productData.price = shopCard.GetPrice();
            productData.currency = shopCard.GetCurrency();
            instance.SetupDeal(phase, productData, shopCard.GetCanBeBought(), shopCard.GetPrice(), shopCard.GetCurrency(), false, true);            

            // Kept hidden until OnShow reaches phase + 1.
            instance.gameObject.SetActive(false);

            RectTransform rectTransform = instance.GetComponent<RectTransform>();
            // Integer division gives the row; columns map to -1, 0 and +1 steps of width + 10.
            // Example: phase 2 gives row 0, col 2, posX = +(w + 10), posY 0.
            int row = Mathf.RoundToInt(phase / maxCols);
            int col = phase - (row * maxCols);
            int posY = -((int)(elementSize.y + spacing.y) * row);
            int posX = (col - 1) * (int)(elementSize.x + spacing.x);
            rectTransform.anchoredPosition = new Vector2(posX, posY);
        }

        // Returns true on phase 2, so instantiation ends after three items.
        return phase >= DEALS_TO_SHOW - 1;
    }

    public override bool OnShow(int phase = 0)
    {
        // Phase 0 starts the section (image and timer); phase n reveals item n - 1 if the deal has
        // that card. With three items, phases 1 to 3 reveal them and phase 4 returns true.
        if(phase == 0)
        {
            if(!isReduced) { DealsImageGO.SetActive(true); }
            shown = true;
        }
        else
        {
            int indexPhase = phase - 1;
            if (allShopBallItems.Count > indexPhase)
            {
                if (Manager<DealsManager>.Get().GetThisDealNumberOfCards() > indexPhase)
                {
                    allShopBallItems[indexPhase].gameObject.SetActive(true);
                    allShopBallItems[indexPhase].Idle();
                }
            }
            else
            {
                return true; //end
            }
        }

        return false;
    }

    public override void OnHide()
    {
        // Undoes what OnShow turned on and stops Update from touching the timer.
        if(!isReduced) { DealsImageGO.SetActive(false); }
        shown = false;

        for (int i = 0; i < allShopBallItems.Count; ++i)
        {
            allShopBallItems[i].gameObject.SetActive(false);
        }
    }

    public override void OnDestroy()
    {
        // Stop listening
        if (Manager<DealsManager>.Get() != null)
        {
            Manager<DealsManager>.Get().Unsubscribe(this);
        }

        if (allShopBallItems != null)
        {
            for (int i = 0; i < allShopBallItems.Count; ++i)
            {
                GameUtils.DestroyChildrenRecursive(allShopBallItems[i].transform, true);
                GameObject.Destroy(allShopBallItems[i].gameObject);
            }
        }
        allShopBallItems.Clear();
    }

    public void Update()
    {
        if(shown)
        {
            // Update timer
            float remainingSecs = Manager<DealsManager>.Get().GetThisDealRemainingTime();
            // The label shows four seconds less than the real remaining time, floored at 0. In
            // reduced mode the time is appended to the subtitle instead of the timer label.
            if (!isReduced) { tfTimer.text = UIRoot.SecondsToTimeString(Mathf.Max(0, remainingSecs - 4)); }
            else { tfReducedSubtitle.text = LocalizationManager.Instance.GetLocaleString("shop_deals_subtitle") + " " + UIRoot.SecondsToTimeString(Mathf.Max(0, remainingSecs - 4)); }

            // Lerp items transparent
            if (remainingSecs < 5 && childCanvasGroup != null)
            {
                // In the last five seconds items stop taking input and alpha falls linearly.
                // Example: 2.5 s left gives t = 0.5 and alpha 0.5. Mathf.Lerp clamps t, so alpha
                // stays 0 once time runs out.
                childCanvasGroup.interactable = false;
                childCanvasGroup.blocksRaycasts = false;
                childCanvasGroup.alpha = Mathf.Lerp(1.0f, 0.0f, (5-remainingSecs)/5);
            }
        }
    }

    #endregion

    #region DealsManager Listener

    /// <summary>
    /// Re-reads every instantiated slot from the current deal; slots beyond the card count keep
    /// their previous content.
    /// </summary>
    public void OnDealsChanged()
    {
        for (int i = 0; i < allShopBallItems.Count; ++i)
        {
            UIShopBallItem shopBallItem = allShopBallItems[i];

            if (Manager<DealsManager>.Get().GetThisDealNumberOfCards() > i)
            {
                DealsManager.ShopCard shopCard = Manager<DealsManager>.Get().GetThisDealCard(i);
                ProductData productData = new ProductData();
                productData.id = shopCard.serverData.id.ToString();
                productData.productId = shopCard.serverData.id;
                productData.amount = shopCard.GetQuantity();
                productData.price = shopCard.GetPrice();
                productData.currency = shopCard.GetCurrency();               

                // The entrance animation plays only when the item's shown object differs from the
                // ball found by this card's id. This check must run before SetupDeal replaces the
                // item's data.
                if (!shopBallItem.IsSameObj(Manager<BallsManager>.Get().GetBall(int.Parse(productData.id))))
                {
                    shopBallItem.AnimateEntrance();
                }

                shopBallItem.SetupDeal(i, productData, shopCard.GetCanBeBought(), shopCard.GetPrice(), shopCard.GetCurrency(), false, true);
            }
        }

        // Reverses the fade and input lock applied by Update, so the new deal is visible and
        // clickable.
        if (childCanvasGroup != null)
        {
            childCanvasGroup.interactable = true;
            childCanvasGroup.blocksRaycasts = true;
            childCanvasGroup.alpha = 1.0f;
        }
    }

    public void OnDealsAreEnding()
    {

    }

    public void OnDealCardUpdated(int idx, DealsManager.ShopCard card)
    {
        // Indexes without an instantiated item are ignored; UpdateDeal refreshes the item in place
        // without the entrance check done in OnDealsChanged.
        if (allShopBallItems.Count > idx)
        {
            ProductData productData = new ProductData();
            productData.id = card.serverData.id.ToString();
            productData.productId = card.serverData.id;
            productData.amount = card.GetQuantity();
            productData.price = card.GetPrice();
            productData.currency = card.GetCurrency();
            allShopBallItems[idx].UpdateDeal(idx, productData, card.GetCanBeBought(), card.GetPrice(), card.GetCurrency());
        }
    }

    #endregion

    // Empty implementations
    public override void OnRefreshData(System.Object data) { }

    public override void OnScroll(float from, float to) { }
}
