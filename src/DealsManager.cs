/*
 * Holds the current shop deal: a list of cards built from server data, an end time, and listeners
 * told about changes. SetupDeals replaces the cards and notifies OnDealsChanged. A purchase goes
 * out through BuyDealCardRequest to GameManager and comes back through BoughtResult, which raises
 * the card's per-session count and notifies OnDealCardUpdated. Update fires OnDealsAreEnding once
 * per setup when under five seconds remain. Card indexes line up with DEALS_NAMES, so only the
 * first three cards can be bought.
 */
using UnityEngine;
using System.Collections.Generic;
using soccer;

public class DealsManager : Manager<DealsManager>
{
	/// <summary>
	/// Index i names the purchase for card i, both when buying and when matching results.
	/// </summary>
	public static readonly string[] DEALS_NAMES = new string[]{ "deal_common", "deal_premium", "deal_vip" };
	private float dealsEndsAtGameTime = 0;

	public class ShopCard
	{
		public shop_card serverData;
		/// <summary>
		/// Counts purchases made since SetupDeals. It is subtracted from the server's remaining
		/// count because serverData itself is not updated here.
		/// </summary>
		public int boughtInThisSession = 0;

		public int GetProductId()
		{
			return serverData.id;
		}

		public int GetQuantity()
		{
			return serverData.quantity;
		}

		/// <summary>
		/// Example: remaining 2 with two bought this session leaves 0, so the result is false.
		/// </summary>
		public bool GetCanBeBought()
		{
			return serverData.remaining - boughtInThisSession > 0;
		}

		public int GetRemaining()
		{
			return serverData.remaining - boughtInThisSession;
		}

		/// <summary>
		/// The index is the number of purchases so far, max_buyable - remaining +
		/// boughtInThisSession, and it picks the tier price. With max_buyable 3, remaining 2 and 1
		/// bought, the index is 2, and if there are only two prizes the last one is reused. Returns
		/// 0 when there is no price list.
		/// </summary>
		public int GetPrice()
		{
			if ( serverData == null || serverData.prizes == null || serverData.prizes.Count==0)
			{
				return 0;
			}
			if ( serverData.max_buyable - serverData.remaining + boughtInThisSession < serverData.prizes.Count )
			{
				return serverData.prizes[serverData.max_buyable - serverData.remaining + boughtInThisSession];
			} else {
				return serverData.prizes[serverData.prizes.Count-1];
			}
		}

		/// <summary>
		/// Uses the same purchase-count index as GetPrice, but into currencies, clamped to its last
		/// entry.
		/// </summary>
		public string GetCurrency()
		{
			if ( serverData == null || serverData.prizes == null || serverData.prizes.Count==0)
			{
				return string.Empty;
			}
			if ( serverData.max_buyable - serverData.remaining + boughtInThisSession < serverData.currencies.Count )
			{
				return serverData.currencies[serverData.max_buyable - serverData.remaining + boughtInThisSession];
			} else {
				return serverData.currencies[serverData.currencies.Count-1];
			}
		}
	}

	private List<ShopCard> thisDealCards = null;
	
	public void SetupDeals(shop_cards serverData)
	{
		// The end time is on the realtimeSinceStartup clock: seconds_remaining 60 at time 100
		// gives 160.
		dealsEndsAtGameTime = Time.realtimeSinceStartup + serverData.seconds_remaining;
		thisDealCards = new List<ShopCard>();
		for (int i = 0; i < serverData.cards.Count; ++i)
		{
			ShopCard newCard = new ShopCard();
			newCard.serverData = serverData.cards[i];
			newCard.boughtInThisSession = 0;
			thisDealCards.Add(newCard);
		}

		// Cleared so that Update can signal the end of this new deal once.
		dealIsEndingSignalled = false;

		if (allListeners != null)
		{
			for(int i = 0; i < allListeners.Count; ++i)
			{
				allListeners[i].OnDealsChanged();
			}
		}
	}
	
	public interface IListener
	{
		void OnDealsChanged ();
		void OnDealsAreEnding ();
		void OnDealCardUpdated (int idx, ShopCard card);
	}
	
	private List<IListener> allListeners = null;
	
	/// <summary>
	/// Duplicate subscriptions are ignored, so each listener is called once per event.
	/// </summary>
	public void Subscribe(IListener listener)
	{
		if (allListeners == null)
		{
			allListeners = new List<IListener>();
		}
		if (! allListeners.Contains(listener))
		{
			allListeners.Add(listener);
		}
	}
	
	public void Unsubscribe(IListener listener)
	{
		if (allListeners == null)
		{
			allListeners = new List<IListener>();
		}
		if (allListeners.Contains(listener))
		{
			allListeners.Remove(listener);
		}
	}
	
