/*
 * Fills a view-pager page based on the data it is shown. OnCreate sizes the page's RectTransform
 * to the given rect and stores it, so it must run before OnShowPage. OnShowPage puts an official
 * kit's banner prefab into the page, or writes a status text.
 */
using UnityEngine;
using UnityEngine.UI;

public class PagePrefabTest : ViewPagerPage
{
    public Text TextField;

    private RectTransform myRectTransform;
   
    public override void OnDestroy()
    {
    }

    public override void OnCreate(Rect rect)
    {
        myRectTransform = GetComponent<RectTransform>();
        myRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.width);
        myRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rect.height);        
    }

    public override void OnShowPage(int position, object data)
    {
        if (data is OfficialKitsManager.OfficialKitDescription)
        {
            RectTransform bannerPrefab = (data as OfficialKitsManager.OfficialKitDescription).bannerPrefab;
            if(bannerPrefab != null)
            {
                // Calls GameUtils.DestroyChildrenRecursive on the page's existing children before
                // the new banner is added.
                if(myRectTransform.childCount > 0)           
                    GameUtils.DestroyChildrenRecursive(myRectTransform, true);
                // The new banner is parented to the page, then its local position and scale are
                // reset to fill it.
                RectTransform viewChild = Instantiate<RectTransform>(bannerPrefab, myRectTransform);
                viewChild.localPosition = Vector3.zero;
                viewChild.localScale = Vector3.one;
            }
            else
                TextField.text = position + " DOWNLOADING";
        }
        else
            TextField.text = position + " COMING SOON";       
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }
}
