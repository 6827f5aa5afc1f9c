// Stand-in for the CyveNix promo system: the manager that runs one container per promo configuration.
using System.Collections.Generic;
using UnityEngine;

namespace CyveNix
{
	public abstract class PromoSystemManager : MonoBehaviour, PromoSystemContainerListener
	{
		public class RawConfigurationData
		{
			public readonly string Id;
			public readonly string Data;

			public RawConfigurationData(string id, string data)
			{
				Id = id;
				Data = data;
			}
		}

		protected static PromoSystemManager instance;
		protected Dictionary<string, PromoSystemContainer> containers = new Dictionary<string, PromoSystemContainer>();
		protected PromoBundlesDownloader bundlesDownloader;

		bool initialized;
		bool restartRequested;
		bool deferEvents;
		int updateLocks;
		readonly List<string> deferredEvents = new List<string>();

		protected abstract List<RawConfigurationData> GetConfigurations();
		protected abstract PromoBundlesDownloader CreateBundlesDownloader();
		protected abstract PromoSystemContainer CreatePromoSystemContainer(RawConfigurationData configuration);
		protected abstract void OnInitializationBegin();
		protected abstract void OnInitializationEnd();
		protected abstract void OnContainersResetBegin();
		protected abstract void OnContainersResetDone();
		protected abstract void OnContainersRestartDone();
		protected abstract void OnContainersUpdated();
		protected abstract void OnPromoActivated(string promoSystemId, string promoId);
		protected abstract void OnPromoDeactivated(string promoSystemId, string promoId);
		protected abstract bool CanShowPromoPanel(string promoId);
		protected abstract void TriggerPromoPanel(string promoId);
		protected abstract void HandlePurchaseFinished(string productId, bool success);

		protected virtual void Awake()
		{
			instance = this;
		}

		protected virtual void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
		}

		protected virtual void Update()
		{
			if (!initialized)
			{
				Initialize();
			}
			else if (restartRequested)
			{
				Restart();
			}
			if (updateLocks > 0)
			{
				return;
			}
			foreach (PromoSystemContainer container in containers.Values)
			{
				container.Update(Time.deltaTime);
			}
			OnContainersUpdated();
		}

		void Initialize()
		{
			initialized = true;
			OnInitializationBegin();
			bundlesDownloader = CreateBundlesDownloader();
			CreateContainers();
			OnInitializationEnd();
			FlushDeferredEvents();
		}

		void Restart()
		{
			restartRequested = false;
			OnContainersResetBegin();
			foreach (PromoSystemContainer container in containers.Values)
			{
				container.Reset();
			}
			containers.Clear();
			OnContainersResetDone();
			CreateContainers();
			OnContainersRestartDone();
			FlushDeferredEvents();
		}

		void CreateContainers()
		{
			List<RawConfigurationData> configurations = GetConfigurations();
			if (configurations == null)
			{
				return;
			}
			foreach (RawConfigurationData configuration in configurations)
			{
				PromoSystemContainer container = CreatePromoSystemContainer(configuration);
				containers[configuration.Id] = container;
				container.Start();
			}
		}

		void FlushDeferredEvents()
		{
			deferEvents = false;
			List<string> events = new List<string>(deferredEvents);
			deferredEvents.Clear();
			foreach (string eventId in events)
			{
				TriggerPromotionEvent(eventId);
			}
		}

		public void RequestPromoSystemRestart()
		{
			restartRequested = true;
		}

		public void DeferPromotionEventsToInitializationEnd()
		{
			deferEvents = true;
		}

		public void OnSessionStateReceived(bool firstLogged)
		{
			Debug.Log("Promo system: session started" + (firstLogged ? ", first login" : ", user changed"));
			restartRequested = initialized;
		}

		public void LockUpdates()
		{
			updateLocks++;
		}

		public void UnlockUpdates()
		{
			if (updateLocks > 0)
			{
				updateLocks--;
			}
		}

		public void TriggerPromotionEvent(string eventId)
		{
			if (!initialized || deferEvents)
			{
				deferredEvents.Add(eventId);
				return;
			}
			Debug.Log("Promo event: " + eventId);
			foreach (PromoSystemContainer container in new List<PromoSystemContainer>(containers.Values))
			{
				container.TriggerEvent(eventId);
			}
		}

		public bool CanTriggerStartEvent(string promoId)
		{
			PromoSystemContainer container = FindContainer(promoId);
			return container != null && container.CanTriggerStartEvent(promoId);
		}

