/*
 * Handles in-app purchases for the soccer game on top of InAppManager. It supplies the store, the
 * purchase flow and the validator, starts loading products once both configuration data and a
 * server session are available, and turns purchase results into wallet, inventory, promotion and
 * UI updates. Product loads run one at a time: a request that arrives while a load is running sets
 * a flag and is replayed once when that load succeeds or fails, and resuming the app retries until
 * one load has succeeded. Each finished purchase goes through OnPurchaseResult, which fires
 * promotion events, applies validated successes (fake purchases locally, real ones from updates
 * stored on the purchase), notifies the promotion system and shows feedback. Pack purchases that
 * grant customization items wait for their asset bundles through the nested listener, whose
 * callback re-enters FinalizePackPurchase with the saved arguments.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using JalneLio;

/// <summary>
/// Soccer specific InAppManager
/// </summary>
public class SoccerInApps : InAppManager {

    /// <summary>
    /// Shows and hides the processing, success, failure and restore messages; one helper per
    /// manager, shared by every purchase path below.
    /// </summary>
    private SoccerInApps_Utils.SoccerInAppsUiHelper uiHelper = new SoccerInApps_Utils.SoccerInAppsUiHelper();

	/// <summary>
	/// Receivers notified after each successful product load; AddListener keeps duplicates out. A
	/// listener must not add or remove listeners from inside its RefreshPrices callback, because
	/// RefreshPrices walks this list with foreach and the enumerator throws if the list changes.
	/// </summary>
	List<SoccerInAppsPricesRefreshListener> activeListeners = new List<SoccerInAppsPricesRefreshListener>();

    /// <summary>
    /// Listener for a pack purchase that is waiting on customization downloads. Only one is kept,
    /// and FinalizePackPurchase detaches the previous one before it creates a new one.
    /// </summary>
    AssetBundleDownloadsManagerListener assetBundleDownloadsManagerListener;

    #region Account specific attributes

    /// <summary>
    /// Returns the base singleton cast to this type. It is null if none has been set, and the cast
    /// throws InvalidCastException if the stored instance is a different InAppManager subclass.
    /// </summary>
    public static new SoccerInApps Instance
    {
        get { return (SoccerInApps)InAppManager.instance; }
    }

    #endregion

	#region MYSTERY_IN_AS replacements

	/// <summary>
	/// Prefixes of header-less product ids. The numbered cash and coins packs add a shop slot
	/// number, so GetShopProductId and GetShopIndex rely on that number being the last
	/// underscore-separated part.
	/// </summary>
	const string coins_header = "coins_pack_";
	const string cash_header = "cash_pack_";
	const string spin_header = "roulette_spin_";
	const string promo_pack_header = "promo_pack_";
	const string endless_match = "endlessmatch";
	const string endless_match_nc = "endlessmatch_nc";
	/// <summary>
	/// Highest numeric suffix of a cash or coins pack. Shop slots and suffixes run in opposite
	/// directions, slot = MAX_SHOP_INDEX - suffix, so slot 0 is pack 5 and slot 5 is pack 0.
	/// </summary>
	const int MAX_SHOP_INDEX = 5;

	/// <summary>
	/// Header placed before product ids for the store: the application bundle identifier followed
	/// by a dot.
	/// </summary>
	protected override string ProductIdHeader
	{
		get { return PluginsUtils.GetBundleIdentifier() + "."; }
	}

    /// <summary>
    /// Set at the end of Awake; OnApplicationPause ignores resumes that arrive before
    /// initialization has run.
    /// </summary>
    bool awakeWasCalled = false;

    /// <summary>
    /// Merges load requests made while a load is running: any number of them become a single
    /// reload, which EvaluateEnqueuedLoadProductsCall performs when the running load succeeds or
    /// fails.
    /// </summary>
    bool enqueueNewLoadProductsCall = false;

    /// <summary>
    /// Set only in OnProductsLoaded and never on the error path, so resuming the app keeps retrying
    /// the load until one succeeds.
    /// </summary>
    bool productsHaveBeenLoadedOnce = false;

    /// <summary>
    /// Together with serverConnected this gates the first load: LoadStore runs only once both flags
    /// are true. Neither flag is ever cleared, so afterwards every further config parse or session
    /// state starts another load.
    /// </summary>
    bool dataParsed = false;

    bool serverConnected = false;

    /// <summary>
    /// Set true after a validated successful purchase; otherwise it changes only through
    /// SetIsPurchaserFlag.
    /// </summary>
    bool userIsPurchaser = false;

    public bool UserIsPurchaser
    {
        get { return userIsPurchaser; }
    }

    /// <summary>
    /// Purchase flow component created in SetupPurchaseFlow. PurchaseIsInProgress dereferences it,
    /// so that property works only after SetupPurchaseFlow has run.
    /// </summary>
    JalneLio.PurchaseFlow.AbstractPurchaseFlow flow;

    public bool PurchaseIsInProgress
    {
        get { return flow.PurchaseIsInProgress; }
    }

	#endregion

    #region Account specific methods

    /// <summary>
    /// Builds the store implementation through its factory, bound to this manager's GameObject.
    /// </summary>
    protected override JalneLio.Store.StoreImplementation SetupStore()
    {
        JalneLio.Store.Factories.Mit_StoreImplementationFactory factory = new JalneLio.Store.Factories.Mit_StoreImplementationFactory();
        return factory.CreateImplementation(gameObject);
    }

    protected override JalneLio.PurchaseFlow.AbstractPurchaseFlow SetupPurchaseFlow()
    {
        // Adds the flow as a component on this GameObject and keeps a reference for
        // PurchaseIsInProgress. A second call would add another component and replace the
        // reference.
        flow = gameObject.AddComponent<JalneLio.PurchaseFlow.Implementations.MultiplayerFlow>();

        return flow;
    }

    /// <summary>
    /// Builds the validator through its factory, attached to this same GameObject.
    /// </summary>
    protected override JalneLio.Validation.ValidatorImplementation SetupValidator()
    {
        JalneLio.Store.Factories.SoccerInAppsValidatiorFactory factory = new JalneLio.Store.Factories.SoccerInAppsValidatiorFactory();
        return factory.CreateValidator(gameObject);
    }

    /// <summary>
    /// Builds the fake catalog handed to the base class. The header constants expand to cash_pack_0
    /// through cash_pack_5, coins_pack_0 through coins_pack_5 and roulette_spin_0, the same ids the
    /// shop and spin helpers produce. The other entries are literal ids, each with a display price,
    /// a currency code and a numeric price.
    /// </summary>
    protected override List<JalneLio.Utils.InAppProduct> GetTestProducts()
    {
        List<JalneLio.Utils.InAppProduct> products = new List<JalneLio.Utils.InAppProduct>();

        // String concatenation turns the int into the suffix: cash_header + 3 gives cash_pack_3,
        // which GetShopIndex maps to shop slot 2.
        products.Add(SoccerInApps.CreateTestProduct(cash_header + 0, "1.99 M$", "USD", 1.99));
        products.Add(SoccerInApps.CreateTestProduct(cash_header + 1, "4.99 M$", "USD", 4.99));
        products.Add(SoccerInApps.CreateTestProduct(cash_header + 2, "9.99 M$", "USD", 9.99));
        products.Add(SoccerInApps.CreateTestProduct(cash_header + 3, "19.99 M$", "USD", 19.99));
        products.Add(SoccerInApps.CreateTestProduct(cash_header + 4, "49.99 M$", "USD", 49.99));
        products.Add(SoccerInApps.CreateTestProduct(cash_header + 5, "99.99 M$", "USD", 99.99));

        products.Add(SoccerInApps.CreateTestProduct(coins_header + 0, "1.99 M$", "USD", 1.99));
        products.Add(SoccerInApps.CreateTestProduct(coins_header + 1, "4.99 M$", "USD", 4.99));
        products.Add(SoccerInApps.CreateTestProduct(coins_header + 2, "9.99 M$", "USD", 9.99));
        products.Add(SoccerInApps.CreateTestProduct(coins_header + 3, "19.99 M$", "USD", 19.99));
        products.Add(SoccerInApps.CreateTestProduct(coins_header + 4, "49.99 M$", "USD", 49.99));
        products.Add(SoccerInApps.CreateTestProduct(coins_header + 5, "99.99 M$", "USD", 99.99));

        products.Add(SoccerInApps.CreateTestProduct(spin_header + 0, "1.99 M$", "USD", 1.99));

        products.Add(SoccerInApps.CreateTestProduct(endless_match, "0.99 M$", "USD", 1.99));
        products.Add(SoccerInApps.CreateTestProduct(endless_match_nc, "2.99 M$", "USD", 2.99));

        products.Add(SoccerInApps.CreateTestProduct("promo_pack_0", "4.99 M$", "USD", 4.99));
        products.Add(SoccerInApps.CreateTestProduct("promo_pack_1", "2.99 M$", "USD", 2.99));
        products.Add(SoccerInApps.CreateTestProduct("promo_pack_2", "9.99 M$", "USD", 9.99));
        products.Add(SoccerInApps.CreateTestProduct("promo_pack_3", "4.99 M$", "USD", 4.99));
        products.Add(SoccerInApps.CreateTestProduct("promo_pack_4", "4.99 M$", "USD", 4.99));
        products.Add(SoccerInApps.CreateTestProduct("promo_pack_5", "1.99 M$", "USD", 1.99));
        products.Add(SoccerInApps.CreateTestProduct("promo_pack_6", "6.66 M$", "USD", 6.66));
        products.Add(SoccerInApps.CreateTestProduct("promo_pack_7", "7.66 M$", "USD", 6.66));
        products.Add(SoccerInApps.CreateTestProduct("promo_pack_8", "8.66 M$", "USD", 6.66));

        products.Add(SoccerInApps.CreateTestProduct("kit_barcelona_nc", "4.49 M$", "USD", 4.49));
        products.Add(SoccerInApps.CreateTestProduct("kit_schalke_nc", "4.49 M$", "USD", 4.49));
        products.Add(SoccerInApps.CreateTestProduct("kit_zenit_nc", "4.49 M$", "USD", 4.49));
        products.Add(SoccerInApps.CreateTestProduct("kit_borussia_nc", "4.49 M$", "USD", 4.49));
        products.Add(SoccerInApps.CreateTestProduct("kit_liverpoolfc_nc", "4.49 M$", "USD", 4.49));
        products.Add(SoccerInApps.CreateTestProduct("kit_realmadrid_nc", "4.49 M$", "USD", 4.49));
        products.Add(SoccerInApps.CreateTestProduct("kit_tottenham_nc", "4.49 M$", "USD", 4.49));

        products.Add(SoccerInApps.CreateTestProduct("pom_pack_0", "0.99 M$", "USD", 0.99));
        products.Add(SoccerInApps.CreateTestProduct("pom_pack_1", "4.99 M$", "USD", 4.99));
        products.Add(SoccerInApps.CreateTestProduct("pom_pack_2", "19.99 M$", "USD", 19.99));
        products.Add(SoccerInApps.CreateTestProduct("pom_pack_3", "0.99 M$", "USD", 0.99));
        products.Add(SoccerInApps.CreateTestProduct("pom_pack_4", "4.99 M$", "USD", 4.99));
        products.Add(SoccerInApps.CreateTestProduct("pom_pack_5", "19.99 M$", "USD", 19.99));
        products.Add(SoccerInApps.CreateTestProduct("pom_pack_0_geo", "0.49 M$", "USD", 0.49));
        products.Add(SoccerInApps.CreateTestProduct("pom_pack_1_geo", "2.49 M$", "USD", 2.49));
        products.Add(SoccerInApps.CreateTestProduct("pom_pack_2_geo", "9.99 M$", "USD", 9.99));

        products.Add(SoccerInApps.CreateTestProduct("kit_barcelona_nc_sale", "2.29 M$", "USD", 2.29));
        products.Add(SoccerInApps.CreateTestProduct("kit_borussia_nc_sale", "2.29 M$", "USD", 2.29));
        products.Add(SoccerInApps.CreateTestProduct("kit_liverpoolfc_nc_sale", "2.29 M$", "USD", 2.29));
        products.Add(SoccerInApps.CreateTestProduct("kit_realmadrid_nc_sale", "2.29 M$", "USD", 2.29));

        return products;
    }

    #endregion

    #region Store specific methods

    /// <summary>
    /// Runs the base initialization before marking the manager ready, so OnApplicationPause cannot
    /// start a load on a half-initialized manager.
    /// </summary>
    void Awake()
    {
        Log("Awake");
        base.Awake();
        awakeWasCalled = true;
    }

    void OnApplicationPause(bool paused)
    {
        // Only a resume (paused false) after Awake counts, and only while no load has succeeded
        // yet; later resumes do nothing.
        if (!paused && awakeWasCalled && !productsHaveBeenLoadedOnce)
        {
            // A load needs configuration to read product ids from and an online session. Otherwise
            // this resume is skipped and the next one tries again.
            if (ConfigurationManager.Instance != null && IsConnectedToServer())
            {
                Log("OnApplicationPause");
                LoadStore("OnApplicationPause");
            }
            else
            {
                Log("OnApplicationPause, missing requirements");
            }
        }
    }

    bool IsConnectedToServer()
    {
        // The short-circuit order checks each singleton for null before using it. Offline mode
        // counts as not connected even when the connection reports itself connected.
        return ServerConnection.Instance != null && ServerConnection.Instance.IsConnected()
            && PlayerData.Instance != null && !PlayerData.Instance.loginData.offlineMode;
    }

	/// <summary>
	/// Adding the same listener twice leaves a single entry, so that listener is refreshed once per
	/// load.
	/// </summary>
	public void AddListener(SoccerInAppsPricesRefreshListener listener)
	{
		Log("SoccerInApps.AddListener, listener = " + listener + ", already contains = " + activeListeners.Contains(listener) + ", activeListeners.Count = " + activeListeners.Count);
		if (!activeListeners.Contains(listener))
		{
			activeListeners.Add(listener);
		}
	}

	/// <summary>
	/// Removing a listener that is not registered returns without changes.
	/// </summary>
	public void RemoveListener(SoccerInAppsPricesRefreshListener listener)
	{
		if (!activeListeners.Contains(listener))
		{
			return;
		}
		Log("SoccerInApps.RemoveListener, listener = " + listener + ", activeListeners.Count = " + activeListeners.Count);
		activeListeners.Remove(listener);
	}

	/// <summary>
	/// Configuration side of the load gate. Whichever of this and OnSessionStateReceived arrives
	/// second starts the load; if a load is still running, LoadStore queues one more instead.
	/// </summary>
	public void OnConfigDataParsed()
	{
        Log("OnConfigDataParsed");
        dataParsed = true;

        // dataParsed was just set, so in effect this tests serverConnected.
        if(dataParsed && serverConnected)
            LoadStore("OnConfigDataParsed");
	}

    public void OnSessionStateReceived()
    {
        Log("OnSessionStateReceived");
        serverConnected = true;

        if (dataParsed && serverConnected)
            LoadStore("OnSessionStateReceived");
    }

    /// <summary>
    /// Maps a shop slot to a product id by reversing it against MAX_SHOP_INDEX: index 0 with isCash
    /// gives cash_pack_5, and index 4 without it gives coins_pack_1. Indexes outside 0..5 give
    /// suffixes outside that range, such as cash_pack_-1 for 6.
    /// </summary>
    public string GetShopProductId(int index, bool isCash)
    {
        string prodHeader = (isCash) ? cash_header : coins_header;
        string productId = prodHeader + ((MAX_SHOP_INDEX-index));

        return productId;
    }

    /// <summary>
    /// Inverse of GetShopProductId. It takes the part after the last underscore, so coins_pack_2
    /// gives 5 - 2 = 3. int.Parse throws FormatException when that part is not a number, for
    /// example for endlessmatch, whereas GetShopIndex falls back to 0.
    /// </summary>
    public int GetShopProductIndex(string productId)
    {
        string[] strAux = productId.Split('_');

        return (MAX_SHOP_INDEX - int.Parse(strAux[strAux.Length - 1]));
    }

    /// <summary>
    /// The spin product is always suffix 0, that is roulette_spin_0.
    /// </summary>
    public string GetSpinProductId()
    {
        return spin_header + 0;
    }

    public void SetIsPurchaserFlag(bool isPurchaser)
    {
        userIsPurchaser = isPurchaser;
    }
    public string GetCareerEndlessMatchesProductId()
    {
        return endless_match;
    }
    public string GetCareerEndlessMatchesUnlimitedProductId()
    {
        return endless_match_nc;
    }
    #endregion

    #region Store callback overrides

    /// <summary>
    /// Success path of a load: refresh the shop UI, push the new prices to listeners, mark a load
    /// as done, then replay any request that arrived during the load. The flag is set before the
    /// replay, so a failing replay does not make resumes retry.
    /// </summary>
    protected override void OnProductsLoaded()
    {
        Log("OnProductsLoaded");

        uiHelper.RefreshShop();

        RefreshPrices();

        productsHaveBeenLoadedOnce = true;

        EvaluateEnqueuedLoadProductsCall("OnProductsLoaded");
    }

	/// <summary>
	/// Notifies the listeners in registration order.
	/// </summary>
	void RefreshPrices()
	{
		foreach (SoccerInAppsPricesRefreshListener listener in activeListeners)
		{
			listener.RefreshPrices();
		}
	}

    /// <summary>
    /// Leaves productsHaveBeenLoadedOnce false, so a later resume may retry, but still replays a
    /// queued request.
    /// </summary>
    protected override void OnProductsLoadingError()
    {
        Log("OnProductsLoadingError");

        EvaluateEnqueuedLoadProductsCall("OnProductsLoadingError");
    }

    void EvaluateEnqueuedLoadProductsCall(string debug_caller)
    {
        // Cleared before LoadStore runs, so if LoadStore still finds a load in progress and queues
        // again, that new request is kept.
        if (enqueueNewLoadProductsCall)
        {
            enqueueNewLoadProductsCall = false;
            LoadStore("EvaluateEnqueuedLoadProductsCall, " + debug_caller);
        }
    }

    /// <summary>
    /// Loads every in-app id the configuration lists, with an empty second list, or queues a single
    /// retry while the base class reports a load in progress. ConfigurationManager.Instance is used
    /// without a null check, so callers must only get here once configuration exists.
    /// </summary>
    void LoadStore(string debug_Caller)
    {
        if (LoadProductsCallIsInProgress)
        {
            Log("LoadStore, deferring config data load, " + debug_Caller);
            enqueueNewLoadProductsCall = true;
        }
        else
            LoadProducts(ConfigurationManager.Instance.GetAllInappProductIds(), new List<string>());
    }

    /// <summary>
    /// The connection timeout stays off for the whole purchase; OnPurchaseResult or
    /// OnNativeRestoreResult turns it back on. An empty product id is treated as a restore and gets
    /// its own processing message.
    /// </summary>
    protected override void OnPurchaseBegan(JalneLio.Utils.InAppPurchase purchase)
    {
        ServerConnection.Instance.DisableConnectionTimeout();

        if (string.IsNullOrEmpty(purchase.fullProductId))
            uiHelper.ShowFeedback_ProcessingRestore();
        else
            uiHelper.ShowFeedback_Processing();
    }

    /// <summary>
    /// Order matters here. Generic promotion events fire first, the wallet and inventory change
    /// only for validated successes, then the promotion system hears the outcome, and the result
    /// popup comes last, after HideUiFeedback has removed the processing message.
    /// </summary>
    protected override void OnPurchaseResult(JalneLio.Utils.InAppPurchase purchase)
    {
        ServerConnection.Instance.EnableConnectionTimeout();

        uiHelper.HideUiFeedback();

        TriggerPromoSystemGenericPurchaseEvents(purchase);

        if (purchase.validationIsSuccessful)
        {
            // Only processed successes grant anything; aborted, failed or timed-out purchases go
            // straight to notification and feedback.
            if (purchase.result == JalneLio.Utils.InAppPurchase.Result.SUCCESS_PROCESSED ||
               purchase.result == JalneLio.Utils.InAppPurchase.Result.SUCCESS_PROCESSED_NATIVE_RESTORED)
            {
                userIsPurchaser = true;

                // Fake purchases are granted locally and store their updates on the purchase; real
                // ones apply the updates already stored there.
                if (purchase.IsFakePurchase())
                    FinalizeSuccessfulFakePurchase(purchase);
                else
                    FinalizeSuccessfulRealPurchase(purchase);
            }
        }

        NotifyPurchaseResultToPromoSystem(purchase);

        ShowPurchaseResultUiFeedback(purchase);
    }

    /// <summary>
    /// Reports validated purchases to the analytics, news feed and tier promotion singletons, each
    /// skipped when absent. Native restores skip the last two trackers.
    /// </summary>
    protected override void TrackPurchase(JalneLio.Utils.InAppPurchase purchase)
    {
        if (purchase.validationIsSuccessful)
        {
            if (SoccerAnalyticsEvents.Instance != null)
            {
                SoccerAnalyticsEvents.Instance.OnInAppPurchase(purchase);
            }

			// The bool conversion of a Unity object is false both for null and for a destroyed
			// object.
			if ((bool) SoccerNewsfeed.Instance)
			{
				SoccerNewsfeed.Instance.SetPayingUser(true);
			}

            // Price and currency are looked up by the header-less id, the same form the tier
            // promotions receive.
            string productIdHeaderLess = SoccerInApps.RemoveProductIdHeader(purchase.fullProductId);
            double localizedPrice = GetLocalizedNumericPrice(productIdHeaderLess);
            string currencyCode = GetCurrencyCode(productIdHeaderLess);

            if (SoccerTierPromotions.Instance != null)
                SoccerTierPromotions.Instance.OnInappPurchase(productIdHeaderLess);

            if (!purchase.IsNativeRestore)
            {
                if (SoccerAdjust.Instance != null)
                {
                    SoccerAdjust.Instance.ValidateAndTrackPurchase(purchase.fullProductId, purchase.payload, purchase.extraParameters);
                }

                if (SoccerFacebook.Instance != null)
                {
                    SoccerFacebook.Instance.LogPurchase((float)localizedPrice, currencyCode);
                }
            }
        }
    }

    /// <summary>
    /// Ends a native restore: turns back on the timeout that OnPurchaseBegan switched off, and
    /// replaces the processing message with a success or aborted message.
    /// </summary>
    protected override void OnNativeRestoreResult(bool success)
    {
        ServerConnection.Instance.EnableConnectionTimeout();

        uiHelper.HideUiFeedback();

        if (success)
        {
            uiHelper.ShowUiFeedback_NativeRestoreSuccess();
        }
        else
        {
            uiHelper.ShowUiFeedback_Aborted();
        }
    }

    #endregion

    #region final steps

    /// <summary>
    /// Fires promotion events for any purchase whose result is a processed success, whether or not
    /// validation succeeded. The configured purchaseType picks the set: for inapp_purchase with id
    /// abc the events are IS_PAYING_USER, IN_APP_PURCHASE and IN_APP_PURCHASE_abc, and
    /// soft_purchase gives VIRTUAL_CURRENCY_PURCHASE and VIRTUAL_CURRENCY_PURCHASE_abc. Ids with no
    /// configuration, or other types, fire nothing.
    /// </summary>
    void TriggerPromoSystemGenericPurchaseEvents(JalneLio.Utils.InAppPurchase purchase)
    {
        if (purchase == null)
        {
            return;
        }

        if (purchase.result != JalneLio.Utils.InAppPurchase.Result.SUCCESS_PROCESSED &&
            purchase.result != JalneLio.Utils.InAppPurchase.Result.SUCCESS_PROCESSED_NATIVE_RESTORED)
        {
            return;
        }

        string headerLessProductId = SoccerInApps.RemoveProductIdHeader(purchase.fullProductId);
        SoccerPromotions promotions = SoccerPromotions.Instance;
        if (promotions != null)
        {
            ProductData data = ConfigurationManager.Instance.GetProductInfo(headerLessProductId);
            if (data != null && data.purchaseType == "inapp_purchase")
            {
                promotions.TriggerPromotionEvent("IS_PAYING_USER");
                promotions.TriggerPromotionEvent("IN_APP_PURCHASE");
                promotions.TriggerPromotionEvent("IN_APP_PURCHASE_$".Replace("$", data.id));
            }
            else if (data != null && data.purchaseType == "soft_purchase")
            {
                promotions.TriggerPromotionEvent("VIRTUAL_CURRENCY_PURCHASE");
                promotions.TriggerPromotionEvent("VIRTUAL_CURRENCY_PURCHASE_$".Replace("$", data.id));
            }
        }
    }

    /// <summary>
    /// Reports the outcome under the header-less id. Processed successes report their validation
    /// result, aborted and failed report false, timeouts are not reported at all, and any other
    /// result reports true because success starts true. SoccerPromotions.Instance is used without a
    /// null check, so it must exist whenever a non-timeout result arrives.
    /// </summary>
    void NotifyPurchaseResultToPromoSystem(JalneLio.Utils.InAppPurchase purchase)
    {
        bool callResultMethod = true;
        bool success = true;
        switch (purchase.result)
        {
            case JalneLio.Utils.InAppPurchase.Result.SUCCESS_PROCESSED_NATIVE_RESTORED:
            case JalneLio.Utils.InAppPurchase.Result.SUCCESS_PROCESSED:
                success = purchase.validationIsSuccessful;
                break;
            case JalneLio.Utils.InAppPurchase.Result.ABORTED:
            case JalneLio.Utils.InAppPurchase.Result.FAILED:
                success = false;
                break;
            case JalneLio.Utils.InAppPurchase.Result.TIMEOUT:
                callResultMethod = false;
                break;
            default:
                callResultMethod = true;
                break;
        }

        if (callResultMethod)
        {
            Logger.Debug("Calling SoccerPromotions.Instance.OnPurchaseFinished. success: " + success);
            SoccerPromotions.Instance.OnPurchaseFinished(SoccerInApps.RemoveProductIdHeader(purchase.fullProductId), success);
        }
    }

    /// <summary>
    /// Grants a fake purchase on the client. Spins, packs, and anything that is neither cash nor
    /// coins go through the configuration's BuyFakeInApp, whose updates are stored on the purchase.
    /// Cash and coins change the wallet directly and send the amount to the server, which leaves
    /// the stored list empty.
    /// </summary>
    void FinalizeSuccessfulFakePurchase(JalneLio.Utils.InAppPurchase purchase)
    {
        string productId = SoccerInApps.RemoveProductIdHeader(purchase.fullProductId);
        bool isCash = ProductIsCash(productId);
        bool isCoins = ProductIsCoins(productId);
        ProductData product = ConfigurationManager.Instance.GetProductInfo(productId);
        List<soccer.user_info_update> product_updates = new List<soccer.user_info_update>();

        if (product != null)
        {
            // The |= only adds: a prefix match stays true even when the configuration disagrees.
            isCash |= ((product.purchaseType.Equals("inapp_purchase")) && (product.productType.Equals("type_cash")));
            isCoins |= ((product.purchaseType.Equals("inapp_purchase")) && (product.productType.Equals("type_coins")));
        }

        if (ProductIsSpin(productId))
        {
            // The wheel buttons are frozen before the spin is granted, but only while the wheel
            // panel is showing.
            if (UIRoot.Instance != null && UIRoot.Instance.wheelPanel.activeSelf)
                UIRoot.Instance.wheelPanel.GetComponent<UIWheelPanel>().FreezeButtons();
            product_updates = ConfigurationManager.Instance.BuyFakeInApp(productId);
        }
        else if (ProductIsPackPurchase(productId))
        {
            product_updates = ConfigurationManager.Instance.BuyFakeInApp(productId);
        }
        else if (isCoins || isCash)
        {
            soccer.user_info_update.type_enum updateType;
            ulong updatedAmount = 0;
            // Cash wins when both checks matched.
            if (isCash)
            {
                updateType = soccer.user_info_update.type_enum.ws;
                updatedAmount = PlayerData.Instance.userData.hardCurrency;
            }
            else
            {
                updateType = soccer.user_info_update.type_enum.cs;
                updatedAmount = PlayerData.Instance.userData.softCurrency;
            }

            //Mocked changed in case of fake purchase!!
            ProductData data = ConfigurationManager.Instance.GetProductInfo(productId);
            // Missing configuration ends the method before the updates parameter is stored, so in
            // this branch the purchase carries no validation_product_updates.
            if (data == null)
            {
                Logger.Error("FATAL! Store product does not match any with configuration! Returning...");
                return;
            }

            // The delta and final amount are computed locally, so UpdateUserWallet's consistency
            // check passes: with 100 cash and a pack of 50 it is called with 50 and 150 and sets
            // the balance to 150. The ulong balance is cast to int before the addition, so this
            // relies on balances fitting in an int.
            UpdateUserWallet(updateType, data.amount, (int)updatedAmount + data.amount);

            int amount = ConfigurationManager.Instance.GetProductInfo(productId).amount;
            // Sends the configured amount of the same product to the server after the local wallet
            // change.
            ServerConnection.Instance.UpdateUserInfo(updateType, amount);
        }
        else
        {
            product_updates = ConfigurationManager.Instance.BuyFakeInApp(productId);
        }

        // Stored under the same key that FinalizeSuccessfulRealPurchase reads, so both paths leave
        // the list on the purchase.
        purchase.extraParameters.AddParameter("validation_product_updates", product_updates);
    }

    /// <summary>
    /// Applies a real purchase from the list stored under validation_product_updates; without that
    /// list nothing is granted and only an error is logged. Packs go to FinalizePackPurchase.
    /// Otherwise each quantity (pq) update runs FinalizeProductUpdate for the purchased id, and
    /// every other update goes to the wallet.
    /// </summary>
    void FinalizeSuccessfulRealPurchase(JalneLio.Utils.InAppPurchase purchase)
    {
        List<soccer.user_info_update> product_updates = purchase.extraParameters.TryGetParamterValue("validation_product_updates", null) as List<soccer.user_info_update>;
        if (product_updates == null)
        {
            Logger.Error("Null product_updates, product will not be provided by the server!");
            return;
        }

        string headerLessProductId = SoccerInApps.RemoveProductIdHeader(purchase.fullProductId);

        if (ProductIsPackPurchase(headerLessProductId))
        {
            FinalizePackPurchase(headerLessProductId, product_updates, purchase.IsNativeRestore);
        }
        else
        {
            foreach (soccer.user_info_update product_update in product_updates)
            {
                // FinalizeProductUpdate takes only the purchased id; the amounts it grants come
                // from configuration, not from this update.
                if (product_update.type == soccer.user_info_update.type_enum.pq)
                {
                    FinalizeProductUpdate(headerLessProductId);
                }
                else
                {
                    UpdateUserWallet(product_update.type, product_update.delta_amount, product_update.final_amount);
                }
            }
        }
    }

    /// <summary>
    /// Entry point for fake pack purchases. They are treated as new purchases, not restores, so
    /// items are equipped and feedback is shown.
    /// </summary>
    public void OnFakePackPurchaseCompleted(string productId, List<soccer.user_info_update> product_updates)
    {
        FinalizePackPurchase(productId, product_updates, false);
    }

    void FinalizePackPurchase(string productId, List<soccer.user_info_update> product_updates, bool isNativeRestore)
    {
        //Customizable items
        //  1) Get customizable items
        //  2) if already downloaded applySucess (N == 1 path, triggers finalization)
        //  3) if NOT already downloaded
        //      3a) manage listeners
        //      3b) create and refresh listener
        //      3c) applySucess (N > 1 path, triggers finalization) ASYNC
        bool allCustomizationPresent = true;
        // Ids of every update that names a customization item, ready or not; they are used to ask
        // for the matching asset bundle packs.
        List<int> customizationItemsProductId = new List<int>();
        for (int i = 0; i < product_updates.Count; i++)
        {
            int productID = product_updates[i].product_id;
            if (Manager<CharacterCustomizationManager>.Get().IsCustomizationItem(productID))
            {
                customizationItemsProductId.Add(productID);
                // A single item that is not yet available makes the whole pack wait; a pack with
                // no customization items goes straight to granting.
                allCustomizationPresent &= Manager<CharacterCustomizationManager>.Get().IsExternalCustomizationItemReady(productID);
            }
        }

        if (!allCustomizationPresent)
        {
            //Listener per customization download
            Logger.Log("FinalizePackPurchase, requesting asset bundles for filter");
            // A previous waiting listener is detached from both its event and the download manager
            // before it is replaced, so only the latest pending pack is finalized through this
            // path.
            if (assetBundleDownloadsManagerListener != null)
            {
                assetBundleDownloadsManagerListener.OnFinalizePackPurchaseRequested -= assetBundleDownloadsManagerListener_OnFinalizePackPurchaseRequested;
                CustomizationDownloadsManager.Get().Unsubscribe(assetBundleDownloadsManagerListener);
                assetBundleDownloadsManagerListener = null;
            }
            
            uiHelper.ShowFeedback_Processing();
            assetBundleDownloadsManagerListener = new AssetBundleDownloadsManagerListener(productId, product_updates, isNativeRestore);
            assetBundleDownloadsManagerListener.OnFinalizePackPurchaseRequested += assetBundleDownloadsManagerListener_OnFinalizePackPurchaseRequested;
            CustomizationDownloadsManager.Get().Subscribe(assetBundleDownloadsManagerListener);            
            // Has the download manager update listeners immediately while a pack waits; the grant
            // phase below switches this back off.
            CustomizationDownloadsManager.Get().SetUpdateListenersImmediately(true);           
            List<string> assetBundlePacksNeeded = Manager<CharacterCustomizationManager>.Get().GetCustomizationItemsAssetBundlePacks(customizationItemsProductId);
            string packagesNames = string.Empty;
            for (int i = 0; i < assetBundlePacksNeeded.Count; i++)
            {
                packagesNames += assetBundlePacksNeeded[i] + ", ";
            }
            Logger.Log("FinalizePackPurchase, requesting asset bundles: " + packagesNames);
            // Moves the needed packs up in the download queue. The method returns here, and the
            // grant happens later from
            // assetBundleDownloadsManagerListener_OnFinalizePackPurchaseRequested, which re-runs
            // this whole check.
            CustomizationDownloadsManager.Get().SetRequestsPriority(null, assetBundlePacksNeeded, true);        
            return;
        }

        CustomizationDownloadsManager.Get().SetUpdateListenersImmediately(false);
        // Set when anything is equipped, so player data is sent to the server once after the loop
        // rather than once per item.
        bool save = false;
        for (int i = 0; i < product_updates.Count; i++)
        {
            soccer.user_info_update productUpate = product_updates[i];
            // Quantity updates are routed by the configured product type. When no configuration
            // matches, productType stays empty, none of the type prefixes match, and idToUpdate
            // keeps the raw product id for the Pom and promotion checks.
            if (productUpate.type == soccer.user_info_update.type_enum.pq)
            {
                int productId2 = productUpate.product_id;
                ProductData productData = ConfigurationManager.Instance.GetProductInfo(productId2);
                int idToUpdate = productUpate.product_id;
                string productType = string.Empty;
                if (productData != null)
                {
                    idToUpdate = productData.productId;
                    productType = productData.productType;
                }
                // Coin and cash quantities go to the wallet with the update's delta and final
                // amount; daily spin and bag types add the delta to the owned counts.
                if (productType.StartsWith("type_coins"))
                {
                    UpdateUserWallet(soccer.user_info_update.type_enum.cs, productUpate.delta_amount, productUpate.final_amount);
                }
                else if (productType.StartsWith("type_cash"))
                {
                    UpdateUserWallet(soccer.user_info_update.type_enum.ws, productUpate.delta_amount, productUpate.final_amount);
                }
                else if (productType.StartsWith("type_daily_spin"))
                {
                    PlayerData.Instance.UpdateDailySpinOwned(productUpate.delta_amount);
                }
                else if (productType.StartsWith("type_bag"))
                {
                    PlayerData.Instance.UpdateBagsOwned(idToUpdate, productUpate.delta_amount);
                }
                else if (PlayerData.ProductIsPomItem(idToUpdate))
                {
                    PlayerData.Instance.UpdateProduct(idToUpdate.ToString(), productUpate.type, productUpate.final_amount);
                }
                else if (PlayerData.ProductIsPromotion(idToUpdate))
                {
                    PlayerData.Instance.UpdateProduct(idToUpdate.ToString(), productUpate.type, productUpate.final_amount);
                }
                else
                {
                    Logger.Log("not identified product update of quantity type with id: " + productUpate.product_id);
                }
            }
            else
            {
                // Non-quantity updates carry their own wallet type; UpdateUserWallet ignores types
                // other than cash and coins.
                UpdateUserWallet(productUpate.type, productUpate.delta_amount, productUpate.final_amount);
            }

            // Checked for every update, whatever its type. A customization item is recorded with
            // its final amount and, on a real purchase, equipped in the GK_KIT slot when
            // availableForCharacters is exactly Goalkeeper, and in the KIT slot otherwise.
            CustomizationItemData item = Manager<CharacterCustomizationManager>.Get().GetCustomizationItem(product_updates[i].product_id);
            if (item != null)
            {
                PlayerData.Instance.UpdateProduct(product_updates[i].product_id.ToString(), product_updates[i].type, product_updates[i].final_amount);
                if (!isNativeRestore)
                {
                    if (item.availableForCharacters == CharacterFilterFlag.Goalkeeper)
                    {
                        Manager<soccer.PlayerCustomizationDataManager>.Get().Equip(soccer.PlayerCustomizationDataManager.ProfileEditElementType.GK_KIT, product_updates[i].product_id);
                    }
                    else
                    {
                        Manager<soccer.PlayerCustomizationDataManager>.Get().Equip(soccer.PlayerCustomizationDataManager.ProfileEditElementType.KIT, product_updates[i].product_id);
                    }
                    save = true;
                }
            }

            // Ball quantities are recorded with the delta rather than the final amount, and the
            // ball is equipped on real purchases.
            if (PlayerData.ProductIsBallQuantity(product_updates[i].product_id))
            {
                PlayerData.Instance.UpdateProduct(product_updates[i].product_id.ToString(), product_updates[i].type, product_updates[i].delta_amount);

                BallObj ball = Manager<BallsManager>.Get().GetBallByQuantityId(product_updates[i].product_id);
                if (!isNativeRestore)
                {
                    Manager<BallsManager>.Get().onEquipBall(ball);
                    save = true;
                }
            }
        }

        if (save)
        {
            Manager<soccer.PlayerCustomizationDataHolder>.Get().SendPlayerDataToServer();
        }

        // Any open promo panel is closed after the grant, restore or not.
        UIPromoPanelInterface panelInterface = PromoManager.Instance.GetActivePromoPanel();
        if (panelInterface != null)
        {
            panelInterface.OnHide();
        }

        // Restores grant without feedback. Purchases show the pack feedback, or the simpler Pom
        // popup when the main product is a Pom item.
        if (!isNativeRestore)
        {
            if (!MainItemIsPomPurchase(productId))
            {
                UIRoot.Instance.ShowAcquisitionPackFeedback(productId, product_updates);
            }
            else
            {
                Logger.Log("FinalizePackPurchase, IS PoM, no acq");
                ShowPomPurchaseFeedbackPopup(productId, product_updates);
            }
        }

        // The promo is recorded as purchased and promotion activation is checked again, even for
        // restores.
        GameManager.Instance.SavePromoPurchased(productId);
        GameManager.Instance.CheckPromoActivation();
    }

    /// <summary>
    /// False when the id has no configuration; otherwise tests the configuration's numeric product
    /// id.
    /// </summary>
    bool MainItemIsPomPurchase(string productId)
    {
        ProductData productDataMain = ConfigurationManager.Instance.GetProductInfo(productId);
        if (productDataMain == null)
        {
            return false;
        }
        else
        {
            return PlayerData.ProductIsPomItem(productDataMain.productId);
        }
    }

    /// <summary>
    /// Chooses between a one-line purchase-completed popup and the full pack view. Pom quantity
    /// entries are skipped; cash and coins entries set their flag and the price, where the last one
    /// seen wins; any other entry forces the pack view. [Pom item, coins +500] shows the popup with
    /// price 500 as coins, [Pom item, cash 10, coins 500] shows the pack view because both
    /// currencies appear, and an empty list shows the popup with price 0.
    /// </summary>
    void ShowPomPurchaseFeedbackPopup(string productId, List<soccer.user_info_update> product_updates)
    {
        bool singleRewardAfterFilter = true;
        bool hasCash = false;
        bool hasCoins = false;
        int price = 0;

        foreach (soccer.user_info_update update in product_updates)
        {
            if (update.type == soccer.user_info_update.type_enum.pq && PlayerData.ProductIsPomItem(update.product_id))
            {
                continue;
            }

            if (update.type == soccer.user_info_update.type_enum.ws)
            {
                hasCash = true;
                price = update.delta_amount;
            }
            else if (update.type == soccer.user_info_update.type_enum.cs)
            {
                hasCoins = true;
                price = update.delta_amount;
            }
            else
            {
                singleRewardAfterFilter = false;
            }
        }

        bool has_both = hasCash && hasCoins;
        if (singleRewardAfterFilter && !has_both)
        {
            //
            //  "PURCHASE COMPLETED" popup
            //
            string title = LocalizationManager.Instance.GetLocaleString("purchase_completed_title");
            string descr = LocalizationManager.Instance.GetLocaleString("purchase_completed_descr");

            Logger.Log("FinalizePackPurchase, description: " + descr);
            UIRoot.Instance.ShowAcquisitionFeedback(title, descr, price, hasCash, AcquisitionFeedbackType.PurchaseCompleted, false);
        }
        else
        {
            //
            //  PACK (they never comprehends pom pack or coins-only [without pom item] pack
            //
            UIRoot.Instance.ShowAcquisitionPackFeedback(productId, product_updates);
        }
    }

    /// <summary>
    /// Hides the processing message shown while waiting. It reads the listener field when the event
    /// fires, which holds the newest pending listener, and re-runs FinalizePackPurchase with the
    /// arguments that listener saved.
    /// </summary>
    void assetBundleDownloadsManagerListener_OnFinalizePackPurchaseRequested(object sender, EventArgs e)
    {
        uiHelper.HideUiFeedback();
        AssetBundleDownloadsManagerListener assetBundleListener = assetBundleDownloadsManagerListener;
        FinalizePackPurchase(assetBundleListener.productId, assetBundleListener.product_updates, assetBundleListener.isNativeRestore);
    }

    /// <summary>
    /// Grants quantity products outside packs. Spins add the configured amount to the owned daily
    /// spins, refresh the UI through a broadcast that tolerates missing receivers, and start the
    /// wheel with a server spin request when the wheel is on screen. Endless matches only ask the
    /// server; the unlimited variant records the configured amount locally and notifies an open
    /// refill panel. Other ids do nothing. The spin and unlimited branches need a configuration
    /// entry for the id, because product is dereferenced directly.
    /// </summary>
    void FinalizeProductUpdate(string headerLessProductId)
    {
        if (ProductIsSpin(headerLessProductId))
        {
            ProductData product = ConfigurationManager.Instance.GetProductInfo(headerLessProductId);
            PlayerData.Instance.UpdateDailySpinOwned(product.amount);

            if (UIManager.Instance != null)
                UIManager.Instance.BroadcastMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);

            if (UIRoot.Instance != null && UIRoot.Instance.wheelPanel.activeSelf)
            {
                UIRoot.Instance.wheelPanel.GetComponent<UIWheelPanel>().StartWheel();
                ServerConnection.Instance.SpinRequest();
            }
        }
        else if (ProductIsCareerEndlessMatches(headerLessProductId))
        {
            ServerConnection.Instance.SendCareerInfiniteMatchesRequest();
        }
        else if (ProductIsCareerEndlessMatchesUnlimited(headerLessProductId))
        {
            ProductData product = ConfigurationManager.Instance.GetProductInfo(headerLessProductId);
            PlayerData.Instance.UpdateProduct(headerLessProductId, soccer.user_info_update.type_enum.pq, product.amount);
            if (UIRoot.Instance.careerRefillPanel.activeSelf)
                UIRoot.Instance.careerRefillPanel.GetComponent<UICareerRefillPanel>().OnInfiniteMatchesProductPurchased();
        }
    }

    /// <summary>
    /// Shows the outcome popup for purchases and returns at once for native restores. Processed
    /// packs get no popup here, because FinalizePackPurchase shows their feedback. Restored cash
    /// and coins packs show success only when validated, and any unlisted result is shown as
    /// failed.
    /// </summary>
    void ShowPurchaseResultUiFeedback(JalneLio.Utils.InAppPurchase purchase)
    {
        if (purchase.IsNativeRestore)
            return;

        string productIdHeaderLess = SoccerInApps.RemoveProductIdHeader(purchase.fullProductId);
        bool isCash = ProductIsCash(productIdHeaderLess);
        bool isCoins = ProductIsCoins(productIdHeaderLess);

        // Computed for every product. For ids without a numeric last part it comes out as
        // MAX_SHOP_INDEX, and only the cash and coins branches use it.
        int shopIndex = GetShopIndex(productIdHeaderLess, isCash);
        switch (purchase.result)
        {
            case JalneLio.Utils.InAppPurchase.Result.SUCCESS_PROCESSED:

                if (!purchase.validationIsSuccessful)
                {
                    uiHelper.ShowUiFeedback_ServerError();
                }
                else if (isCash || isCoins)
                {
                    uiHelper.ShowUiFeedback_Success(productIdHeaderLess, isCash, shopIndex);
                }
                else if (!ProductIsPackPurchase(productIdHeaderLess))
                {
                    uiHelper.ShowCustomUiFeedback_Success(productIdHeaderLess, purchase);
                }
                break;
            case JalneLio.Utils.InAppPurchase.Result.SUCCESS_PROCESSED_NATIVE_RESTORED:

                if (isCash || isCoins)
                {
                    if (purchase.validationIsSuccessful)
                    {
                        uiHelper.ShowUiFeedback_Success(productIdHeaderLess, isCash, shopIndex);
                    }
                }
                break;
            case JalneLio.Utils.InAppPurchase.Result.ABORTED:
                uiHelper.ShowUiFeedback_Aborted();
                break;
            case JalneLio.Utils.InAppPurchase.Result.FAILED:
                uiHelper.ShowUiFeedback_Failed();
                break;
            case JalneLio.Utils.InAppPurchase.Result.TIMEOUT:
                uiHelper.ShowUiFeedback_TimeOut();
                break;
            default:
                uiHelper.ShowUiFeedback_Failed();
                break;
        }
    }

    /// <summary>
    /// Applies a server-confirmed balance for cash (ws, hard currency) or coins (cs, soft
    /// currency); other types return untouched. The current and previous balances are both set to
    /// finalAmount, and current + delta is computed only to detect drift: with 200 coins, delta 50
    /// and final 260, the balance becomes 260 and a mismatch of 250 against 260 is logged.
    /// </summary>
    void UpdateUserWallet(soccer.user_info_update.type_enum updateType, int deltaAmount, int finalAmount)
    {
        ulong updatedAmount = 0;

        switch (updateType)
        {
            case soccer.user_info_update.type_enum.ws://cash
                updatedAmount = PlayerData.Instance.userData.hardCurrency + (ulong)deltaAmount;
                PlayerData.Instance.userData.hardCurrency = PlayerData.Instance.userData.prevHardCurrency = (ulong)finalAmount;
                break;
            case soccer.user_info_update.type_enum.cs://coins
                updatedAmount = PlayerData.Instance.userData.softCurrency + (ulong)deltaAmount;
                PlayerData.Instance.userData.softCurrency = PlayerData.Instance.userData.prevSoftCurrency = (ulong)finalAmount;
                break;
            default:
                return;
        }

        if ((long)updatedAmount != finalAmount)
        {
            string currency = (updateType == soccer.user_info_update.type_enum.ws) ? "CASH" : "COINS";
            Logger.Error("FATAL! Mismatch between client final value (" + currency + ": " + updatedAmount + ") and server final value (" + finalAmount + ").");
        }
    }

    #endregion

    #region utils

    /// <summary>
    /// Equips the ball from a ball-type pack. It does nothing in development builds, for products
    /// that are not packs, and when the player does not own the resolved ball.
    /// </summary>
    void EquipBallInPack(JalneLio.Utils.InAppPurchase purchase)
    {
        if (PluginsUtils.IsDevelopmentBuild())
            return;

        string productIdHeaderLess = SoccerInApps.RemoveProductIdHeader(purchase.fullProductId);
        bool isPack = ConfigurationManager.Instance.IsPackPurchase(productIdHeaderLess);
        if (!isPack)
            return;

        ProductData productData = ConfigurationManager.Instance.GetProductInfo(productIdHeaderLess);
        if (productData.productType.Equals("type_ball"))
        {
            BallJsonData b = Manager<BallsManager>.Get().GetUsableBallJsonData(productData.productId);
            if (PlayerData.Instance.GetProductInfo(b.id) == null)
                return;
            GameManager.Instance.OnEquipBall(b);
        }
    }

    /// <summary>
    /// A prefix match is enough; otherwise the configuration must mark the product as an
    /// inapp_purchase of type_cash whose id also contains cash.
    /// </summary>
    bool ProductIsCash(string productId)
    {
        return productId.StartsWith(cash_header) || ProductIsSpecialCash(productId);
    }

    bool ProductIsSpecialCash(string productId)
    {
        ProductData product = ConfigurationManager.Instance.GetProductInfo(productId);
        if (product == null)
            return false;
        return product.purchaseType.Equals("inapp_purchase") && product.productType.Equals("type_cash") && productId.Contains("cash");
    }

    /// <summary>
    /// Same rule as ProductIsCash, using the coins prefix, type_coins and the substring coins.
    /// </summary>
    bool ProductIsCoins(string productId)
    {
        return productId.StartsWith(coins_header) || ProductIsSpecialCoins(productId);
    }

    bool ProductIsSpecialCoins(string productId)
    {
        ProductData product = ConfigurationManager.Instance.GetProductInfo(productId);
        if (product == null)
            return false;
        return product.purchaseType.Equals("inapp_purchase") && product.productType.Equals("type_coins") && productId.Contains("coins");
    }

    bool ProductIsSpin(string productId)
    {
        return productId.StartsWith(spin_header);
    }

    /// <summary>
    /// Whether a product is a pack comes only from configuration, never from the id.
    /// </summary>
    bool ProductIsPackPurchase(string productId)
    {
        return ConfigurationManager.Instance.IsPackPurchase(productId);
    }

    bool ProductIsCareerEndlessMatches(string productId)
    {
        return productId.Equals(endless_match);
    }

    bool ProductIsCareerEndlessMatchesUnlimited(string productId)
    {
        return productId.Equals(endless_match_nc);
    }

    /// <summary>
    /// Tolerant version of GetShopProductIndex. TryParse sets retVal to 0 when the last part is not
    /// a number, so endlessmatch gives 5 and cash_pack_1 gives 4.
    /// </summary>
    int GetShopIndex(string headerlessProductId, bool isCash)
    {
        int retVal = 0;
        string[] splits = headerlessProductId.Split('_');
        if (splits != null && splits.Length > 0)
        {
            string lastPart = splits[splits.Length - 1];
            int.TryParse(lastPart, out retVal);
        }

        return MAX_SHOP_INDEX - retVal;
    }

	#endregion

	#region generic_logger
	
	/// <summary>
	/// With these Conditional attributes the compiler drops every call to Log, including the
	/// building of its argument string, unless UNITY_EDITOR or MIT_DEBUG is defined.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("MIT_DEBUG")]
	static void Log(string logStr)
	{
    }

    /// <summary>
    /// Holds the arguments of a waiting pack purchase and signals when downloaded content may be
    /// applied. Only OnUpdateContentAllowed does anything: it raises
    /// OnFinalizePackPurchaseRequested with null event args, which leads back into
    /// FinalizePackPurchase. Every other callback is empty.
    /// </summary>
    class AssetBundleDownloadsManagerListener : AssetBundleDownloadsManager.IListener
    {
        public string productId;
        public List<soccer.user_info_update> product_updates;
        public bool isNativeRestore;
        public AssetBundleDownloadsManagerListener(string productId, List<soccer.user_info_update> product_updates, bool isNativeRestore)
        {
            this.productId = productId;
            this.product_updates = product_updates;
            this.isNativeRestore = isNativeRestore;
        }
        public event EventHandler OnFinalizePackPurchaseRequested;

        /// <summary>
        /// Fixed priority that this listener reports to the download manager.
        /// </summary>
        public int GetPriority() { return 100; }

        public void OnRequestReceived() { }

        public void OnPackageDownloadStarted(string packageName) { }

        public void OnPackageDownloadEnded(string packageName, string error) { }

        public void OnPackageLoadFromCacheStarted(string packageName) { }

        public void OnPackageLoadFromCacheEnded(string packageName) { }

        public void OnPackageLoadInRAMStarted(string packageName) { }

        public void OnPackageLoadInRAMEnded(string packageName) { }

        public void OnCurrentRequestsCompleted(bool newContentDownloaded) { }

        /// <summary>
        /// The null check skips raising the event when no handler is attached, as after the owner
        /// has detached it.
        /// </summary>
        public void OnUpdateContentAllowed() { if (OnFinalizePackPurchaseRequested != null) OnFinalizePackPurchaseRequested(this, null); }
    }

	#endregion
}
