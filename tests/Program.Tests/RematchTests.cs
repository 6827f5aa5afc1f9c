using Host;
using soccer;
using UnityEngine;
using Xunit;

// The reward page's rematch: with the bot, and with another player over the server stand-in (a plain second client), asked and
// accepted, asked and declined.
public class RematchTests
{
    public RematchTests() { FreshStart.Reset(); }

    // The game and the other player paired in the served free-kick tier; the game quits the match: its reward page.
    static void PlayAndQuit(OnlineTests.Player opponent)
    {
        Steps.Do("UIStartPageMenu.Signal_OnPlayFreeKicksRelease");
        opponent.Send(new req { type = req.type_enum.ENTER_GAME_QUEUE, enter_game_queue_request_data = new enter_game_queue_request { tier_id = 5, game_type = enter_game_queue_request.game_type_enum.MULTIPLAYER } });
        opponent.Next(req.type_enum.ENTER_GAME_QUEUE_RESPONSE);
        Steps.Do("UITierItem.Signal_OnPressed");
        opponent.Next(req.type_enum.GAME_STARTING);
        opponent.Send(new req { type = req.type_enum.start_game });
        Steps.Do("until:UIIngamePage");
        Steps.Do("UIIngamePage.Signal_OnPauseRelease");
        Assert.Equal("page RewardPage, popup none", Steps.Do("UIQuitConfirmPopup.Signal_BtQuitRelease"));
        opponent.Next(req.type_enum.GAME_ENDED);
    }

    // The bot accepts: the game server starts a new bot match in the same tier, against the same bot, its fee taken again.
    [Fact]
    public void A_rematch_with_the_bot_is_a_new_bot_match_against_it_in_the_same_tier()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            Steps.Do("UIStartPageMenu.Signal_OnPlayFreeKicksRelease");
            Steps.Do("UITierItem.Signal_OnPressed");
            Steps.Do("until:UIIngamePage");
            string bot = TurnManager.Instance.OpponentId;
            Steps.Do("frames:200");
            Steps.Do("UIIngamePage.Signal_OnPauseRelease");
            Steps.Do("UIQuitConfirmPopup.Signal_BtQuitRelease");
            Steps.Do("until:UIRewardPage");
            ulong coins = PlayerData.Instance.userData.softCurrency;
            Steps.Do("UIRewardPage.Signal_OnRematchRelease");
            Assert.Equal("page MatchMakingPage, popup none", Steps.Do("until:UIMatchMakingPage"));
            Assert.True(UIMatchMakingPage.isRematching);
            Assert.Equal("page IngamePage, popup none", Steps.Do("until:UIIngamePage"));
            Assert.True(GameManager.BotEnabled);
            Assert.Equal(bot, TurnManager.Instance.OpponentId);
            Assert.Equal(5, GameManager.Instance.CurrentTierId);
            Assert.Equal(coins - (ulong)GameManager.Instance.CurrentTierData.entryFee, PlayerData.Instance.userData.softCurrency);
        }
    }

    // The other player asks first: the game's reward page shows its ask; the game's rematch button accepts, and the server
    // starts the rematch between them in the same tier (GAME_STARTING to both): the game's rematch MatchMakingPage.
    [Fact]
    public void A_rematch_asked_by_the_opponent_and_accepted_starts_between_them()
    {
        using (var server = new GameServerProcess(Boot.RepoRoot()))
        using (var boot = new Boot(server))
        using (var opponent = new OnlineTests.Player(server.Port))
        {
            Assert.Null(boot.Failure);
            PlayAndQuit(opponent);
            string me = PlayerData.Instance.userData.id;
            opponent.Send(new req { type = req.type_enum.ENTER_GAME_QUEUE, enter_game_queue_request_data = new enter_game_queue_request { tier_id = 5, opponent_id = me, is_rematch = true, game_type = enter_game_queue_request.game_type_enum.MULTIPLAYER } });
            OnlineTests.Frames(() => UIRoot.Instance.RewardPage.rematchRequestedGo.activeSelf);
            Steps.Do("UIRewardPage.Signal_OnRematchRelease");
            game_starting starting = opponent.Next(req.type_enum.GAME_STARTING).game_starting_data;
            Assert.Equal(me, starting.opponent_id);
            Assert.Equal(5, starting.game_metadata.tier_id);
            Assert.Equal("page MatchMakingPage, popup none", Steps.Do("until:UIMatchMakingPage"));
            Assert.True(UIMatchMakingPage.isRematching);
            Assert.Equal(opponent.UserId, TurnManager.Instance.OpponentId);
        }
    }

    // The game asks: the server passes the ask on (MATCH_REQUEST, is_rematch); the other leaves its reward page (its decline names
    // no one): the game hears it refused, its notice shown, and goes on to the main page.
    [Fact]
    public void A_rematch_asked_and_declined_shows_the_refused_notice()
    {
        using (var server = new GameServerProcess(Boot.RepoRoot()))
        using (var boot = new Boot(server))
        using (var opponent = new OnlineTests.Player(server.Port))
        {
            Assert.Null(boot.Failure);
            PlayAndQuit(opponent);
            Steps.Do("UIRewardPage.Signal_OnRematchRelease");
            match_request ask = opponent.Next(req.type_enum.MATCH_REQUEST).match_request_data;
            Assert.True(ask.is_rematch);
            Assert.Equal(PlayerData.Instance.userData.id, ask.opponent_id);
            Assert.Equal(5, ask.tier_id);
            opponent.Send(new req { type = req.type_enum.DECLINE_MATCH_REQUEST, decline_match_request_data = new decline_match_request() });
            OnlineTests.Frames(() => UIRoot.Instance.RewardPage.rematchRefusedGo.activeSelf);
            Assert.False(UIRoot.Instance.RewardPage.btRematch.interactable);
            Assert.Equal("page MainPage, popup none", Steps.Do("UIRewardPage.Signal_OnContinueRelease"));
        }
    }
}
