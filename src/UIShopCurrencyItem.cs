// A currency pack of the shop scroller: its amount and store price, bought through the in-app store.
using UnityEngine;
using UnityEngine.UI;

public class UIShopCurrencyItem : UIShopPurchaseItem
{
	public Text tfAmount;
	public Text tfPrice;
	public ParticleSystem starParticle;

	public override void Setup(ProductData purchase)
	{
		currentData = purchase;
		tfAmount.text = DALTETEC.Core.StringUtils.FormatGroupSeparator(purchase.amount);
		tfPrice.text = SoccerInApps.Instance.GetPriceString(purchase.id);
	}

	public void Signal_OnBuyRelease()
	{
		if (!UIRoot.IsInputValid || SoccerInApps.Instance.PurchaseIsInProgress)
			return;

		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.ShopScrollerPage.OnCurrencyReleased(currentData);
	}
}
