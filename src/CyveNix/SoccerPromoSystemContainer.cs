/*
 * Builds a promo system container whose factory overrides plug the soccer game's own delegates
 * into the shared promo framework. These are an action delegate and a persistence delegate keyed
 * by promoSystemId, a data-access delegate, a bundles instantiation, and a HaxePromoSystem that
 * ties them together. CreateNewPromoSystemInstance passes whatever the base's actionDelegate,
 * persistenceDelegate and dataAccess fields hold when it runs, along with the current player's
 * user id.
 */
using CyveNix.Components;
using CyveNix.Components.HaxeImplementation;
using PlayerDataAccess = CyveNix.Components.PromoDataAccess;
using PromoPersistenceDelegate = CyveNix.Components.PromoPersistenceDelegate;
using PromoActionDelegate = CyveNix.Components.PromoActionDelegate;
using PromoSystem = CyveNix.Components.PromoSystem;

namespace CyveNix
{
	public class SoccerPromoSystemContainer : PromoSystemContainer
	{
		public SoccerPromoSystemContainer(PromoSystemManager.RawConfigurationData configuration,
			PromoSystemContainerListener listener, PromoBundlesDownloader bundlesDownloader)
			: base(configuration, listener, bundlesDownloader)
		{
		}

		protected override PromoSystem CreateNewPromoSystemInstance()
		{
			return new HaxePromoSystem(promoSystemId, global::PlayerData.Instance.userData.id, configurationString,
				actionDelegate, persistenceDelegate, dataAccess);
		}

		protected override PromoActionDelegate CreateNewActionDelegateInstance()
		{
			return new global::SoccerPromoActionDelegate(promoSystemId);
		}

		protected override PromoPersistenceDelegate CreateNewPersistenceDelegateInstance()
		{
			return new global::SoccerPromoPersistenceDelegate(promoSystemId);
		}

		protected override PlayerDataAccess CreateNewDataAccessInstance()
		{
			return new global::SoccerPromoDataAccessDelegate();
		}

		protected override PromoBundlesInstantiation CreateNewBundlesInstantiation()
		{
			// Pom promos get the Pom-specific instantiation, which is also registered with the
			// SoccerPromotions singleton; every other id gets the Promotions variant.
			if (global::SoccerPom.IsPomPromo(promoSystemId))
			{
				global::SoccerPromoBundlesInstantiation_Pom instantiation = new global::SoccerPromoBundlesInstantiation_Pom(promoSystemId);
				global::SoccerPromotions.Instance.SetPomBundlesInstantiation(instantiation);

				return instantiation;
			}

			return new global::SoccerPromoBundlesInstantiation_Promotions(promoSystemId);
		}
	}
}
