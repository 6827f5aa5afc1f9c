using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AssetBundles2;
using SoccerNotification;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 5, 19, 20: rules of the downloads, configuration, localization and tutorials against a file server on 127.0.0.1;
// language (21) and rewarded video (23) through the host's scenes from the booted main page.
public class ServicesTests : IDisposable
{
    readonly string persistentDataPath = Application.persistentDataPath;

    public ServicesTests()
    {
        FreshStart.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "Program-services-" + Guid.NewGuid().ToString("N"));
    }

    public void Dispose()
    {
        HeadlessLoop.Reset();
        string path = Application.persistentDataPath;
        Application.persistentDataPath = persistentDataPath;
        Directory.Delete(path, true);
    }

    sealed class FileServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        public readonly string url;

        public FileServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            System.Threading.Tasks.Task.Run(Serve);
        }

        public void Put(string path, string text) { lock (files) files[path] = Encoding.UTF8.GetBytes(text); }

        async System.Threading.Tasks.Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch { return; }
                byte[] body;
                lock (files) files.TryGetValue(context.Request.Url.AbsolutePath, out body);
                context.Response.StatusCode = body == null ? 404 : 200;
                if (body != null) context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose() { listener.Close(); }
    }

    static bool WaitFor(Func<bool> done)
    {
        for (int i = 0; i < 1000 && !done(); i++)
        {
            HeadlessLoop.Frame();
            Thread.Sleep(5);
        }
        return done();
    }

    static ServerConnection NewServerConnection()
    {
        var go = new GameObject("ServerConnection");
        go.SetActive(false);
        var connection = go.AddComponent<ServerConnection>();
        connection.serverDataList = new List<ServerData>();
        foreach (ServerData.ServerCategory category in Enum.GetValues(typeof(ServerData.ServerCategory)))
            connection.serverDataList.Add(new ServerData
            {
                category = category,
                url = "127.0.0.1",
                defaultForSet1 = category == ServerData.ServerCategory.Local ? BuildConfigurationPredefinedSet.DEVELOPMENT : BuildConfigurationPredefinedSet.NONE,
                defaultForSet2 = category == ServerData.ServerCategory.Local ? BuildConfigurationPredefinedSet.LIVE : BuildConfigurationPredefinedSet.NONE
            });
        go.SetActive(true);
        return connection;
    }

    static string ConfigurationJson(int version, string general, string valueMap)
    {
        string[] sheets = { "playerMatchesList", "purchasesOtherList", "purchasesList", "purchasesExtraProducts", "leaderboardsPrizesBonus",
            "dailySpin", "wheelItemsDistribution", "ballsList", "ballsBonusList", "customItemsModifiers", "customizationList", "skillsList",
            "bagsList", "achievementsList", "targetsData", "AISkillsStrikerSR", "AISkillsStrikerFK", "AISkillsGoalkeeper", "weatherCareer",
            "wallsConfigurationList", "officialKitsOrdering" };
        var json = new StringBuilder("{\"version\":" + version + ",\"valueMap\":" + valueMap + ",\"configuration\":{\"general\":[" + general + "]");
        foreach (string sheet in sheets) json.Append(",\"" + sheet + "\":[]");
        return json.Append("}}").ToString();
    }

    const string LanguageFile = "<translations><lang id=\"en\"><menu_play>Play</menu_play><menu_quit></menu_quit></lang><lang id=\"es\"><menu_play>Jugar</menu_play></lang></translations>";

    static LocalizationManager NewLocalizationManager()
    {
        var go = new GameObject("LocalizationManager");
        go.SetActive(false);
        var localization = go.AddComponent<LocalizationManager>();
        localization.localizationFile = new TextAsset(LanguageFile);
        go.SetActive(true);
        return localization;
    }

    [Fact]
    public void Localization_falls_back_from_region_to_language_to_english_and_marks_missing_and_empty_strings()
    {
        PlayerPrefs.SetString("language", "es_MX");
        var localization = NewLocalizationManager();
        Assert.Equal("es-MX", localization.CurrentLangId);
        Assert.Equal("Jugar", localization.GetLocaleString("menu_play"));

        localization.CurrentLangId = "xx";
        Assert.Equal("en", localization.CurrentLangId);
        Assert.Equal("menu_quit (empty)", localization.GetLocaleString("menu_quit"));
        Assert.Equal("no_such_tag", localization.GetLocaleString("no_such_tag"));
    }

    static T NewTutorialState<T>(GameObject manager, int id, int steps) where T : TutorialState
    {
        var go = new GameObject(typeof(T).Name + id);
        go.transform.SetParent(manager.transform);
        var state = go.AddComponent<T>();
        state.id = id;
        state.steps = steps;
        return state;
    }

    static TutorialManager NewTutorialManager(params int[] hardTutorialsIds)
    {
        NewServerConnection();
        var go = new GameObject("TutorialManager");
        go.SetActive(false);
        var tutorials = go.AddComponent<TutorialManager>();
        tutorials.hardTutorialsIds = new List<int>(hardTutorialsIds);
        tutorials.tutorialUIItems = new GameObject("TutorialUI");
        tutorials.tutorialUIItems.SetActive(false);
        tutorials.tutorialUIAnimations = tutorials.tutorialUIItems.AddComponent<Animator>();
        return tutorials;
    }

    [Fact]
    public void Tutorial_session_enters_its_state_steps_through_it_and_goes_on_to_the_next_state()
    {
        var tutorials = NewTutorialManager(0);
        var go = tutorials.gameObject;
        var first = NewTutorialState<BeforeTimedBagsTutorial>(go, 0, 2);
        first.autoStepWhenEntered = true;
        first.autoNextStateWhenExited = true;
        NewTutorialState<BeforeTimedBagsTutorial>(go, 1, 1);
        go.SetActive(true);

        tutorials.SessionStart(0, new List<int>());
        Assert.True(tutorials.IsInState(0));
        Assert.True(tutorials.IsInStep(0));
        Assert.True(tutorials.IsInHardTutorial());
        Assert.True(tutorials.tutorialUIItems.activeSelf);

        tutorials.Step();
        Assert.True(tutorials.IsInStep(1));
        tutorials.Step();

        Assert.True(tutorials.GetStateDone(0));
        Assert.True(tutorials.IsInState(1));
        Assert.False(tutorials.IsInHardTutorial());
        Assert.True(tutorials.IsInTutorial());
    }

    [Fact]
    public void Player_settings_are_kept_per_user()
    {
        string userId = PlayerData.Instance.userData.id;
        try
        {
            var prefs = new GameObject("UserPlayerPrefsHandler").AddComponent<UserPlayerPrefsHandler>();
            PlayerData.Instance.userData.id = "first";
            prefs.SetLastTierId(GameManager.GameplayTypes.TargetRace, 5);
            prefs.SetNewOfficialKitsIdShown(7);
            Assert.Equal(5, prefs.GetLastTierId(GameManager.GameplayTypes.TargetRace));
            Assert.False(prefs.IsOfficialKitNew(7));
            Assert.True(prefs.IsOfficialKitNew(8));

            PlayerData.Instance.userData.id = "second";
            Assert.Equal(0, prefs.GetLastTierId(GameManager.GameplayTypes.TargetRace));
            Assert.True(prefs.IsOfficialKitNew(7));
        }
        finally
        {
            PlayerData.Instance.userData.id = userId;
        }
    }

    [Fact]
    public void Configuration_cached_on_the_device_is_applied_at_start_and_a_failed_download_keeps_it()
    {
        using var server = new FileServer();
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "configuration.json"), ConfigurationJson(4, "{\"maxWaitingForMatching\":{\"_value\":20}}", "{}"));
        PlayerPrefs.SetInt("bcd_configuration_data_use_custom", 1);
        PlayerPrefs.SetString("bcd_configuration_data_custom_data", server.url + "config");
        NewServerConnection();
        var configuration = new GameObject("ConfigurationManager").AddComponent<ConfigurationManager>();
        HeadlessLoop.Frame();
        Assert.True(configuration.dataReady);
        Assert.Equal(4, configuration.GetUsedConfigurationVersion());

        server.Put("/config/latest.txt", "configuration_5.json");
        configuration.CheckConfigurationFile();
        Assert.True(ConfigurationManager.IsUploadingConfig);
        Assert.True(WaitFor(() => !ConfigurationManager.IsUploadingConfig));

        Assert.Equal(4, configuration.GetUsedConfigurationVersion());
        Assert.Equal(20f, configuration.GetMaxWaitingForMatching());
        Assert.Contains("\"version\":4", File.ReadAllText(Path.Combine(Application.persistentDataPath, "configuration.json")));
    }

    [Fact]
    public void Tutorial_session_with_every_state_completed_does_not_start_and_ending_marks_all_states_done()
    {
        var tutorials = NewTutorialManager();
        var go = tutorials.gameObject;
        NewTutorialState<BeforeTimedBagsTutorial>(go, 0, 1);
        NewTutorialState<BeforeTimedBagsTutorial>(go, 1, 1);
        go.SetActive(true);

        tutorials.SessionStart(1, new List<int> { 0, 1 });
        Assert.False(tutorials.IsInTutorial());
        Assert.Equal(-1, tutorials.GetTutorialStateId());

        tutorials.SessionStart(1, new List<int> { 0 });
        Assert.True(tutorials.IsInState(1));
        Assert.False(tutorials.GoToNextState());

        Assert.False(tutorials.IsInTutorial());
        Assert.True(tutorials.GetStateDone(1));
    }

    [Fact]
    public void Auto_downloads_take_the_lowest_tier_not_cached_and_wifi_only_tiers_wait_for_wifi()
    {
        using var server = new FileServer();
        string platform = Utility.GetPlatformName();
        server.Put("/bundles/gfx-1/" + platform + "/" + platform, "arena_2\narena_3\narena_5\n");
        foreach (string bundle in new[] { "arena_2", "arena_3", "arena_5" })
            server.Put("/bundles/gfx-1/" + platform + "/" + bundle, bundle);
        AssetBundleManager2.SetSourceAssetBundleURL(server.url + "bundles/gfx-1/");
        var manifest = AssetBundleManager2.Initialize(DownloadsManager.kManifestName);
        Assert.True(WaitFor(() => manifest.IsDone()));
        var configuration = new GameObject("ConfigurationManager").AddComponent<ConfigurationManager>();
        configuration.gameObject.SetActive(false);
        configuration.tiersData = new Dictionary<int, TierData>
        {
            { 5, new TierData { id = 5, stageName = "Arena_5", package = StagePackage.ExternalAutoDownloadAlways } },
            { 2, new TierData { id = 2, stageName = "Arena_2", package = StagePackage.ExternalAutoDownloadWifi } },
            { 3, new TierData { id = 3, stageName = "Arena_3", package = StagePackage.ExternalAutoDownloadAlways } }
        };
        var downloads = new GameObject("DownloadsManager").AddComponent<DownloadsManager>();
        var reachability = Application.internetReachability;
        try
        {
            Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
            var order = new List<int>();
            for (int i = 0; i < 3; i++)
            {
                downloads.StartDownloads();
                int stageId;
                var download = downloads.GetCurrentDownloadOperation(out stageId);
                order.Add(stageId);
                Assert.True(WaitFor(() => download.IsDone()));
                Assert.Equal(string.Empty, download.error);
                if (i == 1)
                    Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            }
            Assert.Equal(new List<int> { 3, 5, 2 }, order);
            Assert.True(downloads.IsDownloaded(2));
        }
        finally
        {
            Application.internetReachability = reachability;
            // The next start in this process loads the game's own manifest and tiers, as a new process would.
            foreach (string bundle in new[] { "arena_2", "arena_3", "arena_5" })
                AssetBundleManager2.UnloadAssetBundle(DownloadsManager.kManifestName, bundle);
            AssetBundleManager2.SetAssetBundleManifest(DownloadsManager.kManifestName, null);
        }
    }

    [Fact]
    public void Configuration_values_under_an_ab_test_follow_the_players_group_and_the_control_group_outside_it()
    {
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "configuration.json"), ConfigurationJson(2,
            "{\"botNameRandomMin\":{\"_value\":{\"name\":\"bots\",\"control\":3,\"wide\":8}}," +
            "\"botNameRandomMax\":{\"_value\":{\"name\":\"bots\",\"control\":9}}," +
            "\"upgradeInfoPopupEnabled\":{\"_value\":{\"name\":\"upgrade\",\"control\":\"true\",\"hidden\":\"false\"}}}", "{}"));
        var abTests = new GameObject("SoccerABTests").AddComponent<SoccerABTests>();
        var configuration = new GameObject("ConfigurationManager").AddComponent<ConfigurationManager>();
        HeadlessLoop.Frame();
        Assert.Equal(3, configuration.GetInt("botNameRandomMin"));

        abTests.TreatABTestData(new List<soccer.abtest_registration> { new soccer.abtest_registration { test_id = "bots", test_group = "wide" } });

        Assert.Equal(8, configuration.GetInt("botNameRandomMin"));
        Assert.Equal(-1, configuration.GetInt("botNameRandomMax", -1));
        Assert.True(configuration.IsUpgradeInfoPopupEnabled());
    }

    [Fact]
    public void Tutorial_state_hides_the_item_groups_it_locks_and_the_next_state_gives_them_back()
    {
        var tutorials = NewTutorialManager();
        var go = tutorials.gameObject;
        var first = NewTutorialState<BeforeTimedBagsTutorial>(go, 0, 1);
        first.lockedAffectedItemsGroups = new List<TutorialState.LockedAffectedItems> { new TutorialState.LockedAffectedItems { itemId = 4 } };
        NewTutorialState<BeforeTimedBagsTutorial>(go, 1, 1).lockedAffectedItemsGroups = new List<TutorialState.LockedAffectedItems>();
        go.SetActive(true);
        var items = new List<CanvasGroup>();
        foreach (int groupId in new[] { 4, 5 })
        {
            var item = new GameObject("item" + groupId);
            items.Add(item.AddComponent<CanvasGroup>());
            item.AddComponent<TutorialInvisibleItem>().groupId = groupId;
        }
        HeadlessLoop.Frame();

        tutorials.SessionStart(0, new List<int>());
        Assert.Equal(0f, items[0].alpha);
        Assert.False(items[0].interactable);
        Assert.Equal(1f, items[1].alpha);

        tutorials.GoToState(1);
        Assert.Equal(1f, items[0].alpha);
        Assert.True(items[0].interactable);
    }

    [Fact]
    public void Downloaded_translations_replace_the_built_in_file_and_a_language_they_lack_falls_back_to_english()
    {
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "translations.xml"),
            "<translations><lang id=\"en\"><menu_play>Play now</menu_play></lang><lang id=\"fr\"><menu_play>Jouer</menu_play></lang></translations>");
        PlayerPrefs.SetString("language", "es");

        var localization = NewLocalizationManager();

        Assert.Equal("en", localization.CurrentLangId);
        Assert.Equal("Play now", localization.GetLocaleString("menu_play"));
        Assert.Equal("Jouer", localization.GetLocaleStringWithLocale("fr", "menu_play"));
    }

    [Fact]
    public void Language_from_the_more_popup_switches_the_footers_texts()
    {
        using (var boot = new Host.Boot())
        {
            Assert.Null(boot.Failure);
            Host.Steps.Do("UIStartPageMenu.Signal_OnExtraRelease");
            Assert.True(UIRoot.Instance.mainMoreGo.activeSelf);
            Host.Steps.Do("UIMainMorePopup.Signal_OnLanguageRelease");
            Assert.True(UIRoot.Instance.languagePanel.activeSelf);
            Assert.True(UIRoot.Instance.languagePanel.transform.Find("it").gameObject.activeSelf);
            Host.Steps.Do("UILanguagePanel.Signal_OnLanguageRelease:it");
            Assert.Equal("it", LocalizationManager.Instance.CurrentLangId);
            Assert.Equal("Negozio", FooterManager.Instance.Footer.BtnShop.transform.Find("tfValue").GetComponent<Text>().text);
        }
    }

    [Fact]
    public void Free_cash_video_with_no_ad_ends_its_play_so_a_second_tap_plays_again()
    {
        using (var boot = new Host.Boot())
        {
            Assert.Null(boot.Failure);
            Host.Steps.Do("UIStartPageMenu.Signal_OnPlayFreeKicksRelease");
            for (int tap = 0; tap < 2; tap++)
            {
                Host.Steps.Do("UIUserPanel.Signal_OnFreeCashClick");
                Assert.True(UIRoot.Instance.freeCashGo.activeSelf);
                Host.Steps.Do("UIFreeCashPopup.Signal_OnWatchVideoRelease");
                Assert.False(UIRoot.Instance.freeCashGo.activeSelf);
                Assert.False(SoccerVideoAds.Instance.VideoIsPlaying);
                Host.Steps.Do("frames:30"); // the user panel's taps a second apart
            }
        }
    }

    [Fact]
    public void Notices_of_an_achievement_and_an_event_show_over_the_main_page_each_until_its_timeout()
    {
        using (var boot = new Host.Boot())
        {
            Assert.Null(boot.Failure);
            // a match's end counts for the served achievement (as ServerConnectionNew reports it): its level is done
            AchievementsManager.Instance.AchievementEvent<match_end>(new Dictionary<string, object>());
            NotificationsManager.Instance.EnqueueNotification(new SpecialEventNotifData("event_title", "event_desc", null, 0, -1));
            var achievement = (UIAchievementNotice)UnityEngine.Object.FindObjectsOfType(typeof(UIAchievementNotice), true)[0];
            var special = (UISpecialEventNotice)UnityEngine.Object.FindObjectsOfType(typeof(UISpecialEventNotice), true)[0];
            Assert.True(achievement.gameObject.activeSelf);
            Assert.Equal("First match", achievement.tfTitle.text); // its texts from the localization
            Assert.Equal("Play 1 match", achievement.tfDesc.text);
            Assert.False(special.gameObject.activeSelf);
            Host.Steps.Do("frames:300");
            Assert.False(achievement.gameObject.activeSelf);
            Assert.True(special.gameObject.activeSelf);
            Host.Steps.Do("frames:400");
            Assert.False(special.gameObject.activeSelf);
        }
    }
}
