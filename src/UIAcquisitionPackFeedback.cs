/*
 * Shows a popup after a purchase that lists what the player received, split into an equipment grid
 * and a list of other prizes. OnShow filters the update list and sorts each entry into one of the
 * two groups. It then fills reusable item views that are created on demand and never destroyed,
 * and restarts the popup animation. Signal_OnContinueRelease asks open pages and popups to
 * refresh, plays a sound, starts the exit and runs the continue callback once. Each frame, Update
 * re-lays out the panel when the measured heights change. While exiting, it waits for the animator
 * to reach the PopupStart state, then runs the extra callback and has UIRoot remove the popup.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIAcquisitionPackFeedback : MonoBehaviour
{
	public Text tfTitle;
	public Text tfDescr;
	public RectTransform equipmentRectTransform;
	public GridLayoutGroup multipleEquipmentGrid;
	public UIPrizeItem mainProductItem;
	public Text tfContinue;
	public RectTransform prizeItemsRootRectTransform;
	public RectTransform mainRectTransform;
	public GameObject infoPrizeItemPrefab;
	public GameObject infoEquipItemPrefab;
	public Animator anim;

	bool exiting = false;
	/// <summary>
	/// Hash of the full state path. While exiting, Update compares the current layer-0 state
	/// against it to decide when the popup can be removed.
	/// </summary>
	static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");

	/// <summary>
	/// Continue callback stored by OnShow. Signal_OnContinueRelease invokes it at most once and
	/// then clears it.
	/// </summary>
	Action action;

	/// <summary>
	/// Pools of item views. They only grow, and unused entries are hidden rather than destroyed, so
	/// views are reused across OnShow calls.
	/// </summary>
	List<UIPrizeItem> prizeItemList;
	List<UIPrizeItem> equipItemList;
	/// <summary>
	/// Last heights applied by Update. The value -1 forces the next Update after OnShow to apply
	/// the layout.
	/// </summary>
	float prizeItemsRootHeight = -1;
	float equipItemsRootHeight = -1;
	bool showMainProduct = false;

	/// <summary>
	/// Separate from the continue callback. Update runs it once, when the exit state is reached,
	/// just before asking UIRoot to remove the popup.
	/// </summary>
	Action extracallback;

	public void SetExtraCallback(Action callback) 
	{
		extracallback = callback;
	}

	/// <summary>
	/// Lists can be null here on the first call, and OnHide relies on OnShow having created them.
	/// </summary>
	public void OnShow(string purchaseId, List<soccer.user_info_update> products, Action continueCallback = null) 
	{
		// But init before just in case (could be made once) then refreshing when OnShow
		if (prizeItemList == null) 
		{
			prizeItemList = new List<UIPrizeItem>();
		}

		if (equipItemList == null) 
		{
			equipItemList = new List<UIPrizeItem>();
		}

		action = continueCallback;

		tfTitle.text = LocalizationManager.Instance.GetLocaleString("promo_acquisition_title");
		tfDescr.text = LocalizationManager.Instance.GetLocaleString("purchase_completed_descr");
		tfContinue.text = LocalizationManager.Instance.GetLocaleString("menu_collect");

		// Customization items that have data go to the equipment grid. Every other entry that
		// survives the filters goes to the prize list.
		List<CustomizationItemData> mainRoundProducts = new List<CustomizationItemData>();
		List<soccer.user_info_update> prizeProducts = new List<soccer.user_info_update>();

		for (int i = 0; i < products.Count; i++) 
		{
			// The skip filters below apply only to PRODUCT entries, so entries of any other type
			// always reach the prize list.
			if (products[i].type == soccer.user_info_update.type_enum.PRODUCT && PlayerData.ProductIsBall(products[i].product_id))
			{
				continue;
			}
			// Event tickets are hidden only while no special event is active. With an active event
			// they fall through and are shown.
			if (products[i].type == soccer.user_info_update.type_enum.PRODUCT && PlayerData.ProductIsSpecialEventTicket(products[i].product_id) && !Manager<SpecialEventsManager>.Get().HasActiveEvent())
			{
				continue;
			}
			if (products[i].type == soccer.user_info_update.type_enum.PRODUCT && PlayerData.ProductIsPomItem(products[i].product_id))
			{
				continue;
			}
			if (products[i].type == soccer.user_info_update.type_enum.PRODUCT && PlayerData.ProductIsPromotion(products[i].product_id))
			{
				continue;
			}
            // Drops product entries whose amount did not increase, that is, a delta of zero or
            // less.
            if (products[i].type == soccer.user_info_update.type_enum.PRODUCT && products[i].delta_amount <= 0)
            {
                continue;
            }

			bool isCustomizationProduct = products[i].type == soccer.user_info_update.type_enum.PRODUCT;
			if (isCustomizationProduct && PlayerData.ProductIsCustomizationItem(products[i].product_id)) 
			{
				CustomizationItemData cdata = Manager<CharacterCustomizationManager>.Get().GetCustomizationItem(products[i].product_id);
				// A customization id with no item data falls back to the prize list, so it is
				// still shown.
				if (cdata != null) {
					mainRoundProducts.Add(cdata);
				} else {
					prizeProducts.Add(products[i]);
				}
			}
			else {
				prizeProducts.Add(products[i]);
			}
		}

		showMainProduct = mainRoundProducts.Count > 0;

		equipmentRectTransform.gameObject.SetActive(showMainProduct);
		if (showMainProduct) {
			mainProductItem.gameObject.SetActive(false);
			multipleEquipmentGrid.gameObject.SetActive(true);

			// With more than 4 items the grid switches to 3 columns. Nothing in this class sets it
			// back, so a later call with fewer items keeps 3.
			if (mainRoundProducts.Count > 4) {
				multipleEquipmentGrid.constraintCount = 3;
			}
			int total = mainRoundProducts.Count;
			// Grows the pool only by the shortfall. For example, with 2 pooled views and 5 items,
			// views prizeEquip_2 to prizeEquip_4 are created.
			if (equipItemList.Count < total) {
				for (int i = equipItemList.Count; i < total; ++i) {
					GameObject go = (GameObject)GameObject.Instantiate(infoEquipItemPrefab);
					go.name = "prizeEquip_" + i;
					go.transform.SetParent(multipleEquipmentGrid.transform, false);
					equipItemList.Add(go.GetComponent<UIPrizeItem>());
				}
			}
			// Walks the whole pool so that views left from a larger earlier call are hidden.
			for (int i = 0, total2 = equipItemList.Count; i < total2; ++i) {
				if (i < total) {
					equipItemList[i].gameObject.SetActive(true);
					UIPrizeItem prizeItem = equipItemList[i];
					// Each equipment entry is shown by its id with a fixed amount of "1".
					prizeItem.FillProduct(mainRoundProducts[i].id.ToString(), "1");
					// The grey background is turned on for equipment views and off for prize
					// views.
					prizeItem.bgGrey.gameObject.SetActive(true);
				} else {
					equipItemList[i].gameObject.SetActive(false);
				}
			}
		}

		// Here occures the selection of products in order to show
		int totalPrize = prizeProducts.Count;
		// The prize root is hidden when nothing remains. Update then treats its height as 0.
		prizeItemsRootRectTransform.gameObject.SetActive(totalPrize > 0);

		if (prizeItemList.Count < totalPrize) 
		{
			for (int i = prizeItemList.Count; i < totalPrize; ++i) 
			{
				GameObject go = (GameObject) GameObject.Instantiate(infoPrizeItemPrefab);
				go.name = "prizeItem_" + i;
				go.transform.SetParent(prizeItemsRootRectTransform, false);
				prizeItemList.Add(go.GetComponent<UIPrizeItem>());
			}
		}
		// Same pattern as the equipment pool: fill the first totalPrize views and hide the rest.
		for (int i = 0, total = prizeItemList.Count; i < total; ++i) 
		{
			if (i < totalPrize) 
			{
				prizeItemList[i].gameObject.SetActive(true);
				UIPrizeItem prizeItem = prizeItemList[i];
				prizeItem.FillProduct(prizeProducts[i]);
				prizeItem.bgGrey.gameObject.SetActive(false);
			} 
			else 
			{
				prizeItemList[i].gameObject.SetActive(false);
			}
		}

		// Set top media size (to hide extra scroll) and reposition to bottom (if increase it goes up and if it's not enough increasing exceeds zero limit)
		prizeItemsRootHeight = -1;
		equipItemsRootHeight = -1;

		GameAudioManager.Instance.PlaySound("menu_roulette_win", false);
		// Resets the shop scroll only while the shop page is visible in the hierarchy.
		if (UIRoot.Instance.ShopScrollerPage.gameObject.activeInHierarchy) {
			UIRoot.Instance.ShopScrollerPage.shopScroller.ResetScroll();
		}

		// Restarts the entry animation and clears exiting, so the continue button works again on a
		// reused popup.
		anim.Play("PopupStart");
		anim.SetBool("entering", true);
		this.exiting = false;
	}

	/// <summary>
	/// Releases the content of every pooled view, but keeps the views themselves for the next
	/// OnShow.
	/// </summary>
	public void OnHide() 
	{
		for (int i = 0; i < equipItemList.Count; i++) 
		{
			equipItemList[i].Free();
		}
		for (int i = 0; i < prizeItemList.Count; i++) 
		{
			prizeItemList[i].Free();
		}
	}

	/// <summary>
	/// The back button behaves exactly like pressing continue.
	/// </summary>
	protected void OnBackButtonAction() 
	{
		this.Signal_OnContinueRelease();
	}

	void OnForcedRemove() 
	{
	}

	public void Signal_OnContinueRelease() 
	{
		// Guards against a second press while the exit animation is running.
		if (this.exiting)
			return;
		
		// Here broadcast update interface message to active page and popups in order to repaint wallet amounts
		UIManager.Instance.BroadcastMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);
		if (UIManager.Instance.FrontPopup != null) {
			UIManager.Instance.FrontPopup.gameObject.SendMessage("UpdateOnPromoPurchase", SendMessageOptions.DontRequireReceiver);
		}
		// Unlike FrontPopup, ActivePage is not null-checked and must exist here.
		UIManager.Instance.ActivePage.gameObject.SendMessage("UpdateOnPromoPurchase", SendMessageOptions.DontRequireReceiver);

		GameAudioManager.Instance.PlaySound("menu_button_collect", false);
		// The exit starts before the callback runs. The callback is then cleared, so it fires once
		// per OnShow.
		ClosePopupInternal();

		if (action != null) action();
		action = null;
	}

	/// <summary>
	/// Flags the exit and lets the animator leave the entering state. Update finishes the removal.
	/// </summary>
	void ClosePopupInternal() {
		if (exiting) {
			return;
		}
		exiting = true;
		anim.SetBool("entering", false);
	}
		
	void Awake() 
	{
	}

	void Update() 
	{
		// Inactive sections count as zero height, so hidden groups take no space.
		float prizeItemsRoothHeight = prizeItemsRootRectTransform.rect.height;
		float equipItemsRoothHeight = equipmentRectTransform.rect.height;

		if (!prizeItemsRootRectTransform.gameObject.activeSelf) 
		{
			prizeItemsRoothHeight = 0;
		}
		if (!showMainProduct) 
		{
			equipItemsRoothHeight = 0;
		}

		// Re-lays out only on change. For example, prize 300 and equipment 200 give a prize root y
		// of -110, a panel height of 750 and an equipment y of -230.
		if (prizeItemsRootHeight != prizeItemsRoothHeight || equipItemsRootHeight != equipItemsRoothHeight) 
		{
			prizeItemsRootRectTransform.anchoredPosition = new Vector2(0, -10f - equipItemsRoothHeight/2);
			mainRectTransform.sizeDelta = new Vector2(mainRectTransform.sizeDelta.x, prizeItemsRoothHeight + 250 + equipItemsRoothHeight);
			equipmentRectTransform.anchoredPosition = new Vector2(0, -130f - equipItemsRoothHeight/2);
			prizeItemsRootHeight = prizeItemsRoothHeight;
			equipItemsRootHeight = equipItemsRoothHeight;
		}

		// Removal waits until the animator's current state is PopupStart again after the exit
		// began.
		if (exiting) {
			if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
			{
				if (extracallback != null) {
					extracallback();
					extracallback = null;
				}
				UIRoot.Instance.RemoveAcquisitionPackFeedback();
			}
		}
	}
}