	/// <summary>
	/// Returns -1 when no deal has been set up yet.
	/// </summary>
	public float GetThisDealRemainingTime()
	{
		if (thisDealCards == null)
		{
			return -1;
		} else {
			return dealsEndsAtGameTime - Time.realtimeSinceStartup;
		}
	}

	public bool GetThisDealIsEndingIn5Secs()
	{
		if( thisDealCards == null )
		{
			return false;
		}
		return dealsEndsAtGameTime - TimeManager.time < 5f;
	}

	public int GetThisDealNumberOfCards()
	{
		if (thisDealCards != null)
		{
			return thisDealCards.Count;
		} else {
			return 0;
		}
	}

	public ShopCard GetThisDealCard(int cardNumber)
	{
		if ((thisDealCards != null) && (thisDealCards.Count > cardNumber))
		{
			return thisDealCards[cardNumber];
		} else {
			return null;
		}
	}

	/// <summary>
	/// Ignores indexes with no card or no matching DEALS_NAMES entry, and cards with nothing left.
	/// Otherwise it sends the purchase with the card's current price and currency.
	/// </summary>
	public void BuyDealCardRequest(int idx)
	{
		if ((thisDealCards == null) || (thisDealCards.Count <= idx ) || (DEALS_NAMES.Length <= idx))
		{
			return;
		}
		ShopCard card = thisDealCards[idx];
		if (card.GetCanBeBought())
		{
			GameManager.Instance.BuyDealProduct(DEALS_NAMES[idx], card.GetPrice(), card.GetCurrency());
		}
	}
	
	public bool IsDealBought(purchase_product_result data)
	{
		for (int i = 0; i < DEALS_NAMES.Length; ++i)
		{
			if (DEALS_NAMES[i].Equals(data.purchase_id))
				return true;
		}
		return false;
	}

	/// <summary>
	/// Refreshes the currency bar and footer for any purchase. It returns true only when
	/// purchase_id is one of the deal names, and then updates that card.
	/// </summary>
	public bool BoughtResult(purchase_product_result data)
	{
		UIRoot.Instance.ShopScrollerPage.UpdateCurrencyBar();
		FooterManager.Instance.RequestUpdate();
		for (int i = 0; i < DEALS_NAMES.Length; ++i)
		{
			if (DEALS_NAMES[i].Equals(data.purchase_id))
			{
				CardBoughtUpdate(i);
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Notifies listeners for every card whose product id resolves, through BallsManager, to the
	/// same ball object passed in. SetupDeals must have run first.
	/// </summary>
	public void RequestCardUpdate(BallObj ball)
	{
		for (int i = 0; i < thisDealCards.Count; i++)
		{
			var card = thisDealCards[i];
			var cardBall = Manager<BallsManager>.Get().GetBall(card.GetProductId());
			if (allListeners != null && ball == cardBall)
			{
				// Send event to every listener
				for(int j = 0; j < allListeners.Count; ++j)
				{
					allListeners[j].OnDealCardUpdated(i, card);
				}
			}
		}
	}

	private void CardBoughtUpdate(int idx)
	{
		if ((thisDealCards == null)|| (thisDealCards.Count <= idx))
		{
			return;
		}
		ShopCard card = thisDealCards[idx];
		card.boughtInThisSession += 1;
		if (allListeners != null)
		{
			// Send event to every listener
			for(int i = 0; i < allListeners.Count; ++i)
			{
				allListeners[i].OnDealCardUpdated(idx, card);
			}
		}
	}

	/// <summary>
	/// Finds the card by reference and buys it by its index. Cards that are not in the current deal
	/// are ignored.
	/// </summary>
	public void BuyDealCardRequest(ShopCard card)
	{
		if (thisDealCards == null)
		{
			return;
		}
		for(int i = 0; i < thisDealCards.Count; ++i)
		{
			if (card == thisDealCards[i])
			{
				BuyDealCardRequest(i);
				break;
			}
		}
	}

	private bool dealIsEndingSignalled = false;
	/// <summary>
	/// The threshold is 5 seconds before dealsEndsAtGameTime, compared against TimeManager.time.
	/// </summary>
	public void Update()
	{
		// Detect when the deals are about to end.
		if ( (thisDealCards != null) && (! dealIsEndingSignalled) 
		     && (dealsEndsAtGameTime - TimeManager.time< 5.0f) )
		{
			if ( allListeners != null )
			{
				for(int i = 0; i < allListeners.Count; ++i)
				{
					allListeners[i].OnDealsAreEnding ();
				}
			}
			dealIsEndingSignalled = true;
		}
	}
}
