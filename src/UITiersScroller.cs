/*
 * Builds and drives a horizontally scrolling, pooled carousel of tiers. InitScroller filters the
 * tier dictionary down to the current off-game gameplay type, and for special events to the
 * allowed tier ids. It then makes sure the pool holds howManyItemsOnScroller objects and gives the
 * ScrollerController the entry count and a starting index. Each time the controller reports a new
 * actual index, Signal_OnActualItemChanged moves pool objects from one end to the other and binds
 * them to the entries they now cover, hiding any that fall outside the list. Update scales and
 * shifts each pooled item by its distance from the scroller centre. The selected index is saved
 * per gameplay type through UserPlayerPrefsHandler.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class UITiersScroller : MonoBehaviour
{
    public GameObject tierItemPrefab;
    public GameObject scrollerContent;
    public ScrollerController scrollerController;

    public Button btScrollLeft;
    public Button btScrollRight;

    /// <summary>
    /// Filtered tiers in dictionary enumeration order; scroller indices refer to positions in this
    /// list.
    /// </summary>
    private List<TierData> scrollerEntries;
    /// <summary>
    /// Number of pool objects in use: screen items plus scrollerPlus on each side, which with the
    /// defaults gives 1 + 1 + 1 = 3.
    /// </summary>
    private int howManyItemsOnScroller;

    /// <summary>
    /// The controller's own setting, captured on the first InitScroller call. It is switched off
    /// during each rebuild and restored at the end.
    /// </summary>
    private bool disactivateItemsOutOfScroll;
    private bool initialized;
    /// <summary>
    /// False during InitScroller. The first index change after a rebuild is only positioning, so it
    /// does not save the index; later changes do.
    /// </summary>
    private bool scrollerInitialized;

    /// <summary>
    /// Scale of an item that is one itemSize or more from the centre; the centred item has scale 1.
    /// </summary>
    public float itemsScaleOut = 0.8f;

    public bool IsForChallenge;

    /// <summary>
    /// Count of pool objects fetched or created in the last InitScroller; Update loops over this
    /// many.
    /// </summary>
    private int scrollTotItems = 1;
    private int howManyItemsOnScreen = 1;
    private int scrollerPlus = 1;

    /// <summary>
    /// -1 means the pool has not been laid out yet, which makes Signal_OnActualItemChanged place
    /// every pool object from scratch.
    /// </summary>
    private int prevActualItemIdx = -1;

    public void InitScroller(Dictionary<int, TierData> data,bool IsFromSp = false)
    {
        if (!initialized)
        {
            disactivateItemsOutOfScroll = scrollerController.disactivateItemsOutOfScroll;
            initialized = true;
        }

        scrollerInitialized = false;

        scrollerController.snappingOn = false;
        scrollerController.disactivateItemsOutOfScroll = false;
        prevActualItemIdx = -1;

        howManyItemsOnScroller = howManyItemsOnScreen + scrollerPlus + scrollerPlus;

        scrollerEntries = new List<TierData>();

        int forceToTierIdIdx = -1;

        int itemsPoolSize = scrollerController.ItemsPoolSize();
        scrollTotItems = 0;

        foreach (KeyValuePair<int, TierData> pair in data)
        {
            // The special-event filter only narrows the result when the allowed list is non-null
            // and non-empty; otherwise only the gameplay type decides.
            bool shouldShow = pair.Value.gameplayType == GameManager.Instance.GameplayTypeForOffgame;

            if (IsFromSp && Manager<SpecialEventsManager>.Get().HasActiveEvent())
            {
                var list = Manager<SpecialEventsManager>.Get().GetActiveEvent().allowedTierIds;
                if (list != null && list.Count > 0)
                    shouldShow &= Manager<SpecialEventsManager>.Get().GetActiveEvent().allowedTierIds.Contains(pair.Value.id);
            }

            // The test session flag replaces the earlier result, including the event filter: only
            // "Stage_02" tiers of the current type are shown.
            if (GameManager.TestSessionFlag)
            {
                shouldShow =
                    pair.Value.stageName == "Stage_02"
                    && pair.Value.gameplayType == GameManager.Instance.GameplayTypeForOffgame
                    ;
            }

            if (shouldShow)
            {
                scrollerEntries.Add(pair.Value);

            }
        }

        int total = scrollerEntries.Count;

        // The loop runs at least as many times as the pool size, so the pool gets filled even when
        // there are fewer tiers. For example, with 2 tiers and a pool of 3, both tiers are checked
        // for a forced index and 3 pool objects are prepared.
        int totalItems = Mathf.Max(howManyItemsOnScroller, total);
        for (int i = 0; i < totalItems; i++)
        {
            if (i < total)
            {
                TierData td = scrollerEntries[i];

                if (!IsForChallenge)
                {
                    // Outside challenge mode the start tier comes from UITiersPage.ForceToTierId;
                    // in challenge mode it is the active event's first allowed tier id.
                    if (UITiersPage.ForceToTierId >= 0 && td.id == UITiersPage.ForceToTierId)
                    {
                        forceToTierIdIdx = i;
                    }
                }
                else
                {
                    if (IsFromSp && Manager<SpecialEventsManager>.Get().HasActiveEvent()
                        && Manager<SpecialEventsManager>.Get().GetActiveEvent().allowedTierIds != null
                        && Manager<SpecialEventsManager>.Get().GetActiveEvent().allowedTierIds.Count > 0
                        && td.id == Manager<SpecialEventsManager>.Get().GetActiveEvent().allowedTierIds[0])
                    {
                        forceToTierIdIdx = i;
                    }
                }
            }

            if (i < howManyItemsOnScroller)
            {
                GameObject item;
                // Existing pool objects are reused; new ones are instantiated only when the pool
                // is smaller than needed.
                if (i < itemsPoolSize)
                {
                    item = scrollerController.GetItemFromPool(i, true);
                }
                else
                {
                    item = GameObject.Instantiate(tierItemPrefab, scrollerContent.transform.localPosition, Quaternion.identity) as GameObject;
                    // scrollTotItems equals i here because it grows once per pooled index, so the
                    // names run item_0, item_1 and so on.
                    item.name = "item_" + scrollTotItems.ToString();
                    item.transform.SetParent(scrollerContent.transform, false);
                    RectTransform itemRT = item.GetComponent<RectTransform>();
                    itemRT.anchoredPosition = new Vector2();
                    itemRT.localScale = Vector3.one;
                }
                scrollTotItems++;
            }
        }

        // Detaches pool indices from the pre-call pool size minus one down to the entry count. For
        // example, a pool of 5 and 3 entries detaches indices 4 and 3.
        for (int i = itemsPoolSize - 1; i >= total; i--)
        {
            scrollerController.DeattachChild(i);
        }

        scrollerController.Init(total, 0);

        if (scrollTotItems > 0)
        {
            // Queremos que el tier vaya al seleccionado la ultima vez
            int idxForInitialize = 0;
            if (forceToTierIdIdx >= 0)
            {
                idxForInitialize = forceToTierIdIdx;
            }
            else
            {
                // Otherwise the value stored by SaveLastScrollerIdx for this gameplay type is
                // used, which is a scroller index rather than a TierData id.
                idxForInitialize = Manager<UserPlayerPrefsHandler>.Get().GetLastTierId(GameManager.Instance.GameplayTypeForOffgame);
            }

            // Keeps the index inside the entry list; for example, a saved 7 with 4 tiers becomes
            // 3.
            idxForInitialize = Mathf.Clamp(idxForInitialize, 0, total - 1);

            scrollerController.SetScrollActualItemIdx(idxForInitialize);
            // Dragging may overshoot each end by 0.45 of an item; with 4 tiers the range is -0.45
            // to 3.45, and the upper bound is never below 0.45.
            scrollerController.SetupMinMaxDragIdx(-0.45f, Mathf.Max(0.45f, ((float)total - 1f + 0.45f)));
        }
        scrollerController.snappingOn = true;
        scrollerController.disactivateItemsOutOfScroll = disactivateItemsOutOfScroll;
    }

    public void SaveLastScrollerIdx()
    {
        if (GameManager.Instance.GameplayTypeForOffgame == GameManager.GameplayTypes.Penaltykick)
        {
            Manager<UserPlayerPrefsHandler>.Get().SetLastTierId(GameManager.GameplayTypes.Penaltykick, scrollerController.GetActualItemIdx());
        }
        else if (GameManager.Instance.GameplayTypeForOffgame == GameManager.GameplayTypes.TargetRace)
        {
            Manager<UserPlayerPrefsHandler>.Get().SetLastTierId(GameManager.GameplayTypes.TargetRace, scrollerController.GetActualItemIdx());
        }
    }

    private void Signal_OnActualItemChanged(int idx)
    {
        if (prevActualItemIdx < 0)
        {
            for (int i = 0; i < howManyItemsOnScroller; i++)
            {
                int poolIdx = i;
                int realIdx = idx + i - scrollerPlus;

                GameObject item = scrollerController.GetItemFromPool(poolIdx, false);
                if (realIdx < 0 || realIdx >= scrollerEntries.Count)
                {
                    // Entries outside the list are moved to position -5, reparented under the
                    // controller's parent and deactivated, so they neither show nor count as
                    // content.
                    item.transform.localPosition = scrollerController.IdxToLocalPosition(-5);
                    item.transform.SetParent(scrollerController.transform.parent, false);

                    if (item.activeSelf)
                    {
                        item.SetActive(false);
                    }
                }
                else
                {
                    item.transform.localPosition = scrollerController.IdxToLocalPosition(realIdx);
                    item.GetComponent<UITierItem>().Setup(scrollerEntries[realIdx], this.gameObject);

                    if (!item.activeSelf)
                    {
                        item.SetActive(true);
                    }
                }
            }
        }
        else if (prevActualItemIdx > idx)
        {
            // Moving left: each step takes the last pool object to the front and binds it to entry
            // prevActualItemIdx - i - scrollerPlus - 1. Going from 3 to 1, the slots for entries 4
            // and 3 become entries 1 and 0, leaving the window 0, 1, 2.
            for (int i = 0; i < (prevActualItemIdx - idx); i++)
            {
                GameObject item = scrollerController.GetItemFromPool(howManyItemsOnScroller - 1, false);
                scrollerController.ItemsPool().RemoveAt(howManyItemsOnScroller - 1);
                scrollerController.ItemsPool().Insert(0, item);

                int realIdx = prevActualItemIdx - i - scrollerPlus - 1;
                if (realIdx < 0 || realIdx >= scrollerEntries.Count)
                {
                    item.transform.localPosition = scrollerController.IdxToLocalPosition(-5);
                    item.transform.SetParent(scrollerController.transform.parent, false);

                    if (item.activeSelf)
                    {
                        item.SetActive(false);
                    }
                }
                else
                {
                    item.transform.localPosition = scrollerController.IdxToLocalPosition(realIdx);
                    item.GetComponent<UITierItem>().Setup(scrollerEntries[realIdx], this.gameObject);

                    if (!item.activeSelf)
                    {
                        item.SetActive(true);
                    }
                }
            }
        }
        else if (idx > prevActualItemIdx)
        {
            // Moving right: each step takes the first pool object to the end and binds it to entry
            // prevActualItemIdx + i + howManyItemsOnScreen + scrollerPlus. Going from 1 to 3 binds
            // entries 3 and 4, leaving the window 2, 3, 4.
            for (int i = 0; i < (idx - prevActualItemIdx); i++)
            {
                GameObject item = scrollerController.GetItemFromPool(0, false);
                scrollerController.ItemsPool().RemoveAt(0);
                scrollerController.ItemsPool().Add(item);

                int realIdx = (prevActualItemIdx + i) + (howManyItemsOnScreen) + scrollerPlus;
                if (realIdx < 0 || realIdx >= scrollerEntries.Count)
                {
                    item.transform.localPosition = scrollerController.IdxToLocalPosition(-5);
                    item.transform.SetParent(scrollerController.transform.parent, false);

                    if (item.activeSelf)
                    {
                        item.SetActive(false);
                    }
                }
                else
                {
                    item.transform.localPosition = scrollerController.IdxToLocalPosition(realIdx);
                    item.GetComponent<UITierItem>().Setup(scrollerEntries[realIdx], this.gameObject);

                    if (!item.activeSelf)
                    {
                        item.SetActive(true);
                    }
                }
            }
        }

        prevActualItemIdx = idx;

        UpdateScrollButtonsState(idx);

        UpdateTierItemsBtnsEnabled(idx);

        // Skipped on the first change after a rebuild and while the player has gone into a match.
        if (!UITiersPage.GoneInPlaying && scrollerInitialized)
        {
            SaveLastScrollerIdx();
        }

        scrollerInitialized = true;
    }

    
    public void Signal_OnLeftRelease()
    {
        GameAudioManager.Instance.PlaySound("click", false);
        scrollerController.GoToPrevious();
    }

    public void Signal_OnRightRelease()
    {
        GameAudioManager.Instance.PlaySound("click", false);
        scrollerController.GoToNext();
    }

    private void ClearScroller()
    {
        // Destroys children from last to first so that removals do not shift the indices still to
        // be visited.
        for (int i = scrollerContent.transform.childCount - 1; i >= 0; i--)
        {
            DestroyImmediate(scrollerContent.transform.GetChild(i).gameObject);
        }
    }

    private void UpdateScrollButtonsState(int idx)
    {
        // The left arrow hides on the first entry and the right arrow on the last one.
        btScrollLeft.gameObject.SetActive(idx > 0);
        btScrollRight.gameObject.SetActive(idx < (scrollerEntries.Count - 1));

        for (int i = scrollerContent.transform.childCount - 1; i >= 0; i--)
        {
            scrollerContent.transform.GetChild(i).GetComponent<UITierItem>().OnScrollerActualItemChanged();
        }
    }

    void Update()
    {
        if (prevActualItemIdx >= 0)
        {
            RectTransform rt = scrollerController.gameObject.GetComponent<RectTransform>();
            RectTransform rtContent = scrollerController.scrollerContent.gameObject.GetComponent<RectTransform>();

            for (int i = 0; i < scrollTotItems; i++)
            {
                GameObject it = scrollerController.GetItemFromPool(i, false);
                Transform t = it.transform;

                Vector3 posLocal = scrollerController.IdxToLocalPosition(prevActualItemIdx + i - 1);
                Vector3 itemScrollerLocalPosition = rt.InverseTransformPoint(rtContent.TransformPoint(posLocal));

                float myNormDist = 1;
                // Distance is measured in item sizes and clamped to 0 to 1, so items a full item
                // away or more all get itemsScaleOut.
                myNormDist = Mathf.Abs(itemScrollerLocalPosition.x) / scrollerController.itemSize;
                myNormDist = Mathf.Clamp01(myNormDist);

                // Linear scale between 1 at the centre and itemsScaleOut at the edge; with 0.8 and
                // half an item away, 0.2 * 0.5 + 0.8 = 0.9.
                float itemScale = (1 - itemsScaleOut) * (1 - myNormDist) + itemsScaleOut;
                float sign = Mathf.Sign(-itemScrollerLocalPosition.x);

                // Shifts each shrunk item toward the centre by half of the width it lost; at scale
                // 0.9 that is 0.05 itemSize, and the sign of -x picks the direction.
                t.localPosition = posLocal + new Vector3((1 - itemScale) * scrollerController.itemSize * sign * 0.5f, 0, 0);
                t.localScale = Vector3.one * itemScale;
            }
        }
    }

    private void UpdateTierItemsBtnsEnabled(int idx)
    {
        int listIdx = scrollerController.ItemsPool().Count;
        for (int i = listIdx - 1; i >= 0; i--)
        {
            UITierItem tierItem = scrollerController.ItemsPool()[i].GetComponent<UITierItem>();
            tierItem.BtnsEnabled = tierItem.GetTierData() != null && tierItem.GetTierData().id == scrollerEntries[idx].id;
        }
    }
}
