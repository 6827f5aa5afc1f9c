/*
 * Holds up to three UIGenericItem instances, one per placeholder slot, and shows, hides or
 * notifies them as a row. AddItem fills a slot; the other methods read or act on the filled slots,
 * and the loops skip empty ones.
 */
using UnityEngine;
using UnityEngine.UI;

public class PickerScrollItems : MonoBehaviour
 {
    [SerializeField]
    RectTransform[] placeHolders;

    [SerializeField]
    int count = 0;

    /// <summary>
    /// Fixed at three slots, so any index passed to AddItem, DisableItem or GetGenericItemAt must
    /// be 0 to 2 and also within placeHolders.
    /// </summary>
    UIGenericItem[] containedItems = new UIGenericItem[3];

    public int index = 0;

    public void AddItem( UIGenericItem item, int index )
    {
        item.transform.SetParent( this.placeHolders[index] );
        // Zeroing the anchored position after reparenting puts the item at its placeholder's
        // anchor point.
        item.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

        this.containedItems[index] = item;
    }

    public void DisableItem( int index )
    {
        this.containedItems[index].gameObject.SetActive( false );
    }

    public UIGenericItem GetGenericItemAt( int index )
    {
        return this.containedItems[index];
    }

    public UIGenericItem[] GetGenericItems()
    {
        return this.containedItems;
    }

    public void ShowRow()
    {
        for( int i = 0; i < this.containedItems.Length; ++i )
        {
            if( this.containedItems[i] != null )
            {
                this.containedItems[i].gameObject.SetActive( true );
            }
        }
    }

    public void HideRow()
    {
        for( int i = 0; i < this.containedItems.Length; ++i )
        {
            if( this.containedItems[i] != null )
            {
                this.containedItems[i].gameObject.SetActive( false );
            }
        }
    }

    internal void OnWillDestroy()
    {
        for( int i = 0; i < this.containedItems.Length; ++i )
        {
            if( this.containedItems[i] != null )
            {
                this.containedItems[i].OnWillDestroy();
            }
        }
    }
}
