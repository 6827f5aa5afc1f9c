using System;
using Host;
using Soccer;
using UnityEngine;
using Xunit;

// The match jobs from the booted main page, through the host's scenes and the server stand-in.
public class GameplayTests
{
    public GameplayTests()
    {
        FreshStart.Reset();
    }

    // Free kicks against the bot, shot by swipes at goal, to the end the rules give; the pot reaches the winner's wallet.
    // The tier's card first turns to its info side and back; the tiers page is left and visited again, as after the match.
    [Fact]
    public void A_free_kick_match_against_the_bot_is_played_to_the_reward_page_and_back()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            Assert.Equal("page TiersPage, popup none", Steps.Do("UIStartPageMenu.Signal_OnPlayFreeKicksRelease"));
            UITierItem tier1 = UnityEngine.Object.FindObjectOfType<UITierItem>();
            Steps.Do("UITierItem.Signal_OnInfoPressed");
            Steps.Do("frames:60");
            Assert.False(tier1.rootGo.activeSelf); // the info side shows
            Steps.Do("UITierItem.Signal_OnCloseInfoPressed");
            Steps.Do("frames:60");
            Assert.True(tier1.rootGo.activeSelf);
            Assert.Equal("page MainPage, popup none", Steps.Do("UITiersPage.Signal_OnBackRelease"));
            Assert.Equal("page TiersPage, popup none", Steps.Do("UIStartPageMenu.Signal_OnPlayFreeKicksRelease"));
            ulong coins = PlayerData.Instance.userData.softCurrency;
            Assert.Equal("page MatchMakingPage, popup none", Steps.Do("UITierItem.Signal_OnPressed"));
            for (int frame = 0; frame < 4000 && UIManager.Instance.ActivePageName != "IngamePage"; frame++) Boot.Frame();
            Assert.True(GameManager.BotEnabled);
            Assert.Equal(5, GameManager.Instance.CurrentTierId); // the served free-kick tier, 5, and the shooting race's 1, as the tutorials read them
            string where = "";
            for (int shot = 0; shot < 22 && !where.StartsWith("page RewardPage"); shot++)
            {
                Steps.Do("swipe:960,150,960,600");
                where = Steps.Do("frames:300");
            }
            Assert.StartsWith("page RewardPage", where);
            Soccer.Player.PlayerStats stats = Manager<GameplayManager>.Get().GetStateData().ballPhysics.playerStats;
            Assert.Equal(stats.shots, stats.continuousTargetMissCount); // each shot's end counted once (no targets in free kicks)
            TierData tier = GameManager.Instance.CurrentTierData;
            bool won = ServerConnection.Instance.CurrentEndGameStatus.GetGameWon();
            Assert.Equal(won, UIRoot.Instance.IngamePage.PlayerHits > UIRoot.Instance.IngamePage.OpponentHits);
            ulong expected = coins - (ulong)tier.entryFee + (won ? (ulong)tier.GetTierPrizeWithTaxes() : 0);
            for (int frame = 0; frame < 1000 && PlayerData.Instance.userData.softCurrency != expected; frame++) Boot.Frame();
            Assert.Equal(expected, PlayerData.Instance.userData.softCurrency);
            var log = new System.IO.StringWriter(); // the chat menu opens with no fault on its frames
            System.IO.TextWriter stderr = Console.Error;
            Console.SetError(log);
            try { Steps.Do("UIChatMenu.OnChatShowClick"); } finally { Console.SetError(stderr); }
            Assert.DoesNotContain("[Exception]", log.ToString());
            Assert.False(UIRoot.Instance.RewardPage.chatMenu.btShowChat.activeSelf);
            Assert.Equal("page MainPage, popup none", Steps.Do("UIRewardPage.Signal_OnContinueRelease"));
            Steps.Do("UIStartPageMenu.Signal_OnPlayFreeKicksRelease");
            Assert.Equal("page MatchMakingPage, popup none", Steps.Do("UITierItem.Signal_OnPressed"));
        }
    }

    // A bot match ended by the game (as a friend's challenge accepted mid-match ends it) while a picture downloads: that picture
    // and one asked for afterwards still arrive.
    [Fact]
    public void Pictures_asked_for_as_a_bot_match_ends_still_arrive()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            FreeKicksAgainstTheBot(false);
            Assert.Equal(ClientState.Playing, ServerConnection.Instance.CurrentState);
            string first = "http://127.0.0.1:" + Steps.Server.HttpPort + "/latest.txt", second = first + "?again";
            var arrived = new System.Collections.Generic.List<string>();
            ServerConnection.Instance.RequestImage(first, (texture, url) => arrived.Add(url), url => arrived.Add(url));
            GameManager.Instance.EndGameplay(false);
            ServerConnection.Instance.RequestImage(second, (texture, url) => arrived.Add(url), url => arrived.Add(url));
            for (int frame = 0; frame < 600 && arrived.Count < 2; frame++) Boot.Frame();
            Assert.Equal(new[] { first, second }, arrived);
        }
    }

    // The shooting race against the bot: opened by its countdown, shots at the targets until its clock (TurnManager) ends the match.
    // Each target hit counts for its side on the in-game page as it happens, the player's ball's and the bot's, and the race's
    // end goes by those hits: its result, and the page's score kept to RewardPage.
    [Fact]
    public void A_shooting_race_against_the_bot_counts_both_sides_hits_and_ends_by_its_clock()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            var log = new System.IO.StringWriter(); // the tier's press and the match's start log no fault
            System.IO.TextWriter stderr = Console.Error;
            Console.SetError(log);
            try
            {
                Steps.Do("UIStartPageMenu.Signal_OnPlayShootingRaceRelease");
                Steps.Do("UITierItem.Signal_OnPressed");
                for (int frame = 0; frame < 4000 && UIManager.Instance.ActivePageName != "IngamePage"; frame++) Boot.Frame();
            }
            finally { Console.SetError(stderr); }
            Assert.DoesNotContain("[Error]", log.ToString());
            Assert.Equal(GameManager.GameplayTypes.TargetRace, GameManager.Instance.CurrentGameplay);
            UIIngamePage page = UIRoot.Instance.IngamePage; // the match opens on its countdown, 3-2-1, which holds the keeper's inputs
            Assert.True(page.IsCountdownActive() && page.countdownGo.activeSelf);
            Assert.Equal("3", page.tfCountdown.text);
            for (int frame = 0; frame < 600 && page.IsCountdownActive(); frame++) Boot.Frame();
            Assert.False(page.countdownGo.activeSelf);
            var state = Manager<GameplayManager>.Get().GetStateData();
            int playerHits = 0, botHits = 0;
            while (UIManager.Instance.ActivePageName == "IngamePage")
            {
                if (!HeadlessLoop.RunUntil(() => state.playerInputs.inputsEnabled && !state.ballPhysics.physicsEnabled || UIManager.Instance.ActivePageName != "IngamePage", 1500)) break;
                var target = state.targetsManager.GetActiveTargets().Find(t => Mathf.Abs(t.transform.position.z - state.goalCenter.position.z) < 1f);
                if (target == null || UIManager.Instance.ActivePageName != "IngamePage") { HeadlessLoop.Run(30); continue; }
                Vector3 aim = target is Soccer.Targets.GoalAngle ? target.GetComponent<Collider>().bounds.center : target.transform.position;
                SwipeAt(state, aim, 0.3f + aim.y);
                bool shot = state.ballPhysics.physicsEnabled; // a swipe as the clock runs out, or after it, launches no ball
                HeadlessLoop.RunUntil(() => !state.ballPhysics.physicsEnabled, 900);
                if (UIManager.Instance.ActivePageName != "IngamePage") break;
                if (shot) Assert.Equal(playerHits + (state.ballPhysics.hasHitTarget ? 1 : 0), page.PlayerHits);
                playerHits = page.PlayerHits;
                botHits = page.OpponentHits;
            }
            Assert.Equal("page RewardPage, popup none", Steps.Do("frames:1"));
            Assert.True(TurnManager.Instance.MatchDuration > 0 && TurnManager.Instance.TogheterTime <= 0f);
            Assert.True(playerHits > 0 && botHits > 0, playerHits + " - " + botHits);
            Assert.True(page.PlayerHits >= playerHits && page.OpponentHits >= botHits);
            EndGameResult result = ServerConnection.Instance.CurrentEndGameStatus;
            Assert.Equal(page.PlayerHits > page.OpponentHits ? soccer.end_game_status.won : page.PlayerHits < page.OpponentHits ? soccer.end_game_status.lost
                : soccer.end_game_status.draw, result.status);
        }
    }

    // A shooting race against the bot tied at its clock's end (the player, idle, counted as many hits as the bot): the extra time's
    // notice and countdown, the race still on; then the clock runs again for the extra time, the player shoots in it, and the
    // clock's next end decides the race by the hits.
    [Fact]
    public void A_shooting_race_against_the_bot_tied_at_its_clock_plays_its_extra_time()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            var state = ShootingRace();
            UIIngamePage page = UIRoot.Instance.IngamePage;
            for (int frame = 0; frame < 9000 && !page.extraTimeNoticeGo.activeSelf; frame++)
            {
                if (TurnManager.Instance.RemainingTime < 1f) page.PlayerHits = page.OpponentHits;
                Boot.Frame();
            }
            Assert.True(page.extraTimeNoticeGo.activeSelf && ServerConnection.Instance.IsExtraTime);
            OnlineTests.Frames(() => TurnManager.Instance.RemainingTime > 0f && state.playerInputs.inputsEnabled && !state.ballPhysics.physicsEnabled, 3000); // its start, 6 s on
            Assert.Equal("IngamePage", UIManager.Instance.ActivePageName);
            Assert.False(page.extraTimeNoticeGo.activeSelf);
            var target = state.targetsManager.GetActiveTargets().Find(t => Mathf.Abs(t.transform.position.z - state.goalCenter.position.z) < 1f);
            Vector3 aim = target is Soccer.Targets.GoalAngle ? target.GetComponent<Collider>().bounds.center : target.transform.position;
            SwipeAt(state, aim, 0.3f + aim.y);
            Assert.True(HeadlessLoop.RunUntil(() => state.ballPhysics.physicsEnabled, 300));
            Assert.Equal("page RewardPage, popup none", Steps.Do("until:UIRewardPage"));
            Assert.True(TurnManager.Instance.TogheterTime <= 0f);
            Assert.Equal(page.PlayerHits > page.OpponentHits ? soccer.end_game_status.won : page.PlayerHits < page.OpponentHits ? soccer.end_game_status.lost
                : soccer.end_game_status.draw, ServerConnection.Instance.CurrentEndGameStatus.status);
        }
    }

    // A finger swipe up from the ball towards a point, one touch sample a frame: its direction aims, its length (inches) lifts the ball.
    internal static void SwipeAt(GameplayManager.StateData state, Vector3 aim, float inches)
    {
        Camera cam = state.cameraManager.cam;
        Vector2 start = cam.WorldToScreenPoint(state.ballPhysics.transform.position);
        float y = start.y + inches * Screen.dpi;
        // where the shot heads for a finger lifted at x: the ball's way to the first point of the pitch or goal the finger covers
        Vector3 ball = state.ballPhysics.transform.position;
        var field = new Plane(Vector3.up, state.fieldCenter.position + Vector3.up * 0.126f);
        var goal = new Plane(state.goalCenter.forward, state.goalCenter.position);
        System.Func<float, float> goalX = x =>
        {
            Ray ray = cam.ScreenPointToRay(new Vector3(x, y, 0f));
            goal.Raycast(ray, out float toGoal);
            Vector3 dest = field.Raycast(ray, out float toField) ? ray.GetPoint(Mathf.Min(toField, toGoal)) : ray.GetPoint(toGoal);
            Vector3 dir = dest - ball;
            dir.y = 0f;
            goal.Raycast(new Ray(ball, dir.normalized), out float along);
            return ball.x + dir.normalized.x * along;
        };
        float lo = 0f, hi = Screen.width;
        for (int i = 0; i < 30; i++)
        {
            float mid = (lo + hi) * 0.5f;
            if ((goalX(mid) < aim.x) == (goalX(hi) > goalX(lo))) lo = mid; else hi = mid;
        }
        Steps.Do(FormattableString.Invariant($"swipe:{start.x},{start.y},{(lo + hi) * 0.5f},{y}"));
    }

    // The player's shots on the host's stage: the shooting race against the bot, the most accurate ball, inputs ready.
    static GameplayManager.StateData ShootingRace()
    {
        Steps.Do("UIStartPageMenu.Signal_OnPlayShootingRaceRelease");
        Steps.Do("UITierItem.Signal_OnPressed");
        for (int frame = 0; frame < 4000 && UIManager.Instance.ActivePageName != "IngamePage"; frame++) Boot.Frame();
        var state = Manager<GameplayManager>.Get().GetStateData();
        state.playerShots.ballAccuracy = 10;
        Assert.True(HeadlessLoop.RunUntil(() => state.playerInputs.inputsEnabled && !state.ballPhysics.physicsEnabled && !UIRoot.Instance.IngamePage.IsCountdownActive(), 600));
        return state;
    }

    // Free kicks against the bot from the tiers page (the second free-kick tier: walls always), until the match is on.
    static GameplayManager.StateData FreeKicksAgainstTheBot(bool walls)
    {
        Steps.Do("UIStartPageMenu.Signal_OnPlayFreeKicksRelease");
        if (walls) Steps.Do("UITiersScroller.Signal_OnRightRelease");
        Steps.Do(walls ? "UITierItem#2.Signal_OnPressed" : "UITierItem.Signal_OnPressed");
        for (int frame = 0; frame < 4000 && UIManager.Instance.ActivePageName != "IngamePage"; frame++) Boot.Frame();
        Assert.True(GameManager.BotEnabled);
        return Manager<GameplayManager>.Get().GetStateData();
    }

    // The player's turns to shoot, until the match ends: each one's shot, its start (the bot's keeper has chosen), the end of its flight.
    static int Shots(GameplayManager.StateData state, int most, Action shoot, Action started, Action<Soccer.Ball.BallPhysics> after)
    {
        int shots = 0;
        for (; shots < most && UIManager.Instance.ActivePageName == "IngamePage"; shots++)
        {
            if (!HeadlessLoop.RunUntil(() => state.playerInputs.inputsEnabled && !state.ballPhysics.physicsEnabled && !UIRoot.Instance.IngamePage.IsCountdownActive(), 1500)) break;
            shoot();
            Assert.True(HeadlessLoop.RunUntil(() => state.ballPhysics.physicsEnabled, 300));
            started();
            Assert.True(HeadlessLoop.RunUntil(() => !state.ballPhysics.physicsEnabled, 900));
            after(state.ballPhysics);
        }
        return shots;
    }

    // The wall of a free kick stands in the ball's way: a low shot through one of its players is blocked, never a goal.
    [Fact]
    public void A_low_shot_into_the_wall_is_blocked()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            var state = FreeKicksAgainstTheBot(true);
            int intoTheWall = 0;
            bool aimed = false;
            Shots(state, 6, () =>
            {
                Transform wall = state.wallManager.wallTransform, player = null;
                foreach (Transform child in wall) if (child.gameObject.activeSelf) player = child;
                aimed = state.wallManager.showWall && wall.gameObject.activeInHierarchy && player != null;
                if (!aimed) { Steps.Do("swipe:960,150,960,600"); return; }
                // the goal line's point on the way from the ball through the player
                Vector3 ball = state.ballPhysics.transform.position, way = player.position - ball;
                SwipeAt(state, ball + way * ((state.goalCenter.position.z - ball.z) / way.z), 0.6f);
                intoTheWall++;
            }, () => { }, ball =>
            {
                if (!aimed) return;
                Assert.Equal(1, ball.willHitWall);
                Assert.True(ball.wallCollided);
                Assert.False(ball.isGoal);
            });
            Assert.True(intoTheWall > 0);
        }
    }

    // The bot's goalkeeper that means to catch a shot at him holds it: his save's hitbox meets the ball, never a goal.
    [Fact]
    public void A_shot_at_the_goalkeeper_that_he_goes_to_catch_is_saved()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            var state = FreeKicksAgainstTheBot(false);
            int caught = 0;
            bool catching = false;
            Shots(state, 10, () => SwipeAt(state, state.goalCenter.position, 1.6f), () => catching = state.otherGoalkeeper.willBlock, ball =>
            {
                if (!catching) return;
                caught++;
                Assert.True(ball.gkCollided);
                Assert.False(ball.isGoal);
            });
            Assert.True(caught > 0);
        }
    }

    [Fact]
    public void A_swipe_aims_the_shot_with_its_direction_and_lifts_it_with_its_length()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            var state = ShootingRace();
            var shots = new System.Collections.Generic.List<Vector3>();
            foreach (var (x, inches) in new[] { (-2f, 0.6f), (2f, 1.6f), (0.5f, 2.6f) })
            {
                Assert.True(HeadlessLoop.RunUntil(() => state.playerInputs.inputsEnabled && !state.ballPhysics.physicsEnabled && !UIRoot.Instance.IngamePage.IsCountdownActive(), 600));
                SwipeAt(state, state.goalCenter.position + new Vector3(x, 0f, 0f), inches);
                shots.Add(state.playerShots.lastShot.target);
            }
            Assert.Equal(-2f, shots[0].x, 0.3f);
            Assert.Equal(2f, shots[1].x, 0.3f);
            Assert.Equal(0.5f, shots[2].x, 0.3f);
            Assert.True(shots[0].y < 0.2f);
            Assert.True(shots[1].y > 0.8f && shots[1].y < 1.3f);
            Assert.True(shots[2].y > 1.6f);
        }
    }

    [Fact]
    public void Target_waves_hold_four_or_five_targets_in_distinct_cells_their_type_allows()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            var state = ShootingRace();
            for (int seed = 1; seed <= 30; seed++)
            {
                state.targetsManager.cleanAllTarget();
                state.randomSeed = seed;
                state.targetsManager.OnStartGame(state);
                HeadlessLoop.Run(2);
                var targets = state.targetsManager.GetActiveTargets();
                Assert.InRange(targets.Count, 4, 5);
                var cells = new System.Collections.Generic.HashSet<(int, int)>();
                foreach (var target in targets)
                {
                    Assert.True(cells.Add(((int)target.cellColumn, (int)target.cellRow)));
                    var spawn = target.targetTypeData.spawnData;
                    Assert.True((spawn.validColumns >> (int)target.cellColumn & 1) == 1, target.targetType + " in column " + target.cellColumn);
                    Assert.True((spawn.validRows >> (int)target.cellRow & 1) == 1, target.targetType + " in row " + target.cellRow);
                }
            }
        }
    }
}
