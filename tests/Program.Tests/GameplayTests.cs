using Host;
using UnityEngine;
using Xunit;

// The match jobs from the booted main page, through the host's scenes and the server stand-in.
public class GameplayTests : System.IDisposable
{
    public GameplayTests()
    {
        HeadlessLoop.Reset();
    }

    // A bot match left unfinished keeps the game's requests away from the server: back as a fresh start has it.
    public void Dispose()
    {
        GameManager.BotEnabled = false;
        UIRoot.lastInputTime = -1; // the last tap's time, from a clock that starts again with the next game
    }

    [Fact]
    public void A_free_kick_tier_left_alone_in_the_queue_gets_a_bot_match_of_that_tier()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            Assert.Equal("page TiersPage, popup none", Steps.Do("UIMainPage.PlayMultiplayerFreeKicks"));
            Assert.StartsWith("page MatchMakingPage", Steps.Do("UITierItem.Signal_OnPressed"));
            for (int frame = 0; frame < 2000 && !GameManager.BotEnabled; frame++) Boot.Frame();
            Assert.True(GameManager.BotEnabled);
            Assert.Equal(1, GameManager.Instance.CurrentTierId);
            Assert.Equal(ClientState.Playing, ServerConnection.Instance.CurrentState);
            ServerConnection.Instance.RemovePendingMatch(ServerConnection.PendingMatch.Bot); // not left for the next start to settle
        }
    }
}
