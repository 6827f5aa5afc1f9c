using Host;
using UnityEngine;
using Xunit;

// Jobs 5, 6 and 8: the tutorials from a new guest's boot, the career's 3D map and its stages, the way back from a stage's reward.
public class CareerTests
{
    public CareerTests() { FreshStart.Reset(); }

    static void FramesUntil(System.Func<bool> done)
    {
        for (int frame = 0; frame < 600 && !done(); frame++) Boot.Frame();
    }

    [Fact]
    public void Career_page_shows_the_served_stages_and_a_stage_opens_its_tier_panel()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            Assert.Equal("page Career3DPage, popup none", Steps.Do("UIMainPage.PlayCareerClick"));
            Assert.True(GameManager.isInCareerMode);
            Assert.Equal(1, CareerManager.Instance.GetCurrentStageId());
            Assert.Equal(5, CareerManager.Instance.Health); // as the server's session state gives it

            Steps.Do("Career3DStageInstance.Signal_OnSelected");
            Assert.True(UIRoot.Instance.careerTierPanel.activeSelf);
            Assert.False(UICareer3DPage.canTap);
        }
    }

    // The first stage, the crossbar challenge, won by play: three swipes that hit the crossbar give its three stars; on the way
    // back from the reward page the career shows them and moves on to the next stage, as the server's answer has it.
    [Fact]
    public void A_stage_won_through_play_gives_its_stars_and_the_next_stage()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            Steps.Do("UIMainPage.PlayCareerClick");
            Steps.Do("Career3DStageInstance.Signal_OnSelected");
            Assert.Equal("page IngamePage, popup none", Steps.Do("UITierItem.Signal_OnPressed"));
            Assert.Equal(GameManager.GameplayTypes.MiniGame, GameManager.Instance.CurrentGameplay);
            foreach (string swipe in new[] { "swipe:960,150,960,1200", "swipe:960,150,960,1200", "swipe:960,150,960,1170" })
            {
                Steps.Do(swipe);
                Steps.Do("frames:300");
            }
            Assert.Equal(3, UIRoot.Instance.IngamePage.PlayerHits);
            FramesUntil(() => UIManager.Instance.ActivePageName == "RewardPage");
            Assert.Equal("page RewardPage, popup none", Steps.Where());

            Assert.Equal("page Career3DPage, popup none", Steps.Do("UIRewardPage.Signal_OnContinueRelease"));
            FramesUntil(() => UICareer3DPage.canTap);
            Assert.Equal(3, CareerManager.Instance.GetStageData(1).stars);
            Assert.Equal(3, CareerManager.Instance.GetPlayerStars());
            Assert.Equal(2, CareerManager.Instance.GetCurrentStageId());
            Assert.Equal(5, CareerManager.Instance.Health); // a won stage costs no life
        }
    }

    // The crossbar challenge lost: each shot under the crossbar takes a life; with none left and no star, the player gives up,
    // and the career is back with no star for the stage and a life less, as the server's answer has it.
    [Fact]
    public void A_crossbar_stage_without_lives_is_given_up_and_costs_a_life()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            Steps.Do("UIMainPage.PlayCareerClick");
            Steps.Do("Career3DStageInstance.Signal_OnSelected");
            Steps.Do("UITierItem.Signal_OnPressed");
            for (int shot = 0; shot < 3; shot++)
            {
                Steps.Do("swipe:960,150,960,600");
                Steps.Do("frames:300");
            }
            Assert.Equal(0, UIRoot.Instance.IngamePage.PlayerHits);
            Assert.True(UIRoot.Instance.continuePlayPanel.activeInHierarchy);

            Steps.Do("UIContinuePlayPanel.Signal_OnGiveUpRelease");
            FramesUntil(() => UIManager.Instance.ActivePageName == "RewardPage");
            Assert.False(ServerConnection.Instance.CurrentEndGameStatus.GetGameWon());
            Assert.Equal("page Career3DPage, popup none", Steps.Do("UIRewardPage.Signal_OnContinueRelease"));
            FramesUntil(() => UICareer3DPage.canTap);
            Assert.Equal(0, CareerManager.Instance.GetPlayerStars());
            Assert.Equal(1, CareerManager.Instance.GetCurrentStageId());
            Assert.Equal(4, CareerManager.Instance.Health);
        }
    }

    [Fact]
    public void A_new_guest_starts_the_tutorial_and_once_it_is_done_the_same_guest_starts_at_the_main_page()
    {
        using (var server = new GameServerProcess(Boot.RepoRoot(), tutorial: true))
        {
            using (var boot = new Boot(server))
            {
                Assert.Null(boot.Failure);
                TutorialManager tutorials = Manager<TutorialManager>.Get();
                FramesUntil(() => tutorials.IsInTutorial());
                Assert.True(tutorials.IsInState(typeof(ShootingRaceTutorial)));
                Assert.Equal(0, tutorials.GetTutorialStep()); // its first step: the tutorial's in-game page and stage

                tutorials.EndTutorials(); // as the last state's exit does: the server keeps it from TUTORIAL_SHOWN
                Assert.False(tutorials.IsInTutorial());
                for (int i = 0; i < 20; i++) Boot.Frame();
            }
            FreshStart.Reset();
            AssetBundleDownloadsManager.ResumeAssetBundles(); // the tutorial paused them: a new start has them running
            using (var again = new Boot(server))
            {
                Assert.Null(again.Failure);
                TutorialManager tutorials = Manager<TutorialManager>.Get();
                FramesUntil(() => tutorials.GetStateDone(typeof(OpenTimedBagsTutorial))); // the session's completed states
                Assert.True(tutorials.GetStateDone(typeof(ShootingRaceTutorial)));
                Assert.False(tutorials.IsInTutorial());
                Assert.Equal("page MainPage, popup none", Steps.Where());
            }
        }
    }
}
