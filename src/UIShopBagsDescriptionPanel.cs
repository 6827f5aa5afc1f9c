// The description of a bag of the shop: what it holds and its price, and buying it (then the bag opening page).
using UnityEngine;
using UnityEngine.UI;

public class UIShopBagsDescriptionPanel : MonoBehaviour
{
	public Text tfAmount;
	public Text tfPrice;

	private ProductData product;

	public void OnShow(ProductData data)
	{
		product = data;
		tfAmount.text = "x" + data.amount;
		tfPrice.text = DALTETEC.Core.StringUtils.FormatGroupSeparator(data.price);
		GameAudioManager.Instance.PlaySound("menu_panel", false);
	}

	public void OnHide()
	{
	}

	public void Signal_OnBuyRelease()
	{
		if (!UIRoot.IsInputValid)
			return;

		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveShopBagsDescriptionPanel();
		UIRoot.Instance.ShopScrollerPage.Signal_OnBuyBagRelease(product);
	}

	public void Signal_OnCloseRelease()
	{
		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveShopBagsDescriptionPanel();
	}
}
