using Host;
using UnityEngine;
using Xunit;

// Job 1: the start, through the first scene's real classes, against the server stand-in.
public class BootTests
{
    public BootTests() { HeadlessLoop.Reset(); }

    [Fact]
    public void Start_boots_through_configuration_and_guest_login_to_the_main_page()
    {
        Assert.Null(Boot.Run());
        Assert.Equal(UIPreloader.DEFAULT_PAGE, UIManager.Instance.ActivePageName);
        Assert.False(string.IsNullOrEmpty(PlayerData.Instance.userData.id));
    }
}
