/*
 * Runs the in-game shooting tutorial. OnStep(0) loads the stage and places the striker, the ball
 * and a single static target, and PreloadItemsCoroutine warms up animations and particles before
 * fading in and enabling input. A good swipe ending in OnSwipeState fires the shot. Update watches
 * the ball until the shot settles: a hit advances the tutorial, and a miss fades out and resets
 * the player and ball. OnExit starts real gameplay on tier index 1, while OnInterrupt tears the
 * scene down and flags interrupted so the next OnEnter steps the manager at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using soccer;

using Soccer;
using Soccer.Player;
using Soccer.Targets;
using Soccer.Ball;
using Soccer.Cameras;
using Soccer.Lighting;


public class ShootingRaceTutorial : InGameTutorial
{
    /// <summary>
    /// Public and static so it can be read without an instance: reset to 0 in OnEnter, raised in
    /// stages by PreloadItemsCoroutine and set to 1 when loading ends.
    /// </summary>
    public static float loadingPerc = 0.0f;
    /// <summary>
    /// Set true in OnEnter and cleared only when PreloadItemsCoroutine reaches its fade-in.
    /// </summary>
    public static bool loading = true;

    public GameObject TrailCamera;
    public Transform brokenTargetPrefab;

    /// <summary>
    /// Set on a target hit so Update's shot-completion check does not count the same hit again on
    /// later frames; cleared in OnEnter and OnInterrupt.
    /// </summary>
    private bool ShotDone = false;
    
    /// <summary>
    /// Gates the one-time warm-up in PreloadItemsCoroutine; nothing sets it back to true, so later
    /// runs on the same instance go straight to the fade-in.
    /// </summary>
    private bool firstTime = true;

    private string[] toolTipStart;
    private string[] toolTipEnd;

    /// <summary>
    /// Last step passed to OnStep, -1 before the first; Update times its automatic advance only
    /// while this is 0.
    /// </summary>
    private int currentStep = -1;

    /// <summary>
    /// Time when the post-load fade-in ends; 0 means loading has not finished, which keeps Update's
    /// idle timeout from running.
    /// </summary>
    private float loadedTime = 0;

    /// <summary>
    /// True while a good swipe is under way; blocks the step-0 timeout and is cleared when a shot
    /// settles.
    /// </summary>
    private bool swipeStarted = false;
    private bool targetDestroyed = false;

    private bool interrupted = false;

    /// <summary>
    /// Time at which Update shows the tap hand; a negative value means no hand is pending.
    /// </summary>
    private float showTapHandTime = -1;

    /// <summary>
    /// Resets every per-run field so a re-entered tutorial starts from a clean state, and locks
    /// player and goalkeeper input until loading finishes.
    /// </summary>
    public override void OnEnter()
    {
        WeatherManager.Instance.SetWeatherType(WeatherManager.WeatherType.Sunny);
        WeatherManager.Instance.SetupAutoConfigurableCharacters(false);

        loading = true;
        loadingPerc = 0;

        AssetBundleDownloadsManager.PauseAssetBundles();

        Manager<GameplayManager>.Get().GetStateData().goalkeeperInputs.inputsEnabled = false;
        Manager<GameplayManager>.Get().GetStateData().playerInputs.inputsEnabled = false;

        SoccerAnalyticsEvents.Instance.OnShootingRaceTutorialBegin();        

        toolTipStart = new string[] { 
            LocalizationManager.Instance.GetLocaleString("tutorial_sr_start_01"), 
            LocalizationManager.Instance.GetLocaleString("tutorial_sr_start_02") };

        toolTipEnd = new string[] { LocalizationManager.Instance.GetLocaleString("tutorial_sr_end_01") };

        ShotDone = false;


        // Two start tooltips plus one end tooltip give steps = 3, so OnStep receives 0 to 2.
        steps = toolTipStart.Length + toolTipEnd.Length;

        currentStep = -1;

        swipeStarted = false;
        targetDestroyed = false;

        loadedTime = 0;

        showTapHandTime = -1;

        GameManager.Instance.SetupForOffgame(false);
        TrailCamera.SetActive(true);

        // OnInterrupt tore the scene down, so after an interruption the manager is stepped forward
        // as soon as the state is entered again.
        if(interrupted)
        {
            Manager<TutorialManager>.Get().Step();
        }
    }

    /// <summary>
    /// Places the striker for a fresh shot; runs on step 0 and again after every missed shot.
    /// </summary>
    private void SetupPlayer()
    {
        data.playerShots.striker.gameObject.SetActive(true);
        data.playerShots.OnStartGame(data);
        data.playerShots.MoveToNextPosition(data, true);
        data.playerShots.PrepareNewShot(data);
        data.playerShots.PlaceStriker(true, data, true);

        data.playerShots.striker.localScale = Vector3.one * 0.9f;

        // Removing the handler before adding it leaves exactly one subscription, even though
        // SetupPlayer runs again after each miss.
        data.playerInputs.touchEvent -= OnSwipeState;
        data.playerInputs.touchEvent += OnSwipeState;
    }

    /// <summary>
    /// Puts the ball 0.126 units above the striker's start position and gives it the same goal
    /// plane and goal area that the striker uses.
    /// </summary>
    private void SetupBall()
    {
        data.ballPhysics.gameObject.SetActive(true);
        data.ballPhysics.OnStartGame(data);
        data.ballPhysics.goalPlane = data.playerShots.goalPlane;
        data.ballPhysics.goalArea = data.playerShots.goalArea;
        data.ballPhysics.SetPosition(data.playerShots.startPosition + Vector3.up * 0.126f);
    }

    /// <summary>
    /// Replaces all targets with one BallHelp target whose start and end positions are equal, turns
    /// off spawning and hides the wall.
    /// </summary>
    private void SetupTargets_Wall()
    {
        data.targetsManager.OnStartGame(data);

        List<soccer.target> targetList = new List<soccer.target>();

        position targetPos = new position{ x = -0.2d, y = 0.72f };

        soccer.target target_1 = new soccer.target { 
            category = soccer.target.class_enum.Ball, 
            grid_idx = 6,
            spawn_time = 0,
            pos = targetPos, 
            end_pos = targetPos, 
            type = soccer.target.type_enum.BallHelp
        };

        targetList.Add(target_1);

        data.targetsManager.cleanAllTarget();
        data.targetsManager.UpdateState(targetList);
        data.targetsManager.DisableSpawnLogic();

        data.wallManager.HideWall();

    }
    
    /// <summary>
    /// Started from the stage-load callback in OnStep(0). On first use it drives the striker
    /// through its shot and idle animations and spawns, then destroys, a broken-target prefab to
    /// preload its particles, raising loadingPerc through 0.1, 0.2, 0.4, 0.6, 0.8 and 0.99 between
    /// waits. Every run then fades in and enables input.
    /// </summary>
    IEnumerator PreloadItemsCoroutine()
    {
        if (firstTime)
        {
            firstTime = false;
            loadingPerc = .1f;

            yield return new WaitForSeconds(.05f);
            loading = true;
            loadingPerc = .2f;

            Manager<TutorialManager>.Get().StartUIAnimation("PointMain", 1.0f, 0.95f);
            UIRoot.Instance.MatchMakingPage.gameObject.SetActive(true);

            yield return new WaitForSeconds(.05f);
            loadingPerc = .4f;

            Transform brokenTarget = null;

            var strikerAnimator = data.playerShots.striker.GetComponent<Animator>();
            if (strikerAnimator != null)
            {
                // Each Play followed by Update(0.1) evaluates that state once, and the
                // end-of-frame wait lets the frame finish before the next state is played.
                strikerAnimator.Play("Shot_Weak");
                strikerAnimator.Update(.1f);
                yield return new WaitForEndOfFrame();
                strikerAnimator.Play("Shot");
                strikerAnimator.Update(.1f);
                yield return new WaitForEndOfFrame();
            }
            loadingPerc = .6f;

            if (brokenTargetPrefab != null)
            {
                // Parented to the striker 2 units up, then destroyed with all its children 0.15 s
                // later.
                brokenTarget = Transform.Instantiate(brokenTargetPrefab, data.playerShots.striker);
                brokenTarget.localPosition = new Vector3(0, 2, 0);
                brokenTarget.GetComponent<BrokenTarget>().PreloadParticles();

                yield return new WaitForSeconds(.15f);

                GameUtils.DestroyChildrenRecursive(brokenTarget, true);
                Destroy(brokenTarget.gameObject);
            }

            loadingPerc = .8f;

            if (strikerAnimator != null)
            {
                strikerAnimator.Play("Idle");
                strikerAnimator.Update(.1f);
                yield return new WaitForEndOfFrame();
            }
            loadingPerc = .99f;

            Manager<TutorialManager>.Get().EndAllUIAnimations();
            UIRoot.Instance.MatchMakingPage.gameObject.SetActive(false);

            yield return new WaitForSeconds(.25f);
        }

        loadingPerc = 1.0f;

        // Snaps to black with zero timings, then fades back to transparent; loadedTime is set 0.25
        // s ahead to match the fade's timing arguments.
        UIFader.FadeToBlack(0, 0);

        loading = false;
        UIFader.FadeToTransparent(.25f, .25f);
        loadedTime = TimeManager.time + .25f;

        data.playerInputs.EnableInputs();

        UIRoot.Instance.TutorialPage.button.gameObject.SetActive(false);

        // With two start tooltips this is skipped, because OnStep shows the same hand hint on the
        // last start step.
        if (toolTipStart.Length <= 1)
        {
            UIRoot.Instance.TutorialPage.Animate(data.cameraManager.cam.WorldToScreenPoint(data.ballPhysics.transform.position),
                data.cameraManager.cam.WorldToScreenPoint(data.targetsManager.GetActiveTargets()[0].transform.position), true);
        }
    }

    /// <summary>
    /// Sets striker lighting and camera state, enables the gameplay camera, selects tier index 1
    /// and starts ambient sounds and music; OnExit and OnInterrupt stop the sounds.
    /// </summary>
    void SetupOther()
    {
        data.lightManager.SetState(LightStates.Striker);
        data.cameraManager.SetState(CamStates.PrepareStriker);

        data.cameraManager.cam.enabled = true;

        TierData requestedTier = ConfigurationManager.Instance.tiersData[1];
        GameManager.Instance.CurrentTierId = requestedTier.id;        


        GameplaySounds gameSounds = gameplayManager.GetComponent<GameplaySounds>();
        gameSounds.PlayAmbientSound();
        gameSounds.StartRandomSounds();
        GameAudioManager.Instance.PlayIngameMusic();
    }

    /// <summary>
    /// Touch callback subscribed in SetupPlayer. A good swipe that is still moving (Exec) sets
    /// swipeStarted and cuts the hand animation short. A good swipe that ends fires the shot, but
    /// only while this state is the current tutorial state.
    /// </summary>
    private void OnSwipeState(PlayerInputs.TouchState state, bool isGood)
    {
        if (state == PlayerInputs.TouchState.End && isGood && Manager<TutorialManager>.Get().IsInState(typeof(ShootingRaceTutorial)))
        {
            int shotType = 0;

            // Input goes off before the shot, so no second swipe can fire until the miss handling
            // in Update turns it back on.
            data.playerInputs.DisableInputs();
            data.playerShots.ComputeShotData(data);
            data.playerShots.PrepareAnim(data, out shotType);
            float shootingDelay = data.playerShots.PlayShotTutorial();
            // The delay returned by PlayShotTutorial is passed to the ball negated.
            data.ballPhysics.Shot(data.playerShots.lastShot, 1.0f, -shootingDelay, true);
            data.cameraManager.SetState(CamStates.StrikerBallFollow);
        }
        if(state == PlayerInputs.TouchState.Exec && isGood)
        {
            swipeStarted = true;

            if(UIRoot.Instance.TutorialPage.animating)
            {
                UIRoot.Instance.TutorialPage.EndAnim();
            }
        }
    }

    /// <summary>
    /// Ends the tutorial by switching to off-game setup, restoring the background UI and starting
    /// gameplay on tier index 1 with its stage loaded internally; randomRange is simply that tier's
    /// id.
    /// </summary>
    public override void OnExit()
    {
        FakeServer.Instance.firstMatchAfterTutorial = true;

        SoccerAnalyticsEvents.Instance.OnTutorialStateDone();
        data.playerInputs.DisableInputs();

        DisableUnNeededObjects();        
        
        Manager<GameplayManager>.Get().GetStateData().cameraManager.cam.enabled = false;

        GameManager.Instance.SetupForOffgame(true);
        
        UIBackgroundController.Instance.gameObject.SetActive(true);
        UIBackgroundController.Instance.ReEnableElementsForFPS();

        TierData requestedTier = ConfigurationManager.Instance.tiersData[1];
        GameManager.Instance.CurrentTierId = requestedTier.id;
        UIMatchMakingPage.StageToLoad = requestedTier.stageName;
        UIMatchMakingPage.StageIsExternal = false;
        int randomRange = requestedTier.id;
        GameManager.Instance.StartGameplay(requestedTier, randomRange);

        // Matches the subscription made in SetupPlayer; OnInterrupt removes it the same way.
        data.playerInputs.touchEvent -= OnSwipeState;

        GameplaySounds gameSounds = gameplayManager.GetComponent<GameplaySounds>();
        gameSounds.StopAmbientSound();
        gameSounds.StopRandomSounds();
    }

    /// <summary>
    /// Tears the scene down without starting gameplay: it hides the hand and tooltip, undoes the
    /// shot, disables input and stops sounds. Setting interrupted makes the next OnEnter step the
    /// manager right away.
    /// </summary>
    public override void OnInterrupt()
    {
        ShotDone = false;

        Manager<GameplayManager>.Get().GetStateData().cameraManager.cam.enabled = false;
        GameManager.Instance.SetupForOffgame(true);
        
        UIRoot.Instance.TutorialPage.HideHand();
        UIRoot.Instance.TutorialPage.HideToolTip();


        data.ballPhysics.UndoShot();

        data.playerInputs.DisableInputs();

        DisableUnNeededObjects();

        data.playerInputs.touchEvent -= OnSwipeState;

        GameplaySounds gameSounds = gameplayManager.GetComponent<GameplaySounds>();
        gameSounds.StopAmbientSound();
        gameSounds.StopRandomSounds();

        interrupted = true;
    }

    /// <summary>
    /// Steps below toolTipStart.Length index toolTipStart, and later steps index toolTipEnd at step
    /// minus that length. With two start tooltips, step 0 builds the scene, step 1 shows the hand
    /// hint (or skips ahead if the target is already broken), and step 2 shows toolTipEnd[0] with
    /// the button.
    /// </summary>
    public override void OnStep(int step)
    {
        currentStep = step;

        // An empty toolTipStart still routes step 0 here, so the scene still gets built.
        if (step <= toolTipStart.Length - 1 || toolTipStart.Length == 0)
        {
            if (step == 0)
            {
                Manager<UIManager>.Get().GoToPage("TutorialInGamePage");

                // The coroutine starts only inside the load callback, so the warm-up and fade-in
                // run after the stage has loaded.
                StageGraphicManager.Instance.LoadStage("Stage_02", true, false, true, () =>
                {
                    Manager<StadiumPersonalization>.Get().UpdateStadiumPerosnalization(8);                    

                    StageGraphicManager.Instance.SetupIngameAmbientLight();
                    StartCoroutine(PreloadItemsCoroutine());
                });

                UI3DManager.Get().HideScene(true);

                if (toolTipStart.Length > 0)
                {
                    UIRoot.Instance.TutorialPage.ShowToolTip(toolTipStart[0]);
                }

                UIRoot.Instance.TutorialPage.button.gameObject.SetActive(false);

                DisableUnNeededObjects();
                SetupPlayer();
                SetupBall();
                SetupTargets_Wall();
                SetupOther();

                gameplayManager.ChangeGoalMaterials(gameplayManager.shooterModeMats);
            }
            else if (step == toolTipStart.Length - 1)
            {
                // Reached when the hit happened during step 0: Update's Step lands here, and this
                // Step moves straight on to the end tooltip.
                if (targetDestroyed)
                {
                    Manager<TutorialManager>.Get().Step();
                }
                else
                {
                    UIRoot.Instance.TutorialPage.ShowToolTip(toolTipStart[step]);
                    UIRoot.Instance.TutorialPage.button.gameObject.SetActive(false);

                    UIRoot.Instance.TutorialPage.Animate(data.cameraManager.cam.WorldToScreenPoint(data.ballPhysics.transform.position),
                    data.cameraManager.cam.WorldToScreenPoint(data.targetsManager.GetActiveTargets()[0].transform.position), true);
                }
            }
            else
            {
                UIRoot.Instance.TutorialPage.ShowToolTip(toolTipStart[step]);
            }
        }
        else
        {
            // End tooltips turn shooting off and show the page button.
            data.playerInputs.inputsEnabled = false;

            UIRoot.Instance.TutorialPage.button.gameObject.SetActive(true);
            UIRoot.Instance.TutorialPage.ShowToolTip(toolTipEnd[step - toolTipStart.Length]);
        }
    }


    /// <summary>
    /// Polls three things each frame: the step-0 idle timeout, shot completion and the delayed tap
    /// hand.
    /// </summary>
    void Update()
    {
        // If the player has not swiped 2.8 s after the fade-in ends, the tutorial advances to the
        // hand hint; for example, a loadedTime of 10.25 triggers once time passes 13.05.
        if (currentStep == 0 && loadedTime != 0 && TimeManager.time - loadedTime > 2.8f 
            && swipeStarted == false && targetDestroyed == false)
        {
            Manager<TutorialManager>.Get().Step();
        }

        // A hit is judged 0.5 s after the shot duration and a miss after 0.7 s; with a
        // shotDuration of 1.2, a miss is judged once shotTime exceeds 1.9.
        float delayCheck = 0.7f;

        if (data.ballPhysics.hasHitTarget)
        {
            delayCheck = 0.5f;
        }

        // endShotTime must be set and already in the past, and ShotDone must still be false.
        if (!ShotDone && data.ballPhysics.shotTime > data.ballPhysics.shotDuration + delayCheck
            && data.ballPhysics.endShotTime < TimeManager.time && data.ballPhysics.endShotTime != 0)
        {
            swipeStarted = false;

            if (data.ballPhysics.hasHitTarget)
            {
                targetDestroyed = true;
                ShotDone = true;

                // Advances past the start tooltips and schedules the tap hand 2 s later.
                Manager<TutorialManager>.Get().Step();

                showTapHandTime = TimeManager.time + 2;
            }
            else
            {
                // On a miss the screen fades out and back. The callback resets the ball, striker,
                // camera and input, then restarts the hand hint. Targets are not rebuilt, so the
                // hint reuses the first active target.
                UIFader.FadeInAndOut(0f, 0.2f, 0.2f, delegate (bool value)
                {
                    data.ballPhysics.UndoShot();

                    data.playerInputs.EnableInputs();

                    SetupPlayer();
                    SetupBall();
                    SetupOther();

                    if(UIRoot.Instance.TutorialPage != null)
                    {
                        UIRoot.Instance.TutorialPage.Animate(data.cameraManager.cam.WorldToScreenPoint(data.ballPhysics.transform.position),
                        data.cameraManager.cam.WorldToScreenPoint(data.targetsManager.GetActiveTargets()[0].transform.position), true);
                    }
        
                }, false);
                
                // UndoShot also runs here straight away, before the fade callback fires.
                data.ballPhysics.UndoShot();

                SoccerAnalyticsEvents.Instance.OnTutorialShootingRaceWrongShot();
            }
        }

        // Fires only once: the time is reset to -1 before the hand is shown.
        if (showTapHandTime > 0)
        {
            if(TimeManager.time > showTapHandTime)
            {
                showTapHandTime = -1;

                UIRoot.Instance.TutorialPage.ShowHand();
            }
        }
        
    }
}
