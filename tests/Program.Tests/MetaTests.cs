using System.Collections.Generic;
using System.IO;
using soccer;
using UnityEngine;
using Xunit;

// Meta jobs: career (8); achievements (14), leaderboards (16) and profile (22) through the host's scenes from the booted main page.
public class MetaTests
{
    public MetaTests() { FreshStart.Reset(); }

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
    public void Achievement_done_by_a_bot_match_is_collected_from_the_profile_and_kept_by_the_server_over_the_next_start()
    {
        using (var server = new Host.GameServerProcess(Host.Boot.RepoRoot()))
        {
            ulong coins;
            using (var boot = new Host.Boot(server))
            {
                Assert.Null(boot.Failure);
                // a bot match's end counts for the served achievement: its level is done
                BotMatch();
                Assert.Equal(1, AchievementsManager.Instance.GetCollectableAchievementsCount(false));

                Assert.Equal("page TiersPage, popup none", Host.Steps.Do("UIStartPageMenu.Signal_OnPlayFreeKicksRelease"));
                Host.Steps.Do("UIUserPanel.Signal_OnUserProfileClick");
                Assert.True(UIRoot.Instance.UserProfilePanel.gameObject.activeSelf);
                Host.Steps.Do("UIUserProfilePanel.Signal_OnBackRelease:false"); // left by its back, and opened again
                Assert.False(UIRoot.Instance.UserProfilePanel.gameObject.activeSelf);
                Host.Steps.Do("UIUserPanel.Signal_OnUserProfileClick");
                Assert.Equal("page TiersPage, popup AchievementsPanel", Host.Steps.Do("UIUserProfilePanel.Signal_OnAchiRelease"));
                Assert.Equal(1, AchievementsManager.Instance.GetTotalAchievementsCount(false));
                Assert.NotEmpty(UIManager.Instance.FrontPopup.GetComponentsInChildren<UIAchievementItem>(true));
                coins = PlayerData.Instance.userData.softCurrency;
                Host.Steps.Do("UIAchievementItem.Signal_OnCollectRelease"); // paid with the server's answer
                Assert.Equal(coins + 100, PlayerData.Instance.userData.softCurrency);
                Assert.Equal(0, AchievementsManager.Instance.GetCollectableAchievementsCount(false));
            }
            FreshStart.Reset();
            using (var again = new Host.Boot(server)) // the same guest: its wallet and its collected level as the server keeps them
            {
                Assert.Null(again.Failure);
                Assert.Equal(coins + 100, PlayerData.Instance.userData.softCurrency);
                Assert.Equal(new List<string> { "101" }, AchievementsManager.completedAchiesLevels);
                Assert.Empty(AchievementsManager.achiLevelsToCollect);
                Assert.Equal(0, AchievementsManager.Instance.GetCollectableAchievementsCount(false));
            }
        }
    }

    [Fact]
    public void Leaderboards_from_the_tiers_user_panel_show_the_servers_answer_with_no_rows_before_any_match()
    {
        using (var boot = new Host.Boot())
        {
            Assert.Null(boot.Failure);
            Host.Steps.Do("UIStartPageMenu.Signal_OnPlayFreeKicksRelease");
            Assert.Equal("page TiersPage, popup LeaderboardPopup", Host.Steps.Do("UIUserPanel.Signal_OnLeaderboardsClick"));
            var popup = UIManager.Instance.FrontPopup.GetComponent<UILeaderboardPopup>();
            Assert.Empty(popup.itemsContainer.GetComponentsInChildren<UILeaderboardItem>(true)); // the server ranks players with games played
            Assert.Equal("page TiersPage, popup none", Host.Steps.Do("UILeaderboardPopup.Signal_OnCloseRelease"));
            Host.Steps.Do("UIUserPanel.Signal_OnUserProfileClick"); // with no popup in front, the user panel's buttons work again
            Assert.True(UIRoot.Instance.UserProfilePanel.gameObject.activeSelf);
        }
    }

    // A free-kick match against the bot, a swipe a turn to its reward page, then the main page: the player is ranked.
    static void BotMatch()
    {
        Host.Steps.Do("UIStartPageMenu.Signal_OnPlayFreeKicksRelease");
        Host.Steps.Do("UITierItem.Signal_OnPressed");
        for (int frame = 0; frame < 4000 && UIManager.Instance.ActivePageName != "IngamePage"; frame++) Host.Boot.Frame();
        string where = "";
        for (int shot = 0; shot < 22 && !where.StartsWith("page RewardPage"); shot++)
        {
            Host.Steps.Do("swipe:960,150,960,600");
            where = Host.Steps.Do("frames:300");
        }
        Assert.Equal("page MainPage, popup none", Host.Steps.Do("UIRewardPage.Signal_OnContinueRelease"));
    }

