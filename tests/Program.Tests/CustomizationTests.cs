using Host;
using UnityEngine;
using Xunit;

// Jobs 12, 10 and 18 from the hub and the shop: a kit and a ball equipped and kept by the server, the shop's ball deal, its promotions.
public class CustomizationTests
{
    public CustomizationTests() { FreshStart.Reset(); }

    static soccer.PlayerCustomizationDataManager Customization => Manager<soccer.PlayerCustomizationDataManager>.Get();

    [Fact]
    public void A_kit_equipped_on_the_customize_page_comes_back_on_the_next_start()
    {
        using (var server = new GameServerProcess(Boot.RepoRoot()))
        {
            int striker = (int)UICustomizePage.SlotEnum.striker, kit;
            using (var boot = new Boot(server))
            {
                Assert.Null(boot.Failure);
                Steps.Do("UIStartPageMenu.Signal_OnTeamRelease");
                Steps.Do("frames:60");
                Assert.Equal("page CustomizePage, popup none", Steps.Do("UIHubPage.Signal_OnKitsRelease"));
                UICustomizationItemData item = System.Array.Find(UIRoot.Instance.CustomizePage.GetComponentsInChildren<UICustomizationItemData>(),
                    shown => !Customization.IsEquipped(striker, shown.GetCustomizationItemData().id));
                kit = item.GetCustomizationItemData().id;
                Steps.Do("UICustomizationItemData#" + (item.transform.GetSiblingIndex() + 1) + ".Signal_OnPressed");
                Assert.True(Customization.IsEquipped(striker, kit));
                Assert.Equal("page MainPage, popup none", Steps.Do("UICustomizePage.Signal_OnBackRelease")); // where the hub was entered from
                for (int i = 0; i < 20; i++) Boot.Frame();
            }
            FreshStart.Reset();
            using (var again = new Boot(server))
            {
                Assert.Null(again.Failure);
                Assert.Equal(new[] { kit }, Manager<soccer.PlayerCustomizationDataHolder>.Get().GetDataList(striker));
                Assert.True(Customization.IsEquipped(striker, kit));
            }
        }
    }
    [Fact]
    public void A_ball_equipped_on_the_balls_panel_is_saved_to_the_server()
    {
        using (var server = new GameServerProcess(Boot.RepoRoot()))
        {
            int ball;
            using (var boot = new Boot(server))
            {
                Assert.Null(boot.Failure);
                Steps.Do("UIStartPageMenu.Signal_OnTeamRelease");
                Steps.Do("frames:60");
                Steps.Do("UIHubPage.Signal_OnBallsRelease");
                Steps.Do("frames:60");
                Assert.True(UIRoot.Instance.ballsPanel.activeSelf);
                UIBallItem[] shown = System.Array.FindAll(UIRoot.Instance.ballsPanel.GetComponentsInChildren<UIBallItem>(), item => item.ballObj != null);
                int other = System.Array.FindIndex(shown, item => item.ballObj != BallsManager.Get().CurrentBall);
                ball = shown[other].ballObj.ID;
                Steps.Do("UIBallItem#" + (other + 1) + ".Signal_OnEquipRelease");
                Assert.Equal(ball, BallsManager.Get().CurrentBall.ID);
                for (int i = 0; i < 20; i++) Boot.Frame();
            }
            FreshStart.Reset();
            using (var again = new Boot(server))
            {
                Assert.Null(again.Failure);
                Assert.Equal(ball, BallsManager.Get().CurrentBall.ID);
            }
        }
    }
}
