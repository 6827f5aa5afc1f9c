/*
 * Shows the shop's special-offer carousel as one section of a UIRoyaleScroller. OnCreate sizes the
 * section and decides whether it is visible, and OnInstantiate builds one hidden badge object per
 * presentable shop carousel item. OnShow, ShowBadge, TriggerBadgeExitAnimation and HideBadge then
 * switch and animate those badges by carousel item id, all through the instantiatedBadges
 * dictionary that OnCreate creates, so OnCreate has to run first. Left, right and purchase signals
 * act on the carousel's current item only while its badge is idle, and the badge methods call
 * RefreshSectionNavigationItems to sync arrows, purchase state and page dots. Once HideBadge finds
 * a single presentable item left, Update collapses the section's height and fades it out.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using CyveNix.Carousel;

public class UIShopOfferSection : UIScrollableArea
{
    // MONO REFERENCES
    [SerializeField]
    private RectTransform titleTransform;
    [SerializeField]
    private RectTransform footerTransform;
    [SerializeField]
    private RectTransform shopPromoItem;
    [SerializeField]
    private RectTransform promoGo;
    [SerializeField]
    private RectTransform badgePlaceholder;
    [SerializeField]
    private GridLayoutGroup dotsContainer;
    [SerializeField]
    private Button btLeft;
    [SerializeField]
    private Button btRight;
    [SerializeField]
    private Text tfSectionTitle;
    [SerializeField]
    private GameObject dotItemPrefab;    

    // PRIVATE
    private RectTransform myRectTransform;

    /// <summary>
    /// One entry per page dot, in the order the dots sit in dotsContainer; RefreshEnabledDot
    /// matches list index to the carousel's current index.
    /// </summary>
    private List<DotTransforms> instantiatedDots = new List<DotTransforms>();
    /// <summary>
    /// Badge objects keyed by carousel ItemId, created in OnCreate and filled up front or lazily;
    /// entries are never removed, only deactivated, until OnDestroy destroys them all.
    /// </summary>
    private Dictionary<string, GameObject> instantiatedBadges;

    // Special UI Animation when the shop item is no longer valid to be shown
    private const float collapseAnimationDuration = 1f;
    /// <summary>
    /// Set by HideBadge and read each frame by Update; cleared when the collapse finishes.
    /// </summary>
    private bool isCollapsingSection = false;
    /// <summary>
    /// Seconds elapsed in the current collapse; reset to 0 when it ends.
    /// </summary>
    private float collapseAnimationTime = 0;
    private float collapseAnimationProgress = 0;
    /// <summary>
    /// Full section height computed in OnCreate; the collapse eases from this value down to 0.
    /// </summary>
    private float originalSizeY = 0;
    /// <summary>
    /// False when the carousel had no presentable items at OnCreate; most methods then return at
    /// once, so the section stays inert.
    /// </summary>
    private bool sectionIsVisible = true;

    /// <summary>
    /// 1.2 on roots whose height-to-width ratio is at most 1.34, otherwise 1; scales the section
    /// height, the Layout child's height and the badge placeholder.
    /// </summary>
    private float scaleFactor = 1f;


    /// <summary>
    /// Fraction of the collapse after which alpha is no longer updated; by then the eased alpha is
    /// already close to 0.
    /// </summary>
    private float collapseAnimationFadeStart = 0.85f;

    // LOGIC

    #region Carousel getter
    Carousel ShopCarousel { get { return SoccerPromotions.Instance.GetCarousel_Shop(); } }

    #endregion

    #region UI Creation
    /// <summary>
    /// data is expected to be a ShopSectionData: the as-cast yields null otherwise, and the visible
    /// branch reads its forceSize.
    /// </summary>
    public override void OnCreate(object data, UIRoyaleScroller royaleScrollerReference)
    {
        // Define the anchoring of the scroller when this section is centered
        scrollAnchor = 0.5f;

        // Update shop data
        ShopSectionData shopData = data as ShopSectionData;

        myRectTransform = GetComponent<RectTransform>();

        // Visibility is fixed here from the item count at creation; nothing later in this class
        // sets it again.
        sectionIsVisible = this.ShopCarousel.GetPresentableItems().Count > 0;

        RectTransform uiRootRectTr = UIRoot.Instance.GetComponent<RectTransform>();
        Vector2 rootSizeDelta = uiRootRectTr.sizeDelta;
        scaleFactor = 1f;
        // Example: a 768-wide, 1024-tall root gives 1.333, so scaleFactor becomes 1.2; a 1080 by
        // 1920 root gives 1.78 and keeps 1.
        if ((rootSizeDelta.y / rootSizeDelta.x) <= 1.34f)
        {
            scaleFactor = 1.2f;
        }

        // Update UI          
        if (sectionIsVisible)
        {
            titleTransform.gameObject.SetActive(true);
            footerTransform.gameObject.SetActive(true);
            // Example: forceSize 300 with a 50-unit title and a 40-unit footer at scale 1.2 gives
            // (300 + 50 + 40) * 1.2 = 468.
            originalSizeY = (shopData.forceSize + titleTransform.sizeDelta.y + footerTransform.sizeDelta.y) * scaleFactor;
            myRectTransform.sizeDelta = new Vector2(myRectTransform.sizeDelta.x, originalSizeY);

            // Requires a direct child named Layout with a RectTransform; only its height is
            // scaled.
            RectTransform layoutRectTr = myRectTransform.Find("Layout").GetComponent<RectTransform>();
            layoutRectTr.sizeDelta = new Vector2(layoutRectTr.sizeDelta.x, layoutRectTr.sizeDelta.y * scaleFactor);
            // InstantiateBadge copies this placeholder's scale, size and position onto each badge,
            // so scaling it here scales every badge.
            badgePlaceholder.localScale = Vector3.one * scaleFactor;
        }
        else
        {
            titleTransform.gameObject.SetActive(false);
            footerTransform.gameObject.SetActive(false);
            myRectTransform.sizeDelta = new Vector2(myRectTransform.sizeDelta.x, 0);
            myRectTransform.gameObject.SetActive(false);
        }
        // The placeholder only serves as a layout template and is hidden in both branches.
        badgePlaceholder.gameObject.SetActive(false);

        // Created after the branch, so an invisible section still has an empty dictionary rather
        // than null.
        this.instantiatedBadges = new Dictionary<string, GameObject>();
        this.tfSectionTitle.text = LocalizationManager.Instance.GetLocaleString("promo_special_offer");

        // Starts hidden: for a visible section this pauses the carousel timer and hides the promo
        // item until OnShow.
        this.OnHide();
    }

    /// <summary>
    /// Registers with SoccerPromotions, builds all badges up front and syncs the navigation;
    /// returns true in every case, including the invisible one where nothing is done.
    /// </summary>
    public override bool OnInstantiate(int phase)
    {
        if (!this.sectionIsVisible)
        {
            return true;
        }

        SoccerPromotions.Instance.RegisterShopOfferSection(this);

        this.InstantiateAllPresentableBadges();

        RefreshSectionNavigationItems();

        return true;
    }

    /// <summary>
    /// Creates a badge only for ids not yet in the dictionary, so repeated calls or duplicate ids
    /// add nothing twice.
    /// </summary>
    private void InstantiateAllPresentableBadges()
    {
        List<SoccerPromoCarouselItem_Shop> badgesToInstantiate = GetPresentableShopBadges();
        foreach (SoccerPromoCarouselItem_Shop badgeItem in badgesToInstantiate)
        {
            string badgeId = badgeItem.ItemId;
            if (!instantiatedBadges.ContainsKey(badgeId))
            {
                instantiatedBadges.Add(badgeId, this.InstantiateBadge(badgeId, badgeItem));
            }
        }

    }

    /// <summary>
    /// Builds a badge from the item's BigBadgePrefab, nests its GfxPrefab inside when that carries
    /// a UIPromoGfx, lays it out like badgePlaceholder and returns it inactive. Without a
    /// BigBadgePrefab it returns a bare new GameObject, so the id still gets a dictionary entry but
    /// has no McPromoBadgeShopInterface and every interface call on it is skipped.
    /// </summary>
    private GameObject InstantiateBadge(string promoId, SoccerPromoCarouselItem_Shop badgeItem)
    {
        GameObject badgeGO = null;
        GameObject gfxContainerGO = null;
        UIPromoGfx gfx = null;

        if(badgeItem.BigBadgePrefab == null)
        {
            return new GameObject();
        }

        badgeGO = GameObject.Instantiate(badgeItem.BigBadgePrefab);
        badgeGO.name = promoId;
        // World position is kept here, but the local scale, size and position are overwritten from
        // the placeholder below.
        badgeGO.transform.SetParent(this.promoGo);

        if (badgeItem.GfxPrefab != null)
        {
            gfxContainerGO = GameObject.Instantiate(badgeItem.GfxPrefab);
            gfx = gfxContainerGO.GetComponent<UIPromoGfx>();
            if (gfx != null)
            {
                gfx.SetPromotionId(promoId);
                gfx.RefreshContents();
                // Both callbacks ignore the passed id and purchase the carousel's current item
                // through Signal_OnPurchaseButtonRelease.
                gfx.SetupActions(
                    (string ofID) => { this.Signal_OnPurchaseButtonRelease(); },
                    (string ofID) => { this.Signal_OnPurchaseButtonRelease(); },
                    null);
                gfxContainerGO.transform.SetParent(badgeGO.transform, false); //false so it keeps localscale
                gfxContainerGO.name = "root";
                gfxContainerGO.SetActive(true);
            }
        }

        RectTransform badgeTransform = badgeGO.GetComponent<RectTransform>();
        badgeTransform.localScale = this.badgePlaceholder.localScale;
        badgeTransform.sizeDelta = this.badgePlaceholder.sizeDelta;
        badgeTransform.localPosition = this.badgePlaceholder.localPosition;

        McPromoBadgeShopInterface promoBadgeShopInterface = badgeGO.GetComponent<McPromoBadgeShopInterface>();
        if (promoBadgeShopInterface != null)
        {
            promoBadgeShopInterface.SetPromoGfx(gfx);
            // When the badge reaches its idle state this callback re-enables the arrows, which
            // ShowBadge and TriggerBadgeExitAnimation disable.
            promoBadgeShopInterface.SetupIdleEnterAnimationEvent(RefreshSectionNavigationItems);
            badgeItem.SetExitAnimDuration(promoBadgeShopInterface.ExitAnimationDuration);
            // Without custom gfx the badge interface fills in its own texts, countdown, price and
            // purchase button.
            if(gfx == null)
            {
                promoBadgeShopInterface.SetupLanguageContents();
                promoBadgeShopInterface.SetupTimer(SoccerPromotions.Instance.GetBadgeRemainingTimeForPromo(promoId));
                promoBadgeShopInterface.SetupPrices(SoccerPromotions.Instance.GetInappProductIdForPromo(promoId));
                promoBadgeShopInterface.SetupButtonAction(Signal_OnPurchaseButtonRelease);
            }
        }

        // Kept inactive until ActivateBadge shows it.
        badgeGO.SetActive(false);
        return badgeGO;
    }
    #endregion

    #region Show - Hide
    /// <summary>
    /// Shows the promo item; on phase 0 it also restarts the carousel timer, activates the current
    /// badge in its idle state with fresh prices and tells the small-badge manager the shop was
    /// entered. Other phases only refresh the navigation.
    /// </summary>
    public override bool OnShow(int phase = 0)
    {
        if (!sectionIsVisible)
        {
            return true;
        }

        this.shopPromoItem.gameObject.SetActive(true);

        if (phase == 0 && this.ShopCarousel.CurrentItem != null)
        {
            // Reset then resume, so the current item gets its full display time again after OnHide
            // paused the timer.
            SoccerPromotions.Instance.ResetCarouselItemTimer();
            SoccerPromotions.Instance.ResumeCarouselItemTimer();

            string badgeToShow = this.ShopCarousel.CurrentItem.ItemId;
            ActivateBadge(badgeToShow);

            // ActivateBadge has just ensured an entry for this id when the current item is a shop
            // item.
            McPromoBadgeShopInterface badgeInterface = instantiatedBadges[badgeToShow].GetComponent<McPromoBadgeShopInterface>();
            if (badgeInterface != null)
            {
                badgeInterface.ForceIdleState();
                badgeInterface.SetupPrices(SoccerPromotions.Instance.GetInappProductIdForPromo(badgeToShow));
                badgeInterface.SetupCustomGfx();
            }
        }

        RefreshSectionNavigationItems();


        if(phase == 0 && UIPromoSmallBadgeStateManager.Instance != null)
        {
            UIPromoSmallBadgeStateManager.Instance.OnShopEnter();
        }

        return true;
    }
    /// <summary>
    /// Activates the badge for promoId and starts its enter animation, passing advanceForward on;
    /// the arrows stay disabled until the badge reports idle through the callback set in
    /// InstantiateBadge.
    /// </summary>
    public void ShowBadge(string promoId, bool advanceForward)
    {
        if(!sectionIsVisible)
        {
            return;
        }

        this.ActivateBadge(promoId);


        McPromoBadgeShopInterface badgeInterface = instantiatedBadges[promoId].GetComponent<McPromoBadgeShopInterface>();
        if (badgeInterface != null)
        {
            badgeInterface.TriggerEnterAnimation(advanceForward);
            badgeInterface.SetupPrices(SoccerPromotions.Instance.GetInappProductIdForPromo(promoId));
            badgeInterface.SetupCustomGfx();
        }
        RefreshSectionNavigationItems();
        // Runs after the refresh so it overrides whatever interactable state the refresh set.
        SetLeftRightButtonsInteractable(false);
    }
    /// <summary>
    /// Creates a missing badge lazily from the carousel's current item, so promoId is expected to
    /// be that item's id; the final lookup throws KeyNotFoundException if no entry could be made.
    /// </summary>
    private void ActivateBadge(string promoId)
    {
        if (!instantiatedBadges.ContainsKey(promoId))
        {
            SoccerPromoCarouselItem_Shop badgeCarouselItem = this.ShopCarousel.CurrentItem as SoccerPromoCarouselItem_Shop;
            if (badgeCarouselItem != null)
            {
                GameObject badge = this.InstantiateBadge(promoId, badgeCarouselItem);
                instantiatedBadges.Add(promoId, badge);
            }
        }

        instantiatedBadges[promoId].SetActive(true);
    }
    /// <summary>
    /// Starts the badge's exit animation without deactivating it, which is left to HideBadge; the
    /// id must already be in the dictionary.
    /// </summary>
    public void TriggerBadgeExitAnimation(string promoId, bool advanceForward)
    {
        if(!sectionIsVisible)
        {
            return;
        }
        if (instantiatedBadges[promoId].GetComponent<McPromoBadgeShopInterface>() != null)
        {
            instantiatedBadges[promoId].GetComponent<McPromoBadgeShopInterface>().TriggerExitAnimation(advanceForward);
        }
        RefreshSectionNavigationItems();
        SetLeftRightButtonsInteractable(false);
    }
    /// <summary>
    /// Deactivates the badge if present, then starts the collapse when the carousel reports exactly
    /// one presentable item.
    /// </summary>
    public void HideBadge(string promoId)
    {
        if (!sectionIsVisible)
        {
            return;
        }

        if (instantiatedBadges.ContainsKey(promoId))
        {
            GameObject promoToHide = instantiatedBadges[promoId];
            promoToHide.SetActive(false);
        }

        RefreshSectionNavigationItems();

        if (this.ShopCarousel.GetPresentableItems().Count == 1)
        {
            this.isCollapsingSection = true;
        }
    }

    /// <summary>
    /// Filters the carousel's presentable items down to shop items, keeping their order.
    /// </summary>
    private List<SoccerPromoCarouselItem_Shop> GetPresentableShopBadges()
    {
        List<SoccerPromoCarouselItem_Shop> shopBadges = new List<SoccerPromoCarouselItem_Shop>();
        List<CarouselItem> carouselItems = ShopCarousel.GetPresentableItems();
        foreach (CarouselItem item in carouselItems)
        {
            if (item is SoccerPromoCarouselItem_Shop)
            {
                shopBadges.Add(item as SoccerPromoCarouselItem_Shop);
            }
        }

        return shopBadges;
    }

    /// <summary>
    /// Pauses the shared carousel timer while the section is off screen; OnShow resets and resumes
    /// it.
    /// </summary>
    public override void OnHide()
    {
        if(!sectionIsVisible)
        {
            return;
        }

        SoccerPromotions.Instance.PauseCarouselItemTimer();
        this.shopPromoItem.gameObject.SetActive(false);
    }
    /// <summary>
    /// Destroys every badge, resumes the carousel timer so the carousel keeps running without this
    /// section, then unregisters from SoccerPromotions.
    /// </summary>
    public override void OnDestroy()
    {
        if(!sectionIsVisible)
        {
            return;
        }

        foreach (KeyValuePair<string, GameObject> pair in instantiatedBadges)
        {
            Object.Destroy(pair.Value);
        }
        if (SoccerPromotions.Instance != null)
        {
            SoccerPromotions.Instance.ResumeCarouselItemTimer();
            SoccerPromotions.Instance.UnregisterShopOfferSection();
        }
    }                                                          
    #endregion

    #region Show - Hide
    public override void OnScroll(float from, float to)
    {
        // Method not used in this class
        return;
    }
    #endregion

    #region Signals
    /// <summary>
    /// Steps the carousel backwards; ignored with no current item, fewer than two presentable
    /// items, or while the current badge is animating. The current item's id must have a badge
    /// entry.
    /// </summary>
    public void Signal_OnLeftRelease()
    {
        CarouselItem currentItem = this.ShopCarousel.CurrentItem;
        if (currentItem == null || this.ShopCarousel.GetPresentableItems().Count <= 1)
        {
            return;
        }

        McPromoBadgeShopInterface badgeInterface = instantiatedBadges[currentItem.ItemId].GetComponent<McPromoBadgeShopInterface>();
        if (badgeInterface != null && !badgeInterface.IsInIdleState)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("click");
        if(currentItem is SoccerPromoCarouselItem_Shop)
        {
            (currentItem as SoccerPromoCarouselItem_Shop).RequestNextItem(false);
        }
    }
    /// <summary>
    /// Same checks as the left signal, but requests the next item forwards.
    /// </summary>
    public void Signal_OnRightRelease()
    {
        CarouselItem currentItem = this.ShopCarousel.CurrentItem;
        if (currentItem == null || this.ShopCarousel.GetPresentableItems().Count <= 1)
        {
            return;
        }

        McPromoBadgeShopInterface badgeInterface = instantiatedBadges[currentItem.ItemId].GetComponent<McPromoBadgeShopInterface>();
        if (badgeInterface != null && !badgeInterface.IsInIdleState)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("click");
        if (currentItem is SoccerPromoCarouselItem_Shop)
        {
            (currentItem as SoccerPromoCarouselItem_Shop).RequestNextItem(true);
        }
    }
    /// <summary>
    /// Forwards the purchase of the current item to SoccerPromotions, unless its badge is still
    /// animating.
    /// </summary>
    public void Signal_OnPurchaseButtonRelease()
    {
        CarouselItem currentBadgeItem = this.ShopCarousel.CurrentItem;
        if (currentBadgeItem == null)
        {
            return;
        }

        McPromoBadgeShopInterface badgeInterface = instantiatedBadges[currentBadgeItem.ItemId].GetComponent<McPromoBadgeShopInterface>();
        if (badgeInterface != null && !badgeInterface.IsInIdleState)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("click");
        if (currentBadgeItem != null)
        {
            SoccerPromotions.Instance.OnPromoPopupAction(currentBadgeItem.ItemId);
        }
    }
    /// <summary>
    /// Arrows are shown only with two or more presentable items and made interactable only when the
    /// current badge is idle; the purchase button is unlocked when the in-app product is available.
    /// </summary>
    public void RefreshSectionNavigationItems()
    {
        bool interactableItems = this.ShopCarousel.GetPresentableItems().Count > 1;

        if (this.ShopCarousel.CurrentItem != null)
        {
            string currentId = this.ShopCarousel.CurrentItem.ItemId;

            if (instantiatedBadges.ContainsKey(currentId))
            {
                GameObject currentBadgeGO = instantiatedBadges[currentId];
                McPromoBadgeShopInterface badgeInterface = currentBadgeGO.GetComponent<McPromoBadgeShopInterface>();

                if (badgeInterface != null)
                {
                    SetLeftRightButtonsInteractable(badgeInterface.IsInIdleState);
                    badgeInterface.SetButtonUnlockedState(SoccerInApps.Instance.IsProductAvailable(SoccerPromotions.Instance.GetInappProductIdForPromo(currentId)));
                }
            }
        }

        this.btLeft.gameObject.SetActive(interactableItems);
        this.btRight.gameObject.SetActive(interactableItems);

        RefreshDots();
    }
    private void SetLeftRightButtonsInteractable(bool areInteractable)
    {
        this.btLeft.interactable = areInteractable;
        this.btRight.interactable = areInteractable;
    }
    #endregion
    #region Dots
    /// <summary>
    /// Rebuilds the dots only when their count differs from the presentable item count, then marks
    /// the current one. With one item CreateDots makes none, so each call clears an empty list and
    /// stays at zero dots.
    /// </summary>
    private void RefreshDots()
    {
        int numDots = this.ShopCarousel.GetPresentableItems().Count;
        if (this.instantiatedDots.Count != numDots)
        {
            ClearInstantiatedDots();
            CreateDots(numDots);
        }

        RefreshEnabledDot();
    }
    private void ClearInstantiatedDots()
    {
        foreach (DotTransforms d in this.instantiatedDots)
        {
            GameObject.Destroy(d.dotParent.gameObject);
        }
        this.instantiatedDots.Clear();
    }
    private void CreateDots(int numDots)
    {
        if (numDots <= 1)
        {
            return;
        }

        for (int i = 0; i < numDots; i++)
        {
            RectTransform dotItemRectTr = this.dotItemPrefab.GetComponent<RectTransform>();
            // Grid cells take the prefab's size so each dot keeps its own dimensions.
            this.dotsContainer.cellSize = dotItemRectTr.sizeDelta;

            GameObject instantiatedDot = GameObject.Instantiate(this.dotItemPrefab);
            // Passing false keeps the prefab's local layout values under the grid.
            instantiatedDot.transform.SetParent(this.dotsContainer.transform, false);

            this.instantiatedDots.Add(new DotTransforms(instantiatedDot.transform));
        }
    }
    /// <summary>
    /// Example: three dots and CurrentItemIndex 1 fill dot 1 and leave dots 0 and 2 empty; an index
    /// outside the list leaves every dot empty.
    /// </summary>
    private void RefreshEnabledDot()
    {
        int currentIndex = this.ShopCarousel.CurrentItemIndex;

        for (int i = 0; i < this.instantiatedDots.Count; i++)
        {
            this.instantiatedDots[i].filledDot.gameObject.SetActive(i == currentIndex);
            this.instantiatedDots[i].emptyDot.gameObject.SetActive(i != currentIndex);
        }
    }
    #endregion

    private void Update()
    {
        if (!sectionIsVisible)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.G))
        {
            isCollapsingSection = true;
        }

        if (isCollapsingSection)
        {
            UpdateCollapseAnimation();
        }
    }

    /// <summary>
    /// Each frame eases the height from originalSizeY to 0 over one second and mirrors it into
    /// LayoutElement.preferredHeight so the parent layout shrinks along; the object needs
    /// LayoutElement and CanvasGroup components. Example at 0.5 s: the quintic ease covers 1 -
    /// 0.5^5 = 0.96875 of the change, so a 468-unit section is about 14.6 units tall.
    /// </summary>
    private void UpdateCollapseAnimation()
    {
        collapseAnimationTime += TimeManager.deltaTime;
        collapseAnimationProgress = Mathf.Clamp01(collapseAnimationTime / collapseAnimationDuration);
        if (collapseAnimationProgress < 1)
        {
            // Collapsing
            float newSizeY = DALTETEC.Math.DALTETECEasing.EaseOutQuint(collapseAnimationTime, originalSizeY, -originalSizeY, collapseAnimationDuration);
            myRectTransform.sizeDelta = new Vector2(myRectTransform.sizeDelta.x, newSizeY);
            this.GetComponent<LayoutElement>().preferredHeight = myRectTransform.sizeDelta.y;

            // Fading
            if (collapseAnimationProgress < collapseAnimationFadeStart)
            {
                float fadeProgress = DALTETEC.Math.DALTETECEasing.EaseOutQuint(collapseAnimationTime, 1.0f, -1.0f, collapseAnimationDuration);
                // Alpha is the eased value squared, so it drops faster than the height: at 0.5 s,
                // 0.03125 squared gives about 0.001.
                this.GetComponent<CanvasGroup>().alpha = Mathf.Pow(fadeProgress, 2);
            }
        }
        else
        {
            // After the full second the section, title and footer are deactivated and the counters
            // reset, so a later collapse starts from zero time.
            myRectTransform.gameObject.SetActive(false);
            titleTransform.gameObject.SetActive(false);
            footerTransform.gameObject.SetActive(false);

            isCollapsingSection = false;
            collapseAnimationProgress = 0;
            collapseAnimationTime = 0;

        }
    }

    /// <summary>
    /// Asks every component under the parent to refresh bag quantities, with no error if none
    /// handles it, and re-sets the footer's shop button; productId and success are not read, so a
    /// failed purchase runs the same steps.
    /// </summary>
    public void OnPurchaseFinished(string productId, bool success)
    {
        myRectTransform.parent.BroadcastMessage("RefreshBagsQuantitiesBadges", SendMessageOptions.DontRequireReceiver);
        if (FooterManager.Instance != null && FooterManager.Instance.Footer != null && FooterManager.Instance.Footer.shopButton != null)
        {
            FooterManager.Instance.Footer.shopButton.Setup();
        }
    }

    // Refresh the offer banner when we've got the inapp prices
    public override void OnRefreshData(object data)
    {
        // Re-reads price and availability for the current badge only; other badges get theirs when
        // ShowBadge or OnShow activates them.
        if (this.ShopCarousel.CurrentItem != null)
        {
            string currentId = this.ShopCarousel.CurrentItem.ItemId;

            if (instantiatedBadges.ContainsKey(currentId))
            {
                GameObject currentBadgeGO = instantiatedBadges[currentId];
                McPromoBadgeShopInterface badgeInterface = currentBadgeGO.GetComponent<McPromoBadgeShopInterface>();

                if (badgeInterface != null)
                {
                    string productId = SoccerPromotions.Instance.GetInappProductIdForPromo(currentId);
                    badgeInterface.SetupPrices(productId);
                    badgeInterface.SetButtonUnlockedState(SoccerInApps.Instance.IsProductAvailable(productId));
                    badgeInterface.SetupCustomGfx();
                }
            }
        }
    }

    /// <summary>
    /// One dot's root plus its children named filled and empty, which are toggled to mark the
    /// current page.
    /// </summary>
    private class DotTransforms
    {
        public Transform dotParent = null;
        public Transform filledDot = null;
        public Transform emptyDot = null;

        public DotTransforms(Transform dotParent)
        {
            this.dotParent = dotParent;
            // Find returns null when a child of that name is missing.
            this.filledDot = dotParent.Find("filled");
            this.emptyDot = dotParent.Find("empty");
        }
    }
}
