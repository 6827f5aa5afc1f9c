using Host;
using UnityEngine;
using Xunit;

// Job 1: the start, through the host's scenes, against the server stand-in; then a player's first taps.
public class BootTests
{
    public BootTests() { FreshStart.Reset(); }

    [Fact]
    public void Start_boots_through_configuration_and_guest_login_to_the_main_page_and_a_play_button_shows_the_tiers_whose_footer_goes_home()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            Assert.Equal(UIPreloader.DEFAULT_PAGE, UIManager.Instance.ActivePageName);
            Assert.False(string.IsNullOrEmpty(PlayerData.Instance.userData.id));
            Assert.NotNull(Manager<Soccer.GameplayManager>.Get()); // the stage the boot loads

            Assert.Equal("page TiersPage, popup none", Steps.Do("UIStartPageMenu.Signal_OnPlayFreeKicksRelease"));
            Assert.Equal(GameManager.GameplayTypes.Penaltykick, GameManager.Instance.GameplayTypeForOffgame);
            Assert.Throws<StepFailed>(() => Steps.Do("UICareer3DPage#9.Signal_OnBackRelease"));
            Assert.Equal("page MainPage, popup none", Steps.Do("FooterBar.Signal_OnHomeButtonRelease")); // the footer, on its first page
        }
    }
}
