using System.Net.Http;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;

// Shop (bags, ball deals, cash, its areas, the hub after it), bags, the daily bonus and skills (jobs 10, 11, 13), through the host's scenes from the booted main page, against the server stand-in.
public class EconomyTests
{
    public EconomyTests() { FreshStart.Reset(); }

    static void OpenShop()
    {
        Assert.Equal("page HubPage, popup none", Steps.Do("UIStartPageMenu.Signal_OnTeamRelease"));
        Steps.Do("frames:60"); // the hub's entrance
        Assert.Equal("page HubPage, popup ShopScrollerPage", Steps.Do("UIHubPage.Signal_OnShopRelease"));
    }

    [Fact]
    public void Bag_bought_in_the_shop_with_coins_is_charged_opened_with_its_coins_and_left()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            OpenShop();
            ulong coins = PlayerData.Instance.userData.softCurrency;

            Steps.Do("UIShopBagItem.Signal_OnBagRelease");
            Assert.True(UIRoot.Instance.shopBagsDescriptionPanel.activeSelf);
            Assert.Equal("page OpenBagPage, popup none", Steps.Do("UIShopBagsDescriptionPanel.Signal_OnBuyRelease"));
            Assert.Equal(coins - 100, PlayerData.Instance.userData.softCurrency);

