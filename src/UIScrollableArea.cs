using UnityEngine;

[RequireComponent(typeof (RectTransform))]
public abstract class UIScrollableArea : MonoBehaviour
{
    /// <summary>
    /// Fraction of the area's height, measured from its top, that AnimateTo centres in the
    /// scroller.
    /// </summary>
    public float scrollAnchor = 0.58f;

    public abstract void OnCreate(object data, UIRoyaleScroller royaleScrollerReference);

    /// <summary>
    /// Called right after instantiation and before OnCreate; false destroys the area at once.
    /// </summary>
    public virtual bool ShouldExist()
    {
        return true;
    }

    public abstract void OnRefreshData(object data);

    // Don't create anything on this method! Create it on OnCreate and just initialize here
    // + Return true once finished
    // TIP: Use an iteration to only partial initialize
    public abstract bool OnInstantiate(int phase);

    // Don't create anything on this method! Create it on OnCreate and on OnInstantiate.
    // Recreate here works but be extremely careful, take a good look on Generate method performance on Stopwatch                
    // Return true once finished
    // IMPORTANT: Use xAnchorMin instead of xAnchor, xAnchor seems to for some reason spam OnRectTransformDimensionsChange before OnShow, creating troubles
    public abstract bool OnShow(int phase = 0);

    public abstract void OnHide();

    /// <summary>
    /// Unity also calls this as its destruction message, so it runs again after DeleteAll and also
    /// for areas refused by ShouldExist; it must tolerate both.
    /// </summary>
    public abstract void OnDestroy();

    /// <summary>
    /// from and to are offsets from the area's top, with from never below 0.
    /// </summary>
    public abstract void OnScroll(float from, float to);
}
