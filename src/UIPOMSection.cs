/*
 * Builds the shop section for the active promotion: one item tile per available promo item, a
 * header and a prize panel, all taken from the promo's bundle prefab. ShouldExist decides
 * visibility and caches the item count and bundle data that OnCreate and OnInstantiate use.
 * OnInstantiate works in numbered phases until it returns true. After a purchase,
 * OnPurchaseFinished registers OnAcquisitionShown, which locks shop interaction until every item
 * reports OnAnimationEnded. The redeem button is then updated with its unlock animation.
 */
using System.Collections.Generic;
using DALTETEC.Core;
using UnityEngine;
using UnityEngine.UI;
using GameDTO;
using UnityEngine.EventSystems;

public class UIPOMSection : UIScrollableArea
{
	// components
	private RectTransform myRectTransform;
	private CanvasGroup myCanvasGroup;
	private RectTransform headerBackground;
	private RectTransform contentBackground;

	// parent nodes
    public RectTransform	headerTransform;
    public RectTransform 	contentTransform;
    public RectTransform	prizeContainerTransform;
    public RectTransform	childContainerTransform;

	public Image divider1;
	public Image divider2;


    public UIPOMItem 	pomItemPrefab;
    public Button 		redeemButton;
	public Text 		redeemText;

	public GameObject 	ownedFlagObj; 

	public Animator		ContentAnimator;
    
    // internal vars
    private List<UIPOMItem> allPOMItems;
    private Vector2 elementSize;
    private Vector2 spacing;
    private int numberOfPromo;
    /// <summary>
    /// Bundle component read from the promo prefab. It supplies per-item UI data and contents,
    /// header and prize prefabs, and divider colours.
    /// </summary>
    private POMBundleContainer pomBundleDataPrefab;

	private CountdownShower countDown;
	private bool	sectionIsVisible;


    /// <summary>
    /// The section shows only when a promo is active and its bundle data matches the number of
    /// available items.
    /// </summary>
    public override bool ShouldExist()
    {
		sectionIsVisible = SoccerPom.Instance.ExistsActivePromo;
        if (sectionIsVisible)
        {
            numberOfPromo = SoccerPom.Instance.GetNumAvailablePromoItems();

			GameObject pomBundlePrefab = SoccerPromotions.Instance.GetPomPrefab(SoccerPom.Instance.GetActivePromoId());
			if (pomBundlePrefab != null) {
				pomBundleDataPrefab = pomBundlePrefab.GetComponent<POMBundleContainer>();
			}

            // For example, 3 available items with only 2 itemsUIData entries hides the section, as
            // does any null entry in itemsCotent or a missing header or prize.
            if (   numberOfPromo <= 0 
                || pomBundleDataPrefab == null 
                || pomBundleDataPrefab.itemsCotent == null 
                || pomBundleDataPrefab.itemsUIData == null 
                || pomBundleDataPrefab.itemsCotent.Count != numberOfPromo 
                || pomBundleDataPrefab.itemsUIData.Count != numberOfPromo 
				|| pomBundleDataPrefab.prize == null
				|| pomBundleDataPrefab.header == null
                || pomBundleDataPrefab.itemsCotent.GetNumberOfNullValues() > 0
                )
            {
                sectionIsVisible = false;
            }
        }
        return sectionIsVisible;
    }




    public override void OnCreate(object data, UIRoyaleScroller royaleScrollerReference)
    {
        allPOMItems = new List<UIPOMItem>();
        spacing = new Vector2(10, 10);

        myRectTransform     = GetComponent<RectTransform>();
        myCanvasGroup       = GetComponent<CanvasGroup>();

        // Three items use the prefab width as it is. Any other count widens each tile by half, so
        // a 200-wide prefab becomes 300.
        if (numberOfPromo == 3) 
        {
            elementSize = pomItemPrefab.GetComponent<RectTransform>().sizeDelta;
        }
        else
        {
            Vector2 el = pomItemPrefab.GetComponent<RectTransform>().sizeDelta;
            elementSize = new Vector2(el.x * 3f / 2, el.y);
        }

		// The section height is content plus header minus a 24-unit overlap, or 0 when hidden.
		myRectTransform.sizeDelta = new Vector2(myRectTransform.sizeDelta.x, sectionIsVisible ? contentTransform.sizeDelta.y + headerTransform.sizeDelta.y - 24f: 0);
		if (pomBundleDataPrefab != null)
			SetupDividers();
    }

