// The customization page: the slot being dressed (striker or goalkeeper), equipping and unequipping items, the way to the bags,
// and the way back.
using UnityEngine;

public class UICustomizePage : MonoBehaviour
{
	public enum SlotEnum
	{
		striker = soccer.PlayerCustomizationDataManager.ProfileEditElementType.KIT,
		goalkeaper = soccer.PlayerCustomizationDataManager.ProfileEditElementType.GK_KIT
	}

	public static string prevPage = "MainPage";

	public SlotEnum slotId = SlotEnum.striker;

	public UICustomizationItemData itemPrefab;
	public Transform itemsParent;

	// The slot's character's items, each from the item prefab.
	private void Signal_OnShow(UIPage page)
	{
		foreach (Transform shownItem in itemsParent)
			Destroy(shownItem.gameObject);
		CharacterFilterFlag character = slotId == SlotEnum.striker ? CharacterFilterFlag.Striker : CharacterFilterFlag.Goalkeeper;
		foreach (CustomizationItemData itemData in Manager<CharacterCustomizationManager>.Get().GetFilteredItems(character, true))
			Instantiate(itemPrefab, itemsParent).Setup(itemData);
	}

	public void OnEquipmentItemClick(UICustomizationItemData item)
	{
		int itemId = item.GetCustomizationItemData().id;
		soccer.PlayerCustomizationDataManager customization = Manager<soccer.PlayerCustomizationDataManager>.Get();

		if (customization.IsEquipped((int)slotId, itemId))
			customization.Unequip((int)slotId, itemId);
		else
			customization.Equip((int)slotId, itemId);
		customization.SynchServer();

		foreach (UICustomizationItemData shownItem in GetComponentsInChildren<UICustomizationItemData>())
			shownItem.UpdateStatus();
	}

	// Back to the page the customization was entered from.
	public void Signal_OnBackRelease()
	{
		if (!UIRoot.IsInputValid)
			return;
		GameAudioManager.Instance.PlaySound("click");
		UIManager.Instance.GoToPage(prevPage);
		GameManager.Instance.OnChangingToPage(prevPage);
	}

	public void OnCustomizeBagClick(UICustomizeBagButton bagButton)
	{
		UIShopScrollerPage.shopOpenedFromFooter = false;
		UIManager.Instance.PushPopup("ShopScrollerPage");
	}
}
