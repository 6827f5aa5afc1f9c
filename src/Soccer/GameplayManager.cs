/*
 * Runs a soccer match by driving two state machines, one for the local player and one for the
 * opponent, whether that opponent is an AI bot or a network peer. Both machines share one
 * StateData object that holds scene references, per-match flags, input-lag values, the plunge
 * queue and the match clock. StartGame sets the weather, calls StateData.OnStartGame to configure
 * the scene for the game type, and picks each machine's first state. Update and FixedUpdate then
 * tick both machines only while gameStarted is true, and network callbacks such as OnOpponentShot
 * and OnOpponentPlunge push opponent actions into them. Match time is a Stopwatch plus an
 * adjustable offset, which replays, rollbacks and network sync shift, and QuitGame or the
 * mini-game end coroutine tears the match down.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Diagnostics;

using DALTETEC.Core;
using Debug = UnityEngine.Debug;

using soccer;

namespace Soccer {

    /// <summary>
    /// Other components reach this single manager through Manager&lt;GameplayManager&gt;.Get(). It
    /// owns the one StateData instance built in Awake and passes it to every state callback,
    /// player, ball and goalkeeper call.
    /// </summary>
    [AddComponentMenu("Soccer/GameplayManager")]
    public class GameplayManager : Manager<GameplayManager> {

        // States data
        public class StateData {
            public Transform fieldCenter;
            public Transform goalCenter;
            public GameObject mainCam;
            public Transform goalNet;
            public Transform fireRing;
            public Transform fireRingShadow;
            public Cameras.CameraManager cameraManager;
            public Lighting.LightingManager lightManager;
            // Players
            // Si es "GameType.Targets" o "GameType.PenaltyKicks" NO se usan los player[1] que se supone son los de la Intro de la career
            // Si es "GameType.MiniGames" se usan los player[1] SOLO si "GameMode.AgainstBot" es true y el segundo player es el red ball player
            public GameObject[] playerBalls;
            /// <summary>
            /// Index 0 is the object behind otherBallPhysics. Index 1 is the second ball that the
            /// red-blue variant of the Goalkeeper mini-game activates and shoots mirrored.
            /// </summary>
            public GameObject[] otherPlayerBalls;
            public Player.PlayerInputs playerInputs;
            public Player.PlayerShots playerShots;
            public Ball.BallPhysics ballPhysics;
            public Ball.BallBonus ballBonus;
            public Goalkeeper.GoalkeeperInputs goalkeeperInputs;
            public Goalkeeper.GoalkeeperBehaviour goalkeeper;
            public Player.PlayerAI otherPlayerAI;
            public Player.PlayerShots otherPlayerShots;
            public Ball.BallPhysics otherBallPhysics;
            public Ball.BallBonus otherBallBonus;
            public Goalkeeper.GoalkeeperAI otherGoalkeeperAI;
            public Goalkeeper.GoalkeeperBehaviour otherGoalkeeper;
            // Whatever
            public Targets.TargetsManager targetsManager;
            public WallManager wallManager;
            // Game stats
            public int randomSeed;
            public System.Random universalRandom;
			public GameplayManager.GameType gameType;
            public GameplayManager.MiniGameType miniGameType { get; protected set; }
            /// <summary>
            /// Copied from the tier data in OnStartGame. In mini-games it overrides useWall and
            /// useMovingTargets and holds the time limit, lives, shot count and fire-ring settings
            /// that checkMinigameEnded and Update read.
            /// </summary>
            public MiniGameData miniGameData;
            public WallPattern wallPattern;
			// Estas dos flags SON para TODO momento. Indican si estas dos cosas estan, EN ESTE MATCH, disponibles
			public bool useWall;
            /// <summary>
            /// Set only in the MiniGame branch of OnStartGame, from the wall configuration of the
            /// mini-game data.
            /// </summary>
            public bool useMovingWall;
			public bool useMovingTargets;
            public bool useSpecialMove;
            /// <summary>
            /// Cleared in OnStartGame and set in OnShootEnter when the shot animation id is above
            /// 1.
            /// </summary>
            public bool hasUsedSpecialMove;
			// Estas flags dependen del gamemode - San para estados particular de PLAYERS
			// El sistema aqui planteado NO funciona cuando no aiEnabled y se tiene el jugador doble control (es temporal, no preocuparse por eso ahora)
            public bool aiEnabled { get; protected set; }
			public bool isSinglePlayer { get; protected set; }
			/// <summary>
			/// When true, the opponent's ball and striker stay inactive, penalty turns alternate
			/// locally through SwitchToGoalkeeper or SwitchToStriker, and no start analytics are
			/// sent.
			/// </summary>
			public bool isPractice;
            // Match time
            public Stopwatch matchTime;
            /// <summary>
            /// Added to the stopwatch seconds in GetMatchTime. It is zeroed at turn changes, moved
            /// by ReplayShoot and Rollback, and set from network timestamps in
            /// OnOtherPlayerWaitShotDataEnter and OnOpponentShot.
            /// </summary>
            public float matchTimeOffset;
            /// <summary>
            /// The opponent counts as active whenever a bot plays it or the match is not practice,
            /// so a human online opponent is active even though aiEnabled is false.
            /// </summary>
            public bool otherPlayerActive { get { return aiEnabled || !isPractice; } }
            /// <summary>
            /// Toggled by ChangeUseStriker. When false, outside penalties the strikers are not
            /// placed, and the opponent plays no shot animation, so its animation delay stays 0.
            /// </summary>
            internal bool useStriker = true;
            // Inputs
            internal float inputLag;
            /// <summary>
            /// Copy of the starting lag value, assigned together with inputLag.
            /// </summary>
            internal float inputLagAtStart;
            /// <summary>
            /// Scales the local ball's flight speed in PrepareShot and Shot. It is 1 offline and
            /// below 1 online, as worked out in OnShootEnter.
            /// </summary>
            internal float timeMultiplier;
            /// <summary>
            /// Set by OnOpponentShot so that a late network shot can start part-way through and be
            /// sped up. OnOtherPlayerShootEnter passes the offset to PlayShot and, for a human
            /// opponent, the multiplier to Shot.
            /// </summary>
            internal float opponentShotTimeOffset;
            internal float opponentShotTimeMultiplier;
            // Goalkeepers & Players State
            public Player.PlayerShots.PositioningType positioningType;
            /// <summary>
            /// True while no plunge is in progress. Both shot-exec states end a penalty turn only
            /// when the ball has stopped and this is true, and each plunge-enter state clears it
            /// until CheckPlunge reports the dive finished.
            /// </summary>
            internal bool plungeEnded;
            /// <summary>
            /// Set when CheckAutoPlunge fires in GoalkeeperPrepare. The next plunge-enter then
            /// skips its own Plunge call, and each plunge-enter clears the flag again.
            /// </summary>
            internal bool nextPlungeIsAuto;
            /// <summary>
            /// Copy of nextPlungeIsAuto taken when the opponent plunge starts. While it is true,
            /// OnOtherGoalkeeperPlungeFixedExec lets a due network plunge take over.
            /// </summary>
            internal bool opponentPlungeIsAuto;
            // goalkeeper plunge
            public struct PlungeData {
                public int animationId;
                public int hitboxId;
                public Vector3 target;
                public float timestamp;
                public Vector2 deltaMovement;
                public float speed;
                public bool mirrored;
                public bool ballSaved;
            };
            /// <summary>
            /// Fixed-size queue of four entries with the head at index 0. Enqueue writes at
            /// plungeQueueSize and dequeue shifts the rest down; the queue is emptied at each local
            /// shot sent to the server, at turn switches, at start and at quit.
            /// </summary>
            public PlungeData[] plungeQueue = new PlungeData[4];
            public int plungeQueueSize { get; private set; }
            /// <summary>
            /// Only the count is cleared. Old entries stay in the array but cannot be reached.
            /// </summary>
            public void ResetPlungeQueue() { plungeQueueSize = 0; }
            // Swipe
            internal bool swipeStarted;
            /// <summary>
            /// Used only when swipeMode is 1. A value of 0 means the field has not been set, as
            /// with animStartTime, which OnExecTouch and OnEndTouch compare against 0 to see
            /// whether the shot animation has already begun.
            /// </summary>
            internal float swipeStartTime;
            internal float swipeEndTime;
            internal float animStartTime;
            /// <summary>
            /// Mode 1 starts the striker animation during the swipe, in OnExecTouch, and derives
            /// the launch delay from the swipe timing. Other values let PlayShot return the delay.
            /// </summary>
            internal int swipeMode;

            /// <summary>
            /// Cleared on each live local shot and set when an opponent plunge message arrives
            /// during it. While it stays false in an online penalty, OnShootExec may rewind the
            /// shot into a replay as the ball nears the goalkeeper plane.
            /// </summary>
            public bool otherRecivedShot;

            /// <summary>
            /// Runs from Awake. Targets and walls come from components on the manager's own
            /// GameObject, cameraManager.Init runs last so it sees every other field filled, and
            /// plungeEnded starts true so a first penalty shot can end without any dive.
            /// </summary>
            internal StateData(GameplayManager manager) {
                fieldCenter = manager.fieldCenter;
                goalCenter = manager.goalCenter;

                GameObject playerGO = GameObject.FindGameObjectWithTag("Player");
                GameObject otherPlayerGO = GameObject.FindGameObjectWithTag("OtherPlayer");

                mainCam = GameObject.FindGameObjectWithTag("MainCamera");
                lightManager = GameObject.FindGameObjectWithTag("SunLight").GetComponent<Lighting.LightingManager>();

                playerInputs = playerGO.GetComponent<Player.PlayerInputs>();
                playerShots = playerGO.GetComponent<Player.PlayerShots>();
                goalkeeperInputs = playerGO.GetComponent<Goalkeeper.GoalkeeperInputs>();
                goalkeeper = playerGO.GetComponent<Goalkeeper.GoalkeeperBehaviour>();
                otherPlayerAI = otherPlayerGO.GetComponent<Player.PlayerAI>();
                otherPlayerShots = otherPlayerGO.GetComponent<Player.PlayerShots>();
                otherGoalkeeperAI = otherPlayerGO.GetComponent<Goalkeeper.GoalkeeperAI>();
                otherGoalkeeper = otherPlayerGO.GetComponent<Goalkeeper.GoalkeeperBehaviour>();
                playerBalls = GameObject.FindGameObjectsWithTag("Ball");
				otherPlayerBalls = GameObject.FindGameObjectsWithTag("OtherBall");
				// Starts at 1 so that the main ball at index 0 stays active, while every spare
				// ball is hidden and bound to the local shots.
				for (int i = 1; i < playerBalls.Length; i++) {
					playerBalls[i].gameObject.SetActive(false);
					playerBalls[i].GetComponent<Ball.BallPhysics>().shots = playerShots;
				}
				for (int i = 1; i < otherPlayerBalls.Length; i++) {
					otherPlayerBalls[i].gameObject.SetActive(false);
					otherPlayerBalls[i].GetComponent<Ball.BallPhysics>().shots = otherPlayerShots;
				}
				// Both main balls are bound to their PlayerShots here as well, because the loops
				// above skip index 0.
				ballPhysics = playerBalls[0].GetComponent<Ball.BallPhysics>();
				ballBonus = playerBalls[0].GetComponent<Ball.BallBonus>();
				ballPhysics.shots = playerShots;
				otherBallPhysics = otherPlayerBalls[0].GetComponent<Ball.BallPhysics>();
				otherBallBonus = otherPlayerBalls[0].GetComponent<Ball.BallBonus>();
				otherBallPhysics.shots = otherPlayerShots;
                // fireRing
                fireRing = GameObject.FindGameObjectWithTag("FireRing").transform;
				fireRingShadow = fireRing.transform.Find("ShadowPlane");
                fireRing.gameObject.SetActive(false);
                // goalNet
                goalNet = GameObject.FindGameObjectWithTag("GoalNet").transform;
                // targets
                targetsManager = manager.GetComponent<Targets.TargetsManager>();
                // Both managers read goalCenter, so it is handed over as soon as they are found.
                targetsManager.goalCenter = goalCenter;
                wallManager = manager.GetComponent<WallManager>();
                wallManager.goalCenter = goalCenter;
                // Get and initialize other things
                cameraManager = mainCam.GetComponent<Cameras.CameraManager>();
                cameraManager.Init(this);
                // The gameplay camera stays disabled until StartGame turns it on.
                cameraManager.cam.enabled = false;
                plungeEnded = true; nextPlungeIsAuto = false;
            }

            /// <summary>
            /// Turns a network plunge into a local start time, clamping both ids to valid indexes
            /// first. For a save, the start is set so that the hitbox frame, read at 60 frames per
            /// second and scaled by speed, lands when the ball reaches the goalkeeper plane. For
            /// example, frame 30 at speed 1 takes 0.5 s; with startShotMatchTime 10 and an
            /// intersect time of 1.2 the dive starts at 10.7, or at the sender's timestamp if that
            /// is earlier.
            /// </summary>
            internal void EnqueuePlunge(int animationId, int hitboxId, Vector2 deltaMovement, float speed, bool mirrored, Vector3 target, bool ballSaved, float timestamp) {
                animationId = Mathf.Clamp(animationId, 0, otherGoalkeeper.animations.Length - 1);
                hitboxId = Mathf.Clamp(hitboxId, 0, otherGoalkeeper.animations[animationId].hitboxes.Length - 1);

                float localMatchTime = Manager<GameplayManager>.Get().GetMatchTime();
                float headedTimeStamp = timestamp;
                float headedSpeed = speed;
                // Save ?
                if (ballSaved) {
                    float actualFTS = otherGoalkeeper.animations[animationId].hitboxes[hitboxId].frame / 60f / speed;
                    headedTimeStamp = ballPhysics.startShotMatchTime + otherGoalkeeper.gkPlaneBallIntersectTime - actualFTS;
                    headedTimeStamp = Mathf.Min(headedTimeStamp, timestamp);
                    // The computed start is already behind local time. The speed is recomputed
                    // from the time left: with local time 10.9 the time left is 1.2 - 0.9 = 0.3,
                    // so speed becomes 0.5 / 0.3 ≈ 1.67. It is floored at 80% of the animation's
                    // minSpeed; above 125% of maxSpeed, or once the ball has passed the plane, the
                    // shot is replayed instead.
                    if (headedTimeStamp < localMatchTime) {
                        float t = TimeManager.time - ballPhysics.startShotTime;
                        float recalculatedSpeed = otherGoalkeeper.animations[animationId].hitboxes[hitboxId].frame / 60f / (otherGoalkeeper.gkPlaneBallIntersectTime - (localMatchTime - ballPhysics.startShotMatchTime));
                        recalculatedSpeed = Mathf.Clamp(recalculatedSpeed, otherGoalkeeper.animations[animationId].minSpeed * 0.8f, float.MaxValue);
                        if (recalculatedSpeed > otherGoalkeeper.animations[animationId].maxSpeed * 1.25f
                            || otherGoalkeeper.gkPlaneBallIntersectTime - t <= 0
                            || recalculatedSpeed == float.NaN || recalculatedSpeed == float.MaxValue) {
                            // The replay rewinds to the moment the ball was launched, including
                            // its launch offset.
                            Manager<GameplayManager>.Get().ReplayShootMatchTime = ballPhysics.startShotMatchTime + ballPhysics.lastTimeOffset;
                            Manager<GameplayManager>.Get().ReplayShoot(this);
                        } else {
                            headedSpeed = recalculatedSpeed;
                        }
                    }
                } else {
                    // For a non-save the network timestamp is relative to the shot start. If the
                    // dive is more than 0.2 s late while the local player is still shooting, a
                    // replay is triggered. This happens when the final target lies in the box |x|
                    // < 4.392 and |y| × 0.95 < 2.44, or when the dive is more than 0.3 s late.
                    headedTimeStamp = ballPhysics.startShotMatchTime + timestamp;
                    if (headedTimeStamp < localMatchTime - 0.2f && Manager<GameplayManager>.Get().playerFsm.State == GameplayManager.State.Shoot) {
                        bool isEndWall = (Mathf.Abs(playerShots.lastShot.finalTarget.x) < 4.392f) && (Mathf.Abs(playerShots.lastShot.finalTarget.y) * 0.95f < 2.44f);
                        if (isEndWall || headedTimeStamp < localMatchTime - 0.3f) {
                            Manager<GameplayManager>.Get().ReplayShootMatchTime = ballPhysics.startShotMatchTime + ballPhysics.lastTimeOffset;
                            Manager<GameplayManager>.Get().ReplayShoot(this);
                        }
                    }
                }
                // For saves the displacement is recomputed locally for the clamped animation and
                // hitbox instead of using the received value.
                if (ballSaved) deltaMovement = otherGoalkeeper.CalculateNewDisplacement(animationId, hitboxId);
                // GoalkeeperThink data
                plungeQueue[plungeQueueSize++] = new PlungeData() { animationId = animationId, hitboxId = hitboxId, target = target, timestamp = headedTimeStamp, deltaMovement = deltaMovement, speed = headedSpeed, mirrored = mirrored, ballSaved = ballSaved };
                // Tarde para recibir el dato
                if (Manager<GameplayManager>.Get().playerFsm.State == GameplayManager.State.WaitEndTurnStriker
                 || (headedTimeStamp < localMatchTime && !Manager<GameplayManager>.Get().UseReplay)) {
                    Debug.LogError("Too Late");
                    Manager<GameplayManager>.Get().otherPlayerFsm.State = GameplayManager.OtherState.GoalkeeperPlunge;
                }
            }

            /// <summary>
            /// Pops the head entry. The caller is expected to have checked that at least one entry
            /// exists, through ShouldDequeuePlunge or a preceding EnqueuePlunge. For a save, speed
            /// is recomputed from the time the ball still needs to reach the plane: frame 30 with
            /// 1.2 - 0.7 = 0.5 s left gives 0.5 / 0.5 = 1.
            /// </summary>
            internal void DequeuePlunge(out int animationId, out int hitboxId, out Vector2 deltaMovement, out float speed, out bool mirrored, out Vector3 target, out bool ballSaved) {
                StateData stateData = Manager<GameplayManager>.Get().GetStateData();
                if (plungeQueue[0].ballSaved)
                    plungeQueue[0].speed = otherGoalkeeper.animations[plungeQueue[0].animationId].hitboxes[plungeQueue[0].hitboxId].frame / 60f
                                         / (stateData.otherGoalkeeper.gkPlaneBallIntersectTime - stateData.ballPhysics.shotTime);
                animationId = plungeQueue[0].animationId;
                hitboxId = plungeQueue[0].hitboxId; deltaMovement = plungeQueue[0].deltaMovement; speed = plungeQueue[0].speed;
                mirrored = plungeQueue[0].mirrored; target = plungeQueue[0].target;
                ballSaved = plungeQueue[0].ballSaved;
                // Shifts every remaining entry one slot toward the head so that index 0 is always
                // the next dive.
                for (int i = 1; i < plungeQueueSize; i++)
                    plungeQueue[i - 1] = plungeQueue[i];
                plungeQueueSize--;
            }

            /// <summary>
            /// Returns false when the queue is empty, while a replay is pending but has not started
            /// yet, before the head's timestamp, or when the head's animationId is -1. In every
            /// other case it returns true.
            /// </summary>
            internal bool ShouldDequeuePlunge(float time) {
                if (plungeQueueSize == 0) return false;
                if (Manager<GameplayManager>.Get().UseReplay && !Manager<GameplayManager>.Get().IsReplay)
                    return false;

                if (time >= plungeQueue[0].timestamp) {
                    if (plungeQueue[0].animationId == -1) {
                        return false;
                    }
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Falls back to the opponent's ball whenever the local ball is inactive in the
            /// hierarchy, for example during the opponent's turn.
            /// </summary>
            public Transform GetActiveBall() { return ballPhysics.gameObject.activeInHierarchy ? ballPhysics.transform : otherBallPhysics.transform; }

			/// <summary>
			/// Configures every object for a new match. It pauses asset bundle downloads, restarts
			/// the clock and clears inputs, hides every ball, clears bonuses, reads the tier data
			/// and flags, activates the strikers, and then runs the setup for the game type.
			/// Strikers and balls are moved to the origin last, and the prepare-shot states place
			/// them properly afterwards.
			/// </summary>
			public void OnStartGame(GameType type, GameStartFlags flags, TierData tierData) {

                AssetBundleDownloadsManager.PauseAssetBundles();

                GameManager.Instance.SetupForOffgame();
                // Estado inicial
                wallPattern = tierData.wallPattern;
                matchTime.Reset();
                matchTime.Start();
                matchTimeOffset = 0;
				playerInputs.enabled = true;
				playerInputs.RemoveAllEvents();
				goalkeeperInputs.RemoveAllEvents();
                for (int i = 0; i < playerBalls.Length; i++) playerBalls[i].gameObject.SetActive(false);
                for (int i = 0; i < otherPlayerBalls.Length; i++) {
					otherPlayerBalls[i].GetComponent<Ball.BallGraphics>().ResetMaterial();
					otherPlayerBalls[i].gameObject.SetActive(false);
				}
                fireRing.gameObject.SetActive(false);
                ballBonus.SetThunderBonus(false, true);
                ballBonus.SetGoldBonus(false);
                otherBallBonus.SetThunderBonus(false, true);
                otherBallBonus.SetGoldBonus(false);
                // Estado, las variables que de saben al iniciar
                gameType = type;
				miniGameType = tierData.miniGameType;
                miniGameData = tierData.miniGameData;
				// Walls count as available only when their rate is Always. Moving targets only
				// need a rate above Never, and the MiniGame branch overrides both values from
				// miniGameData.
				useWall = Rate.Always == tierData.wallsRate;
				useMovingTargets = tierData.movingTargetsRate > Rate.Never;
				useSpecialMove = tierData.tricks;
                hasUsedSpecialMove = false;
				// Flags
				aiEnabled = ((flags & GameStartFlags.AgainstBot) == GameStartFlags.AgainstBot);
				isPractice = ((flags & GameStartFlags.Practice) == GameStartFlags.Practice);
				isSinglePlayer = ((flags & GameStartFlags.SinglePlayer) == GameStartFlags.SinglePlayer);
				// Random
				if (aiEnabled || isPractice || isSinglePlayer) {
					randomSeed = System.Environment.TickCount;
					universalRandom = new System.Random(randomSeed);
				}

                // Activamos los jugadores
                bool hasOtherPlayer = otherPlayerActive;
                ballPhysics.gameObject.SetActive(true);
				ballPhysics.OnStartGame(this);
                playerShots.striker.gameObject.SetActive(true);
				playerShots.OnStartGame(this);
				// Practice has no opponent, so only the local ball and striker are started.
				if(!isPractice) {
					otherBallPhysics.gameObject.SetActive(true);
					otherBallPhysics.OnStartGame(this);
					otherPlayerShots.striker.gameObject.SetActive(true);
					otherPlayerShots.OnStartGame(this);
				} else {
					otherBallPhysics.gameObject.SetActive(false);
					otherPlayerShots.striker.gameObject.SetActive(false);
				}
                ballBonus.Enable();
                // Offsets
                wallManager.wall.ResetOffset();
                // GameType
                switch (gameType) {
				// Shooting race: both goalkeepers are hidden, and the opponent striker object is
				// shown whenever the match is not practice. The AI is initialised only for bot
				// matches, then targets and walls start.
				case GameType.Targets:
					if(!isPractice) otherPlayerShots.gameObject.SetActive(true);
					otherGoalkeeper.GKGraphics.gameObject.SetActive(false);
					goalkeeper.GKGraphics.gameObject.SetActive(false);
					if(!isPractice && aiEnabled) {
						otherPlayerAI.gameObject.SetActive(true);
						otherPlayerAI.InitPlayerAI(gameType);
                    }
                    targetsManager.OnStartGame(this);
                    wallManager.OnStartGame(this);
					break;
				// Penalties need no targets, so target limits are cleared and the targets manager
				// is shut down. Both goalkeepers and every look-at component are enabled, and with
				// a bot both its striker AI and its goalkeeper AI are initialised.
				case GameType.PenaltyKicks:
					// Clear target limits
					targetsManager.cleanAllTarget ();
					targetsManager.OnQuitGame();
                    goalkeeper.GKGraphics.gameObject.SetActive(true);
					otherGoalkeeper.GKGraphics.gameObject.SetActive(true);
					goalkeeper.OnStartGame(this);
					otherGoalkeeper.OnStartGame(this);
					((Player.LookAtShotPos)LevelManager.Instance.PlayerStriker.GetComponent<Player.LookAtShotPos>()).enabled = true;
					((Player.LookAtShotPos)LevelManager.Instance.OpponentStriker.GetComponent<Player.LookAtShotPos>()).enabled = true;
					((Goalkeeper.LookAtTarget)LevelManager.Instance.PlayerGoalkeeper.GetComponent<Goalkeeper.LookAtTarget>()).enabled = true;
					((Goalkeeper.LookAtTarget)LevelManager.Instance.OpponentGoalkeeper.GetComponent<Goalkeeper.LookAtTarget>()).enabled = true;
                    if (!isPractice) otherGoalkeeper.gameObject.SetActive(true);
					if(aiEnabled) {
						otherPlayerAI.gameObject.SetActive(true);
						otherPlayerAI.InitPlayerAI(gameType);
						otherGoalkeeperAI.InitGoalkeeperAI();
					}
                    // Goalkeeper inputs stay off until the opponent actually shoots, and penalties
                    // run without the target wall.
                    goalkeeperInputs.DisableInputs();
                    wallManager.HideWall();
                    break;
                case GameType.MiniGame:
                    // The clock is held while the countdown is shown, and OnOtherPlayerThinkExec
                    // also waits while the countdown is active or the stopwatch is stopped.
                    matchTime.Stop();
                    // Check which kind of mini game it is
                    playerInputs.DisableInputs();
                    UIRoot.Instance.IngamePage.ShowTimeCountdown();
                    // Read MiniGameData parameters:
                    useMovingTargets = miniGameData.useMovingTargets;
                    useWall = miniGameData.useWall;
                    useMovingWall = miniGameData.wallConfig.moving;
                    GameManager.WaveModeEnabled = miniGameData.useWaves;

                    // Target shooting is single player, so every opponent object and both
                    // goalkeepers are turned off before targets, walls and the first shot are
                    // prepared.
                    if (miniGameType == MiniGameType.TargetShoting) {
                        // Single player configuration                
                        UIRoot.Instance.IngamePage.SetupUiForTargetShootingMiniGame(this);
                        otherGoalkeeper.GKGraphics.gameObject.SetActive(false);
                        goalkeeper.GKGraphics.gameObject.SetActive(false);
                        otherBallPhysics.gameObject.SetActive(false);
                        otherPlayerShots.gameObject.SetActive(false);
                        otherPlayerShots.striker.gameObject.SetActive(false);
                        otherPlayerAI.gameObject.SetActive(false);

                        targetsManager.OnStartGame(this);
                        wallManager.OnStartGame(this);
                        playerShots.PrepareNewShot(this);
                        // FireRing
                        if (miniGameData.useFireRing) {
                            ballBonus.Disable();
                            fireRing.gameObject.SetActive(true);
                            // Pos
                            fireRing.transform.position = playerShots.startPosition;
                            fireRing.transform.LookAt(targetsManager.GetActiveTargets()[0].transform.position);
                            fireRing.transform.position += fireRing.transform.forward * UnityEngine.Random.Range(3f, 4f); ;
                            fireRing.transform.position += fireRing.transform.right * UnityEngine.Random.Range(-0.7f, 0.7f);
                            fireRing.transform.position += fireRing.transform.up * UnityEngine.Random.Range(0.4f, 0.8f);
                            // 360 - (180 - y) equals y + 180, so the ring turns around on its
                            // vertical axis. For example, a yaw of 30 becomes 210.
                            fireRing.transform.eulerAngles = new Vector3(0, 360 - (180 - fireRing.transform.eulerAngles.y), 0);
                            // Clamp
                            fireRing.transform.position = new Vector3(fireRing.transform.position.x, Mathf.Clamp(fireRing.transform.position.y, 0.9f, 5),
                                                                      fireRing.transform.position.z);
                            fireRingShadow.position = new Vector3(fireRingShadow.position.x, 0.05f, fireRingShadow.position.z);
                        }
                        // Wind
                        if (miniGameData.useWind) {
                            // The wind direction is picked from the table and combined from the
                            // striker's right and up axes. The right-axis part is negated when
                            // striker.right.x is not negative, so a given table entry pushes along
                            // the same world x direction whichever way the striker faces.
                            Manager<GameplayManager>.Get().windDirIndex = UnityEngine.Random.Range(0, Soccer.windDirections.Length);
                            Manager<GameplayManager>.Get().windForce = UnityEngine.Random.Range(miniGameData.windConfig.accelerationMin, miniGameData.windConfig.accelerationMax);
                            ballPhysics.windDir = playerShots.striker.right * Soccer.windDirections[Manager<GameplayManager>.Get().windDirIndex].x * (playerShots.striker.right.x < 0 ? 1 : -1) + playerShots.striker.up * Soccer.windDirections[Manager<GameplayManager>.Get().windDirIndex].y;
                            ballPhysics.windAcceleration = Manager<GameplayManager>.Get().windForce;
                            // Show up
                            UIRoot.Instance.IngamePage.UpdateWindUi(ballPhysics.windAcceleration, Soccer.windDirectionAngles[Manager<GameplayManager>.Get().windDirIndex], false);
                        }
                    } else if (miniGameType == MiniGameType.Goalkeeper) {
                        // Two player configuration
                        otherBallPhysics.gameObject.SetActive(true);
                        otherBallPhysics.OnStartGame(this);
                        otherPlayerShots.striker.gameObject.SetActive(true);
                        otherPlayerShots.OnStartGame(this);
                        otherPlayerAI.gameObject.SetActive(true);
                        otherPlayerAI.skillLevel = GameManager.Instance.CurrentCareerStageData.AiSkillLevel;
                        ((Player.LookAtShotPos)LevelManager.Instance.PlayerStriker.GetComponent<Player.LookAtShotPos>()).enabled = true;
                        ((Player.LookAtShotPos)LevelManager.Instance.OpponentStriker.GetComponent<Player.LookAtShotPos>()).enabled = true;
                        ((Goalkeeper.LookAtTarget)LevelManager.Instance.PlayerGoalkeeper.GetComponent<Goalkeeper.LookAtTarget>()).enabled = true;
                        ((Goalkeeper.LookAtTarget)LevelManager.Instance.OpponentGoalkeeper.GetComponent<Goalkeeper.LookAtTarget>()).enabled = true;
                        otherPlayerAI.InitPlayerAI(gameType);
                        goalkeeper.OnStartGame(this);

                        // configure the AI characters
                        int aiLevel = FakeServer.GetRandomBotLevel(true, 1);
                        player_customization customization = new player_customization();
                        customization.equipped_items.Clear();
                        customization_info detail1 = new customization_info();
                        // Ball
                        detail1.slot_id = (int)CustomizationSlotType.Ball;
                        // The red-blue variant always uses a fixed ball item. Otherwise the ball
                        // is chosen for the bot's level and skill.
                        if (miniGameData.redBlueConfig.useRedBlue) {
                            detail1.equipped_items = "5000";
                        } else {
                            CustomizationBotConfiguration config = Manager<CharacterCustomizationManager>.Get().FindBotConfiguration((CharacterFilterFlag)CharacterFilterFlag.All, aiLevel);
                            detail1.equipped_items = Manager<BallsManager>.Get().ChooseBallForBot(aiLevel, config, Manager<GameplayManager>.Get().GetStateData().otherPlayerAI.skillLevel).ToString();
                        }
                        customization.equipped_items.Add(detail1);
                        // Stadium and gloves
                        for (int slot = (int)CustomizationSlotType.Stadium; slot < (int)CustomizationSlotType.Outfit; slot++) {
                            customization_info detail = new customization_info();
                            detail.slot_id = slot;
                            CharacterFilterFlag flag = slot == (int)CustomizationSlotType.Stadium ? CharacterFilterFlag.Stadium : CharacterFilterFlag.Gloves;
                            detail.equipped_items = Manager<CharacterCustomizationManager>.Get().GenerateRandomEquipmentSetCSV(flag, aiLevel);
                            customization.equipped_items.Add(detail);
                        }
                        Manager<soccer.PlayerCustomizationDataHolder>.Get().ReadOpponentDataFromServer(customization);

                        UIRoot.Instance.IngamePage.SetupUiForRedBlueMiniGame(this);
                        // We disable the bonus for the red ball, and enable it for the blue ball
                        ballBonus.Disable();
                        otherPlayerBalls[1].GetComponent<Ball.BallBonus>().Disable();
                        // We activate OUR other ball object
                        otherPlayerBalls[1].GetComponent<Ball.BallPhysics>().OnStartGame(this);
                        // We disable the normal other ball object
                        otherBallPhysics.OnStartGame(this);

                        // We have to force that to give us a bot for a red and blue
                        aiEnabled = true;
                        goalkeeperInputs.DisableInputs();

                        // The wall is started and shown only when the mini-game data asks for it.
                        if (miniGameData.useWall) {
                            wallManager.OnStartGame(this);
                            wallManager.ShowWall();
                        } else {
                            wallManager.HideWall();
                        }
                    } else if (miniGameType == MiniGameType.Crossbar) {
                        // Single player configuration                
                        UIRoot.Instance.IngamePage.SetupUiForTargetShootingMiniGame(this);
                        otherGoalkeeper.GKGraphics.gameObject.SetActive(false);
                        goalkeeper.GKGraphics.gameObject.SetActive(false);
                        otherBallPhysics.gameObject.SetActive(false);
                        otherPlayerShots.gameObject.SetActive(false);
                        otherPlayerShots.striker.gameObject.SetActive(false);
                        otherPlayerAI.gameObject.SetActive(false);

                        playerShots.PrepareNewShot(this);
                    }
                    break;
                }
                // Reset de los jugadores y balones
                playerShots.striker.position = Vector3.zero;
                otherPlayerShots.striker.position = Vector3.zero;
                ballPhysics.transform.position = Vector3.zero;
                otherBallPhysics.transform.position = Vector3.zero;

                // Send Game Start Analytics Event
                if (!isPractice) {
                    SoccerAnalyticsEvents.Instance.OnGameStart(type, flags, tierData);
                }
			}

			/// <summary>
			/// Stops the clock and thunder loops and hides the opponent ball. It also empties the
			/// plunge queue, shuts down targets, releases the camera and disables both kinds of
			/// input.
			/// </summary>
			public void OnQuitGame() {
                matchTime.Stop();
				ballPhysics.GetComponent<Ball.BallSounds>().StopThunderLoop();
				otherBallPhysics.GetComponent<Ball.BallSounds>().StopThunderLoop();
				otherBallPhysics.gameObject.SetActive(false);
				plungeQueueSize = 0;
				targetsManager.OnQuitGame();
				cameraManager.SetState(Cameras.CamStates.None);
				playerInputs.DisableInputs();
				goalkeeperInputs.DisableInputs();
            }
            /// <summary>
            /// Hides both strikers and both goalkeeper models at once.
            /// </summary>
            public void DisablePlayerModels() {
                playerShots.striker.gameObject.SetActive(false);
                otherPlayerShots.striker.gameObject.SetActive(false);
                goalkeeper.GKGraphics.gameObject.SetActive(false);
                otherGoalkeeper.GKGraphics.gameObject.SetActive(false);
            }
        }


		/// <summary>
		/// States of the local player's machine. Both WaitEndTurn states are registered with empty
		/// callbacks, so the machine stays parked in them until other code sets a new state.
		/// </summary>
		public enum State {
			PrepareShot,
			Shoot,
			GoalkeeperPrepare,
			GoalkeeperPlunge,
			WaitEndTurnStriker,
			WaitEndTurnGoalkeeper
		}

		/// <summary>
		/// States of the opponent's machine. Disabled is used when there is no opponent and after
		/// the opponent leaves.
		/// </summary>
		public enum OtherState {
			Disabled = -1,
			Think,
			Shoot,
			GoalkeeperThink,
			GoalkeeperPlunge,
			WaitShotData,
			WaitGoalkeeperData,
			WaitEndTurnStriker,
			WaitEndTurnGoalkeeper
		}

		/// <summary>
		/// Soccer and ShootingRace share the values of PenaltyKicks and Targets, so comparisons and
		/// switches treat them as the same game type.
		/// </summary>
		public enum GameType {
			Targets,
			PenaltyKicks,
			MiniGame,
			SimpleGame,
			CoinsAndDiamonds,
			Freekick2,
			Instantshot,
			Championship,
			Soccer = PenaltyKicks, ShootingRace = Targets
		}

		public enum MiniGameType {
			TargetShoting,
			Crossbar,
			Goalkeeper,
			AddTargets,
			ZodiacRace,
			Zigzag
		};

		public enum GameTier {
			_1,
			_2,
			_3
		}

		/// <summary>
		/// Values are single bits and are tested with masks. IS_BOT shares the AgainstBot bit.
		/// </summary>
		[Flags]
		public enum GameStartFlags {
			SinglePlayer = 1 << 0,
			MultiPlayer = 1 << 1,
			AgainstBot = 1 << 2,
			Practice = 1 << 3,
			StartAsGoalkeeper = 1 << 4,
			IS_BOT = AgainstBot
		}

		// Player shooting state
		private StateData stateData;
		private DALTETEC.Core.FSMObject<StateData, State> playerFsm;
		private DALTETEC.Core.FSMObject<StateData, OtherState> otherPlayerFsm;

        // Other variables
        public bool gameStarted = false;
        public bool minigameEnded = false;
        float lastDummyBallShotTime;
        // Fire Mode variables
        float fireRingMaxDisplacement = 1.5f;
        float fireRingMaxSpeed = 0.5f;
        /// <summary>
        /// Vector3.zero marks that the ring's swing has not started yet; Update then recentres the
        /// ring before moving it.
        /// </summary>
        Vector3 fireRingNextPos;
        /// <summary>
        /// +1 or -1, flipped each time the ring reaches the end of its swing.
        /// </summary>
        int fireRingDirection = 1;
        public MeshRendererDeactivator meshRendererDeactivator;
		/// <summary>
		/// Makes the result notice for a penalty or red-blue shot appear only once per shot. It is
		/// cleared when a shot starts, in OnShootEnter's offline branch and in
		/// OnOtherPlayerShootEnter.
		/// </summary>
		private bool freeKicksNoticeSent = false;
        /// <summary>
        /// Coroutine that re-places an off-screen opponent striker. It is stopped when the opponent
        /// shoots and when the game quits.
        /// </summary>
        Coroutine moveOpponent;
        /// <summary>
        /// An opponent shot that arrived before the opponent machine reached WaitShotData.
        /// OnOtherPlayerWaitShotDataExec retries it every frame until it is taken.
        /// </summary>
        shot_taken cachedShootTaken;
        public Transform fieldCenter;
        public Transform goalCenter;
        public UnityEngine.UI.Button changeDistance;
        public UnityEngine.UI.Button changePosition;
        [HideInInspector]
        public string nextGameWeather;
        [HideInInspector]
        public int opponentAppVersion;
        protected bool preJited;
        // Shot / think timing
        float delay;
        /// <summary>
        /// Time the opponent entered Think or WaitShotData. startedThinking makes the striker
        /// visibility check in the exec states run only once per turn.
        /// </summary>
        float startThinkTime;
        bool startedThinking;
        // Replay
        public float ReplayShootMatchTime;
        public float ReplayShootTime;
        /// <summary>
        /// UseReplay is set by ReplayShoot and means a replay is pending or running. IsReplay
        /// becomes true only in the fade callback, when the replayed shot is actually flying.
        /// </summary>
        public bool UseReplay;
        public bool IsReplay;

        #region Player states
        /// <summary>
        /// Prepares a local shot. Turn-change UI and the camera state are skipped or switched for
        /// replays. In penalties the local ball and striker are shown and the opponent's hidden,
        /// and the clock offset and wall offset are reset only for a live shot.
        /// </summary>
        void OnPrepareShotEnter(StateData data, float time) {
            if (!IsReplay) UIRoot.Instance.IngamePage.SetFeintToggleOnChangeTurn(true);
            data.swipeStarted = false;
            data.playerShots.PrepareNewShot(data);
            if (!IsReplay) data.cameraManager.SetState(Cameras.CamStates.PrepareStriker);
            else data.cameraManager.SetState(Cameras.CamStates.PrepareStrikerReplay);
            data.goalkeeperInputs.ResetInputs();
            data.goalkeeperInputs.DisableInputs();
            if (data.gameType == GameType.PenaltyKicks) {
                data.ballPhysics.gameObject.SetActive(true);
                data.playerShots.striker.gameObject.SetActive(true);
                data.otherBallPhysics.gameObject.SetActive(false);
                data.otherPlayerShots.striker.gameObject.SetActive(false);
                if (!IsReplay) {
                    data.matchTimeOffset = 0;
                    data.wallManager.wall.ResetOffset();
                }
            }
            // The ball takes the goal plane and goal area of the current shot position before
            // being placed 0.126 above the start position.
            data.ballPhysics.goalPlane = data.playerShots.goalPlane;
            data.ballPhysics.goalArea = data.playerShots.goalArea;
            data.ballPhysics.SetPosition(data.playerShots.startPosition + Vector3.up * 0.126f);
            data.ballBonus.ResetBonusParticles();
            ChangeGoalMaterials(shooterModeMats);
            if (data.gameType == GameType.PenaltyKicks || data.useStriker)
                data.playerShots.PlaceStriker(true, data, true);
            if (data.gameType == GameType.PenaltyKicks)
                data.otherGoalkeeper.PrepareNewShot(data, IsReplay);
            // Inputs are enabled unless the server connection has timed out. Without a
            // ServerConnection instance they are always enabled.
            if (ServerConnection.Instance == null || !ServerConnection.Instance.isTimeOut)
                data.playerInputs.EnableInputs();
            stateData.lightManager.SetState(Lighting.LightStates.Striker);
            // Fire ring is placed again after every hit
            if (data.gameType == GameType.MiniGame && data.ballPhysics.hasHitTarget && data.miniGameData.useFireRing) {
                Transform ring = stateData.fireRing;
                ring.position = stateData.playerShots.startPosition;
                ring.LookAt(stateData.targetsManager.GetActiveTargets()[0].transform.position);
                ring.position += ring.forward * UnityEngine.Random.Range(3f, 4f);
                ring.position += ring.right * UnityEngine.Random.Range(-0.7f, 0.7f);
                ring.position += ring.up * UnityEngine.Random.Range(0.4f, 0.8f);
                ring.eulerAngles = new Vector3(0, 360 - (180 - ring.eulerAngles.y), 0);
                ring.position = new Vector3(ring.position.x, Mathf.Clamp(ring.position.y, 0.9f, 5), ring.position.z);
                stateData.fireRingShadow.position = new Vector3(stateData.fireRingShadow.position.x, 0.05f, stateData.fireRingShadow.position.z);
                fireRingMaxDisplacement = UnityEngine.Random.Range(stateData.miniGameData.fireRingConfig.displacementMin, stateData.miniGameData.fireRingConfig.displacementMax);
                fireRingMaxSpeed = UnityEngine.Random.Range(stateData.miniGameData.fireRingConfig.speedMin, stateData.miniGameData.fireRingConfig.speedMax);
                fireRingNextPos = Vector3.zero;
            }
            // The deactivator is looked up lazily by name, because QuitGame drops the reference.
            // Set 0 is shown and set 1 hidden in striker view; the goalkeeper view does the
            // reverse.
            if (meshRendererDeactivator == null) {
                GameObject deactivatorGO = GameObject.Find("MeshRendererDeactivator");
                if (deactivatorGO != null) meshRendererDeactivator = deactivatorGO.GetComponent<MeshRendererDeactivator>();
            }
            if (meshRendererDeactivator != null) {
                meshRendererDeactivator.ActivateSet(0);
                meshRendererDeactivator.DeactivateSet(1);
            }
            // Hides the swipe speed readouts of both the player and the opponent.
            ToggleTouchSpeed(false, true);
            ToggleTouchSpeed(false, false);
        }
        void OnPrepareShotExec(StateData data, float time) { }
        /// <summary>
        /// Leaving PrepareShot, whether by a swipe or by a replay restart, stops further touches
        /// from being read.
        /// </summary>
        void OnPrepareShotExit(StateData data, float time) {
            data.playerInputs.DisableInputs();
        }

        /// <summary>
        /// In a replay, no new shot is computed or sent and the stored shot flies again; offline
        /// modes only zero the lag and reset the multiplier. A live shot computes the shot from the
        /// swipe, clears the replay flags, chooses the lag and time multiplier for the mode,
        /// prepares the ball, predicts the wall hit in penalties, and reports the shot to the
        /// server if one exists.
        /// </summary>
        void OnShootEnter(StateData data, float time) {
            if (IsReplay) {
                if (data.isPractice || data.aiEnabled || data.gameType == GameType.PenaltyKicks) {
                    data.inputLag = data.inputLagAtStart = 0;
                    data.timeMultiplier = 1;
                }
                data.cameraManager.SetState(Cameras.CamStates.StrikerBallReplayFollow);
                return;
            }
            data.otherRecivedShot = false;
            data.playerShots.ComputeShotData(data, null);
            IsReplay = false;
            UseReplay = false;
            data.cameraManager.SetState(Cameras.CamStates.StrikerBallFollow);
            // Practice, bot matches and penalties use an artificial lag. A penalty against a human
            // uses GetGoalkeeperModeLagInput, a penalty against a bot uses the AI's fake lag, and
            // every other offline case uses 0.
            if (data.isPractice || data.aiEnabled || data.gameType == GameType.PenaltyKicks) {
                freeKicksNoticeSent = false;
                if (data.gameType == GameType.PenaltyKicks && !data.aiEnabled)
                    data.inputLag = data.inputLagAtStart = GetGoalkeeperModeLagInput();
                else if (data.gameType == GameType.PenaltyKicks)
                    data.inputLag = data.inputLagAtStart = data.otherGoalkeeperAI.GetFakeInputLag();
                else
                    data.inputLag = data.inputLagAtStart = 0;
                data.timeMultiplier = 1;
            } else if (data.gameType == GameType.MiniGame) {
                data.inputLag = 0;
                data.timeMultiplier = 1;
            } else {
                // Online: the shot is slowed down a bit to absorb the network lag
                float flyingTime = data.playerShots.lastShot.flyingTime;
                float rtt = ServerConnection.Instance.GetRTT() * 0.001f;
                data.inputLag = data.inputLagAtStart = rtt;
                // The expression reduces to 1 / (1 + 0.16 × rtt) whatever the flying time. For
                // example, an RTT of 0.25 s gives 1 / 1.04 ≈ 0.962, so the ball flies about 4%
                // slower.
                data.timeMultiplier = flyingTime / (flyingTime + rtt * 0.16f * flyingTime);
            }
            int animId = data.playerShots.animId;
            data.ballPhysics.PrepareShot(data.playerShots.lastShot, data.timeMultiplier, data.playerShots.GetShotDurationFK());
            // willHitWall uses 1 for a predicted wall hit and -1 for a predicted miss in
            // penalties, and 0 in every other game type. OnShootExec skips the late-plunge replay
            // check when the value is 1.
            if (data.gameType == GameType.PenaltyKicks)
                data.playerShots.lastShot.willHitWall = data.playerShots.CheckFutureWallCollsion(data, data.ballPhysics, data.playerShots.lastShot.start, data.playerShots.GetShotDurationFK()) ? 1 : -1;
            else
                data.playerShots.lastShot.willHitWall = 0;
            if (animId > 1) data.hasUsedSpecialMove = true;
            // The offset is zeroed before the match time is read, so the server receives raw
            // stopwatch time. The queue is cleared so that only plunges answering this shot are
            // kept.
            if (ServerConnection.Instance != null) {
                stateData.matchTimeOffset = 0;
                ServerConnection.Instance.SendShotTaken(data.playerShots.lastShot, GetMatchTime(), data.inputLag, data.timeMultiplier, animId);
                stateData.ResetPlungeQueue();
            }
            delay = 0;
        }

        /// <summary>
        /// Counts the lag down. In the frame it crosses zero the shot animation is played and the
        /// ball is launched with a negative start offset equal to the delay; in penalties the
        /// opponent goalkeeper is also told about the shot. Result notices and the end of the shot
        /// are handled only after launch.
        /// </summary>
        void OnShootExec(StateData data, float time) {
            if (data.inputLag >= 0) {
                data.inputLag -= TimeManager.deltaTime;
                if (data.inputLag < 0) {
                    delay = 0;
                    // 0.467 minus the time between animation start and swipe end. If the animation
                    // began 0.2 s before the finger lifted, the extra delay is 0.267 s.
                    float swipeDelay = 0.467f - (data.swipeEndTime - data.animStartTime);
                    if (data.gameType == GameType.PenaltyKicks || data.gameType == GameType.Targets || data.gameType == GameType.MiniGame) {
                        // Offline games, bot matches and shooting races use the swipe-driven delay
                        // in swipe mode 1. Online penalties and mini-games play the shot with a
                        // zero offset.
                        if (ServerConnection.Instance == null || data.aiEnabled || data.gameType == GameType.Targets) {
                            if (data.swipeMode == 1) {
                                delay = data.playerShots.GetAnimDelay(data);
                                delay += swipeDelay;
                                delay = Mathf.Max(delay, 0);
                            } else {
                                delay = data.playerShots.PlayShot(data);
                            }
                        } else {
                            delay = data.playerShots.PlayShot(data, 0f);
                        }
                        // In a replay the offset is shifted so that match time now reads
                        // ReplayShootMatchTime, the moment the original shot started.
                        if (IsReplay) {
                            data.matchTimeOffset -= GetMatchTime() - ReplayShootMatchTime;
                        }
                        // Only penalties, shooting races and mini-games launch the ball here.
                        // Other game types never reach Shot from this state.
                        data.ballPhysics.Shot(data.playerShots.lastShot, data.timeMultiplier, -delay, true, IsReplay, !IsReplay);
                    }
                    if (data.gameType == GameType.PenaltyKicks) {
                        data.otherGoalkeeper.OnShot(data, data.playerShots.lastShot, data.ballPhysics, delay);
                        if (data.aiEnabled && !IsReplay) data.otherGoalkeeperAI.PreparePlunge(data);
                    }
                    data.animStartTime = 0;
                    data.swipeStartTime = 0;
                    data.swipeEndTime = 0;
                }
            }
            // Nothing below runs until the ball has been launched.
            if (data.inputLag >= 0) return;

            // Replays
            if (data.aiEnabled && data.gameType == GameType.PenaltyKicks && data.otherGoalkeeperAI.replaysToShow > data.otherGoalkeeperAI.replayShowCount) {
                bool insideGoal = Mathf.Abs(data.playerShots.lastShot.finalTarget.x) < 4.392f && Mathf.Abs(data.playerShots.lastShot.finalTarget.y) * 0.95f < 2.44f;
                if (otherPlayerFsm.State != OtherState.GoalkeeperPlunge && insideGoal && data.ballPhysics.shotTime > 0.5f && data.ballPhysics.normalizedShotTime > 0.5f) {
                    ReplayShootMatchTime = data.ballPhysics.startShotMatchTime + data.ballPhysics.lastTimeOffset;
                    ReplayShoot(data);
                }
            } else if (!data.otherRecivedShot && !data.aiEnabled && data.gameType == GameType.PenaltyKicks) {
                if ((!UseReplay || IsReplay) && data.ballPhysics.willHitWall != 1) {
                    bool insideGoal = Mathf.Abs(data.playerShots.lastShot.finalTarget.x) < 4.392f && Mathf.Abs(data.playerShots.lastShot.finalTarget.y) * 0.95f < 2.44f;
                    float timeToGoal = data.otherGoalkeeper.gkPlaneBallIntersectTime - (TimeManager.time - data.ballPhysics.startShotTime);
                    if (otherPlayerFsm.State != OtherState.GoalkeeperPlunge && insideGoal && timeToGoal < 0.08f) {
                        ReplayShootMatchTime = data.ballPhysics.startShotMatchTime + data.ballPhysics.lastTimeOffset;
                        Manager<GameplayManager>.Get().ReplayShoot(data);
                    }
                }
            }
            // Shot result notices
            if (!UseReplay || IsReplay) {
                bool redBlue = data.gameType == GameType.MiniGame && data.miniGameType == MiniGameType.Goalkeeper;
                if ((data.gameType == GameType.PenaltyKicks || redBlue) && !freeKicksNoticeSent) {
                    if (redBlue) UIRoot.Instance.IngamePage.UpdateShotCountGfx(-1);
                    // Checked in order: keeper save, wall hit, then goal or miss. Each branch sets
                    // freeKicksNoticeSent and updates the crowd.
                    if (data.ballPhysics.gkCollided) {
                        SoccerAnalyticsEvents.Instance.OnMatchShotSaved(false, data.playerShots.lastShot.strength);
                        UIRoot.Instance.IngamePage.ShowGeneralNotice("ingame_saved", UIIngamePage.GeneralNoticeTypes.Negative, 1f);
                        UIRoot.Instance.IngamePage.OnPenaltyShotMiss(true);
                        freeKicksNoticeSent = true;
                        HandleAfterShotCrowd(data);
                        GameAudioManager.Instance.PlayGoalPostExultSoundFK();
                    } else if (data.ballPhysics.wallCollided) {
                        UIRoot.Instance.IngamePage.ShowGeneralNotice("ingame_wall", UIIngamePage.GeneralNoticeTypes.Negative, 1f);
                        UIRoot.Instance.IngamePage.OnPenaltyShotMiss(true);
                        freeKicksNoticeSent = true;
                        HandleAfterShotCrowd(data);
                    } else if (Mathf.Abs(data.ballPhysics.transform.position.z - data.goalCenter.position.z) > 0.1638f && data.ballPhysics.normalizedShotTime > 1.15) {
                        if (data.ballPhysics.isGoal) {
                            SoccerAnalyticsEvents.Instance.OnKicksGoal(true, data.playerShots.lastShot.strength);
                            UIRoot.Instance.IngamePage.ShowGoalNotice(false);
                            GameAudioManager.Instance.PlaySound("menu_career_crowd", 1f);
                            if (data.playerShots.lastShot.strength > 0.88f)
                                GameAudioManager.Instance.PlaySound("goal_sound", 0.25f);
                            UIRoot.Instance.IngamePage.OnPenaltyShotGoal(true);
                            freeKicksNoticeSent = true;
                            HandleAfterShotCrowd(data);
                        } else {
                            UIRoot.Instance.IngamePage.ShowGeneralNotice("ingame_out", UIIngamePage.GeneralNoticeTypes.Negative, 1f);
                            UIRoot.Instance.IngamePage.OnPenaltyShotMiss(true);
                            freeKicksNoticeSent = true;
                            HandleAfterShotCrowd(data);
                            // Near a post or the crossbar
                            bool nearPost = Mathf.Abs(data.playerShots.lastShot.finalTarget.x) > 3.7f && Mathf.Abs(data.playerShots.lastShot.finalTarget.x) < 4.5f;
                            bool nearBar = data.playerShots.lastShot.finalTarget.y > 2.3 && data.playerShots.lastShot.finalTarget.y < 2.7f;
                            if (nearBar || nearPost) GameAudioManager.Instance.PlayGoalPostUuuhSoundFK();
                            SoccerAnalyticsEvents.Instance.OnKicksMiss(true, data.playerShots.lastShot);
                        }
                    }
                }
            }
            // End of the shot
            if (!data.ballPhysics.physicsEnabled) {
                switch (data.gameType) {
                case GameType.Targets:
                    // NeedToMove is read before the local striker moves. If a wall is in use and
                    // the opponent's ball is idle, the opponent is moved too and restarts its own
                    // cycle, so both shooters stay in step.
                    if (data.ballPhysics.hasHitTarget || data.useWall) {
                        bool needToMove = Manager<GameplayManager>.Get().GetStateData().playerShots.NeedToMove > 0;
                        data.playerShots.MoveToNextPosition(data, true);
                        if (data.useWall && !data.otherBallPhysics.physicsEnabled && needToMove) {
                            stateData.otherBallPhysics.UndoShot();
                            data.otherPlayerShots.MoveToNextPosition(data, true);
                            otherPlayerFsm.State = data.aiEnabled ? OtherState.Think : OtherState.WaitShotData;
                        }
                    }
                    playerFsm.State = State.PrepareShot;
                    data.ballBonus.UpdateParams();
                    break;
                case GameType.PenaltyKicks:
                    // A penalty turn ends only after the dive has finished as well. Practice hands
                    // the player the gloves directly, and SatisfyCheatMode may then override the
                    // roles; matches park both machines until the turn-end is handled elsewhere.
                    if (data.plungeEnded) {
                        if (data.isPractice) {
                            SwitchToGoalkeeper(false);
                            SatisfyCheatMode();
                        } else {
                            playerFsm.State = State.WaitEndTurnStriker;
                            otherPlayerFsm.State = OtherState.WaitEndTurnGoalkeeper;
                        }
                    }
                    break;
                case GameType.MiniGame:
                    if (data.ballPhysics.hasHitTarget) data.playerShots.MoveToNextPosition(data, true);
                    data.ballBonus.UpdateParams();
                    playerFsm.State = State.PrepareShot;
                    break;
                }
            }
        }
        /// <summary>
        /// Any exit from Shoot resets the ball, including the forced PrepareShot that restarts a
        /// replay.
        /// </summary>
        void OnShootExit(StateData data, float time) {
            data.ballPhysics.UndoShot();
        }

        /// <summary>
        /// Switches the view to the local goalkeeper. The opponent keeper model is hidden, the goal
        /// materials and lighting change, striker inputs are cleared, the speed readouts are
        /// hidden, and the mesh sets are swapped opposite to PrepareShot.
        /// </summary>
        void OnGoalkeeperPrepareEnter(StateData data, float time) {
            data.plungeEnded = true;
            data.otherGoalkeeper.GKGraphics.gameObject.SetActive(false);
            data.goalkeeper.GKGraphics.gameObject.SetActive(true);
            data.goalkeeper.PrepareNewShot(data, false);
            stateData.cameraManager.SetState(Cameras.CamStates.PrepareGoalkeeper);
            ChangeGoalMaterials(goalKeeperModeMats);
            data.playerInputs.ResetInputs();
            data.playerInputs.DisableInputs();
            stateData.lightManager.SetState(Lighting.LightStates.Goalkeeper);
            if (UIRoot.Instance != null) {
                UIRoot.Instance.IngamePage.PlayerSwipeSpeedGo.gameObject.SetActive(false);
                UIRoot.Instance.IngamePage.swipeSpeedOpp.gameObject.SetActive(false);
            }
            UIRoot.Instance.IngamePage.SetFeintToggleOnChangeTurn(false);
            if (meshRendererDeactivator == null) {
                GameObject deactivatorGO = GameObject.Find("MeshRendererDeactivator");
                if (deactivatorGO != null) meshRendererDeactivator = deactivatorGO.GetComponent<MeshRendererDeactivator>();
            }
            if (meshRendererDeactivator != null) {
                meshRendererDeactivator.ActivateSet(1);
                meshRendererDeactivator.DeactivateSet(0);
            }
            ToggleTouchSpeed(false, true);
            ToggleTouchSpeed(false, false);
        }
        void OnGoalkeeperPrepareExec(StateData data, float time) {
            // An automatic dive starts the plunge state straight away and marks it so that the
            // enter handler does not call Plunge.
            if (data.goalkeeper.CheckAutoPlunge(this, data)) {
                data.nextPlungeIsAuto = true;
                playerFsm.State = State.GoalkeeperPlunge;
            }
            // If the opponent's ball is within 0.16 s of reaching the goalkeeper plane and no
            // plunge has been sent yet, an empty plunge is sent instead.
            if (data.otherBallPhysics.physicsEnabled
             && TimeManager.time - data.otherBallPhysics.startShotTime > data.goalkeeper.gkPlaneBallIntersectTime - 0.16f
             && !data.goalkeeper.hasSendedPlunge) {
                data.goalkeeper.sendNullPlunge(this, data);
            }
        }
        void OnGoalkeeperPrepareExit(StateData data, float time) { }

        /// <summary>
        /// The dive is marked as running until the fixed-step check reports it finished. Automatic
        /// dives are not started again here.
        /// </summary>
        void OnGoalkeeperPlungeEnter(StateData data, float time) {
            data.plungeEnded = false;
            data.goalkeeperInputs.DisableInputs();
            if (!data.nextPlungeIsAuto) data.goalkeeper.Plunge(data);
            data.nextPlungeIsAuto = false;
        }
        /// <summary>
        /// Runs on the fixed step, checking the dive against the opponent's ball.
        /// </summary>
        void OnGoalkeeperPlungeFixedExec(StateData data, float time) {
            if (!data.plungeEnded && data.goalkeeper.CheckPlunge(data.otherBallPhysics))
                data.plungeEnded = true;
        }
        void OnGoalkeeperPlungeExit(StateData data, float time) { }
        #endregion

        #region Other player states
        /// <summary>
        /// Prepares an opponent AI shot. In penalties and the Goalkeeper mini-game the opponent's
        /// ball and striker take over from the local ones; otherwise the opponent ball is hidden.
        /// Its ball is then placed and scaled to 1.2 in penalties and 1.1 in other modes.
        /// </summary>
        void OnOtherPlayerThinkEnter(StateData data, float time) {
            data.otherPlayerShots.PrepareNewShot(data);
            if (data.gameType == GameType.PenaltyKicks || (data.gameType == GameType.MiniGame && data.miniGameType == MiniGameType.Goalkeeper)) {
                data.ballPhysics.gameObject.SetActive(false);
                data.playerShots.striker.gameObject.SetActive(false);
                data.otherBallPhysics.gameObject.SetActive(true);
                data.otherPlayerShots.striker.gameObject.SetActive(true);
                data.otherPlayerShots.PlaceStriker(false, data, true);
            } else {
                data.otherBallPhysics.gameObject.SetActive(false);
            }
            data.otherBallPhysics.goalPlane = data.otherPlayerShots.goalPlane;
            data.otherBallPhysics.goalArea = data.otherPlayerShots.goalArea;
            data.otherBallPhysics.SetPosition(data.otherPlayerShots.startPosition + Vector3.up * 0.126f);
            data.otherBallBonus.ResetBonusParticles();
            if (stateData.gameType == GameType.PenaltyKicks)
                data.otherBallPhysics.transform.localScale = Vector3.one * 1.2f;
            else
                data.otherBallPhysics.transform.localScale = Vector3.one * 1.1f;
            startThinkTime = time;
            startedThinking = false;
            // otherPlayerBalls[0] is the object behind otherBallPhysics. It is hidden and scaled
            // to 1.15 and then re-enabled through otherBallPhysics, while ball 1 stays hidden
            // until the shot is fired.
            if (data.gameType == GameType.MiniGame && data.miniGameType == MiniGameType.Goalkeeper) {
                if (data.miniGameData.redBlueConfig.useRedBlue) {
                    data.otherPlayerBalls[1].GetComponent<Ball.BallPhysics>().UndoShot();
                    StartCoroutine(data.otherPlayerShots.ShowRedBlueIndicator(0.4f));
                    data.otherPlayerBalls[1].transform.position = data.otherPlayerShots.startPosition + Vector3.up * 0.126f;
                    data.otherPlayerBalls[1].GetComponent<Ball.BallGraphics>().ResetMaterial();
                    data.otherPlayerBalls[0].GetComponent<Ball.BallGraphics>().ResetMaterial();
                    data.otherPlayerBalls[0].transform.localScale = Vector3.one * 1.15f;
                    data.otherPlayerBalls[0].gameObject.SetActive(false);
                    data.otherPlayerBalls[1].gameObject.SetActive(false);
                    data.otherBallPhysics.gameObject.SetActive(true);
                }
                data.goalkeeperInputs.DisableInputs();
            }
            data.otherPlayerAI.OnBeginThink(data);
        }
        /// <summary>
        /// Waits while the countdown runs or the clock is stopped, and in shooting races also while
        /// the server disallows AI extra-time shots. The AI then shoots once OnThink agrees, after
        /// 0.05 s outside penalties, or at once when forceShoot is set.
        /// </summary>
        void OnOtherPlayerThinkExec(StateData data, float time) {
            if ((UIRoot.Instance != null && UIRoot.Instance.IngamePage.IsCountdownActive()) || !stateData.matchTime.IsRunning)
                return;
            if (ServerConnection.Instance != null && !ServerConnection.Instance.CanAiShotForExtraTime && data.gameType == GameType.Targets)
                return;
            // Runs once per turn, 0.05 s into a shooting race. An idle striker returns early for
            // this frame only; otherwise the striker is re-placed when it is off camera or its
            // spot changed in wall mode, or else a return or walk-out clip is played.
            if (stateData.gameType == GameType.Targets && time - startThinkTime > 0.05f && !startedThinking) {
                startedThinking = true;
                Animator strikerAnimator = data.otherPlayerShots.striker.GetComponent<Animator>();
                if (strikerAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle") || strikerAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle_Reversed"))
                    return;
                if (((data.gameType != GameType.Targets || !Soccer.IsVisibleFrom(data.otherPlayerShots.striker.GetComponentInChildren<Renderer>(), data.cameraManager.cam)) && data.useStriker)
                 || (data.useWall && data.otherPlayerShots.startPosition != data.otherPlayerShots.prevStartPosition)) {
                    data.otherPlayerShots.PlaceStriker(false, data, true);
                    data.otherBallPhysics.gameObject.SetActive(true);
                } else {
                    // A stored value of 1 selects the mirrored versions of the clips.
                    bool reversed = PlayerPrefs.GetInt(Soccer.shotPos) == 1;
                    if (data.otherPlayerShots.startPosition == data.otherPlayerShots.prevStartPosition) {
                        strikerAnimator.CrossFade(reversed ? "Shot_Return_Reversed" : "Shot_Return", 0.1f);
                    } else {
                        Vector3 viewportPos = data.cameraManager.cam.WorldToViewportPoint(data.otherPlayerShots.startPosition);
                        // Treats the start spot as on screen only when it is in front of the
                        // camera and inside the 0..1 viewport range on both axes.
                        bool onScreen = viewportPos.z > 0 && viewportPos.x > 0 && viewportPos.x < 1 && viewportPos.y > 0 && viewportPos.y < 1;
                        if (!onScreen)
                            strikerAnimator.CrossFade(reversed ? "Shot_GoOutRight_Reversed" : "Shot_GoOutRight", 0.1f);
                    }
                }
            }
            if (((time - startThinkTime > 0.05f || data.gameType == GameType.PenaltyKicks) && data.otherPlayerAI.OnThink(data)) || data.otherPlayerAI.forceShoot) {
                data.otherPlayerAI.forceShoot = false;
                otherPlayerFsm.State = OtherState.Shoot;
            }
        }
        /// <summary>
        /// Gives the AI a chance to clean up after thinking.
        /// </summary>
        void OnOtherPlayerThinkExit(StateData data, float time) {
            data.otherPlayerAI.OnEndThink(data);
        }

        /// <summary>
        /// Fires the opponent shot. The animation delay returned by PlayShot becomes a negative
        /// start offset, so ball and animation stay in step. Bots fly at normal speed, while
        /// network shots use the multiplier from OnOpponentShot.
        /// </summary>
        void OnOtherPlayerShootEnter(StateData data, float time) {
            if (data.gameType == GameType.PenaltyKicks || data.useStriker)
                data.otherPlayerShots.PlaceStriker(false, data, false);
            if (data.aiEnabled)
                data.otherPlayerShots.ComputeHeadDirectionBot(data);
            data.otherBallPhysics.gameObject.SetActive(true);
            float animDelay = 0;
            if (data.gameType == GameType.PenaltyKicks || data.useStriker)
                animDelay = data.otherPlayerShots.PlayShot(data, 0f, data.opponentShotTimeOffset);
            if (moveOpponent != null) {
                StopCoroutine(moveOpponent);
                moveOpponent = null;
            }
            if (data.aiEnabled) {
                if (stateData.gameType == GameType.MiniGame && stateData.miniGameType == MiniGameType.Goalkeeper) {
                    data.otherBallPhysics.Shot(data.otherPlayerShots.lastShot, 1f, -animDelay, true, false, false);
                    // The red-blue second ball flies a copy of the shot with the target x values
                    // and the lateral force negated. One ball turns red and the other blue after
                    // the same animation delay, chosen by redBlueColor.
                    if (stateData.miniGameData.redBlueConfig.useRedBlue) {
                        // The second ball flies mirrored
                        Player.PlayerShots.ShotData mirroredShot = data.otherPlayerShots.lastShot;
                        mirroredShot.finalTarget = new Vector3(-mirroredShot.finalTarget.x, mirroredShot.finalTarget.y, mirroredShot.finalTarget.z);
                        mirroredShot.target = new Vector3(-mirroredShot.target.x, mirroredShot.target.y, mirroredShot.target.z);
                        mirroredShot.lateralForce *= -1;
                        data.otherPlayerBalls[1].SetActive(true);
                        data.otherPlayerBalls[1].GetComponent<Ball.BallPhysics>().Shot(mirroredShot, 1f, -animDelay, true, false, false);
                        data.otherPlayerBalls[1].GetComponent<Ball.BallGraphics>().SetRedAndBlueBallWithDelay(data.otherPlayerShots.redBlueColor == 0, animDelay);
                        data.otherPlayerBalls[0].GetComponent<Ball.BallGraphics>().SetRedAndBlueBallWithDelay(data.otherPlayerShots.redBlueColor != 0, animDelay);
                    }
                } else {
                    data.otherBallPhysics.Shot(data.otherPlayerShots.lastShot, 1f, -animDelay, true, false, false);
                }
            } else {
                data.otherBallPhysics.Shot(data.otherPlayerShots.lastShot, data.opponentShotTimeMultiplier, -animDelay, true, false, false);
            }
            // The local keeper is told about the incoming shot. Its inputs are enabled unless the
            // connection has timed out, and mini-games ignore the timeout.
            if (data.gameType == GameType.PenaltyKicks || (data.gameType == GameType.MiniGame && data.miniGameType == MiniGameType.Goalkeeper)) {
                data.goalkeeper.OnShot(data, data.otherPlayerShots.lastShot, data.otherBallPhysics, animDelay);
                freeKicksNoticeSent = false;
                if (ServerConnection.Instance == null || !ServerConnection.Instance.isTimeOut || data.gameType == GameType.MiniGame)
                    data.goalkeeperInputs.EnableInputs();
            }
            if (data.gameType == GameType.PenaltyKicks || data.gameType == GameType.MiniGame)
                stateData.cameraManager.SetState(Cameras.CamStates.GoalkeeperBallFollow);
        }
        /// <summary>
        /// Shows the outcome of an opponent shot from the local keeper's side, so saves, wall hits
        /// and misses use positive notices. The goal-or-miss distance threshold is 0.1512 instead
        /// of the player's 0.1638. The state then ends according to the game type.
        /// </summary>
        void OnOtherPlayerShootExec(StateData data, float time) {
            bool redBlue = data.gameType == GameType.MiniGame && data.miniGameType == MiniGameType.Goalkeeper;
            if ((data.gameType == GameType.PenaltyKicks || redBlue) && !freeKicksNoticeSent) {
                if (redBlue) UIRoot.Instance.IngamePage.UpdateShotCountGfx(-1);
                // The speed readout appears once the ball is past its planned flight, saved or
                // blocked by the wall.
                if (data.otherBallPhysics.normalizedShotTime > 1f || data.otherBallPhysics.gkCollided || data.otherBallPhysics.wallCollided)
                    ToggleTouchSpeed(true, false);
                if (data.otherBallPhysics.gkCollided) {
                    SoccerAnalyticsEvents.Instance.OnMatchShotSaved(true, data.otherPlayerShots.lastShot.strength);
                    UIRoot.Instance.IngamePage.ShowGeneralNotice("ingame_saved", UIIngamePage.GeneralNoticeTypes.Positive, 1f);
                    UIRoot.Instance.IngamePage.OnPenaltyShotMiss(false);
                    freeKicksNoticeSent = true;
                    HandleAfterShotCrowd(data);
                } else if (data.otherBallPhysics.wallCollided) {
                    UIRoot.Instance.IngamePage.ShowGeneralNotice("ingame_wall", UIIngamePage.GeneralNoticeTypes.Positive, 1f);
                    UIRoot.Instance.IngamePage.OnPenaltyShotMiss(false);
                    freeKicksNoticeSent = true;
                    HandleAfterShotCrowd(data);
                } else if (Mathf.Abs(data.otherBallPhysics.transform.position.z - data.goalCenter.position.z) > 0.15120001f && data.otherBallPhysics.normalizedShotTime > 1.15) {
                    if (data.otherBallPhysics.isGoal) {
                        SoccerAnalyticsEvents.Instance.OnKicksGoal(false, data.otherPlayerShots.lastShot.strength);
                        UIRoot.Instance.IngamePage.ShowGoalNotice(true);
                        if (data.gameType != GameType.MiniGame) GameAudioManager.Instance.PlayExultSoundBad();
                        UIRoot.Instance.IngamePage.OnPenaltyShotGoal(false);
                        freeKicksNoticeSent = true;
                        HandleAfterShotCrowd(data);
                    } else {
                        SoccerAnalyticsEvents.Instance.OnKicksMiss(false, data.otherPlayerShots.lastShot);
                        UIRoot.Instance.IngamePage.ShowGeneralNotice("ingame_out", UIIngamePage.GeneralNoticeTypes.Positive, 1f);
                        UIRoot.Instance.IngamePage.OnPenaltyShotMiss(false);
                        freeKicksNoticeSent = true;
                        HandleAfterShotCrowd(data);
                    }
                }
            }
            // Everything below waits until the opponent ball has stopped.
            if (data.otherBallPhysics.physicsEnabled) return;
            switch (data.gameType) {
            case GameType.Targets:
                if (data.otherBallPhysics.hasHitTarget || data.useWall) {
                    // In wall mode the local player is moved along too, but only when its ball is
                    // idle, its inputs are enabled and it is not touching the screen.
                    if (data.useWall && !data.ballPhysics.physicsEnabled && data.playerInputs.inputsEnabled && !data.playerInputs.isTouching
                     && Manager<GameplayManager>.Get().GetStateData().playerShots.NeedToMove > 0) {
                        stateData.ballPhysics.UndoShot();
                        data.playerShots.MoveToNextPosition(data, true);
                        playerFsm.State = State.PrepareShot;
                    }
                    data.otherPlayerShots.MoveToNextPosition(data, true);
                }
                data.otherBallBonus.UpdateParams();
                // A bot thinks about its next shot at once, while a network opponent waits for the
                // next shot message.
                otherPlayerFsm.State = data.aiEnabled ? OtherState.Think : OtherState.WaitShotData;
                break;
            case GameType.PenaltyKicks:
                if (data.plungeEnded) {
                    if (data.isPractice) {
                        SwitchToStriker(true);
                        SatisfyCheatMode();
                    } else {
                        otherPlayerFsm.State = OtherState.WaitEndTurnStriker;
                        playerFsm.State = State.WaitEndTurnGoalkeeper;
                    }
                }
                break;
            case GameType.MiniGame:
                // Mini-game turns end on a timer after the flight: fade to black 1.48 s after the
                // planned duration, then at 1.8 s fade back. At that point the next spot is chosen
                // and the roles reset to bot Think and GoalkeeperPrepare.
                if (data.otherBallPhysics.shotTime > data.otherBallPhysics.shotDuration + 1.48f && !UIFader.Instance.fadeGo.gameObject.activeInHierarchy)
                    UIFader.FadeToBlack(0.25f, 0f);
                if (data.otherBallPhysics.shotTime > data.otherBallPhysics.shotDuration + 1.8f) {
                    UIFader.FadeToTransparent(0.25f, 0f);
                    data.otherPlayerShots.MoveToNextPosition(stateData, false);
                    data.ResetPlungeQueue();
                    data.plungeEnded = true;
                    otherPlayerFsm.State = OtherState.Think;
                    playerFsm.State = State.GoalkeeperPrepare;
                    if (data.miniGameType == MiniGameType.Goalkeeper)
                        UIRoot.Instance.IngamePage.UpdateShotCount(-1);
                }
                break;
            }
        }
        /// <summary>
        /// In penalties the camera is released, and the opponent's ball is always reset.
        /// </summary>
        void OnOtherPlayerShootExit(StateData data, float time) {
            if (data.gameType == GameType.PenaltyKicks)
                stateData.cameraManager.SetState(Cameras.CamStates.None);
            data.otherBallPhysics.UndoShot();
        }
        void OnWaitEndTurnStrikerExec(StateData data, float time) { }

        /// <summary>
        /// Shows the opponent keeper, hides the local one, and marks no dive as running.
        /// </summary>
        void OnOtherGoalkeeperThinkEnter(StateData data, float time) {
            data.plungeEnded = true;
            data.otherGoalkeeper.GKGraphics.gameObject.SetActive(true);
            data.goalkeeper.GKGraphics.gameObject.SetActive(false);
        }
        void OnOtherGoalkeeperThinkExec(StateData data, float time) {
            // The bot goalkeeper decides when to dive.
            if (data.otherGoalkeeperAI.ShouldPlunge(data))
                otherPlayerFsm.State = OtherState.GoalkeeperPlunge;
        }
        void OnOtherGoalkeeperThinkExit(StateData data, float time) { }

        /// <summary>
        /// Records whether this dive is automatic. Otherwise a bot runs its own plunge, and a
        /// network opponent dequeues the head entry and plays it with the received parameters.
        /// </summary>
        void OnOtherGoalkeeperPlungeEnter(StateData data, float time) {
            data.plungeEnded = false;
            data.opponentPlungeIsAuto = data.nextPlungeIsAuto;
            if (!data.nextPlungeIsAuto) {
                if (data.aiEnabled) {
                    data.otherGoalkeeper.PlungeAi(data);
                } else {
                    int animationId, hitboxId;
                    Vector2 deltaMovement;
                    float speed;
                    bool mirrored, ballSaved;
                    Vector3 target;
                    data.DequeuePlunge(out animationId, out hitboxId, out deltaMovement, out speed, out mirrored, out target, out ballSaved);
                    data.otherGoalkeeper.PlungeMP(data, animationId, hitboxId, deltaMovement, speed, mirrored, ballSaved, target);
                }
            }
            data.nextPlungeIsAuto = false;
        }
        /// <summary>
        /// While an automatic dive runs, a queued network dive that becomes due takes over through
        /// a new GoalkeeperPlunge request. Otherwise the dive is checked against the local ball.
        /// </summary>
        void OnOtherGoalkeeperPlungeFixedExec(StateData data, float time) {
            if (data.opponentPlungeIsAuto && data.ShouldDequeuePlunge(GetMatchTime())) {
                otherPlayerFsm.State = OtherState.GoalkeeperPlunge;
                return;
            }
            if (!data.plungeEnded && data.otherGoalkeeper.CheckPlunge(data.ballPhysics))
                data.plungeEnded = true;
        }
        /// <summary>
        /// Only a bot needs to be told the dive is over.
        /// </summary>
        void OnOtherGoalkeeperPlungeExit(StateData data, float time) {
            if (data.aiEnabled) data.otherGoalkeeperAI.EndPlunge(data);
        }

        /// <summary>
        /// Same preparation as OnOtherPlayerThinkEnter for a network opponent. In penalties the
        /// clock offset becomes 0.85 × the RTT sum + 0.08; for a sum of 0.2 that is 0.35 - 0.1 =
        /// 0.25.
        /// </summary>
        void OnOtherPlayerWaitShotDataEnter(StateData data, float time) {
            data.otherPlayerShots.PrepareNewShot(data);
            if (data.gameType == GameType.PenaltyKicks) {
                data.ballPhysics.gameObject.SetActive(false);
                data.playerShots.striker.gameObject.SetActive(false);
                data.otherBallPhysics.gameObject.SetActive(true);
                data.otherPlayerShots.striker.gameObject.SetActive(true);
                data.otherPlayerShots.PlaceStriker(false, data, true);
                data.matchTimeOffset = GetGoalkeeperModeLagInput() - ServerConnection.Instance.GetConnectionRTTTotalSumMS() * 0.5f;
                data.wallManager.wall.ResetOffset();
            } else {
                data.otherBallPhysics.gameObject.SetActive(false);
            }
            data.otherBallPhysics.goalPlane = data.otherPlayerShots.goalPlane;
            data.otherBallPhysics.goalArea = data.otherPlayerShots.goalArea;
            data.otherBallPhysics.SetPosition(data.otherPlayerShots.startPosition + Vector3.up * 0.126f);
            data.otherBallBonus.ResetBonusParticles();
            if (stateData.gameType == GameType.PenaltyKicks)
                data.otherBallPhysics.transform.localScale = Vector3.one * 1.2f;
            else
                data.otherBallPhysics.transform.localScale = Vector3.one * 1.1f;
            startThinkTime = time;
            startedThinking = false;
        }
        void OnOtherPlayerWaitShotDataExec(StateData data, float time) {
            // Same once-per-turn striker check as the Think state, but 0.2 s in. An off-screen
            // walk-out also starts a coroutine that re-places the striker after 1 s.
            if (stateData.gameType == GameType.Targets && time - startThinkTime > 0.2f && !startedThinking) {
                startedThinking = true;
                Animator strikerAnimator = data.otherPlayerShots.striker.GetComponent<Animator>();
                if (strikerAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle") || strikerAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle_Reversed"))
                    return;
                if (((data.gameType != GameType.Targets || !Soccer.IsVisibleFrom(data.otherPlayerShots.striker.GetComponentInChildren<Renderer>(), data.cameraManager.cam)) && data.useStriker)
                 || (data.useWall && data.otherPlayerShots.startPosition != data.otherPlayerShots.prevStartPosition)) {
                    data.otherPlayerShots.PlaceStriker(false, data, true);
                    data.otherBallPhysics.gameObject.SetActive(true);
                } else {
                    bool reversed = PlayerPrefs.GetInt(Soccer.shotPos) == 1;
                    if (data.otherPlayerShots.startPosition == data.otherPlayerShots.prevStartPosition) {
                        strikerAnimator.CrossFade(reversed ? "Shot_Return_Reversed" : "Shot_Return", 0.1f);
                    } else {
                        Vector3 viewportPos = data.cameraManager.cam.WorldToViewportPoint(data.otherPlayerShots.startPosition);
                        bool onScreen = viewportPos.z > 0 && viewportPos.x > 0 && viewportPos.x < 1 && viewportPos.y > 0 && viewportPos.y < 1;
                        if (!onScreen) {
                            strikerAnimator.CrossFade(reversed ? "Shot_GoOutRight_Reversed" : "Shot_GoOutRight", 0.1f);
                            moveOpponent = StartCoroutine(movePlayerTocorrectPosition(data, 1f));
                        }
                    }
                }
            }
            // After 0.9 s the opponent ball is shown even if no shot has arrived yet.
            if (time - startThinkTime > 0.9f)
                data.otherBallPhysics.gameObject.SetActive(true);
            // A shot that arrived early is replayed into OnOpponentShot now that the machine is
            // waiting for it.
            if (cachedShootTaken != null)
                OnOpponentShot(cachedShootTaken);
        }
        void OnOtherPlayerWaitShotDataExit(StateData data, float time) { }

        /// <summary>
        /// Shows the opponent keeper while its dive data is awaited.
        /// </summary>
        void OnOtherWaitGoalkeeperDataEnter(StateData data, float time) {
            data.otherGoalkeeper.GKGraphics.gameObject.SetActive(true);
            data.goalkeeper.GKGraphics.gameObject.SetActive(false);
        }
        void OnOtherWaitGoalkeeperDataFixedExec(StateData data, float time) {
            // Once the local ball is flying and the head queued dive is due, the opponent starts
            // diving.
            if (data.ballPhysics.physicsEnabled && data.ShouldDequeuePlunge(GetMatchTime()))
                otherPlayerFsm.State = OtherState.GoalkeeperPlunge;
        }
        void OnOtherWaitGoalkeeperDataExit(StateData data, float time) { }

        void OnDoNothing(StateData data, float time) { }
        #endregion

        /// <summary>
        /// Activates every opponent ball 20 units in front of the career camera, each 0.5 units
        /// further to the right, with ball 0 red and the rest blue. It then hands them to the
        /// delayer in one request.
        /// </summary>
        public void FillInFrameDelayer(FrameDelayer frameDelayer) {
            FrameDelayedObjectActivationRequest request = new FrameDelayedObjectActivationRequest();
            request.ObjectsToBeActivated = new List<GameObject>();
            for (int i = 0; i < stateData.otherPlayerBalls.Length; i++) {
                Transform careerCam = Manager<Career3DManager>.Get().career3DCamera.transform;
                stateData.otherPlayerBalls[i].SetActive(true);
                stateData.otherPlayerBalls[i].transform.position = careerCam.position + 20f * careerCam.forward + 0.5f * careerCam.right * i;
                stateData.otherPlayerBalls[i].GetComponent<Ball.BallGraphics>().SetRedAndBlueBall(i == 0);
                request.ObjectsToBeActivated.Add(stateData.otherPlayerBalls[i]);
            }
            frameDelayer.AddRequest(request);
        }
        /// <summary>
        /// Hides every opponent ball again once the delayer is done.
        /// </summary>
        public void OnFrameDelayerEnded() {
            for (int i = 0; i < stateData.otherPlayerBalls.Length; i++)
                stateData.otherPlayerBalls[i].SetActive(false);
        }

        /// <summary>
        /// Shows or hides the swipe speed UI. Force is 100 minus speedPercent, floored at 0, and
        /// the slider never shows below 15. Force under 48 is slow, under 80 medium, and otherwise
        /// fast; for example speedPercent 30 gives force 70, which is medium.
        /// </summary>
        public void ToggleTouchSpeed(bool visible, bool isPlayer) {
            if (UIRoot.Instance == null) return;
            if (visible) {
                UIIngamePage ingamePage = UIRoot.Instance.IngamePage;
                UnityEngine.UI.Text speedText = isPlayer ? ingamePage.swipeSpeed : ingamePage.swipeSpeedOpp;
                UnityEngine.UI.Slider forceSlider = ingamePage.swipeForce;
                float force = Mathf.Max(100 - (isPlayer ? stateData.playerShots.speedPercent : stateData.otherPlayerShots.speedPercent), 0);
                float realSpeed = isPlayer ? stateData.playerShots.RealSpeed : stateData.otherPlayerShots.RealSpeed;
                if (isPlayer) ingamePage.PlayerSwipeSpeedGo.SetActive(true);
                else ingamePage.swipeSpeedOpp.gameObject.SetActive(false);
                speedText.text = realSpeed.ToString("F0") + "<size=19> km/h</size>";
                forceSlider.value = Mathf.Max(15, force);
                UnityEngine.UI.ColorBlock colors = forceSlider.colors;
                ingamePage.swipeForceArrow.color = Color.white;
                if (force < 48) {
                    // A slow force between 9 and 20 displays as 19. For example speedPercent 88
                    // gives force 12, which is first raised to 15 and then set to 19.
                    if (force > 9 && force < 20) forceSlider.value = 19;
                    speedText.color = ingamePage.SlowColor;
                    colors.disabledColor = ingamePage.SlowColor;
                    ingamePage.swipeForceArrow.sprite = Manager<UIData>.Get().IngameSpeedArrows[0];
                    ingamePage.SwipeForceIcon.color = ingamePage.SlowColor;
                    ingamePage.swipeSpeed.color = ingamePage.SlowColorLigt;
                } else if (force < 80) {
                    speedText.color = ingamePage.MediumColor;
                    colors.disabledColor = ingamePage.MediumColor;
                    ingamePage.swipeForceArrow.sprite = Manager<UIData>.Get().IngameSpeedArrows[1];
                    ingamePage.SwipeForceIcon.color = ingamePage.MediumColor;
                    ingamePage.swipeSpeed.color = ingamePage.MediumColorLight;
                } else {
                    speedText.color = ingamePage.FastColor;
                    colors.disabledColor = ingamePage.FastColor;
                    ingamePage.swipeForceArrow.sprite = Manager<UIData>.Get().IngameSpeedArrows[2];
                    ingamePage.SwipeForceIcon.color = ingamePage.FastColor;
                    ingamePage.swipeSpeed.color = ingamePage.FastColorLight;
                }
                forceSlider.colors = colors;
                // The force slider appears only for the local player.
                forceSlider.gameObject.SetActive(isPlayer);
            } else {
                UIRoot.Instance.IngamePage.PlayerSwipeSpeedGo.gameObject.SetActive(false);
                UIRoot.Instance.IngamePage.swipeForce.value = 0;
                UIRoot.Instance.IngamePage.swipeSpeedOpp.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Scales the summed connection RTT by 1.35 and adds 0.08; a sum of 0.1 gives 0.215.
        /// </summary>
        float GetGoalkeeperModeLagInput() {
            return ServerConnection.Instance.GetConnectionRTTTotalSumMS() * 1.35f + 0.08f;
        }

        /// <summary>
        /// Runs base setup first, fixes 60 frames per second, builds StateData from the scene, and
        /// registers every state. The callbacks are passed in the order enter, update, fixed
        /// update, exit, as the FixedExec handlers in the third slot and the FixedUpdate and Update
        /// loops show.
        /// </summary>
        void Awake() {
            base.Awake();
            Application.targetFrameRate = 60; // we limit the game fps to 60, some phones go as high as 240, no point on that
            Time.fixedDeltaTime = 0.016666668f; // 60 fps
            Player.InputUtils.baseScreenInches = 5.0f;
            /// Configure games states
            playerFsm.timeSource = TimeManager.Instance.MasterSource;
			// The state data is built before any state is registered, and the opponent machine is
			// then given the same instance.
			stateData = playerFsm.target = new StateData(this);
			playerFsm.AddState(State.PrepareShot, OnPrepareShotEnter, OnPrepareShotExec, OnDoNothing, OnPrepareShotExit);
			playerFsm.AddState(State.Shoot, OnShootEnter, OnShootExec, OnDoNothing, OnShootExit);
			playerFsm.AddState(State.GoalkeeperPrepare, OnGoalkeeperPrepareEnter, OnGoalkeeperPrepareExec, OnDoNothing, OnGoalkeeperPrepareExit);
			playerFsm.AddState(State.GoalkeeperPlunge, OnGoalkeeperPlungeEnter, OnDoNothing, OnGoalkeeperPlungeFixedExec, OnGoalkeeperPlungeExit);

            otherPlayerFsm.timeSource = TimeManager.Instance.MasterSource;
            otherPlayerFsm.target = stateData;
			otherPlayerFsm.AddState(OtherState.Disabled,
									OnDoNothing, OnDoNothing, OnDoNothing, OnDoNothing);
			otherPlayerFsm.AddState(OtherState.Think,
									OnOtherPlayerThinkEnter, OnOtherPlayerThinkExec, OnDoNothing, OnOtherPlayerThinkExit);
			otherPlayerFsm.AddState(OtherState.Shoot,
									OnOtherPlayerShootEnter, OnOtherPlayerShootExec, OnDoNothing, OnOtherPlayerShootExit);
			otherPlayerFsm.AddState(OtherState.GoalkeeperThink,
									OnOtherGoalkeeperThinkEnter, OnOtherGoalkeeperThinkExec, OnDoNothing, OnOtherGoalkeeperThinkExit);
			otherPlayerFsm.AddState(OtherState.GoalkeeperPlunge,
									OnOtherGoalkeeperPlungeEnter, OnDoNothing, OnOtherGoalkeeperPlungeFixedExec, OnOtherGoalkeeperPlungeExit);
			otherPlayerFsm.AddState(OtherState.WaitShotData,
									OnOtherPlayerWaitShotDataEnter, OnOtherPlayerWaitShotDataExec, OnDoNothing, OnOtherPlayerWaitShotDataExit);
            otherPlayerFsm.AddState(OtherState.WaitGoalkeeperData,
                                    OnOtherWaitGoalkeeperDataEnter, OnOtherWaitGoalkeeperDataFixedExec, OnDoNothing, OnOtherWaitGoalkeeperDataExit);

            playerFsm.AddState(State.WaitEndTurnStriker, OnDoNothing, OnDoNothing,
                                    OnDoNothing, OnDoNothing);
            playerFsm.AddState(State.WaitEndTurnGoalkeeper, OnDoNothing, OnDoNothing,
                                    OnDoNothing, OnDoNothing);

            otherPlayerFsm.AddState(OtherState.WaitEndTurnStriker, OnDoNothing,
                                    OnWaitEndTurnStrikerExec, OnDoNothing, OnDoNothing);
            otherPlayerFsm.AddState(OtherState.WaitEndTurnGoalkeeper, OnDoNothing,
                                    OnDoNothing, OnDoNothing, OnDoNothing);

			// Player models stay hidden until a game starts. The stopwatch is created only after
			// the constructor has run.
			stateData.goalkeeper.GKGraphics.gameObject.SetActive(false);
			stateData.playerShots.striker.gameObject.SetActive(false);
			stateData.otherPlayerShots.striker.gameObject.SetActive(false);
			stateData.otherGoalkeeper.gameObject.SetActive(false);
            stateData.matchTime = new System.Diagnostics.Stopwatch();
        }

        /// <summary>
        /// Looks up hot-path methods by reflection and asks for each one's function pointer, which
        /// makes the runtime compile it ahead of the first shot. Lookups that find nothing are
        /// skipped. The preJited flag limits the work to one run, although both Start and StartGame
        /// call it.
        /// </summary>
        void PreJit() {
            if (preJited) return;
            preJited = true;
            // prejit methods to avert jit at game time
            System.Reflection.MethodInfo computeShotData = typeof(Player.PlayerShots).GetMethod("ComputeShotData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(computeShotData != null) computeShotData.MethodHandle.GetFunctionPointer();

            System.Reflection.MethodInfo prepareShot = typeof(Ball.BallPhysics).GetMethod("PrepareShot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(prepareShot != null) prepareShot.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo shot = typeof(Ball.BallPhysics).GetMethod("Shot", new System.Type[] { typeof(Player.PlayerShots.ShotData), typeof(float), typeof(float), typeof(bool), typeof(bool), typeof(bool) });
            if(shot != null) shot.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo endTouch = typeof(Player.PlayerInputs).GetMethod("endTouch", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(endTouch != null) endTouch.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo disableLine = typeof(Player.PlayerInputs).GetMethod("DisableLine", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(disableLine != null) disableLine.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo onShootEnter = typeof(GameplayManager).GetMethod("OnShootEnter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(onShootEnter != null) onShootEnter.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo onShootExec = typeof(GameplayManager).GetMethod("OnShootExec", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(onShootExec != null) onShootExec.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo clampDirection = typeof(Player.PlayerShots).GetMethod("clampDirection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(clampDirection != null) clampDirection.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo getAutoAimOffset = typeof(Targets.TargetsManager).GetMethod("GetAutoAimOffset", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(getAutoAimOffset != null) getAutoAimOffset.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo getShotHeight = typeof(Player.ShotsUtils).GetMethod("GetShotHeight");
            if(getShotHeight != null) getShotHeight.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo getExitAngles = typeof(Player.ShotsUtils).GetMethod("GetExitAngles");
            if(getExitAngles != null) getExitAngles.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo getLateralForce = typeof(Player.ShotsUtils).GetMethod("GetLateralForce");
            if(getLateralForce != null) getLateralForce.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo crossVector3 = typeof(Vector3).GetMethod("Cross");
            if(crossVector3 != null) crossVector3.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo planeRaycast = typeof(Plane).GetMethod("Raycast", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(planeRaycast != null) planeRaycast.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo rayGetPoint = typeof(Ray).GetMethod("GetPoint", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(rayGetPoint != null) rayGetPoint.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo calculateSpeed = typeof(GameplayManager).GetMethod("calculateSpeed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(calculateSpeed != null) calculateSpeed.MethodHandle.GetFunctionPointer();

            System.Reflection.MethodInfo toggleTouchSpeed = typeof(GameplayManager).GetMethod("ToggleTouchSpeed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(toggleTouchSpeed != null) toggleTouchSpeed.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo prepareAnim = typeof(Player.PlayerShots).GetMethod("PrepareAnim", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(prepareAnim != null) prepareAnim.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo mathfClampFloat = typeof(Mathf).GetMethod("Clamp", new System.Type[]{typeof(float), typeof(float), typeof(float)});
            if(mathfClampFloat != null) mathfClampFloat.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo mathfAbsFloat = typeof(Mathf).GetMethod("Abs", new System.Type[]{typeof(float)});
            if(mathfAbsFloat != null) mathfAbsFloat.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo getShotPos = typeof(Player.LookAtShotPos).GetMethod("SetShotPos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(getShotPos != null) getShotPos.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo getTargetPosition = typeof(Ball.BallPhysics).GetMethod("GetHistoryPositionInTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(getTargetPosition != null) getTargetPosition.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo worldToScreenPoint = typeof(Camera).GetMethod("WorldToScreenPoint", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(worldToScreenPoint != null) worldToScreenPoint.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo screenPointToRay = typeof(Camera).GetMethod("ScreenPointToRay", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(screenPointToRay != null) screenPointToRay.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo getPerfectFastShootSpeed = typeof(Player.ShotsUtils).GetMethod("GetPerfectTouchSpeed");
            if(getPerfectFastShootSpeed != null) getPerfectFastShootSpeed.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo calculateBestThrowSpeed = typeof(Ball.BallPhysics).GetMethod("calculateBestThrowSpeed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(calculateBestThrowSpeed != null) calculateBestThrowSpeed.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo checkFutureWallCollsion = typeof(Player.PlayerShots).GetMethod("CheckFutureWallCollsion", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(checkFutureWallCollsion != null) checkFutureWallCollsion.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo sendShotTaken = typeof(ServerConnection).GetMethod("SendShotTaken", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(sendShotTaken != null) sendShotTaken.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo resetPlungeQueue = typeof(StateData).GetMethod("ResetPlungeQueue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(resetPlungeQueue != null) resetPlungeQueue.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo getConnectionRTTEstimationMS = typeof(ServerConnection).GetMethod("GetConnectionRTTEstimationMS", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(getConnectionRTTEstimationMS != null) getConnectionRTTEstimationMS.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo onEndTouch = typeof(GameplayManager).GetMethod("OnEndTouch", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(onEndTouch != null) onEndTouch.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo moveToNextPosition = typeof(Player.PlayerShots).GetMethod("MoveToNextPosition", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(moveToNextPosition != null) moveToNextPosition.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo undoShotB = typeof(Ball.BallPhysics).GetMethod("UndoShot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(undoShotB != null) undoShotB.MethodHandle.GetFunctionPointer();

            System.Reflection.MethodInfo undoBonusParticles = typeof(Ball.BallBonus).GetMethod("UpdateParams", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(undoBonusParticles != null) undoBonusParticles.MethodHandle.GetFunctionPointer();

            System.Reflection.MethodInfo getStateData = typeof(GameplayManager).GetMethod("GetStateData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(getStateData != null) getStateData.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo SoccerAnalyticsEventsMatchShot = typeof(SoccerAnalyticsEvents).GetMethod("OnMatchShot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(SoccerAnalyticsEventsMatchShot != null) SoccerAnalyticsEventsMatchShot.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo CrossbarChallengeManagerOnShotStart = typeof(CrossbarChallengeManager).GetMethod("OnShotStart", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(CrossbarChallengeManagerOnShotStart != null) CrossbarChallengeManagerOnShotStart.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo playerStatsAddShoot = typeof(Player.PlayerStats).GetMethod("AddShoot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(playerStatsAddShoot != null) playerStatsAddShoot.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo ballSoundsOnShot = typeof(Ball.BallSounds).GetMethod("OnShot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(ballSoundsOnShot != null) ballSoundsOnShot.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo ballEffectsOnShot = typeof(Ball.BallEffects).GetMethod("OnShot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(ballEffectsOnShot != null) ballEffectsOnShot.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo getMatchTime = typeof(GameplayManager).GetMethod("GetMatchTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(getMatchTime != null) getMatchTime.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo inverseLerp = typeof(Mathf).GetMethod("InverseLerp", new System.Type[]{typeof(float), typeof(float), typeof(float)});
            if(inverseLerp != null) inverseLerp.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo audioSourceplay3D = typeof(GameAudioManager).GetMethod("Play3DSound", new System.Type[]{typeof(AudioSource), typeof(AudioClip)});
            if(audioSourceplay3D != null) audioSourceplay3D.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo playSoundS = typeof(GameAudioManager).GetMethod("PlaySound", new System.Type[]{typeof(string), typeof(bool)});
            if(playSoundS != null) playSoundS.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo getManager = typeof(Manager<GameplayManager>).GetMethod("Get");
            if(getManager != null) getManager.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo matSetColorS = typeof(Material).GetMethod("SetColor", new System.Type[]{typeof(string), typeof(Color)});
            if(matSetColorS != null) matSetColorS.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo getAnimDelay = typeof(Player.PlayerShots).GetMethod("GetAnimDelay", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(getAnimDelay != null) getAnimDelay.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo playShot2 = typeof(Player.PlayerShots).GetMethod("PlayShot", new System.Type[]{typeof(StateData)});
            if(playShot2 != null) playShot2.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo playShot3 = typeof(Player.PlayerShots).GetMethod("PlayShot", new System.Type[]{typeof(StateData), typeof(float)});
            if(playShot3 != null) playShot3.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo animatorPlay = typeof(Animator).GetMethod("Play", new System.Type[]{typeof(string)});
            if(animatorPlay != null) animatorPlay.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo animatorUpdate = typeof(Animator).GetMethod("Update", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(animatorUpdate != null) animatorUpdate.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo disableInputs = typeof(Player.PlayerInputs).GetMethod("DisableInputs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(disableInputs != null) disableInputs.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo setState = typeof(Cameras.CameraManager).GetMethod("SetState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(setState != null) setState.MethodHandle.GetFunctionPointer();

            System.Reflection.MethodInfo getCurrentCamFovData = typeof(Cameras.CameraManager).GetMethod("GetCurrentCamFovData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(getCurrentCamFovData != null) getCurrentCamFovData.MethodHandle.GetFunctionPointer();

            System.Reflection.MethodInfo isFastShoot = typeof(Player.PlayerShots).GetMethod("IsFastShot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(isFastShoot != null) isFastShoot.MethodHandle.GetFunctionPointer();

            System.Reflection.MethodInfo getBullesFutureWorldPosition = typeof(Targets.Bullseye).GetMethod("GetFutureWorldPosition", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(getBullesFutureWorldPosition != null) getBullesFutureWorldPosition.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo monoBehSCOR = typeof(MonoBehaviour).GetMethod("StartCoroutine", new System.Type[]{typeof(IEnumerator)});
            if(monoBehSCOR != null) monoBehSCOR.MethodHandle.GetFunctionPointer();

            System.Reflection.MethodInfo lineRendererSetColors = typeof(LineRenderer).GetMethod("SetColors", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(lineRendererSetColors != null) lineRendererSetColors.MethodHandle.GetFunctionPointer();
            
            System.Reflection.MethodInfo lineRendererSetPos = typeof(LineRenderer).GetMethod("SetPosition", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(lineRendererSetPos != null) lineRendererSetPos.MethodHandle.GetFunctionPointer();

            System.Reflection.MethodInfo gameObjectSetActive = typeof(GameObject).GetMethod("SetActive", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if(gameObjectSetActive != null) gameObjectSetActive.MethodHandle.GetFunctionPointer();
        }

        /// <summary>
        /// Warms up the shot-path methods when the scene loads, so that StartGame's own call
        /// returns at once.
        /// </summary>
        void Start() {
            PreJit();
        }

        /// <summary>
        /// The local machine is always stepped before the opponent's, in both the fixed and the
        /// per-frame loop.
        /// </summary>
        void FixedUpdate() {
            if (!gameStarted) return;
            playerFsm.FixedUpdate();
            otherPlayerFsm.FixedUpdate();
        }

        public GameObject[] disableObjectsInGame;
        /// <summary>
        /// The anti-cheat flag is refreshed even when no game runs. During a game, bonuses decay,
        /// both machines update, targets and walls update, and mini-game end checks and the
        /// fire-ring swing run.
        /// </summary>
        void Update() {
            AntiTimeCheatService.canChangeTimeScale = gameStarted;
			if( !gameStarted) return;
            // FireMode
            if(stateData.gameType != GameType.MiniGame || !stateData.miniGameData.useFireRing) {
                // The decay settings are indexed by ballFire - 1, so both ballFire values must be
                // at least 1. Fire-ring mini-games skip the decay.
                stateData.ballBonus.UpdateBonusProgress(Soccer.fireModeConfigs[stateData.playerShots.ballFire - 1].decreaseMultiplier);
                stateData.otherBallBonus.UpdateBonusProgress(Soccer.fireModeConfigs[stateData.otherPlayerShots.ballFire - 1].decreaseMultiplier);
            }
			playerFsm.Update();
			otherPlayerFsm.Update();
            // Targets update
            if(stateData.targetsManager != null) stateData.targetsManager.UpdateTargets(stateData);
            // Walls update
            if(stateData.wallManager != null) stateData.wallManager.UpdateWalls(stateData);
            // Mini game end check
            if(stateData.gameType == GameType.MiniGame) {
                checkMinigameEnded();
                // Update fire ring
                if(stateData.miniGameData.useFireRing && stateData.miniGameData.fireRingConfig.moving) {
                    // On the first frame of a swing the ring moves half the amplitude against its
                    // direction and aims at the far end. With amplitude 1.5 and direction 1 it
                    // steps back 0.75 and then swings 1.5 between the two ends.
                    if(fireRingNextPos == Vector3.zero) {
                        stateData.fireRing.position = stateData.fireRing.position + (float)fireRingDirection * -1 * fireRingMaxDisplacement * 0.5f * stateData.fireRing.right;
                        fireRingNextPos = stateData.fireRing.position + (float)fireRingDirection * fireRingMaxDisplacement * stateData.fireRing.right;
                    }
                    stateData.fireRing.position = Vector3.MoveTowards(stateData.fireRing.position, fireRingNextPos, Time.deltaTime * fireRingMaxSpeed);
                    // On arrival the direction flips and the next end is set a full amplitude the
                    // other way.
                    if(stateData.fireRing.position == fireRingNextPos) {
                        fireRingDirection *= -1;
                        fireRingNextPos = stateData.fireRing.position + (float)fireRingDirection * fireRingMaxDisplacement * stateData.fireRing.right;
                    }
                }
            }


            // In practice the local striker is re-enabled every frame, whatever state hid it.
            if(stateData.isPractice && !stateData.playerShots.striker.gameObject.activeInHierarchy) {
                stateData.playerShots.striker.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// The goal net's parent is hidden only when the net is initialised and the game is not
        /// running. In every other case it is shown.
        /// </summary>
        public void IngameElementsHandling(bool isInGame) {
            GoalNetPhysics goalNet = stateData.goalNet.GetComponent<GoalNetPhysics>();
            if (goalNet.inited && !isInGame) {
                goalNet.transform.parent.gameObject.SetActive(false);
            } else {
                goalNet.transform.parent.gameObject.SetActive(true);
            }
        }
		#region Public access
		public bool IsGameStarted() { return gameStarted; }
        public bool IsMinigameEnded() { return minigameEnded; }
        int frame = -1;
        float lastOffset = -1;
        float lastMillisecs = 0;
        /// <summary>
        /// Recomputed only on a new frame or after the offset changes, so every caller in one frame
        /// sees the same stopwatch reading. For example, 12345 ms elapsed with an offset of -0.5
        /// gives 11.845.
        /// </summary>
        public float GetMatchTime() {
            if (frame != Time.frameCount || stateData.matchTimeOffset != lastOffset) {
                lastMillisecs = stateData.matchTime.ElapsedMilliseconds / 1000f + stateData.matchTimeOffset;
                frame = Time.frameCount;
                lastOffset = stateData.matchTimeOffset;
            }
            return lastMillisecs;
		}
        public void PauseMatchTime() { stateData.matchTime.Stop();  }
        /// <summary>
        /// Restarts the stopwatch only when it is stopped, so calling this twice does not restart
        /// it.
        /// </summary>
        public void UnPauseMatchTime() { if (!stateData.matchTime.IsRunning) stateData.matchTime.Start(); }
        /// <summary>
        /// Rewinds the ball by the gap between now and newMatchTime, plus any extra the ball
        /// reports. The clock and keeper are then rewound by the same total. For example, now 10
        /// and target 9.7 give 0.3; with an extra 0.02 the offset drops by 0.32. If the ball
        /// refuses, nothing changes and false is returned.
        /// </summary>
        public bool Rollback(Ball.BallPhysics ballPhysics, Goalkeeper.GoalkeeperBehaviour goalkeeper, float newMatchTime) {
            float dt = GetMatchTime() - newMatchTime;
            float returnedOffset;
            if(ballPhysics.Rollback(dt, out returnedOffset)) {
                dt += returnedOffset;
                stateData.matchTimeOffset -= dt;
                goalkeeper.OnRollback(dt);
                return true;
            } else {
                return false;
            }
        }
        /// <summary>
        /// Marks a replay as pending and disables ball collision. At the fade's midpoint the AI is
        /// informed, the lag is cleared, match time is rewound to ReplayShootMatchTime, and
        /// IsReplay is set. Forcing PrepareShot then Shoot reruns both enter handlers in replay
        /// mode, and a human opponent goes back to waiting for dive data. Analytics are sent
        /// straight away, before the fade.
        /// </summary>
        public void ReplayShoot(StateData data) {
            UseReplay = true;
            IsReplay = false;
            data.ballPhysics.ToggleCollision(false);
            UIFader.FadeInAndOut(0, 0.05f, 0.15f, delegate (bool scored) {
                data.otherGoalkeeperAI.OnReplay(data.ballPhysics.shotTime - data.ballPhysics.lastTimeOffset);
                data.otherGoalkeeperAI.replayShowCount++;
                data.inputLag = 0;
                data.inputLagAtStart = 0;
                data.timeMultiplier = 1;
                float targetTime = GetMatchTime() - ReplayShootMatchTime;
                stateData.matchTimeOffset -= targetTime;
                IsReplay = true;
                data.ballPhysics.clearTrail();
                playerFsm.State = State.PrepareShot;
                playerFsm.State = State.Shoot;
                if (!data.aiEnabled){
                    otherPlayerFsm.State = OtherState.WaitGoalkeeperData;
                }
            });
            // Analytics Event
            SoccerAnalyticsEvents.Instance.OnMatchReplay();
        }

        /// <summary>
        /// The local keeper is active in its prepare and plunge states, and the opponent's in its
        /// think, wait or plunge states. During striker phases the method returns null.
        /// </summary>
        public Goalkeeper.GoalkeeperBehaviour GetActiveGoalkeeper() {
            if(playerFsm.State == State.GoalkeeperPrepare || playerFsm.State == State.GoalkeeperPlunge)
                return stateData.goalkeeper;
            if (otherPlayerFsm.State == OtherState.GoalkeeperThink 
             || otherPlayerFsm.State == OtherState.WaitGoalkeeperData 
             || otherPlayerFsm.State == OtherState.GoalkeeperPlunge)
                return stateData.otherGoalkeeper;
            return null;
        }
		/// <summary>
		/// Practice button: cancels any flight, moves to the next distance and prepares a fresh
		/// shot.
		/// </summary>
		public void OnPracticeChangeDistance() {
            stateData.ballPhysics.UndoShot();
			stateData.playerShots.MoveToNextDistance(stateData);
			playerFsm.State = State.PrepareShot;
		}
		public void OnPracticeChangePosition() {
            stateData.ballPhysics.UndoShot();
			stateData.playerShots.MoveToNextPosition(stateData, true);
			playerFsm.State = State.PrepareShot;
        }
        [HideInInspector]
        public int windDirIndex;
        [HideInInspector]
        public float windForce;
        /// <summary>
        /// Wind is re-rolled only in wind-enabled target shooting after a hit, using the same axis
        /// sign rule as OnStartGame.
        /// </summary>
        public void OnSpawnTargets() {
            if (stateData.miniGameType == MiniGameType.TargetShoting && stateData.miniGameData.useWind && stateData.ballPhysics.hasHitTarget) {
                windDirIndex = UnityEngine.Random.Range(0, Soccer.windDirections.Length);
                windForce = UnityEngine.Random.Range(stateData.miniGameData.windConfig.accelerationMin, stateData.miniGameData.windConfig.accelerationMax);
                stateData.ballPhysics.windAcceleration = windForce;
                stateData.ballPhysics.windDir = stateData.playerShots.striker.right * Soccer.windDirections[windDirIndex].x * (stateData.playerShots.striker.right.x < 0 ? 1 : -1) + stateData.playerShots.striker.up * Soccer.windDirections[windDirIndex].y;
                UIRoot.Instance.IngamePage.UpdateWindUi(stateData.ballPhysics.windAcceleration, Soccer.windDirectionAngles[windDirIndex], true); 
            }
        }
		/// <summary>
		/// Chooses the weather from the career chapter's stadium, the active special event's random
		/// list, or nextGameWeather, in that order. It then resets the per-match flags, turns on
		/// the camera, resets shot positions, loads player data, configures StateData, and sets
		/// each machine's first state. Ambient sounds and the achievement event come last.
		/// </summary>
		public void StartGame(GameType type, GameStartFlags flags, TierData tierData) {
            PreJit();
            GraphicPerformanceManager.Instance.OnStartGame();
            cachedShootTaken = null;
            if (GameManager.isInCareerMode) {
                // Use the same weather as the last time played
                int playedId = CareerManager.Instance.GetChapterUIData(GameManager.Instance.CurrentCareerStageData.chapterID).configurationId;
                StadiumPersonalization.StadiumConfiguration stConf = Manager<StadiumPersonalization>.Get().GetStadiumConfiguration(playedId);
                WeatherManager.Instance.SetWeatherType(stConf.weatherCondition);
            } else if (Manager<SpecialEventsManager>.Get().HasActiveEvent() && GameManager.isInSpecialEventMode
                    && WeatherManager.Instance.CareeWPS != null && WeatherManager.Instance.CareeWPS.ContainsKey(Manager<SpecialEventsManager>.Get().GetActiveEvent().thisEventId)) {
                var e = Manager<SpecialEventsManager>.Get().GetActiveEvent();
                WeatherManager.Instance.SetWeatherType(WeatherManager.Instance.GetWeatherTypeFromRandomList(WeatherManager.Instance.CareeWPS[e.thisEventId]));
            } else {
                WeatherManager.Instance.SetWeatherType(WeatherManager.WeatherFromString(nextGameWeather));
            }
            WeatherManager.Instance.SetupAutoConfigurableCharacters();
            WeatherManager.Instance.SetupAutoConfigurableBalls();
            UIRoot.Instance.IngamePage.ResetFeintsToggle();
            IsReplay = false;
            UseReplay = false;
            gameStarted = true;
            minigameEnded = false;
            toTheBitterEndOngoing = false;
            UIRoot.Instance.IngamePage.SetVisibleHitShotOppDest(false);
            fireRingNextPos = Vector3.zero;
            if(SoccerPromotions.Instance != null)
                SoccerPromotions.Instance.LockUpdates();

            // anisotropic config for all
            Manager<DevicePerformanceEvaluator>.Get().SetEvaluation(true);
            stateData.cameraManager.cam.enabled = true;
            stateData.cameraManager.SetState(Cameras.CamStates.None);
            ServerConnection.Instance.isTimeOut = false;
            foreach (GameObject go in disableObjectsInGame) go.SetActive(false);
            // For each distance from Near up to NUM, every group tagged with that distance's name
            // that belongs to this game type has the flags of its positions reset. The positions
            // form a ring that is walked from head until it loops back.
            for (Player.PlayerShots.Distance i = Player.PlayerShots.Distance.Near; i < Player.PlayerShots.Distance.NUM; ++i) {
                GameObject[] groupsGO = GameObject.FindGameObjectsWithTag("ShotStartPositions" + i.ToString());
                foreach (GameObject groupGO in groupsGO) {
                    Stage.ShootPositionsGroup group = groupGO.GetComponent<Stage.ShootPositionsGroup>();
                    if (group.gameType != type) continue;
                    Stage.ShootPosition pos = group.head;
                    do {
                        pos.ResetFlags();
                        pos = pos.next;
                    } while (pos != group.head);
                }
            }
            if (!Manager<soccer.PlayerCustomizationDataHolder>.Get().PlayerDataReady()) {
                Manager<soccer.PlayerCustomizationDataHolder>.Get().ReadPlayerDataFromPrefs(true);
            }

            // StateData is configured before the balls are reset and the queue cleared, because
            // OnStartGame starts the balls.
            stateData.OnStartGame(type, flags, tierData);

            // Reseteamos los balones y su posicion
            stateData.otherBallPhysics.UndoShot();
            stateData.ballPhysics.UndoShot();
            stateData.ResetPlungeQueue();

            // Configuramos los bonus
            if (stateData.isPractice) {
                stateData.ballBonus.ResetParams();
                stateData.otherBallBonus.ResetParams();
            }

            if(stateData.gameType == GameType.MiniGame) {
                // The Goalkeeper mini-game starts with the bot shooting and the player in goal.
                // The other mini-games disable the opponent and start the player shooting, and
                // each one marks a pending mini-game match with the server.
                if(stateData.miniGameType == MiniGameType.Goalkeeper) {
                    otherPlayerFsm.State = OtherState.Think;
                    playerFsm.State = State.GoalkeeperPrepare;
                    lastMinigameResult = 0;
                } else if(stateData.miniGameType == MiniGameType.TargetShoting) {
                    otherPlayerFsm.State = OtherState.Disabled;
                    playerFsm.State = State.PrepareShot;
                    lastMinigameResult = 0;
                } else if(stateData.miniGameType == MiniGameType.Crossbar) {
                    otherPlayerFsm.State = OtherState.Disabled;
                    playerFsm.State = State.PrepareShot;
                    lastMinigameResult = 0;
                    Manager<CrossbarChallengeManager>.Get().Configure(stateData.miniGameData.crossbarChallengeConfig);
                    Manager<CrossbarChallengeManager>.Get().StartChallenge();
                    // Walls
                    if(stateData.miniGameData.useWall) {
                        stateData.wallManager.OnStartGame(stateData);
                        stateData.wallManager.ShowWall();
                    } else {
                        stateData.wallManager.HideWall();
                    }
                }
                ServerConnection.Instance.SetPendingMatch(ServerConnection.PendingMatch.Minigame);
            } else {
                // Comenzamos en el final anticipado (estado inicial del player 1)
                if(type == GameType.Targets) {
                    playerFsm.State = State.PrepareShot;
                    if (stateData.otherPlayerActive) {
                        if (stateData.aiEnabled)
                            otherPlayerFsm.State = OtherState.Think;
                        else
                            otherPlayerFsm.State = OtherState.WaitShotData;
                    } else otherPlayerFsm.State = OtherState.Disabled;
                } else if (type == GameType.PenaltyKicks) {
                    // Penalties pick the opening roles from StartAsGoalkeeper. A network keeper
                    // starts with an empty queue and a finished dive so that the first shot can
                    // end cleanly.
                    if ((flags & GameStartFlags.StartAsGoalkeeper) == GameStartFlags.StartAsGoalkeeper) {
                        if (stateData.aiEnabled) otherPlayerFsm.State = OtherState.Think;
                        else otherPlayerFsm.State = OtherState.WaitShotData;
                        playerFsm.State = State.GoalkeeperPrepare;
                    } else {
                        playerFsm.State = State.PrepareShot;
                        if (stateData.aiEnabled) otherPlayerFsm.State = OtherState.GoalkeeperThink;
                        else {
                            stateData.plungeEnded = true;
                            stateData.ResetPlungeQueue();
                            otherPlayerFsm.State = OtherState.WaitGoalkeeperData;
                        }
                    }
                    // Walls in goalkeeper view are set up only for bot matches, using this match's
                    // seed.
                    if(stateData.useWall && GameManager.BotEnabled) {
                        Manager<WallManager>.Get().ResetWallCountInGK(stateData.randomSeed);
                        Manager<WallManager>.Get().Setup(stateData);
                        Manager<WallManager>.Get().ShowWallInGoalKeeper();
                    }                    
                }
            }
            // Activa los sonidos ambientales
            GameplaySounds gameplaySounds = transform.GetComponent<GameplaySounds>();
            gameplaySounds.PlayAmbientSound();
            gameplaySounds.StartRandomSounds();

            SendStartMatchAchievementEvent();
        }
        
		/// <summary>
		/// Asset downloads resume only on an abort. The method ends any crossbar challenge, tears
		/// down StateData, hides the ring, balls and models, stops sounds and coroutines, and
		/// clears gameStarted.
		/// </summary>
		public void QuitGame(bool aborted = false) {
			if (aborted) AssetBundleDownloadsManager.ResumeAssetBundles();
            if (Manager<CrossbarChallengeManager>.Get().ChallengeOngoing())
                Manager<CrossbarChallengeManager>.Get().EndChallenge();
			stateData.OnQuitGame();
			stateData.ballBonus.ResetParams();
			stateData.otherBallBonus.ResetParams();
            stateData.fireRing.gameObject.SetActive(false);
			stateData.ballPhysics.gameObject.SetActive(false);
			stateData.otherBallPhysics.gameObject.SetActive(false);
			// Desactiva los sonidos ambientales
			GameplaySounds gameplaySounds = transform.GetComponent<GameplaySounds>();
			gameplaySounds.StopAmbientSound();
			gameplaySounds.StopRandomSounds();

            gameStarted = false;
            minigameEnded = true;
			stateData.goalkeeper.GKGraphics.gameObject.SetActive(false);
			stateData.playerShots.striker.gameObject.SetActive(false);
			stateData.otherPlayerShots.striker.gameObject.SetActive(false);
            // Both mesh sets are restored and the reference dropped, so the next prepare state
            // looks the object up again.
            if (meshRendererDeactivator != null) {
                meshRendererDeactivator.ActivateSet(0);
                meshRendererDeactivator.ActivateSet(1);
                meshRendererDeactivator = null;
            }
            if (stateData != null) {
                stateData.otherGoalkeeper.StopAllCoroutines();
                stateData.goalkeeper.StopAllCoroutines();
                stateData.playerShots.StopAllCoroutines();
                stateData.otherPlayerShots.StopAllCoroutines();
                if (moveOpponent != null) {
                    StopCoroutine(moveOpponent);
                    moveOpponent = null;
                }
            }
            stateData.otherGoalkeeperAI.EndPlunge(stateData);
            if (SoccerPromotions.Instance != null)
                SoccerPromotions.Instance.UnlockUpdates();

            Manager<DevicePerformanceEvaluator>.Get().SetEvaluation(false);
		}
        public StateData GetStateData() { return stateData; }
        public OtherState GetOtherPlayerState() { return otherPlayerFsm.State; }
        /// <summary>
        /// In swipe mode 1 the swipe start time is recorded for the animation trigger in
        /// OnExecTouch.
        /// </summary>
        public void OnStartTouch() {
            if(stateData.swipeMode == 1) {
                stateData.swipeStartTime = TimeManager.time;
            }
        }
        /// <summary>
        /// The first good touch outside the UI in a swipe tells the server the shot animation is
        /// starting, once per swipe. In swipe mode 1 the striker animation starts after 0.45 s or
        /// once the touch speed exceeds 10, and follows the touch speed after that.
        /// </summary>
        public void OnExecTouch(bool good) {
			if (!stateData.playerInputs.isTouchingUI && good && !stateData.swipeStarted) {
				ServerConnection.Instance.SendStartShotAnimation();
			}
			if (!stateData.playerInputs.isTouchingUI && good) stateData.swipeStarted = true;
            if(stateData.swipeMode == 1) {
                if(stateData.animStartTime == 0 && stateData.swipeStartTime != 0) {
                    if((TimeManager.time - stateData.swipeStartTime) > 0.45f
                        || stateData.playerInputs.GetCurrentTouchSpeed() > 10f) {
                        stateData.animStartTime = TimeManager.time;
                        stateData.playerShots.PlayShotStartAnim();
                    }
                }
                stateData.playerShots.SetAnimSwipeSpeed(stateData.playerInputs.GetCurrentTouchSpeed());
            }
        }
		/// <summary>
		/// Finishes the swipe timing for mode 1. A good swipe then shoots from PrepareShot, dives
		/// from the goalkeeper states, or dives from WaitEndTurnGoalkeeper while the opponent ball
		/// is still flying and the connection has not timed out.
		/// </summary>
		public void OnEndTouch(bool good) {
            if (!gameStarted) return;
            if(stateData.swipeMode == 1) {
                if(stateData.animStartTime == 0 && stateData.swipeStartTime != 0) {
                    stateData.animStartTime = TimeManager.time;
                    stateData.playerShots.PlayShotStartAnim();
                }
                stateData.swipeEndTime = TimeManager.time;
            }
            if (good) {
				switch (playerFsm.State) {
				case State.PrepareShot:				
					IsReplay = false;
					UseReplay = false;
					playerFsm.State = State.Shoot;
					break;
				case State.GoalkeeperPrepare:
					playerFsm.State = State.GoalkeeperPlunge;
					break;
				case State.GoalkeeperPlunge:
					playerFsm.State = State.GoalkeeperPlunge;
					break;
				case State.WaitEndTurnGoalkeeper:
					if (stateData.otherBallPhysics.physicsEnabled) {
						if (ServerConnection.Instance == null || !ServerConnection.Instance.isTimeOut)
							playerFsm.State = State.GoalkeeperPlunge;
					}
					break;
				}
			}
		}
        /// <summary>
        /// In shooting races, shotTime is when the opponent's ball lands in local match time, and
        /// timeDiff is how long is left, floored at 0. If more than the flying time remains, the
        /// shot waits and then plays normally. Within 0.4 s of lateness it is sped up to land on
        /// time, and any later it is dropped.
        /// </summary>
        public void OnOpponentShot(shot_taken shootTaken) {
			if (stateData.gameType == GameType.Targets) {
				float shotTime = (float)shootTaken.timestamp + (float)shootTaken.input_lag + (float)shootTaken.flyingTime / (float)shootTaken.time_multiplier;
				float timeDiff = Mathf.Max(0, shotTime - GetMatchTime());
                float shootMultiplier, shootOffset;
				if (timeDiff > shootTaken.flyingTime) {
					shootMultiplier = 1; shootOffset = 0;
					stateData.opponentShotTimeMultiplier = shootMultiplier;
					stateData.opponentShotTimeOffset = shootOffset;
					stateData.otherPlayerShots.SetupLastShotFromNetwork(stateData, shootTaken);
					stateData.otherPlayerShots.PrepareAnimFromNetwork(stateData, shootTaken.animation_id);
					StartCoroutine(OpponentShotDelayed((float)(timeDiff - shootTaken.flyingTime)));
                } else if (shotTime - GetMatchTime() > -0.4f) {
                    // The multiplier squeezes the flight into the time left, up to a cap of 1.25.
                    // A flying time of 1.0 with 0.5 s left gives 2.0, which is capped, with offset
                    // 1.0 - 0.625 = 0.375. With 0 s left the ratio is infinite, the cap applies
                    // and the offset equals the whole flying time.
                    shootMultiplier = (float)shootTaken.flyingTime / timeDiff;
                    shootOffset = 0;
                    if (shootMultiplier > 1.25f) {
                        shootOffset = (float)shootTaken.flyingTime - timeDiff * 1.25f;
                        shootMultiplier = 1.25f;
                    }
                    stateData.opponentShotTimeMultiplier = shootMultiplier;
                    stateData.opponentShotTimeOffset = shootOffset;
					stateData.otherPlayerShots.SetupLastShotFromNetwork(stateData, shootTaken);
					stateData.otherPlayerShots.PrepareAnimFromNetwork(stateData, shootTaken.animation_id);
                    otherPlayerFsm.State = OtherState.Shoot;
				}
			} else {
				// Other modes accept the shot only while waiting for it and cache it otherwise.
				// Once accepted, the offset is set so that match time reads the sender's timestamp
				// plus input lag, the wall drifts to that time over 4, and the shot fires at
				// normal speed.
				if (otherPlayerFsm.State != OtherState.WaitShotData) {
                    cachedShootTaken = shootTaken;
					return;
                }
                cachedShootTaken = null;
                stateData.opponentShotTimeMultiplier = 1f;
				stateData.opponentShotTimeOffset = 0f;
				stateData.inputLag = stateData.inputLagAtStart = 0;
				// Fix Lag and matchTimeOffset
				stateData.matchTimeOffset = (float)(shootTaken.timestamp + shootTaken.input_lag - stateData.matchTime.ElapsedMilliseconds / 1000f);
				stateData.otherPlayerShots.SetupLastShotFromNetwork(stateData, shootTaken);
				stateData.otherPlayerShots.PrepareAnimFromNetwork(stateData, shootTaken.animation_id);
				stateData.wallManager.wall.SmothOffsetToTime( GetMatchTime(), 4f );
                otherPlayerFsm.State = OtherState.Shoot;
			}
        }
        /// <summary>
        /// Counts the delay down with Time.deltaTime before firing the opponent shot.
        /// </summary>
        IEnumerator OpponentShotDelayed(float delay) {
            while (delay > 0) { delay -= Time.deltaTime; yield return null; }
            otherPlayerFsm.State = OtherState.Shoot;
        }
        /// <summary>
        /// Used only while the local shot is live. It waits until the ball has launched, marks that
        /// the opponent replied, and queues the dive unless its animation id is -1 or the opponent
        /// keeper is hidden.
        /// </summary>
        public IEnumerator OnOpponentPlunge(goalkeeper_outcome data) {
			if (playerFsm.State == State.Shoot || playerFsm.State == State.WaitEndTurnStriker) {
				while (stateData.inputLag > 0) yield return null;
				stateData.otherRecivedShot = true;
				if (data.animation_id != -1 && stateData.otherGoalkeeper.GKGraphics.gameObject.activeInHierarchy)
					stateData.EnqueuePlunge(data.animation_id, data.hitbox_id, Soccer.ToVector3(data.delta_movement), (float)data.speed, data.mirrored, Soccer.ToVector3(data.target), data.ball_saved, (float)data.timestamp);
			}
        }
        public void OnOpponentShotOutcome(shot_outcome data) {
            Targets.TargetType targetType = Soccer.ConvertTargetType(data.target_type);
            UIRoot.Instance.IngamePage.OnOpponentScoreChanged(targetType, data.total_points, data.shot_points);
        }
        /// <summary>
        /// Resets replay and clock state, optionally moves both shooters, and gives the player the
        /// ball. A bot keeper thinks; a network keeper starts with an empty queue. The goal net is
        /// shown and, for bot matches with walls, the goalkeeper-view wall is shown.
        /// </summary>
        public void SwitchToStriker(bool newPos) {
			IsReplay = false;
			UseReplay = false;
			stateData.matchTimeOffset = 0;
			if (newPos) {
				stateData.playerShots.MoveToNextPosition(stateData, false);
				stateData.otherPlayerShots.MoveToNextPosition(stateData, false);
			}
            UIRoot.Instance.IngamePage.SetFeintToggleOnChangeTurn(true);
            playerFsm.State = State.PrepareShot;
			if (stateData.aiEnabled) otherPlayerFsm.State = OtherState.GoalkeeperThink;
			else {
				stateData.plungeEnded = true;
				stateData.ResetPlungeQueue();
				otherPlayerFsm.State = OtherState.WaitGoalkeeperData;
			}
            net.SetActive(true);
            if(stateData.useWall && GameManager.BotEnabled) {
                Manager<WallManager>.Get().ShowWallInGoalKeeper();
            }
        }
		/// <summary>
		/// The reverse switch: the opponent shoots, by bot or network, while the local player
		/// prepares in goal.
		/// </summary>
		public void SwitchToGoalkeeper(bool newPos) {
			stateData.matchTimeOffset = 0;
			if (newPos) {
				stateData.playerShots.MoveToNextPosition(stateData, false);
				stateData.otherPlayerShots.MoveToNextPosition(stateData, false);
			}
            UIRoot.Instance.IngamePage.SetFeintToggleOnChangeTurn(false);
            otherPlayerFsm.State = stateData.aiEnabled ? OtherState.Think : OtherState.WaitShotData;
			playerFsm.State = State.GoalkeeperPrepare;
            if (stateData.useWall && GameManager.BotEnabled) {
                Manager<WallManager>.Get().ShowWallInGoalKeeper();
            }
		}
        public Material[] goalKeeperModeMats;
        public Material[] shooterModeMats;
		public Transform goal;
        public GameObject net;
        public void ChangeGoalMatsShooting() { ChangeGoalMaterials(shooterModeMats); }
        /// <summary>
        /// Puts the first material on the Goal child's renderer and the second on Goal/GoalNet, so
        /// the array needs at least two entries.
        /// </summary>
        public void ChangeGoalMaterials(UnityEngine.Material[] mat) {
            goal.Find("Goal").GetComponent<Renderer>().material = mat[0];
			goal.Find("Goal/GoalNet").GetComponent<Renderer>().material = mat[1];
		}
        bool toTheBitterEndOngoing;
        public bool ToTheBitterEndOngoing { get { return toTheBitterEndOngoing; } }
		/// <summary>
		/// Handled once per match, since StartGame clears the flag. The opponent machine is
		/// disabled and its striker, ball and every spare ball are hidden before the notice is
		/// shown.
		/// </summary>
		public void OnOpponentLeaveReceived() {
            if (gameStarted && !toTheBitterEndOngoing) {
                toTheBitterEndOngoing = true;
                UIRoot.Instance.RemoveWaitingMiniPanel();
                UIRoot.Instance.IngamePage.SetVisibleHitShotOppDest(true);
                otherPlayerFsm.State = OtherState.Disabled;
                stateData.otherPlayerShots.striker.gameObject.SetActive(false);
                stateData.otherBallPhysics.UndoShot();
                if(stateData.otherPlayerBalls != null)
                    for(int i = 0; i < stateData.otherPlayerBalls.Length; i++) stateData.otherPlayerBalls[i].SetActive(false);
                UIRoot.Instance.IngamePage.ShowOpponentNotificationArea("gameend_opponent_left_descr");
            }
        }

		/// <summary>
		/// Checks the local ball first. A keeper save on a ball counts for the crowd as the other
		/// side scoring.
		/// </summary>
		void HandleAfterShotCrowd(StateData data) {
			if (data.ballPhysics.physicsEnabled) {
				if (data.ballPhysics.isGoal) {
					Manager<CrowdManager>.Get().OnPlayerScored();
				} else if (data.ballPhysics.gkCollided) {
                    Manager<CrowdManager>.Get().OnOpponentScored();
                }
			} else if (data.otherBallPhysics.physicsEnabled) {
				if (data.otherBallPhysics.isGoal) {
					Manager<CrowdManager>.Get().OnOpponentScored();
				} else if (data.otherBallPhysics.gkCollided) {
                    Manager<CrowdManager>.Get().OnPlayerScored();
                }
            }
		}

        public UnityEngine.UI.Text cheatText;
        int cheatMode = 0;
        /// <summary>
        /// Cycles 0, 1, 2. SatisfyCheatMode then forces goalkeeper-only or striker-only practice,
        /// while 0 keeps the alternation.
        /// </summary>
        public void ChangeCheatMode() {
            cheatMode = (cheatMode + 1) % 3;
            cheatText.text = cheatMode == 0 ? "Both" : cheatMode == 1 ? "GoalKeeper" : "Striker";
        }
        /// <summary>
        /// Shows or hides both strikers and re-places the local one with the striker camera.
        /// </summary>
        public void ChangeUseStriker() {
            stateData.useStriker = !stateData.useStriker;
            stateData.playerShots.striker.gameObject.SetActive(stateData.useStriker);
            stateData.otherPlayerShots.striker.gameObject.SetActive(stateData.useStriker);
            stateData.cameraManager.SetState(Cameras.CamStates.PrepareStriker);
            stateData.playerShots.PlaceStriker(true, stateData, true);
        }
        /// <summary>
        /// Moves the bot that many spots forward and restarts its thinking.
        /// </summary>
        public void RepositionBot(int times) {
            for (int i = 0; i < times; i++)
                stateData.otherPlayerShots.MoveToNextPosition(stateData, true);
            stateData.otherPlayerShots.PlaceStriker(false, stateData, true);
            // Prevent crashes
            otherPlayerFsm.State = OtherState.Think;
        }
        public void SatisfyCheatMode() {
            if(cheatMode == 1) {
                otherPlayerFsm.State = OtherState.Think;
                playerFsm.State = State.GoalkeeperPrepare;
            } else if(cheatMode == 2) {
                otherPlayerFsm.State = OtherState.GoalkeeperThink;
                playerFsm.State = State.PrepareShot;
            }
        }

        /// <summary>
        /// Waits until TimeManager.time reaches the given absolute time before showing the notice.
        /// Without UI it does nothing.
        /// </summary>
        public System.Collections.IEnumerator ShowGKMistakeFeedback(float time, string infoString) {
            if (UIRoot.Instance != null) {
                while (TimeManager.time < time) yield return null;
                UIRoot.Instance.IngamePage.ShowGKMistakeNotice(infoString);
            }
        }
		[HideInInspector]
		public int lastMinigameResult = 0;
		/// <summary>
		/// Returns 0 without a stage or with fewer than two thresholds. Penalties score
		/// lower-is-better and read entry 2, so those stages need three thresholds. Elsewhere
		/// thresholds are counted from the first until one is missed: with thresholds 5, 10 and 20,
		/// a score of 12 earns 2 stars.
		/// </summary>
		public int checkStars(int score) {
			int stars = 0;
            CareerStageData stageData = GameManager.Instance.CurrentCareerStageData;
			if(stageData == null) return 0;
			if (stageData.StarsDataList.Count < 2) return 0;
			if (stateData.gameType == GameType.PenaltyKicks) {
				if (score <= stageData.StarsDataList[2].value) stars = 3;
				else if (score <= stageData.StarsDataList[1].value) stars = 2;
				else stars = 1;
				return stars;
			}
			for (int i = 0; i < stageData.StarsDataList.Count; i++) {
				int min = stageData.StarsDataList[i].value;
				if (min <= score)
					stars++;
				else
					break;
			}
			return stars;
		}

		public IEnumerator movePlayerTocorrectPosition(StateData data, float time) {
			yield return new WaitForSeconds(time);
			data.otherPlayerShots.PlaceStriker(false, data, true);
		}

        /// <summary>
        /// Converts a swipe percentage into a displayed speed. Power 1 to 10 scales the range from
        /// 25–150 up to 37–225, and penalties set the minimum to 26 minus accuracy. Power 10 with
        /// speedPercent 20 gives 37 + 0.8 × 188 = 187.4, so 187.
        /// </summary>
        public int calculateSpeed(float speedPercent, bool isPlayer, StateData stateData) {
            int ballPower = isPlayer ? stateData.playerShots.ballPower : stateData.otherPlayerShots.ballPower;
            int ballAccuracy = isPlayer ? stateData.playerShots.ballAccuracy : stateData.otherPlayerShots.ballAccuracy;
            float realSpeed = Mathf.Max(100 - speedPercent, 0);
            float minPower = Mathf.Lerp(25, 37, (ballPower - 1) / 9f);
            float maxPower = Mathf.Lerp(150, 225, (ballPower - 1) / 9f);
            if (stateData.gameType == GameType.PenaltyKicks)
                minPower = 26 - ballAccuracy;
            int realSpeedInt = (int)Mathf.Lerp(minPower, maxPower, realSpeed / 100f);
            return realSpeedInt;
        }


		/// <summary>
		/// Runs every frame in mini-games. Three stars end the game at once. Otherwise, when time,
		/// lives or shots run out and no ball or swipe is active, inputs are disabled; any stars
		/// (one or two in time or lives modes) end the game, and zero stars pause and offer the
		/// continue panel.
		/// </summary>
		void checkMinigameEnded() {
			int minigameResult = checkStars(UIRoot.Instance.IngamePage.PlayerHits);
			lastMinigameResult = minigameResult;
			if (minigameResult >= 3) {
				ShowEndMinigame(minigameResult);
				return;
			}
			if (stateData.miniGameType == MiniGameType.TargetShoting || stateData.miniGameType == MiniGameType.Crossbar) {
				if (stateData.miniGameData.useTimeLimit) {
					// Time left is the limit minus the match time since the mini-game's offset. A
					// limit of 60, an offset of 2 and a match time of 50.3 give 11.7, shown as 12
					// with the bar filled to 0.195.
					stateData.miniGameData.timeRemaining = stateData.miniGameData.timeLimit - (GetMatchTime() - stateData.miniGameData.timeOffset);
					UIRoot.Instance.IngamePage.miniGamesTimeGroup.GetComponentInChildren<UnityEngine.UI.Text>().text = (Mathf.Max(0, Mathf.Ceil(stateData.miniGameData.timeRemaining))).ToString("F0");
					UIRoot.Instance.IngamePage.miniGamesTimeGroup.transform.Find("TimeFilled").GetComponent<UnityEngine.UI.Image>().fillAmount = stateData.miniGameData.timeRemaining / stateData.miniGameData.timeLimit;
                    if (stateData.miniGameData.timeRemaining <= 0 && !stateData.ballPhysics.physicsEnabled && !stateData.swipeStarted) {
                        stateData.playerInputs.inputsEnabled = false;
						if (minigameResult > 0 && minigameResult < 3) {
                            ShowEndMinigame(minigameResult);
						} else if (!UIRoot.Instance.continuePlayPanel.activeInHierarchy) {
                            PauseMatchTime();
                            GameAudioManager.Instance.PlaySound("single_whistle", 0.4f);
							GameAudioManager.Instance.PlayGoalPostExultSoundFK ();
                            UIRoot.Instance.ShowContinuePlayPanel();
                        }
					}
				}
				if (stateData.miniGameData.useLifesLimit) {
                    if (stateData.miniGameData.lifesRemaining == 0 && !stateData.ballPhysics.physicsEnabled && !stateData.swipeStarted) {
                        stateData.playerInputs.inputsEnabled = false;
						if (minigameResult > 0 && minigameResult < 3) {
                            ShowEndMinigame(minigameResult);
                        } else if (!UIRoot.Instance.continuePlayPanel.activeInHierarchy) {
                            PauseMatchTime();
                            UIRoot.Instance.ShowContinuePlayPanel();
                        }
					}
				}
            } else if (stateData.miniGameType == MiniGameType.Goalkeeper) {
                if (stateData.miniGameData.redBlueConfig.shotCount <= 0 && !stateData.otherBallPhysics.physicsEnabled) {
					stateData.goalkeeperInputs.inputsEnabled = false;
					if (minigameResult > 0) {
                        ShowEndMinigame(minigameResult);
                    } else if (!UIRoot.Instance.continuePlayPanel.activeInHierarchy) {
						PauseMatchTime();
						UIRoot.Instance.ShowContinuePlayPanel();
					}
				}
			}
        }
        Coroutine showEndMinigameCoroutine;
        /// <summary>
        /// Only one end coroutine runs at a time; a new call replaces the previous one.
        /// </summary>
        public void ShowEndMinigame(int playerWin) {
            if (showEndMinigameCoroutine != null) StopCoroutine(showEndMinigameCoroutine);
            showEndMinigameCoroutine = StartCoroutine(ShowEndMinigameCorutine(playerWin));
        }
        /// <summary>
        /// A three-star result clears gameStarted at once, which stops Update from checking again,
        /// and then waits 1.2 s. The coroutine then waits for the ball to stop, quits, records the
        /// result, runs the reward flow, reports career results, and opens the reward page.
        /// </summary>
        public IEnumerator ShowEndMinigameCorutine(int playerWin) {
            minigameEnded = true;
            ServerConnection.Instance.SetPendingMatch(ServerConnection.PendingMatch.Minigame);
            if (IsGameStarted()) {
                if (playerWin == 3) {
                    gameStarted = false;
                    if (SoccerPromotions.Instance != null) SoccerPromotions.Instance.UnlockUpdates();

                    Manager<DevicePerformanceEvaluator>.Get().SetEvaluation(false);
                    yield return new WaitForSeconds(1.2f);
                }
                while (stateData.ballPhysics.physicsEnabled) {
                    yield return null;
                }
                QuitGame();

                if (playerWin > 0) {
                    UIRoot.Instance.IngamePage.OpponentHits = 0;
                    ServerConnection.Instance.CurrentEndGameStatus.SetMatchWon(UIRoot.Instance.IngamePage.PlayerHits, 0);
                    
                    if(GameManager.isInCareerMode) {
                        GameManager.Instance.CurrentCareerStageData.starsWon = playerWin;
                    }
                } else {
                    ServerConnection.Instance.CurrentEndGameStatus.SetMatchLost(UIRoot.Instance.IngamePage.PlayerHits, 0);
                    if (GameManager.isInCareerMode) {
                        GameManager.Instance.CurrentCareerStageData.starsWon = 0;
                    }
                }
                yield return GameManager.Instance.Reward();
                
                if(GameManager.isInCareerMode) {
                    ServerConnection.Instance.SendCareerSPEnded(playerWin, GameManager.Instance.CurrentCareerStageData.ID);
                    ServerConnection.Instance.RemovePendingMatch(ServerConnection.PendingMatch.Minigame);
                }

                UIManager.Instance.PopPopup();
                GameManager.Instance.OnChangingToPage("RewardPage", true);
                UIManager.Instance.GoToPage("RewardPage");
            }
            showEndMinigameCoroutine = null;
        }
        /// <summary>
        /// Cancels a pending end-of-mini-game flow so that it does not run after the connection
        /// drops.
        /// </summary>
        public void OnDisconnected() {
            if (showEndMinigameCoroutine != null) {
                StopCoroutine(showEndMinigameCoroutine);
                showEndMinigameCoroutine = null;
            }
        }

        // Send achievement events

        public void SendStartMatchAchievementEvent () {
            // Sends the match-start achievement event with the current tier, game mode,
            // friend-challenge flag and career flag.
            Dictionary<string, object> kvs = new Dictionary<string, object>();
            kvs.Add("tierNum", GameManager.Instance.CurrentTierId);
            kvs.Add("tierMode", (int)GameManager.Instance.CurrentGameplay);
            kvs.Add("isFriendChallange", PlayWithFriendsManager.Instance.ChallengeActive);
            kvs.Add("isInCareer", GameManager.isInCareerMode);
            AchievementsManager.Instance.AchievementEvent<match_start>(kvs);
        }
        #endregion
    }
}
