using UnityEngine;

// This is the base class for all the items. They must derive from it to make them
// childs of the RoyaleScroller's instantiated slot.
[RequireComponent(typeof(RectTransform))]
public abstract class UIShopPurchaseItem : MonoBehaviour
{
    /// <summary>
    /// Set by subclasses in Setup.
    /// </summary>
    public ProductData currentData { get; protected set; }

    public abstract void Setup(ProductData purchase);
}
