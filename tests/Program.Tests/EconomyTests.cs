using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Soccer;
using UnityEngine;
using Xunit;

// Shop, bags, customization and skills (jobs 10 to 13), through the game's managers on the frame loop.
public class EconomyTests : System.IDisposable
{
    static readonly string[] Sheets =
    {
        "versionMatrixList", "purchasesOtherList", "purchasesList", "purchasesExtraProducts", "shopSections", "playerMatchesList",
        "leaderboardsPrizesBonus", "promoData", "promoExtraData", "dailySpin", "wheelItemsDistribution", "ballsList", "ballsBonusList",
        "customItemsModifiers", "customizationList", "customizationItemType", "customizationItemGroup", "customizationItemTemplates",
        "customizationBadgesList", "customizationBotConfig", "skillsList", "bagsList", "timedBagsList", "videoAds", "achievementsList",
        "targetsData", "AISkillsStrikerSR", "AISkillsStrikerFK", "AISkillsGoalkeeper", "specialPacks", "cupEventsLoopPrizes",
        "weatherFallbacks", "seasonalLeaderboardsCountries", "seasonalLeaderboardsPrizes", "levelsList", "userRanks", "leagues",
        "cupEventsList", "cupEventsStagesList", "cupEventsCupTypes",
    };

    const string CustomizationUser = "economy-user";

    public EconomyTests()
    {
        HeadlessLoop.Reset();
        PlayerData.Instance.userData = new PlayerData.UserData();
        TimedBagManager.AreTimedBagsEnabled = true; // as a fresh start has it: a booted session without timed bags turns them off
    }

    public void Dispose()
    {
        foreach (string key in new[] { soccer.PlayerCustomizationDataHolder.PLAYER_PREF_EQUIPMENT_KEY, soccer.PlayerCustomizationDataHolder.PLAYER_PREF_FALLBACK_KEY, soccer.PlayerCustomizationDataHolder.PLAYER_PREF_WRITING_KEY })
            PlayerPrefs.DeleteKey(CustomizationUser + "_" + key);
    }

    // The configuration as the game's configuration file holds it: sheets of rows, each cell a {"_value": ...}.
    internal static ConfigurationManager LoadConfiguration(Dictionary<string, object[]> sheets)
    {
        var json = new StringBuilder("{\"version\":1,\"configuration\":{");
        json.Append(string.Join(",", Sheets.Union(sheets.Keys).Select(sheet => "\"" + sheet + "\":[" + string.Join(",",
            (sheets.TryGetValue(sheet, out object[] rows) ? rows : new object[0]).Select(row => "{" + string.Join(",",
                ((Dictionary<string, object>)row).Select(cell => "\"" + cell.Key + "\":{\"_value\":" + (cell.Value is string s ? "\"" + s + "\"" : cell.Value.ToString()) + "}")) + "}")) + "]")));
        json.Append("}}");
        string cached = Path.Combine(Application.persistentDataPath, "configuration.json");
        File.WriteAllText(cached, json.ToString());
        var configuration = new GameObject("ConfigurationManager").AddComponent<ConfigurationManager>();
        HeadlessLoop.Frame();
        File.Delete(cached);
        Assert.True(configuration.dataReady);
        return configuration;
    }

    internal static Dictionary<string, object> Row(params object[] cells)
    {
        var row = new Dictionary<string, object>();
        for (int i = 0; i < cells.Length; i += 2)
            row[(string)cells[i]] = cells[i + 1];
        return row;
    }

    internal static T Make<T>() where T : Component
    {
        return new GameObject(typeof(T).Name).AddComponent<T>();
    }

    // The managers that the economy paths reach, each on its own object as the game's scenes hold them.
    internal static void MakeManagers()
    {
        Make<TimeManager>();
        Make<BallsManager>();
        Make<AchievementsManager>();
        Make<UIManager>();
        Make<SkillsManager>();
        Make<SpecialEventsDownloadsManager>();
        new GameObject("SpecialEventsManager").AddComponent(typeof(ConfigurationManager).Assembly.GetType("SpecialEventsManager")); // internal to the game
    }

