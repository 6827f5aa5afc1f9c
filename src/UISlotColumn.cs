/*
 * Runs one reel of a slot machine. Initialize stacks one row per item type from the bottom and
 * repeats the first three types on top, so the reel wraps without a gap, and Update shifts the
 * column down by scrollValue. Acceleration, top speed and deceleration come from the setters
 * before StartSlot; StopOnItemType then picks an offset that centres the chosen type, and Update
 * slows to the minimum speed and lands exactly on it.
 */
using UnityEngine;

public class UISlotColumn : MonoBehaviour 
{
    public GameObject slotItemPrefab;

    private SpinAndWinData.SlotItemType[] itemTypes;
    private RectTransform rectTransform;
    private float scrollLimit;
    private float scrollValue;
    private float columnHeight;

    private float scrollAcc;
    private float scrollMaxVel;
    private float scrollVel;
    private float scrollDec;
    private float scrollMinVel;
    private bool scrolling;
    private bool haveToStop;
    private float scrollValueStop;
    private static int ITEMS_ON_SCREEN = 3;

    public void Initialize(SpinAndWinData.SlotItemType[] _itemTypes)
    {
        this.itemTypes = _itemTypes;

        int totalItems = this.itemTypes.Length;
        int totalItemsVirtual = totalItems + ITEMS_ON_SCREEN;

        this.rectTransform = this.GetComponent<RectTransform>();
        // The column is stretched to (items + 3) / 3 of its parent's height, so the parent shows
        // three rows; for example 6 types give 9 rows and anchorMax.y 3.
        this.rectTransform.anchorMax = new Vector2(this.rectTransform.anchorMax.x, totalItemsVirtual / (float)UISlotColumn.ITEMS_ON_SCREEN);

        // Local size of the column
        Vector3[] corners = new Vector3[4];
        this.rectTransform.GetWorldCorners(corners);
        // World height is converted into UI-root units by dividing by the root's scale.
        this.columnHeight = (corners[1].y - corners[0].y) / UIRoot.Instance.GetComponent<RectTransform>().localScale.y;

        // Total size of the items
        this.scrollLimit = this.columnHeight * totalItems / totalItemsVirtual;
        this.scrollValue = 0;

        // Instanciate items
        for (int i = 0; i < totalItemsVirtual; i++)
        {
            GameObject itemInstance = GameObject.Instantiate(slotItemPrefab) as GameObject;

            string itemName = "item_" + i;
            if (i >= totalItems)
            {
                itemName += "_aux";
            }
            itemInstance.name = itemName;
            itemInstance.transform.SetParent(this.transform, false);

            RectTransform itemRectTransform = itemInstance.GetComponent<RectTransform>();
            // Each row takes 1 / totalItemsVirtual of the column, counted from the bottom.
            itemRectTransform.anchorMin = new Vector2(0, i / (float)totalItemsVirtual);
            itemRectTransform.anchorMax = new Vector2(1, (i + 1) / (float)totalItemsVirtual);

            SpinAndWinData.SlotItemType itemType = (i < totalItems) ? this.itemTypes[i] : this.itemTypes[i - totalItems];
            UISlotItem item = itemInstance.GetComponent<UISlotItem>();
            item.Setup(itemType);

        }
    }


    public void SetScrollAcc(float acc)
    {
        this.scrollAcc = acc;
    }
    public void SetScrollMaxVel(float vel)
    {
        this.scrollMaxVel = vel;
    }
    public void SetScrollDeceleration(float dec, float minVel)
    {
        this.scrollDec = dec;
        this.scrollMinVel = minVel;
    }
    public void StartSlot()
    {
        this.scrolling = true;
        this.haveToStop = false;
        this.scrollVel = 0;
    }
    public void StopOnItemType(SpinAndWinData.SlotItemType itemType)
    {
        int itemId = 0;
        int totalItems = this.itemTypes.Length;
        for (int i = 0; i < totalItems; i++)
        {
            if (this.itemTypes[i] == itemType)
            {
                itemId = i;
                break;
            }
        }
        // The first two rows would need a negative offset to be centred, so their copies in the
        // top rows are used instead; with six types index 0 becomes 6.
        if (itemId < UISlotColumn.ITEMS_ON_SCREEN * 0.5f)
        {
            itemId = totalItems + itemId;
        }

        // Offset that centres the row among the three visible ones. Example with six types: index
        // 4 gives 4 - 1.5 + 0.5 = 3 rows, showing rows 3, 4 and 5.
        this.scrollValueStop = this.columnHeight * (itemId - (UISlotColumn.ITEMS_ON_SCREEN * 0.5f) + 0.5f) / (totalItems + UISlotColumn.ITEMS_ON_SCREEN);
        this.haveToStop = true;
    }
    void Update()
    {
        if (this.scrolling)
        {
            if (this.haveToStop)
            {
                this.scrollVel -= this.scrollDec * TimeManager.deltaTime;
                if (this.scrollVel < this.scrollMinVel)
                {
                    this.scrollVel = this.scrollMinVel;
                }
            }
            else
            {
                this.scrollVel += this.scrollAcc * TimeManager.deltaTime;
                if (this.scrollVel > this.scrollMaxVel)
                {
                    this.scrollVel = this.scrollMaxVel;
                }
            }
            
            float scroll = this.scrollVel * TimeManager.deltaTime;
            // At minimum speed with the stop still ahead, the step is trimmed to the remaining
            // distance so the reel lands on scrollValueStop and stops; a stop already passed means
            // the reel keeps turning and wraps first.
            if (this.haveToStop && this.scrollVel <= this.scrollMinVel && this.scrollValue <= this.scrollValueStop)
            {
                scroll = Mathf.Min(scroll, Mathf.Abs(this.scrollValueStop - this.scrollValue));
                if (scroll == Mathf.Abs(this.scrollValueStop - this.scrollValue))
                {
                    this.scrolling = false;
                }
            }
            this.scrollValue += scroll;
            // Past scrollLimit the reel jumps back to the start, where the bottom rows match the
            // duplicated top rows.
            if (this.scrollValue > this.scrollLimit)
            {
                this.scrollValue -= this.scrollLimit;
            }
            else if (this.scrollValue < 0)
            {
                this.scrollValue = this.scrollLimit - this.scrollValue;
            }
            this.rectTransform.anchoredPosition = new Vector2(this.rectTransform.anchoredPosition.x, -this.scrollValue);
        }
    }
}
