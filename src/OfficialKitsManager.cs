/// <summary>
/// Keeps an in-memory catalogue of official kits limited to the running client version, indexed
/// both by id and by name, plus per-country display orderings. Setup must run first: it fills the
/// three dictionaries, skips kits whose version range excludes the client, and keeps the first
/// entry for any repeated id, name or country code. Banner prefabs arrive later through
/// BannerPrefabLoaded. Each description creates its banner from the prefab when asked, destroys it
/// on request, and asks OfficialKitsDownloadsManager to load or release its package in RAM. The
/// listing methods return kits either in dictionary enumeration order or in a country's configured
/// order, optionally followed by a placeholder string entry.
/// </summary>
public class OfficialKitsManager : Manager<global::OfficialKitsManager> {
	public class OfficialKitDescription {

		public int id;
		public string name;
		public string packageName;
		public string purchaseId;
		public string[] localizedTextsIds;
		public int[] itemIds;
		public bool canBeNew;
		public int cashReward;
		public int coinsReward;
		public int minClientVersion;
		public int maxClientVersion;
		public UnityEngine.RectTransform bannerPrefab;
		public UnityEngine.RectTransform bannerInstance;
		/// <summary>
		/// -1 marks the hash as not yet computed.
		/// </summary>
		private int _hash = -1;

		public int hash {
			get {
				// The hash is computed once from name and then cached. A null or empty name
				// returns 0 without caching anything.
				if (_hash == -1) {
					if (string.IsNullOrEmpty(name)) {
						return 0;
					}
					_hash = name.GetHashCode();
				}
				return _hash;
			}
		}

		/// <summary>
		/// Reuses an existing instance by moving it under parent and resetting its position and
		/// scale. Otherwise it instantiates from bannerPrefab if one is loaded. With neither, it
		/// returns null, and a later call can succeed once BannerPrefabLoaded has set the prefab.
		/// </summary>
		public UnityEngine.RectTransform GetBannerInstance(UnityEngine.RectTransform parent) {
			if (bannerInstance != null) {
				bannerInstance.SetParent(parent);
				bannerInstance.localPosition = UnityEngine.Vector3.zero;
				bannerInstance.localScale = UnityEngine.Vector3.one;
				return bannerInstance;	
			}
			if (bannerPrefab != null) {
				bannerInstance = (UnityEngine.RectTransform)UnityEngine.Object.Instantiate(bannerPrefab, parent);
				bannerInstance.localPosition = UnityEngine.Vector3.zero;
				bannerInstance.localScale = UnityEngine.Vector3.one;
				return bannerInstance;
			}

			// No prefab is available yet, so this asks for the kit's package to be loaded into
			// RAM.
			OfficialKitsDownloadsManager.Get().SetRequestLoadInRam(packageName, true);

			return null;
		}

		/// <summary>
		/// Destroys the instance's children and then its GameObject. With freePrefabAlso set, it
		/// also drops the prefab reference and withdraws the RAM load request, so the next
		/// GetBannerInstance asks for loading again.
		/// </summary>
		public void FreeBannerInstance(bool freePrefabAlso = true) {
			if (bannerInstance != null) {
				GameUtils.DestroyChildrenRecursive(bannerInstance, true);
				UnityEngine.Object.Destroy(bannerInstance.gameObject);
				bannerInstance = null;
			}
			if (freePrefabAlso) {
				bannerPrefab = null;
				OfficialKitsDownloadsManager.Get().SetRequestLoadInRam(packageName, false);
			}
		}

		public override string ToString () {
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("id: " + id);
			sb.Append(", name: " + name);
			sb.Append(", packageName: " + packageName);
			sb.Append(", purchaseId: " + purchaseId);
			sb.Append(", canBeNew: " + canBeNew);
			sb.Append(", cashReward: " + cashReward);
			sb.Append(", coinsReward: " + coinsReward);
			sb.Append(", minClientVersion: " + minClientVersion);
			sb.Append(", maxClientVersion: " + maxClientVersion);
			return sb.ToString();
		}
	}

