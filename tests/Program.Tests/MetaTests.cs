using System.Collections.Generic;
using System.IO;
using soccer;
using UnityEngine;
using Xunit;

// Meta jobs: career (8), achievements (14), leaderboards and weekly competition (16), special events (17), promotions (18).
public class MetaTests
{
    public MetaTests() { HeadlessLoop.Reset(); }

    static readonly string[] sheets = { "AISkillsGoalkeeper", "AISkillsStrikerFK", "AISkillsStrikerSR", "achievementsList", "bagsList", "ballsBonusList", "ballsList", "credits", "customItemsModifiers", "customizationBadgesList", "customizationBotConfig", "customizationItemGroup", "customizationItemTemplates", "customizationItemType", "customizationList", "dailySpin", "leaderboardsPrizesBonus", "leagues", "levelsList", "playerMatchesList", "playerMatchesListAdd", "pomProductsList", "pomRewards", "promoData", "promoExtraData", "purchasesExtraProducts", "purchasesList", "purchasesOtherList", "seasonalLeaderboardsCountries", "seasonalLeaderboardsPrizes", "shopSections", "skillsList", "specialPacks", "stadiumConfig", "stadiumSceneCareer", "targetsData", "tiersThreeAdd", "timedBagsList", "userRanks", "versionMatrixList", "videoAds", "wallsConfigurationList", "weatherCareer", "weatherFallbacks", "wheelItemsDistribution" };

    // ConfigurationManager loads its cached file at Start, as after a download; sheets not given are empty.
    static ConfigurationManager LoadConfiguration(string configuration, System.Action<ConfigurationManager> scene = null)
    {
        foreach (string sheet in sheets)
        {
            if (!configuration.Contains("\"" + sheet + "\""))
                configuration += ",\"" + sheet + "\":[]";
        }
        string cached = Path.Combine(Application.persistentDataPath, "configuration.json");
        File.WriteAllText(cached, "{\"version\":1,\"configuration\":{" + configuration + "}}");
        var manager = new GameObject("ConfigurationManager").AddComponent<ConfigurationManager>();
        if (scene != null)
            scene(manager);
        HeadlessLoop.Frame();
        File.Delete(cached);
        Assert.True(manager.dataReady);
        return manager;
    }