    // After a match the player is ranked: the row tapped shows that player's data panel, filled with the server's answer, and closes.
    [Fact]
    public void A_leaderboard_row_after_a_match_shows_that_players_data_from_the_server_and_closes()
    {
        using (var boot = new Host.Boot())
        {
            Assert.Null(boot.Failure);
            BotMatch();

            Host.Steps.Do("UIStartPageMenu.Signal_OnPlayFreeKicksRelease");
            Host.Steps.Do("UIUserPanel.Signal_OnLeaderboardsClick");
            Host.Steps.Do("frames:120");
            Host.Steps.Do("UILeaderboardItem.Signal_OnClickRelease");
            var panel = UIRoot.Instance.userDataPanel.GetComponent<UIUserDataPanel>();
            Assert.True(panel.gameObject.activeSelf);
            for (int frame = 0; frame < 300 && panel.userDataHeader.tfName.text == ""; frame++) Host.Boot.Frame();
            Assert.Equal(PlayerData.Instance.userData.diplay_name, panel.userDataHeader.tfName.text);
            Assert.NotEqual("", panel.userDataContent.tfWinRate.text); // the content filled too (its reset empties it)
            Host.Steps.Do("UIUserDataPanel.Signal_OnCloseRelease:false");
            Host.Steps.Do("frames:60");
            Assert.False(panel.gameObject.activeSelf);
        }
    }

    // The leaderboards' season ends with the special event: the next start shows the ranked player's prize (the served
    // configuration's for the world's rank 1, 10 cash, held back until collected), the season's last results, and the collect pays.
    [Fact]
    public void Leaderboards_season_ended_with_the_event_shows_its_prize_and_last_results_at_the_next_start_and_the_collect_pays()
    {
        using (var server = new Host.GameServerProcess(Host.Boot.RepoRoot(), eventLength: 10))
        {
            using (var boot = new Host.Boot(server))
            {
                Assert.Null(boot.Failure);
                BotMatch();
                Assert.False(UIRoot.Instance.competitionPrizePanel.activeSelf);
            }
            FreshStart.Reset();
            using (var again = new Host.Boot(server))
            {
                Assert.Null(again.Failure);
                Host.Steps.Do("frames:60");
                var panel = UIRoot.Instance.competitionPrizePanel.GetComponent<UICompetitionPrizePanel>();
                Assert.True(panel.gameObject.activeSelf);
                Assert.True(panel.worldGo.activeSelf);
                Assert.True(panel.worldGo.transform.Find("icon_cash").gameObject.activeSelf);
                Assert.Equal("10", panel.worldGo.transform.Find("tfPrizeAmount").GetComponent<UnityEngine.UI.Text>().text);

                Host.Steps.Do("UICompetitionPrizePanel.Signal_OnLastWeekResultsRelease:9");
                var lastResults = UIRoot.Instance.leaderboardLastResultsPanel.GetComponent<UILeaderboardLastResults>();
                Assert.True(lastResults.gameObject.activeSelf);
                Assert.False(lastResults.noResultsGo.activeSelf);
                Assert.Contains(lastResults.GetComponentsInChildren<UILeaderboardItem>(), row => row.gameObject.name == "player_item" || row.gameObject.name.StartsWith("item"));
                Host.Steps.Do("UILeaderboardLastResults.Signal_OnCloseRelease");
                Assert.False(lastResults.gameObject.activeSelf);

                ulong cash = PlayerData.Instance.userData.hardCurrency;
                Host.Steps.Do("UICompetitionPrizePanel.Signal_OnContinueRelease");
                Assert.Equal(cash + 10, PlayerData.Instance.userData.hardCurrency);
                Host.Steps.Do("frames:120"); // its exit
                Assert.False(panel.gameObject.activeSelf);
            }
        }
    }

    [Fact]
    public void Special_event_entered_from_the_main_page_badge_is_played_from_its_first_stage()
    {
        using (var boot = new Host.Boot())
        {
            Assert.Null(boot.Failure);
            Assert.Equal("page MainPage, popup SpecialEventEnterPopup", Host.Steps.Do("UISpecialEventBadge.Signal_OnEventTap"));
            Assert.Equal("page SpecialEventProgressPage, popup none", Host.Steps.Do("UISpecialEventEnterPopup.Signal_OnEnterRelease"));
            var events = Object.FindObjectOfType(typeof(UIRoot).Assembly.GetType("SpecialEventsManager")); // internal to the game
            var cupEvent = (ActiveEventState)events.GetType().GetMethod("GetActiveEvent").Invoke(events, new object[] { false });
            Assert.True(cupEvent.IsPlaying());
            Assert.Equal(cupEvent.thisEvent.stages[0].stageId, cupEvent.currentProgress.currentStageId);
            Assert.Equal("page MainPage, popup none", Host.Steps.Do("UISpecialEventProgressPage.Signal_OnBackRelease"));
        }
    }

