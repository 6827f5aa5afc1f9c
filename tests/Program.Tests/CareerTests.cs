using Host;
using soccer;
using Soccer;
using UnityEngine;
using Xunit;

// Jobs 5, 6 and 8: the tutorials from a new guest's boot, the career's 3D map and its stages, the way back from a stage's reward.
public class CareerTests
{
    public CareerTests() { FreshStart.Reset(); }

    // The crossbar won (its prize collected): the target-shooting stage's tier panel.
    const string ToTargetShooting = "UIStartPageMenu.Signal_OnPlayCareerRelease Career3DStageInstance.Signal_OnSelected UITierItem.Signal_OnPressed frames:200 "
        + "swipe:960,150,960,1200 frames:300 swipe:960,150,960,1200 frames:300 swipe:960,150,960,1170 frames:300 UIRewardPage.Signal_OnContinueRelease "
        + "frames:300 UIPrizeAcquiredPanel.Signal_OnContinueRelease frames:300 Career3DStageInstance#2.Signal_OnSelected";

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
            Assert.Equal("page Career3DPage, popup none", Steps.Do("UIStartPageMenu.Signal_OnPlayCareerRelease"));
            Assert.True(GameManager.isInCareerMode);
            Assert.Equal(1, CareerManager.Instance.GetCurrentStageId());
            Assert.Equal(5, CareerManager.Instance.Health); // as the server's session state gives it

