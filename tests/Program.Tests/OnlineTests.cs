using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Host;
using ProtoBuf;
using soccer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The online jobs through the booted game and the server stand-in: the game's guest session and a second player on a plain TLS client.
public class OnlineTests
{
    public OnlineTests() { FreshStart.Reset(); }

    internal static void Frames(Func<bool> done, int limit = 600)
    {
        bool reached = done();
        for (int frame = 0; frame < limit && !reached; frame++)
        {
            HeadlessLoop.Frame();
            Thread.Sleep(10);
            reached = done();
        }
        Assert.True(reached);
    }

    // A second player: a guest session of its own, requests sent and answers read in the game's envelope protocol.
    internal sealed class Player : IDisposable
    {
        readonly TcpClient client;
        readonly SslStream stream;
        readonly BlockingCollection<req> received = new BlockingCollection<req>();
        public readonly string UserId;

        public Player(int port)
        {
            client = new TcpClient("127.0.0.1", port);
            stream = new SslStream(client.GetStream(), false);
            stream.AuthenticateAsClient("127.0.0.1");
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var env = (envelope)basketballDTO.DeserializeWithLengthPrefix(stream, null, typeof(envelope), PrefixStyle.Fixed32BigEndian, 0);
                        if (env == null) break;
                        received.Add(env.compression_type == envelope.compression_type_enum.NONE ? env.uncompressed_data
                            : (req)basketballDTO.Deserialize(new MemoryStream(Ionic.Zlib.ZlibStream.UncompressBuffer(env.compressed_data)), null, typeof(req)));
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            Send(new req { type = req.type_enum.CREATE_SESSION, create_session_data = new create_session { realm = create_session.realm_enum.deviceid, openuid = Guid.NewGuid().ToString(), client_version = ServerConnection.CLIENT_VERSION } });
            UserId = Next(req.type_enum.SESSION_STATE_RESPONSE).session_state_data.user_id;
        }

        public void Send(req request)
        {
            basketballDTO.SerializeWithLengthPrefix(stream, new envelope { compression_type = envelope.compression_type_enum.NONE, uncompressed_data = request }, typeof(envelope), PrefixStyle.Fixed32BigEndian, 0);
            stream.Flush();
        }

        public req Next(req.type_enum type)
        {
            req request;
            while (received.TryTake(out request, 10000))
                if (request.type == type) return request;
            throw new TimeoutException("no " + type);
        }

        // The next answer of these types if it has come, for waiting on the frame loop.
        public req Poll(params req.type_enum[] types)
        {
            req request;
            while (received.TryTake(out request))
                if (Array.IndexOf(types, request.type) >= 0) return request;
            return null;
        }

        public void Dispose()
        {
            client.Close();
        }
    }

    // The served free-kick tier.
    static TierData Tier()
    {
        return ConfigurationManager.Instance.tiersData[5];
    }

