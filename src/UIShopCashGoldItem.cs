// A currency pack of the shop popup (cash or coins, by index): its amount and store price, bought through the in-app store.
using UnityEngine;
using UnityEngine.UI;

public class UIShopCashGoldItem : MonoBehaviour
{
	public Text tfAmount;
	public Text tfPrice;
	public Transform iconPlaceholder;

	[HideInInspector]
	public UIShopPopup shopPopup;

	string productId;

	public void Setup(bool isBucks, int index)
	{
		productId = SoccerInApps.Instance.GetShopProductId(index, isBucks);
		tfAmount.text = DALTETEC.Core.StringUtils.FormatGroupSeparator(ConfigurationManager.Instance.GetProductInfo(productId).amount);
		tfPrice.text = SoccerInApps.Instance.GetPriceString(productId);

		GameUtils.DestroyChildrenRecursive(iconPlaceholder, true);
		UIData uiData = Manager<UIData>.Get();
		GameObject icon = Instantiate(isBucks ? uiData.hardCurrencyIconGos[index] : uiData.softCurrencyIconGos[index], iconPlaceholder, false);
		icon.transform.localPosition = Vector3.zero;
	}

	public void Signal_OnBuyRelease()
	{
		if (!UIRoot.IsInputValid || SoccerInApps.Instance.PurchaseIsInProgress)
			return;

		GameAudioManager.Instance.PlaySound("click");
		SoccerInApps.Instance.PurchaseProduct(productId);
	}
}
