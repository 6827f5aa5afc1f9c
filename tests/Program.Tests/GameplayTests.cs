using System.Collections.Generic;
using Host;
using Soccer;
using Soccer.Targets;
using UnityEngine;
using Xunit;

// The gameplay jobs on the stage scene, driven by the frame loop as the game runs them.
public class GameplayTests
{
    // Every sheet the configuration parse reads, empty but for the one bot skill level the matches use.
    const string Configuration = "{\"configuration\": {" +
        "\"general\": [{}], \"social\": [{}], \"wallsConfigurationList\": [], \"purchasesOtherList\": [], \"purchasesList\": [], \"purchasesExtraProducts\": [], " +
        "\"playerMatchesList\": [], \"levelsList\": [], \"leaderboardsPrizesBonus\": [], \"dailySpin\": [], \"wheelItemsDistribution\": [], \"ballsList\": [], " +
        "\"ballsBonusList\": [], \"customItemsModifiers\": [], \"customizationList\": [], \"skillsList\": [], \"bagsList\": [], \"achievementsList\": [], " +
        "\"targetsData\": [], \"cupEventsList\": [], \"cupEventsStagesList\": [], \"cupEventsCupTypes\": [], \"weatherCareer\": [], \"officialKitsOrdering\": [], " +
        "\"AISkillsStrikerSR\": [{\"skillLevel\": {\"_value\": \"very_easy\"}}], \"AISkillsStrikerFK\": [{\"skillLevel\": {\"_value\": \"very_easy\"}}], " +
        "\"AISkillsGoalkeeper\": [{\"skillLevel\": {\"_value\": \"very_easy\"}}]}}";

    static GameplayManager Stage()
    {
        HeadlessLoop.Reset();
        GameManager.BotEnabled = false;
        // What the gameplay reads of the main scene's objects, set as that scene's Awakes would leave them.
        var main = new GameObject("Main");
        main.SetActive(false);
        ServerConnection.Instance = main.AddComponent<ServerConnection>();
        UIRoot.Instance = main.AddComponent<UIRoot>();
        UIRoot.Instance.IngamePage = IngamePage();
        UIRoot.Instance.continuePlayPanel = new GameObject("ContinuePlayPanel");
        UIRoot.Instance.continuePlayPanel.SetActive(false);
        UIRoot.Instance.continuePlayPanel.AddComponent<UIContinuePlayPanel>();
        // The configuration as the game caches it, no more than the gameplay reads.
        string cached = System.IO.Path.Combine(Application.persistentDataPath, "configuration.json");
        System.IO.File.WriteAllText(cached, Configuration);
        new GameObject("Configuration").AddComponent<ConfigurationManager>();
        HeadlessLoop.Frame();
        System.IO.File.Delete(cached);
        var boot = new GameObject("Boot");
        boot.SetActive(false);
        boot.AddComponent<TimeManager>();
        boot.AddComponent<GameManager>();
        boot.AddComponent<DevicePerformanceEvaluator>();
        boot.AddComponent(typeof(GameManager).Assembly.GetType("SpecialEventsManager"));
        boot.AddComponent<soccer.PlayerCustomizationDataHolder>();
        boot.AddComponent<TutorialManager>().tutorialUIItems = new GameObject("TutorialUI");
        boot.AddComponent<GameAudioManager>().AUDIO_SOURCES = 4;
        boot.AddComponent<AchievementsManager>();
        boot.AddComponent<SoccerAnalyticsEvents>();
        boot.AddComponent<SpecialEventsDownloadsManager>();
        boot.AddComponent<BallsManager>();
        boot.AddComponent<LocalizationManager>().localizationFile = new TextAsset("<texts><language id=\"en\"></language></texts>");
        var uiData = boot.AddComponent<UIData>();
        foreach (var field in typeof(UIData).GetFields())
            if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                field.SetValue(uiData, System.Activator.CreateInstance(field.FieldType));
        uiData.IngameSpeedArrows.AddRange(new[] { new Sprite(), new Sprite(), new Sprite() });
        boot.AddComponent<PlayWithFriendsManager>().enabled = false;
        boot.SetActive(true);
        new GameObject("UIManager").AddComponent<UIManager>();
        StageScene.Build();
        HeadlessLoop.Frame();
        return Manager<GameplayManager>.Get();
    }

    // The in-game page with each of its widgets, each in a group of its own as the page lays them out.
    static UIIngamePage IngamePage()
    {
        var page = new GameObject("IngamePage", typeof(RectTransform)).AddComponent<UIIngamePage>();
        foreach (var field in typeof(UIIngamePage).GetFields())
        {
            if (field.FieldType != typeof(GameObject) && !typeof(Component).IsAssignableFrom(field.FieldType)) continue;
            var group = new GameObject(field.Name + "Group", typeof(RectTransform));
            group.transform.SetParent(page.transform, false);
            var widget = new GameObject(field.Name, typeof(RectTransform));
            widget.transform.SetParent(group.transform, false);
            field.SetValue(page, field.FieldType == typeof(GameObject) ? (object)widget : widget.AddComponent(field.FieldType));
        }
        return page;
    }

