// The main scene's parts of a match: the tiers scroller and its tier item prefab, matchmaking, in-game and reward pages.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void MatchParts(Transform uiManager, UIRoot uiRoot, GameObject managers)
        {
            // The tiers scroller: a scroll rect over its content, one tier item cloned per tier shown; each item snapped to tells the scroller.
            UITiersScroller tiers = uiRoot.TiersPage.tiersScroller;
            var scroller = new GameObject("Scroller", typeof(RectTransform));
            scroller.transform.SetParent(tiers.transform, false);
            scroller.AddComponent<ScrollRect>();
            var content = new GameObject("Content", typeof(RectTransform));
            content.transform.SetParent(scroller.transform, false);
            tiers.scrollerContent = content;
            tiers.scrollerController = (ScrollerController)Wire(scroller.AddComponent<ScrollerController>(), 0);
            tiers.scrollerController.scrollerContent = content;
            tiers.scrollerController.initOnStart = false;
            tiers.scrollerController.itemSize = 400f;
            tiers.scrollerController.onActualItemIdxChanged.AddTarget(tiers.gameObject, "Signal_OnActualItemChanged");
            tiers.tierItemPrefab = Prefab<UITierItem>("TierItem");
            foreach (string clip in new[] { "tier_rot_to_infoes", "tier_rot_to_infoes2" })
                tiers.tierItemPrefab.GetComponent<UITierItem>().anim.AddClip(new AnimationClip { name = clip, length = 0.5f }, clip);
        }
    }
}