    // A turn nobody shoots: the other player's time runs out (END_TURN TIMEOUT); the game, its keeper, hears the miss and
    // ends its turn too, and the next turn starts with the roles swapped. The game's shot then ends its turn on the keeper's
    // answer (its dive, here none), not on its own clock. Then the game quits: the other wins by forfeit, the game has lost,
    // its match ended as any other (its result page).
    [Fact]
    public void OnlineTurnWithoutAShotTimesOutTheNextShotEndsOnTheKeepersAnswerAndAQuitterLoses()
    {
        using (var server = new GameServerProcess(Boot.RepoRoot()))
        using (var boot = new Boot(server))
        using (var opponent = new Player(server.Port))
        {
            Assert.Null(boot.Failure);
            Steps.Do("UIStartPageMenu.Signal_OnPlayFreeKicksRelease");
            opponent.Send(new req { type = req.type_enum.ENTER_GAME_QUEUE, enter_game_queue_request_data = new enter_game_queue_request { tier_id = Tier().id, game_type = enter_game_queue_request.game_type_enum.MULTIPLAYER } });
            opponent.Next(req.type_enum.ENTER_GAME_QUEUE_RESPONSE);
            Steps.Do("UITierItem.Signal_OnPressed");
            opponent.Next(req.type_enum.GAME_STARTING);
            Frames(() => UIMatchMakingPage.StageToLoad != "" && StageGraphicManager.Instance.IsLoaded, 3000);
            opponent.Send(new req { type = req.type_enum.start_game });
            Frames(() => ServerConnection.Instance.IsMultiplayerMatchPlaying() && !ServerConnection.Instance.TurnEnded, 3000);
            Assert.Equal(GameManager.AttackerDefenderRoleType.Defender, GameManager.Instance.PlayerAttackerDefenderRole);

            opponent.Send(new req { type = req.type_enum.END_TURN, turn_end_data = new turn_end { type = turn_end.turn_end_type.TIMEOUT } });
            Frames(() => ServerConnection.Instance.TurnEnded, 3000);
            opponent.Next(req.type_enum.TURN_START);
            Frames(() => GameManager.Instance.PlayerAttackerDefenderRole == GameManager.AttackerDefenderRoleType.Attacker && !ServerConnection.Instance.TurnEnded && !UIRoot.Instance.IngamePage.IsCountdownActive(), 3000);

            Steps.Do("swipe:960,150,960,600");
            Frames(() => opponent.Poll(req.type_enum.SHOT_TAKEN) != null, 3000);
            opponent.Send(new req { type = req.type_enum.GOALKEEPER_OUTCOME, goalkeeper_outcome_data = new goalkeeper_outcome { animation_id = -1, timestamp = float.MaxValue } });
            opponent.Send(new req { type = req.type_enum.END_TURN, turn_end_data = new turn_end { type = turn_end.turn_end_type.NO_SCORE } });
            Frames(() => ServerConnection.Instance.TurnEnded, 3000);
            Assert.False(ServerConnection.Instance.isTimeoutExpired);
            Assert.Equal(shot_outcome.type_enum.SHOT_RESOLVED, opponent.Next(req.type_enum.SHOT_OUTCOME).shot_outcome_data.type);
            opponent.Next(req.type_enum.TURN_START);

            Steps.Do("UIIngamePage.Signal_OnPauseRelease");
            Assert.Equal("page RewardPage, popup none", Steps.Do("UIQuitConfirmPopup.Signal_BtQuitRelease"));
            Assert.Equal(game_ended.type_enum.FORFAIT, opponent.Next(req.type_enum.GAME_ENDED).game_ended_data.type);
            Assert.False(ServerConnection.Instance.CurrentEndGameStatus.GetGameWon());
        }
    }

