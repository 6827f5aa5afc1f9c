/*
 * Lays out one shop category as a grid of purchase items. OnCreate localizes the texts, loads the
 * item prefab named by the section data and sizes the section for all purchases. OnInstantiate
 * creates and places one item per phase, and OnShow reveals them one per phase. OnRefreshData
 * reapplies new data to the items already created, while OnHide and OnDestroy hide or destroy
 * them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class UIShopDefaultSection : UIScrollableArea
{
    //Private members
    private ShopSectionData myData = null;
    private RectTransform myRectTransform = null;
    private List<UIShopPurchaseItem> prefabList = null;
    private Vector2 elementSize;

    //Inspector fields
    [SerializeField] private UIShopPurchaseItem myPrefab = null;
    [SerializeField] private RectTransform titleTransform = null;
    [SerializeField] private RectTransform footerTransform = null;
    [SerializeField] private Transform childContainer = null;
    [SerializeField] private Text tfSectionName = null;
    [SerializeField] private Text tfSectionDescription = null;

    private Vector2 spacing = new Vector2(10, 10);
    private int maxCols = 3;

    #region Scroller

    public override void OnCreate(System.Object data, UIRoyaleScroller royaleScrollerReference)
    {
        // Inherited anchor value, set to 0.58 for every default section.
        scrollAnchor = 0.58f;
        myData = (ShopSectionData)data;
        if (myData == null)
        {
            UnityEngine.Debug.LogError("Initialized with wrong data type!");
            return;
        }

        tfSectionName.text = LocalizationManager.Instance.GetLocaleString(myData.sectionName);
        // The description is localized only when it is non-empty, not the marker "none", and a
        // description label is assigned; otherwise the label keeps its existing text.
        if(myData.sectionDescription != String.Empty && myData.sectionDescription != "none" && tfSectionDescription != null)
        {
            tfSectionDescription.text = LocalizationManager.Instance.GetLocaleString(myData.sectionDescription);
        }

        myRectTransform = GetComponent<RectTransform>();
        // The prefab is taken from the shop page by the name in the section data, replacing the
        // one assigned in the inspector.
        myPrefab = UIRoot.Instance.ShopScrollerPage.GetPurchaseItemPrefab(myData.itemPrefabName);
        prefabList = new List<UIShopPurchaseItem>();

        RectTransform rectSize = myPrefab.GetComponent<RectTransform>();
        elementSize = rectSize.sizeDelta;
        // Example: 7 purchases give (7 + 2) / 3 = 3 rows, so the height is 3 * (item height + 10)
        // + title height + footer height.
        int rows = (myData.purchases.Count + maxCols - 1) / maxCols; //divide by maxCols and round up
        myRectTransform.sizeDelta = new Vector2(myRectTransform.sizeDelta.x, ((rectSize.sizeDelta.y + spacing.y) * rows) + titleTransform.sizeDelta.y + footerTransform.sizeDelta.y);
    }

    public override void OnRefreshData(System.Object data)
    {
        myData = (ShopSectionData)data;
        if (myData == null)
        {
            UnityEngine.Debug.LogError("Refreshed with wrong data type!");
            return;
        }
        tfSectionName.text = LocalizationManager.Instance.GetLocaleString(myData.sectionName);

        if (myData.sectionDescription != String.Empty && myData.sectionDescription != "none" && tfSectionDescription != null)
        {
            tfSectionDescription.text = LocalizationManager.Instance.GetLocaleString(myData.sectionDescription);
        }

        // Only items already instantiated are updated, by index. Extra purchases get no new item,
        // and items beyond the new purchase count keep their old data.
        for (int i = 0; i < prefabList.Count; ++i)
        {
            if (myData.purchases.Count > i)
            {
                prefabList[i].Setup(myData.purchases[i]);
            }
        }
    }

    public override void OnHide()
    {
        foreach (UIShopPurchaseItem it in prefabList)
        {
            it.gameObject.SetActive(false);
        }
    }

    public override bool OnInstantiate(int phase)
    {
        // Instantiate prefab, position and setup
        UIShopPurchaseItem instance = GameObject.Instantiate(myPrefab, childContainer, false);
        prefabList.Add(instance);
        instance.Setup(myData.purchases[phase]);
        instance.gameObject.SetActive(false);

        RectTransform rectTransform = instance.GetComponent<RectTransform>();
        int row = Mathf.RoundToInt(phase / maxCols);
        int col = phase - (row * maxCols);
        // Rows step down by item height + 10, starting half an item lower; columns sit at -1, 0
        // and +1 steps of width + 10. Example: phase 4 gives row 1, col 1, posX 0 and posY = -((h
        // + 10) + h / 2), using integer parts.
        int posY = -((int)(elementSize.y + spacing.y) * row + (int)(elementSize.y * 0.5f));
        int posX = -(2 - (col + 1)) * (int)(elementSize.x + spacing.x);
        rectTransform.anchoredPosition = new Vector2(posX, posY);

        // Ends instantiation on the phase of the last purchase.
        return phase >= myData.purchases.Count - 1;
    }

    public override bool OnShow(int phase = 0)
    {
        // Reveals the item for this phase and ends on the last one; any phase past the list also
        // ends the sequence.
        if (phase < prefabList.Count)
        {
            prefabList[phase].gameObject.SetActive(true);
            if (phase == prefabList.Count - 1)
            {
                return true; //end
            }
            else
            {
                return false;
            }
        }
        else
        {
            return true; //end
        }
    }

    public override void OnDestroy()
    {
        // Destroys every item created by OnInstantiate, then empties the list.
        for (int i = 0; i < prefabList.Count; ++i)
        {
            GameObject go = prefabList[i].gameObject;
            GameObject.Destroy(go);
        }
        prefabList.Clear();
    }

    #endregion

    // Empty implementations
    public override void OnScroll(float from, float to) { }
}
