// The description of a ball deal card of the shop: its price, and buying it.
using UnityEngine;
using UnityEngine.UI;

public class UIShopBallsDescriptionPanel : MonoBehaviour
{
	public Text tfPrice;
	public Text tfQuantity;

	private int cardIdx;

	public void OnShow(int dealIdx)
	{
		cardIdx = dealIdx;
		DealsManager.ShopCard card = Manager<DealsManager>.Get().GetThisDealCard(dealIdx);
		tfPrice.text = DALTETEC.Core.StringUtils.FormatGroupSeparator(card.GetPrice());
		tfQuantity.text = "x" + card.GetQuantity();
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
		Manager<DealsManager>.Get().BuyDealCardRequest(cardIdx);
		UIRoot.Instance.RemoveShopBallsDescriptionPanel();
	}

	public void Signal_OnCloseRelease()
	{
		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveShopBallsDescriptionPanel();
	}
}
