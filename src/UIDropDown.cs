/*
 * Implements a drop-down list made of item objects built from itemPrefab inside content. Items are
 * named "dropDownItem" followed by their index, so Initialize can find items that already exist
 * under content. Every public method initializes lazily, so the methods work even before Awake.
 * Opening and closing toggle content. Clicking an item while the list is open sets the selection,
 * updates the label and fires onActualItemIdxChanged.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DALTETEC.Core;

public class UIDropDown : MonoBehaviour {

    public bool autoFitContentSize = true;

    /// <summary>
    /// Fired with the new selected index after an item click.
    /// </summary>
    public Signal onActualItemIdxChanged = Signal.Create<int>();
    /// <summary>
    /// Fired with the new open state each time the list toggles.
    /// </summary>
    public Signal onDropDownOpened = Signal.Create<bool>();

    public GameObject content;
    public RectTransform bg;
    public Text tfLabel;
    public GameObject itemPrefab;

    bool initialized = false;
    bool isOpen = false;

    /// <summary>
    /// Taken from the first instantiated item and reused for every later item.
    /// </summary>
    float itemHeight = -1;
    int value;
    List<UIDropDownItem> dropItemList;

    public void AddItem(string text, string valueStr = "")
    {
        if (!initialized) Initialize();
        int idx = dropItemList.Count;

        GameObject c = (GameObject)GameObject.Instantiate(this.itemPrefab);
        // This naming scheme is what Initialize looks for.
        c.name = "dropDownItem"+idx;
        c.transform.SetParent(this.content.transform, false);
        if (itemHeight < 0) itemHeight = c.GetComponent<RectTransform>().sizeDelta.y;
        // Items stack downward below the header. With an itemHeight of 30, item 2 sits at y = -90
        // and the background grows to a height of 90.
        c.transform.localPosition = new Vector3(0, -itemHeight * (idx+1), 0);
        c.transform.localScale = Vector3.one;

        if (bg != null) bg.sizeDelta = new Vector2(bg.sizeDelta.x, itemHeight * (idx+1));

        UIDropDownItem item = c.GetComponent<UIDropDownItem>();
        item.dropdown = this;
        item.idx = idx;
        item.Setup(text, valueStr);
        item.SetSelected(false);

        dropItemList.Add(item);

    }

    public void ClearItems()
    {
        if (!initialized) Initialize();

        // Each item's children are destroyed before the item itself. The list is walked backward
        // and cleared at the end.
        for (int i = dropItemList.Count - 1; i >= 0; i--)
        {
            GameUtils.DestroyChildrenRecursive(dropItemList[i].transform, true);
            GameObject.Destroy(dropItemList[i].gameObject);
        }

        dropItemList.Clear();
    }

    public UIDropDownItem GetItem(int idx)
    {
        if (!initialized) Initialize();

        if (idx < 0 || idx >= dropItemList.Count) return null;
        else return dropItemList[idx];
    }

    public int GetItemIdxByText(string text)
    {
        if (!initialized) Initialize();
        int len = dropItemList.Count;

        for (int i = 0; i < len; i++)
        {
            // Returns the first item whose label matches exactly, or -1 if none does.
            if (dropItemList[i].GetText().Equals(text))
                return i;
        }

        return -1;
    }

    public int GetValue()
    {
        if (!initialized) Initialize();
        return value;
    }

    public void SetValue(int idx)
    {
        if (!initialized) Initialize();

        // An index with no item still becomes the value, but the label is cleared.
        string str = string.Empty;
        UIDropDownItem item = GetItem(idx);
        if (item != null) str = item.GetText();
        
        value = idx;
        tfLabel.text = str;
    }

    public void Signal_OnItemClick(int idx)
    {
        // Clicks are ignored while the list is closed.
        if (!isOpen) return;

        SetValue(idx);
        onActualItemIdxChanged.Invoke(value);
    }

    public bool IsOpen()
    {
        return isOpen;
    }

    public void Close()
    {
        if (!isOpen) return;

        Signal_OnDropDownClick();
    }

    public void Signal_OnDropDownClick()
    {
        if (!initialized) Initialize();

        isOpen = !isOpen;
        content.SetActive(isOpen);
        if (isOpen)
        {
            // Widths are refitted and the check marks refreshed on opening only.
            if (autoFitContentSize) FitContentSize();
            UpdateSelected();
        }

        if (onDropDownOpened != null) onDropDownOpened.Invoke(isOpen);
    }

    void Initialize()
    {
        dropItemList = new List<UIDropDownItem>();
        int idx = 0;
        int len = content.transform.childCount;
        // Only consecutive names starting at dropDownItem0 are collected. If dropDownItem1 is
        // missing, dropDownItem2 and the items after it are skipped.
        for (int i = 0; i < len; i++)
        {
            Transform t = content.transform.Find("dropDownItem" + idx);
            if (t != null)
            {
                dropItemList.Add(t.GetComponent<UIDropDownItem>());
                idx++;
            }
        }

        initialized = true;
    }

    void UpdateSelected()
    {
        int len = dropItemList.Count;
        for (int i = 0; i < len; i++)
        {
            UIDropDownItem item = dropItemList[i];
            item.SetSelected(i == value);
        }
    }

    void FitContentSize()
    {
        // The background and every item take the drop-down's own rect width.
        if (bg != null) bg.sizeDelta = new Vector2((transform as RectTransform).rect.width, bg.sizeDelta.y);

        for (int i = 0; i < dropItemList.Count; i++)
        {
            RectTransform rt = dropItemList[i].transform as RectTransform;
            rt.sizeDelta = new Vector2((transform as RectTransform).rect.width, rt.sizeDelta.y);
        }
    }

    void Awake()
    {
        if (!initialized) Initialize();
    }

    void OnEnable()
    {
        // The list always starts closed whenever the object becomes enabled.
        isOpen = false;
        content.SetActive(isOpen);
    }

}
