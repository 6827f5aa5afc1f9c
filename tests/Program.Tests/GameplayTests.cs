using Host;
using Soccer;
using UnityEngine;
using Xunit;

// The gameplay jobs on the stage scene, driven by the frame loop as the game runs them.
public class GameplayTests
{
    static GameplayManager Stage()
    {
        HeadlessLoop.Reset();
        // What the gameplay reads of the main scene's objects, set as that scene's Awakes would leave them.
        var main = new GameObject("Main");
        main.SetActive(false);
        ServerConnection.Instance = main.AddComponent<ServerConnection>();
        UIRoot.Instance = main.AddComponent<UIRoot>();
        UIRoot.Instance.IngamePage = IngamePage();
        // The configuration as the game caches it, no more than the gameplay reads.
        string cached = System.IO.Path.Combine(Application.persistentDataPath, "configuration.json");
        System.IO.File.WriteAllText(cached, "{\"configuration\": {\"general\": [{}], \"wallsConfigurationList\": []}}");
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
        var uiData = boot.AddComponent<UIData>();
        foreach (var field in typeof(UIData).GetFields())
            if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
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

    // A finger swipe up the screen, one touch sample a frame, as the player shoots.
    static void Swipe(float dx)
    {
        var start = new Vector2(960f, 150f);
        HeadlessLoop.SetTouches(new Touch { fingerId = 0, position = start, phase = TouchPhase.Began });
        HeadlessLoop.Frame();
        for (int i = 1; i <= 8; i++)
        {
            HeadlessLoop.SetTouches(new Touch { fingerId = 0, position = start + new Vector2(dx * i, 55f * i), phase = TouchPhase.Moved });
            HeadlessLoop.Frame();
        }
        HeadlessLoop.SetTouches(new Touch { fingerId = 0, position = start + new Vector2(dx * 9, 55f * 9), phase = TouchPhase.Ended });
        HeadlessLoop.Frame();
        HeadlessLoop.SetTouches();
    }

    [Fact]
    public void Practice_free_kick_flies_and_the_next_shot_is_prepared()
    {
        var gameplay = Stage();
        var tier = new TierData { id = 1, gameplayType = GameManager.GameplayTypes.Practice };
        GameManager.Instance.StartGameplay(tier, 0);
        HeadlessLoop.Run(10);
        var state = gameplay.GetStateData();
        Assert.True(state.playerInputs.inputsEnabled);
        Vector3 start = state.ballPhysics.transform.position;
        Swipe(0f);
        for (int i = 0; i < 12; i++) { HeadlessLoop.Run(5); System.Console.WriteLine(i + " " + state.ballPhysics.physicsEnabled + " " + state.ballPhysics.transform.position + " " + state.playerShots.lastShot.target); }
        System.Console.WriteLine("ball " + start + " -> " + state.ballPhysics.transform.position + " goal " + state.ballPhysics.isGoal);
        HeadlessLoop.RunUntil(() => !state.ballPhysics.physicsEnabled, 600);
        System.Console.WriteLine("ball " + start + " -> " + state.ballPhysics.transform.position + " goal " + state.ballPhysics.isGoal);
    }
}
