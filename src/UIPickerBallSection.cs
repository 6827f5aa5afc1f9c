/*
 * Lays out a scrollable block of picker items three per row, sized to fit every row plus an
 * optional header, and keeps a limited set of row objects alive. OnCreate must run first: it reads
 * the passed PickerBallSectionData and computes the row count and block height. OnInstantiate is
 * then called repeatedly and builds one row per call. The first five rows are shown; later ones
 * are parked inactive in the pooling container. OnScroll moves rows between the shown list and
 * that pool as the visible range changes, and OnUpdateData keeps selection highlights in step with
 * the picker page.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPickerBallSection : UIScrollableUpdateableArea
{

    [SerializeField] RectTransform myTransform;
    [SerializeField] RectTransform headerTransform;
    [SerializeField] GameObject ballSectionRowGOPrefab;
    [SerializeField] LocalizedText headerTf;
    /// <summary>
    /// Row geometry and item indexing both rely on this count: item i sits in row i / 3, slot i %
    /// 3.
    /// </summary>
    const int ballsPerRow = 3;
    /// <summary>
    /// Rows with an index below this are shown as OnInstantiate builds them. OnInstantiate reports
    /// done once maxActiveRows + maxWaitingRows rows exist.
    /// </summary>
    const int maxActiveRows = 5;
    const int maxWaitingRows = 3;
    List<PickerItemData> dataList;
    int rowCount;
    int instantiatedRowCount;
    float headerHeight;
    int itemCount;
    UIRewardPickerPage pickerPageRef;
    UIRoyaleScroller royaleScrollerRef;
    Transform waitingRowContainer;
    Vector2 oneRowSize;
    /// <summary>
    /// The last row range handled by OnScroll. OnCreate sets it to -1, and toIndex is always at
    /// least 1, so the first scroll always does a full rebuild.
    /// </summary>
    int oldFromIndex;
    int oldToIndex;
    bool useHeader;
    /// <summary>
    /// Shown rows, each with index set to its row number. waitingRows holds pooled rows, inactive
    /// under the pooling container; a row returned from this list gets index -1.
    /// </summary>
    List<PickerScrollItems> instantiatedRows = new List<PickerScrollItems>();
    List<PickerScrollItems> waitingRows = new List<PickerScrollItems>();


    /// <summary>
    /// The payload OnCreate expects in its object argument; passing any other type makes the cast
    /// throw. xCount replaces each "$" in the localized header.
    /// </summary>
    public struct PickerBallSectionData
    {
        public List<PickerItemData> itemsData;
        public UIRewardPickerPage pickerPageRef;
        public int xCount;
        public Transform poolingContainer;
        public bool useHeader;
    }

    ///  ABSTRACTS
    public override void OnCreate(object data, UIRoyaleScroller royaleScrollerReference)
    {

        // Reset so that OnInstantiate starts building from row 0.
        instantiatedRowCount = 0;

        oldFromIndex = -1;
        oldToIndex = -1;

        // Save some stuff about the Item this UIScrollableUpdateable refers to, we'll need it
        PickerBallSectionData actualData = (PickerBallSectionData)data;
        waitingRowContainer = actualData.poolingContainer;
        useHeader = actualData.useHeader;

        dataList = actualData.itemsData;
        pickerPageRef = actualData.pickerPageRef;
        itemCount = dataList.Count;
        // Example: 7 items give ceil(7 / 3) = 3 rows, and the last row holds one item.
        rowCount = Mathf.CeilToInt((float)itemCount / ballsPerRow);

        if (!useHeader)
        {
            headerTransform.gameObject.SetActive(false);
        }

        // Get sizes
        headerHeight = headerTransform.sizeDelta.y;

        GameObject oneRowGO = ballSectionRowGOPrefab;
        // Row height comes from the prefab, so every row is treated as this size; row positions
        // and the scroll mapping depend on it.
        oneRowSize = oneRowGO.GetComponent<RectTransform>().sizeDelta;

        // Example: 3 rows of height 200 plus a 100 header give a height of 700.
        float myHeight = rowCount * oneRowSize.y + (useHeader ? headerHeight : 0);

        myTransform.sizeDelta = new Vector2(myTransform.sizeDelta.x, myHeight);

        // Update Xs
        string localizedSizeX = LocalizationManager.Instance.GetLocaleString("picker_ball_header") + ":";
        // The colon is appended before the replacement, so only the "$" in the localized text is
        // replaced by xCount.
        headerTf.text = localizedSizeX.Replace("$", actualData.xCount.ToString());

    }

    /// <summary>
    /// Destroys both active and pooled rows, calling OnWillDestroy on each row first. Active rows
    /// also have their child hierarchy destroyed before the row itself.
    /// </summary>
    public override void OnDestroy()
    {

        if (instantiatedRows != null)
        {
            for (int ii = 0; ii < instantiatedRows.Count; ii++)
            {
                instantiatedRows[ii].OnWillDestroy();
                GameUtils.DestroyChildrenRecursive(instantiatedRows[ii].transform, true);
                Destroy(instantiatedRows[ii].gameObject);
            }
            instantiatedRows.Clear();
        }

        if (waitingRows != null)
        {
            for (int ii = 0; ii < waitingRows.Count; ii++)
            {
                waitingRows[ii].OnWillDestroy();
                Destroy(waitingRows[ii].gameObject);
            }
            waitingRows.Clear();
        }

    }

    public override void OnHide()
    {

    }

    public override bool OnInstantiate(int phase)
    {

        // Reports done once every row exists; this also ends building for sections with fewer rows
        // than the pool size.
        if (instantiatedRowCount >= rowCount)
        {
            return true;
        }

        GameObject rowGO = Instantiate(ballSectionRowGOPrefab, transform);
        PickerScrollItems pi = rowGO.GetComponent<PickerScrollItems>();
        pi.index = instantiatedRowCount;

        RectTransform rect = rowGO.GetComponent<RectTransform>();

        rect.anchoredPosition = new Vector2(0, RowYPosition(instantiatedRowCount));

        for (int ii = 0; ii < ballsPerRow; ii++)
        {
            // Slot ii of row r holds item ii + r*3. Slots past the last item stay empty;
            // ChangeItem fills them through AddItem if the row is later reused for a full row.
            int itemIndex = ii + instantiatedRowCount * ballsPerRow;

            if (itemIndex < itemCount)
            {
                PickerItemData itemData = dataList[itemIndex];
                AddItem(itemData.id, itemData.prefab, itemData.xValue, pi, ii);
            }
        }

        if (instantiatedRowCount < maxActiveRows)
        {
            rowGO.SetActive(true);
            instantiatedRows.Add(pi);
        }
        else
        {
            // Rows beyond the shown count move to the pooling container inactive, ready for
            // AddToActive.
            rowGO.transform.SetParent(waitingRowContainer);
            rowGO.SetActive(false);
            waitingRows.Add(pi);
        }

        instantiatedRowCount++;

        // Reports done after eight rows, however long the list is; rows past those are served by
        // recycling in OnScroll.
        return instantiatedRowCount == (maxWaitingRows + maxActiveRows);
    }
    public override void OnRefreshData(object data)
    {
    }

    public override bool OnShow(int phase = 0)
    {
        return true;
    }

    public override void OnScroll(float from, float to)
    {

        // Widens the visible range by one row on each side. Example: header 100, row height 200.
        // from 550 gives ceil(450 / 200) = 3, so fromIndex is 2; to 1000 gives ceil(900 / 200) =
        // 5, so toIndex is 6. fromIndex can be -1 and toIndex rowCount + 1; the fill loop skips
        // those.
        int fromIndex = RowIndexFromPosition(from) - 1;
        int toIndex = RowIndexFromPosition(to) + 1;

        // When the range is the same as last time, no rows change; only the sibling order is
        // reapplied.
        if (fromIndex == oldFromIndex && toIndex == oldToIndex)
        {
            instantiatedRows.Sort(delegate (PickerScrollItems x, PickerScrollItems y)
            {
                if (x.index > y.index) return 1;
                if (x.index == y.index) return 0;
                return -1;
            });

            foreach (PickerScrollItems tempRow in instantiatedRows)
            {
                tempRow.transform.SetAsLastSibling();
            }

            return;
        }

        oldFromIndex = fromIndex;
        oldToIndex = toIndex;

        List<PickerScrollItems> rowsToToss = new List<PickerScrollItems>();

        // Rows outside the range go back to the pool before gaps are filled, so AddToActive has
        // rows to reuse.
        foreach (PickerScrollItems tempRow in instantiatedRows)
        {
            if (tempRow.index < fromIndex || tempRow.index > toIndex)
            {
                rowsToToss.Add(tempRow);
            }
        }

        foreach (PickerScrollItems row in rowsToToss)
        {
            RemoveFromActive(row);
        }

        rowsToToss.Clear();

        for (int ii = fromIndex; ii <= toIndex; ii++)
        {
            bool exists = false;
            for (int jj = 0; jj < instantiatedRows.Count; jj++)
            {
                if (instantiatedRows[jj].index == ii)
                {
                    exists = true;
                    break;
                }
            }

            // If the pool is empty, AddToActive does nothing, and this index gets no row.
            if (!exists && ii >= 0 && ii < rowCount)
            {
                AddToActive(ii);
            }
        }

        // Sorts rows by index, then moves each to the end in turn, so the hierarchy order matches
        // the row order from top to bottom.
        instantiatedRows.Sort(delegate (PickerScrollItems x, PickerScrollItems y)
        {
            if (x.index > y.index) return 1;
            if (x.index == y.index) return 0;
            return -1;
        });

        foreach (PickerScrollItems tempRow in instantiatedRows)
        {
            tempRow.transform.SetAsLastSibling();
        }

    }

    public override void OnUpdateData()
    {
        // Only shown rows are checked; pooled rows get fresh selection state from SetupById when
        // AddToActive reuses them. SetSelectFeedback runs only where the shown state differs from
        // the page's.
        foreach (PickerScrollItems instRow in instantiatedRows)
        {
            UIGenericItem[] tempItems = instRow.GetGenericItems();

            foreach (UIGenericItem item in tempItems)
            {
                if (item != null)
                {
                    bool isSelected = pickerPageRef.IsSelected(item.ItemId);

                    if(item.isSelected != isSelected)
                    {
                        item.SetSelectFeedback(isSelected);
                    }

                }
            }
        }
    }

    /// <summary>
    /// Creates an item from the given prefab and sets it up with its current selection state. It
    /// then subscribes to the item's clicks and registers the item in slot internalIndex of the
    /// row.
    /// </summary>
    void AddItem(int id, GameObject itemGO, int xCount, PickerScrollItems psi, int internalIndex)
    {
        GameObject item = Instantiate(itemGO, transform);
        UIGenericItem genericItem = item.GetComponent<UIGenericItem>();
        genericItem.SetupById(id, pickerPageRef.IsSelected(id), xCount);
        genericItem.OnItemClickedListeners += OnItemClickedEvent;

        psi.AddItem(genericItem, internalIndex);

        item.SetActive(true);
    }

    /// <summary>
    /// Returns a row to the pool: index -1 marks it as free, and the row is hidden and moved to the
    /// pooling container.
    /// </summary>
    void RemoveFromActive(PickerScrollItems row)
    {
        if (instantiatedRows == null || instantiatedRows.Count == 0)
        {
            return;
        }
        
        instantiatedRows.Remove(row);
        row.index = -1;
        row.gameObject.SetActive(false);
        row.transform.SetParent(waitingRowContainer);
        waitingRows.Add(row);
    }

    /// <summary>
    /// Works like the overload above, but finds the first active row whose index matches.
    /// </summary>
    void RemoveFromActive(int index)
    {
        if (instantiatedRows == null || instantiatedRows.Count == 0)
        {
            return;
        }
        
        for (int ii = 0; ii < instantiatedRows.Count; ii++)
        {
            if (instantiatedRows[ii].index == index)
            {
                PickerScrollItems temp = instantiatedRows[ii];
                instantiatedRows.RemoveAt(ii);
                temp.index = -1;
                temp.gameObject.SetActive(false);
                temp.transform.SetParent(waitingRowContainer);
                waitingRows.Add(temp);
                break;
            }
        }
    }

    /// <summary>
    /// Takes the oldest pooled row, places it at the given row index and refills its slots. Slots
    /// beyond itemCount are disabled. Example: with 7 items, index 2 puts item 6 in slot 0 and
    /// disables slots 1 and 2.
    /// </summary>
    void AddToActive(int index)
    {
        if (waitingRows == null || waitingRows.Count == 0)
        {
            return;
        }

        PickerScrollItems row = waitingRows[0];
        waitingRows.RemoveAt(0);
        row.transform.SetParent(transform);

        row.index = index;
        RectTransform rectTransform = row.GetComponent<RectTransform>();
        rectTransform.anchoredPosition = new Vector2(0, RowYPosition(index));

        for (int ii = 0; ii < ballsPerRow; ii++)
        {
            int itemIndex = ii + index * ballsPerRow;

            if (itemIndex < itemCount)
            {
                PickerItemData itemData = dataList[itemIndex];

                ChangeItem(itemData.id, itemData.prefab, itemData.xValue, row, ii);
            }
            else
            {
                row.DisableItem(ii);
            }
        }

        row.gameObject.SetActive(true);
        instantiatedRows.Add(row);

    }

    /// <summary>
    /// Reuses the item already in slot i when there is one; an empty slot gets a newly created
    /// item.
    /// </summary>
    void ChangeItem(int id, GameObject prefab, int xValue, PickerScrollItems row, int i)
    {
        UIGenericItem currentItem = row.GetGenericItemAt(i);

        if(currentItem == null)
        {
            AddItem(id, prefab, xValue, row, i);
        }
        else
        {
            currentItem.SetupById(id, pickerPageRef.IsSelected(id), xValue);
            currentItem.gameObject.SetActive(true);
        }

    }

    /// <summary>
    /// Forwards the click to the page, then requests a section data update so selection highlights
    /// can follow.
    /// </summary>
    void OnItemClickedEvent(UIGenericItem item)
    {
        pickerPageRef.OnItemClicked(item);
        pickerPageRef.RequestSectionsUpdateData();
    }

    float RowYPosition(int index)
    {
        // Rows stack downward, below the header when it is shown. Example: index 2, row height 200
        // and header 100 give y = -500.
        return -(index * oneRowSize.y + (useHeader ? headerHeight : 0));
    }
    int RowIndexFromPosition(float pos)
    {
        // Rounds up the offset below the header, measured in row heights, and clamps it to
        // 0..rowCount.
        int ret = Mathf.CeilToInt((pos - (useHeader ? headerHeight : 0)) / oneRowSize.y);
        return Mathf.Clamp(ret, 0, rowCount);
    }

}
