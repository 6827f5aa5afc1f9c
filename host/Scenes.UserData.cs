// The main scene's parts for a player's data panel (a leaderboard row opens it), the rows' medals: its header and content, its animator.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static partial void UserDataParts(Transform uiManager, UIRoot uiRoot, GameObject managers)
        {
            // The leaderboard rows' medals for the first three ranks (blank art).
            var row = uiManager.Find("LeaderboardPopup").GetComponent<UILeaderboardPopup>().itemPrefab.GetComponent<UILeaderboardItem>();
            row.ranksSprites = BlankSprites(3);

            var panel = uiRoot.userDataPanel.GetComponent<UIUserDataPanel>();
            // Its header and content wired deeper (their labels), active under the panel as in its prefab, so they wake when it shows.
            var header = (UIUserDataHeader)Wire(panel.userDataHeader, 2);
            Wire(panel.userDataContent, 2);
            header.rightShadow.AddComponent<RectTransform>(); // the cups count, a text, has its own
            Wire(header.scrollerRoot.AddComponent<UISliderComponent>(), 1); // the cups slider
            header.zoomedImageContent.gameObject.AddComponent<CanvasGroup>();
            header.gameObject.SetActive(true);
            panel.userDataContent.gameObject.SetActive(true);
            // The popup's animator: it enters while "entering" holds, and the panel goes when it reaches its exit state.
            Controller(panel.anim, ("PopupStart", "PopupEnter", "entering", true), ("PopupEnter", "PopupExit", "entering", false));
        }
    }
}