    // An online shooting race (the served tier 1) between the game and a second player: the server places its targets on both
    // games at its start (UPDATE_STATE), which the game shows; the game's hit on one counts on its page and reaches the other as
    // its opponent's points, the hit one replaced on both; the other's hit (its SHOT_OUTCOME) counts on the game's page.
    [Fact]
    public void OnlineShootingRaceShowsTheServersTargetsAndCountsEachPlayersHitsOnBothPages()
    {
        using (var server = new GameServerProcess(Boot.RepoRoot()))
        using (var boot = new Boot(server))
        using (var opponent = new Player(server.Port))
        {
            Assert.Null(boot.Failure);
            Steps.Do("UIStartPageMenu.Signal_OnPlayShootingRaceRelease");
            opponent.Send(new req { type = req.type_enum.ENTER_GAME_QUEUE, enter_game_queue_request_data = new enter_game_queue_request { tier_id = 1, game_type = enter_game_queue_request.game_type_enum.MULTIPLAYER } });
            opponent.Next(req.type_enum.ENTER_GAME_QUEUE_RESPONSE);
            Steps.Do("UITierItem.Signal_OnPressed");
            opponent.Next(req.type_enum.GAME_STARTING);
            Frames(() => UIMatchMakingPage.StageToLoad != "" && StageGraphicManager.Instance.IsLoaded, 3000);
            opponent.Send(new req { type = req.type_enum.start_game });
            req sent = null;
            Frames(() => (sent = opponent.Poll(req.type_enum.UPDATE_STATE)) != null, 3000);
            var targets = sent.update_state_data;
            var state = Manager<Soccer.GameplayManager>.Get().GetStateData();
            UIIngamePage page = UIRoot.Instance.IngamePage;
            Frames(() => UIManager.Instance.ActivePageName == "IngamePage" && !page.IsCountdownActive() && state.playerInputs.inputsEnabled, 3000);
            Assert.Equal(GameManager.GameplayTypes.TargetRace, GameManager.Instance.CurrentGameplay);
            Func<System.Collections.Generic.IEnumerable<int>, string> ids = list => string.Join(",", System.Linq.Enumerable.OrderBy(list, id => id));
            Func<string> shown = () => ids(state.targetsManager.GetActiveTargets().ConvertAll(t => t.uniqueId));
            Assert.Equal(ids(targets.ConvertAll(t => t.id)), shown());

            for (int shot = 0; shot < 8 && page.PlayerHits == 0; shot++) // shots at a bullseye till one hits
            {
                Frames(() => state.playerInputs.inputsEnabled && !state.ballPhysics.physicsEnabled, 600);
                Vector3 aim = state.targetsManager.GetActiveTargets().Find(t => t is Soccer.Targets.Bullseye).transform.position;
                GameplayTests.SwipeAt(state, aim, 0.3f + aim.y);
                Frames(() => !state.ballPhysics.physicsEnabled, 900);
            }
            Assert.Equal(1, page.PlayerHits);
            Frames(() => (sent = opponent.Poll(req.type_enum.SHOT_OUTCOME)) != null);
            shot_outcome heard = sent.shot_outcome_data;
            Assert.Equal(1, heard.total_points);
            Frames(() => (sent = opponent.Poll(req.type_enum.UPDATE_STATE)) != null);
            var next = sent.update_state_data;
            Assert.Equal(targets.Count, next.Count);
            Assert.DoesNotContain(next, t => t.id == heard.target_id);
            Frames(() => shown() == ids(next.ConvertAll(t => t.id)));

            opponent.Send(new req { type = req.type_enum.SHOT_OUTCOME, shot_outcome_data = new shot_outcome { type = shot_outcome.type_enum.SHOT_RESOLVED, scoring_player_id = opponent.UserId, target_id = next[0].id } });
            Frames(() => page.OpponentHits == 1);
            Assert.Equal("1", page.tfOpponentHits.text);
            Assert.Equal(1, page.PlayerHits);
        }
    }

    // The server lost mid-session (the host's server:stop): a request (a timed bag's unlock) meets the network error. Its retry,
    // the server still gone, meets it again on the login page (a connection that fails, as at a start that can't reach its
    // server); with the server back the retry logs in again. Lost once more (a tier's request): its practice offline leaves the
    // main page offline, whose shooting race button reads "practice" and starts the practice tier, played alone, quit to the main page.
    [Fact]
    public void LostServerShowsTheNetworkErrorWhoseRetryReconnectsAndWhosePracticeOfflinePlaysAlone()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            foreach (string step in new[] { "server:stop", "frames:600", "UITimedBagItem.Signal_OnBagRelease" })
                Steps.Do(step);
            Assert.Equal("page MainPage, popup none, network error", Steps.Do("UIInfoTimedBagsPanel.Signal_OnUnlockRelease"));
            Assert.Equal("page LoginPage, popup none, network error", Steps.Do("UINetworkError.Signal_OnRetryRelease"));
            Steps.Do("server:start");
            Steps.Do("UINetworkError.Signal_OnRetryRelease");
            Assert.Equal("page MainPage, popup none", Steps.Do("frames:300"));
            Assert.True(ServerConnection.Instance.IsConnected());