            Steps.Do("UIOpenBagPage.Signal_OnBagTap");
            Assert.Equal(coins - 100 + 50, PlayerData.Instance.userData.softCurrency); // the bag's coins, from the server
            Steps.Do("frames:60"); // its cards shown one by one
            Assert.Single(UIRoot.Instance.OpenBagMenu.getTokenList());
            Assert.Equal("page HubPage, popup none", Steps.Do("UIOpenBagPage.Signal_OnBackRelease"));
        }
    }

    [Fact]
    public void Ball_deal_of_the_shop_bought_with_coins_gives_its_cards_and_is_one_fewer()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            OpenShop();
            ulong coins = PlayerData.Instance.userData.softCurrency;
            var card = Manager<DealsManager>.Get().GetThisDealCard(0);
            BallObj ball = Manager<BallsManager>.Get().GetBall(card.GetProductId());
            int cards = ball.Quantity, remaining = card.GetRemaining();

            Steps.Do("UIShopBallItem.Signal_OnBuyRelease");
            Assert.True(UIRoot.Instance.shopBallsDescriptionPanel.activeSelf);
            Steps.Do("UIShopBallsDescriptionPanel.Signal_OnBuyRelease");
            Assert.False(UIRoot.Instance.shopBallsDescriptionPanel.activeSelf);
            Assert.Equal(coins - 100, PlayerData.Instance.userData.softCurrency);
            Assert.Equal(cards + card.GetQuantity(), ball.Quantity);
            Assert.Equal(remaining - 1, card.GetRemaining());

            // Its next prices, 200 then 400: the third is more than the coins left, and the shop scrolls to its coins.
            for (int deal = 0; deal < 2; deal++)
            {
                Steps.Do("UIShopBallItem.Signal_OnBuyRelease");
                Steps.Do("UIShopBallsDescriptionPanel.Signal_OnBuyRelease");
            }
            Assert.Equal(coins - 300, PlayerData.Instance.userData.softCurrency);
            Assert.Equal(ShopAreaPosition("Coins"), ShopContent.anchoredPosition.y);
        }
    }

    static RectTransform ShopContent => UIRoot.Instance.ShopScrollerPage.shopScroller.myScrollerContentLayout;

    // Where the shop's scroller puts its area of that name (which it must have; the host lays out no content, so that is its top).
    static float ShopAreaPosition(string area)
    {
        UIRoyaleScroller scroller = UIRoot.Instance.ShopScrollerPage.shopScroller;
        object Own(string field) => typeof(UIRoyaleScroller).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scroller);
        object state = ((System.Collections.IList)Own("createdScrollableAreas"))[(int)((System.Collections.IDictionary)Own("nameToScrollableAreas"))[area]];
        return (float)typeof(UIRoyaleScroller).GetMethod("GetScrollPositionForArea", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(scroller, new[] { state });
    }

    [Fact]
    public void Hub_after_the_shop_s_back_opens_its_balls_panel_whose_bag_button_shows_the_shop_s_bags_and_comes_back_to_it()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            OpenShop();
            Assert.Equal("page HubPage, popup none", Steps.Do("UIShopScrollerPage.Signal_OnBackRelease"));
            Steps.Do("frames:60"); // the hub's entrance again, its 3D scene back
            Steps.Do("UIHubPage.Signal_OnBallsRelease");
            Assert.True(UIRoot.Instance.ballsPanel.activeSelf);

            Assert.Equal("page HubPage, popup ShopScrollerPage", Steps.Do("UIBallsPanel.Signal_OnShopBagRelease"));
            Assert.Equal(ShopAreaPosition("Bags"), ShopContent.anchoredPosition.y);
            Assert.Equal("page HubPage, popup none", Steps.Do("UIShopScrollerPage.Signal_OnBackRelease"));
            Steps.Do("frames:60"); // the balls panel's entrance again
            Assert.True(UIRoot.Instance.ballsPanel.activeSelf);
            Steps.Do("UIBallsPanel.Signal_OnBackRelease");
            Steps.Do("frames:60"); // its exit
            Assert.False(UIRoot.Instance.ballsPanel.activeSelf);
            Assert.Equal("page MainPage, popup none", Steps.Do("UIHubPage.Signal_OnHomeRelease"));
        }
    }

    [Fact]
    public void Cash_pack_the_store_leaves_unpaid_gives_nothing_and_one_marked_paid_is_validated_by_the_server_into_the_wallet()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            OpenShop();
            ulong cash = PlayerData.Instance.userData.hardCurrency;

            Steps.Do("UIShopCurrencyItem.Signal_OnBuyRelease");
            Assert.False(SoccerInApps.Instance.PurchaseIsInProgress);
            Assert.Equal(cash, PlayerData.Instance.userData.hardCurrency);

            BuyPaid("cash_pack_5", "UIShopCurrencyItem.Signal_OnBuyRelease");
            Assert.True(SoccerInApps.Instance.UserIsPurchaser);
            Assert.Equal(cash + 100, PlayerData.Instance.userData.hardCurrency);
        }
    }

    // An in-app product bought paid: the app store's answer and the server's record of the transaction the validator will name,
    // then the buy's tap and the server's validation.
    internal static void BuyPaid(string product, string tap)
    {
        JalneLio.Store.MitStoreImplementation.MarkPaid(PluginsUtils.GetBundleIdentifier() + "." + product);
        typeof(UIRoot).Assembly.GetType("JalneLio.Validation.Implementations.SoccerServerInappValidator")
            .GetField("random", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new System.Random(7));
        var next = new System.Random(7);
        ulong high = (ulong)next.Next(), low = (ulong)next.Next();
        ulong transaction = high << 32 | low;
        using (var http = new HttpClient())
            Assert.True(http.PostAsync(PlayerPrefs.GetString("bcd_configuration_data_custom_data") + "/store/paid/" + transaction, null).Result.IsSuccessStatusCode);

        Steps.Do(tap);
        for (int i = 0; i < 900 && SoccerInApps.Instance.PurchaseIsInProgress; i++) Boot.Frame(); // the server's validation, on a loaded machine
        Assert.False(SoccerInApps.Instance.PurchaseIsInProgress);
    }

    [Fact]
    public void Timed_bag_of_the_main_page_unlocked_waited_for_and_opened_gives_its_coins_and_frees_its_slot()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            ulong coins = PlayerData.Instance.userData.softCurrency;

            Steps.Do("UITimedBagItem.Signal_OnBagRelease");
            Assert.True(UIRoot.Instance.infoTimedBagPanel.activeSelf);
            Steps.Do("UIInfoTimedBagsPanel.Signal_OnUnlockRelease");
            Assert.False(UIRoot.Instance.infoTimedBagPanel.activeSelf);
            Assert.NotNull(Manager<TimedBagManager>.Get().getCurrentOpeningBag());
            Steps.Do("frames:600"); // its time, on the client's clock and the server's
            Assert.True(Manager<TimedBagManager>.Get().IsThereBagReady());

            Steps.Do("UITimedBagItem.Signal_OnBagRelease");
            Assert.Equal("page OpenBagPage, popup none", Steps.Do("UIInfoTimedBagsPanel.Signal_OnOpenRelease"));
            Steps.Do("UIOpenBagPage.Signal_OnBagTap");
            Steps.Do("frames:60");
            Assert.Equal(2, UIRoot.Instance.OpenBagMenu.getTokenList().Count); // its coins and its skill cards
            Assert.Equal(coins + 50, PlayerData.Instance.userData.softCurrency);
            Assert.Equal("page MainPage, popup none", Steps.Do("UIOpenBagPage.Signal_OnBackRelease"));
            Assert.Equal(0, Manager<TimedBagManager>.Get().FullSlotsNumber());
        }
    }

    // Paid open before its time: its price in cash (the server's wallet), the bag on OpenBagPage as a free open's, its slot freed.
    [Fact]
    public void Timed_bag_paid_open_while_unlocking_shows_its_items_charges_its_price_and_frees_its_slot()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            ulong cash = PlayerData.Instance.userData.hardCurrency;
            Steps.Do("UITimedBagItem.Signal_OnBagRelease");
            Steps.Do("UIInfoTimedBagsPanel.Signal_OnUnlockRelease");
            Steps.Do("UITimedBagItem.Signal_OnBagRelease");
            Assert.Equal(1, Manager<TimedBagManager>.Get().CurrentOpeningPrice()); // 2 cash a minute, rounded up

            Assert.Equal("page OpenBagPage, popup none", Steps.Do("UIInfoTimedBagsPanel.Signal_OnPayToOpenFullPriceRelease"));
            Assert.Equal(cash - 1, PlayerData.Instance.userData.hardCurrency);
            Steps.Do("UIOpenBagPage.Signal_OnBagTap");
            Steps.Do("frames:60");
            Assert.Equal(2, UIRoot.Instance.OpenBagMenu.getTokenList().Count); // its coins and its skill cards
            Assert.Equal("page MainPage, popup none", Steps.Do("UIOpenBagPage.Signal_OnBackRelease"));
            Assert.Equal(0, Manager<TimedBagManager>.Get().FullSlotsNumber());
        }
    }

    [Fact]
    public void Day_bonus_of_a_returning_guest_is_held_back_until_collected_on_the_main_page_once()
    {
        using (var server = new GameServerProcess(Boot.RepoRoot()))
        {
            using (var boot = new Boot(server))
            {
                Assert.Null(boot.Failure);
                Assert.False(UIRoot.Instance.dailyBonusPanel.activeSelf); // a new guest's first session
            }
            FreshStart.Reset();
            PlayerData.Instance.userData.id = null;
            using (var again = new Boot(server))
            {
                Assert.Null(again.Failure);
                Assert.True(UIRoot.Instance.dailyBonusPanel.activeSelf);
                ulong coins = PlayerData.Instance.userData.softCurrency;

                Assert.Equal("page MainPage, popup none", Steps.Do("UIDailyBonusPanel.Signal_OnCollectRelease"));
                Assert.False(UIRoot.Instance.dailyBonusPanel.activeSelf);
                Assert.Equal(coins + 100, PlayerData.Instance.userData.softCurrency);
                Steps.Do("UIStartPageMenu.Signal_OnPlayFreeKicksRelease");
                Assert.Equal("page MainPage, popup none", Steps.Do("UITiersPage.Signal_OnBackRelease"));
                Assert.False(UIRoot.Instance.dailyBonusPanel.activeSelf); // the main page shown again: no second bonus
                Assert.Equal(coins + 100, PlayerData.Instance.userData.softCurrency);
            }
        }
    }

    [Fact]
    public void Skill_upgraded_from_the_hub_skills_panel_with_a_timed_bag_s_cards_spends_its_price_and_raises_its_level()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            foreach (string step in new[] { "UITimedBagItem.Signal_OnBagRelease", "UIInfoTimedBagsPanel.Signal_OnUnlockRelease", "frames:600", "UITimedBagItem.Signal_OnBagRelease",
                "UIInfoTimedBagsPanel.Signal_OnOpenRelease", "UIOpenBagPage.Signal_OnBagTap", "frames:60", "UIOpenBagPage.Signal_OnBackRelease" })
                Steps.Do(step); // the bag's skill cards
            Assert.Equal("page HubPage, popup none", Steps.Do("UIStartPageMenu.Signal_OnTeamRelease"));
            Steps.Do("frames:60"); // the hub's entrance
            Steps.Do("UIHubPage.Signal_OnSkillsRelease");
            // Every skill shown, the one the cards make upgradable with its upgrade button.
            UISkillItem[] items = UIRoot.Instance.skillsPanel.GetComponentsInChildren<UISkillItem>();
            Assert.Equal(Soccer.SkillsManager.Instance.GetSkillsTypesList().Count, items.Length);
            Assert.All(items, item => Assert.NotNull(item.skillItemData));
            Assert.True(items[0].UpgradeButton.activeSelf);
            var skill = Soccer.SkillsManager.Instance.GetSkillByType(items[0].skillItemData.skillType);
            int level = skill.Level;
            ulong coins = PlayerData.Instance.userData.softCurrency;

            Steps.Do("UISkillItem.Signal_OnSkillUpgradeRelease");
            Assert.Equal(level + 1, skill.Level);
            Assert.Equal(coins - 100, PlayerData.Instance.userData.softCurrency);
            Steps.Do("frames:300"); // the upgrade's animation, to the new level shown
            Assert.Equal((level + 1).ToString(), items[0].tfLevel.text);

            Steps.Do("UISkillItem.Signal_OnInfoStatRelease");
            Assert.Equal("Power", UIRoot.Instance.infoSingleStatPanel.GetComponent<UIInfoSingleStat>().tfName.text);
            Steps.Do("UIInfoSingleStat.Signal_OnCloseRelease");
            Steps.Do("UISkillsPanel.Signal_OnBackRelease");
            Assert.False(UIRoot.Instance.skillsPanel.activeSelf);
            Assert.Equal("page MainPage, popup none", Steps.Do("UIHubPage.Signal_OnHomeRelease"));
        }
    }
}