    internal static ServerConnection MakeServerConnection()
    {
        var go = new GameObject("ServerConnection");
        go.SetActive(false);
        var connection = go.AddComponent<ServerConnection>();
        connection.serverDataList = System.Enum.GetValues(typeof(ServerData.ServerCategory)).Cast<ServerData.ServerCategory>()
            .Select(category => new ServerData { category = category, url = "127.0.0.1", server_port = 1,
                defaultForSet1 = category == ServerData.ServerCategory.Local ? BuildConfigurationPredefinedSet.DEVELOPMENT : BuildConfigurationPredefinedSet.NONE,
                defaultForSet2 = category == ServerData.ServerCategory.Local ? BuildConfigurationPredefinedSet.LIVE : BuildConfigurationPredefinedSet.NONE }).ToList();
        go.SetActive(true);
        connection.enabled = false; // offline: no network thread, no RTT display
        return connection;
    }

    // The UI root as the main scene nests it (its cameras beside it), and the language file's texts.
    internal static UIRoot MakeUIRoot()
    {
        new GameObject("UI3DCamera", typeof(Camera)).transform.SetParent(UIManager.Instance.transform);
        var canvas = new GameObject("Canvas");
        new GameObject("UIParticleCamera", typeof(Camera)).transform.SetParent(canvas.transform);
        var rootGo = new GameObject("UIRoot");
        rootGo.transform.SetParent(canvas.transform);
        var ratioAdapter = new GameObject("RatioAdapter");
        ratioAdapter.transform.SetParent(rootGo.transform);
        new GameObject("AlphaBG").transform.SetParent(ratioAdapter.transform);
        var root = rootGo.AddComponent<UIRoot>();
        root.enabled = false; // its panels are the main scene's: the frame loop ticks the managers under test only
        root.acquisitionFeedbackGo = new GameObject("AcquisitionFeedback");
        root.acquisitionFeedbackGo.SetActive(false);
        root.waitingPanelGo = new GameObject("WaitingPanel");
        var waitingPanel = root.waitingPanelGo.AddComponent<UIWaitingPanel>();
        waitingPanel.tfFeedback = new GameObject("Feedback").AddComponent<UnityEngine.UI.Text>();
        waitingPanel.loadingIcon = new GameObject("LoadingIcon");
        waitingPanel.loadingIcon.transform.SetParent(root.waitingPanelGo.transform);
        root.waitingPanelGo.SetActive(false);

        var localizationGo = new GameObject("LocalizationManager");
        localizationGo.SetActive(false);
        localizationGo.AddComponent<LocalizationManager>().localizationFile = new TextAsset("<strings><lang id=\"en\"><purchase_completed_title>Purchase completed</purchase_completed_title></lang></strings>");
        localizationGo.SetActive(true);
        return root;
    }

