/*
 * Runs the goalkeeping tutorial, in which a scripted opponent takes one fixed penalty shot and the
 * player must swipe to save it. OnStep drives the stages: step 0 loads the stage, hides every
 * actor and then re-enables only those this scene needs; the last intro step fires the shot; late
 * steps show the closing tooltip. Update watches the ball each frame. It starts slow motion,
 * enables input once time has slowed, shows the swipe hint, and eases time back to normal after a
 * save. It advances the tutorial when the shot begins and when the ball drops near the ground.
 * OnSwipeState, hooked to the goalkeeper inputs, performs the dive and also advances the tutorial.
 */
using UnityEngine;
using Soccer;
using Soccer.Goalkeeper;
using Soccer.Player;
using Soccer.Lighting;
using DALTETEC.Math;
using Soccer.Cameras;

public class GoalkeepingTutorial : InGameTutorial {
    /// <summary>
    /// Intro tooltips shown during the early steps. The step count is derived from their number, so
    /// adding one shifts the shot and closing steps by one.
    /// </summary>
    string[] toolTipStart;
    string toolTipMid;
    string toolTipEnd;
    /// <summary>
    /// True from the moment slow motion first brings the time multiplier below 1 until the ball
    /// falls under 0.3 units of height. While it is true, Update checks the swipe every frame.
    /// </summary>
    bool readyToPlunge;
    bool slowDownTimeStarted;
    /// <summary>
    /// Unscaled seconds accumulated while a save speeds time back up. Only OnEnter resets it.
    /// </summary>
    float timeSinceSpeedUpTimeStart;
    bool showToolTip;
    float showToolTipTime;
    bool slowedDown;
    bool handShown;
    float toolTipShowTime;
    bool earlySave;
    /// <summary>
    /// Time multiplier captured on the first frame a save is detected; -1 means none captured yet.
    /// </summary>
    float timeMultAtSave = -1f;

    public GoalkeepingTutorial() :base() {

    }


    public override void OnEnter() {
        WeatherManager.Instance.SetWeatherType(WeatherManager.WeatherType.Sunny);
        WeatherManager.Instance.SetupAutoConfigurableCharacters(false);

        // Every per-run flag is reset here, because the same instance can be entered again.
        showToolTip = false;
        
        showToolTipTime = 0f;
        slowedDown = false;
        handShown = false;
        toolTipShowTime = 0f;
        timeMultAtSave = -1f;
        earlySave = false;

        readyToPlunge = false;
        slowDownTimeStarted = false;
        timeSinceSpeedUpTimeStart = 0f;
        
        toolTipMid = LocalizationManager.Instance.GetLocaleString("tutorial_fk_mid");
        toolTipStart = new string[] { LocalizationManager.Instance.GetLocaleString("tutorial_fk_start_01"), LocalizationManager.Instance.GetLocaleString("tutorial_fk_start_02") };
        toolTipEnd = LocalizationManager.Instance.GetLocaleString("tutorial_fk_end_01");


        // With two intro tooltips this gives 5 steps: 0 sets up the scene, 1 fires the shot, and
        // steps from 4 on show the end tooltip.
        steps = toolTipStart.Length + 3;

        GameManager.Instance.SetupForOffgame(false);
        
        return;
    }
    
    void SetupGoalKeeper()
    {
        // The shared random source is replaced before the goalkeeper runs OnStartGame and
        // PrepareNewShot, which receive this same data object.
        data.universalRandom = new System.Random();
        data.goalkeeper.GKGraphics.gameObject.SetActive(true);
        data.goalkeeper.OnStartGame(data);
        data.goalkeeper.PrepareNewShot(data, false);
        data.goalkeeper.ResetParams();
        data.playerInputs.DisableInputs();
        data.goalkeeperInputs.DisableInputs();
        // This is removed again in both OnExit and OnInterrupt, so the handler does not outlive
        // the tutorial.
        data.goalkeeperInputs.touchEvent += OnSwipeState;
        LevelManager.Instance.PlayerGoalkeeper.GetComponent<Soccer.Goalkeeper.LookAtTarget>().enabled = true;
    }

    void SetupOtherPlayer()
    {
        // Penalty kicks are selected before the striker's OnStartGame and shot preparation read
        // this shared data.
        data.gameType = GameplayManager.GameType.PenaltyKicks;

        data.otherPlayerShots.gameObject.SetActive(true);
        data.otherPlayerShots.striker.gameObject.SetActive(true);
        data.otherPlayerShots.striker.localScale = Vector3.one * 1.13f;

        data.otherPlayerShots.OnStartGame(data);
        data.otherPlayerShots.MoveToNextPosition(data, true);
        data.otherPlayerShots.PrepareNewShot(data);
        data.otherPlayerShots.PlaceStriker(false, data, true);

        CharacterCustomizationHandler customization = Manager<soccer.OpponentCustomizationDataManager>.Get().AllCustomizationHandlerSlots[0].customizationHandler;
        customization.RandomEquip(1);
    }
    
