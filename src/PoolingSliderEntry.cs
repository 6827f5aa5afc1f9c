using UnityEngine;

/// <summary>
/// PoolingScroller reads Index to track which content rows are shown.
/// </summary>
public abstract class PoolingSliderEntry : MonoBehaviour
{
    //Index of the element
    public int Index;

    //Generic method to get values of the element from The container
    public abstract void SetValues(object obj, int index);
}