    // A page under the UIManager, as the main scene nests them; the given kind stays inactive until the flow shows it.
    static T MakePage<T>(string name, bool active = false) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(active);
        go.transform.SetParent(UIManager.Instance.transform);
        return go.AddComponent<T>();
    }

    // The shop's common bag for 100 coins, and the pages the purchase moves between.
    static void MakeShop()
    {
        LoadConfiguration(new Dictionary<string, object[]>
        {
            ["purchasesList"] = new object[] { Row("id", "bag_common", "amount", 1, "currency", "coins", "price", 100, "productId", 2001, "productType", "type_bag", "purchaseType", "soft_purchase", "promotionType", "none", "shopSection", "bags", "previousAmount", "none", "previousPrice", "none", "freePercentage", "none") },
            ["bagsList"] = new object[] { Row("id", 2001, "tag", "bag_common", "itemsType", "common", "itemsNumber", 3) },
        });
        MakeManagers();
        MakeServerConnection();
        Make<DealsManager>();
        Make<GameManager>();
        MakePage<UIPage>("HubPage", true);
        MakePage<UIPage>("OpenBagPage");
        MakePage<UIPopup>("ShopScrollerPage");
        UIManager.Instance.GoToPage("HubPage");
    }

    // The server's answer to PURCHASE_PRODUCT, handed to the handler the network thread's dispatch calls.
    static void ReceivePurchaseProductResponse(soccer.purchase_product_result result)
    {
        typeof(ServerConnection).GetMethod("PurchaseProductResponse", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(ServerConnection.Instance, new object[] { result });
    }

    [Fact]
    public void Bag_bought_with_coins_takes_the_server_charge_and_goes_to_the_bag_opening()
    {
        MakeShop();
        PlayerData.Instance.userData.softCurrency = 150;
        int bagsBefore = PlayerData.Instance.GetProductInfo(2001) != null ? PlayerData.Instance.GetProductInfo(2001).quantity : 0;

        GameManager.Instance.BuyBag(BagData.BagCategory.common);
        Assert.Null(UIManager.Instance.FrontPopup);
        ReceivePurchaseProductResponse(new soccer.purchase_product_result
        {
            purchase_id = "bag_common",
            product_updates =
            {
                new soccer.user_info_update { type = soccer.user_info_update.type_enum.cs, delta_amount = -100, final_amount = 50 },
                new soccer.user_info_update { type = soccer.user_info_update.type_enum.BAG, product_id = 2001, delta_amount = 1, final_amount = 1 },
            },
        });

        Assert.Equal(50UL, PlayerData.Instance.userData.softCurrency);
        Assert.Equal(bagsBefore + 1, PlayerData.Instance.GetProductInfo(2001).quantity);
        Assert.Equal(BagData.BagCategory.common, UIShopPopup.SelectedBagCategory);
        Assert.Equal("OpenBagPage", UIManager.Instance.ActivePageName);
    }

    [Fact]
    public void Bag_that_costs_more_than_the_wallet_opens_the_shop_at_the_coins_and_an_unasked_answer_opens_nothing()
    {
        MakeShop();
        PlayerData.Instance.userData.softCurrency = 99;

        GameManager.Instance.BuyBag(BagData.BagCategory.common);
        Assert.Equal("ShopScrollerPage", UIManager.Instance.FrontPopup.name);
        Assert.Equal("Coins", UIShopScrollerPage.areaToBeShownAtStartup);
        Assert.Equal(99UL, PlayerData.Instance.userData.softCurrency);

        UIManager.Instance.PopPopup();
        ReceivePurchaseProductResponse(new soccer.purchase_product_result { purchase_id = "bag_common" });
        Assert.Equal("HubPage", UIManager.Instance.ActivePageName);
    }

    // The in-app manager once the configuration is parsed and the session state came: the store's products loaded.
    static SoccerInApps MakeInApps()
    {
        LoadConfiguration(new Dictionary<string, object[]>
        {
            ["purchasesList"] = new object[] { Row("id", "cash_pack_5", "amount", 100, "currency", "matrix", "price", 199, "productId", 3005, "productType", "cash", "purchaseType", "inapp_purchase", "promotionType", "none", "shopSection", "cash", "previousAmount", "none", "previousPrice", "none", "freePercentage", "none") },
        });
        MakeManagers();
        MakeServerConnection();
        Make<SoccerPromotions>();
        Make<SoccerAnalyticsEvents>();
        Make<SoccerPom>();
        MakeUIRoot();
        var inApps = Make<SoccerInApps>();
        inApps.OnConfigDataParsed();
        inApps.OnSessionStateReceived();
        Assert.True(inApps.IsProductAvailable("cash_pack_5"));
        return inApps;
    }

    [Fact]
    public void In_app_purchase_that_the_store_leaves_unpaid_does_not_complete()
    {
        SoccerInApps inApps = MakeInApps();
        PlayerData.Instance.userData.hardCurrency = 7;

        inApps.PurchaseProduct("cash_pack_5");

        Assert.False(inApps.PurchaseIsInProgress);
        Assert.False(UIRoot.Instance.waitingPanelGo.activeSelf);
        Assert.False(inApps.UserIsPurchaser);
        Assert.Equal(7UL, PlayerData.Instance.userData.hardCurrency);
    }

    [Fact]
    public void In_app_purchase_marked_paid_goes_to_the_server_validator_and_its_answer_fills_the_wallet()
    {
        SoccerInApps inApps = MakeInApps();
        PlayerData.Instance.userData.hardCurrency = 7;
        JalneLio.Store.MitStoreImplementation.MarkPaid(PluginsUtils.GetBundleIdentifier() + ".cash_pack_5");

        inApps.PurchaseProduct("cash_pack_5");
        Assert.True(inApps.PurchaseIsInProgress);
        Assert.True(UIRoot.Instance.waitingPanelGo.activeSelf);

        ServerConnection.Instance.ReceiveValidateTransactionResult(new soccer.validate_transaction_result
        {
            result = soccer.validate_transaction_result.result_enum.OK,
            purchase_id = "cash_pack_5",
            product_updates = { new soccer.user_info_update { type = soccer.user_info_update.type_enum.ws, delta_amount = 100, final_amount = 107 } },
        });
        Assert.False(inApps.PurchaseIsInProgress);
        Assert.False(UIRoot.Instance.waitingPanelGo.activeSelf);
        Assert.True(inApps.UserIsPurchaser);
        Assert.Equal(107UL, PlayerData.Instance.userData.hardCurrency);
        Assert.True(UIRoot.Instance.acquisitionFeedbackGo.activeSelf);
    }

    [Fact]
    public void In_app_purchase_the_validation_refuses_or_the_store_does_not_list_gives_nothing_and_shows_the_error()
    {
        SoccerInApps inApps = MakeInApps();
        Make<GameAudioManager>();
        GameObject negative = UIRoot.Instance.feedbackNegativeMessageGo = new GameObject("FeedbackNegativeMessage");
        negative.AddComponent<UIFeedbackNegativeMessage>().tfMessage = new GameObject("Message").AddComponent<UnityEngine.UI.Text>();
        negative.SetActive(false);
        PlayerData.Instance.userData.hardCurrency = 7;
        JalneLio.Store.MitStoreImplementation.MarkPaid(PluginsUtils.GetBundleIdentifier() + ".cash_pack_5");

        inApps.PurchaseProduct("cash_pack_5");
        inApps.PurchaseProduct("cash_pack_5"); // refused while the first one waits for its validation
        ServerConnection.Instance.ReceiveValidateTransactionResult(new soccer.validate_transaction_result
        {
            result = soccer.validate_transaction_result.result_enum.INVALID,
            purchase_id = "cash_pack_5",
            product_updates = { new soccer.user_info_update { type = soccer.user_info_update.type_enum.ws, delta_amount = 100, final_amount = 107 } },
        });
        Assert.False(inApps.PurchaseIsInProgress);
        Assert.False(inApps.UserIsPurchaser);
        Assert.Equal(7UL, PlayerData.Instance.userData.hardCurrency);
        Assert.True(negative.activeSelf);

        negative.SetActive(false);
        inApps.PurchaseProduct("coins_pack_0"); // not among the configuration's in-app products: the store was never asked for it
        Assert.False(inApps.PurchaseIsInProgress);
        Assert.True(negative.activeSelf);
    }

    [Fact]
    public void Product_bought_by_its_purchase_id_waits_its_delay_on_the_frame_loop_and_a_real_money_one_goes_to_the_app_store()
    {
        SoccerInApps inApps = MakeInApps();
        Make<GameManager>();
        JalneLio.Store.MitStoreImplementation.MarkPaid(PluginsUtils.GetBundleIdentifier() + ".cash_pack_5");

        GameManager.Instance.BuyProductByPurchaseId("cash_pack_5", -1, 0.2f);
        HeadlessLoop.Run(5, 0.02f);
        Assert.False(inApps.PurchaseIsInProgress);
        HeadlessLoop.Run(10, 0.02f);
        Assert.True(inApps.PurchaseIsInProgress); // paid by the store, waiting for the server's validation
    }

    [Fact]
    public void Timed_bag_in_a_slot_starts_on_the_server_answer_counts_down_on_the_frame_loop_and_opens_with_its_prizes()
    {
        LoadConfiguration(new Dictionary<string, object[]>
        {
            ["purchasesList"] = new object[] { Row("id", "coins_prize", "amount", 0, "currency", "coins", "price", 0, "productId", 1001, "productType", "type_coins", "purchaseType", "none", "promotionType", "none", "shopSection", "none", "previousAmount", "none", "previousPrice", "none", "freePercentage", "none") },
            ["timedBagsList"] = new object[] { Row("id", 7, "itemsNumber", 3, "category", "timedCommon", "time", 3600, "priceType", "cash", "pricePerTime", 2, "timePerPrice", 60, "tierId", 1, "coinsPrizeDesc", "50", "cardsPrizeDesc", "3", "cashPrizeDesc", 0, "canGetPremium", "NO", "canGetVip", "NO") },
        });
        MakeManagers();
        MakeServerConnection();
        UIRoot root = MakeUIRoot();
        MakePage<UIPage>("HubPage", true);
        UIManager.Instance.GoToPage("HubPage");
        root.MainPage = MakePage<UIMainPage>("MainPage");
        root.RewardPage = MakePage<UIRewardPage>("RewardPage");
        root.OpenBagMenu = MakePage<UIOpenBagPage>("OpenBagPage");
        root.infoTimedBagPanel = new GameObject("InfoTimedBagPanel");
        root.infoTimedBagPanel.SetActive(false);
        var timedBags = Make<TimedBagManager>();
        timedBags.Initialize();
        PlayerData.Instance.userData.softCurrency = 10;

        Assert.True(timedBags.AddBagInSlot(7)); // won in a match
        TimedBag bag = timedBags.BagsSlots[0];
        Assert.Equal(TimedBag.TimedBagState.collected, bag.state);
        Assert.Equal(3600, bag.timeMax);
        timedBags.SendStartTimedBag(bag);
        timedBags.receivedStartTimedBagResponse(new soccer.start_timed_bag_for_slot_response
        {
            result = soccer.start_timed_bag_for_slot_response.result_enum.SUCCESS,
            user_timed_bags = { new soccer.user_timed_bag { id = 7, slot = 1, seconds_remaining = 120, expiration_time = 120 } },
        });
        Assert.Equal(TimedBag.TimedBagState.waiting, bag.state);
        Assert.True(timedBags.IsThereBagOpening());
        Assert.Equal(4, timedBags.CurrentOpeningPrice()); // 120 s at 2 cash a minute

        HeadlessLoop.Run(320, 0.25f);
        Assert.Equal(TimedBag.TimedBagState.waiting, bag.state);
        Assert.Equal(2, timedBags.CurrentOpeningPrice());
        HeadlessLoop.Run(240, 0.25f);
        Assert.Equal(TimedBag.TimedBagState.ready, bag.state);
        Assert.True(timedBags.IsThereBagReady());

        ServerConnection.Instance.ReceiveBagResponse(new soccer.bag_response { items_won = { new soccer.item_won { items_id = 1001, quantity = 50 } } });
        Assert.Equal(60UL, PlayerData.Instance.userData.softCurrency);
        timedBags.RemoveBagInSlot(bag);
        Assert.True(timedBags.checkFreeSlots());
        Assert.Equal(0, timedBags.FullSlotsNumber());
    }

    [Fact]
    public void Timed_bags_of_the_session_take_their_slots_an_expired_one_is_ready_and_a_full_bar_or_disabled_bags_take_no_more()
    {
        LoadConfiguration(new Dictionary<string, object[]>
        {
            ["timedBagsList"] = new object[] { Row("id", 7, "itemsNumber", 3, "category", "timedCommon", "time", 3600, "priceType", "cash", "pricePerTime", 2, "timePerPrice", 60, "tierId", 1, "coinsPrizeDesc", "50", "cardsPrizeDesc", "3", "cashPrizeDesc", 0, "canGetPremium", "NO", "canGetVip", "NO") },
        });
        var timedBags = Make<TimedBagManager>();
        var waiting = (soccer.user_timed_bag.status_enum)TimedBag.TimedBagState.waiting;
        timedBags.Initialize(new List<soccer.user_timed_bag>
        {
            new soccer.user_timed_bag { id = 7, slot = 1, status = waiting, seconds_remaining = 0 },
            new soccer.user_timed_bag { id = 7, slot = 2, status = soccer.user_timed_bag.status_enum.CLOSED },
            new soccer.user_timed_bag { id = 7, slot = 3, status = waiting, seconds_remaining = 600 },
            new soccer.user_timed_bag { id = 99, slot = 4, status = waiting, seconds_remaining = 600 }, // not in the configuration
        });
        Assert.Equal(TimedBag.TimedBagState.ready, timedBags.BagsSlots[0].state);
        Assert.Null(timedBags.BagsSlots[1]);
        Assert.Equal(TimedBag.TimedBagState.waiting, timedBags.BagsSlots[2].state);
        Assert.Null(timedBags.BagsSlots[3]);
        Assert.Equal(2, timedBags.FullSlotsNumber());
        Assert.Same(timedBags.BagsSlots[2], timedBags.getCurrentOpeningBag());
        Assert.Equal(600f, timedBags.CurrentOpeningBagTimer());

        Assert.True(timedBags.AddBagInSlot(7));
        Assert.Equal(1, timedBags.lastBagWon.slotId);
        Assert.True(timedBags.AddBagInSlot(7));
        Assert.False(timedBags.checkFreeSlots());
        Assert.False(timedBags.AddBagInSlot(7));

        timedBags.RemoveBagInSlot(timedBags.BagsSlots[3]);
        TimedBagManager.AreTimedBagsEnabled = false;
        try
        {
            Assert.False(timedBags.checkFreeSlots());
            Assert.False(timedBags.IsThereBagReady());
            Assert.Equal(0, timedBags.FullSlotsNumber());
        }
        finally
        {
            TimedBagManager.AreTimedBagsEnabled = true;
        }
    }

    [Fact]
    public void Ball_equipped_from_the_balls_panel_is_saved_and_read_back_on_the_next_start()
    {
        MakeManagers();
        MakeServerConnection();
        Make<CustomizationDownloadsManager>();
        LoadConfiguration(new Dictionary<string, object[]>
        {
            ["ballsList"] = new[] { (5000, "ball_basic", "common"), (5003, "ball_fire", "premium") }.Select(ball => (object)Row("id", ball.Item1, "quantityId", ball.Item1 + 500, "purchaseId", 0, "tag", ball.Item2, "category", ball.Item3,
                "level", 1, "accuracy", "1,2", "curve", "1,2", "power", "1,2", "maxValuePerLevel", "2,5", "package", "none")).ToArray(),
            ["ballsBonusList"] = new[] { "common", "premium", "vip", "legendary" }.Select(category => (object)Row("category", category, "max_value", 0, "prize", "none", "levels", "10", "values", "0")).ToArray(),
        });
        Make<BallsCustomizationDataManager>();
        var characterCustomization = Make<CharacterCustomizationManager>();
        var fireModel = ScriptableObject.CreateInstance<BallCustomizationModelSO>();
        fireModel.name = "ball_fire";
        characterCustomization.AllBallCustomizationModels.Add(fireModel);
        ConfigurationManager.Instance.InitializeCharacterCustomizationManager(); // as the login page does
        PlayerData.Instance.userData.id = CustomizationUser;
        var holder = Make<soccer.PlayerCustomizationDataHolder>();
        holder.ReadPlayerDataFromServer(new soccer.session_state { equipped_items = { new soccer.customization_info { slot_id = 1, equipped_items = "5000" } } });

        BallsManager.Get().onEquipBall(BallsManager.Get().GetBall(5003)); // the ball item's equip button
        Assert.Equal(5003, BallsManager.Get().CurrentBall.ID);

        HeadlessLoop.Reset();
        holder = Make<soccer.PlayerCustomizationDataHolder>();
        holder.ReadPlayerDataFromPrefs(false);
        Assert.Equal(new List<int> { 5003 }, holder.GetDataList(1));
    }

    [Fact]
    public void Equipment_and_back_writing_of_every_slot_come_back_from_the_saved_format()
    {
        MakeManagers();
        MakeServerConnection();
        PlayerData.Instance.userData.id = CustomizationUser;
        var holder = Make<soccer.PlayerCustomizationDataHolder>();
        holder.ReadPlayerDataFromServer(new soccer.session_state
        {
            equipped_items = { new soccer.customization_info { slot_id = 1, equipped_items = "5000" }, new soccer.customization_info { slot_id = 2, equipped_items = "1,105,600" } },
            back_writing = { new soccer.customization_info { slot_id = 2, equipped_items = "PLAYER,10" } },
        });
        Assert.Equal(new List<int> { 1, 105, 600 }, holder.GetDataList(2));

        holder.SetDataList(2, new List<int> { 1, 106, 600 }, null); // the striker's handler took item 106
        holder.SetWritingList(2, new List<string> { "ACE", "9" });
        holder.SendPlayerDataToServer();

        HeadlessLoop.Reset();
        holder = Make<soccer.PlayerCustomizationDataHolder>();
        Assert.False(holder.PlayerDataReady());
        holder.ReadPlayerDataFromPrefs(false);
        Assert.Equal(new List<int> { 5000 }, holder.GetDataList(1));
        Assert.Equal(new List<int> { 1, 106, 600 }, holder.GetDataList(2));
        Assert.Equal(new List<string> { "ACE", "9" }, holder.GetWritingList(2));
    }

    // Four skills with three levels (2, 5 and 9 cards), upgrades for 100 coins then 250 cash.
    static void LoadSkillsConfiguration()
    {
        LoadConfiguration(new Dictionary<string, object[]>
        {
            ["purchasesOtherList"] = Enumerable.Range(0, 4).Select(i => (object)Row("id", 1 + i, "type", "skill", "productId", 6001 + i, "priceList", "100,250", "currencyList", "coins,cash")).ToArray(),
            ["skillsList"] = new[] { "POWER", "ACCURACY", "CURVE", "GLOVES" }.Select((type, i) => (object)Row("id", 6001 + i, "quantityId", 6501 + i, "type", type,
                "maxValuePerLevel", "2,5,9", "icon", type, "title", type, "desc", type, "skillColor", "255,0,0")).ToArray(),
        });
    }

    [Fact]
    public void Skill_upgrade_spends_its_level_price_and_raises_the_level()
    {
        MakeManagers();
        MakeServerConnection();
        LoadSkillsConfiguration();
        Make<GameplayManager>(); // without the match stage: its Awake stops at the missing stage objects, the skills read its state only with a ball equipped
        SkillsManager skills = SkillsManager.Instance;
        PlayerData.Instance.userData.softCurrency = 150;

        PlayerData.Instance.UpdateProduct("6501", soccer.user_info_update.type_enum.pq, 5);
        Skill power = skills.GetSkillByType(SkillTypes.POWER);
        Assert.Equal(5, power.Quantity);
        Assert.True(power.CanLevelUp());
        Assert.Equal(100, power.UpgradeCost);
        Assert.Equal(CostData.CurrencyType.SoftCurrency, power.CostType);

        skills.SendUpgradeSkill(power.SkillData.QuantityId); // as the skill item's upgrade button asks
        Assert.True(skills.waitingUpdateData);
        skills.OnUpgradeSkillResults(new soccer.purchase_other_result { result = soccer.purchase_other_result.result_enum.result_success, purchase_id = "6001" });
        Assert.False(skills.waitingUpdateData);
        Assert.Equal(2, power.Level);
        Assert.Equal(50UL, PlayerData.Instance.userData.softCurrency);
        Assert.False(power.CanLevelUp());
        Assert.Equal(250, power.UpgradeCost);
        Assert.Equal(CostData.CurrencyType.HardCurrency, power.CostType);
    }

    [Fact]
    public void Skill_cards_decide_the_upgrades_on_offer_prices_stop_at_the_last_one_and_a_new_configuration_keeps_the_cards()
    {
        var skills = Make<SkillsManager>();
        LoadSkillsConfiguration();
        Skill power = skills.GetSkillByType(SkillTypes.POWER);
        Skill accuracy = skills.GetSkillByType(SkillTypes.ACCURACY);
        power.Quantity = 5;
        accuracy.Quantity = 4;

        Assert.Equal(1, skills.GetPossibleStatUpgradeCount());
        Assert.Equal(2, accuracy.getQuantity()); // 2 of the 3 more cards level 2 needs
        Assert.Equal(3, accuracy.getQuantityForTheNextLevel());
        power.Level = 3;
        power.Quantity = 9;
        Assert.False(power.CanLevelUp());
        Assert.Equal(250, power.UpgradeCost);
        Assert.Equal(CostData.CurrencyType.HardCurrency, power.CostType);
        Assert.Null(skills.GetSkill(5999));
        Assert.Null(skills.GetSkillByQuantityId(6001)); // a skill's id is not its cards' id
        Assert.Same(power, skills.GetSkillByQuantityId(6501));

        LoadSkillsConfiguration();
        Assert.NotSame(power, skills.GetSkillByType(SkillTypes.POWER));
        Assert.Equal(9, skills.GetSkillByType(SkillTypes.POWER).Quantity);
        Assert.Equal(4, skills.GetSkill(6002).Quantity);
    }
}