		public List<string> GetAllActivePromoIds()
		{
			List<string> result = new List<string>();
			foreach (PromoSystemContainer container in containers.Values)
			{
				result.AddRange(container.GetActivePromoIds());
			}
			return result;
		}

		public bool GetBadgeHasVisibleTimerForPromo(string promoSystemId, string promoId)
		{
			PromoSystemContainer container;
			return containers.TryGetValue(promoSystemId, out container) && container.HasVisibleTimer(promoId);
		}

		public float GetBadgeRemainingTimeForPromo(string promoId)
		{
			PromoSystemContainer container = FindContainer(promoId);
			return container != null ? container.GetRemainingTime(promoId) : 0.0f;
		}

		public float GetBadgeRemainingTimeForPromo(string promoSystemId, string promoId)
		{
			PromoSystemContainer container;
			return containers.TryGetValue(promoSystemId, out container) ? container.GetRemainingTime(promoId) : 0.0f;
		}

		public string GetBundleIdForPromo(string promoId)
		{
			PromoSystemContainer container = FindContainer(promoId);
			return container != null ? container.GetBundleId(promoId) : string.Empty;
		}

		public string GetInappProductIdForPromo(string promoId)
		{
			PromoSystemContainer container = FindContainer(promoId);
			return container != null ? container.GetProductId(promoId) : string.Empty;
		}

		public string GetInappProductIdForPromo(string promoSystemId, string promoId, int buttonIndex)
		{
			PromoSystemContainer container;
			return containers.TryGetValue(promoSystemId, out container) ? container.GetButtonProductId(promoId, buttonIndex) : string.Empty;
		}

		public bool PromoHasVisibilePopup(string promoSystemId, string promoId)
		{
			PromoSystemContainer container;
			return containers.TryGetValue(promoSystemId, out container) && container.HasPopup(promoId);
		}

		public bool PromoHasCustomGfxPopup(string promoSystemId, string promoId)
		{
			PromoSystemContainer container;
			return containers.TryGetValue(promoSystemId, out container) && container.HasCustomGfx(promoId);
		}

		public Dictionary<string, Dictionary<string, string>> GetActiveStoreReplacementsByPromoId()
		{
			Dictionary<string, Dictionary<string, string>> result = new Dictionary<string, Dictionary<string, string>>();
			foreach (PromoSystemContainer container in containers.Values)
			{
				container.AddActiveStoreReplacements(result);
			}
			return result;
		}

		public void PreloadPromoBundle(string bundleId)
		{
			if (bundlesDownloader != null)
			{
				bundlesDownloader.Request(bundleId);
			}
		}

		public void OnPromoPopupAction(string promoId)
		{
			OnPromoPopupAction(promoId, 0);
		}

		public void OnPromoPopupAction(string promoId, int buttonIndex)
		{
			PromoSystemContainer container = FindContainer(promoId);
			if (container != null)
			{
				container.PerformPopupAction(promoId, buttonIndex);
			}
		}

		public void OnPromoPopupDismissed(string promoId)
		{
			PromoSystemContainer container = FindContainer(promoId);
			if (container != null)
			{
				container.DismissPopup(promoId);
			}
		}

		public void OnPurchaseFinished(string productId, bool success)
		{
			foreach (PromoSystemContainer container in containers.Values)
			{
				container.OnPurchaseFinished(productId, success);
			}
			HandlePurchaseFinished(productId, success);
		}

		PromoSystemContainer FindContainer(string promoId)
		{
			foreach (PromoSystemContainer container in containers.Values)
			{
				if (container.KnowsPromo(promoId))
				{
					return container;
				}
			}
			return null;
		}

		void PromoSystemContainerListener.OnPromoActivated(string promoSystemId, string promoId)
		{
			OnPromoActivated(promoSystemId, promoId);
		}

		void PromoSystemContainerListener.OnPromoDeactivated(string promoSystemId, string promoId)
		{
			OnPromoDeactivated(promoSystemId, promoId);
		}

		bool PromoSystemContainerListener.ShowPromoPanel(string promoId)
		{
			if (!CanShowPromoPanel(promoId))
			{
				return false;
			}
			TriggerPromoPanel(promoId);
			return true;
		}
	}

	public interface PromoSystemContainerListener
	{
		void OnPromoActivated(string promoSystemId, string promoId);
		void OnPromoDeactivated(string promoSystemId, string promoId);
		bool ShowPromoPanel(string promoId);
	}
}
