/*
 * Builds the UI for one promo system's promotions when their bundles activate. From the bundle's
 * "data" prefab it creates a badge carousel item and, if the promo has a visible popup, a promo
 * panel under UIRoot wired to SoccerPromotions callbacks. Each activated promo's bundle id is
 * recorded, so deactivation or Reset can unload its panel and button through SoccerPromotions.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using CyveNix;

public class SoccerPromoBundlesInstantiation_Promotions : PromoBundlesInstantiation
{
	string promoSystemId;

	Dictionary<string, string> instantiatedBundleIdByPromoId;

	SoccerPromotions soccerPromotions;

	public SoccerPromoBundlesInstantiation_Promotions(string promoSystemId)
	{
		this.promoSystemId = promoSystemId;

		instantiatedBundleIdByPromoId = new Dictionary<string, string>();

		soccerPromotions = SoccerPromotions.Instance;
	}

	void PromoBundlesInstantiation.Reset()
	{
		// Keys are copied first because UnloadData removes entries, and removing from a dictionary
		// while enumerating it throws.
		List<string> instantiatedPromoIds = new List<string>();
		foreach (KeyValuePair<string, string> kvp in instantiatedBundleIdByPromoId) {
			instantiatedPromoIds.Add(kvp.Key);
		}
		foreach (string promoId in instantiatedPromoIds) {
			UnloadData(promoId);
		}

		instantiatedBundleIdByPromoId.Clear();
	}

	/// <summary>
	/// Returns every promo id whose recorded bundle equals bundleId, or an empty list if none
	/// match.
	/// </summary>
	List<string> GetInstantiatedPromoIdsForBundle(string bundleId)
	{
		List<string> result = new List<string>();
		foreach (KeyValuePair<string, string> kvp in instantiatedBundleIdByPromoId) {
			if (kvp.Value.Equals(bundleId)) {
				result.Add(kvp.Key);
			}
		}
		return result;
	}

	void PromoBundlesInstantiation.OnPromoDeactivated(string promoSystemId, string promoId)
	{
		if (IsDifferentPromoSystem(promoSystemId)) {
			return;
		}

		UnloadData(promoId);
	}

	/// <summary>
	/// Panel and button are unloaded even for ids not recorded here; Remove on a missing key does
	/// nothing.
	/// </summary>
	void UnloadData(string promoId)
	{
		soccerPromotions.UnloadPromoPanel(promoId);

		soccerPromotions.UnloadPromoButton(promoId);

		instantiatedBundleIdByPromoId.Remove(promoId);
	}

	void PromoBundlesInstantiation.OnPromoActivated(string promoSystemId, string promoId, string bundleId, object bundleData)
	{
		if (IsDifferentPromoSystem(promoSystemId)) {
			return;
		}

		// A null prefab makes both builders return early, but the promo is still recorded and the
		// UI is still updated.
		GameObject dataPrefab = GetDataPrefab(bundleId, bundleData);
		InstantiateBadges(promoSystemId, promoId, dataPrefab);
		InstantiatePromoPanel(promoSystemId, promoId, dataPrefab);

		// Add throws on an existing key, so a promo must be deactivated before it is activated
		// again.
		instantiatedBundleIdByPromoId.Add(promoId, bundleId);

		GameManager.Instance.UpdateUiForMcPromo();
	}

	GameObject GetDataPrefab(string bundleId, object bundleData)
	{
		var promoBundle = bundleData as McPromoBundle;
		if (promoBundle == null || string.IsNullOrEmpty(bundleId)) {
			return null;
		}

		return promoBundle.LoadedBundle.LoadAsset<GameObject>("data");
	}

	void InstantiateBadges(string promoSystemId, string offerId, GameObject dataPrefab)
	{
		if (dataPrefab == null) {
			return;
		}

		// Either child may be missing, in which case the carousel item receives null for that
		// object.
		Transform bigBadgePrefab = dataPrefab.transform.Find("McBadgeBig");
		Transform badgeHighlightPrefab = dataPrefab.transform.Find("PromoGfx");

		GameObject newBigBadgeGameObject = null;
		GameObject newBadgeHighlightGameObject = null;
		if (bigBadgePrefab != null) { newBigBadgeGameObject = bigBadgePrefab.gameObject; }
		if (badgeHighlightPrefab != null) { newBadgeHighlightGameObject = badgeHighlightPrefab.gameObject; }


		soccerPromotions.CreateCarouselItemForBadge(promoSystemId, offerId, newBigBadgeGameObject, newBadgeHighlightGameObject);
	}

	void InstantiatePromoPanel(string promoSystemId, string offerId, GameObject dataPrefab)
	{
		if (dataPrefab == null) {
			return;
		}
		if (!soccerPromotions.PromoHasVisibilePopup(promoSystemId, offerId)) {
			return;
		}

		GameObject newPromoPanelGameObject = null;

		// An existing panel named offerId+"Panel" is reused. Otherwise the "McPromoPanel" child is
		// cloned, parented to UIRoot with its local layout kept (false), and placed at
		// promoPanelsRoot's sibling index. It is then given that name, so later lookups, including
		// the "content" path below, find it.
		Transform currentPromoPanel = UIRoot.Instance.transform.Find(offerId + "Panel");
		if (currentPromoPanel != null) {
			newPromoPanelGameObject = currentPromoPanel.gameObject;
		} else {
			newPromoPanelGameObject = UnityEngine.Object.Instantiate(dataPrefab.transform.Find("McPromoPanel").gameObject) as GameObject;
			newPromoPanelGameObject.transform.SetParent(UIRoot.Instance.transform, false);
			newPromoPanelGameObject.transform.SetSiblingIndex(UIRoot.Instance.promoPanelsRoot.GetSiblingIndex());
			newPromoPanelGameObject.name = offerId + "Panel";
		}

		// Panels start hidden, whether new or reused.
		newPromoPanelGameObject.SetActive(false);

		McPromoPanelInterface promoPanel = newPromoPanelGameObject.GetComponent<McPromoPanelInterface>();


		Transform promoGfxPrefab = null;
		// Custom gfx is used only when the promo is flagged for it and "PromoGfxCustom" exists.
		// Otherwise "PromoGfx" is used, which may also be missing.
		if (soccerPromotions.PromoHasCustomGfxPopup(promoSystemId, offerId)) {
			promoGfxPrefab = dataPrefab.transform.Find("PromoGfxCustom");
		}
		if (!soccerPromotions.PromoHasCustomGfxPopup(promoSystemId, offerId) || promoGfxPrefab == null) {
			promoGfxPrefab = dataPrefab.transform.Find("PromoGfx");
		}
		GameObject promoGfxGameObject = null;
		if (promoGfxPrefab != null) {
			promoGfxGameObject = UnityEngine.Object.Instantiate(promoGfxPrefab.gameObject) as GameObject;
		}


		if (promoGfxGameObject != null) {
			// The gfx goes under the panel's "content" child, whose Button becomes the close
			// button.
			Transform gfxBackgroundTransform = UIRoot.Instance.transform.Find(offerId + "Panel/content");
			UIPromoGfx promoGfx = promoGfxGameObject.GetComponent<UIPromoGfx>();
			if (promoGfx != null) {
				promoGfxGameObject.transform.SetParent(gfxBackgroundTransform, false);
				promoGfxGameObject.name = "root";
				promoGfxGameObject.SetActive(true);

				promoPanel.SetPromoGfx(promoGfx);

				promoGfx.SetPromotionId(offerId);

				promoGfx.RefreshContents();
				promoGfx.SetupCloseButton(gfxBackgroundTransform.gameObject.GetComponent<Button>());
				// The first two callbacks both close the panel, report the action and report the
				// dismissal. The third closes the panel, logs dismissal analytics and reports the
				// dismissal.
				promoGfx.SetupActions(
					(string ofID) => {
						promoPanel.OnClose();
						soccerPromotions.OnPromoPopupAction(ofID);
						soccerPromotions.OnPromoPopupDismissed(ofID);
					},
					(string ofID) => {
						promoPanel.OnClose();
						soccerPromotions.OnPromoPopupAction(ofID);
						soccerPromotions.OnPromoPopupDismissed(ofID);
					},
					(string ofID) => {
						promoPanel.OnClose();
						SoccerAnalyticsEvents.Instance.OnPromoPopupDismissed(promoSystemId, ofID);
						soccerPromotions.OnPromoPopupDismissed(ofID);
					});
			}
		} else {
			// Without a gfx, the panel's own buttons are wired instead. Their callbacks use this
			// call's offerId rather than the id passed to them.
			promoPanel.SetPromoSystemId(promoSystemId);
			promoPanel.SetOfferId(offerId);
			promoPanel.SetActionBtnCallback(
				(string ofId, int btnIdx) => {
					promoPanel.OnClose();
					soccerPromotions.OnPromoPopupAction(offerId);
				}
			);
			promoPanel.SetExitBtnCallback(
				(string ofId) => {
					promoPanel.OnClose();
					SoccerAnalyticsEvents.Instance.OnPromoPopupDismissed(promoSystemId, offerId);
					soccerPromotions.OnPromoPopupDismissed(offerId);
				});
		}

		// Registered with SoccerPromotions even when the panel was reused.
		soccerPromotions.AddPromoPanel(offerId, promoPanel);
	}
	
	bool IsDifferentPromoSystem(string systemId)
	{
		return !promoSystemId.Equals(systemId);
	}
}
