// The shop's, bags', customization's, skills' and spin & win's parts of the main scene.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void ShopParts(Transform uiManager, UIRoot uiRoot, GameObject managers)
        {
            var currencyBar = Prefab<UICurrencyBar>("CurrencyBar");
            var hub = uiRoot.HubPage;
            hub.currencyBarPrefab = currencyBar;
            // The hub's show signal calls its Signal_OnShow once (its OnShow calls the same).
            var hubPage = hub.GetComponent<UIPage>();
            hubPage.onShow = Signal.Create<UIPage>();
            hubPage.onShow.AddTarget(hub.gameObject, "Signal_OnShow");
            foreach (Text badge in new[] { hub.badgeStatsText, hub.badgeBallsText, hub.badgeKitsText })
                badge.transform.SetParent(Inactive(badge.name + "Badge", hub.transform).transform, false);
            var shop = uiManager.Find("ShopScrollerPage").GetComponent<UIShopScrollerPage>();
            shop.currencyBarPrefab = currencyBar;
            // The scroller: a screen-high scroll rect, its viewport, the content between its two placeholders.
            Object.DestroyImmediate(shop.shopScroller.gameObject);
            var scroller = Rect("ShopScroller", shop.transform, 1080, 1600);
            shop.shopScroller = scroller.gameObject.AddComponent<UIRoyaleScroller>();
            shop.shopScroller.myScroller = scroller.gameObject.AddComponent<ControllableScrollRect>();
            shop.shopScroller.myScrollerContentLayout = Rect("Content", Rect("Viewport", scroller, 1080, 1600), 1080, 0);
            shop.shopScroller.upperPlaceholder = Rect("UpperPlaceholder", shop.shopScroller.myScrollerContentLayout, 1080, 0);
            shop.shopScroller.lowerPlaceholder = Rect("LowerPlaceholder", shop.shopScroller.myScrollerContentLayout, 1080, 0);
            // The configuration's sections (shopSections) by their prefab's name, their items by theirs.
            var section = ShopPrefab<UIShopDefaultSection>("ShopSection").GetComponent<UIShopDefaultSection>();
            foreach (string part in new[] { "titleTransform", "footerTransform", "childContainer" })
                typeof(UIShopDefaultSection).GetField(part, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(section, Rect(part, section.transform, 1080, 100));
            shop.ShopSectionsPrefabs.Add(section);
            // The deals' section (DealsManager's ball cards), its ball item: a background for each ball category, its exp animation.
            var deals = ShopPrefab<UIShopDealSection>("ShopDealSection").GetComponent<UIShopDealSection>();
            foreach (string part in new[] { "titleTransform", "reducedTitleTransform", "footerTransform", "childContainer" })
                typeof(UIShopDealSection).GetField(part, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(deals, Rect(part, deals.transform, 1080, 100));
            Object.DestroyImmediate(deals.shopBallItemPrefab.gameObject);
            var ballItem = deals.shopBallItemPrefab = ShopPrefab<UIShopBallItem>("ShopBallItem").GetComponent<UIShopBallItem>();
            typeof(UIShopBallItem).GetField("soldOutPanel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ballItem, Rect("soldOutPanel", ballItem.transform, 300, 300));
            ballItem.ballBGs = BlankSprites(3);
            var expAnim = ballItem.gameObject.AddComponent<Animation>();
            expAnim.clip = new AnimationClip { name = "token_increase_exp_text", length = 0.3f };
            expAnim.AddClip(expAnim.clip, expAnim.clip.name);
            shop.ShopSectionsPrefabs.Add(deals);
            // The special offers section: the promotions' carousel, the badge of the promo it shows (a tap on it is the promo's action).
            var offers = ShopPrefab<UIShopOfferSection>("ShopOfferSection").GetComponent<UIShopOfferSection>();
            Rect("Layout", offers.transform, 1080, 400);
            shop.ShopSectionsPrefabs.Add(offers);
            // A promo bundle's "data" prefab, as the bundle holds it: the big badge that the shop's carousel shows.
            AssetBundle.RegisterPrefab("promo_starter", "data", () =>
            {
                var data = Rect("data", Prefabs, 600, 400);
                Rect("McBadgeBig", data, 600, 400);
                return data.gameObject;
            });
            foreach (var item in new[] { ShopPrefab<UIShopBagItem>("ShopBagItem"), ShopPrefab<UIShopCurrencyItem>("ShopCurrencyItem") })
                shop.ShopItemsPrefabs.Add(item.GetComponent<UIShopPurchaseItem>());
            var bagIcon = (Image)typeof(UIShopBagItem).GetField("productCurrencyIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(shop.ShopItemsPrefabs[0]);
            bagIcon.transform.SetParent(Inactive("Price", bagIcon.transform.parent).transform, false);
            // The POM section: the active POM promo's items (from its bundle), each bought through the promo's action.
            var pom = ShopPrefab<UIPOMSection>("ShopPomSection").GetComponent<UIPOMSection>();
            pom.gameObject.AddComponent<CanvasGroup>();
            Object.DestroyImmediate(pom.pomItemPrefab.gameObject);
            pom.pomItemPrefab = ShopPrefab<UIPOMItem>("POMItem").GetComponent<UIPOMItem>();
            pom.pomItemPrefab.contentParent = Rect("Content", pom.pomItemPrefab.transform, 300, 300);
            shop.ShopSectionsPrefabs.Add(pom);
            // The POM bundle's "data" prefab: its header, prize, and an icon and a content for each of its items.
            AssetBundle.RegisterPrefab("pom_gold", "data", () =>
            {
                var data = Rect("data", Prefabs, 1080, 800).gameObject.AddComponent<POMBundleContainer>();
                data.header = Rect("Header", data.transform, 1080, 100).gameObject;
                data.prize = Rect("Prize", data.transform, 1080, 300).gameObject;
                data.itemsUIData = new List<Sprite>();
                data.itemsCotent = new List<GameObject>();
                for (int i = 0; i < 3; i++)
                {
                    data.itemsUIData.Add(BlankSprite());
                    data.itemsCotent.Add(Rect("Item" + (i + 1), data.transform, 300, 300).gameObject);
                }
                return data.gameObject;
            });
            // The bag opening page: its currency bar, and a card for each item the bag gives.
            var openBag = uiRoot.OpenBagMenu;
            openBag.currencyBarPrefab = currencyBar;
            openBag.tokenPrefab = Prefab<Text>("BagCard");

            // The main page's timed bags bar: a slot for each of the timed bags manager's four, and their info panel (its arrow to each slot).
            var bagsBar = uiRoot.MainPage.timedBagsBar;
            bagsBar.slots = new UITimedBagItem[4];
            var bagInfo = uiRoot.infoTimedBagPanel.GetComponent<UIInfoTimedBagsPanel>();
            bagInfo.ArrowPosition = new GameObject[bagsBar.slots.Length];
            for (int i = 0; i < bagsBar.slots.Length; i++)
            {
                bagsBar.slots[i] = Child<UITimedBagItem>(bagsBar.transform, "TimedBagSlot" + (i + 1));
                bagsBar.slots[i].gameObject.SetActive(true);
                bagInfo.ArrowPosition[i] = Inactive("Arrow" + (i + 1), bagInfo.windowTransform);
            }
            bagInfo.anim.runtimeAnimatorController = new RuntimeAnimatorController { transitions = new[] { ("PopupStart", "PopupExitEnd", "entering", false) } };

            // Blank art for the bags, currencies and skills that the pages show.
            var uiData = managers.GetComponent<UIData>();
            foreach (var (icons, kind) in new[] { (uiData.timedBagsIcons, "bag"), (uiData.softCurrencyIcons, "coins"), (uiData.hardCurrencyIcons, "cash"), (uiData.SkillsIcons, "skill") })
                while (icons.Count < 6)
                {
                    Sprite icon = BlankSprite();
                    icon.name = "icon_" + kind + "_" + (icons.Count + 1); // the wheel reads a prize's count from its icon's name
                    icons.Add(icon);
                }

            foreach (var icons in new[] { uiData.softCurrencyIconGos, uiData.hardCurrencyIconGos })
                while (icons.Count < 6) icons.Add(Prefab<Image>("CurrencyIcon")); // by size, as the sprites: the daily bonus panel's prize, the prize acquired panel's (the 4th)
            // The wheel: its panel's animations, the currency bar, the wheel's item prefab.
            var wheel = uiRoot.wheelPanel.GetComponent<UIWheelPanel>();
            foreach (string clip in new[] { "tier_rot_to_infoes", "tier_rot_to_infoes2" })
                wheel.panelAnim.AddClip(new AnimationClip { name = clip, length = 0.5f, wrapMode = WrapMode.ClampForever }, clip); // the panel waits on their last frame
            wheel.currencyBarPrefab = currencyBar;
            foreach (GameObject feedback in new[] { wheel.bottomFeedbackFreeGo, wheel.bottomFeedbackGo })
                foreach (string label in new[] { "tfText", "tfBagsDescr" }) Inactive(label, feedback.transform).AddComponent<Text>();
            wheel.arrow.gameObject.AddComponent<Animation>();
            var footerAnim = wheel.footer.AddComponent<Animation>();
            footerAnim.clip = new AnimationClip { name = "WheelFooter", length = 0.5f };
            footerAnim.AddClip(footerAnim.clip, footerAnim.clip.name);
            wheel.spinAndWinWheel.wheelItemPrefab = Prefab<UIWheelItem>("WheelItem");
            Object.DestroyImmediate(wheel.spinAndWinWheel.wheelPanel.gameObject);
            wheel.spinAndWinWheel.wheelPanel = wheel;
            wheel.spinAndWinWheel.gameObject.SetActive(true); // it turns in its Update while the panel shows
            var prizeAnim = wheel.prizeFeedbackGo.AddComponent<Animation>();
            foreach (string clip in new[] { "wheel_prize_panel_enter", "wheel_prize_panel_exit" })
                prizeAnim.AddClip(new AnimationClip { name = clip, length = 0.5f }, clip);
            foreach (Animation pulse in new[] { wheel.raysPulseAnim, wheel.panelStrokePulseAnim }) pulse.gameObject.AddComponent<CanvasGroup>();

            // The coins and cash that fly to the currency bar when a prize is collected.
            var coins = Wire(Inactive("CoinsFeedback", uiManager).AddComponent<UICoinsFeedback>(), 1);
            foreach (string prefab in new[] { "CoinPrefab", "CashPrefab" })
                Wire(((GameObject)typeof(UICoinsFeedback).GetField(prefab, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(coins)).AddComponent<UICoin>(), 1);

            // The skills panel: a skill item for each skill, from its prefab, under its items.
            var skills = uiRoot.skillsPanel.GetComponent<UISkillsPanel>();
            Object.DestroyImmediate(skills.skillItemPrefab.gameObject);
            skills.skillItemPrefab = ShopPrefab<UISkillItem>("SkillItem").GetComponent<UISkillItem>();
            skills.itemsParent = Rect("Items", skills.transform, 1080, 1200);
            var skillItem = skills.skillItemPrefab;
            skillItem.UpgradeButton.AddComponent<CanvasGroup>();
            skillItem.SelectedFeedback.AddComponent<CanvasGroup>();
            var upgradeAnim = Inactive("enter_anim", skillItem.UpgradeButton.transform).AddComponent<Animation>();
            upgradeAnim.AddClip(new AnimationClip { name = "token_upgrade_show", length = 0.5f }, "token_upgrade_show");
            upgradeAnim.gameObject.AddComponent<CanvasGroup>(); // its label, faded in
            skillItem.levelAnim.clip = new AnimationClip { name = "skill_level_up", length = 1f }; // the level's bump once upgraded
            skillItem.levelAnim.AddClip(skillItem.levelAnim.clip, skillItem.levelAnim.clip.name);
            skills.PerkFeedback.AddComponent<ParticleSystem>(); // the perk flying from an upgraded skill

            // The minigames panel, whose spin & win button shows the wheel (UIRoot.ShowMinigamesPanel is left empty).
            Child<UIMinigamesPanel>(uiRoot.wheelPanel.transform.parent, "MinigamesPanel");

            var background = managers.GetComponentInChildren<UIBackgroundController>(true);
            Inactive("light", Inactive("HubElements", background.hubElementsGO.transform).transform).AddComponent<Image>();
            hub.gameObject.AddComponent<AnimatorTransition>().Set(hub.anim, "HubPageStart", "entering", "HubPageEnter");
            foreach (Transform stat in new[] { hub.statsIndicator.accuracy, hub.statsIndicator.power, hub.statsIndicator.curve, hub.statsIndicator.goalkeep })
            {
                Inactive("name", stat).AddComponent<Text>();
                var ticks = Inactive("stat_tick_active", stat).transform;
                for (int i = 0; i < 10; i++) Inactive("tick", ticks).AddComponent<Image>();
            }

            // UI3DManager's "Hub" scene: the striker walks in when it shows, and out ("end_hub_striker") before a panel of the hub.
            var ui3d = managers.GetComponent<UI3DManager>();
            var striker = Inactive("HubStriker", ui3d.transform);
            var hubScene = new UI3DManagerBase.UI3DSceneDescriptor
            {
                SceneName = "Hub",
                CameraPosition = Inactive("HubCamera", ui3d.transform).transform,
                CameraSceneData = new UI3DManagerBase.UI3DSceneDescriptor.CameraData(),
                CharactersData = new List<UI3DManagerBase.UI3DSceneDescriptor.CharacterUI3DSceneData>(),
                ItemsData = new List<UI3DManagerBase.UI3DSceneDescriptor.ItemUI3DSceneData>(),
                ObjectsDeactivation = new List<UI3DManagerBase.UI3DSceneDescriptor.ObjectDeactivation>(),
            };
            hubScene.CharactersData.Add(new UI3DManagerBase.UI3DSceneDescriptor.CharacterUI3DSceneData
            {
                characterObject = striker,
                desiredPosition = Inactive("HubStrikerPosition", ui3d.transform).transform,
                allAnimations = new List<UI3DManagerBase.UI3DSceneDescriptor.UI3DTweenAnimation>
                {
                    new UI3DManagerBase.UI3DSceneDescriptor.UI3DTweenAnimation { animationId = "start_hub_striker", duration = 0.3f, autoStartAtShow = true },
                    new UI3DManagerBase.UI3DSceneDescriptor.UI3DTweenAnimation { animationId = "end_hub_striker", duration = 0.3f, autoStartAtHide = true },
                },
            });
            ui3d.allScenes.Add(hubScene);
        }

        // The promo systems' data as the build holds it (ConfigurationManager.mcPromoSystems): the promotions, one promo a day from the
        // session's start, in the shop's carousel, its action the cash pack's in-app purchase; the POM, its three items bought in the same way.
        static List<ConfigurationManager.PromoSystemData> PromoSystems()
        {
            return new List<ConfigurationManager.PromoSystemData>
            {
                new ConfigurationManager.PromoSystemData { PromoSystemID = "Promotions", PromoTextAsset = new TextAsset(
                    "{\"promos\": [{\"id\": \"starter_pack\", \"bundle\": \"promo_starter\", \"product\": \"cash_pack_5\", \"startEvent\": \"SESSION_STARTED\", " +
                    "\"priority\": 1, \"cooldown\": 10, \"duration\": 86400, \"timer\": true, " +
                    "\"actions\": [{\"type\": \"in_app_purchase\", \"parameter\": \"cash_pack_5\"}]}]}") },
                new ConfigurationManager.PromoSystemData { PromoSystemID = SoccerPom.POM_PROMO_SYSTEM_ID, PromoTextAsset = new TextAsset(
                    "{\"promos\": [{\"id\": \"pom_gold\", \"bundle\": \"pom_gold\", \"startEvent\": \"SESSION_STARTED\", \"duration\": 86400, \"timer\": true, \"actions\": [" +
                    string.Join(", ", System.Linq.Enumerable.Repeat("{\"type\": \"in_app_purchase\", \"parameter\": \"cash_pack_5\"}", 3)) + "]}]}") },
            };
        }

        // A prefab that the shop's scroller clones into its content, of an item's size.
        static GameObject ShopPrefab<T>(string name) where T : Component
        {
            var go = Prefab<T>(name);
            ((RectTransform)go.transform).sizeDelta = new Vector2(300, 300);
            return go;
        }

        // A UI object of the given size.
        static RectTransform Rect(string name, Transform parent, float width, float height)
        {
            var rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.sizeDelta = new Vector2(width, height);
            return rect;
        }
        }

    // The transition of a page's animator controller that the code waits on: from a state, while a bool parameter holds, to the next.
    public class AnimatorTransition : MonoBehaviour
    {
        Animator anim;
        string from, parameter, to;

        public void Set(Animator anim, string from, string parameter, string to)
        {
            this.anim = anim;
            this.from = from;
            this.parameter = parameter;
            this.to = to;
        }

        void Update()
        {
            if (anim.GetCurrentAnimatorStateInfo(0).IsName(from) && anim.GetBool(parameter)) anim.Play(to, 0, 0f);
        }
    }
}
