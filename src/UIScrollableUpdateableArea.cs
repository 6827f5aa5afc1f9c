/*
 * Scrollable area with optional, no-op data update hooks for subclasses.
 */
using UnityEngine;

[RequireComponent(typeof (RectTransform))]
public abstract class UIScrollableUpdateableArea : UIScrollableArea
{
    public virtual void OnUpdateData<T>(T data) { }
    public virtual void OnUpdateData() { }
}