    void SetupBall()
    {
        data.otherBallPhysics.gameObject.SetActive(true);

        data.otherBallPhysics.UndoShot();
        data.otherBallPhysics.OnStartGame(data);
        data.otherBallPhysics.goalPlane = data.otherPlayerShots.goalPlane;
        data.otherBallPhysics.goalArea = data.otherPlayerShots.goalArea;
        // The ball is placed at the striker's start position, raised by 0.126 on the y axis. This
        // is why SetupBall must run after SetupOtherPlayer.
        data.otherBallPhysics.SetPosition(data.otherPlayerShots.startPosition + Vector3.up * 0.126f);
        data.otherBallBonus.Disable();
        data.otherBallPhysics.transform.localScale = Vector3.one * 1.2f;
    }

    void SetupTargets_Wall()
    {
        data.targetsManager.freeAllTarget(true);
		data.targetsManager.DisableSpawnLogic();
        data.wallManager.HideWall();
    }

    void SetupOther()
    {
        data.lightManager.SetState(LightStates.Goalkeeper);
        data.cameraManager.SetState(CamStates.None);
        data.cameraManager.SetState(CamStates.PrepareGoalkeeper);
        data.cameraManager.cam.enabled = true;

        // Tier index 5 is also used in OnExit, so the tutorial scene and the match that follows
        // share one tier.
        TierData tier = ConfigurationManager.Instance.tiersData[5];
		GameManager.Instance.CurrentTierId = tier.id;
        GameplaySounds gameplaySounds = gameplayManager.GetComponent<GameplaySounds>();
        gameplaySounds.PlayAmbientSound();
        gameplaySounds.StartRandomSounds();

        GameAudioManager.Instance.PlayIngameMusic();
    }

    void OnSwipeState(Soccer.Goalkeeper.GoalkeeperInputs.TouchState state, bool isGood)
    {
        // Only the end of a touch flagged good is considered; other touch states are ignored.
        if (state == Soccer.Goalkeeper.GoalkeeperInputs.TouchState.End && isGood)
        {
            data.goalkeeper.computePlungeTarget(data, data.goalkeeperInputs.lastTouch);

            // A swipe that computes neither a block nor a valid swipe leaves inputs enabled, so
            // the player can try again.
            if (data.goalkeeper.willBlock || data.goalkeeper.validSwipe)
            {
                UIRoot.Instance.TutorialPage.EndAnim();
                data.goalkeeper.PlungeTutorial(data);
                data.cameraManager.SetState(CamStates.GoalkeeperBallFollow);
                data.goalkeeperInputs.DisableInputs();
                // This is one of two places that advance past the save step; Update also steps
                // once the ball drops under 0.3.
                Manager<TutorialManager>.Get().Step();
            }
        }
    }

    public override void OnExit() {
        // The next match is flagged as following the tutorial before the state is handed over to
        // MatchWithBotFreeKicks.
        FakeServer.Instance.firstMatchAfterTutorial = true;
        SoccerAnalyticsEvents.Instance.OnTutorialStateDone();

        data.goalkeeperInputs.DisableInputs();
        data.otherBallPhysics.UndoShot();
        DisableUnNeededObjects();

        Manager<TutorialManager>.Get().GoToState(typeof(MatchWithBotFreeKicks));
        Manager<GameplayManager>.Get().GetStateData().cameraManager.cam.enabled = false;
        GameManager.Instance.SetupForOffgame(true);

        UIBackgroundController.Instance.ReEnableElementsForFPS();

        TierData tier = ConfigurationManager.Instance.tiersData[5];

        GameManager.Instance.CurrentTierId = tier.id;
		UIMatchMakingPage.StageToLoad = tier.stageName;
		UIMatchMakingPage.StageIsExternal = false;

        int tierNumber = tier.id;
		
		GameManager.Instance.StartGameplay(tier, tierNumber);

        // Slow motion is stopped and the multiplier forced to 1, because the tutorial may exit
        // while time is still slowed or frozen.
        TimeManager.Instance.MasterSource.StopSloMo();
        TimeManager.Instance.MasterSource.TimeMultiplier = 1f;
        data.goalkeeperInputs.touchEvent -= OnSwipeState;

        GameplaySounds gameplaySounds = gameplayManager.GetComponent<GameplaySounds>();
        gameplaySounds.StopAmbientSound();
        gameplaySounds.StopRandomSounds();
    }
    
