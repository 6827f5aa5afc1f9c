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

    // Free kicks against the bot, shot by swipes at goal, to the end the rules give; the pot reaches the winner's wallet.
    [Fact]
    public void A_free_kick_match_against_the_bot_is_played_to_the_reward_page_and_back()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            Assert.Equal("page TiersPage, popup none", Steps.Do("UIMainPage.PlayMultiplayerFreeKicks"));
            ulong coins = PlayerData.Instance.userData.softCurrency;
            Steps.Do("UITierItem.Signal_OnPressed");
            for (int frame = 0; frame < 4000 && UIManager.Instance.ActivePageName != "IngamePage"; frame++) Boot.Frame();
            Assert.True(GameManager.BotEnabled);
            Assert.Equal(1, GameManager.Instance.CurrentTierId);
            string where = "";
            for (int shot = 0; shot < 22 && !where.StartsWith("page RewardPage"); shot++)
            {
                Steps.Do("swipe:960,150,960,600");
                where = Steps.Do("frames:300");
            }
            Assert.StartsWith("page RewardPage", where);
            TierData tier = GameManager.Instance.CurrentTierData;
            bool won = ServerConnection.Instance.CurrentEndGameStatus.GetGameWon();
            Assert.Equal(won, UIRoot.Instance.IngamePage.PlayerHits > UIRoot.Instance.IngamePage.OpponentHits);
            ulong expected = coins - (ulong)tier.entryFee + (won ? (ulong)tier.GetTierPrizeWithTaxes() : 0);
            for (int frame = 0; frame < 1000 && PlayerData.Instance.userData.softCurrency != expected; frame++) Boot.Frame();
            Assert.Equal(expected, PlayerData.Instance.userData.softCurrency);
            Assert.Equal("page MainPage, popup none", Steps.Do("UIRewardPage.Signal_OnContinueRelease"));
        }
    }

    // The shooting race against the bot: shots at the targets until its clock (TurnManager) ends the match.
    [Fact]
    public void A_shooting_race_against_the_bot_ends_by_its_clock()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            Steps.Do("UIMainPage.PlayMultiplayerShootingRace");
            Steps.Do("UITierItem.Signal_OnPressed");
            for (int frame = 0; frame < 4000 && UIManager.Instance.ActivePageName != "IngamePage"; frame++) Boot.Frame();
            Assert.Equal(GameManager.GameplayTypes.TargetRace, GameManager.Instance.CurrentGameplay);
            string where = "";
            for (int shot = 0; shot < 15 && !where.StartsWith("page RewardPage"); shot++)
            {
                Steps.Do("swipe:960,150,960,600");
                where = Steps.Do("frames:200");
            }
            Assert.StartsWith("page RewardPage", where);
            Assert.True(TurnManager.Instance.MatchDuration > 0 && TurnManager.Instance.TogheterTime <= 0f);
        }
    }

    // Practice: a tier of its own from the main page, shots alone, left through the quit confirmation.
    [Fact]
    public void Practice_is_played_alone_and_left_through_the_quit_confirmation()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            Assert.Equal("page TiersPage, popup none", Steps.Do("UIMainPage.PlayPracticeClick"));
            Assert.Equal("page IngamePage, popup none", Steps.Do("UITierItem.Signal_OnPressed"));
            Assert.Equal(GameManager.GameplayTypes.Practice, GameManager.Instance.CurrentGameplay);
            Assert.False(GameManager.BotEnabled);
            Steps.Do("swipe:960,150,960,600");
            Assert.Equal("page IngamePage, popup QuitConfirmPopup", Steps.Do("UIIngamePage.Signal_OnPauseRelease"));
            Assert.Equal("page MainPage, popup none", Steps.Do("UIQuitConfirmPopup.Signal_BtQuitRelease"));
        }
    }
}