            Steps.Do("Career3DStageInstance.Signal_OnSelected");
            Assert.True(UIRoot.Instance.careerTierPanel.activeSelf);
            Assert.False(UICareer3DPage.canTap);
        }
    }

    // A swipe on the career map of a new guest (one chapter open, nowhere to move to): the drag ends with the finger, and the
    // next swipe is a new drag.
    [Fact]
    public void A_swipe_on_the_career_map_ends_its_drag_with_the_finger()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            Steps.Do("UIStartPageMenu.Signal_OnPlayCareerRelease");
            FramesUntil(() => UICareer3DPage.canTap);
            var drag = Manager<Career3DManager>.Get().quantizedDragMovementHandler;
            int drags = 0;
            drag.OnDragBegin += (sender, e) => drags++;
            foreach (string swipe in new[] { "swipe:960,300,960,900", "swipe:960,900,960,300" })
            {
                Steps.Do(swipe);
                Steps.Do("frames:90");
                Assert.Equal(QuantizedDragMovementHandler.State.Still, drag.GetState());
            }
            Assert.Equal(2, drags);
        }
    }

    // The first stage, the crossbar challenge, won by play: three swipes that hit the crossbar give its three stars; on the way
    // back from the reward page the career shows them and moves on to the next stage, as the server's answer has it, the stage's
    // link prize (100 coins, paid by the server at its first win) shown on the way and collected.
    [Fact]
    public void A_stage_won_through_play_gives_its_stars_its_prize_and_the_next_stage()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            ulong coins = PlayerData.Instance.userData.softCurrency;
            Steps.Do("UIStartPageMenu.Signal_OnPlayCareerRelease");
            Steps.Do("Career3DStageInstance.Signal_OnSelected");
            Assert.Equal("page IngamePage, popup none", Steps.Do("UITierItem.Signal_OnPressed"));
            Assert.Equal(GameManager.GameplayTypes.MiniGame, GameManager.Instance.CurrentGameplay);
            Steps.Do("frames:180"); // its countdown
            foreach (string swipe in new[] { "swipe:960,150,960,1200", "swipe:960,150,960,1200", "swipe:960,150,960,1170" })
            {
                Steps.Do(swipe);
                Steps.Do("frames:300");
            }
            Assert.Equal(3, UIRoot.Instance.IngamePage.PlayerHits);
            FramesUntil(() => UIManager.Instance.ActivePageName == "RewardPage");
            Assert.Equal("page RewardPage, popup none", Steps.Where());

            Assert.Equal("page Career3DPage, popup none", Steps.Do("UIRewardPage.Signal_OnContinueRelease"));
            FramesUntil(() => UIRoot.Instance.prizeAcquiredPanel.activeSelf);
            Assert.Equal("100 " + LocalizationManager.Instance.GetLocaleString("menu_coins"), UIRoot.Instance.prizeAcquiredPanel.GetComponent<UIPrizeAcquiredPanel>().tfPurchase.text);
            Steps.Do("UIPrizeAcquiredPanel.Signal_OnContinueRelease");
            FramesUntil(() => UICareer3DPage.canTap);
            Assert.False(UIRoot.Instance.prizeAcquiredPanel.activeSelf);
            Assert.Equal(coins + 100, PlayerData.Instance.userData.softCurrency); // as the server has it
            Assert.Equal(3, CareerManager.Instance.GetStageData(1).stars);
            Assert.Equal(3, CareerManager.Instance.GetPlayerStars());
            Assert.Equal(2, CareerManager.Instance.GetCurrentStageId());
            Assert.Equal(5, CareerManager.Instance.Health); // a won stage costs no life
        }
    }

    // The second stage, target shooting, open once the crossbar is won; its tier panel tells its rules; played, the fire ring
    // and the wind show; its 60 s run out with no target hit, the continue panel's give up ends it lost, back to the career on
    // the same stage.
    [Fact]
    public void The_target_shooting_stage_opens_after_the_crossbar_and_runs_out_of_time_through_the_continue_panel()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            foreach (string step in ToTargetShooting.Split(' '))
                Steps.Do(step);
            Assert.Equal(2, CareerManager.Instance.GetCurrentStageId());
            Assert.Equal("60 seconds, wind, moving targets", UIRoot.Instance.careerTierPanel.GetComponent<UICareerTierPanel>().tierItem.tfRulesDescr.text);

            Steps.Do("UITierItem.Signal_OnPressed");
            Assert.True(Manager<Soccer.GameplayManager>.Get().GetStateData().fireRing.gameObject.activeSelf);
            Assert.True(UIRoot.Instance.IngamePage.windGroup.activeSelf);
            Assert.Equal("page IngamePage, popup none", Steps.Do("until:UIContinuePlayPanel"));
            Assert.Equal(0, UIRoot.Instance.IngamePage.PlayerHits);
            Steps.Do("UIContinuePlayPanel.Signal_OnGiveUpRelease");
            FramesUntil(() => UIManager.Instance.ActivePageName == "RewardPage");
            Assert.False(ServerConnection.Instance.CurrentEndGameStatus.GetGameWon());
            Assert.Equal("page Career3DPage, popup none", Steps.Do("UIRewardPage.Signal_OnContinueRelease"));
            Assert.Equal(2, CareerManager.Instance.GetCurrentStageId());
        }
    }

    // Target shooting and the keeper won by play, in turn: shots at the targets on the goal (2 or 3 hits, each a star) end it won;
    // the keeper's stage then opens, whose dives save the AI striker's shots (each save a star); each to RewardPage and Career3DPage.
    // Then the match stage: alone in its tier's queue, a bot match, quit: lost, a life less; against a player who quits: won, the
    // stage's stars and the next stage open, the career as the server's status has it, and at the next start. Its coins as the
    // client counts them: the stage's fee (none) for either match, its prize for the won one.
    [Fact]
    public void The_target_shooting_keeper_and_match_stages_are_played_in_turn()
    {
        int stars, lives = 5;
        ulong coins;
        using var server = new GameServerProcess(Boot.RepoRoot());
        using (var boot = new Boot(server))
        {
            Assert.Null(boot.Failure);
            foreach (string step in ToTargetShooting.Split(' '))
                Steps.Do(step);
            Steps.Do("UITierItem.Signal_OnPressed");
            var state = Manager<GameplayManager>.Get().GetStateData();
            while (UIManager.Instance.ActivePageName == "IngamePage") // till 3 hits, or its time out with 1 or 2
            {
                if (!HeadlessLoop.RunUntil(() => state.playerInputs.inputsEnabled && !state.ballPhysics.physicsEnabled && !UIRoot.Instance.IngamePage.IsCountdownActive(), 1500)) break;
                var target = state.targetsManager.GetActiveTargets().Find(t => Mathf.Abs(t.transform.position.z - state.goalCenter.position.z) < 1f);
                if (target == null) { HeadlessLoop.Run(60); continue; }
                // a corner target's centre is its trigger's, inside the goal from its corner
                Vector3 aim = target is Soccer.Targets.GoalAngle ? target.GetComponent<Collider>().bounds.center : target.transform.position;
                GameplayTests.SwipeAt(state, aim, 0.3f + aim.y);
                HeadlessLoop.RunUntil(() => !state.ballPhysics.physicsEnabled, 900);
            }
            FramesUntil(() => UIManager.Instance.ActivePageName == "RewardPage");
            Assert.True(UIRoot.Instance.IngamePage.PlayerHits > 0);
            Assert.Equal("page Career3DPage, popup none", Steps.Do("UIRewardPage.Signal_OnContinueRelease"));
            FramesUntil(() => UICareer3DPage.canTap);

            Assert.Equal(3, CareerManager.Instance.GetCurrentStageId());
            Steps.Do("Career3DStageInstance#3.Signal_OnSelected");
            Assert.Equal("Shots: 5", UIRoot.Instance.careerTierPanel.GetComponent<UICareerTierPanel>().tierItem.tfRulesDescr.text);
            Steps.Do("UITierItem.Signal_OnPressed");
            Assert.Equal(GameplayManager.MiniGameType.Goalkeeper, state.miniGameType);
            for (int shot = 0; shot < 5 && UIManager.Instance.ActivePageName == "IngamePage"; shot++)
            {
                HeadlessLoop.RunUntil(() => state.otherBallPhysics.physicsEnabled || UIManager.Instance.ActivePageName != "IngamePage", 2000);
                if (!state.otherBallPhysics.physicsEnabled) break;
                Dive(state);
                HeadlessLoop.RunUntil(() => !state.otherBallPhysics.physicsEnabled, 600);
            }
            FramesUntil(() => UIManager.Instance.ActivePageName == "RewardPage");
            Assert.True(UIRoot.Instance.IngamePage.PlayerHits > 0);
            Assert.True(ServerConnection.Instance.CurrentEndGameStatus.GetGameWon());
            Assert.Equal("page Career3DPage, popup none", Steps.Do("UIRewardPage.Signal_OnContinueRelease"));
            FramesUntil(() => UICareer3DPage.canTap);

            Assert.Equal(4, CareerManager.Instance.GetCurrentStageId());
            Steps.Do("Career3DStageInstance#4.Signal_OnSelected");
            Assert.Equal("The match", UIRoot.Instance.careerTierPanel.GetComponent<UICareerTierPanel>().tierItem.tfTitle.text);
            CareerStageData stage = CareerManager.Instance.GetStageData(4);
            coins = PlayerData.Instance.userData.softCurrency - (ulong)stage.entryFee;
            Assert.Equal("page MatchMakingPage, popup none", Steps.Do("UITierItem.Signal_OnPressed"));
            for (int frame = 0; frame < 4000 && UIManager.Instance.ActivePageName != "IngamePage"; frame++) Boot.Frame(); // alone in the queue: the bot
            Assert.True(GameManager.BotEnabled);
            Steps.Do("UIIngamePage.Signal_OnPauseRelease");
            Steps.Do("UIQuitConfirmPopup.Signal_BtQuitRelease");
            Steps.Do("until:UIRewardPage");
            Assert.Equal("page Career3DPage, popup none", Steps.Do("UIRewardPage.Signal_OnContinueRelease"));
            FramesUntil(() => UICareer3DPage.canTap);
            Assert.True(CareerManager.Instance.GetStageData(4).stars < 1);
            Assert.Equal(--lives, CareerManager.Instance.Health); // lost: a life less, as the server's career status has it
            Assert.Equal(coins, PlayerData.Instance.userData.softCurrency);

            using (var opponent = new OnlineTests.Player(server.Port)) // a player queued in the stage's tier: paired, then it quits
            {
                opponent.Send(new req { type = req.type_enum.ENTER_GAME_QUEUE, enter_game_queue_request_data = new enter_game_queue_request { tier_id = 5, game_type = enter_game_queue_request.game_type_enum.MULTIPLAYER } });
                opponent.Next(req.type_enum.ENTER_GAME_QUEUE_RESPONSE);
                Steps.Do("Career3DStageInstance#4.Signal_OnSelected");
                Steps.Do("UITierItem.Signal_OnPressed");
                opponent.Next(req.type_enum.GAME_STARTING);
                opponent.Send(new req { type = req.type_enum.start_game });
                for (int frame = 0; frame < 3000 && UIManager.Instance.ActivePageName != "IngamePage"; frame++) Boot.Frame();
                opponent.Send(new req { type = req.type_enum.REQ_QUIT_MATCH });
                Steps.Do("until:UIFeedbackMessage");
                Assert.Equal("page RewardPage, popup none", Steps.Do("UIFeedbackMessage.Signal_OnCloseRelease"));
            }
            Assert.True(ServerConnection.Instance.CurrentEndGameStatus.GetGameWon());
            Assert.Equal("page Career3DPage, popup none", Steps.Do("UIRewardPage.Signal_OnContinueRelease"));
            FramesUntil(() => UICareer3DPage.canTap);
            stars = CareerManager.Instance.GetStageData(4).stars;
            Assert.True(stars > 0);
            Assert.Equal(lives, CareerManager.Instance.Health);
            Assert.Equal(5, CareerManager.Instance.GetCurrentStageId()); // the next stage open
            coins += (ulong)(stage.winPrize - stage.entryFee);
            Assert.Equal(coins, PlayerData.Instance.userData.softCurrency);
        }
        FreshStart.Reset();
        using (var again = new Boot(server)) // the next start: the career as the server keeps it
        {
            Assert.Equal("page Career3DPage, popup none", Steps.Do("UIStartPageMenu.Signal_OnPlayCareerRelease"));
            Assert.Equal(stars, CareerManager.Instance.GetStageData(4).stars);
            Assert.Equal(lives, CareerManager.Instance.Health);
            Assert.Equal(coins, PlayerData.Instance.userData.softCurrency);
        }
    }

    // A Facebook friend on the career map: the friend (a client signed in with its own Facebook token) has won the first stage;
    // the game's guest signs in with Facebook and opens the career, whose request for the friends' progress the server answers
    // with each friend's furthest stage: the friend's label stands on the second stage, above the guest's own; tapped once, its
    // group opens, twice, the friend's data panel shows, closed.
    [Fact]
    public void A_facebook_friend_shows_on_the_career_stage_it_reached()
    {
        string data = Application.persistentDataPath; // the Facebook user the game signs in as, kept apart from the other tests' player data
        Application.persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Program-career-" + System.Guid.NewGuid().ToString("N"));
        try
        {
            using (var boot = new Boot())
            using (var friend = new OnlineTests.Player(Steps.Server.Port))
            {
                Assert.Null(boot.Failure);
                friend.Send(new soccer.req { type = soccer.req.type_enum.CREATE_SESSION, create_session_data = new soccer.create_session { realm = soccer.create_session.realm_enum.FACEBOOK, authentication_token = "200000000000001|Friend", client_version = ServerConnection.CLIENT_VERSION } });
                string friendId = friend.Next(soccer.req.type_enum.SESSION_STATE_RESPONSE).session_state_data.user_id;
                friend.Send(new soccer.req { type = soccer.req.type_enum.CAREER_SP_ENDED, career_sp_ended_data = new soccer.career_sp_ended { stage_id = 1, player_win = 3 } });
                friend.Next(soccer.req.type_enum.CAREER_STATUS_UPDATED);

                Steps.Do("UIStartPageMenu.Signal_LoginFacebook");
                Assert.Equal("page Career3DPage, popup none", Steps.Do("UIStartPageMenu.Signal_OnPlayCareerRelease"));
                Assert.Equal(new[] { 2 }, CareerManager.Instance.friendsProgressData.Keys);
                UIFriendLabel label = Object.FindObjectOfType<UIFriendLabel>();
                Assert.Same(Object.FindObjectsOfType<Career3DStageInstance>()[1].friendsGroup, label.GetComponentInParent<UIFriendsGroup>());
                Steps.Do("UIFriendLabel.OnShowCurrentPlayer");
                Assert.False(UIRoot.Instance.userDataPanel.activeSelf);
                Steps.Do("UIFriendLabel.OnShowCurrentPlayer");
                Steps.Do("frames:120");
                Assert.Equal("Friend", UIRoot.Instance.userDataPanel.GetComponent<UIUserDataPanel>().userDataHeader.tfName.text);
                Steps.Do("UIUserDataPanel.Signal_OnCloseRelease:false");
                Steps.Do("frames:60");
                Assert.False(UIRoot.Instance.userDataPanel.activeSelf);
            }
        }
        finally
        {
            HeadlessLoop.Reset();
            System.IO.Directory.Delete(Application.persistentDataPath, true);
            Application.persistentDataPath = data;
        }
    }

    // The keeper's dive at the shot in flight, as a player times it: the swipe ends when the ball is due at the keeper's plane in
    // about 0.3 s; from the middle of the screen towards the ball's side (as computePlungeTarget meets its ends on that plane),
    // steep upward for a high ball, flat or downward for a low one.
    static void Dive(GameplayManager.StateData state)
    {
        var gk = state.goalkeeper;
        float extra = (float)typeof(Soccer.Goalkeeper.GoalkeeperBehaviour).GetField("extraTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(gk);
        HeadlessLoop.RunUntil(() => gk.ballETA - TimeManager.time - extra <= 0.4f, 600); // the touch ends 0.1 s after it begins (GoalkeeperInputs cuts it)
        Camera cam = state.cameraManager.cam;
        Plane plane = gk.GKPlane;
        System.Func<Vector2, Vector3> onPlane = p => { Ray ray = cam.ScreenPointToRay(p); plane.Raycast(ray, out float d); return ray.GetPoint(d); };
        Vector3 elevate = Vector3.up * 1.2f;
        Vector3 perfect = gk.GKGraphics.InverseTransformPoint(gk.perfectPlungeTarget) - elevate;
        bool high = perfect.y > 0.45f, low = perfect.y < -0.45f || state.otherPlayerShots.lastShot.finalTarget.y < 0.36f;
        Vector2 from = new Vector2(Screen.width / 2f, Screen.height * 0.4f), to = from;
        float best = float.MaxValue;
        for (float deg = -180f; deg < 180f; deg += 5f)
        {
            Vector2 dir = new Vector2(Mathf.Cos(deg * Mathf.Deg2Rad), Mathf.Sin(deg * Mathf.Deg2Rad));
            float gesture = Vector2.Angle(dir, Vector2.right * Mathf.Sign(dir.x)) * Mathf.Sign(dir.y);
            if ((high && gesture < 45f) || (low && gesture > 20f)) continue;
            Vector3 touch = gk.GKGraphics.InverseTransformPoint(gk.GKGraphics.position + elevate + (onPlane(from + dir * 200f) - onPlane(from)).normalized * 3f) - elevate;
            if (Mathf.Abs(perfect.x) > 0.3f && touch.x * perfect.x <= 0f) continue;
            float angle = Vector3.Angle(touch, perfect);
            if (angle < best) { best = angle; to = from + dir * 400f; }
        }
        Steps.Do(System.FormattableString.Invariant($"swipe:{from.x},{from.y},{to.x},{to.y}"));
    }

    // The crossbar challenge lost: each shot under the crossbar takes a life; with none left and no star, the player gives up,
    // and the career is back with no star for the stage and a life less, as the server's answer has it, shown on the bar with the
    // time to its refill. The bar's buy opens the refill panel: its endless matches, unpaid, give nothing; paid, the server's
    // validation puts them on, and the bar shows them.
    [Fact]
    public void A_crossbar_stage_without_lives_is_given_up_costs_a_life_and_endless_matches_are_bought()
    {
        using (var boot = new Boot())
        {
            Assert.Null(boot.Failure);
            Steps.Do("UIStartPageMenu.Signal_OnPlayCareerRelease");
            Steps.Do("Career3DStageInstance.Signal_OnSelected");
            Steps.Do("UITierItem.Signal_OnPressed");
            Steps.Do("frames:180"); // its countdown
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
            CareerHealthBarHandler bar = UIRoot.Instance.careerHealthUI;
            Steps.Do("frames:60");
            Assert.False(bar.infiniteMatchesRoot.activeSelf);
            Assert.Equal(0f, bar.healthBarRoot.transform.Find("Dot5/Fill").GetComponent<UnityEngine.UI.Image>().fillAmount);
            Assert.Equal(1f, bar.healthBarRoot.transform.Find("Dot4/Fill").GetComponent<UnityEngine.UI.Image>().fillAmount);
            Assert.InRange(CareerManager.Instance.NextFreeLifeRemainingTime(), 7000f, 7200f);

            Steps.Do("CareerHealthBarHandler.Signal_OnBuyChancesRelease");
            Assert.True(UIRoot.Instance.careerRefillPanel.activeSelf);
            Steps.Do("UICareerRefillPanel.Signal_OnBuyEndlessRelease");
            Assert.False(CareerManager.Instance.IsInfiniteMatchesActive());
            EconomyTests.BuyPaid("endlessmatch", "UICareerRefillPanel.Signal_OnBuyEndlessRelease");
            FramesUntil(() => bar.infiniteMatchesRoot.activeSelf); // the server's career status, asked for once the purchase is over
            Assert.InRange(CareerManager.Instance.CareerInfiniteMatchesElapsedTime(), 3500f, 3600f);
            Steps.Do("UIAcquisitionFeedbackPopup.Signal_OnContinueRelease"); // the purchase's feedback
            Assert.False(UIRoot.Instance.acquisitionFeedbackGo.activeSelf);
            Steps.Do("UICareerRefillPanel.Signal_OnCloseRelease");
            Assert.False(UIRoot.Instance.careerRefillPanel.activeSelf);
        }
    }

    // A new guest's tutorial by taps and swipes, to its end: the shooting race tutorial's target hit, its bot match played to the
    // reward page, FreeKicksUnlocked at the main page; the free kicks tier's press starts the goalkeeping tutorial, whose dive (the
    // swipe its hand shows) and continue play the bot free-kick match on tier 5; that match won gives the timed bag that the timed
    // bags tutorials have tapped (their pointer), unlocked and waited for, and the tutorials end. The server keeps the progress:
    // the same guest's next start is at the main page, the tutorial done.
    [Fact]
    public void A_new_guest_plays_the_tutorial_to_its_end_and_the_same_guest_starts_again_at_the_main_page()
    {
        using (var server = new GameServerProcess(Boot.RepoRoot(), tutorial: true))
        {
            using (var boot = new Boot(server))
            {
                Assert.Null(boot.Failure);
                Assert.Equal("page TutorialInGamePage, popup none", Steps.Where());
                TutorialManager tutorials = Manager<TutorialManager>.Get();
                Assert.True(tutorials.IsInState(typeof(ShootingRaceTutorial)));
                Steps.Do("frames:300"); // the hand shows the swipe to the target
                Assert.Equal(1, tutorials.GetTutorialStep());

                Steps.Do("swipe:960,432,1060,1067");
                Steps.Do("frames:150");
                Assert.Equal(2, tutorials.GetTutorialStep()); // the target hit: the end tooltip and the continue button
                Assert.True(UIRoot.Instance.TutorialPage.button.gameObject.activeInHierarchy);

                Steps.Do("TutorialManager.Step"); // the continue button's listener
                Assert.True(tutorials.IsInState(typeof(MatchWithBotShootingRace)));
                Assert.Equal(GameManager.GameplayTypes.TargetRace, GameManager.Instance.CurrentGameplay); // tier 1, the shooting race, ended by its clock
                for (int shot = 0; shot < 15 && UIManager.Instance.ActivePageName != "RewardPage"; shot++) // as the README's line
                {
                    Steps.Do("swipe:960,150,960,600");
                    Steps.Do("frames:200");
                }
                Assert.Equal("page RewardPage, popup none", Steps.Where());

                Assert.Equal("page MainPage, popup none", Steps.Do("UIRewardPage.Signal_OnContinueRelease"));
                FramesUntil(() => tutorials.IsInState(typeof(FreeKicksUnlocked)));
                Assert.True(tutorials.GetStateDone(typeof(MatchWithBotShootingRace)));

                Steps.Do("UIStartPageMenu.Signal_OnPlayFreeKicksRelease");
                Assert.Equal("page TutorialInGamePage, popup none", Steps.Do("UITierItem.Signal_OnPressed"));
                Assert.True(tutorials.IsInState(typeof(GoalkeepingTutorial)));
                Assert.True(UIRoot.Instance.TutorialPage.button.gameObject.activeInHierarchy);
                Steps.Do("TutorialManager.Step"); // the opponent shoots; the time stops before the ball, the hand shows the dive
                Steps.Do("frames:60");
                Assert.True(UIRoot.Instance.TutorialPage.hand.gameObject.activeInHierarchy);
                Steps.Do("swipe:960,432,1154,786");
                Steps.Do("frames:300");
                Assert.Equal(4, tutorials.GetTutorialStep()); // the ball saved: the end tooltip and the continue button
                Assert.Equal("page MatchMakingPage, popup none", Steps.Do("TutorialManager.Step"));
                Assert.True(tutorials.IsInState(typeof(MatchWithBotFreeKicks)));
                Assert.Equal(5, GameManager.Instance.CurrentTierId);
                for (int shot = 0; shot < 22 && UIManager.Instance.ActivePageName != "RewardPage"; shot++)
                {
                    Steps.Do(shot == 0 ? "frames:1200" : "frames:300");
                    Steps.Do("swipe:960,150,960,600");
                }
                FramesUntil(() => UIManager.Instance.ActivePageName == "RewardPage");
                Assert.True(ServerConnection.Instance.CurrentEndGameStatus.GetGameWon());
                Assert.True(tutorials.IsInState(typeof(BeforeTimedBagsTutorial)));
                Assert.Equal(1, Manager<TimedBagManager>.Get().FullSlotsNumber()); // the won match's timed bag

                Assert.True(tutorials.tutorialUIItems.activeInHierarchy); // the pointer
                Steps.Do("TutorialManager.Step");
                Assert.True(tutorials.IsInState(typeof(TimedBagsTutorial)));
                Assert.Equal("page MainPage, popup none", Steps.Do("UIRewardPage.Signal_OnContinueRelease"));
                Steps.Do("TutorialManager.Step");
                Assert.Equal(1, tutorials.GetTutorialStep()); // the pointer on the bag
                Steps.Do("UITimedBagItem.Signal_OnBagRelease");
                Assert.Equal(2, tutorials.GetTutorialStep()); // the pointer on its unlock
                Steps.Do("UIInfoTimedBagsPanel.Signal_OnUnlockRelease");
                Assert.True(tutorials.IsInState(typeof(OpenTimedBagsTutorial)));
                Steps.Do("frames:600");
                Assert.Equal(1, tutorials.GetTutorialStep()); // the bag ready: the pointer on it
                Steps.Do("TutorialManager.Step");
                Assert.False(tutorials.IsInTutorial());
                Assert.True(tutorials.GetStateDone(typeof(OpenTimedBagsTutorial)));

                foreach (string step in new[] { "UITimedBagItem.Signal_OnBagRelease", "UIInfoTimedBagsPanel.Signal_OnOpenRelease", "UIOpenBagPage.Signal_OnBagTap", "frames:60" })
                    Steps.Do(step);
                Assert.Equal("page MainPage, popup none", Steps.Do("UIOpenBagPage.Signal_OnBackRelease"));
                Assert.Equal(0, Manager<TimedBagManager>.Get().FullSlotsNumber()); // the bag opened
                for (int i = 0; i < 20; i++) Boot.Frame();
            }
            FreshStart.Reset();
            using (var again = new Boot(server))
            {
                Assert.Null(again.Failure);
                Assert.Equal("page MainPage, popup none", Steps.Where());
                Assert.False(Manager<TutorialManager>.Get().IsInTutorial());
                Assert.True(Manager<TutorialManager>.Get().GetStateDone(typeof(OpenTimedBagsTutorial)));
            }
        }
    }
}
