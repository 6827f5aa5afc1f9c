// Stand-in for the CyveNix promo system: one promo configuration with its promo system, delegates and bundles.
using System.Collections.Generic;
using CyveNix.Components;

namespace CyveNix
{
	public abstract class PromoSystemContainer
	{
		protected string promoSystemId;
		protected string configurationString;
		protected PromoActionDelegate actionDelegate;
		protected PromoPersistenceDelegate persistenceDelegate;
		protected PromoDataAccess dataAccess;

		readonly PromoSystemContainerListener listener;
		readonly PromoBundlesDownloader bundlesDownloader;
		readonly PromoAbTestData abTestData = new PromoAbTestData();
		PromoSystem promoSystem;
		PromoBundlesInstantiation bundlesInstantiation;
		readonly List<string> promosWaitingBundle = new List<string>();

		public PromoSystemContainer(PromoSystemManager.RawConfigurationData configuration,
			PromoSystemContainerListener listener, PromoBundlesDownloader bundlesDownloader)
		{
			promoSystemId = configuration.Id;
			configurationString = configuration.Data;
			this.listener = listener;
			this.bundlesDownloader = bundlesDownloader;
		}

		protected abstract PromoSystem CreateNewPromoSystemInstance();
		protected abstract PromoActionDelegate CreateNewActionDelegateInstance();
		protected abstract PromoPersistenceDelegate CreateNewPersistenceDelegateInstance();
		protected abstract PromoDataAccess CreateNewDataAccessInstance();
		protected abstract PromoBundlesInstantiation CreateNewBundlesInstantiation();

		internal void Start()
		{
			actionDelegate = CreateNewActionDelegateInstance();
			persistenceDelegate = CreateNewPersistenceDelegateInstance();
			dataAccess = CreateNewDataAccessInstance();
			bundlesInstantiation = CreateNewBundlesInstantiation();
			promoSystem = CreateNewPromoSystemInstance();
			promoSystem.PromoActivated += OnPromoActivated;
			promoSystem.PromoDeactivated += OnPromoDeactivated;
			if (bundlesDownloader != null)
			{
				bundlesDownloader.BundleAvailable += OnBundleAvailable;
			}
			promoSystem.Start();
		}

		internal void Reset()
		{
			if (bundlesDownloader != null)
			{
				bundlesDownloader.BundleAvailable -= OnBundleAvailable;
				foreach (string promoId in promoSystem.GetActivePromoIds())
				{
					bundlesDownloader.Release(promoSystem.GetBundleId(promoId));
				}
			}
			promoSystem.PromoActivated -= OnPromoActivated;
			promoSystem.PromoDeactivated -= OnPromoDeactivated;
			bundlesInstantiation.Reset();
			promosWaitingBundle.Clear();
		}

		internal void Update(float deltaTime)
		{
			promoSystem.Update(deltaTime);
		}

		void OnPromoActivated(string promoId)
		{
			listener.OnPromoActivated(promoSystemId, promoId);
			string bundleId = promoSystem.GetBundleId(promoId);
			if (string.IsNullOrEmpty(bundleId) || bundlesDownloader == null)
			{
				return;
			}
			if (bundlesDownloader.IsBundleAvailable(bundleId))
			{
				InstantiateBundle(promoId, bundleId);
			}
			else
			{
				promosWaitingBundle.Add(promoId);
				bundlesDownloader.Request(bundleId);
			}
		}

		void OnBundleAvailable(string bundleId)
		{
			foreach (string promoId in new List<string>(promosWaitingBundle))
			{
				if (promoSystem.GetBundleId(promoId) == bundleId)
				{
					promosWaitingBundle.Remove(promoId);
					InstantiateBundle(promoId, bundleId);
				}
			}
		}

		void InstantiateBundle(string promoId, string bundleId)
		{
			bundlesInstantiation.OnPromoActivated(promoSystemId, promoId, bundleId, bundlesDownloader.GetBundleData(bundleId));
			if (promoSystem.HasPopup(promoId) && promoSystem.PopupPending(promoId) && listener.ShowPromoPanel(promoId))
			{
				promoSystem.OnPopupShown(promoId);
			}
		}

		void OnPromoDeactivated(string promoId)
		{
			promosWaitingBundle.Remove(promoId);
			bundlesInstantiation.OnPromoDeactivated(promoSystemId, promoId);
			listener.OnPromoDeactivated(promoSystemId, promoId);
		}

		internal void TriggerEvent(string eventId)
		{
			promoSystem.TriggerEvent(eventId);
		}

		internal bool KnowsPromo(string promoId)
		{
			return promoSystem.KnowsPromo(promoId);
		}

		internal bool CanTriggerStartEvent(string promoId)
		{
			return promoSystem.CanStart(promoId);
		}

		internal List<string> GetActivePromoIds()
		{
			return promoSystem.GetActivePromoIds();
		}

		internal bool HasVisibleTimer(string promoId)
		{
			return promoSystem.HasVisibleTimer(promoId);
		}

		internal float GetRemainingTime(string promoId)
		{
			return promoSystem.GetRemainingTime(promoId);
		}

		internal string GetBundleId(string promoId)
		{
			return promoSystem.GetBundleId(promoId);
		}

		internal string GetProductId(string promoId)
		{
			return promoSystem.GetProductId(promoId);
		}

		internal string GetButtonProductId(string promoId, int buttonIndex)
		{
			return promoSystem.GetButtonProductId(promoId, buttonIndex);
		}

		internal bool HasPopup(string promoId)
		{
			return promoSystem.HasPopup(promoId);
		}

		internal bool HasCustomGfx(string promoId)
		{
			return promoSystem.HasCustomGfx(promoId);
		}

		internal void AddActiveStoreReplacements(Dictionary<string, Dictionary<string, string>> replacementsByPromoId)
		{
			foreach (string promoId in promoSystem.GetActivePromoIds())
			{
				Dictionary<string, string> replacements = promoSystem.GetStoreReplacements(promoId);
				if (replacements.Count > 0)
				{
					replacementsByPromoId[promoId] = replacements;
				}
			}
		}

		internal void PerformPopupAction(string promoId, int buttonIndex)
		{
			promoSystem.PerformPopupAction(promoId, buttonIndex);
		}

		internal void DismissPopup(string promoId)
		{
			promoSystem.DismissPopup(promoId);
		}

		internal void OnPurchaseFinished(string productId, bool success)
		{
			promoSystem.OnPurchaseFinished(productId, success);
		}

		public void ClearAbTests()
		{
			abTestData.Groups.Clear();
		}

		public void AddAbTest(string testId, string testGroup)
		{
			abTestData.Groups[testId] = testGroup;
		}

		public void TriggerAbTestEvents()
		{
			foreach (KeyValuePair<string, string> test in abTestData.Groups)
			{
				promoSystem.TriggerEvent("ABTEST_" + test.Key + "_" + test.Value);
			}
		}

		public void GetBadgeInfo(string promoId, out int priority, out float cooldown)
		{
			promoSystem.GetBadgeInfo(promoId, out priority, out cooldown);
		}
	}

	public class PromoAbTestData
	{
		public readonly Dictionary<string, string> Groups = new Dictionary<string, string>();
	}

	public interface PromoBundlesInstantiation
	{
		void Reset();
		void OnPromoActivated(string promoSystemId, string promoId, string bundleId, object bundleData);
		void OnPromoDeactivated(string promoSystemId, string promoId);
	}
}
