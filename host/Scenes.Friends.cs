// The main scene's parts for friends: the play-with-friends page with its play, send and inbox sections, the friend item and gift
// item prefabs, the challenge tiers page and the send gifts panel, with what their code reads.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void FriendsParts(Transform uiManager, UIRoot uiRoot, GameObject managers)
        {
            // The page: its tabs' labels in each state, the sections' titles, its currency bar, its animator's enter and exit.
            UIPlayWithFriendsPage page = uiRoot.PlayWithFriendsPage;
            foreach (ButtonStateSwapper tab in new[] { page.btChallenge, page.btSend, page.btInbox })
                StateLabels(tab.transform);
            foreach (string title in new[] { "content/SendGifts/tfTitle", "content/RequestGifts/tfTitle", "content/InviteFriends/tfTitle" })
                Descendant(page.sendSection.transform, title).AddComponent<Text>();
            page.currencyBarPrefab = Prefab<UICurrencyBar>("FriendsCurrencyBar");
            EnterExit(page.anim);

            // The play section's friends scroller and its friend item prefab.
            page.ScrollSection.transform.SetParent(page.playSection.transform, false);
            ListScroller(page.ScrollSection.transform, page.gameObject);
            page.FriendItemPrefab = Prefab<UIFriendItem>("FriendItem");
            var item = page.FriendItemPrefab.GetComponent<UIFriendItem>();
            item.giftButtonGo.AddComponent<Image>();
            item.giftButtonGo.AddComponent<Button>();

            // The inbox section: its bottom bar's labels, its buttons' labels, its scroller of gifts and their item prefab.
            UIPlayWithFriendsInboxSection inbox = page.inboxSection;
            foreach (string label in new[] { "bottomBar/btRequestGifts/tfLabel", "bottomBar/btInviteFriends/tfLabel" })
                Descendant(inbox.transform, label).AddComponent<Text>();
            foreach (GameObject button in new[] { inbox.acceptAllButton, inbox.inviteButton })
                Inactive("tfLabel", button.transform).AddComponent<Text>();
            ScrollerController gifts = ListScroller(inbox.transform, inbox.gameObject);
            inbox.scrollerController = gifts;
            inbox.scrollerContentTransform = gifts.scrollerContent.transform;
            inbox.requestItemPrefab = Prefab<UIGiftRequestItem>("GiftRequestItem").GetComponent<UIGiftRequestItem>();

            // The send gifts panel: its tabs' labels, its scroller of friends in couples (the couple prefab, both items on), its scroll
            // bar's handle, its own rect (the screen it sizes its list on), its select all check (which ticks or unticks every friend)
            // and its animator's enter and exit.
            var send = uiRoot.sendGiftsPanel.GetComponent<UISendGiftsPanel>();
            foreach (ButtonStateSwapper tab in new[] { send.btFriendsTab, send.btAllFriendsTab })
                StateLabels(tab.transform);
            uiRoot.sendGiftsPanel.AddComponent<RectTransform>();
            ScrollerController friends = ListScroller(send.itemsParent.transform, uiRoot.sendGiftsPanel);
            send.scrollerController = friends;
            send.itemsParent = (RectTransform)friends.scrollerContent.transform;
            Descendant(send.scrollBar.transform, "Sliding Area/Handle");
            send.selectAllCheck.OnToggleSignal.AddTarget(uiRoot.sendGiftsPanel, "Signal_OnSelectAllSwitch");
            send.FriendInviteCouplePrefab = Prefab<UISendGiftCouple>("SendGiftCouple");
            var couple = send.FriendInviteCouplePrefab.GetComponent<UISendGiftCouple>();
            foreach (UISendGiftItem friend in new[] { couple.SendGiftItem1, couple.SendGiftItem2 })
                friend.gameObject.SetActive(true);
            EnterExit(send.anim);

            // The challenge tiers page: its scroller of the tiers a friend can be challenged in, their item prefab.
            UIChallengeTiersPage challenge = uiManager.Find("ChallengeTiersPage").GetComponent<UIChallengeTiersPage>();
            foreach (ButtonStateSwapper mode in new[] { challenge.attackerDefender, challenge.shootingRace })
                StateLabels(mode.transform);
            UITiersScroller tiers = challenge.tiersScroller;
            tiers.IsForChallenge = true;
            TiersScroller(tiers, "ChallengeTierItem").IsForChallenge = true;
        }

        // A list's scroller: the list sets up its items and switches them on or off as they are scrolled to (each item scrolled to
        // tells it); the scroller's own off-screen switch is off, as in the host's small scroller it turned back on the items the list
        // had put away (the send gifts panel listed its blank couples).
        static ScrollerController ListScroller(Transform section, GameObject list)
        {
            ScrollerController scroller = Scroller(section);
            scroller.onActualItemIdxChanged.AddTarget(list, "Signal_OnActualItemChanged");
            scroller.disactivateItemsOutOfScroll = false;
            return scroller;
        }

        // A button's states (ButtonStateSwapper), each with its label.
        static void StateLabels(Transform button)
        {
            foreach (string state in new[] { "normal", "over", "selected" })
                Descendant(button, state + "/tfLabel").AddComponent<Text>();
        }

        // The object at a path under a parent, made where missing.
        static GameObject Descendant(Transform parent, string path)
        {
            foreach (string name in path.Split('/'))
                parent = parent.Find(name) ?? Inactive(name, parent).transform;
            return parent.gameObject;
        }
    }
}