    /// <summary>
    /// Mirrors OnExit's cleanup but starts no gameplay and moves to no other state. It also hides
    /// the hand and tooltip that OnExit leaves alone.
    /// </summary>
    public override void OnInterrupt() {
        UIRoot.Instance.TutorialPage.HideHand();
        UIRoot.Instance.TutorialPage.HideToolTip();
        data.goalkeeperInputs.DisableInputs();
        data.otherBallPhysics.UndoShot();
        DisableUnNeededObjects();
        
        Manager<GameplayManager>.Get().GetStateData().cameraManager.cam.enabled = false;
        GameManager.Instance.SetupForOffgame(true);
        
        UIBackgroundController.Instance.ReEnableElementsForFPS();

        TimeManager.Instance.MasterSource.StopSloMo();
        TimeManager.Instance.MasterSource.TimeMultiplier = 1f;
        data.goalkeeperInputs.touchEvent -= OnSwipeState;

        GameplaySounds gameplaySounds = gameplayManager.GetComponent<GameplaySounds>();
        gameplaySounds.StopAmbientSound();
        gameplaySounds.StopRandomSounds();
    }
    
    public override void OnStep(int step) {

        // All steps do nothing while the server is disconnected; Update also freezes tutorial
        // effects in that case.
        if (ServerConnection.Instance.IsConnected())
        {
            if (step < toolTipStart.Length || toolTipStart.Length == 0)
    		{
    			// The player should see nothing
    			if (step == 0)
    			{
                    Manager<UIManager>.Get().GoToPage("TutorialInGamePage");

                    UIFader.FadeToBlack(0, 0f);

                    string stageToLoad = "Stage_02";
                    bool doDestroyStadium = true;
                    bool doLoadAsync = true;

                    StageGraphicManager.CallBack resumeCallBack = () => {
                        Manager<StadiumPersonalization>.Get().UpdateStadiumPerosnalization(8);
                        StageGraphicManager.Instance.SetupIngameAmbientLight ();
                    };

                    StageGraphicManager.Instance.LoadStage(stageToLoad, doDestroyStadium, true, doLoadAsync, resumeCallBack);
                    UI3DManager.Get().HideScene(true);

                    // Tooltip
                    if (toolTipStart.Length > 0) 
                    {
                        UIRoot.Instance.TutorialPage.ShowToolTip(toolTipStart[0]);
                    }
                    UIRoot.Instance.TutorialPage.button.gameObject.SetActive(true);

					// Every goalkeeper, striker and ball is deactivated first; the Setup calls
					// then reactivate only the opponent striker, its ball and the player's
					// goalkeeper.
					DisableUnNeededObjects();
					SetupOtherPlayer();
					SetupBall();
					SetupGoalKeeper();
					SetupTargets_Wall();
					SetupOther();
					gameplayManager.ChangeGoalMaterials(gameplayManager.goalKeeperModeMats);
				}
    			// The player sees his opponent shoot
    			else if (step == toolTipStart.Length - 1)
    			{
    				UIRoot.Instance.TutorialPage.HideToolTip();
                    UIRoot.Instance.TutorialPage.button.gameObject.SetActive(false);
    				
                    // A fixed shot toward (2, 1.9, -19) with no lateral force and a 1 second
                    // flying time, so every run of the tutorial plays the same shot.
                    data.otherPlayerShots.lastShot = new PlayerShots.ShotData() {distance = PlayerShots.Distance.Near, positionIndex = 0, start = data.otherPlayerShots.startPosition, target = new Vector3(2f, 1.9f, -19f), lateralForce = Vector3.zero, flyingTime = 1f, exitAngle = -8f, strength = 1f, directShot = false, finalTarget = new Vector3(2f, 1.9f, -19f), ballInterpolationOffset = Vector3.zero};
					data.otherPlayerShots.PrepareAnim (data, out id);
					// The returned flying time is passed negated to the ball and unchanged to the
					// goalkeeper, so both use the same timing for this shot.
					float flyingTime = data.otherPlayerShots.PlayShotTutorial ();
					data.otherBallPhysics.Shot (data.otherPlayerShots.lastShot, 1f, -flyingTime, true);
					// We need to trigger the dive immediately
					data.goalkeeper.OnShot (data, data.otherPlayerShots.lastShot, data.otherBallPhysics, flyingTime);
    			}
			}
			else if(step >= toolTipStart.Length + 2)
			{
                // Tooltip
                showToolTip = true;
                // The hand appears 3 seconds later on TimeManager.time; Update does this when
                // showToolTip is set.
                showToolTipTime = TimeManager.time + 3f;
                UIRoot.Instance.TutorialPage.button.gameObject.SetActive(true);
                UIRoot.Instance.TutorialPage.ShowToolTip(toolTipEnd);
			}
        }
	}

