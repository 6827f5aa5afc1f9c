// The career's parts of the main scene: the fader and the loader, the 3D career map (its camera, stadiums, stages and player
// label), and the tutorials' states with the texts and items they read.
using System.Collections.Generic;
using Soccer.Lighting;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void CareerParts(Transform uiManager, UIRoot uiRoot, GameObject managers)
        {
            Add<UIFader>(managers);
            Wire(Inactive("UILoader", managers.transform).AddComponent<UILoader>(), 1); // it switches its own object off until a loading starts
            Career3D(managers);
            managers.GetComponent<UIData>().DefaultAvatarSprite = BlankSprite(); // a friend's avatar until its own comes (none is served)
            Tutorials(managers, uiRoot);
            UITierItem careerTier = uiRoot.careerTierPanel.GetComponent<UICareerTierPanel>().tierItem;
            careerTier.btnsEnabled = true; // no scroller picks it: its buttons are on
            TierClips(careerTier);
            careerTier.gameObject.SetActive(true); // a part of the panel, shown with it
            var career = uiRoot.Career3DPage;
            career.friendsAboveUi = new UICareerFriend[3];
            career.friendsBellowUi = new UICareerFriend[3];
            for (int i = 0; i < 3; i++)
            {
                career.friendsAboveUi[i] = Child<UICareerFriend>(career.transform, "FriendAbove" + i);
                career.friendsBellowUi[i] = Child<UICareerFriend>(career.transform, "FriendBelow" + i);
            }
            // A chapter's last stage won a first time: its two texts animated on the fullscreen panel, each animator on its text.
            foreach (var (animator, text) in new[] { (career.stageTextAnimator, career.stageText), (career.completedTextAnimator, career.completedText) })
            {
                animator.transform.SetParent(career.FullscreenPanel.transform, false);
                animator.gameObject.SetActive(true);
                animator.text = text;
            }

            // The career's health bar: a dot for each of the lives the server gives at most.
            uiRoot.careerHealthUI = Child<CareerHealthBarHandler>(uiManager, "CareerHealthBar");
            uiRoot.careerHealthUI.gameObject.SetActive(true);
            for (int i = 1; i <= 5; i++)
            {
                var dot = Inactive("Dot" + i, uiRoot.careerHealthUI.healthBarRoot.transform);
                dot.AddComponent<Animator>();
                dot.AddComponent<HealthBarDotHandler>();
                var fill = Inactive("Fill", dot.transform);
                fill.AddComponent<Image>();
                fill.AddComponent<ImageFillerAnimatorScript>();
            }
            // A stage's prize, endless matches bought: the prize acquired and acquisition feedback panels' icons, blank art (their size is the icon's).
            uiRoot.prizeAcquiredPanel.GetComponent<UIPrizeAcquiredPanel>().iconProduct.sprite = BlankSprite();
            uiRoot.acquisitionFeedbackGo.GetComponent<UIAcquisitionFeedbackPopup>().iconProduct.sprite = BlankSprite();
        }

        // The tutorial's states under the TutorialManager, in their order (the id a state goes on to is its own plus one;
        // FreeKicksUnlocked goes on to FreeKicksMain, 8, as the timed bags tutorials do before the free kicks match), its texts panel.
        // The free kicks tier's press enters the goalkeeping tutorial, whose exit plays the bot match; the match's end steps it on to
        // the timed bags tutorials, which go on by their pointer's taps, the bag's tap and unlock, and the bag's cooldown.
        static void Tutorials(GameObject managers, UIRoot uiRoot)
        {
            var tutorials = managers.GetComponent<TutorialManager>();
            tutorials.hardTutorialsIds = new List<int> { 5 }; // the shooting race tutorial, loaded behind the wait connection panel (its Camp)
            tutorials.uiTexts = Child<TutorialUITexts>(managers.transform, "TutorialTexts");
            tutorials.uiTexts.gameObject.SetActive(true);
            tutorials.tutorialUIItems.AddComponent<CanvasGroup>();
            uiRoot.TutorialPage.button.onClick.AddListener(tutorials.Step); // the tutorial page's continue button: the state's next step
            tutorials.tutorialUIItems.AddComponent<Image>();
            tutorials.tutorialUIItems.AddComponent<Button>().onClick.AddListener(tutorials.Step); // the pointer its animations show: a tap on it, the next step
            var states = Inactive("TutorialStates", managers.transform).transform;
            int id = 5;
            foreach (var (type, steps) in new (System.Type, int)[] { (typeof(ShootingRaceTutorial), 0), (typeof(MatchWithBotShootingRace), 0),
                (typeof(FreeKicksUnlocked), 10), (typeof(FreeKicksTutorialMain), 0), (typeof(GoalkeepingTutorial), 0), (typeof(MatchWithBotFreeKicks), 0),
                (typeof(BeforeTimedBagsTutorial), 0), (typeof(TimedBagsTutorial), 3), (typeof(OpenTimedBagsTutorial), 2) })
            {
                var state = (TutorialState)Child(states, type.Name, type, 1);
                state.id = id++;
                state.steps = steps;
                state.saveStateOnServer = true;
                state.autoStepWhenEntered = type == typeof(ShootingRaceTutorial) || type == typeof(FreeKicksUnlocked) || type == typeof(GoalkeepingTutorial)
                    || type == typeof(TimedBagsTutorial) || type == typeof(OpenTimedBagsTutorial);
                // The shooting race tutorial's exit starts its match against the bot; the timed bags tutorials go on to the next.
                state.autoNextStateWhenExited = type == typeof(ShootingRaceTutorial) || type == typeof(BeforeTimedBagsTutorial) || type == typeof(TimedBagsTutorial);
                if (state is ShootingRaceTutorial race) race.brokenTargetPrefab.gameObject.AddComponent<Soccer.Targets.BrokenTarget>(); // preloaded at the start
            }
        }

        // Career3DManager with the drag handler, the camera following it, the stadiums (one per chapter, its stage placeholders)
        // and the stages (one per stage, its medals, padlock and player label placeholder).
        static void Career3D(GameObject managers)
        {
            var root = Inactive("Career3D", managers.transform);
            var camera = Inactive("Career3DCamera", root.transform);
            camera.AddComponent<Camera>();
            camera.SetActive(false);

            var stadium = Prefab<CareerStagesConfigPosExtrapolator>("CareerStadium");
            var buttons = stadium.GetComponent<CareerStagesConfigPosExtrapolator>().buttonRootTr;
            for (int i = 0; i < 10; i++) Inactive("Button" + i, buttons).transform.localPosition = new Vector3(i * 10f, 0f, 0f);

            var stage = new GameObject("CareerStage", typeof(MeshRenderer));
            stage.SetActive(false);
            Object.DontDestroyOnLoad(stage);
            var states = stage.AddComponent<StateMaterialChanger>();
            states.allStateMaterials = new List<StateMaterialChanger.StateMaterial>();
            foreach (var state in new[] { "Off", "On" })
                states.allStateMaterials.Add(new StateMaterialChanger.StateMaterial { stateName = state, stateMaterial = new Material((Shader)null) });
            ((Click3DController)Wire(stage.AddComponent<Click3DController>(), 0)).Caller = stage;
            var stageInstance = stage.AddComponent<Career3DStageInstance>();
            stageInstance.stateChanger = states;
            Wire(stageInstance, 1);
            // The stage's friends group makes a label for each friend there (its avatar and plus), tapped on the map.
            var friendLabel = Prefab<UIFriendLabel>("FriendLabel");
            ((Click3DController)Wire(friendLabel.AddComponent<Click3DController>(), 0)).Caller = friendLabel;
            stageInstance.friendsGroup.labelPrefab = friendLabel.GetComponent<UIFriendLabel>();

            var manager = root.AddComponent<Career3DManager>();
            manager.quantizedDragMovementHandler = Add<QuantizedDragMovementHandler>(root);
            manager.career3DCamera = camera.AddComponent<QuantizedDragMovementFollower>();
            manager.career3DStadiumHandler = Add<Career3DStadiumHandler>(Inactive("Stadiums", root.transform));
            manager.career3DStadiumHandler.stadiumPrefab = stadium.GetComponent<CareerStagesConfigPosExtrapolator>();
            manager.career3DStageHandler = Add<Career3DStageHandler>(Inactive("Stages", root.transform));
            var instantiator = Add<Career3DStageInstantiator>(Inactive("StageInstances", root.transform));
            instantiator.stagePrefab = stageInstance;
            instantiator.careerCamera = camera;
            manager.career3DStageHandler.instantiator = instantiator;
            var label = Inactive("PlayerLabelCanvas", root.transform);
            manager.playerLabelCanvas = label.AddComponent<Canvas>();
            label.AddComponent<CanvasGroup>();
            manager.uiPlayerLabel = Add<UIPlayerLabel>(label);
            Wire(manager, 0);
        }
    }
}
