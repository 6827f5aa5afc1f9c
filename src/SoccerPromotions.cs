/*
 * Specializes PromoSystemManager for the game: it gives the base class one configuration per promo
 * system, creates the game's containers and bundle downloader, and reacts to its lifecycle hooks.
 * Activation, deactivation, reset and purchase events are passed on to the tier promotions,
 * SoccerPom, the small badge state manager, the store replacements and the registered shop
 * section. It also owns the shop carousel of big badges, which is created when initialization
 * begins and advanced on every container update, plus registries of panels and buttons by offer
 * id. A/B test assignments are copied into every container.
 */
using System;
using System.Collections.Generic;
using CyveNix;
using CyveNix.Carousel;
using soccer;
using UnityEngine;

public class SoccerPromotions : PromoSystemManager
{
    //-----------------------------------

    private Carousel carousel_shop;

    private SoccerPromoBundlesInstantiation_Pom pomBundlesInstantiation;
    private UIShopOfferSection shopSection;
    private PromoExtraData promoExtraData = new PromoExtraData();
    /// <summary>
    /// Registered controllers are kept here; IsPromoBadgeControllerEnabled only reports whether a
    /// controller has been registered.
    /// </summary>
    private List<UIPromoBadgeController> promoBadgeControllerList = new List<UIPromoBadgeController>();

    /// <summary>
    /// The base class's promoId is used directly as the key here, so a panel must be registered
    /// under that id to be shown or closed.
    /// </summary>
    private Dictionary<string, McPromoPanelInterface> promoPanelsByOfferID = new Dictionary<string, McPromoPanelInterface>();
    private Dictionary<string, List<McPromoBtnInterface>> promoBtnsByOfferID = new Dictionary<string, List<McPromoBtnInterface>>();

    
    //-----------------------------------

    public static SoccerPromotions Instance
    {
        // This is an explicit cast, so it yields null when no instance exists and throws if the
        // stored instance is not a SoccerPromotions.
        get { return (SoccerPromotions)instance; }
    }

    public PromoExtraData PromoExtraData
    {
        get { return promoExtraData; }
    }

    public void SetPomBundlesInstantiation(SoccerPromoBundlesInstantiation_Pom pomBundlesInstantiation)
    {
        this.pomBundlesInstantiation = pomBundlesInstantiation;
    }

    /// <summary>
    /// Returns null until SetPomBundlesInstantiation has supplied a source.
    /// </summary>
    public GameObject GetPomPrefab(string promoId)
    {
        if (pomBundlesInstantiation != null)
        {
            return pomBundlesInstantiation.GetPrefab(promoId);
        }
        
        return null;
    }

    public Carousel GetCarousel_Shop()
    {
        return carousel_shop;
    }

    public void OnPromoBundleDownloaded(McPromoBundle bundle)
    {
        // Listeners are told in a fixed order: tier promotions, then SoccerPom, then the bundle
        // downloader, each skipped when absent.
        if (bundle == null)
        {
            return;
        }

        if (SoccerTierPromotions.Instance != null)
        {
            SoccerTierPromotions.Instance.OnPromoBundleDownloaded(bundle.AssetID);
        }

        if (SoccerPom.Instance != null)
        {
            SoccerPom.Instance.OnPromoBundleDownloaded(bundle.AssetID);
        }

        if (bundlesDownloader != null)
        {
            bundlesDownloader.OnBundleDownloaded(bundle.AssetID, bundle);
        }
    }

    public bool IsBundleAvailable(string promoId)
    {
        // Convert the given promoId to the respective bundleID
        string bundleId = GetBundleIdForPromo(promoId);

        // Validate the bundle ID and the promotion bundles downloader object
        if (string.IsNullOrEmpty(bundleId) || bundlesDownloader == null)
        {
            return false;
        }

        // Check if the bundle has been downloaded
        return bundlesDownloader.IsBundleAvailable(bundleId);
    }

    public void OnAbTestData(List<abtest_registration> abtests)
    {
        // Every container gets the same assignments after its old ones are cleared, so an empty
        // list removes all A/B assignments.
        foreach (var container in containers)
        {
            container.Value.ClearAbTests();
            foreach (var act in abtests)
            {
                container.Value.AddAbTest(act.test_id, act.test_group);
            }
        }
    }

