using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Soccer;
using UnityEngine;
using Xunit;

// Shop, bags, customization, skills and spin and win, through the game's managers on the frame loop.
public class EconomyTests
{
    static readonly string[] Sheets =
    {
        "versionMatrixList", "purchasesOtherList", "purchasesList", "purchasesExtraProducts", "shopSections", "playerMatchesList",
        "leaderboardsPrizesBonus", "promoData", "promoExtraData", "dailySpin", "wheelItemsDistribution", "ballsList", "ballsBonusList",
        "customItemsModifiers", "customizationList", "customizationItemType", "customizationItemGroup", "customizationItemTemplates",
        "customizationBadgesList", "customizationBotConfig", "skillsList", "bagsList", "timedBagsList", "videoAds", "achievementsList",
        "targetsData", "AISkillsStrikerSR", "AISkillsStrikerFK", "AISkillsGoalkeeper", "specialPacks", "cupEventsLoopPrizes",
        "weatherFallbacks", "seasonalLeaderboardsCountries", "seasonalLeaderboardsPrizes", "levelsList", "userRanks", "leagues",
    };

    public EconomyTests()
    {
        HeadlessLoop.Reset();
        PlayerData.Instance.userData = new PlayerData.UserData();
    }

    // The configuration as the game's configuration file holds it: sheets of rows, each cell a {"_value": ...}.
    static ConfigurationManager LoadConfiguration(Dictionary<string, object[]> sheets)
    {
        var json = new StringBuilder("{\"version\":1,\"configuration\":{");
        json.Append(string.Join(",", Sheets.Union(sheets.Keys).Select(sheet => "\"" + sheet + "\":[" + string.Join(",",
            (sheets.TryGetValue(sheet, out object[] rows) ? rows : new object[0]).Select(row => "{" + string.Join(",",
                ((Dictionary<string, object>)row).Select(cell => "\"" + cell.Key + "\":{\"_value\":" + (cell.Value is string s ? "\"" + s + "\"" : cell.Value.ToString()) + "}")) + "}")) + "]")));
        json.Append("}}");
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "configuration.json"), json.ToString());
        var configuration = new GameObject("ConfigurationManager").AddComponent<ConfigurationManager>();
        HeadlessLoop.Frame();
        Assert.True(configuration.dataReady);
        return configuration;
    }

    static T Make<T>() where T : Component
    {
        return new GameObject(typeof(T).Name).AddComponent<T>();
    }

    // The managers that the economy paths reach, each on its own object as the game's scenes hold them.
    static void MakeManagers()
    {
        Make<TimeManager>();
        Make<GameplayManager>();
        Make<BallsManager>();
        Make<AchievementsManager>();
        Make<UIManager>();
        Make<SkillsManager>();
    }

    static Dictionary<string, object> Row(params object[] cells)
    {
        var row = new Dictionary<string, object>();
        for (int i = 0; i < cells.Length; i += 2)
            row[(string)cells[i]] = cells[i + 1];
        return row;
    }

    [Fact]
    public void Skill_upgrade_spends_its_level_price_and_raises_the_level()
    {
        LoadConfiguration(new Dictionary<string, object[]>
        {
            ["purchasesOtherList"] = new object[] { Row("id", 1, "type", "skill", "productId", 6001, "priceList", "100,250", "currencyList", "coins,cash") },
            ["skillsList"] = new[] { "POWER", "ACCURACY", "CURVE", "GLOVES" }.Select((type, i) => (object)Row("id", 6001 + i, "quantityId", 6501 + i, "type", type,
                "maxValuePerLevel", "2,5,9", "icon", type, "title", type, "desc", type, "skillColor", "255,0,0")).ToArray(),
        });
        MakeManagers();
        SkillsManager skills = SkillsManager.Instance;
        skills.Initialize(ConfigurationManager.Instance.getSkillList());
        PlayerData.Instance.userData.softCurrency = 150;

        PlayerData.Instance.UpdateProduct("6501", soccer.user_info_update.type_enum.pq, 5);
        Skill power = skills.GetSkillByType(SkillTypes.POWER);
        Assert.Equal(5, power.Quantity);
        Assert.True(power.CanLevelUp());
        Assert.Equal(100, power.UpgradeCost);
        Assert.Equal(CostData.CurrencyType.SoftCurrency, power.CostType);

        skills.OnUpgradeSkillResults(new soccer.purchase_other_result { result = soccer.purchase_other_result.result_enum.result_success, purchase_id = "6001" });
        Assert.Equal(2, power.Level);
        Assert.Equal(50UL, PlayerData.Instance.userData.softCurrency);
        Assert.False(power.CanLevelUp());
        Assert.Equal(250, power.UpgradeCost);
        Assert.Equal(CostData.CurrencyType.HardCurrency, power.CostType);
    }
}
