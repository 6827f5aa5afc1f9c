using Host;
using UnityEngine;
using Xunit;

// Job 18: the promotions, from the promo systems' data to the shop's carousel and POM section and a promo's action in the store.
public class PromoTests
{
    public PromoTests() { FreshStart.Reset(); }

    [Fact]
    public void Promos_of_the_session_show_in_the_shop_carousel_and_POM_section_and_their_actions_reach_the_store_unpaid()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            Steps.Do("UIStartPageMenu.Signal_OnTeamRelease");
            Steps.Do("frames:60");
            Assert.Equal("page HubPage, popup ShopScrollerPage", Steps.Do("UIHubPage.Signal_OnShopRelease"));
            var offers = Object.FindObjectOfType<UIShopOfferSection>();
            Assert.True(offers.transform.Find("promoGo/starter_pack").gameObject.activeInHierarchy);
            ulong cash = PlayerData.Instance.userData.hardCurrency;

            Assert.Equal(3, Object.FindObjectsOfType<UIPOMItem>().Length);

            foreach (string tap in new[] { "UIShopOfferSection.Signal_OnPurchaseButtonRelease", "UIPOMItem#2.Signal_OnBuyRelease" })
            {
                Steps.Do(tap);
                Assert.False(SoccerInApps.Instance.PurchaseIsInProgress);
            }
            Assert.Equal(cash, PlayerData.Instance.userData.hardCurrency);
            Assert.Equal(new[] { "starter_pack", "pom_gold" }, SoccerPromotions.Instance.GetAllActivePromoIds());
        }
    }
}
