// The customization page: the slot being dressed (striker or goalkeeper), equipping and unequipping items, and the way to the bags.
using UnityEngine;

public class UICustomizePage : MonoBehaviour
{
	public enum SlotEnum
	{
		striker = (int)CustomizationSlotType.Outfit,
		goalkeaper = (int)CustomizationSlotType.Gloves
	}

	public static string prevPage = "MainPage";

	public SlotEnum slotId = SlotEnum.striker;

	public void OnEquipmentItemClick(UICustomizationItemData item)
	{
		int itemId = item.GetCustomizationItemData().id;
		soccer.PlayerCustomizationDataManager customization = Manager<soccer.PlayerCustomizationDataManager>.Get();

		if (customization.IsEquipped((int)slotId, itemId))
			customization.Unequip((int)slotId, itemId);
		else
			customization.Equip((int)slotId, itemId);

		foreach (UICustomizationItemData shownItem in GetComponentsInChildren<UICustomizationItemData>())
			shownItem.UpdateStatus();
	}

	public void OnCustomizeBagClick(UICustomizeBagButton bagButton)
	{
		UIShopScrollerPage.shopOpenedFromFooter = false;
		UIManager.Instance.PushPopup("ShopScrollerPage");
	}
}