    [Fact]
    public void Special_event_notice_shows_on_the_main_page_a_minute_before_the_events_end()
    {
        using (var boot = new Host.Boot(eventLength: 70))
        {
            Assert.Null(boot.Failure);
            var notice = (UISpecialEventNotice)Object.FindObjectsOfType(typeof(UISpecialEventNotice), true)[0];
            for (int i = 0; i < 20 && !notice.gameObject.activeSelf; i++)
                Host.Steps.Do("frames:60"); // the event's clock to its last minute
            Assert.True(notice.gameObject.activeSelf);
            Assert.Equal(LocalizationManager.Instance.GetLocaleString("special_event_notice_title"), notice.titleText.text);
            Assert.Equal(LocalizationManager.Instance.GetLocaleString("special_event_notice_ends_soon"), notice.descText.text);
        }
    }

    // After a bot match the guest is among its country's contributors.
    [Fact]
    public void Weekly_competition_from_its_badge_ranks_the_countries_shows_its_info_and_prizes_and_a_country_row_lists_its_top_contributors()
    {
        using (var boot = new Host.Boot(competition: true))
        {
            Assert.Null(boot.Failure);
            BotMatch();
            Assert.Equal("page SpecialEventEnterPage, popup none", Host.Steps.Do("UIWclBadge.Signal_OnEventTap"));
            // its info popup: the event's info tab, then the prizes tab (the served prizes of the three first countries), closed
            Assert.Equal("page SpecialEventEnterPage, popup wcInfoPopup", Host.Steps.Do("UISpecialEventEnterPage.Signal_OnInfoRelease"));
            var info = UIManager.Instance.FrontPopup;
            Host.Steps.Do("UIWCInfoPopup.Signal_OnTabRelease:1");
            Assert.Equal(3, info.GetComponentsInChildren<wcPrizeEntry>().Length);
            Assert.Equal("page SpecialEventEnterPage, popup none", Host.Steps.Do("UIWCInfoPopup.Signal_OnCloseRelease"));

            var competition = Manager<WclManager>.Get();
            string country = competition.GetLeadearboardCountryAt(0).country_code; // the guest's, ranked by the server
            Assert.Equal("page SpecialEventEnterPage, popup WclTopContributorsPopup", Host.Steps.Do("WclCountryRankItem.OnItemClick"));
            Assert.Equal(country, competition.topContributorsData.country_code);
            // the guest's row (a medal: the country's first) opens its data panel
            Host.Steps.Do("WclTopContributorItem.Signal_OnFriendRelease");
            var panel = UIRoot.Instance.userDataPanel.GetComponent<UIUserDataPanel>();
            Assert.True(panel.gameObject.activeSelf);
            for (int frame = 0; frame < 300 && panel.userDataHeader.tfName.text == ""; frame++) Host.Boot.Frame();
            Assert.Equal(PlayerData.Instance.userData.diplay_name, panel.userDataHeader.tfName.text);
            Host.Steps.Do("UIUserDataPanel.Signal_OnCloseRelease:false");
            Host.Steps.Do("frames:60");
            Assert.False(panel.gameObject.activeSelf);
            Host.Steps.Do("WclTopContributorsPopup.OnBackButtonAction");

            // its own progress page, whose info shows by itself the first time
            Assert.Equal("page WCProgressPage, popup none", Host.Steps.Do("UISpecialEventEnterPage.Signal_OnEnterRelease"));
            Assert.NotNull(Object.FindObjectOfType<UIWCprogressInfo>());
            Host.Steps.Do("UIWCprogressInfo.Signal_OnCloseRelease");
            Assert.Null(Object.FindObjectOfType<UIWCprogressInfo>());
            Assert.Equal("page MainPage, popup none", Host.Steps.Do("UIWCProgressPage.Signal_OnBackRelease"));
        }
    }

    // A second tap on the enter button before the server's answer enters no second time.
    [Fact]
    public void Weekly_competition_entered_by_two_quick_taps_is_entered_once()
    {
        using (var boot = new Host.Boot(competition: true))
        {
            Assert.Null(boot.Failure);
            Assert.Equal("page SpecialEventEnterPage, popup none", Host.Steps.Do("UIWclBadge.Signal_OnEventTap"));
            var events = Object.FindObjectOfType(typeof(UIRoot).Assembly.GetType("SpecialEventsManager")); // internal to the game
            var competition = (ActiveEventState)events.GetType().GetMethod("GetActiveEvent").Invoke(events, new object[] { false });
            int attempts = competition.attemptCount;
            var page = UIManager.Instance.ActivePage.GetComponent<UISpecialEventEnterPage>();
            page.Signal_OnEnterRelease();
            Host.Boot.Frame();
            page.Signal_OnEnterRelease();
            Assert.Equal("page WCProgressPage, popup none", Host.Steps.Do("frames:60"));
            Assert.Equal(attempts + 1, competition.attemptCount);
        }
    }