    // AB test assignments (Key = testId, Value = testGroup)
    public void OnAbTestData(Dictionary<string, string> abtests)
    {
        // Unlike the list overload, a null or empty map leaves the existing assignments in place.
        if ((abtests == null) || (abtests.Count <= 0) || (containers == null) || (containers.Count <= 0))
        {
            return;
        }

        foreach (var container in containers)
        {
            container.Value.ClearAbTests();
            foreach (var act in abtests)
            {
                container.Value.AddAbTest(act.Key, act.Value);
            }
        }
    }

    internal void TriggerAbTestEvents()
    {
        // Nothing is triggered while the server connection is down.
        if (!ServerConnection.Instance.IsConnected())
        {
            return;
        }

        foreach (var container in containers)
        {
            container.Value.TriggerAbTestEvents();
        }
    }

    protected override List<RawConfigurationData> GetConfigurations()
    {
        List<RawConfigurationData> configurations = new List<RawConfigurationData>();

        // One raw configuration is built per promo system entry, keyed by its id and holding its
        // latest data string.
        foreach (KeyValuePair<string, ConfigurationManager.PromoSystemData> data in ConfigurationManager.Instance.GetMcPromoSystemData())
        {
            configurations.Add(new RawConfigurationData(data.Key, data.Value.LatestDataString));
        }

        return configurations;
    }

    protected override PromoBundlesDownloader CreateBundlesDownloader()
    {
        return new SoccerPromoBundlesDownloader();
    }

    protected override void OnInitializationBegin()
    {
        // The methods that use carousel_shop rely on this having run; only GetCountOfVisiblePromos
        // checks it for null.
        carousel_shop = new Carousel();
    }

    protected override void OnInitializationEnd()
    {
        SoccerTierPromotions tierPromotions = SoccerTierPromotions.Instance;
        if (tierPromotions != null)
        {
            tierPromotions.OnPromoSystemInitialized();
        }
    }

    protected override PromoSystemContainer CreatePromoSystemContainer(RawConfigurationData configuration)
    {
        return new SoccerPromoSystemContainer(configuration, this, bundlesDownloader);
    }

    protected override void OnContainersResetBegin()
    {
        SoccerTierPromotions tierPromotions = SoccerTierPromotions.Instance;
        if (tierPromotions != null)
        {
            tierPromotions.OnPromoSystemReset();
        }

        if (SoccerPom.Instance != null)
        {
            SoccerPom.Instance.OnPromoSystemReset();
        }

        UIPromoSmallBadgeStateManager promoSmallBadgeStateManager = UIPromoSmallBadgeStateManager.Instance;
        if (promoSmallBadgeStateManager != null)
        {
            promoSmallBadgeStateManager.OnPromoSystemReset();
        }
    }

    protected override void OnContainersResetDone()
    {
        // Carousel items are dropped after the containers reset, so badges from before the reset
        // do not remain.
        carousel_shop.Reset();
    }

    protected override void OnContainersRestartDone()
    {
        var abTestsData = SoccerABTests.Instance;
        if (abTestsData != null)
        {
            // A/B assignments are pushed into the restarted containers before the events fire, so
            // the events see them.
            OnAbTestData(abTestsData.GetCurrentAbTests());
        }

        TriggerAbTestEvents();
    }

    protected override void OnContainersUpdated()
    {
        // Advances the carousel timers by the frame's delta on each container update.
        carousel_shop.Update(Time.deltaTime);
    }

    protected override void OnPromoActivated(string promoSystemId, string promoId)
    {
        // Store replacements are refreshed first on both activation and deactivation; activation
        // then notifies tier promotions and SoccerPom without a null check.
        SoccerStoreChanges.Instance.RefreshReplacements();

        SoccerTierPromotions.Instance.OnPromoActivated(promoId);

        SoccerPom.Instance.OnPromoActivated(promoSystemId, promoId);

        if (UIPromoSmallBadgeStateManager.Instance != null)
        {
            UIPromoSmallBadgeStateManager.Instance.OnPromoActivation(promoId);
        }
    }