    /// <summary>
    /// Phases 0 to numberOfPromo-1 each create one item, phase numberOfPromo creates the header,
    /// and the next phase creates the prize. That last phase returns true to end the sequence.
    /// </summary>
    public override bool OnInstantiate(int phase)
    {

        if (!sectionIsVisible)
        {
            return true;
        }

        SoccerPom.Instance.RegisterShopPomSection(this);

        if (numberOfPromo > phase)
        {
            
            // Added to allPOMItems so that OnDestroy can unsubscribe and destroy it, and so that
            // purchase refreshes reach it.
            UIPOMItem elem = Instantiate(pomItemPrefab, childContainerTransform, false) as UIPOMItem;
            elem.transform.SetAsLastSibling();

            allPOMItems.Add(elem);

            elem.OnAnimationEnded +=  PomItemInstance_OnAnimationEnded;

            elem.Setup(SoccerPom.Instance.GetPromoItem(phase), pomBundleDataPrefab.itemsUIData[phase], pomBundleDataPrefab.itemsCotent[phase]);

            RectTransform rt = elem.GetComponent<RectTransform>();

            // For 3 items this gives (phase-1)*(width+10): phase 0 goes left, phase 1 is centred
            // and phase 2 goes right. For 2 items of width 300, (int)(310*0.5)=155, so phase 0
            // sits at -155 and phase 1 at +155.
            int x = (phase * (numberOfPromo == 3 ? 1 : 2) - 1) * (int)((elementSize.x + spacing.x) * (numberOfPromo == 3 ? 1 : 0.5f));
            rt.sizeDelta = elementSize;
            rt.anchoredPosition = new Vector2(x, rt.anchoredPosition.y);

            elem.OnResize();
        }
        else if (numberOfPromo == phase)
        {
            //HEADER
            headerBackground = Instantiate(pomBundleDataPrefab.header, headerTransform).transform as RectTransform;
		}
        else
        {
            //CONTENT
            contentBackground = Instantiate(pomBundleDataPrefab.prize, prizeContainerTransform).transform as RectTransform;

            // First sibling, so the prize is drawn behind the other children of
            // prizeContainerTransform.
            contentBackground.transform.SetAsFirstSibling();
        }

        // At the final phase the redeem button and animator are set to their current state without
        // the unlock animation.
        if (phase > numberOfPromo)
        {
            SetupRedeemButton(false);
        }

        return (phase > numberOfPromo);


    }

	/// <summary>
	/// Each item raises this when its refresh animation ends. When the last one arrives, shop
	/// interaction is restored and the unlock animation may play.
	/// </summary>
	private void PomItemInstance_OnAnimationEnded (object sender, System.EventArgs e)
	{
		itemsToWaitFor--;
		if (itemsToWaitFor <= 0) {
			itemsToWaitFor = 0;
			UIRoot.Instance.ShopScrollerPage.SetShopInteraction (true);
			SetupRedeemButton(true);
			UIRoot.Instance.ShopScrollerPage.RefreshItems ();
		}
	}

    public override bool OnShow(int phase = 0)
    {

        if (!sectionIsVisible)
        {
            return true;
        }

        // The badge manager hears about entering the shop only on the first show phase.
        if (phase == 0 && UIPromoSmallBadgeStateManager.Instance != null)
        {
            UIPromoSmallBadgeStateManager.Instance.OnShopEnter();

        }

        myCanvasGroup.alpha = 1;

		string promoId = SoccerPom.Instance.GetActivePromoId ();
		// The countdown lives inside the header instance, so this needs the header phase of
		// OnInstantiate to have run.
		countDown = headerBackground.GetComponentInChildren<CountdownShower>();
		if (countDown != null && SoccerPromotions.Instance.GetBadgeHasVisibleTimerForPromo ("Pom", promoId)) {
			countDown.SetRemainigTime(SoccerPromotions.Instance.GetBadgeRemainingTimeForPromo(promoId));
        }
        else if(countDown != null)
        {
			countDown.gameObject.SetActive (false);
		}
		return true;
    }

    public override void OnHide()
    {
		if (!sectionIsVisible)
			return;
		myCanvasGroup.alpha = 0;
    }

    public override void OnDestroy()
    {
		if (!sectionIsVisible)
			return;
		// Clears the acquisition callback that OnPurchaseFinished may have registered, so it
		// cannot call back into a destroyed section.
		UIRoot.Instance.AddAcquisitionCustomCallback (null);

		if(SoccerPom.Instance != null)
    		SoccerPom.Instance.UnregisterShopPomSection();

        foreach (UIPOMItem pomItem in allPOMItems)
        {
			// Unsubscribed before each item is destroyed, and shop interaction is then re-enabled
			// in case a purchase animation was still pending.
			pomItem.OnAnimationEnded -= PomItemInstance_OnAnimationEnded;
            Destroy( pomItem.gameObject );
        }

        allPOMItems.Clear();
		UIRoot.Instance.ShopScrollerPage.SetShopInteraction (true);

        if (headerBackground != null)
        {
            GameUtils.DestroyChildrenRecursive(headerBackground, true);
            Destroy(headerBackground.gameObject);
        }

        if (contentBackground != null)
        {
            GameUtils.DestroyChildrenRecursive(contentBackground, true);
            Destroy(contentBackground.gameObject);
        }

    }






    public void Update()
    {

    }

    public override void OnRefreshData(object data)
    {
        // allPOMItems is created only in OnCreate, so a refresh can arrive before it exists.
        if(allPOMItems == null)
        {
            return;
        }

        for (int i = 0; i < allPOMItems.Count; ++i)
		{
			if (allPOMItems [i] != null) {
				allPOMItems [i].RefreshPrice ();	
			}
	    }
    }


