// The scenes the game loads by name, built as Unity would load them: the objects, their components and serialized settings.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        public static void Register(int serverPort, int httpPort)
        {
            HeadlessLoop.RegisterScene("preloader", () => PreloaderScene(serverPort, httpPort));
            HeadlessLoop.RegisterScene("main", MainScene);
            StageScene.Register();
        }

        static GameObject Inactive(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            else go.SetActive(false);
            return go;
        }

        static void PreloaderScene(int serverPort, int httpPort)
        {
            var managers = Inactive("BootManagers");
            Add<TimeManager>(managers);
            var connection = Add<ServerConnection>(managers);
            connection.TaskExecutorScriptRef = Add<TaskExecutorScript>(managers);
            connection.serverDataList = new List<ServerData>();
            foreach (ServerData.ServerCategory category in System.Enum.GetValues(typeof(ServerData.ServerCategory)))
            {
                if (category == ServerData.ServerCategory.Production) continue;
                connection.serverDataList.Add(new ServerData
                {
                    category = category,
                    url = "127.0.0.1",
                    server_port = serverPort,
                    local_port = httpPort,
                    defaultForSet1 = category == ServerData.ServerCategory.Local ? BuildConfigurationPredefinedSet.EDITOR : BuildConfigurationPredefinedSet.NONE,
                    defaultForSet2 = category == ServerData.ServerCategory.Local ? BuildConfigurationPredefinedSet.DEVELOPMENT : BuildConfigurationPredefinedSet.NONE,
                    defaultForSet3 = category == ServerData.ServerCategory.Local ? BuildConfigurationPredefinedSet.LIVE : BuildConfigurationPredefinedSet.NONE,
                });
            }
            Add<CareerManager>(managers);
            Add<BallsManager>(managers);
            Add<ConfigurationManager>(managers).mcPromoSystems = PromoSystems();
            Add<DownloadsManager>(managers);
            Add<CustomizationDownloadsManager>(managers);
            Add<SpecialEventsDownloadsManager>(managers);
            Add<TiersAndStadiumsDownloadsManager>(managers);
            Add<DynamicImageCacher>(managers);
            Add<SoccerFacebook>(managers);
            Add<ResourcesUnloaderManager>(managers);

            var preloader = Inactive("Preloader");
            var page = Inactive("UIPreloader", preloader.transform);
            var ui = page.AddComponent<UIPreloader>();
            ui.loadingIcon = Inactive("LoadingIcon", page.transform);
            ui.loader = page.AddComponent<Animation>();
            ui.loader.clip = new AnimationClip { name = "Loading", length = 1f };

            managers.SetActive(true);
            preloader.SetActive(true);
        }

        static void MainScene()
        {
            var managers = Inactive("MainManagers");
            Add<GameManager>(managers);
            Add<LoginManager>(managers);
            Add<PromoManager>(managers);
            Add<SoccerInApps>(managers);
            Add<FakeServer>(managers);
            Add<DealsManager>(managers);
            Add<SoccerABTests>(managers);
            Add<ChatManager>(managers);
            Add<TimedBagManager>(managers);
            Add<GiftingManager>(managers);
            Add<SoccerRewardedLinks>(managers);
            Add<SoccerStoreChanges>(managers);
            Add<soccer.PlayerCustomizationDataHolder>(managers);
            Add<soccer.PlayerCustomizationDataManager>(managers).AllCustomizationHandlerSlots = new List<CustomizationHandlerSlot>();
            Add<BallsCustomizationDataManager>(managers);
            var classicBall = ScriptableObject.CreateInstance<BallCustomizationModelSO>();
            classicBall.name = "classic";
            Add<CharacterCustomizationManager>(managers).AllBallCustomizationModels.Add(classicBall);
            Add<SoccerVideoAds>(managers);
            Add<LocalizationManager>(managers).localizationFile = Resources.Load<TextAsset>("localization");
            Add<SoccerNotification.NotificationsManager>(managers);
            Add<PlayWithFriendsManager>(managers);
            Add<TutorialManager>(managers);
            Wire(managers.AddComponent(typeof(UIRoot).Assembly.GetType("SpecialEventsManager")), 0);
            Add<UI3DManager>(managers).ui3dCameraGO.AddComponent<Camera>();
            Add<GameAudioManager>(managers).AUDIO_SOURCES = 4;
            Add<SoccerAnalyticsEvents>(managers);
            Add<AchievementsManager>(managers);
            Add<Soccer.SkillsManager>(managers);
            Add<UIData>(managers);
            Add<UserPlayerPrefsHandler>(managers);
            Add<SpriteCacheManager>(managers);
            Add<LevelPerceptionManager>(managers);
            Add<DevicePerformanceEvaluator>(managers);
            Add<StageGraphicManager>(managers);
            Add<StadiumPersonalization>(managers);
            Add<CustomViewManager>(managers);
            Add<WclManager>(managers);
            Add<SoccerPromotions>(managers);
            Add<SoccerPom>(managers);
            Add<SoccerTierPromotions>(managers);
            Add<UIPromoSmallBadgeStateManager>(managers);
            Add<McPromoBundlesDownloadManager>(managers);
            Add<OfficialKitsManager>(managers);
            Add<soccer.OpponentCustomizationDataManager>(managers);
            Add<LorreLio.SoccerSocialPlatformManager>(managers);
            var background = Inactive("Background", managers.transform);
            background.AddComponent<Canvas>();
            Add<UIBackgroundController>(background).background.AddComponent<CanvasGroup>();

            var canvas = Inactive("UI");
            Inactive("UIParticleCamera", canvas.transform).AddComponent<Camera>();
            var root = new GameObject("UIRoot", typeof(RectTransform)); // the achievements popup reads its scale
            root.transform.SetParent(canvas.transform, false);
            root.AddComponent<UIManager>();
            Inactive("UI3DCamera", root.transform).AddComponent<Camera>();
            Inactive("AlphaBG", Inactive("RatioAdapter", root.transform).transform);
            var uiRoot = root.AddComponent<UIRoot>();
            var panels = Inactive("Panels", root.transform).transform;
            foreach (FieldInfo field in typeof(UIRoot).GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (field.FieldType == typeof(GameObject))
                {
                    var panel = Inactive(field.Name, panels);
                    panel.SetActive(false);
                    if (PanelTypes.TryGetValue(field.Name, out System.Type type)) Wire(panel.AddComponent(type));
                    field.SetValue(uiRoot, panel);
                }
            typeof(UIRoot).GetField("AchievementsPanel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(uiRoot, Child<UIAchievementsMenu>(panels, "AchievementsPanel"));
            uiRoot.UserProfilePanel = Child<UIUserProfilePanel>(panels, "UserProfilePanel");
            uiRoot.CupPresentationPanel = Child<UISpecialEventCupPresentationPanel>(panels, "CupPresentationPanel");
            uiRoot.rttLabel = Child<Text>(panels, "RttLabel");

            var currencyBar = Prefab<UICurrencyBar>("CurrencyBar");
            var userPanel = Prefab<UIUserPanel>("UserPanel");
            var userPanelUI = userPanel.GetComponent<UIUserPanel>();
            userPanelUI.baloonComingSoon.gameObject.AddComponent<CanvasGroup>();
            Inactive("tfValue", userPanelUI.baloonComingSoon.transform).AddComponent<Text>();
            Inactive("icon", userPanelUI.GiftButton.transform).AddComponent<CanvasRenderer>();
            Pages(root.transform, uiRoot);
            Footer(root.transform);
            MatchParts(root.transform, uiRoot, managers);
            ShopParts(root.transform, uiRoot, managers);
            MetaParts(root.transform, uiRoot, managers);
            CareerParts(root.transform, uiRoot, managers);
            CustomizationParts(root.transform, uiRoot, managers);
            ChatParts(root.transform, uiRoot, managers);
            UserDataParts(root.transform, uiRoot, managers);
            FriendsParts(root.transform, uiRoot, managers);
            uiRoot.MainPage.currencyBarPrefab = currencyBar;
            uiRoot.MainPage.specialEventBadge = Child<UISpecialEventBadge>(uiRoot.MainPage.transform, "SpecialEventBadge");
            uiRoot.TiersPage.currencyBarPrefab = currencyBar;
            uiRoot.Career3DPage.currencyBarPrefab = currencyBar;
            uiRoot.TiersPage.userPanelPrefab = uiRoot.MainPage.userPanelPrefab = userPanel;
            uiRoot.MatchMakingPage.currencyBarPrefab = uiRoot.RewardPage.currencyBarPrefab = currencyBar;
            uiRoot.MatchMakingPage.userPanelPrefab = userPanel;
            Wire(uiRoot, 1);
            uiRoot.DebugPage.gameObject.SetActive(true); // saved switched on: its Start destroys it, as the build does not enable debugging

            Inactive("BallReferee", managers.transform).tag = "BallReferee";

            // The main scene's objects outlive the stage scenes that StageGraphicManager loads in its place.
            foreach (var go in new[] { canvas, managers }) Object.DontDestroyOnLoad(go);
            canvas.SetActive(true);
            managers.SetActive(true);
            // The scene opens on its login page, where the game waits for its login (no challenge notice, no connection error there)
            // until the login's end goes to the main page.
            UIManager.Instance.GoToPage("LoginPage");
        }

        // Each job's parts of the main scene, in a file of their own (Scenes.Match.cs, Scenes.Shop.cs, Scenes.Meta.cs, Scenes.Career.cs, Scenes.Customization.cs, Scenes.Chat.cs, Scenes.UserData.cs, Scenes.Friends.cs).
        static partial void MatchParts(Transform uiManager, UIRoot uiRoot, GameObject managers);
        static partial void ShopParts(Transform uiManager, UIRoot uiRoot, GameObject managers);
        static partial void MetaParts(Transform uiManager, UIRoot uiRoot, GameObject managers);
        static partial void CareerParts(Transform uiManager, UIRoot uiRoot, GameObject managers);
        static partial void CustomizationParts(Transform uiManager, UIRoot uiRoot, GameObject managers);
        static partial void ChatParts(Transform uiManager, UIRoot uiRoot, GameObject managers);
        static partial void UserDataParts(Transform uiManager, UIRoot uiRoot, GameObject managers);
        static partial void FriendsParts(Transform uiManager, UIRoot uiRoot, GameObject managers);

        static readonly Dictionary<string, System.Type> PanelTypes = new Dictionary<string, System.Type>
        {
            { "acquisitionFeedbackGo", typeof(UIAcquisitionFeedbackPopup) },
            { "acquisitionPackFeedbackGo", typeof(UIAcquisitionPackFeedback) },
            { "ballsBonusPanel", typeof(UIBallsBonusPanel) },
            { "ballsPanel", typeof(UIBallsPanel) },
            { "careerRefillPanel", typeof(UICareerRefillPanel) },
            { "careerTierPanel", typeof(UICareerTierPanel) },
            { "competitionPrizePanel", typeof(UICompetitionPrizePanel) },
            { "continuePlayPanel", typeof(UIContinuePlayPanel) },
            { "creditsPanel", typeof(UICredits) },
            { "dailyBonusPanel", typeof(UIDailyBonusPanel) },
            { "facebookInviteLoginPanel", typeof(UIFacebookInviteLoginPanel) },
            { "fbInviteRewardPanel", typeof(UIFacebookInviteRewardPanel) },
            { "feedbackMessageGo", typeof(UIFeedbackMessage) },
            { "feedbackNegativeMessageGo", typeof(UIFeedbackNegativeMessage) },
            { "freeCashGo", typeof(UIFreeCashPopup) },
            { "friendsInvitePanel", typeof(UIFriendsInvitePanel) },
            { "infoBallsPanel", typeof(UIInfoBalls) },
            { "infoSingleStatPanel", typeof(UIInfoSingleStat) },
            { "infoSkillsPanel", typeof(UIInfoSkills) },
            { "infoTimedBagPanel", typeof(UIInfoTimedBagsPanel) },
            { "infoWheelPanel", typeof(UIInfoWheelPanel) },
            { "languagePanel", typeof(UILanguagePanel) },
            { "leaderboardInfoLeaguePanel", typeof(UILeaderboardInfoLeaguePanel) },
            { "leaderboardInfoPanel", typeof(UILeaderboardInfoPanel) },
            { "leaderboardLastResultsPanel", typeof(UILeaderboardLastResults) },
            { "mainMoreGo", typeof(UIMainMorePopup) },
            { "networkErrorGo", typeof(UINetworkError) },
            { "playWithFriendsPanel", typeof(UIPlayWithFriendsPanel) },
            { "prizeAcquiredPanel", typeof(UIPrizeAcquiredPanel) },
            { "promoBagProposePanel", typeof(UIPromoBagPropose) },
            { "sendGiftsPanel", typeof(UISendGiftsPanel) },
            { "shopBagsDescriptionPanel", typeof(UIShopBagsDescriptionPanel) },
            { "shopBallsDescriptionPanel", typeof(UIShopBallsDescriptionPanel) },
            { "skillsPanel", typeof(UISkillsPanel) },
            { "timedBagDescriptionPanel", typeof(UITimedBagsDescriptionPanel) },
            { "upgradeGamePanel", typeof(UIUpgradeGamePanel) },
            { "userDataPanel", typeof(UIUserDataPanel) },
            { "waitConnectionPanelGo", typeof(UIWaitConnectionPanel) },
            { "waitingMiniPanelGo", typeof(UIWaitingMiniPanel) },
            { "waitingPanelGo", typeof(UIWaitingPanel) },
            { "specialEventProgresspage", typeof(UISpecialEventProgressPage) },
            { "wheelPanel", typeof(UIWheelPanel) },
        };

        static T Add<T>(GameObject go) where T : Component
        {
            return (T)Wire(go.AddComponent<T>(), 0);
        }

        static T Child<T>(Transform parent, string name) where T : Component
        {
            return (T)Child(parent, name, typeof(T), 2);
        }

        static Component Child(Transform parent, string name, System.Type type, int depth)
        {
            var go = Inactive(name, parent);
            go.SetActive(false);
            return Wire(go.AddComponent(type), depth);
        }

        // What a prefab's serialized references give a component: each object it names, as a child holding it.
        static Component Wire(Component component, int depth = 2)
        {
            for (System.Type type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null || field.GetValue(component) != null
                        || field.IsInitOnly || field.GetCustomAttribute<System.NonSerializedAttribute>() != null
                        || type.GetField(field.Name + "Prefab") != null) continue; // made from its prefab when shown
                    // As Unity deserializes a scene: lists and arrays empty, serializable classes made, strings empty.
                    if (field.FieldType == typeof(string))
                        field.SetValue(component, "");
                    else if (field.FieldType.IsArray)
                        field.SetValue(component, System.Array.CreateInstance(field.FieldType.GetElementType(), 0));
                    else if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                        field.SetValue(component, System.Activator.CreateInstance(field.FieldType));
                    else if (field.FieldType.IsClass && field.FieldType.IsSerializable && !typeof(Object).IsAssignableFrom(field.FieldType) && field.FieldType.GetConstructor(System.Type.EmptyTypes) != null && !typeof(System.Delegate).IsAssignableFrom(field.FieldType))
                        field.SetValue(component, System.Activator.CreateInstance(field.FieldType));
                    else if (field.FieldType == typeof(GameObject))
                        field.SetValue(component, Inactive(field.Name, component.transform));
                    else if (typeof(Component).IsAssignableFrom(field.FieldType) && field.FieldType.Assembly == typeof(GameObject).Assembly && !field.FieldType.IsAbstract)
                    {
                        var go = Inactive(field.Name, component.transform);
                        if (typeof(Selectable).IsAssignableFrom(field.FieldType)) go.AddComponent<Image>(); // a button's face
                        field.SetValue(component, go.AddComponent(field.FieldType));
                    }
                    else if (typeof(MonoBehaviour).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract && depth > 0)
                        field.SetValue(component, Child(component.transform, field.Name, field.FieldType, depth - 1));
                }
            return component;
        }

        // The footer bar under the UI root beside the pages (the footer goes just after the page that shows it), its buttons labelled;
        // saved switched on, as its Start switches it off until a page sets it up.
        static void Footer(Transform uiManager)
        {
            var footer = Inactive("FooterManager", uiManager).AddComponent<FooterManager>();
            footer.Footer = Child<FooterBar>(uiManager, "FooterBar");
            footer.Footer.gameObject.SetActive(true);
            foreach (Button button in new[] { footer.Footer.BtnMain, footer.Footer.BtnFriend, footer.Footer.BtnCustomize, footer.Footer.BtnShop })
                Inactive("tfValue", button.transform).AddComponent<Text>();
        }

        // A prefab: active, as saved, under a switched-off holder outside the scenes' hierarchy (so it runs nothing itself), its
        // component wired, cloned by the code that shows it.
        static GameObject Prefab<T>(string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(Prefabs, false);
            Wire(go.AddComponent<T>(), 1);
            return go;
        }

        // The prefabs' holder, switched off outside the scenes.
        static Transform Prefabs
        {
            get
            {
                if (prefabs == null)
                {
                    prefabs = new GameObject("Prefabs");
                    prefabs.SetActive(false);
                    Object.DontDestroyOnLoad(prefabs);
                }
                return prefabs.transform;
            }
        }

        static GameObject prefabs;
    }
}