            foreach (string step in new[] { "server:stop", "frames:600", "UIStartPageMenu.Signal_OnPlayFreeKicksRelease" })
                Steps.Do(step);
            Assert.Equal("page MatchMakingPage, popup none, network error", Steps.Do("UITierItem.Signal_OnPressed"));
            Assert.Equal("page MainPage, popup none", Steps.Do("UINetworkError.Signal_OnPracticeOfflineRelease"));
            Assert.True(PlayerData.Instance.loginData.offlineMode);
            Assert.Equal(LocalizationManager.Instance.GetLocaleString("menu_practice"), UnityEngine.Object.FindObjectOfType<UIStartPageMenu>().btShootingRace.GetComponentInChildren<Text>().text);
            Steps.Do("UIStartPageMenu.Signal_OnPlayShootingRaceRelease");
            Assert.Equal("page IngamePage, popup none", Steps.Do("UITierItem.Signal_OnPressed"));
            Assert.Equal(GameManager.GameplayTypes.Practice, GameManager.Instance.CurrentGameplay);
            Steps.Do("UIIngamePage.Signal_OnPauseRelease");
            Assert.Equal("page MainPage, popup none", Steps.Do("UIQuitConfirmPopup.Signal_BtQuitRelease"));
        }
    }

    // Matchmaking's back leaves the tier's queue: another player entering that tier is not paired with the one who left and gets
    // its own bot match once alone for a while; the one who left gets none, nor pays its fee (its next start's wallet as before).
    [Fact]
    public void AQueueLeftByMatchmakingsBackPairsNoOneAndCostsNoFee()
    {
        using (var server = new GameServerProcess(Boot.RepoRoot()))
        {
            ulong coins;
            using (var boot = new Boot(server))
            using (var other = new Player(server.Port))
            {
                Assert.Null(boot.Failure);
                coins = PlayerData.Instance.userData.softCurrency;
                Steps.Do("UIStartPageMenu.Signal_OnPlayFreeKicksRelease");
                Steps.Do("UITierItem.Signal_OnPressed");
                Assert.Equal("page TiersPage, popup none", Steps.Do("UIMatchMakingPage.Signal_OnBackRelease"));
                other.Send(new req { type = req.type_enum.ENTER_GAME_QUEUE, enter_game_queue_request_data = new enter_game_queue_request { tier_id = Tier().id, game_type = enter_game_queue_request.game_type_enum.MULTIPLAYER } });
                req next = null;
                Frames(() => (next = other.Poll(req.type_enum.GAME_STARTING, req.type_enum.BOT_MATCH_START_RESPONSE)) != null, 1000);
                Assert.Equal(req.type_enum.BOT_MATCH_START_RESPONSE, next.type);
            }
            FreshStart.Reset();
            using (var again = new Boot(server))
            {
                Assert.Null(again.Failure);
                Assert.Equal(coins, PlayerData.Instance.userData.softCurrency);
            }
        }
    }

    // Two players of one tier paired by the server stand-in; both load the stage and ask to start (start_game); then turns
    // by turns, the game's shots by swipes, to the end the server gives and the reward page, where the two chat. The game wins
    // (the other never scores): the prize less its fee and the tier's timed bag, the other's fee lost, and so at the next start.
    [Fact]
    public void OnlineMatchPairsTwoPlayersOfATierAndPlaysOverTheServer()
    {
        ulong coins;
        using var server = new GameServerProcess(Boot.RepoRoot());
        using (var boot = new Boot(server))
        using (var opponent = new Player(server.Port))
        {
            Assert.Null(boot.Failure);
            TierData tier = Tier();
            Steps.Do("UIStartPageMenu.Signal_OnPlayFreeKicksRelease");
            coins = PlayerData.Instance.userData.softCurrency;
            int bags = Manager<TimedBagManager>.Get().FullSlotsNumber();
            opponent.Send(new req { type = req.type_enum.ENTER_GAME_QUEUE, enter_game_queue_request_data = new enter_game_queue_request { tier_id = tier.id, game_type = enter_game_queue_request.game_type_enum.MULTIPLAYER } });
            opponent.Next(req.type_enum.ENTER_GAME_QUEUE_RESPONSE);
            Steps.Do("UITierItem.Signal_OnPressed");
            game_starting starting = opponent.Next(req.type_enum.GAME_STARTING).game_starting_data;
            Assert.Equal(PlayerData.Instance.userData.id, starting.opponent_id);
            Assert.Equal(tier.id, starting.game_metadata.tier_id);
            Frames(() => UIMatchMakingPage.StageToLoad != "" && StageGraphicManager.Instance.IsLoaded, 3000);
            Assert.Null(opponent.Poll(req.type_enum.GAME_STARTED)); // not before both have asked
            opponent.Send(new req { type = req.type_enum.start_game });
            Frames(() => UIManager.Instance.ActivePageName == "IngamePage", 3000);
            Assert.False(GameManager.BotEnabled);
            Assert.Equal(opponent.UserId, TurnManager.Instance.OpponentId);

            // Each turn as two clients play it: the attacker shoots once its turn is on (the game by a swipe), the keeper ends
            // its turn after the shot; the next turn starts once both have ended theirs.
            bool over = false;
            for (int turn = 0; turn < 24 && !over; turn++)
            {
                Frames(() => !ServerConnection.Instance.TurnEnded && !UIRoot.Instance.IngamePage.IsCountdownActive(), 3000);
                if (GameManager.Instance.PlayerAttackerDefenderRole == GameManager.AttackerDefenderRoleType.Attacker)
                {
                    Steps.Do("swipe:960,150,930,600");
                    Frames(() => opponent.Poll(req.type_enum.SHOT_TAKEN) != null, 3000);
                    opponent.Send(new req { type = req.type_enum.GOALKEEPER_OUTCOME, goalkeeper_outcome_data = new goalkeeper_outcome { animation_id = -1, timestamp = float.MaxValue } });
                }
                opponent.Send(new req { type = req.type_enum.END_TURN, turn_end_data = new turn_end { type = turn_end.turn_end_type.NO_SCORE } });
                Frames(() => ServerConnection.Instance.TurnEnded, 3000);
                req next = null;
                Frames(() => (next = opponent.Poll(req.type_enum.TURN_START, req.type_enum.GAME_ENDED)) != null, 3000);
                over = next.type == req.type_enum.GAME_ENDED;
            }
            Assert.True(over);
            Frames(() => UIManager.Instance.ActivePageName == "RewardPage", 3000);
            Assert.True(ServerConnection.Instance.CurrentEndGameStatus.GetGameWon());
            user_info_update lost;
            do lost = opponent.Next(req.type_enum.USER_INFO_UPDATE).user_info_update_data; while (lost.type != user_info_update.type_enum.soft_currency);
            Assert.Equal((int)coins - tier.entryFee, lost.final_amount); // a new guest, as the game's
            coins = coins - (ulong)tier.entryFee + (ulong)tier.GetTierPrizeWithTaxes();
            Frames(() => PlayerData.Instance.userData.softCurrency == coins);
            Assert.Equal(bags + 1, Manager<TimedBagManager>.Get().FullSlotsNumber());

            // The chat of the result page: a balloon tapped reaches the other player, whose answer shows in the opponent's balloon.
            Steps.Do("UIChatMenu.OnChatShowClick");
            Steps.Do("UIChatBaloon.OnBalloonClick");
            chat_message_notification said = opponent.Next(req.type_enum.CHAT_MESSAGE_OUTSIDE_GAME).chat_message_notification_data;
            Assert.Equal((int)ChatManager.ChatIDs.chat_fk_1, said.message_type);
            opponent.Send(new req { type = req.type_enum.CHAT_MESSAGE, chat_message_data = new chat_message { message_category = said.message_category, message_type = (int)ChatManager.ChatIDs.chat_fk_2 } });
            Text answer = (Text)typeof(UIChat).GetField("ChatText", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(typeof(UIChatMenu).GetField("opponentChatGo", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UIRoot.Instance.RewardPage.chatMenu));
            Frames(() => answer.text == LocalizationManager.Instance.GetLocaleString("chat_fk_2"));
            Assert.Equal("page MainPage, popup none", Steps.Do("UIRewardPage.Signal_OnContinueRelease"));
        }
        FreshStart.Reset();
        using (new Boot(server))
            Assert.Equal(coins, PlayerData.Instance.userData.softCurrency);
    }
}
