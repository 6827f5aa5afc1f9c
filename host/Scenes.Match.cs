// The main scene's parts of a match: the tiers scroller and its tier item prefab, matchmaking, in-game and reward pages.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void MatchParts(Transform uiManager, UIRoot uiRoot, GameObject managers)
        {
            TiersScroller(uiRoot.TiersPage.tiersScroller, "TierItem");

            // Matchmaking: the opponent slot's and the jackpot's animations, the fee and jackpot coins, the title over the background,
            // and its animator controller's way from the entry to the fee once a match is made.
            UIMatchMakingPage matchMaking = uiRoot.MatchMakingPage;
            foreach (string clip in new[] { "match_making_opponent_loop", "match_making_opponent_flash" })
                matchMaking.opponentPanelAnim.AddClip(new AnimationClip { name = clip, length = 1f }, clip);
            matchMaking.jackpotCoinsAnim.clip = new AnimationClip { name = "jackpot_coins", length = 1f };
            matchMaking.jackpotCoinsAnim.AddClip(matchMaking.jackpotCoinsAnim.clip, "jackpot_coins");
            foreach (string path in new[] { "content/FeePlayer/coinIco", "content/Jackpot/coinsIco", "content/FeeOpponent/coinIco" })
            {
                Transform parent = matchMaking.transform;
                foreach (string name in path.Split('/'))
                    parent = parent.Find(name) ?? Inactive(name, parent).transform;
            }
            var elements = managers.GetComponentInChildren<UIBackgroundController>(true).matchmakingElementsGO.transform;
            Inactive("tfTitle", Inactive("title", elements).transform).AddComponent<Text>();
            // The official kit logos show or hide their frames (their parents), not the page.
            foreach (Image logo in new[] { matchMaking.officialKitLogoPlayer, matchMaking.officialKitLogoOpponent })
                logo.transform.SetParent(Inactive(logo.name + "Frame", matchMaking.transform).transform, false);
            Inactive("flag", matchMaking.tierImageCareer.transform);
            // The thunder bar shows or hides its frame (BallBonus switches the slider's parent), not the in-game page.
            uiRoot.IngamePage.thunderProgress.transform.SetParent(Inactive("ThunderBar", uiRoot.IngamePage.transform).transform, false);

            // The in-game shot speed arrows: slow, medium, fast.
            UIData data = managers.GetComponent<UIData>();
            for (int i = 0; i < 3; i++) data.IngameSpeedArrows.Add(BlankSprite());
            // The minigames' clock: the seconds left and the bar that empties with them.
            Inactive("tfTime", uiRoot.IngamePage.miniGamesTimeGroup.transform).AddComponent<Text>();
            Inactive("TimeFilled", uiRoot.IngamePage.miniGamesTimeGroup.transform).AddComponent<Image>();

            // The reward page's rematch button, its listener the page's.
            uiRoot.RewardPage.btRematch.onClick.AddListener(uiRoot.RewardPage.Signal_OnRematchRelease);

            // The pages' animator controllers: the states their code waits on and the parameters that lead there.
            Controller(matchMaking.anim, ("MatchMakingEnter", "MatchMakingFee", "matchMade", true), ("MatchMakingFee", "MatchMakingExit", "feeDone", true));
            Controller(uiRoot.TiersPage.anim, ("TiersPageStart", "TiersPageEnter", "entering", true), ("TiersPageEnter", "TiersPageStart", "entering", false));
            Controller(uiManager.Find("QuitConfirmPopup").GetComponent<UIQuitConfirmPopup>().anim, ("PopupEnter", "PopupStart", "entering", false));
        }

        // A tiers scroller: a scroll rect over its content, one tier item cloned per tier shown; each item snapped to tells the scroller.
        static UITierItem TiersScroller(UITiersScroller tiers, string itemName)
        {
            var scroller = new GameObject("Scroller", typeof(RectTransform));
            scroller.transform.SetParent(tiers.transform, false);
            ((RectTransform)scroller.transform).sizeDelta = new Vector2(Screen.width, 400f); // the viewport, the screen wide: the items off it are switched off
            scroller.AddComponent<ScrollRect>();
            var content = new GameObject("Content", typeof(RectTransform));
            content.transform.SetParent(scroller.transform, false);
            tiers.scrollerContent = content;
            tiers.scrollerController = (ScrollerController)Wire(scroller.AddComponent<ScrollerController>(), 0);
            tiers.scrollerController.scrollerContent = content;
            tiers.scrollerController.initOnStart = false;
            tiers.scrollerController.itemSize = 400f;
            tiers.scrollerController.onActualItemIdxChanged.AddTarget(tiers.gameObject, "Signal_OnActualItemChanged");
            tiers.tierItemPrefab = Prefab<UITierItem>(itemName);
            tiers.tierItemPrefab.SetActive(false); // saved switched off: the scroller counts its active items and switches on those it shows
            var item = tiers.tierItemPrefab.GetComponent<UITierItem>();
            TierClips(item);
            return item;
        }

        // A tier item's card turns (to its infoes and back): UpdateRotation waits on each clip playing at its last frame.
        static void TierClips(UITierItem item)
        {
            foreach (string clip in new[] { "tier_rot_to_infoes", "tier_rot_to_infoes2" })
                item.anim.AddClip(new AnimationClip { name = clip, length = 0.5f, wrapMode = WrapMode.ClampForever }, clip);
        }

        static void Controller(Animator animator, params (string from, string to, string parameter, bool value)[] transitions)
        {
            animator.runtimeAnimatorController = new RuntimeAnimatorController { transitions = transitions };
        }

        // A popup's animator: "entering" on, its enter; off, its exit back to the start state, where its code sees it leave.
        static void EnterExit(Animator animator)
        {
            Controller(animator, ("PopupStart", "PopupEnter", "entering", true), ("PopupEnter", "PopupStart", "entering", false));
        }

        // Blank art where the scene's sprite is missing.
        static Sprite BlankSprite()
        {
            return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        }

        static Sprite[] BlankSprites(int count)
        {
            var sprites = new Sprite[count];
            for (int i = 0; i < count; i++) sprites[i] = BlankSprite();
            return sprites;
        }
    }
}