    // A finger swipe up from the ball towards a point, one touch sample a frame: its direction aims, its length (inches) lifts the ball.
    static void SwipeAt(GameplayManager.StateData state, Vector3 aim, float inches = 1.6f)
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
        Vector2 end = new Vector2((lo + hi) * 0.5f, y);
        HeadlessLoop.SetTouches(new Touch { fingerId = 0, position = start, phase = TouchPhase.Began });
        HeadlessLoop.Frame();
        for (int i = 1; i <= 8; i++)
        {
            HeadlessLoop.SetTouches(new Touch { fingerId = 0, position = Vector2.Lerp(start, end, i / 9f), phase = TouchPhase.Moved });
            HeadlessLoop.Frame();
        }
        HeadlessLoop.SetTouches(new Touch { fingerId = 0, position = end, phase = TouchPhase.Ended });
        HeadlessLoop.Frame();
        HeadlessLoop.SetTouches();
    }

    // The swipe length (inches) that lifts the ball to a height at the goal: a perfect length gives about a metre, longer ones more.
    static float Lift(GameplayManager.StateData state, float height)
    {
        var lengths = Soccer.Cameras.CameraManager.Instance.GetCurrentCamFovData().perfectTouchLengths;
        var distance = state.playerShots.GetCurrentDistance();
        float perfect = distance == Soccer.Player.PlayerShots.Distance.Near ? lengths.near : distance == Soccer.Player.PlayerShots.Distance.Mid ? lengths.med : lengths.far;
        float max = distance == Soccer.Player.PlayerShots.Distance.Near ? Soccer.Soccer.shotMaxHeightNear : distance == Soccer.Player.PlayerShots.Distance.Mid ? Soccer.Soccer.shotMaxHeightMid : Soccer.Soccer.shotMaxHeightFar;
        if (height > 1.6f) return perfect + (height - Soccer.Soccer.shotPerfectHeight) / (max - Soccer.Soccer.shotPerfectHeight) * perfect * 1.4f;
        if (height > 0.9f) return perfect + 0.1f;
        return perfect - perfect * 0.51f * Mathf.Pow(Soccer.Soccer.shotPerfectHeight - height, 0.25f);
    }

    // Shots at a bullseye, lifted to its height, with the most accurate ball, until one is hit;
    // gives the targets that stood before the hitting shot.
    static List<int> HitABullseye(GameplayManager.StateData state, int shots)
    {
        state.playerShots.ballAccuracy = 10;
        var before = new List<int>();
        for (int shot = 0; shot < shots && state.ballPhysics.playerStats.score == 0; shot++)
        {
            HeadlessLoop.RunUntil(() => state.playerInputs.inputsEnabled && !state.ballPhysics.physicsEnabled, 300);
            var targets = state.targetsManager.GetActiveTargets();
            before = targets.ConvertAll(t => t.uniqueId);
            var bullseyes = targets.FindAll(t => t.targetType == TargetType.Bullseye);
            SwipeAt(state, bullseyes[0].transform.position, Lift(state, bullseyes[0].transform.position.y));
            HeadlessLoop.RunUntil(() => state.ballPhysics.physicsEnabled, 120);
            HeadlessLoop.RunUntil(() => !state.ballPhysics.physicsEnabled, 600);
        }
        return state.ballPhysics.playerStats.score > 0 ? before : null;
    }

    static TierData Tier(GameManager.GameplayTypes type)
    {
        var tier = new TierData { id = 3, gameplayType = type };
        ConfigurationManager.Instance.tiersData = new Dictionary<int, TierData> { { tier.id, tier } };
        GameManager.Instance.CurrentTierId = tier.id;
        return tier;
    }

    [Fact]
    public void Free_kick_against_a_bot_is_decided_and_ends_the_turn()
    {
        var gameplay = Stage();
        Tier(GameManager.GameplayTypes.Penaltykick);
        GameManager.BotEnabled = true;
        GameManager.Instance.StartMultiplayerGameplayConfirm(GameManager.GameplayTypes.Penaltykick, true);
        HeadlessLoop.Run(10);
        var state = gameplay.GetStateData();
        Assert.Equal(GameplayManager.OtherState.GoalkeeperThink, gameplay.GetOtherPlayerState());

        SwipeAt(state, gameplay.goalCenter.position + new Vector3(1f, 1f, 0f));
        Assert.True(HeadlessLoop.RunUntil(() => state.ballPhysics.physicsEnabled, 120));
        bool plunged = false;
        HeadlessLoop.RunUntil(() => { plunged |= gameplay.GetOtherPlayerState() == GameplayManager.OtherState.GoalkeeperPlunge; return !state.ballPhysics.physicsEnabled; }, 600);
        Assert.True(plunged);
        Assert.True(state.ballPhysics.isGoal || state.ballPhysics.gkCollided);
        Assert.True(HeadlessLoop.RunUntil(() => gameplay.GetOtherPlayerState() == GameplayManager.OtherState.WaitEndTurnGoalkeeper, 600));
    }

    [Fact]
    public void Shooting_race_against_a_bot_spawns_targets_and_counts_a_hit()
    {
        var gameplay = Stage();
        Tier(GameManager.GameplayTypes.TargetRace);
        GameManager.BotEnabled = true;
        GameManager.Instance.StartMultiplayerGameplayConfirm(GameManager.GameplayTypes.TargetRace, true);
        HeadlessLoop.Run(10);
        var state = gameplay.GetStateData();
        Assert.Contains(state.targetsManager.GetActiveTargets(), t => t.targetType == TargetType.Bullseye);

        var before = HitABullseye(state, 5);
        Assert.NotNull(before);
        Assert.False(before.TrueForAll(id => state.targetsManager.GetActiveTargets().Exists(t => t.uniqueId == id)));
        Assert.True(state.otherBallPhysics.playerStats.shots > 0);
    }

    [Fact]
    public void Practice_shots_at_targets_come_one_after_another_without_an_opponent()
    {
        var gameplay = Stage();
        GameManager.Instance.GameplayTypeForOffgame = GameManager.GameplayTypes.TargetRace;
        GameManager.Instance.StartGameplay(Tier(GameManager.GameplayTypes.Practice), 0);
        HeadlessLoop.Run(10);
        var state = gameplay.GetStateData();
        Assert.Equal(GameplayManager.OtherState.Disabled, gameplay.GetOtherPlayerState());
        Vector3 spot = state.ballPhysics.transform.position;

        // a short swipe: a shot along the ground, under every target
        SwipeAt(state, gameplay.goalCenter.position, 0.6f);
        Assert.True(HeadlessLoop.RunUntil(() => state.ballPhysics.physicsEnabled, 120));
        Assert.True(HeadlessLoop.RunUntil(() => !state.ballPhysics.physicsEnabled, 600));
        Assert.False(state.ballPhysics.hasHitTarget);
        HeadlessLoop.Run(5);
        Assert.True(state.playerInputs.inputsEnabled);
        Assert.Equal(spot, state.ballPhysics.transform.position);
        Assert.Equal(1, state.ballPhysics.playerStats.shots);
        Assert.False(state.otherBallPhysics.gameObject.activeSelf);
    }

    [Fact]
    public void Crossbar_challenge_takes_a_life_for_a_miss_and_stops_when_none_are_left()
    {
        var gameplay = Stage();
        var tier = Tier(GameManager.GameplayTypes.MiniGame);
        tier.miniGameType = GameplayManager.MiniGameType.Crossbar;
        tier.miniGameData = new MiniGameData { minigameType = GameplayManager.MiniGameType.Crossbar, useLifesLimit = true, lifesLimit = 2,
            crossbarChallengeConfig = new CrossbarChallengeConfig { crossbarActivePortion = 0.3f, activePortionMaxSpeed = 1f } };
        GameManager.Instance.CurrentCareerStageData = new CareerStageData { ID = 1, minigameData = tier.miniGameData };
        GameManager.Instance.StartGameplay(tier, 0);
        HeadlessLoop.Run(10);
        var state = gameplay.GetStateData();
        var crossbar = Manager<CrossbarChallengeManager>.Get();
        Assert.True(crossbar.ChallengeOngoing());
        Assert.Equal(2, state.miniGameData.lifesRemaining);

        for (int life = 2; life > 0; life--)
        {
            HeadlessLoop.RunUntil(() => state.playerInputs.inputsEnabled && !UIRoot.Instance.IngamePage.IsCountdownActive(), 600);
            SwipeAt(state, gameplay.goalCenter.position, 0.6f); // along the ground, under the bar
            Assert.True(HeadlessLoop.RunUntil(() => state.ballPhysics.physicsEnabled, 120));
            Assert.True(HeadlessLoop.RunUntil(() => !state.ballPhysics.physicsEnabled, 600));
            Assert.Equal(life - 1, state.miniGameData.lifesRemaining);
        }
        HeadlessLoop.Run(5);
        Assert.False(state.playerInputs.inputsEnabled);
        Assert.True(UIRoot.Instance.continuePlayPanel.activeSelf);
        Assert.Equal(0, UIRoot.Instance.IngamePage.PlayerHits);
    }

    [Fact]
    public void Target_waves_hold_four_or_five_targets_in_distinct_cells_their_type_allows()
    {
        var gameplay = Stage();
        GameManager.Instance.GameplayTypeForOffgame = GameManager.GameplayTypes.TargetRace;
        GameManager.Instance.StartGameplay(Tier(GameManager.GameplayTypes.Practice), 0);
        var state = gameplay.GetStateData();
        for (int seed = 1; seed <= 30; seed++)
        {
            state.targetsManager.cleanAllTarget();
            state.randomSeed = seed;
            state.targetsManager.OnStartGame(state);
            HeadlessLoop.Run(2);
            var targets = state.targetsManager.GetActiveTargets();
            Assert.InRange(targets.Count, 4, 5);
            var cells = new HashSet<(int, int)>();
            foreach (var target in targets)
            {
                Assert.True(cells.Add(((int)target.cellColumn, (int)target.cellRow)));
                var spawn = target.targetTypeData.spawnData;
                Assert.True((spawn.validColumns >> (int)target.cellColumn & 1) == 1, target.targetType + " in column " + target.cellColumn);
                Assert.True((spawn.validRows >> (int)target.cellRow & 1) == 1, target.targetType + " in row " + target.cellRow);
            }
        }
    }

    [Fact]
    public void Bot_free_kick_against_the_players_goalkeeper_is_dived_for_and_ends_the_turn()
    {
        var gameplay = Stage();
        Tier(GameManager.GameplayTypes.Penaltykick);
        GameManager.BotEnabled = true;
        GameManager.Instance.StartMultiplayerGameplayConfirm(GameManager.GameplayTypes.Penaltykick, false);
        var state = gameplay.GetStateData();
        Assert.Same(state.goalkeeper, gameplay.GetActiveGoalkeeper());

        // the bot shoots; the player dives with a swipe across the goal while the ball flies
        Assert.True(HeadlessLoop.RunUntil(() => state.otherBallPhysics.physicsEnabled && state.goalkeeperInputs.inputsEnabled, 600));
        var from = new Vector2(Screen.width * 0.5f, Screen.height * 0.4f);
        HeadlessLoop.SetTouches(new Touch { fingerId = 0, position = from, phase = TouchPhase.Began });
        HeadlessLoop.Frame();
        for (int i = 1; i <= 4; i++)
        {
            HeadlessLoop.SetTouches(new Touch { fingerId = 0, position = from + new Vector2(60f, 30f) * i, phase = TouchPhase.Moved });
            HeadlessLoop.Frame();
        }
        HeadlessLoop.SetTouches(new Touch { fingerId = 0, position = from + new Vector2(300f, 150f), phase = TouchPhase.Ended });
        HeadlessLoop.Frame();
        HeadlessLoop.SetTouches();
        Assert.False(state.goalkeeperInputs.inputsEnabled);
        Assert.True(state.otherBallPhysics.physicsEnabled);

        Assert.True(HeadlessLoop.RunUntil(() => gameplay.GetOtherPlayerState() == GameplayManager.OtherState.WaitEndTurnStriker, 900));
    }

    [Fact]
    public void A_swipe_aims_the_shot_with_its_direction_and_lifts_it_with_its_length()
    {
        var gameplay = Stage();
        GameManager.Instance.GameplayTypeForOffgame = GameManager.GameplayTypes.TargetRace;
        GameManager.Instance.StartGameplay(Tier(GameManager.GameplayTypes.Practice), 0);
        var state = gameplay.GetStateData();
        state.playerShots.ballAccuracy = 10;
        var shots = new List<Vector3>();
        foreach (var (x, inches) in new[] { (-2f, 0.6f), (2f, 1.6f), (0.5f, 2.6f) })
        {
            Assert.True(HeadlessLoop.RunUntil(() => state.playerInputs.inputsEnabled && !state.ballPhysics.physicsEnabled, 300));
            SwipeAt(state, gameplay.goalCenter.position + new Vector3(x, 0f, 0f), inches);
            Assert.True(HeadlessLoop.RunUntil(() => state.ballPhysics.physicsEnabled, 120));
            shots.Add(state.playerShots.lastShot.target);
            HeadlessLoop.RunUntil(() => !state.ballPhysics.physicsEnabled, 600);
        }
        Assert.Equal(-2f, shots[0].x, 0.3f);
        Assert.Equal(2f, shots[1].x, 0.3f);
        Assert.Equal(0.5f, shots[2].x, 0.3f);
        Assert.True(shots[0].y < 0.2f);
        Assert.True(shots[1].y > 0.8f && shots[1].y < 1.3f);
        Assert.True(shots[2].y > 1.6f);
    }
}
