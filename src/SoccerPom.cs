/*
 * Tracks the one active Pom promotion, whose item slots the player fills toward a final prize, and
 * moves it through its lifecycle from promotion-system callbacks. A timeframe promo activation is
 * mapped to a Pom promo id. If that promo's reward is already owned, its start event fires at
 * once. Otherwise its bundle is preloaded, and once the download completes and the player enters
 * the shop, the start event fires. An activation flagged as Pom in PromoExtraData sets activePromo
 * from the promos given to Setup. A claim is sent as a server request, and a session counter
 * persisted in PlayerPrefs and reset on claim decides when an unlocked promo is shut down.
 */
using CyveNix.Components;
using CyveNix.FoundationData;
using soccer;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SoccerPom : MonoBehaviour
{
	/// <summary>
	/// One item slot of a promo. The owned count and the product id are read from PlayerData and
	/// SoccerPromotions on every access rather than cached.
	/// </summary>
	public class PromoItem
	{
		private string promoId;
		private int buttonIndex;
		private int itemId;
		private int numRequiredItems;
		private int numOwnedItems;
		private int multiplierValue;

		/// <summary>
		/// The product is looked up by the Pom system id, this promo's id and the button index, so
		/// the index must match the slot's position in its promo.
		/// </summary>
		public string ProductId { get { return SoccerPromotions.Instance.GetInappProductIdForPromo(POM_PROMO_SYSTEM_ID, promoId, buttonIndex); } }
		public int NumRequiredItems { get { return numRequiredItems; } }
		public int NumOwnedItems
		{
			get
			{
				// Missing product info counts as zero owned.
				var productInfo = PlayerData.Instance.GetProductInfo(itemId);
				if (productInfo == null) {
					return 0;
				}
				return productInfo.quantity;
			}
		}
		/// <summary>
		/// Example: 3 owned of 5 required gives false, and 5 or more gives true. A requirement of 0
		/// or less is always met.
		/// </summary>
		public bool OwnsAllRequired { get { return NumOwnedItems >= numRequiredItems; } }
		public int ButtonIdx { get { return buttonIndex; } }

		public int MultiplierValue { get { return multiplierValue; } }

		public PromoItem(string promoId, int buttonIndex, int itemId, int numRequiredItems, int multiplierValue)
		{
			this.promoId = promoId;

			this.buttonIndex = buttonIndex;
			this.itemId = itemId;
			this.numRequiredItems = numRequiredItems;
			this.multiplierValue = multiplierValue;
		}
	}

	/// <summary>
	/// Definition of one Pom promo: its ordered item slots plus the reward product whose ownership
	/// marks the promo as unlocked.
	/// </summary>
	public class Promo
	{
		private string promoId;
		private List<PromoItem> items;

		private int rewardItemId;
		private string bagCategory;
		private int numCardsForPrize;

		private string rewardPage;
        private string rewardTable;

        public string PromoId { get { return promoId; } }
		public int RewardItemId { get { return rewardItemId; } }
		/// <summary>
		/// Queried live, so this becomes true as soon as the player owns the reward product.
		/// </summary>
		public bool HasBeenUnlocked { get { return PlayerData.Instance.OwnProduct(rewardItemId); } }
		public string BagCategory { get { return bagCategory; } }
		public int NumCardsForPrize { get { return numCardsForPrize; } }
		public string RewardPage { get { return rewardPage; } }
        public string RewardTable { get { return rewardTable; } }

		public Promo(string promoId, int rewardItemId, string bagCategory, int numCards, string rewardPage, string rewardTable)
		{
			items = new List<PromoItem>();

			this.promoId = promoId;
			this.rewardItemId = rewardItemId;
			this.bagCategory = bagCategory;
			this.numCardsForPrize = numCards;
			this.rewardPage = rewardPage;
            this.rewardTable = rewardTable;
		}

		/// <summary>
		/// The slot's button index is its position in the list: the first added item is button 0,
		/// the next is button 1, and so on.
		/// </summary>
		public void AddItem(int itemId, int numRequiredItems, int multiplierValue)
		{
			int itemIndex = items.Count;
			items.Add(new PromoItem(promoId, itemIndex, itemId, numRequiredItems, multiplierValue));
		}

		public int GetItemsCount()
		{
			return items.Count;
		}

		public string GetPurchaseProductIdForItem(int itemIndex)
		{
			if (!ExistsItem(itemIndex)) {
				return string.Empty;
			}
			return items[itemIndex].ProductId;
		}

		public int GetNumOwnedItems(int itemIndex)
		{
			if (!ExistsItem(itemIndex)) {
				return 0;
			}
			return items[itemIndex].NumOwnedItems;
		}

		public int GetNumRequiredItems(int itemIndex)
		{
			if (!ExistsItem(itemIndex)) {
				return 0;
			}
			return items[itemIndex].NumRequiredItems;
		}

		public PromoItem GetPromoItem(int itemIndex)
		{
			if (!ExistsItem(itemIndex)) {
				return null;
			}
			return items[itemIndex];
		}

		/// <summary>
		/// Shared guard for the item getters. An index equal to or beyond Count makes them return
		/// their empty default (string.Empty, 0 or null).
		/// </summary>
		bool ExistsItem(int itemIndex)
		{
			return itemIndex < items.Count;
		}

		/// <summary>
		/// True only if every slot's owned count meets its requirement. A promo with no items is
		/// therefore eligible.
		/// </summary>
		public bool IsElegibleForFinalPrize
		{
			get
			{
				foreach (var item in items) {
					if (!item.OwnsAllRequired) {
						return false;
					}
				}

				return true;
			}
		}
	}

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so Instance is null before the component wakes.
	/// </summary>
	protected static SoccerPom instance;
	public static SoccerPom Instance { get { return instance; } }

	/// <summary>
	/// Timeframe promo ids carry this prefix in front of the Pom promo id; see OnPromoActivated.
	/// </summary>
	private const string TIMEFRAME_PREFIX = "TIMEFRAME_";

	public const string POM_PROMO_SYSTEM_ID = "Pom";
	/// <summary>
	/// Case-insensitive, so "pom" and "POM" also match.
	/// </summary>
	public static bool IsPomPromo(string promoSystemId) { return promoSystemId.Equals(POM_PROMO_SYSTEM_ID, StringComparison.InvariantCultureIgnoreCase); }

	Dictionary<string, Promo> definedPromos;

	/// <summary>
	/// Null when no Pom promo is running. Every per-button getter then returns its empty default.
	/// </summary>
	Promo activePromo;
	public bool ExistsActivePromo { get { return activePromo != null; } }

	/// <summary>
	/// The Pom promo id requested by a timeframe activation, the bundle preloaded for it, and
	/// whether it is ready. ClearPendingRequestData always resets all three together.
	/// </summary>
	string pendingPromoIdRequest = string.Empty;
	string pendingPromoBundleRequest = string.Empty;
	/// <summary>
	/// Depends only on the bundle id, which is set only on the preload path, so a request for an
	/// already unlocked promo never counts as pending.
	/// </summary>
	public bool HasPendingRequest { get { return !string.IsNullOrEmpty(pendingPromoBundleRequest); } }

	bool pendingPromoBundleHasBeenDownloaded;
	public bool ShouldShowExtraBadgeForPendingRequest { get { return IsPomEnabled && HasPendingRequest && pendingPromoBundleHasBeenDownloaded; } }

	bool IsPomEnabled { get { return ConfigurationManager.Instance.PomPromosEnabled(); } }
	/// <summary>
	/// Falls back to 1 when the configuration has no value.
	/// </summary>
	int NumMaxSessionsWithClaimedPrize { get { return ConfigurationManager.Instance.GetInt("pomPromoMaxSessionsWithClaimedPrize", 1); } }

	/// <summary>
	/// Persisted across launches and counts sessions since the last reset.
	/// </summary>
	const string pprefsKey_sessionsCounterWithClaimedPrize = "ppk_scwcp";
	int sessionsCounterWithClaimedPrize;

	void Awake()
	{
		instance = this;
		DontDestroyOnLoad(gameObject);

		definedPromos = new Dictionary<string, Promo>();

		activePromo = null;

		ClearPendingRequestData();

		// Each launch increments and saves the counter, so it includes the current session.
		// Example: a claim resets it to 0, the next launch makes it 1, and the launch after makes
		// it 2. With the default max of 1, that value lets EvaluatePromoShutDown shut the promo
		// down.
		sessionsCounterWithClaimedPrize = PlayerPrefs.GetInt(pprefsKey_sessionsCounterWithClaimedPrize, 0);
		sessionsCounterWithClaimedPrize++;
		PlayerPrefs.SetInt(pprefsKey_sessionsCounterWithClaimedPrize, sessionsCounterWithClaimedPrize);
		PlayerPrefs.Save();
	}

	void OnDestroy()
	{
		instance = null;
	}

	/// <summary>
	/// Drops active and pending state and zeroes the counter, but keeps definedPromos and fires no
	/// kill event.
	/// </summary>
	public void OnPromoSystemReset()
	{
		activePromo = null;

		ClearPendingRequestData();

		ResetSessionsCounterWithClaimedPrize();
	}

	/// <summary>
	/// Requires a non-null activePromo. Example: the id "worldcup" fires "WORLDCUP_KILL_EVENT",
	/// then local state is cleared as in OnPromoSystemReset.
	/// </summary>
	void ShutDownActivePromo()
	{
		string promoShutDownEvent = "$_KILL_EVENT".Replace("$", activePromo.PromoId.ToUpper());
		SoccerPromotions.Instance.TriggerPromotionEvent(promoShutDownEvent);

		activePromo = null;

		ClearPendingRequestData();

		ResetSessionsCounterWithClaimedPrize();
	}

	void ResetSessionsCounterWithClaimedPrize()
	{
		sessionsCounterWithClaimedPrize = 0;
		PlayerPrefs.SetInt(pprefsKey_sessionsCounterWithClaimedPrize, 0);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Replaces definedPromos with a new dictionary. The Promo objects are shared with the caller,
	/// not duplicated.
	/// </summary>
	public void Setup(Dictionary<string, Promo> pomPromos)
	{
		definedPromos.Clear();
		definedPromos = new Dictionary<string, Promo>(pomPromos);
	}

	public void OnPromoActivated(string promoSystemId, string promoId)
	{
		if (!IsPomPromo(promoSystemId) || !IsPomEnabled) {
			return;
		}
		if (SoccerPromotions.Instance.PromoExtraData.IsTimeframePromo(promoId)) {
			// Drops the 10 characters of "TIMEFRAME_", so "TIMEFRAME_WORLDCUP" gives "WORLDCUP".
			// Whether a promo is a timeframe promo comes from PromoExtraData, not from the prefix.
			pendingPromoIdRequest = promoId.Substring(TIMEFRAME_PREFIX.Length);

			// An unlocked promo needs no download wait: if its bundle is present it is marked
			// ready and other promos are suppressed, and the start event fires right away. A
			// locked promo instead records and preloads its bundle, and the flow continues in
			// OnPromoBundleDownloaded.
			if (DefinedPromoHasBeenUnlocked(pendingPromoIdRequest)) {
				if (SoccerPromotions.Instance.IsBundleAvailable(pendingPromoIdRequest)) {
					HandleBundleReadyForPromo(pendingPromoIdRequest);
				}
				TriggerStartEventOfRequestedPromo();
			}else {
				pendingPromoBundleRequest = SoccerPromotions.Instance.GetBundleIdForPromo(pendingPromoIdRequest);
				SoccerPromotions.Instance.PreloadPromoBundle(pendingPromoBundleRequest);
			}
		} else if (SoccerPromotions.Instance.PromoExtraData.IsPomPromo(promoId)) {
			// The requested promo has arrived, so the pending request is finished.
			if (promoId.Equals(pendingPromoIdRequest)) {
				ClearPendingRequestData();
			}

			// An id missing from definedPromos leaves activePromo unchanged.
			if (definedPromos.ContainsKey(promoId)) {
				activePromo = definedPromos[promoId];
			}

			// Runs after the assignment, so a promo whose prize was claimed enough sessions ago is
			// shut down before it can suppress other promos.
			EvaluatePromoShutDown();

			if (activePromo != null) {
				TriggerEventsToSuppressOtherPromos();
			}

		}
		// The badge UI is refreshed on every enabled Pom-system activation, whichever branch ran.
		UIPromoSmallBadgeStateManager.Instance.RefreshUI(true);
	}

	bool DefinedPromoHasBeenUnlocked(string promoId)
	{
		if (definedPromos.ContainsKey(promoId)) {
			return definedPromos[promoId].HasBeenUnlocked;
		}
		return false;
	}

	/// <summary>
	/// The counter only keeps growing while the active promo is unlocked. No promo, or a
	/// still-locked promo, resets it to 0.
	/// </summary>
	void EvaluatePromoShutDown()
	{
		if (activePromo == null) {
			ResetSessionsCounterWithClaimedPrize();
			return;
		}

		if (activePromo.HasBeenUnlocked) {
			// Strictly greater, so with a max of 1 a shutdown needs a counter of 2 or more.
			if (sessionsCounterWithClaimedPrize > NumMaxSessionsWithClaimedPrize) {
				ShutDownActivePromo();
			}
		} else {
			ResetSessionsCounterWithClaimedPrize();
		}
	}

	/// <summary>
	/// Clears the active promo only if the ids match, and notifies any registered shop section. It
	/// also drops a pending request for the same id.
	/// </summary>
	public void OnPromoDeactivated(string promoSystemId, string promoId)
	{
		if (!IsPomPromo(promoSystemId)) {
			return;
		}
		if ((activePromo != null) && activePromo.PromoId.Equals(promoId)) {
			activePromo = null;
			if (shopPomSection != null) {
				shopPomSection.OnPromoDeactivated();
			}
		}
		if (promoId.Equals(pendingPromoIdRequest)) {
			ClearPendingRequestData();
		}
	}

	public void OnPromoBundleDownloaded(string bundleId)
	{
		// Ignores the download when no request is pending, Pom is disabled, or the download is a
		// different bundle.
		if (string.IsNullOrEmpty(pendingPromoIdRequest) || !IsPomEnabled) {
			return;
		}
		if (!pendingPromoBundleRequest.Equals(bundleId)) {
			return;
		}

		// If the start event can fire, the promo is marked ready. Otherwise the request is
		// abandoned and the badge manager is told the promo is deactivated.
		if (SoccerPromotions.Instance.CanTriggerStartEvent(pendingPromoIdRequest)) {
			HandleBundleReadyForPromo(pendingPromoIdRequest);
		} else {
			HandlePromoNotReadyOnDownloadedBundle(pendingPromoIdRequest);
		}
	}

	void HandlePromoNotReadyOnDownloadedBundle(string promoId)
	{
		ClearPendingRequestData();

		if (UIPromoSmallBadgeStateManager.Instance != null) {
			UIPromoSmallBadgeStateManager.Instance.OnPromoDeactivation(promoId);
		}
	}

	void HandleBundleReadyForPromo(string promoId)
	{
		// OnShopEnter and ShouldShowExtraBadgeForPendingRequest check this flag together with a
		// pending bundle id.
		pendingPromoBundleHasBeenDownloaded = true;
		TriggerEventsToSuppressOtherPromos();

		if (UIPromoSmallBadgeStateManager.Instance != null) {
			UIPromoSmallBadgeStateManager.Instance.OnPromoActivation(promoId);
		}
	}

	/// <summary>
	/// Notifies tier promotions, then fires the events that kill all tier promos and announce the
	/// Pom activation.
	/// </summary>
	static void TriggerEventsToSuppressOtherPromos()
	{
		SoccerTierPromotions.Instance.OnPomActivation();
		SoccerPromotions.Instance.TriggerPromotionEvent("KILL_ALL_TIER_PROMOS");
		SoccerPromotions.Instance.TriggerPromotionEvent("POM_PROMO_ACTIVATION_EVENT");
	}

	void ClearPendingRequestData()
	{
		pendingPromoIdRequest = string.Empty;
		pendingPromoBundleRequest = string.Empty;
		pendingPromoBundleHasBeenDownloaded = false;
	}

	public void OnShopEnter()
	{
		if (!IsPomEnabled) {
			return;
		}
		// The pending state is not cleared here. It stays until activation or deactivation of the
		// same promo id clears it.
		if (HasPendingRequest && pendingPromoBundleHasBeenDownloaded) {
			TriggerStartEventOfRequestedPromo();
		}
	}

	public void OnShopExit()
	{
	}

	void TriggerStartEventOfRequestedPromo()
	{
		if (string.IsNullOrEmpty(pendingPromoIdRequest)) {
			return;
		}

		// Example: a pending id "WORLDCUP" fires "WORLDCUP_START_EVENT".
		string triggerStartEventName = "$_START_EVENT".Replace("$", pendingPromoIdRequest.ToUpper());
		SoccerPromotions.Instance.TriggerPromotionEvent(triggerStartEventName);
	}

	string GetButtonInfo(int buttonIndex)
	{
		// Example: button 1 with 3 of 5 owned gives "1 - INFO - 3 / 5".
		return buttonIndex + " - INFO - " + GetNumOwnedItems(buttonIndex) + " / " + GetNumRequiredItems(buttonIndex);
	}

	public string GetPurchaseProductId(int buttonIndex)
	{
		if (activePromo == null) {
			return string.Empty;
		}
		return activePromo.GetPurchaseProductIdForItem(buttonIndex);
	}

	public void TriggerPurchase(int buttonIndex)
	{
		if (activePromo != null) {
			// Only forwards to the popup action while the slot is incomplete, so tapping a
			// completed slot does nothing.
			if (!activePromo.GetPromoItem(buttonIndex).OwnsAllRequired) {
				SoccerPromotions.Instance.OnPromoPopupAction(activePromo.PromoId, buttonIndex);
			}
		}
	}

	public int GetNumAvailablePromoItems()
	{
		if (activePromo == null) {
			return 0;
		}

		return activePromo.GetItemsCount();
	}

	public PromoItem GetPromoItem(int buttonIndex)
	{
		if (activePromo == null) {
			return null;
		}
		return activePromo.GetPromoItem(buttonIndex);
	}

	public int GetNumOwnedItems(int buttonIndex)
	{
		if (activePromo == null) {
			return 0;
		}
		return activePromo.GetNumOwnedItems(buttonIndex);
	}

	public int GetNumRequiredItems(int buttonIndex)
	{
		if (activePromo == null) {
			return 0;
		}
		return activePromo.GetNumRequiredItems(buttonIndex);
	}

	public void OnPurchaseFinished(string productId)
	{
		if (shopPomSection != null) {
			shopPomSection.OnPurchaseFinished();
		}
	}

	/// <summary>
	/// Holds at most one registered section, which is notified on promo deactivation and when a
	/// purchase finishes.
	/// </summary>
	private UIPOMSection shopPomSection;
	public void RegisterShopPomSection(UIPOMSection shopPomSection)
	{
		this.shopPomSection = shopPomSection;
	}

	public void UnregisterShopPomSection()
	{
		shopPomSection = null;
	}

	public bool HasBeenUnlocked()
	{
		if (activePromo == null) {
			return false;
		}
		return activePromo.HasBeenUnlocked;
	}

	public bool IsElegibleForFinalPrize()
	{
		// False once unlocked, so a claimed prize is not offered again even though every item is
		// still owned.
		if ((activePromo == null) || activePromo.HasBeenUnlocked) {
			return false;
		}
		return activePromo.IsElegibleForFinalPrize;
	}

	public string GetActivePromoId()
	{
		if (activePromo != null) {
			return activePromo.PromoId;
		}
		return null;
	}

	public bool IsPromoActiveAndUnlocked(string promoId)
	{
		if (!string.IsNullOrEmpty(promoId) && activePromo != null && promoId.Equals(activePromo.PromoId) && activePromo.HasBeenUnlocked) {
			return true;
		}
		return false;
	}

	public int GetActivePromoNumCards()
	{
		if (activePromo != null) {
			return activePromo.NumCardsForPrize;
		}
		return 0;
	}

	public string GetActivePromoBagCategory()
	{
		if (activePromo != null) {
			return activePromo.BagCategory;
		}
		return string.Empty;
	}

	public string GetActivePromoRewardTableName()
	{
		if (activePromo != null)
		{
			return activePromo.RewardTable;
		}
		return string.Empty;
	}

	public string GetActivePromoRewardPage()
	{
		if (activePromo != null)
		{
			return activePromo.RewardPage;
		}
		return string.Empty;
	}

	public void ClaimFinalPrize()
	{
		// Uses the same conditions as IsElegibleForFinalPrize, then sends a PROMO_AREA request
		// carrying the promo id.
		if ((activePromo != null) && !activePromo.HasBeenUnlocked && activePromo.IsElegibleForFinalPrize) {
			soccer.req packet = new soccer.req();
			packet.type = soccer.req.type_enum.PROMO_AREA;
			packet.pom_id = activePromo.PromoId;

			ServerConnection.Instance.SendRequest(packet, false, false);
		}
	}

	public void OnPrizesReceived(List<item_won> list)
	{
		// By now the reward is owned, so HasBeenUnlocked holds. A null or empty list is ignored.
		if ((activePromo != null) && activePromo.HasBeenUnlocked && activePromo.IsElegibleForFinalPrize && list != null) {
			if (list.Count > 0) {
				bool containsPromoItem = false;
				foreach (item_won itemWon in list) {
					if (activePromo.RewardItemId == itemWon.items_id) {
						containsPromoItem = true;
						break;
					}
				}
				if (containsPromoItem) {
					SoccerAnalyticsEvents.Instance.OnPomRewardRedeemed(activePromo.PromoId);

					// Restarts the session count from this claim, which begins the countdown
					// toward EvaluatePromoShutDown.
					ResetSessionsCounterWithClaimedPrize();
				}
			}
		}
	}
}

/// <summary>
/// Per-promo flags looked up by id. Unknown ids default to having a bubble and blocking tier
/// promos, but to being neither timeframe nor Pom promos.
/// </summary>
public class PromoExtraData
{
	public struct Info
	{
		public bool hasBubble;
		public bool blocksTierPromo;
		public bool isTimeframePromo;
		public bool isPomPromo;

		public Info(bool hasBubble, bool blocksTierPromo, bool isTimeframePromo, bool isPomPromo)
		{
			this.hasBubble = hasBubble;
			this.blocksTierPromo = blocksTierPromo;
			this.isTimeframePromo = isTimeframePromo;
			this.isPomPromo = isPomPromo;
		}
	}

	Dictionary<string, Info> infoByPromoId = new Dictionary<string, Info>();

	public void Setup(Dictionary<string, Info> data)
	{
		// Null input keeps the previous data.
		if (data == null) { return; }

		infoByPromoId.Clear();
		infoByPromoId = new Dictionary<string, Info>(data);
	}

	public bool PromoHasBubble(string promoId)
	{
		if (infoByPromoId.ContainsKey(promoId)) {
			return infoByPromoId[promoId].hasBubble;
		}

		return true;
	}

	public bool PromoBlocksTierPromo(string promoId)
	{
		if (infoByPromoId.ContainsKey(promoId)) {
			return infoByPromoId[promoId].blocksTierPromo;
		}
		return true;
	}

	public bool IsTimeframePromo(string promoId)
	{
		if (infoByPromoId.ContainsKey(promoId)) {
			return infoByPromoId[promoId].isTimeframePromo;
		}
		return false;
	}

	public bool IsPomPromo(string promoId)
	{
		if (infoByPromoId.ContainsKey(promoId)) {
			return infoByPromoId[promoId].isPomPromo;
		}
		return false;
	}
}
