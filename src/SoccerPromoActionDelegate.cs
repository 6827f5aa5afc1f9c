/*
 * Maps promo popup actions, keyed by type string, to game behavior and tells the caller through
 * ActionResult whether the popup should close. Finished promo purchases are reported to analytics
 * under the system id given at construction.
 */
using UnityEngine;
using CyveNix.FoundationData;
using CyveNix.Components;

public class SoccerPromoActionDelegate : PromoActionDelegate
{
	string promoSystemId;

	public SoccerPromoActionDelegate(string promoSystemId)
	{
		this.promoSystemId = promoSystemId;
	}

	protected override ActionResult PerformAction(PromoDefinition.PopupAction action)
	{
		// Both purchase types need a non-empty parameter. Only an in-app purchase starts a store
		// purchase here; a soft purchase just returns ACTION_OKed.
		if (action.Type == "in_app_purchase" || action.Type == "soft_purchase") {
			if (string.IsNullOrEmpty(action.Parameter)) {
				return ActionResult.NO_ACTION;
			}

			if (action.Type == "in_app_purchase") {
				SoccerInApps.Instance.PurchaseProduct(action.Parameter);
			}

			return ActionResult.ACTION_OKed;
		} else if (action.Type == "dismiss") {
			return ActionResult.ACTION_CLOSE_ME;
		} else if (action.Type == "redirect") {
			return PerformRedirect(action);
		} else if (action.Type == "store") {
			return ActionResult.ACTION_CLOSE_ME;
		} else if (action.Type == "url") {
			return ActionResult.ACTION_CLOSE_ME;
		} else {
			return ActionResult.NO_ACTION;
		}
	}

	protected override void OnPromoPurchaseFinished(string promoId, string productId, bool success)
	{
		SoccerAnalyticsEvents.Instance.OnPromoPurchaseFinished(promoSystemId, promoId, productId, success);
	}

	/// <summary>
	/// The parameter has the form target|area. "shop|packs" sets areaToBeShownAtStartup to "packs"
	/// and opens the shop popup, while plain "shop" opens it without setting an area. Unknown
	/// targets do nothing but still close the popup.
	/// </summary>
	static ActionResult PerformRedirect(PromoDefinition.PopupAction action)
	{
		if (string.IsNullOrEmpty(action.Parameter)) {
			return ActionResult.NO_ACTION;
		}

		string redirectTo = action.Parameter;
		string redirectPortion = string.Empty;

		string[] split = action.Parameter.Split('|');
		if (split.Length > 0) {
			redirectTo = split[0];
		}
		if (split.Length > 1) {
			redirectPortion = split[1];
		}

		switch (redirectTo) {
		case "shop":
			if (!string.IsNullOrEmpty(redirectPortion)) {
				UIShopScrollerPage.areaToBeShownAtStartup = redirectPortion;
			}
			UIManager.Instance.PushPopup("ShopScrollerPage");
			break;
		}

		return ActionResult.ACTION_CLOSE_ME;
	}

}