	void Update(){

        if (!ServerConnection.Instance.IsConnected())
        {
            // When disconnected, the camera is disabled and normal time is restored every frame,
            // and the rest of the update is skipped.
            data.cameraManager.cam.enabled = false;
            TimeManager.Instance.MasterSource.StopSloMo();
            TimeManager.Instance.MasterSource.TimeMultiplier = 1f;
            return;
        }

		// The first frame the ball's physics runs with a positive shot time marks the shot as
		// started, resets the save state and advances one step.
		if (!slowDownTimeStarted && data.otherBallPhysics.physicsEnabled && data.otherBallPhysics.shotTime > 0f) {
			slowDownTimeStarted = true;
			handShown = false;
			
			earlySave = false;
			slowedDown = false;
			timeMultAtSave = -1;

			Manager<TutorialManager>.Get().Step();
		} else if (data.otherBallPhysics.physicsEnabled 
                   && !data.goalkeeper.wasWalidSwipe
                   && slowDownTimeStarted
				   && data.otherBallPhysics.shotTime > 0.2f
				   && TimeManager.Instance.MasterSource.TimeMultiplier > 0) {

            //if time multiplier is equal to 0, then the player has succesfully parried the ball. 
            //This shouldn't happen since the game is paused, but just in case :
			if(!slowedDown) {
				// The guard means slow motion is started only once per shot, even though this
				// branch runs on every later frame while its conditions hold.
				TimeManager.Instance.MasterSource.PlaySloMo(1, 0, 1.08f, DALTETECEasing.EaseNone);
			}

			slowedDown = true;
		}

		// Once slow motion pushes the multiplier under 1, swipe input is enabled and the mid
		// tooltip is shown. Its display time is recorded on the UI clock, which is not slowed.
		if (!readyToPlunge && TimeManager.Instance.MasterSource.TimeMultiplier < 1) {
			readyToPlunge = true;
			data.goalkeeperInputs.EnableInputs();
			UIRoot.Instance.TutorialPage.ShowToolTip(toolTipMid);
			toolTipShowTime = UIManager.Instance.UITimeSource.TotalTime;
		}

		// The hint animation from the keeper's back joint to the ball runs only once time has
		// fully stopped, at multiplier 0.
		if (readyToPlunge && TimeManager.Instance.MasterSource.TimeMultiplier <= 0 && !handShown) {
			handShown = true;
			UIRoot.Instance.TutorialPage.Animate (data.cameraManager.cam.WorldToScreenPoint(data.goalkeeper.GKGraphics.transform.Find("Back1Joint").position),
                                                  data.cameraManager.cam.WorldToScreenPoint(data.otherBallPhysics.transform.position));
		}

		if (readyToPlunge) {
			data.goalkeeper.CheckPlunge (data.otherBallPhysics);
			if (data.goalkeeper.willBlock || data.goalkeeper.validSwipe) { // Now computed every frame so that it is recomputed with smooth movement of our finger
				// The player may swipe. We don't check the time elapsed and wait for the ball to actually reach him
				
				// We hide the tooltip 1.55 seconds after displaying, as the player's finger is still on screen we don't hide it right away
				bool showToolTipEnd = UIManager.Instance.UITimeSource.TotalTime - toolTipShowTime > 1.55f;
				if (showToolTipEnd) {
					UIRoot.Instance.TutorialPage.HideToolTip ();
				}

				UIRoot.Instance.TutorialPage.EndAnim();

				// Accelerate time linearly back to normal
				timeSinceSpeedUpTimeStart += Time.unscaledDeltaTime;
				if (timeMultAtSave < 0) {
					// The multiplier is clamped to at least 0.2. A save made at 0.5 gives
					// earlySave and a 0.3 s ramp: after 0.15 unscaled seconds, Lerp(0.5, 1, 0.5) =
					// 0.75. A save made at 0 starts from 0.2 with a 0.6 s ramp and reaches 0.6
					// after 0.3 s.
					timeMultAtSave = Mathf.Max (0.2f, TimeManager.Instance.MasterSource.TimeMultiplier);

					if (timeMultAtSave > 0.2f) {
						earlySave = true;
					}
				}

				float speedUpTime = 0.6f;
				if (earlySave) {
					speedUpTime = 0.3f;
				}
				// Mathf.Lerp clamps its factor, so once the ramp time has passed the multiplier
				// stays at exactly 1.
				TimeManager.Instance.MasterSource.TimeMultiplier = Mathf.Lerp (timeMultAtSave, 1f, timeSinceSpeedUpTimeStart / speedUpTime);
			}
			// A ball below 0.3 in height ends the save phase whether or not it was saved, and
			// advances to the closing steps.
			if (data.otherBallPhysics.transform.position.y < 0.3f) {
				Manager<TutorialManager>.Get().Step();
				readyToPlunge = false;
			}
		}
		
		// Compared on TimeManager.time against the deadline set in OnStep.
		if (showToolTip && TimeManager.time > showToolTipTime) {
			showToolTip = false;
			UIRoot.Instance.TutorialPage.ShowHand ();
		}
	}
}