    protected override void OnPromoDeactivated(string promoSystemId, string promoId)
    {
        SoccerStoreChanges.Instance.RefreshReplacements();

        // Deactivation removes the big badge from the carousel and starts the exit of a registered
        // panel, which ignores it if it is already closing.
        carousel_shop.RemoveItem(promoId);

        if (promoPanelsByOfferID.ContainsKey(promoId))
        {
            promoPanelsByOfferID[promoId].OnOfferDeactivated();
        }

        SoccerPom.Instance.OnPromoDeactivated(promoSystemId, promoId);

        if (UIPromoSmallBadgeStateManager.Instance != null)
        {
            UIPromoSmallBadgeStateManager.Instance.OnPromoDeactivation(promoId);
        }

    }

    protected override bool CanShowPromoPanel(string promoId)
    {
        // A panel can be shown only after one has been registered for the promo through
        // AddPromoPanel.
        return promoPanelsByOfferID.ContainsKey(promoId);
    }

    protected override void TriggerPromoPanel(string promoId)
    {
        if (promoPanelsByOfferID.ContainsKey(promoId))
        {
            promoPanelsByOfferID[promoId].OnShow();
        }
    }

    protected override void HandlePurchaseFinished(string productId, bool success)
    {
        if (shopSection != null)
        {
            shopSection.OnPurchaseFinished(productId, success);
        }

        // The shop section hears about every purchase result, SoccerPom only about successful
        // ones.
        if (success)
        {
            SoccerPom.Instance.OnPurchaseFinished(productId);
        }
    }

    public void RegisterShopOfferSection(UIShopOfferSection shopSection)
    {
        this.shopSection = shopSection;
    }

    public void UnregisterShopOfferSection()
    {
        shopSection = null;
    }

    /// <summary>
    /// The ShopBadge_ methods do nothing unless a shop section is registered.
    /// </summary>
    public void ShopBadge_ShowBadge(string offerId, bool advanceForward)
    {
        if (shopSection != null)
        {
            shopSection.ShowBadge(offerId, advanceForward);
        }
    }

    public void ShopBadge_TriggerBadgeExitAnimation(string offerId, bool advanceForward)
    {
        if (shopSection != null)
        {
            shopSection.TriggerBadgeExitAnimation(offerId, advanceForward);
        }
    }

    public void ShopBadge_HideBadge(string offerId)
    {
        if (shopSection != null)
        {
            shopSection.HideBadge(offerId);
        }
    }

    public void ResetCarouselItemTimer()
    {
        // These act only on the carousel's current item and do nothing when there is none.
        if (carousel_shop.CurrentItem != null)
        {
            carousel_shop.CurrentItem.ResetLogic();
        }
    }

    public void PauseCarouselItemTimer()
    {
        if (carousel_shop.CurrentItem != null)
        {
            carousel_shop.CurrentItem.PauseLogic();
        }
    }

    public void ResumeCarouselItemTimer()
    {
        if (carousel_shop.CurrentItem != null)
        {
            carousel_shop.CurrentItem.ResumeLogic();
        }
    }

    public List<UIPromoBadgeController> GetPromoBadgeControllerList()
    {
        return promoBadgeControllerList;
    }

    public void RegisterPromoBadgeController(UIPromoBadgeController promoBadgeController)
    {
        promoBadgeControllerList.Add(promoBadgeController);
    }

    public bool IsPromoBadgeControllerEnabled(UIPromoBadgeController promoBadgeController)
    {
        return promoBadgeControllerList.Contains(promoBadgeController);
    }

    public void OnEnteringShop()
    {
        SoccerTierPromotions.Instance.OnShopEnter();

        SoccerPom.Instance.OnShopEnter();
    }

    public void OnExitingShop()
    {
        SoccerPom.Instance.OnShopExit();
    }
    
    public void OnLeavingShop()
    {
    }

    public void AddPromoPanel(string offerId, McPromoPanelInterface promoPanel)
    {
        // One panel per offer: a second registration replaces the first without unloading it.
        if (!promoPanelsByOfferID.ContainsKey(offerId))
        {
            promoPanelsByOfferID.Add(offerId, promoPanel);
        }
        else
        {
            promoPanelsByOfferID[offerId] = promoPanel;
        }
    }

    public void UnloadPromoPanel(string offerId)
    {
        if (promoPanelsByOfferID.ContainsKey(offerId))
        {
            // In McPromoPanel, OnUnloadBundle destroys the GameObject immediately; the entry is
            // then removed.
            promoPanelsByOfferID[offerId].OnUnloadBundle();
            promoPanelsByOfferID[offerId] = null;
            promoPanelsByOfferID.Remove(offerId);
        }
    }

