/*
 * Shows one view-pager page: either an official-kit banner with a buy or equip button and
 * special-offer visuals, or a plain localized message. OnShowPage picks the mode from the type of
 * the data. Update retries SetBanner until the kit's banner instance exists, and it ticks the
 * offer countdown. UpdatePageButtons chooses buy or equip from ownership. A buy press starts the
 * purchase and WaitForPurchaseCoroutine, which polls until any kit item is owned and then
 * refreshes the page. The page registers as a store-changes listener in OnCreate and unregisters
 * in OnDestroy, and uses that to refresh price and discount visuals.
 */
using Mit_StoreChanges;
using soccer;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class UIViewPagerPageContainer : ViewPagerPage, StoreChangesManager.StoreChangesListener {

    public GameObject loadingGo;
    public RectTransform container;

    public GameObject buttonGo;
    public GameObject btBuyGo;
    public GameObject btEquipGo;
    public GameObject newLabelGo;
    public Text tfPrice;
    public Text tfButtonLabel;
    public Text tfEquipButtonLabel;
    public Text tfNewLabel;

    public RectTransform stringPanel;
    public Text tfStringText;

    //Special Offer
    public GameObject offerBadge;
    public GameObject specialOfferLabel;
    public Text tfOfferTitle;
    public Text tfOfferPrevPrice;
    //Special Offer timer
    public Text tfOfferTimerLabel;
    public Text tfOfferTimer;
    public Text tfSpecialOfferBadge;

    private RectTransform myRectTransform;
    /// <summary>
    /// Kit shown on this page, or null in message mode; null also makes Update and store refreshes
    /// do nothing for the kit.
    /// </summary>
    private OfficialKitsManager.OfficialKitDescription internalData;
    /// <summary>
    /// Banner created under container; null while the kit is still loading, which makes Update call
    /// SetBanner again.
    /// </summary>
    private RectTransform thisBanner;
    private Coroutine waitForPurchaseCoroutine;
    //Special Offer timer
    private float offerTimeAtSetup = 0;
    private double offerRemainigTimeAtSetup = 0;
    /// <summary>
    /// TimeManager.time of the last countdown refresh; -1 forces a refresh on the next
    /// UpdateOfferTimer.
    /// </summary>
    private float offerLastUpdateTime;

    bool PriceOfferIsActive { get { return internalData != null && internalData != null && SoccerStoreChanges.PriceOfferIsActiveForKit(internalData); } }
    
    /// <summary>
    /// Sizes the page to the pager's rect and subscribes to store changes only if that service
    /// exists.
    /// </summary>
    public override void OnCreate(Rect rect) {
        myRectTransform = GetComponent<RectTransform>();
        myRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.width);
        myRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rect.height);

        if (SoccerStoreChanges.Instance != null) {
            SoccerStoreChanges.Instance.AddListener(this);
        }
    }

    public override void OnShowPage(int position, object data) {
        // Pages are reused for new data, so a purchase wait for the previous kit is stopped first.
        if (waitForPurchaseCoroutine != null) {
            StopCoroutine(waitForPurchaseCoroutine);
        }

        newLabelGo.SetActive(false);
        buttonGo.gameObject.SetActive(false);

        if (data is OfficialKitsManager.OfficialKitDescription) {
            internalData = data as OfficialKitsManager.OfficialKitDescription;

            SetBanner();

            tfButtonLabel.text = LocalizationManager.Instance.GetLocaleString("promo_panel_buy_label");
            // Price is for GetPurchaseId, so a replacement product's price is shown when one
            // exists.
            tfPrice.text = SoccerInApps.Instance.GetPriceString(GetPurchaseId());
        }
        else if (data is string) {
            internalData = null;

            SetString(data.ToString());
        }
    }

    void SetBanner() {
        if (internalData == null)
            return;

        // Moves the button back onto this page before detaching the old banner, so the button does
        // not leave along with it.
        buttonGo.transform.SetParent(transform, false);

        if (thisBanner != null) {
            container.DetachChildren();
            thisBanner = null;
        }

        // May return null while the banner is unavailable; the else branch then shows the loading
        // view and Update retries.
        thisBanner = internalData.GetBannerInstance(container);

        if (thisBanner != null) {
            thisBanner.GetComponent<UIOfficialKitBanner>().SetupBanner(internalData);

            loadingGo.SetActive(false);
            stringPanel.gameObject.SetActive(false);
            buttonGo.gameObject.SetActive(true);
            UpdatePageButtons();

            // The button is reparented under the banner with both offsets set to (0, -21), which
            // shifts it down 21 units without changing its size.
            buttonGo.transform.SetParent(thisBanner, false);
            RectTransform buttonViewRect = buttonGo.GetComponent<RectTransform>();
            buttonViewRect.offsetMin = new Vector2(0, -21);
            buttonViewRect.offsetMax = new Vector2(0, -21);

            // The "new" label shows if prefs mark the kit new or it is the promo's new-kit id;
            // once shown, the id is recorded as seen.
            newLabelGo.SetActive(Manager<UserPlayerPrefsHandler>.Get().IsOfficialKitNew(internalData.id) || internalData.id == UIPromoSmallBadgeStateManager.Instance.NewOfficialKitId);
            tfNewLabel.text = LocalizationManager.Instance.GetLocaleString("label_new");
            if (newLabelGo.activeSelf) {
                Manager<UserPlayerPrefsHandler>.Get().SetNewOfficialKitsIdShown(internalData.id);
            }

            SetupDiscountGfx();
        }
        else {
            newLabelGo.SetActive(false);
            loadingGo.SetActive(true);
            stringPanel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Toggles each optional offer element by whether a price offer is active. The previous price
    /// uses the kit's own purchaseId, while tfPrice uses GetPurchaseId, so during an offer the
    /// struck price is the base product's.
    /// </summary>
    private void SetupDiscountGfx() {
        bool priceOfferIsActive = PriceOfferIsActive;
        if (offerBadge != null) { offerBadge.SetActive(priceOfferIsActive); }
        if (specialOfferLabel != null) { specialOfferLabel.SetActive(priceOfferIsActive); }
        if (tfSpecialOfferBadge != null) {
            tfSpecialOfferBadge.gameObject.SetActive(priceOfferIsActive);
            tfSpecialOfferBadge.text = LocalizationManager.Instance.GetLocaleString("promo_label_special_offer");
        }
        if (tfOfferTitle != null) {
            tfOfferTitle.gameObject.SetActive(priceOfferIsActive);
            tfOfferTitle.text = "-" + LocalizationManager.Instance.GetLocaleString("promo_official_kits_sale_percentage");
        }
        if (tfOfferPrevPrice != null) {
            tfOfferPrevPrice.gameObject.SetActive(priceOfferIsActive);
            tfOfferPrevPrice.text = SoccerInApps.Instance.GetPriceString(internalData.purchaseId);
        }
        if (tfOfferTimerLabel != null) {
            tfOfferTimerLabel.gameObject.SetActive(priceOfferIsActive);
            tfOfferTimerLabel.text = LocalizationManager.Instance.GetLocaleString("promo_timeleft");
        }

        SetupDiscountOfferTimer();
    }

    /// <summary>
    /// Captures the promo's remaining seconds, found through the replacement cause of the kit's
    /// product, together with the current realtime; UpdateOfferTimer subtracts the realtime elapsed
    /// since then.
    /// </summary>
    private void SetupDiscountOfferTimer() {
        bool priceOfferIsActive = PriceOfferIsActive;
        if (tfOfferTimer != null) { tfOfferTimer.gameObject.SetActive(priceOfferIsActive); }
        if (!priceOfferIsActive)
            return;

        string replacementCause = SoccerStoreChanges.Instance.GetReplacementCause(internalData.purchaseId);
        double badgeRemainingTimeForPromo = SoccerPromotions.Instance.GetBadgeRemainingTimeForPromo(replacementCause);

        offerTimeAtSetup = PluginsUtils.GetNativeRealtimeSinceStartup();
        offerRemainigTimeAtSetup = badgeRemainingTimeForPromo;
        offerLastUpdateTime = -1;
        if (tfOfferTimer != null) { tfOfferTimer.text = string.Empty; }
    }

    private void UpdateOfferTimer() {
        bool priceOfferIsActive = PriceOfferIsActive;

        if (tfOfferTimerLabel)
            tfOfferTimerLabel.gameObject.SetActive(priceOfferIsActive);
        if (tfOfferTimer != null) { tfOfferTimer.gameObject.SetActive(priceOfferIsActive); }
        if (!priceOfferIsActive)
            return;

        // Refreshes at most about twice a second. Example: 3600 s remaining at setup and 90.4 s
        // elapsed gives 3509.6, truncated to 3509 s for the TimeSpan.
        if ((TimeManager.time - offerLastUpdateTime) > 0.5f) {
            offerLastUpdateTime = TimeManager.time;
            double addedRemainingTime = (PluginsUtils.GetNativeRealtimeSinceStartup() - offerTimeAtSetup);
            double remainingTime = offerRemainigTimeAtSetup - addedRemainingTime;
            string timeString = string.Empty;

            // A negative result, or one too large for an int, leaves the timer text empty.
            if (remainingTime >= 0 && remainingTime < int.MaxValue) {
                System.TimeSpan timeSpan = new System.TimeSpan(0, 0, (int)remainingTime);
                timeString = GameManager.Instance.GetTimeString(timeSpan, true);
            }
            if (tfOfferTimer != null) { tfOfferTimer.text = timeString; }
        }
    }

    /// <summary>
    /// Returns the store's replacement product for the kit when there is one, otherwise the kit's
    /// own purchase id.
    /// </summary>
    string GetPurchaseId() {
        string replacement = SoccerStoreChanges.Instance.GetReplacementForProduct(internalData.purchaseId);
        if (string.IsNullOrEmpty(replacement)) { return internalData.purchaseId; } else { return replacement; }
    }

    /// <summary>
    /// Message mode: drops any banner and hides every kit element except the string panel.
    /// </summary>
    void SetString(string stringId) {
        if (thisBanner != null) {
            container.DetachChildren();
            thisBanner = null;
        }
        specialOfferLabel.SetActive(false);
        newLabelGo.SetActive(false);
        loadingGo.SetActive(false);
        buttonGo.gameObject.SetActive(false);

        stringPanel.gameObject.SetActive(true);
        tfStringText.text = LocalizationManager.Instance.GetLocaleString(stringId);
    }

    /// <summary>
    /// Polls at the end of each frame until any item of the kit is owned, then flags the exult
    /// animation and re-sets the banner, buttons and discount visuals. It keeps running until
    /// ownership appears or it is stopped by OnShowPage, another buy press or OnDestroy.
    /// </summary>
    IEnumerator WaitForPurchaseCoroutine() {
        bool kitOwned = false;
        while (!kitOwned) {
            yield return new WaitForEndOfFrame();
            List<CustomizationItemData> officialKitItems = Manager<CharacterCustomizationManager>.Get().GetCustomizationItemsOfOfficialKit(internalData.hash);

            if (officialKitItems != null) {
                for (int i = 0; i < officialKitItems.Count; i++) {
                    if (PlayerData.Instance.OwnProduct(officialKitItems[i].id)) {
                        kitOwned = true;
                        OfficialKitsManager.AnimateExultForOfficialKit = true;
                        break;
                    }
                }
            }
        }
        waitForPurchaseCoroutine = null;
        if (thisBanner != null) {
            if (internalData != null) {
                thisBanner.GetComponent<UIOfficialKitBanner>().SetupBanner(internalData);
            }
        }
        UpdatePageButtons();
        SetupDiscountGfx();
    }

    public void Signal_OnBtBuyRelease() {
        // Ignored without valid input, network, while the shop page exits, or in message mode.
        if (!UIRoot.IsInputValid) return;
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            GameManager.Instance.OnNetworkNotReachable();
            return;
        }
        else if (UIShopScrollerPage.exiting) {
            return;
        }
        if (internalData == null) {
            return;
        }

        GameAudioManager.Instance.PlaySound("click", false);
        SoccerInApps.Instance.PurchaseProduct(GetPurchaseId());

        // Only one purchase wait runs at a time; a second press restarts it.
        if (waitForPurchaseCoroutine != null) {
            StopCoroutine(waitForPurchaseCoroutine);
        }
        waitForPurchaseCoroutine = StartCoroutine(WaitForPurchaseCoroutine());
    }

    public void Signal_OnBtSetEquipmentRelease() {
        if (!UIRoot.IsInputValid) return;
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            GameManager.Instance.OnNetworkNotReachable();
            return;
        }
        else if (UIShopScrollerPage.exiting) {
            return;
        }
        if (internalData == null) {
            return;
        }
        Debug.Log("Acquiring Official Kit " + internalData.name);
        GameAudioManager.Instance.PlaySound("click", false);


        // The kit's first item decides the toggle: if it is equipped as shorts or jersey, the
        // press unequips the whole kit, otherwise it equips it.
        CustomizationItemData firstItem = Manager<CharacterCustomizationManager>.Get().GetCustomizationItemsOfOfficialKit(internalData.hash)[0];
        PlayerCustomizationDataManager cdh = Manager<soccer.PlayerCustomizationDataManager>.Get();
        bool isEquipment = (firstItem != null) && (cdh.IsEquipped(CustomizationCategory.Shorts, firstItem.id) || cdh.IsEquipped(CustomizationCategory.Jersey, firstItem.id));

        if (isEquipment) {
            UnequipItems();
        }
        else {
            EquipItems();
        }

        UpdatePageButtons();
    }

    void EquipItems() {
        List<CustomizationItemData> items = Manager<CharacterCustomizationManager>.Get().GetCustomizationItemsOfOfficialKit(internalData.hash);

        for (int i = 0; i < items.Count; i++) {
            CustomizationItemData ci = Manager<CharacterCustomizationManager>.Get().GetCustomizationItem(items[i].id);
            if (ci != null) {
                // Goalkeeper-only items go in the Shorts category and all others in Jersey; after
                // the loop the customization is sent to the server once.
                if (ci.availableForCharacters == CharacterFilterFlag.Goalkeeper) {
                    Manager<PlayerCustomizationDataManager>.Get().Equip(CustomizationCategory.Shorts, items[i].id);
                }
                else {
                    Manager<PlayerCustomizationDataManager>.Get().Equip(CustomizationCategory.Jersey, items[i].id);
                }
            }
        }
        Manager<soccer.PlayerCustomizationDataHolder>.Get().SendPlayerDataToServer();
    }

    void UnequipItems() {
        List<CustomizationItemData> items = Manager<CharacterCustomizationManager>.Get().GetCustomizationItemsOfOfficialKit(internalData.hash);

        for (int i = 0; i < items.Count; i++) {
            CustomizationItemData ci = Manager<CharacterCustomizationManager>.Get().GetCustomizationItem(items[i].id);
            if (ci != null) {
                // Uses the same category choice as EquipItems, so each item is removed from the
                // slot it was put in.
                if (ci.availableForCharacters == CharacterFilterFlag.Goalkeeper) {
                    Manager<PlayerCustomizationDataManager>.Get().Unequip(CustomizationCategory.Shorts, items[i].id);
                }
                else {
                    Manager<PlayerCustomizationDataManager>.Get().Unequip(CustomizationCategory.Jersey, items[i].id);
                }
            }
        }
        Manager<soccer.PlayerCustomizationDataHolder>.Get().SendPlayerDataToServer();
    }

    /// <summary>
    /// The kit counts as owned if the player owns any item listed in itemIds; the buy and equip
    /// buttons are then shown exclusively.
    /// </summary>
    void UpdatePageButtons() {
        bool owned = false;
        List<CustomizationItemData> items = new List<CustomizationItemData>();

        for (int i = 0; i < internalData.itemIds.Length; i++) {
            items.Add(Manager<CharacterCustomizationManager>.Get().GetCustomizationItem(internalData.itemIds[i]));
        }

        for (int i = 0; i < items.Count; i++) {
            if (PlayerData.Instance.OwnProduct(items[i].id)) {
                owned = true;
                break;
            }
        }

        btBuyGo.SetActive(!owned);
        btEquipGo.SetActive(owned);

        if (owned) {
            bool exults = false;
            items = Manager<CharacterCustomizationManager>.Get().GetCustomizationItemsOfOfficialKit(internalData.hash);

            // Ownership can be known before the kit's items are available; then equip stays hidden
            // and a purchase wait is started, which refreshes the buttons once they are available.
            exults = (items != null) && (items.Count > 0);


            if (!exults) {
                btEquipGo.gameObject.SetActive(false);

                if (waitForPurchaseCoroutine != null) {
                    StopCoroutine(waitForPurchaseCoroutine);
                }
                waitForPurchaseCoroutine = StartCoroutine(WaitForPurchaseCoroutine());
            }
            else {
                CustomizationItemData firstItem = items[0];
                PlayerCustomizationDataManager cdh = Manager<soccer.PlayerCustomizationDataManager>.Get();
                // The equip label shows "equipped" when the first kit item is equipped as shorts
                // or jersey, otherwise "equip".
                bool isEquipment = (firstItem != null) && (cdh.IsEquipped(CustomizationCategory.Shorts, firstItem.id) || cdh.IsEquipped(CustomizationCategory.Jersey, firstItem.id));

                if (isEquipment) {
                    tfEquipButtonLabel.text = LocalizationManager.Instance.GetLocaleString("items_equipped");
                }
                else {
                    tfEquipButtonLabel.text = LocalizationManager.Instance.GetLocaleString("menu_equip");
                }
            }
        }
        else {
            Button btEquip = btBuyGo.GetComponent<Button>();
            // The buy button is interactable only when the store reports the current product as
            // available.
            btEquip.interactable = SoccerInApps.Instance.IsProductAvailable(GetPurchaseId());
        }
    }

    private void Update() {
        if (internalData != null) {
            if (thisBanner == null) {
                SetBanner();
            }
        }

        // Runs every frame in both modes; in message mode PriceOfferIsActive is false, so it only
        // hides the timer texts.
        UpdateOfferTimer();
    }

    void OnDisable() {
        // Hides the "new" label whenever the page is disabled; SetBanner decides again whether to
        // show it.
        newLabelGo.SetActive(false);
    }

    public override void OnDestroy() {
        if (waitForPurchaseCoroutine != null) {
            StopCoroutine(waitForPurchaseCoroutine);
        }

        if (SoccerStoreChanges.Instance != null) {
            SoccerStoreChanges.Instance.RemoveListener(this);
        }
    }

    #region StoreChangesManager.StoreChangesListener implementation
    /// <summary>
    /// On store changes, the price and discount visuals are rebuilt, since the replacement product
    /// and its offer may have changed.
    /// </summary>
    void StoreChangesManager.StoreChangesListener.OnStoreChangesRefresh() {
        if (internalData != null) {
            if (tfPrice != null) {
                tfPrice.text = SoccerInApps.Instance.GetPriceString(GetPurchaseId());
            }
            SetupDiscountGfx();
        }
    }
    #endregion
}
