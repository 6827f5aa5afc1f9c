/*
 * Contract for pages that ViewPager creates once, refills per item, then destroys.
 */
using UnityEngine;

public abstract class ViewPagerPage : MonoBehaviour {
    public abstract void OnCreate(Rect rect);
    public abstract void OnShowPage(int position, object data);
    public abstract void OnDestroy();
}