	/// <summary>
	/// An ordered list of kit names for one country code. The entry keyed "default" serves as a
	/// fallback for countries with no entry of their own.
	/// </summary>
	public class OfficialKitOrder {
		public string countryCode;
		public string[] officialKitsNames;
	}

	public static bool AnimateExultForOfficialKit = false;

	private int clientVersion;
	private System.Collections.Generic.Dictionary<int, global::OfficialKitsManager.OfficialKitDescription> allOfficialKits; // indexed by id
	private System.Collections.Generic.Dictionary<string, global::OfficialKitsManager.OfficialKitDescription> allOfficialKitsByName; // indexed by name
	private System.Collections.Generic.Dictionary<string, global::OfficialKitsManager.OfficialKitOrder> officialKitsOrderingByCountryCode; // indexed by country code

	/// <summary>
	/// The dictionaries are created only when null, so calling this again adds to them instead of
	/// replacing them. allOfficialKitsList must not be null, while officialKitsOrderList may be.
	/// </summary>
	public void Setup(System.Collections.Generic.List<global::OfficialKitsManager.OfficialKitDescription> allOfficialKitsList, System.Collections.Generic.List<global::OfficialKitsManager.OfficialKitOrder> officialKitsOrderList) {
		clientVersion = ConfigurationManager.Instance.GetClientVersionId(ServerConnection.CLIENT_VERSION);
		if (allOfficialKits == null) {
			allOfficialKits = new System.Collections.Generic.Dictionary<int, global::OfficialKitsManager.OfficialKitDescription>();
		}
		if (allOfficialKitsByName == null) {
			allOfficialKitsByName = new System.Collections.Generic.Dictionary<string, global::OfficialKitsManager.OfficialKitDescription>();
		}
		if (officialKitsOrderingByCountryCode == null) {
			officialKitsOrderingByCountryCode = new System.Collections.Generic.Dictionary<string, global::OfficialKitsManager.OfficialKitOrder>();
		}
		for (int i = 0; i < allOfficialKitsList.Count; i++) {
			// A negative bound means unbounded. The minimum is inclusive and the maximum
			// exclusive: with client 40, a kit with min 30 and max 40 is skipped, while one with
			// max 41 is kept.
			if ((allOfficialKitsList[i].minClientVersion < 0) || (allOfficialKitsList[i].minClientVersion <= clientVersion)) {
				if ((allOfficialKitsList[i].maxClientVersion < 0) || (allOfficialKitsList[i].maxClientVersion > clientVersion)) {
					if (!allOfficialKits.ContainsKey(allOfficialKitsList[i].id)) {
						allOfficialKits.Add(allOfficialKitsList[i].id, allOfficialKitsList[i]);
					}
					// Names are checked separately from ids, so a kit whose id was already taken
					// can still be registered by its name.
					if (!allOfficialKitsByName.ContainsKey(allOfficialKitsList[i].name)) {
						allOfficialKitsByName.Add(allOfficialKitsList[i].name, allOfficialKitsList[i]);
					}
				}
			}
		}
		if (officialKitsOrderList != null) {
			for (int i = 0; i < officialKitsOrderList.Count; i++) {
				if (!officialKitsOrderingByCountryCode.ContainsKey(officialKitsOrderList[i].countryCode)) {
					officialKitsOrderingByCountryCode.Add(officialKitsOrderList[i].countryCode, officialKitsOrderList[i]);
				}
			}
		}
	}

	/// <summary>
	/// Ignores ids that are unknown or were filtered out by version, and ignores null prefabs, so
	/// an existing prefab is never cleared here.
	/// </summary>
	public void BannerPrefabLoaded(int id, UnityEngine.RectTransform bannerPrefab) {
		if ((allOfficialKits != null) && (allOfficialKits.ContainsKey(id))) {
			if (bannerPrefab != null) {
				allOfficialKits[id].bannerPrefab = bannerPrefab;
			}
		}
	}

