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
    static ConfigurationManager LoadConfiguration(string configuration)
    {
        foreach (string sheet in sheets)
        {
            if (!configuration.Contains("\"" + sheet + "\""))
                configuration += ",\"" + sheet + "\":[]";
        }
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "configuration.json"), "{\"version\":1,\"configuration\":{" + configuration + "}}");
        var manager = new GameObject("ConfigurationManager").AddComponent<ConfigurationManager>();
        HeadlessLoop.Frame();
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
            row.Add("\"" + cells[i] + "\":{\"_value\":" + (value is string ? "\"" + value + "\"" : value is bool ? value.ToString().ToLower() : System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)) + "}");
        }
        return "{" + string.Join(",", row) + "}";
    }

    static object Call(object target, string method, params object[] args)
    {
        return target.GetType().GetMethod(method).Invoke(target, args);
    }

    static CareerStageData Stage(int id, int stars)
    {
        var stage = new CareerStageData { ID = id, numIdx = id };
        for (int i = 0; i < stars; i++)
            stage.StarsDataList.Add(new CareerManager.CareerStarsData(CareerManager.CareerStarsRewardType.score, i + 1));
        return stage;
    }

    [Fact]
    public void Career_stage_won_gives_stars_unlocks_the_next_stage_and_chapter_and_health_follows_the_server()
    {
        LoadConfiguration("\"general\":[{}]");
        var career = new GameObject("CareerManager").AddComponent<CareerManager>();
        var stages = new Dictionary<int, CareerStageData> { { 1, Stage(1, 3) }, { 2, Stage(2, 3) }, { 3, Stage(3, 3) } };
        var chapter1 = new CareerChapterData { ID = 1 };
        chapter1.stages.Add(stages[2]);
        chapter1.stages.Add(stages[1]);
        var chapter2 = new CareerChapterData { ID = 2, requiredStars = 5 };
        chapter2.stages.Add(stages[3]);
        career.Initialize(new Dictionary<int, CareerChapterData> { { 1, chapter1 }, { 2, chapter2 } }, stages, null, null);
        career.OnConfigDataParsed();
        Assert.Equal(6, chapter1.maxStars);
        Assert.Equal(1, stages[2].stageIndexOfChapter);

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
        LoadConfiguration("\"achievementsList\":[" + Row("id", 7, "idAndroid", "none", "actionType", "match_end", "actionData", "CHECK(lVAR(isInCareer)) UPDATE(lVAR(score))", "titleTag", "ACHI_GOALS", "descriptionTag", "ACHI_GOALS_DESC", "levelIds", "101,102", "levelObjectives", "3,5", "prizes", "10,2", "prizeTypes", "coins,cash", "sortingOrder", 1) + "]");
        PlayerData.Instance.userData = new PlayerData.UserData { id = "meta-achievements-" + System.Guid.NewGuid() };
        AchievementsManager.completedAchiesLevels = null;
        AchievementsManager.achiLevelsToCollect = null;
        var manager = new GameObject("AchievementsManager").AddComponent<AchievementsManager>();
        HeadlessLoop.Frame();
        manager.Initialize();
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
        var wcl = new GameObject("WclManager").AddComponent<WclManager>();
        HeadlessLoop.Frame();
        int scored = 0, updates = 0;
        wcl.OnUserScoredPoints += points => scored++;
        wcl.OnLeaderboardUpdate += () => updates++;
        var response = new seasonal_leaderboard_response { user_leaderboard = new leaderboard_country_entry { country_code = "ES", winnings = 40 } };
        response.country_leaderboard.Add(new leaderboard_country_entry { country_code = "ES", rank = 2, winnings = 500 });
        response.country_leaderboard.Add(new leaderboard_country_entry { country_code = "UK", rank = 1, winnings = 900 });

        wcl.OnLeaderboardReceived(response);
        Assert.Equal("UK", wcl.GetLeadearboardCountryAt(0).country_code);
        Assert.Null(wcl.GetLeadearboardCountryAt(2));
        Assert.Equal(2u, wcl.userCountry.rank);
        Assert.Equal(1, scored);
        wcl.OnLeaderboardReceived(response);
        Assert.Equal(1, scored);
        Assert.Equal(2, updates);

        var contributors = new seasonal_leaderboard_country_result { country_code = "ES" };
        contributors.top_contributors.Add(new leaderboard_entry { user_id = "b", rank = 3 });
        contributors.top_contributors.Add(new leaderboard_entry { user_id = "a", rank = 1 });
        wcl.OnCountryLeaderboardReceived(contributors);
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
        new GameObject("SpecialEventsDownloadsManager").AddComponent<SpecialEventsDownloadsManager>();
        new GameObject("SoccerAnalyticsEvents").AddComponent<SoccerAnalyticsEvents>();
        // SpecialEventsManager is internal to the game's assembly: reached by name, its public members called as the server updates call them.
        Component events = new GameObject("SpecialEventsManager").AddComponent(typeof(ConfigurationManager).Assembly.GetType("SpecialEventsManager"));
        LoadConfiguration("\"cupEventsList\":[" + Row("id", 5, "nameId", "cup_summer", "cupTypeName", "classic", "cupVariantName", "gold", "myCupItemId", 900, "numberOfLifes", 3) + "]"
            + ",\"cupEventsStagesList\":[" + Row("id", 53, "chapterId", 5, "position", 2, "cup", "gold", "rewardId", "final") + "," + Row("id", 51, "chapterId", 5, "position", 0) + "," + Row("id", 52, "chapterId", 5, "position", 1, "cup", "silver", "rewardId", "half") + "]"
            + ",\"cupEventsCupTypes\":[" + Row("cupTypeName", "classic", "cupVariantName", "gold") + "]"
            + ",\"cupEventsLoopPrizes\":[" + Row("rewardId", "half", "prizeId", "p_half", "coins", 100, "toAttempt", 0) + "," + Row("rewardId", "half", "prizeId", "p_half_again", "coins", 20, "fromAttempt", 1)
            + "," + Row("rewardId", "final", "prizeId", "p_final", "premiumCards", 2) + "]");
        var cupEvent = (SpecialEventDescription)Call(events, "GetEvent", 5);
        Assert.Equal(new List<int> { 51, 52, 53 }, cupEvent.stages.ConvertAll(stage => stage.stageId));
        Assert.Same(cupEvent, Call(events, "GetEventFromCupItemId", 900));

        var counters = new List<int> { 0, 0 };
        Call(events, "SetActiveEvent", 5, false, 51, 3u, -1f, -1f, 3600f, 3600f, 3600f, 7200f, true, new List<int>(), 0, 0, 0, 0, 0, counters, 0);
        var cup = (ActiveEventState)Call(events, "GetActiveEvent", false);
        Assert.True(cup.IsInOngoingState());
        Assert.False(cup.IsPlaying());
        Assert.Equal(1, Call(events, "GetEventSeen", 5));

        Call(events, "UpdateActiveEvent", true, 51, 3u, -1f, -1f, 3600f, 3600f, 3600f, 7200f, false, new List<int>(), 0, 0, 51, 51, 1, counters, 0);
        Call(events, "UpdateActiveEvent", true, 52, 3u, -1f, -1f, 3600f, 3600f, 3600f, 7200f, false, new List<int>(), 0, 0, 52, 51, 1, counters, 0);
        Assert.True(cup.ShouldShowProgress());
        Assert.True(cup.ShouldReceiveCup(1));
        Assert.Equal(100, cup.GetRewards(1)[0].quantity);
        Assert.Equal(2, cup.GetRewards(2).FindAll(reward => reward.type == SpecialEventReward.Type.Premium).Count);
        Assert.False(cup.StageHasAnyPrize(0));

        Call(events, "UpdateActiveEvent", true, 52, 2u, -1f, -1f, 3600f, 3600f, 3600f, 7200f, false, new List<int>(), 0, 0, 52, 52, 2, new List<int> { 1, 0 }, 0);
        Assert.Equal(2u, cup.currentProgress.lifesRemaining);
        Assert.False(cup.ShouldReceiveCup(1));
        Assert.Equal(20, cup.GetRewards(1)[0].quantity);
        Assert.False(cup.IsCompleted());
    }
}
