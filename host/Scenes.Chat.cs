using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        // The result page's chat menu: the prefabs it clones for its pages of chat balloons and their page points.
        static partial void ChatParts(Transform uiManager, UIRoot uiRoot, GameObject managers)
        {
            UIChatMenu chat = uiRoot.RewardPage.chatMenu;
            chat.gameObject.SetActive(true);
            chat.ChatBalloonPrefab = ShopPrefab<UIChatBaloon>("ChatBalloon");
            Transform prefabs = chat.ChatBalloonPrefab.transform.parent;
            chat.ChatBoxPrefab = Rect("ChatBox", prefabs, 1000, 300).gameObject;
            chat.ChatPointPrefab = Rect("ChatPoint", prefabs, 20, 20).gameObject;
            foreach (string state in new[] { "on", "off" })
                Rect(state, chat.ChatPointPrefab.transform, 20, 20);
            // The balloons' scroller is in the menu that the chat button opens.
            chat.chatScrollerController.transform.SetParent(chat.transform.Find("ChatMenuGo"), false);
            chat.chatScrollerController.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(1000, 300); // its scroll rect's viewport, a box of balloons
            chat.chatScrollerController.gameObject.SetActive(true);
            RectTransform content = Rect("chatScrollerContent", chat.chatScrollerController.transform, 1000, 300);
            chat.chatScrollerContentTransform = content;
            chat.chatScrollerController.scrollerContent = content.gameObject;
            chat.chatScrollerController.gameObject.AddComponent<ScrollRect>();
        }
    }
}
