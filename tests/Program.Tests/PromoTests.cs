using Host;
using UnityEngine;
using Xunit;

// Job 18: the promotions, from the promo system's data to the shop's carousel and a promo's action in the store.
public class PromoTests
{
    public PromoTests() { FreshStart.Reset(); }

    [Fact]
    public void Promo_of_the_session_shows_in_the_shop_carousel_and_its_action_reaches_the_store_unpaid()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            Steps.Do("UIMainPage.Signal_OnCustomizeRelease");
            Steps.Do("frames:60");
            Assert.Equal("page HubPage, popup ShopScrollerPage", Steps.Do("UIHubPage.Signal_OnShopRelease"));
            var offers = Object.FindObjectOfType<UIShopOfferSection>();
            Assert.True(offers.transform.Find("promoGo/starter_pack").gameObject.activeInHierarchy);
            ulong cash = PlayerData.Instance.userData.hardCurrency;

            Steps.Do("UIShopOfferSection.Signal_OnPurchaseButtonRelease");
            Assert.False(SoccerInApps.Instance.PurchaseIsInProgress);
            Assert.Equal(cash, PlayerData.Instance.userData.hardCurrency);
            Assert.Contains("starter_pack", SoccerPromotions.Instance.GetAllActivePromoIds());
        }
    }
}
