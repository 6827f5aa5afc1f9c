using Host;
using soccer;
using UnityEngine;
using Xunit;

// The cup event's matches (job 17) through the host's scenes and the server stand-in.
public class EventTests
{
    public EventTests() { FreshStart.Reset(); }

    // An event match from the cup's progress page, on the event's tier only, against a second player who quits once it has
    // started: won by forfeit, the server moves the event a stage on (the queue's stage), pays the match's and that stage's
    // prizes, and the reward page's continue goes back to the progress page, whose panel shows the stage passed; a lost one
    // costs a life.
    [Fact]
    public void A_cup_event_match_won_moves_the_event_a_stage_on()
    {
        using (var server = new GameServerProcess(Boot.RepoRoot()))
        using (var boot = new Boot(server))
        using (var opponent = new OnlineTests.Player(server.Port))
        {
            Assert.Null(boot.Failure);
            Steps.Do("UISpecialEventBadge.Signal_OnEventTap");
            Assert.Equal("page SpecialEventProgressPage, popup none", Steps.Do("UISpecialEventEnterPopup.Signal_OnEnterRelease"));
            var events = Object.FindObjectOfType(typeof(UIRoot).Assembly.GetType("SpecialEventsManager")); // internal to the game
            var cupEvent = (ActiveEventState)events.GetType().GetMethod("GetActiveEvent").Invoke(events, new object[] { false });
            Assert.Equal("page TiersPage, popup none", Steps.Do("UISpecialEventProgressPage.Signal_OnPlayRelease"));
            Assert.Single(Object.FindObjectsOfType<UITierItem>()); // the event's tier, of the two free-kick tiers

            opponent.Send(new req { type = req.type_enum.ENTER_GAME_QUEUE, enter_game_queue_request_data = new enter_game_queue_request { tier_id = 5, game_type = enter_game_queue_request.game_type_enum.MULTIPLAYER } });
            opponent.Next(req.type_enum.ENTER_GAME_QUEUE_RESPONSE);
            Assert.Equal("page MatchMakingPage, popup none", Steps.Do("UITierItem.Signal_OnPressed"));
            Assert.True(GameManager.isInSpecialEventMode);
            Assert.Equal(cupEvent.allowedTierIds[0], GameManager.Instance.CurrentTierId);
            Assert.True(UIRoot.Instance.MatchMakingPage.specialProgressPanel.gameObject.activeSelf);
            opponent.Next(req.type_enum.GAME_STARTING);
            opponent.Send(new req { type = req.type_enum.start_game });
            for (int frame = 0; frame < 3000 && UIManager.Instance.ActivePageName != "IngamePage"; frame++) Boot.Frame();
            ulong coins = PlayerData.Instance.userData.softCurrency;
            opponent.Send(new req { type = req.type_enum.REQ_QUIT_MATCH });
            Steps.Do("until:UIFeedbackMessage");
            Assert.Equal("page RewardPage, popup none", Steps.Do("UIFeedbackMessage.Signal_OnCloseRelease"));
            Assert.True(ServerConnection.Instance.CurrentEndGameStatus.GetGameWon()); // the forfeit's result, won
            Assert.Equal("page SpecialEventProgressPage, popup none", Steps.Do("UIRewardPage.Signal_OnContinueRelease"));

            Assert.Equal(cupEvent.thisEvent.stages[1].stageId, cupEvent.currentProgress.currentStageId);
            Assert.Equal(3u, cupEvent.currentProgress.lifesRemaining);
            ulong prize = (ulong)GameManager.Instance.CurrentTierData.GetTierPrizeWithTaxes(); // the match's, as any winner's
            Assert.Equal(coins + prize + 100, PlayerData.Instance.userData.softCurrency); // and the second stage's prize (cupEventsLoopPrizes)
            var panel = Object.FindObjectOfType<UISpecialEventProgressPage>().specialEventProgressPanel;
            Assert.True(panel.stageMarks[0].active.gameObject.activeSelf);
            Assert.False(panel.stageMarks[1].active.gameObject.activeSelf);

            // The next one, against the bot (no one else queued), quit: lost, a life less (BOT_MATCH_END's stage), not the career's.
            Steps.Do("UISpecialEventProgressPage.Signal_OnPlayRelease");
            Steps.Do("UITierItem.Signal_OnPressed");
            for (int frame = 0; frame < 3000 && UIManager.Instance.ActivePageName != "IngamePage"; frame++) Boot.Frame();
            Steps.Do("UIIngamePage.Signal_OnPauseRelease");
            Steps.Do("UIQuitConfirmPopup.Signal_BtQuitRelease");
            Steps.Do("until:UIRewardPage");
            Assert.Equal("page SpecialEventProgressPage, popup none", Steps.Do("UIRewardPage.Signal_OnContinueRelease"));
            Assert.Equal(cupEvent.thisEvent.stages[1].stageId, cupEvent.currentProgress.currentStageId);
            Assert.Equal(2u, cupEvent.currentProgress.lifesRemaining);
            Assert.False(panel.lifeMarks[2].active.gameObject.activeSelf);
            Assert.Equal(5, CareerManager.Instance.Health);
        }
    }
}