	public int GetOfficialKitsCounts() {
		if (allOfficialKits == null) {
			return 0;
		}
		return allOfficialKits.Count;
	}

	public System.Collections.Generic.List<int> GetOfficialKitsIds() {
		System.Collections.Generic.List<int> officialKitsList = new System.Collections.Generic.List<int>();
		if (allOfficialKits == null) {
			return officialKitsList;
		}
		foreach (System.Collections.Generic.KeyValuePair<int, global::OfficialKitsManager.OfficialKitDescription> official in allOfficialKits) {
			officialKitsList.Add(official.Key);
		}
		return officialKitsList;
	}

	/// <summary>
	/// The placeholder is a string appended after the kit descriptions, so callers must check each
	/// entry's type.
	/// </summary>
	public System.Collections.Generic.List<object> GetOfficialKitsList(bool includeComingSoonItem = true) {
		System.Collections.Generic.List<object> officialKitsList = new System.Collections.Generic.List<object>();
		if (allOfficialKits == null) {
			return officialKitsList;
		}
		foreach (System.Collections.Generic.KeyValuePair<int, global::OfficialKitsManager.OfficialKitDescription> official in allOfficialKits) {
			officialKitsList.Add(official.Value);
		}
		if (includeComingSoonItem) {
			officialKitsList.Add("more_kits_coming_sonn");
		}
		return officialKitsList;
	}

	public System.Collections.Generic.List<object> GetOfficialKitsListByCountryCode(string countryCode, bool includeComingSoonItem = true) {

		// Falls back to the unordered full list when the code is empty, when there are no
		// orderings, or when neither this code nor "default" has an entry.
		if ((string.IsNullOrEmpty(countryCode)) || (officialKitsOrderingByCountryCode == null) || (!officialKitsOrderingByCountryCode.ContainsKey(countryCode) && !officialKitsOrderingByCountryCode.ContainsKey("default"))) {
			return GetOfficialKitsList(includeComingSoonItem);
		}

		System.Collections.Generic.List<object> officialKitsList = new System.Collections.Generic.List<object>();
		if (allOfficialKits == null) {
			return officialKitsList;
		}

		string[] countriesOfficialKitNames;
		if (officialKitsOrderingByCountryCode.ContainsKey(countryCode)) {
			countriesOfficialKitNames = officialKitsOrderingByCountryCode[countryCode].officialKitsNames;
		}
		else {
			countriesOfficialKitNames = officialKitsOrderingByCountryCode["default"].officialKitsNames;
		}

		// Only kits named in the order appear, and names missing from allOfficialKitsByName are
		// skipped. For example, the order a, x, b with x filtered out yields a, b and then the
		// placeholder.
		for (int i = 0; i < countriesOfficialKitNames.Length; i++) {
			if (allOfficialKitsByName.ContainsKey(countriesOfficialKitNames[i])) {
				officialKitsList.Add(allOfficialKitsByName[countriesOfficialKitNames[i]]);
			}
		}
			
		if (includeComingSoonItem) {
			officialKitsList.Add("more_kits_coming_sonn");
		}
		return officialKitsList;
	}

	/// <summary>
	/// Returns null before Setup or for an unknown id.
	/// </summary>
	public global::OfficialKitsManager.OfficialKitDescription GetOfficialKitDescription(int id) {
		if ((allOfficialKits == null) || !allOfficialKits.ContainsKey(id)) {
			return null;
		}
		return allOfficialKits[id];
	}

	/// <summary>
	/// Releases every kit's instance and prefab and withdraws its RAM request.
	/// </summary>
	public void FreeAllOfficialKitBannersRAM() {
		if (allOfficialKits != null) {
			foreach (System.Collections.Generic.KeyValuePair<int, global::OfficialKitsManager.OfficialKitDescription> official in allOfficialKits) {
				official.Value.FreeBannerInstance(true);
			}
		}
	}
}