    // The competition's prize goes by what the player contributed (its winnings, for its country): a guest who played nothing has none,
    // and its end reward page shows the ranks without a collect.
    [Fact]
    public void Weekly_competition_ended_by_the_server_gives_a_guest_who_contributed_nothing_no_prize_and_its_end_page_goes_back()
    {
        using (var boot = new Host.Boot(competition: true, eventLength: 10))
        {
            Assert.Null(boot.Failure);
            var events = Object.FindObjectOfType(typeof(UIRoot).Assembly.GetType("SpecialEventsManager")); // internal to the game
            for (int i = 0; i < 10 && (bool)events.GetType().GetMethod("HasActiveEvent").Invoke(events, null); i++)
                Host.Steps.Do("frames:600"); // the competition's clock runs out; the server answers the game's status request with its end
            ulong cash = PlayerData.Instance.userData.hardCurrency;
            Assert.Equal("page WCEndRewardPage, popup none", Host.Steps.Do("UIWclBadge.Signal_OnEventTap"));
            var page = UIManager.Instance.ActivePage.GetComponent<UIWCEndRewardPage>();
            Assert.True(page.noContribution.activeSelf);
            Assert.False(page.rewardContainer.activeSelf);
            Assert.Equal("page MainPage, popup none", Host.Steps.Do("UIWCEndRewardPage.Signal_OnBackRelease"));
            Assert.Equal(cash, PlayerData.Instance.userData.hardCurrency);
        }
    }

    // Past the competition's fixed length (its UI end) and before its session's end, the badge opens the buffer reward page.
    [Fact]
    public void Weekly_competition_past_its_fixed_length_shows_its_buffer_reward_page_until_its_results()
    {
        using (var boot = new Host.Boot(competition: true, eventLength: 10))
        {
            Assert.Null(boot.Failure);
            Host.Steps.Do("frames:720");
            Assert.Equal("page WCBufferRewardPage, popup none", Host.Steps.Do("UIWclBadge.Signal_OnEventTap"));
            Assert.True(UIManager.Instance.ActivePage.GetComponent<UIWCBufferRewardPage>().noContribution.activeSelf);
            Assert.Equal("page MainPage, popup none", Host.Steps.Do("UIWCBufferRewardPage.Signal_OnBackRelease"));
        }
    }

    // The leaderboard's tabs: each category its own answer (before any match the guest is unranked in the world and its country, and
    // listed in its friends'); the info button shows the category's info panel, closed by its close.
    [Fact]
    public void Leaderboard_categories_each_show_their_own_ranks_and_the_info_panel_of_the_category_shown()
    {
        using (var boot = new Host.Boot())
        {
            Assert.Null(boot.Failure);
            Host.Steps.Do("UIStartPageMenu.Signal_OnPlayFreeKicksRelease");
            Host.Steps.Do("UIUserPanel.Signal_OnLeaderboardsClick");
            var popup = UIManager.Instance.FrontPopup.GetComponent<UILeaderboardPopup>();
            Host.Steps.Do("UILeaderboardPopup.Signal_OnCategoryRelease:Friends");
            UILeaderboardItem own = Assert.Single(popup.itemsContainer.GetComponentsInChildren<UILeaderboardItem>());
            Assert.Equal(PlayerData.Instance.userData.id, own.leaderboardEntry.user_id);
            Assert.Equal(0u, own.leaderboardEntry.rank);
            Host.Steps.Do("UILeaderboardPopup.Signal_OnCategoryRelease:Country");
            Assert.Empty(popup.itemsContainer.GetComponentsInChildren<UILeaderboardItem>());
            Assert.Equal("page TiersPage, popup LeaderboardPopup", Host.Steps.Do("UILeaderboardPopup.Signal_OnInfoRelease"));
            var info = UIRoot.Instance.leaderboardInfoPanel.GetComponent<UILeaderboardInfoPanel>();
            Assert.True(info.countryInfoGo.activeInHierarchy);
            Assert.False(info.friendsInfoGo.activeSelf);
            Host.Steps.Do("UILeaderboardInfoPanel.Signal_OnCloseRelease");
            Assert.False(info.gameObject.activeSelf);
        }
    }
}
