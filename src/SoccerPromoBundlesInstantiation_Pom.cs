/*
 * Caches, per promo id, the "data" prefab from each activated bundle of its own promo system,
 * without instantiating it. GetPrefab returns the cached prefab or null, and deactivation or Reset
 * drops entries.
 */
using UnityEngine;
using System.Collections.Generic;
using CyveNix;

public class SoccerPromoBundlesInstantiation_Pom : PromoBundlesInstantiation
{
	string promoSystemId;

	Dictionary<string, GameObject> prefabsByPromoId;

	public SoccerPromoBundlesInstantiation_Pom(string promoSystemId)
	{
		this.promoSystemId = promoSystemId;

		prefabsByPromoId = new Dictionary<string, GameObject>();
	}

	public GameObject GetPrefab(string promoId)
	{
		if (prefabsByPromoId.ContainsKey(promoId)) {
			return prefabsByPromoId[promoId];
		}
		return null;
	}

	/// <summary>
	/// Implemented explicitly, so this is reachable only through a PromoBundlesInstantiation
	/// reference.
	/// </summary>
	void PromoBundlesInstantiation.Reset()
	{
		prefabsByPromoId.Clear();
	}

	void PromoBundlesInstantiation.OnPromoActivated(string promoSystemId, string promoId, string bundleId, object bundleData)
	{
		if (IsDifferentPromoSystem(promoSystemId)) {
			return;
		}

		GameObject prefab = GetDataPrefab(bundleId, bundleData);
		if (prefab == null) {
			return;
		}

		// Reactivating a promo overwrites its cached prefab.
		if (prefabsByPromoId.ContainsKey(promoId)) {
			prefabsByPromoId[promoId] = prefab;
		} else {
			prefabsByPromoId.Add(promoId, prefab);
		}
	}

	GameObject GetDataPrefab(string bundleId, object bundleData)
	{
		var promoBundle = bundleData as McPromoBundle;
		// Non-McPromoBundle data or an empty bundle id yields null, and then nothing is stored.
		if (promoBundle == null || string.IsNullOrEmpty(bundleId)) {
			return null;
		}

		return promoBundle.LoadedBundle.LoadAsset<GameObject>("data");
	}

	void PromoBundlesInstantiation.OnPromoDeactivated(string promoSystemId, string promoId)
	{
		if (IsDifferentPromoSystem(promoSystemId)) {
			return;
		}

		if (prefabsByPromoId.ContainsKey(promoId)) {
			prefabsByPromoId.Remove(promoId);
		}
	}

	bool IsDifferentPromoSystem(string systemId)
	{
		return !promoSystemId.Equals(systemId);
	}
}
