/*
 * Shows the official kits for the player's country code in a ViewPager inside a UIRoyaleScroller
 * section. OnCreate collapses the section to zero height when there are no kits; otherwise it sets
 * the pager up on a chosen start page and keeps it hidden until OnShow, with OnHide hiding it
 * again. While the pager is dragged the outer scroller is locked, and OnDestroy unlocks it,
 * destroys the pager and frees the kit banners' memory.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIShopOfficialKitsSection : UIScrollableArea
{
    // private
    private ShopSectionData myData;
    private RectTransform myRectTransform;

    // mono references
    [SerializeField]
    private RectTransform titleTransform;
    [SerializeField]
    private RectTransform footerTransform;
    [SerializeField]
    private Text tfSectionName;
    [SerializeField]
    private Text tfSectionDescription;
    [SerializeField]
    private ViewPager viewPager;

    private UIRoyaleScroller royaleScrollerReference;

    #region UI Creation
    public override void OnCreate(object data, UIRoyaleScroller royaleScrollerReference)
    {
        scrollAnchor = 0.58f;
        myRectTransform = GetComponent<RectTransform>();
        this.royaleScrollerReference = royaleScrollerReference;

        // Direct cast, so data that is not a ShopSectionData throws here.
        myData = (ShopSectionData)data;
        tfSectionName.text = LocalizationManager.Instance.GetLocaleString(myData.sectionName);

        List<object> allOfficialKits = Manager<OfficialKitsManager>.Get().GetOfficialKitsListByCountryCode(PlayerData.Instance.userData.country_code, true);
        if (allOfficialKits == null || allOfficialKits.Count == 0)
        {
            titleTransform.gameObject.SetActive(false);
            footerTransform.gameObject.SetActive(false);
            this.viewPager.gameObject.SetActive(false);
            myRectTransform.sizeDelta = new Vector2(myRectTransform.sizeDelta.x, 0);            
        }
        else
        {
            titleTransform.gameObject.SetActive(true);
            footerTransform.gameObject.SetActive(true);
            
            // Default to hidden. It gets shown at OnShow
            this.viewPager.gameObject.SetActive(false);
            // Setup runs on the hidden pager; only OnShow activates it.
            this.viewPager.Setup(allOfficialKits, GetInitalPageIndex(allOfficialKits));
            this.viewPager.OnDragStarted += ViewPager_OnDragStarted;
            this.viewPager.OnDragEnded += ViewPager_OnDragEnded;
            // The pager area is a fixed 350 units plus the title and footer heights; for example
            // 60 and 40 give 450.
            myRectTransform.sizeDelta = new Vector2(myRectTransform.sizeDelta.x, 350 + titleTransform.sizeDelta.y + footerTransform.sizeDelta.y);
        }


    }

    /// <summary>
    /// Returns the index of the first kit that is either the new kit flagged by the small-badge
    /// manager, while its bubble is visible, or has an active price offer; entries that are not
    /// OfficialKitDescription are skipped. Example: with kits A, B, C and only C on offer the
    /// result is 2; with no match it is 0.
    /// </summary>
    private int GetInitalPageIndex(List<object> allOfficialKits)
    {
        if (allOfficialKits == null || allOfficialKits.Count == 0)
        {
            return 0;
        }

        bool newKitIsAvailable = UIPromoSmallBadgeStateManager.Instance != null && UIPromoSmallBadgeStateManager.Instance.IsBubbleNewKitVisible();

        for (int i = 0; i < allOfficialKits.Count; ++i)
        {
            OfficialKitsManager.OfficialKitDescription kitDesc = allOfficialKits[i] as OfficialKitsManager.OfficialKitDescription;
            if (kitDesc == null)
            {
                continue;
            }

            if( newKitIsAvailable && kitDesc.id == UIPromoSmallBadgeStateManager.Instance.NewOfficialKitId)
            {
                return i;
            }
            else if (SoccerStoreChanges.PriceOfferIsActiveForKit(kitDesc))
            {
                return i;
            }
        }

        return 0;
    }

    private void ViewPager_OnDragEnded(object sender, System.EventArgs e)
    {
        royaleScrollerReference.SetCanScroll(true);
    }

    /// <summary>
    /// Locks the outer scroller while the pager is dragged so the two do not scroll together; the
    /// drag-end handler unlocks it.
    /// </summary>
    private void ViewPager_OnDragStarted(object sender, System.EventArgs e)
    {
        royaleScrollerReference.SetCanScroll(false);
    }

    public override void OnRefreshData(object data)
    {
        return;
    }

    public override void OnHide()
    {
        this.viewPager.gameObject.SetActive(false);
    }

    public override bool OnInstantiate(int phase)
    {
        return true;
    }

    public override bool OnShow(int phase = 0)
    {
        if (phase == 0 && UIPromoSmallBadgeStateManager.Instance != null)
        {
            UIPromoSmallBadgeStateManager.Instance.OnShopEnter();
        }

        this.viewPager.gameObject.SetActive(true);
        return true;
    }

    public override void OnDestroy()
    {
        if (this.viewPager != null)
        {
            this.viewPager.Destroy();
        }

        if (Manager<OfficialKitsManager>.Get() != null)
        {
            Manager<OfficialKitsManager>.Get().FreeAllOfficialKitBannersRAM();
        }

        // Re-enables scrolling in case the section is destroyed mid-drag, before any drag-end
        // event arrives.
        royaleScrollerReference.SetCanScroll(true);
    }
    #endregion

    #region Show - Hide
    public override void OnScroll(float from, float to)
    {
        // Method not used in this class
        return;
    }
    #endregion
}