    public void Signal_OnPurchaseButtonRelease(int buttonIndex)
    {

    }

    public void OnPromoDeactivated()
    {
		if (countDown != null) {
			// A remaining time of 0 is passed to the countdown, then every item is told to
			// deactivate.
			countDown.SetRemainigTime (0);
		}

        for (int i = 0; i < allPOMItems.Count; ++i)
        {
            allPOMItems[i].OnDeactivate();
        }
    }

	public void OnAcquisitionShown()
	{
		if (sectionIsVisible) {
			UIRoot.Instance.ShopScrollerPage.SetShopInteraction (false);
			// Counts the items that must report OnAnimationEnded before the shop is interactive
			// again. With no items, nothing decrements this count.
			itemsToWaitFor = allPOMItems.Count;
			for (int i = 0; i < allPOMItems.Count; ++i) {
				allPOMItems [i].RefreshData (true);
			}
		}
	}

	public void OnPurchaseFinished()
	{
		// Only acts while the shop page is active in the hierarchy. OnAcquisitionShown runs later
		// through the acquisition callback.
		if (UIRoot.Instance.ShopScrollerPage.gameObject.activeInHierarchy && sectionIsVisible) {
			UIRoot.Instance.AddAcquisitionCustomCallback (OnAcquisitionShown);
			// Reaches every descendant of the parent, including UIShopBagItem's private
			// RefreshBagsQuantitiesBadges. The DontRequireReceiver option avoids errors for
			// objects without it.
			myRectTransform.parent.BroadcastMessage ("RefreshBagsQuantitiesBadges", SendMessageOptions.DontRequireReceiver);
			if (FooterManager.Instance != null && FooterManager.Instance.Footer != null && FooterManager.Instance.Footer.shopButton != null) {
				FooterManager.Instance.Footer.shopButton.Setup ();
			}
		}
	}



    public void Signal_OnRedeemButtonClick()
    {

		string pageName = SoccerPom.Instance.GetActivePromoRewardPage();

		UIPage page = UIManager.Instance.GetPage (pageName);

		// Nothing happens unless the reward page exists and carries a UICustomRewardPage.
		if (page != null) {

			UICustomRewardPage customRewardPage = page.GetComponent<UICustomRewardPage> ();

			if (customRewardPage != null) {
				customRewardPage.pomId = SoccerPom.Instance.GetActivePromoId();
				customRewardPage.ParseData (SoccerPom.Instance.GetActivePromoRewardTableName());

	           	UIRoot.Instance.ShopScrollerPage.GoToPageFromSection (pageName);

				customRewardPage.fromPOM = true;

				GameAudioManager.Instance.PlaySound("click");
			}
		}
    }


    public override void OnScroll(float from, float to){

    }

	/// <summary>
	/// There are three states. If the prize is owned, the owned flag shows and the animator idles.
	/// If the prize is unlocked but not owned, the redeem button shows, playing UnlockPrize after a
	/// purchase or WaitRedeem otherwise. In every other case the item row shows and the animator
	/// idles.
	/// </summary>
	private void SetupRedeemButton(bool completeAnimation)
	{
		var	prizeIsOwned = SoccerPom.Instance.HasBeenUnlocked();
		var	sectionIsUnlocked = SoccerPom.Instance.IsElegibleForFinalPrize();

		childContainerTransform.gameObject.SetActive(!sectionIsUnlocked && !prizeIsOwned);

		redeemButton.gameObject.SetActive(sectionIsUnlocked && !prizeIsOwned);

		redeemText.text = LocalizationManager.Instance.GetLocaleString("pom_get_it");

		ownedFlagObj.SetActive (prizeIsOwned);

		if (ContentAnimator != null) {
			if (sectionIsUnlocked && !prizeIsOwned) {
				if (completeAnimation) {
					ContentAnimator.Play ("UnlockPrize");
					GameAudioManager.Instance.PlaySound ("menu_career_circle_light_level");
					GameAudioManager.Instance.PlaySound ("menu_bag_unlock");
					GameAudioManager.Instance.PlaySound ("menu_career_crowd");
					GameAudioManager.Instance.PlaySoundDelayed ("menu_stickers_animation", 1.4f);
				} else {
					ContentAnimator.Play ("WaitRedeem");
				}
			} else {
				ContentAnimator.Play ("Idle");
			}
		}

		if (prizeIsOwned && countDown != null && countDown.gameObject.activeSelf) {
			countDown.gameObject.SetActive (false);
		}
	}

    private void SetupDividers()
    {
        divider1.color = pomBundleDataPrefab.divider1Color;
        divider2.color = pomBundleDataPrefab.divider2Color;
    }

	/// <summary>
	/// Set by OnAcquisitionShown and counted down by PomItemInstance_OnAnimationEnded; it is
	/// clamped at 0.
	/// </summary>
	int itemsToWaitFor = 0;

}
