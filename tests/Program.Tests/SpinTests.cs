using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Spin and win (job 15): the server's spin answer through ServerConnection's handler to the wheel, the wallet and the free spin clock.
public class SpinTests
{
    static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    // The wheel panel as its prefab nests it: the wheel and its items, set up with the configuration's free prizes.
    static UIWheelPanel MakeWheelPanel()
    {
        var item = new GameObject("WheelItem", typeof(RectTransform)).AddComponent<UIWheelItem>();
        item.tfLabel_Big = Child<Text>(item.gameObject, "Big");
        item.tfLabel_Small = Child<Text>(item.gameObject, "Small");
        item.icon = Child<Image>(item.gameObject, "Icon");
        item.bagGlowAnim = Child<Animation>(item.gameObject, "BagGlow");
        item.bgBlinkAnim = Child<Animation>(item.gameObject, "BgBlink");
        EconomyTests.Make<UIData>().softCurrencyIcons = new List<Sprite> { null, null, null };

        var panelGo = UIRoot.Instance.wheelPanel = new GameObject("WheelPanel");
        panelGo.SetActive(false);
        var panel = panelGo.AddComponent<UIWheelPanel>();
        panel.spinAndWinWheel = Child<UISpinAndWinWheel>(panelGo, "Wheel");
        panel.spinAndWinWheel.wheelItemPrefab = item.gameObject;
        panel.spinAndWinWheel.wheelItemsParent = new GameObject("Items");
        panel.spinAndWinWheel.Initialize(10);
        List<SpinAndWinData.SpinPrize> prizes = ConfigurationManager.Instance.GetSpinPrizesFree();
        for (int i = 0; i < 10; i++)
            panel.spinAndWinWheel.SetupWheelItem(i, prizes[i % prizes.Count]);
        return panel;
    }

    [Fact]
    public void Free_spin_prize_reaches_the_wallet_and_the_next_free_spin_waits_its_time()
    {
        HeadlessLoop.Reset();
        PlayerData.Instance.userData = new PlayerData.UserData();
        EconomyTests.MakeManagers();
        EconomyTests.MakeServerConnection();
        EconomyTests.LoadConfiguration(new Dictionary<string, object[]>
        {
            ["dailySpin"] = new object[]
            {
                EconomyTests.Row("type", "coins", "amount", 100, "category", 1, "isGoldSpinPrize", "no"),
                EconomyTests.Row("type", "coins", "amount", 250, "category", 2, "isGoldSpinPrize", "no"),
            },
        });
        EconomyTests.MakeUIRoot();
        MakeWheelPanel();
        PlayerData.Instance.userData.softCurrency = 10;
        PlayerData.Instance.SetDailySpinOwned(1);

        typeof(ServerConnection).GetMethod("SpinResponse", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(ServerConnection.Instance, new object[]
        {
            new soccer.spin_result
            {
                result = soccer.spin_result.result_enum.RESULT_OK,
                prize = new soccer.user_info_update { type = soccer.user_info_update.type_enum.soft_currency, delta_amount = 250, final_amount = 260 },
                spins_left = 1,
                secs_until_next_free_bonus_spin = 86400,
            },
        });

        Assert.Equal(260UL, PlayerData.Instance.userData.softCurrency);
        Assert.Equal(1, PlayerData.Instance.GetDailySpinLeft());
        Assert.False(GameManager.FreeSpinAvailable);
        Assert.Equal(86400f, ServerConnection.Instance.FreeSpinSecsUntilNext);
    }
}
