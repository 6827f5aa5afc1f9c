/// <summary>
/// Contract for a promo panel: setters for the promo system id, offer id, graphics and button
/// callbacks, plus show, close, hide, unload and deactivation hooks.
/// </summary>
public interface McPromoPanelInterface
{
	void SetPromoSystemId(string promoSystemId);

	void SetOfferId(string offerId);

	string GetOfferId();

	void SetActionBtnCallback(System.Action<string, int> actionBtnCallback);

	void SetExitBtnCallback(System.Action<string> exitBtnCallback);

	void SetPromoGfx(UIPromoGfx promoGfx);

	void OnShow();

	void OnClose();

	void OnHide();

	bool IsActive();

	void OnUnloadBundle();

	void OnOfferDeactivated();
}
