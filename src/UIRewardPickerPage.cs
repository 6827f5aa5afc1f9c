// The reward picker page: the item the player picks among the offered ones (balls, skills, currencies, customization, tickets), shown selected in its sections.
using UnityEngine;

public class UIRewardPickerPage : MonoBehaviour
{
	public enum ProductType
	{
		none,
		softCurr,
		hardCurr,
		ball,
		skill,
		customization,
		eventTicket
	}

	int selectedId = -1;
	ProductType selectedType = ProductType.none;

	public bool IsSelected(int itemId)
	{
		return selectedType != ProductType.none && selectedId == itemId;
	}

	public void OnItemClicked(UIGenericItem item)
	{
		if (IsSelected(item.ItemId) && selectedType == item.ProductType)
		{
			selectedId = -1;
			selectedType = ProductType.none;
			return;
		}

		selectedId = item.ItemId;
		selectedType = item.ProductType;
	}

	public void RequestSectionsUpdateData()
	{
		foreach (UIScrollableUpdateableArea section in GetComponentsInChildren<UIScrollableUpdateableArea>())
			section.OnUpdateData();
	}

	public void OnBagDataResponse()
	{
		RequestSectionsUpdateData();
	}
}