    public void UnloadAllPromoPanel()
    {
        foreach (KeyValuePair<string, McPromoPanelInterface> item in promoPanelsByOfferID)
        {
            // Null entries are skipped, and the map is emptied afterwards either way.
            if (item.Value != null)
            {
                item.Value.OnUnloadBundle();

            }
        }

        promoPanelsByOfferID.Clear();
    }

    public void AddPromoButton(string offerId, McPromoBtnInterface promoButton)
    {
        // Buttons accumulate in a list per offer and are not checked for duplicates.
        if (!promoBtnsByOfferID.ContainsKey(offerId))
        {
            promoBtnsByOfferID.Add(offerId, new List<McPromoBtnInterface>());
        }

        promoBtnsByOfferID[offerId].Add(promoButton);
    }

    public void UnloadPromoButton(string offerId)
    {
        if (promoBtnsByOfferID.ContainsKey(offerId))
        {
            // Every button of the offer is unloaded before the offer's entry is removed.
            int btnCount = promoBtnsByOfferID[offerId].Count;
            for (int i = 0; i < btnCount; i++)
            {
                promoBtnsByOfferID[offerId][i].OnUnloadBundle();
                promoBtnsByOfferID[offerId][i] = null;
            }

            promoBtnsByOfferID.Remove(offerId);
        }
    }

    internal void CreateCarouselItemForBadge(string promoSytstemId, string promoId, GameObject bigBadgePrefab, GameObject gfxPrefab)
    {
        int priority = 0;
        float cooldown = 0;

        // Without a container for the system, priority and cooldown stay 0.
        if (containers.ContainsKey(promoSytstemId))
        {
            containers[promoSytstemId].GetBadgeInfo(promoId, out priority, out cooldown);
        }

        // With no big badge prefab no carousel item is made, but the small badge manager is still
        // notified.
        if (bigBadgePrefab != null)
        {
            AddItemToCarousel_Shop(promoId, priority, cooldown, bigBadgePrefab, gfxPrefab);
        }

        if (UIPromoSmallBadgeStateManager.Instance != null)
        {
            UIPromoSmallBadgeStateManager.Instance.OnPromoActivation(promoId);
        }

    }

    private void AddItemToCarousel_Shop(string promoId, int priority, float cooldown, GameObject bigBadgePrefab, GameObject gfxPrefab)
    {
        CarouselItem item = new SoccerPromoCarouselItem_Shop(promoId, priority, cooldown, carousel_shop, bigBadgePrefab, gfxPrefab);
        // The carousel is registered as the item's deactivation listener before the item is added
        // to it.
        item.SetDeactivationListener(carousel_shop);

        carousel_shop.AddItem(item);
        carousel_shop.Refresh();

        if (shopSection != null)
        {
            // An open shop section rebuilds its navigation to include the new badge.
            shopSection.RefreshSectionNavigationItems();
        }
    }

    public int GetCountOfVisiblePromos()
    {
        // Counts distinct promo ids from the carousel's presentable items, the active store
        // replacements and the active SoccerPom promo: carousel {A, B}, replacements {B, C} and
        // SoccerPom A give 3.
        List<string> promosIdList = new List<string>();

        if (carousel_shop != null)
        {
            List<CarouselItem> items = carousel_shop.GetPresentableItems();
            foreach (CarouselItem item in items)
            {
                promosIdList.Add(item.ItemId);
            }
        }

        Dictionary<string, Dictionary<string, string>> promoReplacementsFromPromotions = GetActiveStoreReplacementsByPromoId();
        foreach (KeyValuePair<string, Dictionary<string, string>> pair in promoReplacementsFromPromotions)
        {
            if (!promosIdList.Contains(pair.Key))
            {
                promosIdList.Add(pair.Key);
            }
        }

        if ((SoccerPom.Instance != null) && (SoccerPom.Instance.ExistsActivePromo))
        {
            string promoId = SoccerPom.Instance.GetActivePromoId();
            if (!promosIdList.Contains(promoId))
            {
                promosIdList.Add(promoId);
            }
        }

        return promosIdList.Count;
    }
}
