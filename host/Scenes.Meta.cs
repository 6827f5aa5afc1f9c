// The main scene's parts for friends, achievements, leaderboards, events, promotions, language, profile, video ads and notices.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void MetaParts(Transform uiManager, UIRoot uiRoot, GameObject managers)
        {
            // The main page's start menu (its "extra" button opens the more popup), switched off by its Awake until shown.
            var menu = Inactive("StartPageMenu", uiRoot.MainPage.transform);
            var menuAnim = menu.AddComponent<Animation>();
            foreach (string clip in new[] { "gamemode_enter", "gamemode_exit" })
                menuAnim.AddClip(new AnimationClip { name = clip, length = 0.5f }, clip);
            var startMenu = (UIStartPageMenu)Wire(menu.AddComponent<UIStartPageMenu>(), 1);
            foreach (Button button in new[] { startMenu.btSpecial, startMenu.btFreeKicks, startMenu.btShootingRace, startMenu.btCareer })
                Inactive("tfLabel", button.transform).AddComponent<Text>();
            startMenu.btSpecial.gameObject.AddComponent<TutorialButton>();
            uiRoot.MainPage.startPageMenu = startMenu;

            // The language panel's buttons, each named by the language it picks.
            var languages = uiRoot.languagePanel.GetComponent<UILanguagePanel>();
            languages.languageButtons = new Button[3];
            string[] ids = { "en", "it", "es" };
            for (int i = 0; i < ids.Length; i++)
            {
                var button = Inactive(ids[i], uiRoot.languagePanel.transform);
                button.AddComponent<Image>();
                languages.languageButtons[i] = button.AddComponent<Button>();
            }

            // The achievements popup: its scroller (which tells the popup the item it scrolled to) and scroll bar, its item prefab.
            var achievements = uiManager.Find("AchievementsPanel").GetComponent<UIAchievementsMenu>();
            typeof(UIRoot).GetField("AchievementsPanel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(uiRoot, achievements);
            Scroller(achievements.ScrollSection.transform).onActualItemIdxChanged.AddTarget(achievements.gameObject, "Signal_OnActualItemChanged");
            achievements.ScrollSection.SetActive(true);
            achievements.AchiItemPrefab = Prefab<UIAchievementItem>("AchiItem");
            var item = achievements.AchiItemPrefab.GetComponent<UIAchievementItem>();
            var levelIcons = achievements.AchiItemPrefab.GetComponentInChildren<UIIconGroup>(true);
            var levelIcon = Inactive("level", levelIcons.transform);
            levelIcon.AddComponent<Animation>();
            levelIcons.iconSets.Add(new UIIconGroup.IconSet { icons = new List<Image> { levelIcon.AddComponent<Image>() } });
            var cups = (List<UIAchievementItem.IconColorSet>)Private(item, "cupIconColorSets");
            for (int i = 0; i < 3; i++) cups.Add(new UIAchievementItem.IconColorSet { icon = BlankSprite(), color = Color.white });
            var statusBar = (Component)Private(item, "StatusBar");
            foreach (string part in new[] { "barBg", "bar" }) Inactive(part, statusBar.transform).AddComponent<Image>();
            ((Component)Private(item, "RewardIcon")).transform.parent.gameObject.AddComponent<LayoutElement>();
            ((Animation)Private(item, "cupAnimation")).AddClip(new AnimationClip { name = "UIAchievementItem@CupAnim", length = 1f }, "UIAchievementItem@CupAnim");

            // The coins and cash that fly to the currency bar when a prize is collected.
            var coins = new GameObject("CoinsFeedback", typeof(RectTransform));
            coins.transform.SetParent(uiManager, false);
            var coinsFeedback = Wire(coins.AddComponent<UICoinsFeedback>(), 1);
            foreach (string field in new[] { "CoinPrefab", "CashPrefab" })
                typeof(UICoinsFeedback).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(coinsFeedback, Prefab<UICoin>(field));

            // The leaderboard popup's item prefab and its animator.
            var leaderboard = uiManager.Find("LeaderboardPopup").GetComponent<UILeaderboardPopup>();
            leaderboard.itemPrefab = Prefab<UILeaderboardItem>("LeaderboardItem");
            leaderboard.itemsContainer.gameObject.SetActive(true);
            EnterExit(leaderboard.anim); // its close: the exit, back to the start
            // Its category tabs and info button; the info panel's close; a friend row's challenge and friend buttons.
            foreach (UILeaderboardPopup.LeaderboardCategories category in System.Enum.GetValues(typeof(UILeaderboardPopup.LeaderboardCategories)))
                Inactive("tab" + category, leaderboard.transform).AddComponent<Image>().gameObject.AddComponent<Button>().onClick.AddListener(() => leaderboard.Signal_OnCategoryRelease(category));
            Inactive("btInfo", leaderboard.transform).AddComponent<Image>().gameObject.AddComponent<Button>().onClick.AddListener(leaderboard.Signal_OnInfoRelease);
            var boardInfo = uiRoot.leaderboardInfoPanel.GetComponent<UILeaderboardInfoPanel>();
            Inactive("btClose", boardInfo.transform).AddComponent<Image>().gameObject.AddComponent<Button>().onClick.AddListener(boardInfo.Signal_OnCloseRelease);
            var row = leaderboard.itemPrefab.GetComponent<UILeaderboardItem>();
            row.btChallenge.onClick.AddListener(row.Signal_OnChallengeRelease);
            row.avatarGo.AddComponent<Image>().gameObject.AddComponent<Button>().onClick.AddListener(row.Signal_OnFriendRelease);

            // The notices over the pages, one per notice type (a friend online and a challenge sent have none), each hidden until shown.
            var notices = new GameObject[System.Enum.GetValues(typeof(SoccerNotification.NotificationType)).Length];
            notices[(int)SoccerNotification.NotificationType.Achievement] = Notice<UIAchievementNotice>(uiManager).gameObject;
            notices[(int)SoccerNotification.NotificationType.FriendChallange] = Notice<UIFriendChallengeNotice>(uiManager).gameObject;
            notices[(int)SoccerNotification.NotificationType.SpecialEvent] = Notice<UISpecialEventNotice>(uiManager).gameObject;
            managers.GetComponent<SoccerNotification.NotificationsManager>().notificationPrefabs = notices;

            // The profile: its currency bar, its header and content wired deeper (their scrollers and labels).
            uiRoot.UserProfilePanel.currencyBarPrefab = Prefab<UICurrencyBar>("ProfileCurrencyBar");
            Wire(uiRoot.UserProfilePanel.userDataHeader, 2);
            Wire(uiRoot.UserProfilePanel.userDataContent, 2);
            var header = uiRoot.UserProfilePanel.userDataHeader;
            foreach (Component part in new Component[] { header.cupsCountText, header.rightShadow.transform })
                part.gameObject.AddComponent<RectTransform>();
            Wire(header.scrollerRoot.AddComponent<UISliderComponent>(), 1); // the cups slider
            header.zoomedImageContent.gameObject.AddComponent<CanvasGroup>();
            header.gameObject.SetActive(true);
            uiRoot.UserProfilePanel.userDataContent.gameObject.SetActive(true);
            // The special event's views for its tag "cup" (CustomViewManager's entry): the enter popup and the progress page.
            var views = managers.GetComponent<CustomViewManager>();
            var eventViews = (System.Collections.IList)Private(views, "specialEventsUI");
            object eventView = System.Activator.CreateInstance(eventViews.GetType().GetGenericArguments()[0]);
            var enter = uiManager.Find("SpecialEventEnterPopup").GetComponent<UISpecialEventEnterPopup>();
            enter.eventName.gameObject.AddComponent<Outline>();
            enter.endTimmer.gameObject.AddComponent<Text>();
            foreach (var (field, value) in new (string, object)[] { ("tag", "cup"), ("enterPopup", enter), ("progressPage", uiManager.Find("SpecialEventProgressPage").GetComponent<UISpecialEventProgressPage>()) })
                eventView.GetType().GetField(field).SetValue(eventView, value);
            eventViews.Add(eventView);
            // The cup's progress page: its play button (the event's match, from its tiers); its progress panel and the matchmaking's, a
            // mark for each stage and life of the served event (three each).
            var cupProgress = uiManager.Find("SpecialEventProgressPage").GetComponent<UISpecialEventProgressPage>();
            Inactive("btPlay", cupProgress.transform).AddComponent<Image>().gameObject.AddComponent<Button>().onClick.AddListener(cupProgress.Signal_OnPlayRelease);
            foreach (UISpecialEventProgressPanel panel in new[] { cupProgress.specialEventProgressPanel, uiRoot.MatchMakingPage.specialProgressPanel })
            {
                panel.stageMarks = new SpecialEventProgressUI[3];
                panel.lifeMarks = new SpecialEventProgressUI[3];
                for (int i = 0; i < 3; i++)
                {
                    panel.stageMarks[i] = Child<SpecialEventProgressUI>(panel.transform, "stage" + i);
                    panel.lifeMarks[i] = Child<SpecialEventProgressUI>(panel.transform, "life" + i);
                }
            }
            EnterExit(uiRoot.CupPresentationPanel.anim); // the cup's presentation, once the event is completed: its close, the exit

            // The weekly competition (tag "world_group_phase"): its own badge on the main page, its enter page with the country ranks,
            // the top contributors popup a country row opens.
            var wclBadge = Child<UIWclBadge>(uiRoot.MainPage.transform, "WclBadge");
            var enterPage = uiManager.Find("SpecialEventEnterPage").GetComponent<UISpecialEventEnterPage>();
            enterPage.eventName.gameObject.AddComponent<Outline>();
            enterPage.endTimer.gameObject.AddComponent<Text>();
            enterPage.currencyBarPrefab = Prefab<UICurrencyBar>("CompetitionCurrencyBar");
            for (int i = 0; i < 2; i++) enterPage.elasticIn.Add(Inactive("elastic" + i, enterPage.transform).AddComponent<RectTransform>().gameObject.AddComponent<UIElasticInAndOut>());
            var rankPanel = (WclCountryRankPanel)Private(enterPage, "rankPanel");
            rankPanel.controller = SmartScroller<UI.SmartScroller.SScrollerController>(rankPanel.transform);
            rankPanel.prefab = ScrollItem<WclCountryRankItem>("CountryRankItem");
            rankPanel.prefab.moveAnims = new[] { "move_in", "move_out", "idle" };
            foreach (string clip in rankPanel.prefab.moveAnims) rankPanel.prefab.animation.AddClip(new AnimationClip { name = clip, length = 0.3f }, clip);
            var contributors = uiManager.Find("WclTopContributorsPopup").GetComponent<WclTopContributorsPopup>();
            contributors.prefab = ScrollItem<WclTopContributorItem>("TopContributorItem");
            contributors.prefab.ranksSprites = BlankSprites(3); // the first three ranks' medals
            contributors.footer.mainScroller = contributors.controller;
            foreach (var scroller in new UI.SmartScroller.SScrollerController[] { contributors.controller, contributors.footer }) Sizes(scroller);
            contributors.controller.gameObject.SetActive(true); // its rows show in it
            // Its end reward page: the top three countries, the player's contribution, the prize to collect and the ranks again.
            var endPage = uiManager.Find("WCEndRewardPage").GetComponent<UIWCEndRewardPage>();
            endPage.eventName.gameObject.AddComponent<Outline>();
            endPage.endTimer.gameObject.AddComponent<Text>();
            endPage.currencyBarPrefab = Prefab<UICurrencyBar>("EndRewardCurrencyBar");
            endPage.downfallEffect = endPage.downfallWithFireworksEffect = null; // none but the fireworks
            foreach (UIElasticInAndOut move in new[] { endPage.inAndOutAnimation, endPage.btBackAnimation }) move.gameObject.AddComponent<RectTransform>();
            var top3 = (System.Array)Private(endPage, "top3Info");
            for (int i = 0; i < top3.Length; i++)
            {
                object info = top3.GetValue(i);
                info.GetType().GetField("flag").SetValue(info, Inactive("flag" + i, endPage.transform).AddComponent<Image>());
                info.GetType().GetField("countryName").SetValue(info, Inactive("country" + i, endPage.transform).AddComponent<LocalizedText>());
                top3.SetValue(info, i);
            }
            var endRanks = (WclCountryRankPanel)Private(endPage, "rankPanel");
            endRanks.controller = SmartScroller<UI.SmartScroller.SScrollerController>(endRanks.transform);
            endRanks.prefab = rankPanel.prefab;
            // Its buffer reward page, between its UI end and its session's end: the player's contribution while the results wait.
            var bufferPage = uiManager.Find("WCBufferRewardPage").GetComponent<UIWCBufferRewardPage>();
            bufferPage.eventName.gameObject.AddComponent<Outline>();
            bufferPage.currencyBarPrefab = endPage.currencyBarPrefab;
            bufferPage.inAndOutAnimation.gameObject.AddComponent<RectTransform>();
            // Its own progress page: the ranks again, the player's points, the info popup it opens by itself the first time.
            var progressPage = uiManager.Find("WCProgressPage").GetComponent<UIWCProgressPage>();
            foreach (Component label in new Component[] { progressPage.eventName, progressPage.chooseLabel }) label.gameObject.AddComponent<Outline>();
            progressPage.endTimer.gameObject.AddComponent<Text>();
            var progressRanks = (WclCountryRankPanel)Private(progressPage, "rankPanel");
            progressRanks.controller = SmartScroller<UI.SmartScroller.SScrollerController>(progressRanks.transform);
            progressRanks.prefab = rankPanel.prefab;
            var progressInfo = Prefab<UIWCprogressInfo>("WCprogressInfo").GetComponent<UIWCprogressInfo>();
            EnterExit((Animator)Private(progressInfo, "anim"));
            typeof(UIWCProgressPage).GetField("progressInfoAutoPopupPrefab", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(progressPage, progressInfo);
            // The info popup: its two tabs (the event's info, the prizes by country rank) and their buttons; it leaves once its exit ends.
            var infoPopup = uiManager.Find("wcInfoPopup").GetComponent<UIWCInfoPopup>();
            EnterExit((Animator)Private(infoPopup, "anim"));
            var prizes = (PoolingScroller)Private(infoPopup, "scroller");
            prizes.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(600f, 1000f);
            ((GameObject)Private(prizes, "scrollerContent")).AddComponent<RectTransform>();
            typeof(PoolingScroller).GetField("entryPrefab", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(prizes, Prefab<wcPrizeEntry>("wcPrizeEntry").GetComponent<wcPrizeEntry>());
            var tabs = (List<GameObject>)Private(infoPopup, "tabsList");
            var tabButtons = (List<ButtonStateSwapper>)Private(infoPopup, "buttons");
            foreach (Component tab in new Component[] { (Component)Private(infoPopup, "infoTab"), prizes })
            {
                tabs.Add(tab.gameObject);
                tabButtons.Add(Inactive("tab" + tabs.Count, infoPopup.transform).AddComponent<ButtonStateSwapper>());
            }
            object wclView = System.Activator.CreateInstance(eventViews.GetType().GetGenericArguments()[0]);
            foreach (var (field, value) in new (string, object)[] { ("tag", "world_group_phase"), ("enterBadge", wclBadge), ("enterPage", enterPage), ("endRewardPage", endPage), ("bufferRewardPage", bufferPage), ("progressPage", progressPage) })
                wclView.GetType().GetField(field).SetValue(wclView, value);
            eventViews.Add(wclView);

            // The leaderboards' season prize panel: each leaderboard's part (its rank, a medal for the first three, the prize's icon and
            // amount, the last results' button), the collect; the last results panel it opens, a scroller of the season's ranks.
            var seasonPrize = uiRoot.competitionPrizePanel.GetComponent<UICompetitionPrizePanel>();
            seasonPrize.medalsSprites = BlankSprites(3);
            foreach (GameObject board in new[] { seasonPrize.worldGo, seasonPrize.leagueGo, seasonPrize.countryGo, seasonPrize.friendsGo })
            {
                foreach (string path in new[] { "btLastWeekResults/tfLabel", "tfCompetition", "normal/tfValue", "tfPrizeAmount" }) Descendant(board.transform, path).AddComponent<Text>();
                Descendant(board.transform, "important/rosette").AddComponent<Image>();
                foreach (string icon in new[] { "icon_cash", "icon_coin" }) Descendant(board.transform, icon);
            }
            seasonPrize.continueBtn.AddComponent<Image>().gameObject.AddComponent<Button>();
            EnterExit(seasonPrize.anim);
            var lastResults = uiRoot.leaderboardLastResultsPanel.GetComponent<UILeaderboardLastResults>();
            lastResults.LeaderboardItemPrefab = leaderboard.itemPrefab;
            Scroller(lastResults.ScrollSection.transform).onActualItemIdxChanged.AddTarget(lastResults.gameObject, "Signal_OnActualItemChanged");
            lastResults.ScrollSection.SetActive(true);
            foreach (Transform parent in new[] { lastResults.playerLeaderboardItemTopParent, lastResults.playerLeaderboardItemParent }) parent.gameObject.AddComponent<RectTransform>();
            EnterExit(lastResults.anim);
        }

        // A smart scroller: its viewport ("parent") and content sized as a scene's layout gives them.
        static T SmartScroller<T>(Transform parent) where T : UI.SmartScroller.SScrollerController
        {
            T scroller = Child<T>(parent, "scroller");
            scroller.gameObject.SetActive(true);
            return Sizes(scroller);
        }

        static T Sizes<T>(T scroller) where T : UI.SmartScroller.SScrollerController
        {
            scroller.parent.sizeDelta = new Vector2(600f, 1000f);
            scroller.content.sizeDelta = new Vector2(600f, 0f);
            return scroller;
        }

        // A smart scroller's item prefab, a row of its height.
        static T ScrollItem<T>(string name) where T : Component
        {
            var item = Prefab<T>(name).GetComponent<T>();
            ((RectTransform)item.transform).sizeDelta = new Vector2(600f, 100f);
            return item;
        }

        static object Private(object component, string field)
        {
            return component.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(component);
        }

        static T Notice<T>(Transform uiManager) where T : Component
        {
            var notice = Child<T>(uiManager, typeof(T).Name);
            foreach (FieldInfo field in typeof(T).GetFields())
                if (field.FieldType == typeof(Animation))
                    foreach (string clip in new[] { "NotificationEnter@", "NotificationExit@" })
                        ((Animation)field.GetValue(notice)).AddClip(new AnimationClip { name = clip, length = 0.5f }, clip);
            return notice;
        }

        // A scroll section's "scroller" (its content under it) and "scrollBar", as the scroller popups find them.
        static ScrollerController Scroller(Transform section)
        {
            var go = new GameObject("scroller", typeof(RectTransform));
            go.transform.SetParent(section, false);
            ((RectTransform)go.transform).sizeDelta = new Vector2(600f, 1000f);
            go.AddComponent<ScrollRect>();
            var scroller = go.AddComponent<ScrollerController>();
            scroller.horizontal = false;
            scroller.itemSize = 200f;
            scroller.scrollerContent = new GameObject("scrollerContent", typeof(RectTransform));
            scroller.scrollerContent.transform.SetParent(go.transform, false);
            Inactive("scrollBar", section).AddComponent<Image>().gameObject.AddComponent<Scrollbar>();
            return scroller;
        }
    }
}