    // A configuration row: each cell holds its value under "_value".
    static string Row(params object[] cells)
    {
        var row = new List<string>();
        for (int i = 0; i < cells.Length; i += 2)
        {
            object value = cells[i + 1];
            row.Add("\"" + cells[i] + "\":{\"_value\":" + (value is string ? "\"" + value + "\"" : System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)) + "}");
        }
        return "{" + string.Join(",", row) + "}";
    }

    static object Call(object target, string method, params object[] args)
    {
        return target.GetType().GetMethod(method).Invoke(target, args);
    }

    // SpecialEventsManager is internal to the game's assembly: reached by name, its public members called as the server updates call them.
    static Component SpecialEvents()
    {
        new GameObject("SpecialEventsDownloadsManager").AddComponent<SpecialEventsDownloadsManager>();
        new GameObject("SoccerAnalyticsEvents").AddComponent<SoccerAnalyticsEvents>();
        return new GameObject("SpecialEventsManager").AddComponent(typeof(ConfigurationManager).Assembly.GetType("SpecialEventsManager"));
    }

    static string SpecialEventsManagerKey(string field)
    {
        return (string)typeof(ConfigurationManager).Assembly.GetType("SpecialEventsManager").GetField(field).GetValue(null);
    }

    // The promotion managers as the main scene holds them, with a "Shop" and a "Pom" promo system of one promo each.
    static void Promotions(string configuration, string shopPromo, string pomPromo)
    {
        PlayerData.Instance.userData = new PlayerData.UserData { id = "meta-promo-" + System.Guid.NewGuid() };
        var promotions = new GameObject("Promotions");
        promotions.AddComponent<SoccerPromotions>();
        promotions.AddComponent<SoccerPom>();
        promotions.AddComponent<SoccerTierPromotions>();
        promotions.AddComponent<SoccerStoreChanges>();
        promotions.AddComponent<UIPromoSmallBadgeStateManager>();
        LoadConfiguration(configuration, manager => manager.mcPromoSystems = new List<ConfigurationManager.PromoSystemData>
        {
            new ConfigurationManager.PromoSystemData { PromoSystemID = "Shop", LatestDataString = "{\"promos\":[" + shopPromo + "]}" },
            new ConfigurationManager.PromoSystemData { PromoSystemID = "Pom", LatestDataString = "{\"promos\":[" + pomPromo + "]}" },
        });
        HeadlessLoop.Frame();
    }

    static CareerStageData Stage(int id, int stars)
    {
        var stage = new CareerStageData { ID = id, numIdx = id };
        for (int i = 0; i < stars; i++)
            stage.StarsDataList.Add(new CareerManager.CareerStarsData(CareerManager.CareerStarsRewardType.score, i + 1));
        return stage;
    }

    static CareerManager Career(int chapter2RequiredStars)
    {
        var career = new GameObject("CareerManager").AddComponent<CareerManager>();
        var stages = new Dictionary<int, CareerStageData> { { 1, Stage(1, 3) }, { 2, Stage(2, 3) }, { 3, Stage(3, 3) } };
        var chapter1 = new CareerChapterData { ID = 1 };
        chapter1.stages.Add(stages[1]);
        chapter1.stages.Add(stages[2]);
        var chapter2 = new CareerChapterData { ID = 2, requiredStars = chapter2RequiredStars };
        chapter2.stages.Add(stages[3]);
        career.Initialize(new Dictionary<int, CareerChapterData> { { 1, chapter1 }, { 2, chapter2 } }, stages, null, null);
        career.OnConfigDataParsed();
        return career;
    }

    static AchievementsManager Achievements(string achievementsList)
    {
        LoadConfiguration("\"achievementsList\":[" + achievementsList + "]");
        PlayerData.Instance.userData = new PlayerData.UserData { id = "meta-achievements-" + System.Guid.NewGuid() };
        var manager = new GameObject("AchievementsManager").AddComponent<AchievementsManager>();
        HeadlessLoop.Frame();
        manager.Initialize();
        return manager;
    }

    // ServerConnection as the boot scene holds it (not connected: requests wait for a session and are not sent).
    static ServerConnection Connection()
    {
        var managers = new GameObject("BootManagers");
        managers.SetActive(false);
        var connection = managers.AddComponent<ServerConnection>();
        connection.serverDataList = new List<ServerData>();
        foreach (ServerData.ServerCategory category in System.Enum.GetValues(typeof(ServerData.ServerCategory)))
        {
            if (category != ServerData.ServerCategory.Production)
            {
                bool local = category == ServerData.ServerCategory.Local;
                connection.serverDataList.Add(new ServerData { category = category, url = "127.0.0.1", defaultForSet1 = local ? BuildConfigurationPredefinedSet.EDITOR : BuildConfigurationPredefinedSet.NONE, defaultForSet2 = local ? BuildConfigurationPredefinedSet.DEVELOPMENT : BuildConfigurationPredefinedSet.NONE, defaultForSet3 = local ? BuildConfigurationPredefinedSet.LIVE : BuildConfigurationPredefinedSet.NONE });
            }
        }
        managers.SetActive(true);
        return connection;
    }

    static cup_event_status_data CupStatus(int eventId, bool playing, int stageId, uint lives, int attempts, params int[] counters)
    {
        var status = new cup_event_status_data { current_chapter_id = eventId, is_playing = playing, current_stage_id = stageId, lives = lives, secs_to_coming_soon = -1, secs_to_start = -1, secs_to_end = 3600, secs_to_end_session = 3600, secs_to_ui_end = 3600, secs_to_last_continue = 7200, max_stage_id = stageId, attempt_count = attempts };
        status.winnings_count.AddRange(counters);
        return status;
    }

    [Fact]
    public void Career_stage_won_gives_stars_unlocks_the_next_stage_and_chapter_and_health_follows_the_server()
    {
        LoadConfiguration("\"general\":[{}]");
        CareerManager career = Career(5);
        var stages = career.StagesData;
        Assert.Equal(6, career.GetChapterData(1).maxStars);

        var status = new career_status_data { lives = 5, max_lives = 5 };
        career.SetupCareerStatus(status);
        Assert.Equal(1, career.GetCurrentStageId());
        Assert.False(stages[2].IsStageUnlocked());

        career.WonAtStage(1, 2);
        Assert.Equal(2, career.GetPlayerStars());
        Assert.Equal(2, career.GetCurrentStageId());
        Assert.True(stages[2].IsStagePlayable());
        career.WonAtStage(1, 3);
        Assert.Equal(3, career.GetPlayerStars());
        Assert.True(stages[1].IsCompleted());
        Assert.False(career.IsStagePlayable(1));

        career.WonAtStage(2, 1);
        Assert.Equal(2, career.GetCurrentStageId());
        Assert.False(career.IsChapterUnlocked(2));
        career.WonAtStage(2, 2);
        Assert.True(career.IsChapterUnlocked(2));

        status.lives = 4;
        status.secs_to_next_free_life = 600;
        status.stages.Add(new career_stage { id = 1, status = 3 });
        status.stages.Add(new career_stage { id = 2, status = 2 });
        career.SetupCareerStatus(status);
        Assert.Equal(4, career.Health);
        Assert.Equal(3, career.GetCurrentStageId());
        Assert.Equal(2, career.GetCurrentChapterID());
        Assert.True(career.NextFreeLifeRemainingTime() > 0);
    }

    [Fact]
    public void Achievement_counts_match_events_unlocks_its_levels_and_pays_on_collect()
    {
        AchievementsManager.completedAchiesLevels = null;
        AchievementsManager.achiLevelsToCollect = null;
        AchievementsManager manager = Achievements(Row("id", 7, "idAndroid", "none", "actionType", "match_end", "actionData", "CHECK(lVAR(isInCareer)) UPDATE(lVAR(score))", "titleTag", "ACHI_GOALS", "descriptionTag", "ACHI_GOALS_DESC", "levelIds", "101,102", "levelObjectives", "3,5", "prizes", "10,2", "prizeTypes", "coins,cash", "sortingOrder", 1));
        Achievement achievement = manager.GetAchievementsListCopy()[0];
        var unlocked = new List<int>();
        manager.OnAchievementLeveledUp += (sender, e) => unlocked.Add(e.level);

        manager.AchievementEvent<match_end>(new Dictionary<string, object> { { "isInCareer", false }, { "score", 4 } });
        Assert.Equal(0, achievement.LocalStep);
        manager.AchievementEvent<match_end>(new Dictionary<string, object> { { "isInCareer", true }, { "score", 2 } });
        Assert.False(achievement.IsCompleted);
        manager.AchievementEvent<match_end>(new Dictionary<string, object> { { "isInCareer", true }, { "score", 2 } });
        Assert.Equal(4, achievement.LocalStep);
        Assert.Equal(new List<int> { 0 }, unlocked);
        Assert.Equal(1, manager.GetCollectableAchievementsCount());
        Assert.Contains("101", AchievementsManager.achiLevelsToCollect);

        achievement.ManageCollect();
        Assert.Equal(10ul, PlayerData.Instance.userData.softCurrency);
        Assert.Equal(0, manager.GetCollectableAchievementsCount());
        achievement.ManageCollect();
        Assert.Equal(10ul, PlayerData.Instance.userData.softCurrency);

        manager.AchievementEvent<match_end>(new Dictionary<string, object> { { "isInCareer", true }, { "score", 1 } });
        Assert.Equal(new List<int> { 0, 1 }, unlocked);
        achievement.ManageCollect();
        Assert.Equal(2ul, PlayerData.Instance.userData.hardCurrency);
        Assert.Equal(1, manager.GetCompletedAchievementsCount());
    }

    [Fact]
    public void Weekly_competition_ranks_countries_finds_the_users_country_and_its_contributors_and_keeps_the_reward()
    {
        ServerConnection connection = Connection();
        var wcl = new GameObject("WclManager").AddComponent<WclManager>();
        HeadlessLoop.Frame();
        int scored = 0, updates = 0;
        wcl.OnUserScoredPoints += points => scored++;
        wcl.OnLeaderboardUpdate += () => updates++;
        var response = new seasonal_leaderboard_response { user_leaderboard = new leaderboard_country_entry { country_code = "ES", winnings = 40 } };
        response.country_leaderboard.Add(new leaderboard_country_entry { country_code = "ES", rank = 2, winnings = 500 });
        response.country_leaderboard.Add(new leaderboard_country_entry { country_code = "UK", rank = 1, winnings = 900 });

        wcl.OnRequestLeaderboardUpdate();
        Assert.True(wcl.leaderboardUpdateRequested);
        connection.SeasonalLeaderboardResponse(response);
        Assert.False(wcl.leaderboardUpdateRequested);
        Assert.Equal("UK", wcl.GetLeadearboardCountryAt(0).country_code);
        Assert.Null(wcl.GetLeadearboardCountryAt(2));
        Assert.Equal(2u, wcl.userCountry.rank);
        Assert.Equal(1, scored);
        connection.SeasonalLeaderboardResponse(response);
        Assert.Equal(1, scored);
        Assert.Equal(2, updates);

        var contributors = new seasonal_leaderboard_country_result { country_code = "ES" };
        contributors.top_contributors.Add(new leaderboard_entry { user_id = "b", rank = 3 });
        contributors.top_contributors.Add(new leaderboard_entry { user_id = "a", rank = 1 });
        connection.SeasonalLeaderboardTopContributorsResponse(contributors);
        Assert.Equal("a", wcl.GetTopContributorAt(0).user_id);
        Assert.Null(wcl.GetTopContributorAt(2));

        Assert.Equal(0, wcl.GetRewardPrize());
        wcl.OnRewardReceived(new seasonal_leaderboard_result { award = new leaderboard_award { type = leaderboard_award.result_type.CASH, amount = 25 } });
        Assert.Equal(25, wcl.GetRewardPrize());
        Assert.True(wcl.GetRewardIsCash());
    }

    [Fact]
    public void Cup_event_is_entered_progresses_by_stages_and_its_prizes_follow_the_collected_counters()
    {
        PlayerData.Instance.userData = new PlayerData.UserData { id = "meta-cup-" + System.Guid.NewGuid(), level = 4 };
        ServerConnection connection = Connection();
        Component events = SpecialEvents();
        LoadConfiguration("\"cupEventsList\":[" + Row("id", 5, "nameId", "cup_summer", "cupTypeName", "classic", "cupVariantName", "gold", "myCupItemId", 900, "numberOfLifes", 3) + "]"
            + ",\"cupEventsStagesList\":[" + Row("id", 53, "chapterId", 5, "position", 2, "cup", "gold", "rewardId", "final") + "," + Row("id", 51, "chapterId", 5, "position", 0) + "," + Row("id", 52, "chapterId", 5, "position", 1, "cup", "silver", "rewardId", "half") + "]"
            + ",\"cupEventsCupTypes\":[" + Row("cupTypeName", "classic", "cupVariantName", "gold") + "]"
            + ",\"cupEventsLoopPrizes\":[" + Row("rewardId", "half", "prizeId", "p_half", "coins", 100, "toAttempt", 0) + "," + Row("rewardId", "half", "prizeId", "p_half_again", "coins", 20, "fromAttempt", 1)
            + "," + Row("rewardId", "final", "prizeId", "p_final", "premiumCards", 2) + "]");
        var cupEvent = (SpecialEventDescription)Call(events, "GetEvent", 5);
        Assert.Equal(new List<int> { 51, 52, 53 }, cupEvent.stages.ConvertAll(stage => stage.stageId));
        Assert.Same(cupEvent, Call(events, "GetEventFromCupItemId", 900));

        Call(events, "SetActiveEvent", 5, false, 51, 3u, -1f, -1f, 3600f, 3600f, 3600f, 7200f, true, new List<int>(), 0, 0, 0, 0, 0, new List<int> { 0, 0 }, 0);
        var cup = (ActiveEventState)Call(events, "GetActiveEvent", false);
        Assert.True(cup.IsInOngoingState());
        Assert.False(cup.IsPlaying());
        Assert.Equal(1, Call(events, "GetEventSeen", 5));

        // entered: the server's updates of the event come through ServerConnection
        connection.SpecialEventEntryRequest();
        connection.OnSpecialEventUpdate(CupStatus(5, true, 51, 3, 1, 0, 0));
        Assert.True(cup.IsPlaying());
        Assert.False(cup.ShouldShowProgress());
        connection.OnSpecialEventUpdate(CupStatus(5, true, 52, 3, 1, 0, 0));
        Assert.True(cup.ShouldShowProgress());
        Assert.True(cup.ShouldReceiveCup(1));
        Assert.Equal(100, cup.GetRewards(1)[0].quantity);
        Assert.Equal(2, cup.GetRewards(2).FindAll(reward => reward.type == SpecialEventReward.Type.Premium).Count);
        Assert.False(cup.StageHasAnyPrize(0));

        connection.OnSpecialEventUpdate(CupStatus(5, true, 52, 2, 2, 1, 0));
        Assert.Equal(2u, cup.currentProgress.lifesRemaining);
        Assert.False(cup.ShouldReceiveCup(1));
        Assert.Equal(20, cup.GetRewards(1)[0].quantity);
        Assert.False(cup.IsCompleted());
    }

    [Fact]
    public void Promo_events_start_promos_and_the_pom_promo_ends_the_tier_promos_and_counts_the_owned_items()
    {
        Promotions("\"promoExtraData\":[" + Row("promoId", "pom_gold", "isPomPromo", "true") + "," + Row("promoId", "tier_sale") + "]"
            + ",\"pomRewards\":[" + Row("promoId", "pom_gold", "rewardProductId", 7001, "promoBagCardsCount", 5, "promoBagCategory", "gold") + "]"
            + ",\"pomProductsList\":[" + Row("promoId", "pom_gold", "productId", 7101, "productNeededQuantity", 2, "valueMultiplier", 1) + "," + Row("promoId", "pom_gold", "productId", 7102, "productNeededQuantity", 1, "valueMultiplier", 3) + "]",
            "{\"id\":\"tier_sale\",\"startEvent\":\"TIER_SALE_START_EVENT\",\"endEvent\":\"KILL_ALL_TIER_PROMOS\",\"timer\":true,\"duration\":600,\"replacements\":{\"coins_pack\":\"coins_pack_sale\"}}",
            "{\"id\":\"pom_gold\",\"startEvent\":\"POM_GOLD_START_EVENT\",\"endEvent\":\"POM_GOLD_KILL_EVENT\",\"actions\":[{\"type\":\"in_app_purchase\",\"parameter\":\"pom_item_a\"},{\"type\":\"in_app_purchase\",\"parameter\":\"pom_item_b\"}]}");
        var badges = UIPromoSmallBadgeStateManager.Instance;

        SoccerPromotions.Instance.TriggerPromotionEvent("TIER_SALE_START_EVENT");
        Assert.Equal("coins_pack_sale", SoccerStoreChanges.Instance.GetReplacementForProduct("coins_pack"));
        Assert.True(SoccerPromotions.Instance.GetBadgeRemainingTimeForPromo("tier_sale") > 590f);
        Assert.True(badges.IsBubbleNewDealVisible());
        Assert.Equal(1, SoccerPromotions.Instance.GetCountOfVisiblePromos());

        SoccerPromotions.Instance.TriggerPromotionEvent("POM_GOLD_START_EVENT");
        Assert.Equal(new List<string> { "pom_gold" }, SoccerPromotions.Instance.GetAllActivePromoIds());
        Assert.True(string.IsNullOrEmpty(SoccerStoreChanges.Instance.GetReplacementForProduct("coins_pack")));
        Assert.Equal("pom_gold", SoccerPom.Instance.GetActivePromoId());
        Assert.Equal(2, SoccerPom.Instance.GetNumAvailablePromoItems());
        Assert.Equal("pom_item_b", SoccerPom.Instance.GetPurchaseProductId(1));
        Assert.Equal(2, SoccerPom.Instance.GetNumRequiredItems(0));

        PlayerData.Instance.UpdateProduct("7101", soccer.user_info_update.type_enum.PRODUCT, 2);
        Assert.False(SoccerPom.Instance.IsElegibleForFinalPrize());
        PlayerData.Instance.UpdateProduct("7102", soccer.user_info_update.type_enum.PRODUCT, 1);
        Assert.True(SoccerPom.Instance.IsElegibleForFinalPrize());
        PlayerData.Instance.UpdateProduct("7001", soccer.user_info_update.type_enum.PRODUCT, 1);
        Assert.True(SoccerPom.Instance.HasBeenUnlocked());
        Assert.False(SoccerPom.Instance.IsElegibleForFinalPrize());

        SoccerPromotions.Instance.TriggerPromotionEvent("POM_GOLD_KILL_EVENT");
        Assert.False(SoccerPom.Instance.ExistsActivePromo);
        Assert.Equal(0, SoccerPromotions.Instance.GetCountOfVisiblePromos());
    }

    [Fact]
    public void Career_keeps_the_best_stars_holds_at_a_locked_chapter_and_counts_lives_and_server_rewards()
    {
        LoadConfiguration("\"general\":[" + Row("careerRefillLifeTime", 100) + "]");
        PlayerData.Instance.userData = new PlayerData.UserData { id = "meta-career-" + System.Guid.NewGuid(), hardCurrency = 1050 };
        CareerManager career = Career(6);
        var status = new career_status_data { lives = 2, max_lives = 5, secs_to_next_free_life = 600 };
        status.stages.Add(new career_stage { id = 1, status = 3 });
        status.stages.Add(new career_stage { id = 2, status = 2 });
        career.SetupCareerStatus(status);
        // stage 3 opens chapter 2, which needs 6 stars: the player stays on stage 2
        Assert.Equal(2, career.GetCurrentStageId());
        Assert.Equal(1, career.GetCurrentChapterID());
        Assert.False(career.IsStagePlayable(3));

        career.WonAtStage(2, 1);
        Assert.Equal(5, career.GetPlayerStars());
        Assert.Equal(2, career.StagesData[2].stars);
        career.WonAtStage(2, 3);
        Assert.Equal(6, career.GetPlayerStars());
        Assert.Equal(3, career.GetCurrentStageId());
        Assert.Equal(2, career.GetCurrentChapterID());

        // two lives to go after the next free one: 600 s then 100 s each
        Assert.InRange(career.TimeToFullLifes(), 790f, 800f);

        // the server has already paid the reward (CareerManager names cash SoftCurrencyName, as AssignRewardPrize does):
        // the prize panel's collect of the bucks leaves the balance as the server set it
        var reward = new career_reward();
        reward.prize.Add(new user_info_update { type = user_info_update.type_enum.SoftCurrencyName, delta_amount = 50 });
        career.CareerRewardReceived(reward);
        PlayerData.Instance.OnCareerClientRewardCollected(true, 50);
        PlayerData.Instance.AddHardCurrency(50);
        Assert.Equal(1050ul, PlayerData.Instance.userData.hardCurrency);
    }

    [Fact]
    public void Achievements_take_the_servers_completed_and_collected_levels_and_skip_other_client_versions()
    {
        AchievementsManager.completedAchiesLevels = new List<string> { "101", "102", "x" };
        AchievementsManager.achiLevelsToCollect = new List<string> { "102" };
        AchievementsManager manager = Achievements(Row("id", 7, "idAndroid", "none", "actionType", "match_end", "actionData", "UPDATE(1)", "levelIds", "101,102,103", "levelObjectives", "3,5,9", "prizes", "10,2,4", "prizeTypes", "coins,cash,cash", "sortingOrder", 2)
            + "," + Row("id", 8, "idAndroid", "none", "actionType", "match_end", "actionData", "UPDATE(1)", "levelIds", "201", "levelObjectives", "1", "prizes", "1", "prizeTypes", "coins", "sortingOrder", 1, "minVersion", ServerConnection.CLIENT_VERSION + 1));
        manager.AchiServerSynchReq();
        Achievement achievement = Assert.Single(manager.GetAchievementsListCopy());
        Assert.Equal(1, achievement.LocalCompleted);
        Assert.Equal(0, achievement.LocalCollected);
        Assert.Equal(5, achievement.LocalStep);

        achievement.ManageCollect();
        Assert.Equal(0ul, PlayerData.Instance.userData.softCurrency);
        Assert.Equal(2ul, PlayerData.Instance.userData.hardCurrency);

        manager.SetUpAchievementsForOtherUser(new List<int> { 101 });
        Assert.Equal(0, achievement.OtherUserCompleted);
        Assert.Equal(1, achievement.LocalCompleted);
    }

    [Fact]
    public void Achievement_actions_check_conditions_never_set_below_a_completed_level_and_stop_on_a_missing_value()
    {
        AchievementsManager.completedAchiesLevels = null;
        AchievementsManager.achiLevelsToCollect = null;
        AchievementsManager manager = Achievements(Row("id", 9, "idAndroid", "none", "actionType", "shot", "actionData", "CHECK(lVAR(speed)>2) SET(lVAR(speed))", "levelIds", "301,302", "levelObjectives", "4,6", "prizes", "1,1", "prizeTypes", "coins,coins", "sortingOrder", 1));
        Achievement achievement = manager.GetAchievementsListCopy()[0];
        manager.AchievementEvent<match_end>(new Dictionary<string, object> { { "speed", 5 } });
        Assert.Equal(0, achievement.LocalStep);
        manager.AchievementEvent<shot>(new Dictionary<string, object> { { "speed", 2 } });
        Assert.Equal(0, achievement.LocalStep);
        manager.AchievementEvent<shot>(new Dictionary<string, object> { { "speed", 5 } });
        Assert.Equal(0, achievement.LocalCompleted);
        manager.AchievementEvent<shot>(new Dictionary<string, object> { { "speed", 3 } });
        Assert.Equal(4, achievement.LocalStep);
        manager.AchievementEvent<shot>(new Dictionary<string, object> { { "power", 9 } });
        Assert.Equal(4, achievement.LocalStep);
    }

    [Fact]
    public void Cup_event_shows_after_coming_soon_prizes_by_player_level_and_a_cup_won_long_ago_is_hidden_until_won_again()
    {
        PlayerData.Instance.userData = new PlayerData.UserData { id = "meta-cup-rules-" + System.Guid.NewGuid(), level = 7 };
        PlayerPrefs.SetInt(PlayerData.Instance.userData.id + SpecialEventsManagerKey("PP_SESSIONS_LAST_WON_CUP_KEY"), 3);
        Component events = SpecialEvents();
        LoadConfiguration("\"cupEventsList\":[" + Row("id", 6, "nameId", "cup_winter") + "]"
            + ",\"cupEventsStagesList\":[" + Row("id", 61, "chapterId", 6, "position", 0, "cup", "bronze", "rewardId", "r") + "," + Row("id", 62, "chapterId", 6, "position", 1) + "]"
            + ",\"cupEventsCupTypes\":[]"
            + ",\"cupEventsLoopPrizes\":[" + Row("rewardId", "r", "prizeId", "low", "coins", 10, "fromLevel", 1, "toLevel", 5) + "," + Row("rewardId", "r", "prizeId", "high", "coins", 99, "fromLevel", 6) + "]");

        // the server reports the cup already won: the fourth session since then no longer shows it
        Call(events, "SetActiveEvent", 6, false, 99, 0u, -1f, -1f, 3600f, 3600f, 3600f, 7200f, false, new List<int>(), 0, 0, 99, 99, 1, new List<int> { 1 }, 0);
        Assert.False((bool)Call(events, "HasActiveEvent"));

        Call(events, "UnsetActiveEvent");
        Call(events, "SetActiveEvent", 6, false, 61, 3u, 0.5f, 100f, 3600f, 3600f, 3600f, 7200f, true, new List<int>(), 0, 0, 0, 0, 0, new List<int> { 0 }, 0);
        Assert.False((bool)Call(events, "HasActiveEvent"));
        HeadlessLoop.Run(90);
        var cup = (ActiveEventState)Call(events, "GetActiveEvent", false);
        Assert.True(cup.IsInComingSoonState());
        Assert.Equal(99, cup.GetRewards(0)[0].quantity);
        cup.playerStartLevel = 3;
        Assert.Equal(10, cup.GetRewards(0)[0].quantity);

        Call(events, "UpdateActiveEvent", true, 99, 3u, -1f, -1f, 3600f, 3600f, 3600f, 7200f, false, new List<int>(), 0, 0, 99, 61, 1, new List<int> { 1 }, 3);
        Assert.True(cup.IsCompleted());
        Assert.Equal(0, (int)Call(events, "GetSessionsFromLastCupWinning"));
        Assert.True((bool)Call(events, "HasActiveEvent"));
    }

    [Fact]
    public void Pom_promo_with_its_prize_claimed_sessions_ago_shuts_itself_down_and_leaves_the_tier_promos()
    {
        PlayerPrefs.SetInt("ppk_scwcp", 1);
        Promotions("\"promoExtraData\":[" + Row("promoId", "pom_silver", "isPomPromo", "true") + "]"
            + ",\"pomRewards\":[" + Row("promoId", "pom_silver", "rewardProductId", 7201, "promoBagCardsCount", 3, "promoBagCategory", "silver") + "]"
            + ",\"pomProductsList\":[" + Row("promoId", "pom_silver", "productId", 7202, "productNeededQuantity", 1, "valueMultiplier", 1) + "]",
            "{\"id\":\"tier_deal\",\"startEvent\":\"TIER_DEAL_START_EVENT\",\"endEvent\":\"KILL_ALL_TIER_PROMOS\"}",
            "{\"id\":\"pom_silver\",\"startEvent\":\"POM_SILVER_START_EVENT\",\"endEvent\":\"POM_SILVER_KILL_EVENT\"}");
        PlayerData.Instance.UpdateProduct("7201", soccer.user_info_update.type_enum.PRODUCT, 1);

        SoccerPromotions.Instance.TriggerPromotionEvent("TIER_DEAL_START_EVENT");
        SoccerPromotions.Instance.TriggerPromotionEvent("POM_SILVER_START_EVENT");
        Assert.False(SoccerPom.Instance.ExistsActivePromo);
        Assert.Equal(new List<string> { "tier_deal" }, SoccerPromotions.Instance.GetAllActivePromoIds());
        Assert.Equal(0, PlayerPrefs.GetInt("ppk_scwcp"));
    }

    [Fact]
    public void Weekly_competition_tickets_are_the_owned_quantity_of_the_active_events_ticket_product()
    {
        PlayerData.Instance.userData = new PlayerData.UserData { id = "meta-tickets-" + System.Guid.NewGuid() };
        var wcl = new GameObject("WclManager").AddComponent<WclManager>();
        Component events = SpecialEvents();
        LoadConfiguration("\"purchasesList\":[" + Row("id", "wc_ticket", "productId", 8001, "amount", 1, "price", 50) + "]"
            + ",\"cupEventsList\":[" + Row("id", 7, "ticketProductId", "wc_ticket", "customEventTag", "world") + "],\"cupEventsStagesList\":[],\"cupEventsCupTypes\":[]");
        Assert.Equal(-1, wcl.GetTicketsQuantity());

        Call(events, "SetActiveEvent", 7, false, 0, 1u, -1f, -1f, 3600f, 3600f, 3600f, 7200f, false, new List<int>(), 0, 0, 0, 0, 0, new List<int>(), 0);
        Assert.Equal(0, wcl.GetTicketsQuantity());
        PlayerData.Instance.UpdateProduct("wc_ticket", soccer.user_info_update.type_enum.PRODUCT, 2);
        Assert.Equal(2, wcl.GetTicketsQuantity());
    }

    [Fact]
    public void Cup_event_reward_from_the_server_pays_and_is_kept_and_the_session_running_out_asks_the_server_which_ends_it()
    {
        PlayerData.Instance.userData = new PlayerData.UserData { id = "meta-cup-end-" + System.Guid.NewGuid() };
        ServerConnection connection = Connection();
        Component events = SpecialEvents();
        LoadConfiguration("\"purchasesList\":[" + Row("id", "coins_100", "productId", 9001, "amount", 100, "price", 0, "productType", "type_coins") + "," + Row("id", "cup_ticket", "productId", 9002, "amount", 1, "price", 10) + "]"
            + ",\"cupEventsList\":[" + Row("id", 8, "ticketProductId", "cup_ticket") + "],\"cupEventsStagesList\":[" + Row("id", 81, "chapterId", 8, "position", 0) + "],\"cupEventsCupTypes\":[]");
        Call(events, "SetActiveEvent", 8, false, 81, 3u, -1f, -1f, 3f, 1.5f, 3f, 4f, false, new List<int>(), 0, 0, 81, 81, 1, new List<int>(), 0);
        var cup = (ActiveEventState)Call(events, "GetActiveEvent", false);
        bool ended = false;
        cup.OnEventEnd += (sender, e) => ended = true;

        var reward = new bag_response();
        reward.items_won.Add(new item_won { items_id = 9001, quantity = 100 });
        reward.items_won.Add(new item_won { items_id = 9002, quantity = 1 });
        connection.OnSpecialEventReward(reward);
        Assert.Equal(100ul, PlayerData.Instance.userData.softCurrency);
        Assert.Equal(1, PlayerData.Instance.GetProductInfo(9002).quantity);
        Assert.Equal(BagsProduct.BagsProductType.eventTicket, cup.GetLastCupReward()[1].type);

        HeadlessLoop.Run(130);
        Assert.Same(cup, events.GetType().GetField("pendingActiveEvent").GetValue(events));
        Assert.False((bool)Call(events, "HasActiveEvent"));
        connection.OnSpecialEventUpdate(null);
        Assert.True(ended);
        Assert.Null(Call(events, "GetActiveEvent", true));
    }
}
