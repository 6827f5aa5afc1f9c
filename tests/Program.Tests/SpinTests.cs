using UnityEngine;
using Host;
using Xunit;

// Spin and win (job 15), through the host's scenes from the booted main page, against the server stand-in.
public class SpinTests
{
    public SpinTests() { FreshStart.Reset(); }

    [Fact]
    public void Free_spin_from_the_minigames_panel_reaches_the_wallet_is_collected_and_the_gold_wheel_after_it_is_bought_in_the_store_unpaid()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            Steps.Do("UIMinigamesPanel.Signal_OnSpinAndWinRelease");
            Assert.True(UIRoot.Instance.wheelPanel.activeSelf);
            Steps.Do("frames:60");
            ulong coins = PlayerData.Instance.userData.softCurrency, cash = PlayerData.Instance.userData.hardCurrency;
            Assert.True(GameManager.FreeSpinAvailable);

            Steps.Do("UIWheelPanel.Signal_OnSpinRelease");
            Assert.True(PlayerData.Instance.userData.softCurrency > coins || PlayerData.Instance.userData.hardCurrency > cash);
            Assert.False(GameManager.FreeSpinAvailable);
            Assert.True(ServerConnection.Instance.FreeSpinSecsUntilNext > 0);

            // The wheel turns at least 4 s, slows down on the prize and shows it; collected, the prize panel goes.
            var wheel = UIRoot.Instance.wheelPanel.GetComponent<UIWheelPanel>();
            Steps.Do("frames:600");
            Assert.True(wheel.prizeFeedbackGo.activeSelf);
            Steps.Do("UIWheelPanel.Signal_OnCollectPrizeRelease");
            Steps.Do("frames:600");
            Assert.False(wheel.prizeFeedbackGo.activeSelf);

            // The panel turns to the gold wheel, whose spin is bought in the store: unpaid, no spin and nothing given.
            Assert.True(wheel.btSpin.interactable);
            Assert.False(wheel.btSpinFree.interactable);
            coins = PlayerData.Instance.userData.softCurrency;
            cash = PlayerData.Instance.userData.hardCurrency;
            Steps.Do("UIWheelPanel.Signal_OnSpinRelease");
            Assert.False(SoccerInApps.Instance.PurchaseIsInProgress);
            Assert.Equal(coins, PlayerData.Instance.userData.softCurrency);
            Assert.Equal(cash, PlayerData.Instance.userData.hardCurrency);
        }
    }
}
