// The main scene's pages and popups: children of the UIManager under the names the game goes to, each with its UIPage or UIPopup,
// its component, and the serialized references its code reads.
using System.Reflection;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        // Name, component, popup (a UIPopup over the page) or page.
        static readonly (string name, System.Type type, bool popup)[] PageList =
        {
            ("MainPage", typeof(UIMainPage), false),
            ("TiersPage", typeof(UITiersPage), false),
            ("MatchMakingPage", typeof(UIMatchMakingPage), false),
            ("IngamePage", typeof(UIIngamePage), false),
            ("RewardPage", typeof(UIRewardPage), false),
            ("Career3DPage", typeof(UICareer3DPage), false),
            ("HubPage", typeof(UIHubPage), false),
            ("CustomizePage", typeof(UICustomizePage), false),
            ("OpenBagPage", typeof(UIOpenBagPage), false),
            ("PlayWithFriendsPage", typeof(UIPlayWithFriendsPage), false),
            ("ChallengeTiersPage", typeof(UIChallengeTiersPage), false),
            ("LoginPage", typeof(UILoginPage), false),
            ("TutorialInGamePage", typeof(UITutorialIngamePage), false),
            ("SpecialEventCupRewardPage", typeof(UISpecialEventCupRewardPage), false),
            ("ShopScrollerPage", typeof(UIShopScrollerPage), true),
            ("LeaderboardPopup", typeof(UILeaderboardPopup), true),
            ("YesOrNoPopup", typeof(UIYesOrNoPopup), true),
            ("QuitConfirmPopup", typeof(UIQuitConfirmPopup), true),
            ("FreeKicksUnlockedPopup", null, true),
            ("wcInfoPopup", typeof(UIWCInfoPopup), true),
            ("WclTopContributorsPopup", typeof(WclTopContributorsPopup), true),
            ("AchievementsPanel", typeof(UIAchievementsMenu), true),
            ("SpecialEventEnterPopup", typeof(UISpecialEventEnterPopup), true),
            ("SpecialEventProgressPage", typeof(UISpecialEventProgressPage), false),
            ("SpecialEventEnterPage", typeof(UISpecialEventEnterPage), false),
            ("WCProgressPage", typeof(UIWCProgressPage), false),
            ("WCEndRewardPage", typeof(UIWCEndRewardPage), false),
            ("WCBufferRewardPage", typeof(UIWCBufferRewardPage), false),
        };

        static void Pages(Transform uiManager, UIRoot uiRoot)
        {
            foreach (var (name, type, popup) in PageList)
            {
                Component page = Page(uiManager, name, type, popup);
                foreach (FieldInfo field in typeof(UIRoot).GetFields(BindingFlags.Public | BindingFlags.Instance))
                    if (type != null && field.FieldType == type && field.GetValue(uiRoot) == null) field.SetValue(uiRoot, page);
            }
            uiRoot.QuitConfirmPopupInstance = uiManager.Find("QuitConfirmPopup").GetComponent<UIPopup>();
        }

        // A page or popup, inactive until the flow shows it; its signals reach the component's handlers as a scene's targets do.
        static Component Page(Transform parent, string name, System.Type type, bool popup)
        {
            var go = Inactive(name, parent);
            go.SetActive(false);
            Signal onShow, onHide;
            if (popup)
            {
                var p = go.AddComponent<UIPopup>();
                onShow = p.onShow;
                onHide = p.onHide;
                if (type != null && type.GetMethod("OnEnter", BindingFlags.Instance | BindingFlags.NonPublic) != null) p.onEnter.AddTarget(go, "OnEnter");
            }
            else
            {
                var p = go.AddComponent<UIPage>();
                onShow = p.onShow;
                onHide = p.onHide;
            }
            if (type == null) return go.transform;
            Component component = go.AddComponent(type);
            foreach (string method in new[] { "Signal_OnShow", "OnShow" })
                if (type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null) onShow.AddTarget(go, method);
            if (type.GetMethod("Signal_OnHide", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null) onHide.AddTarget(go, "Signal_OnHide");
            return Wire(component, 2);
        }
    }
}
