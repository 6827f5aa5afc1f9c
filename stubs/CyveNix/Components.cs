// Stand-in for the CyveNix promo system: the promo system and the delegates through which it reaches the game.
using System;
using System.Collections.Generic;
using CyveNix.FoundationData;

namespace CyveNix.Components
{
	public abstract class PromoSystem
	{
		internal event Action<string> PromoActivated;
		internal event Action<string> PromoDeactivated;

		internal abstract void Start();
		internal abstract void Update(float deltaTime);
		internal abstract void TriggerEvent(string eventId);
		internal abstract bool KnowsPromo(string promoId);
		internal abstract bool CanStart(string promoId);
		internal abstract List<string> GetActivePromoIds();
		internal abstract bool HasVisibleTimer(string promoId);
		internal abstract float GetRemainingTime(string promoId);
		internal abstract string GetBundleId(string promoId);
		internal abstract string GetProductId(string promoId);
		internal abstract string GetButtonProductId(string promoId, int buttonIndex);
		internal abstract bool HasPopup(string promoId);
		internal abstract bool HasCustomGfx(string promoId);
		internal abstract bool PopupPending(string promoId);
		internal abstract void OnPopupShown(string promoId);
		internal abstract Dictionary<string, string> GetStoreReplacements(string promoId);
		internal abstract void GetBadgeInfo(string promoId, out int priority, out float cooldown);
		internal abstract void PerformPopupAction(string promoId, int buttonIndex);
		internal abstract void DismissPopup(string promoId);
		internal abstract void OnPurchaseFinished(string productId, bool success);

		protected void NotifyActivated(string promoId)
		{
			if (PromoActivated != null)
			{
				PromoActivated(promoId);
			}
		}

		protected void NotifyDeactivated(string promoId)
		{
			if (PromoDeactivated != null)
			{
				PromoDeactivated(promoId);
			}
		}
	}

	public abstract class PromoActionDelegate
	{
		public enum ActionResult
		{
			NO_ACTION,
			ACTION_OKed,
			ACTION_CLOSE_ME
		}

		protected abstract ActionResult PerformAction(PromoDefinition.PopupAction action);
		protected abstract void OnPromoPurchaseFinished(string promoId, string productId, bool success);

		internal ActionResult Perform(PromoDefinition.PopupAction action)
		{
			return PerformAction(action);
		}

		internal void PurchaseFinished(string promoId, string productId, bool success)
		{
			OnPromoPurchaseFinished(promoId, productId, success);
		}
	}

	public abstract class PromoPersistenceDelegate
	{
		public abstract void PersistState(string stateStr);
		public abstract string RetrieveSavedState();
		public abstract void PersistAction(PromoDefinition.PopupAction promoAction);
		public abstract List<PromoDefinition.PopupAction> RetrieveActions();
		public abstract void EraseAction(PromoDefinition.PopupAction action);
		protected abstract void ClearAll();

		internal void Clear()
		{
			ClearAll();
		}
	}

	public interface PromoDataAccess
	{
		string GetClientLanguage();
		string GetCurrentPlatform();
		string GetStringProperty(string propertyType);
		string GetStringProperty(string propertyType, Dictionary<string, object> propertyInfo);
		double GetNumberProperty(string propertyType);
		bool PlayerOwnsProduct(string productId);
	}
}

namespace CyveNix.FoundationData
{
	public static class PromoDefinition
	{
		public class PopupAction
		{
			readonly Func<string> typeGetter;
			readonly Func<string> parameterGetter;
			Func<List<string>> successEventsGetter = () => new List<string>();
			Func<List<string>> failureEventsGetter = () => new List<string>();

			public string PromoId { get; private set; }
			public string Id { get; private set; }
			public string Type { get { return typeGetter(); } }
			public string Parameter { get { return parameterGetter(); } }
			public List<string> SuccessEvents { get { return successEventsGetter(); } }
			public List<string> FailureEvents { get { return failureEventsGetter(); } }

			public PopupAction(string promoId, string id, Func<string> typeGetter, Func<string> parameterGetter)
			{
				PromoId = promoId;
				Id = id;
				this.typeGetter = typeGetter;
				this.parameterGetter = parameterGetter;
			}

			public void SetSuccessEventsGetter(Func<List<string>> getter)
			{
				successEventsGetter = getter;
			}

			public void SetFailureEventsGetter(Func<List<string>> getter)
			{
				failureEventsGetter = getter;
			}
		}
	}
}
