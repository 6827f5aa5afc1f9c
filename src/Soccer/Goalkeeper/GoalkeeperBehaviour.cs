/*
 * Runs one penalty goalkeeper, from placing its defence plane before a shot to deflecting the
 * ball. PrepareNewShot builds GKPlane between the shooter and the goal, and OnShot then predicts
 * when and where the ball crosses it, storing perfectPlungeTarget, ballETA and the high-ball reach
 * offsets. Plunge, PlungeAi, PlungeTutorial and CheckAutoPlunge settle plungeTarget and willBlock:
 * computePlungeTarget judges a human swipe by its angle and timing, and startPlunge picks and
 * plays an animation. PlungeMP replays a decision received from the other side through
 * startPlungeMP. CheckPlunge runs repeatedly afterwards and applies the save or body-collider
 * impact to the ball. OnStartGame must run first because it seeds the rebound RNG.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Soccer.Player;
using Soccer.Ball;

namespace Soccer.Goalkeeper
{
	/// <summary>
	/// Implements IComparer over AnimData so that startPlunge can rank candidate animations with
	/// Array.Sort; Compare orders them from highest score to lowest.
	/// </summary>
	[AddComponentMenu("Soccer/Goalkeeper/GoalkeeperBehaviour")]
	public class GoalkeeperBehaviour : MonoBehaviour, IComparer<GoalkeeperBehaviour.AnimData>
	{
		/// <summary>
		/// One candidate animation that CheckCollision accepted in startPlunge, together with the
		/// movement, speed and mirroring it would be played with. deltaMovement is what Play
		/// receives. deltaMovementFull and distanceFromMain feed only the Compare scoring. hitboxId
		/// indexes anim.hitboxes.
		/// </summary>
		public struct AnimData
		{
			public GoalkeeperAnimation anim;
			public Vector2 deltaMovement;
			public Vector2 deltaMovementFull;
			public float speed;
			public bool mirrored;
			/// <summary>
			/// Zero for perfect candidates; otherwise filled from GetDistanceFromMain. Compare maps
			/// 0 to 30 points and 4 to 0 points, and keeps going negative past 4.
			/// </summary>
			public float distanceFromMain;
			public int hitboxId;
		}

        #region Const Variables
        public const float kPlungeImpactTime = 0.24f;
		/// <summary>
		/// Converts swipe length into world distance: a swipe of length 0.5 moves the raw plunge
		/// target 1.8 units along the swipe direction.
		/// </summary>
		public const float kPlungeLengthMultiplier = 3.6f;
        #endregion

        #region Variables
        public Transform GKPlaneCenter;
		public Transform GKGraphics;
		public Transform GKGraphicsShadow;
		public Transform leftHand;
		public Transform rightHand;

		public GoalkeeperAnimation[] animations;
		public KeeperAnim[] newAnimations;
        /// <summary>
        /// Not serialized, so the inspector does not set it; it starts at 1. In computePlungeTarget
        /// it becomes skill, and values 2 to 6 widen the timing window while any other value adds
        /// nothing.
        /// </summary>
        [NonSerialized] public int glovesSkill = 1;
		public float swipeAngleForHigh = 30f;
		public float minHeightForHigh = 1.15f;
		public float maxHeightForLow = 1.55f;

		/// <summary>
		/// Moved onto the ball each CheckPlunge call so the body capsules can sweep against it; its
		/// layer is the only layer those casts test.
		/// </summary>
		public SphereCollider fakeBall;
		/// <summary>
		/// Cleared in PrepareNewShot and set by sendNullPlunge when an empty outcome is reported.
		/// </summary>
		public bool hasSendedPlunge;

        Animator animator;
		/// <summary>
		/// Kept parallel to prevCollidersPos: entry i holds the position capsule i had on the
		/// previous CheckPlunge pass, which gives that capsule's sweep for the frame.
		/// </summary>
		CapsuleCollider[] colliders;
		Vector3[] prevCollidersPos;
		bool collidersEnabled;

        /// <summary>
        /// The plunge* fields hold the chosen plunge so that it can be sent with
        /// SendGoalkeeperOutcome or, in multiplayer, replayed by startPlungeMP.
        /// </summary>
        Vector3 plungeTarget;
		float plungeImpactTime;
		Vector2 plungeDeltaMovement = Vector2.zero;
		int plungeAnimationId;
		int plungeHitboxId;
		float plungeSpeed;
		bool plungeMirrored;
		/// <summary>
		/// Seconds a ball flying over crossbar height takes beyond the plane crossing to reach the
		/// keeper's reach point. It is zero otherwise, and computePlungeTarget subtracts it from
		/// the remaining flight time.
		/// </summary>
		float extraTime;
        float waitTime;

		/// <summary>
		/// Offset from the plane crossing to where the keeper meets a high ball behind the plane;
		/// it is passed to each Play call. CalculateNewDisplacement overwrites it with a
		/// forward-only offset.
		/// </summary>
		Vector3 backDisplace;

		/// <summary>
		/// The ball point the keeper actually meets; it equals perfectPlungeTarget unless OnShot's
		/// high-ball branch moves it back.
		/// </summary>
		public Vector3 perfectPlungeTargetInPlane;

        /// <summary>
        /// Set by OnShot and cleared by PrepareNewShot; until it is set, computePlungeTarget skips
        /// all swipe judging and CheckAutoPlunge does nothing.
        /// </summary>
        bool strikerHasShot;
        /// <summary>
        /// Seconds from the shot, excluding the delay passed to OnShot, until the ball reaches the
        /// plane 0.4 in front of GKPlane.
        /// </summary>
        public float gkPlaneBallIntersectTime;
        /// <summary>
        /// Decided in OnShot from the final target: |x| under 4.05 and y under 2.28.
        /// </summary>
        bool willBeGoal;
		GameplayManager gameplayManager;

        // Memory allocation Optimizations
        AnimData[] perfectAnimations = new AnimData[16];
        AnimData[] willBlockAnimations = new AnimData[16];
        AnimData[] validAnimations = new AnimData[16];
        /// <summary>
        /// Drawn only on non-replay shots, so a replay shows the same idle start as the live shot.
        /// </summary>
        int randomIdleId;

        /// <summary>
        /// Seeded in OnStartGame from data.randomSeed, so the rebound choices in CheckPlunge follow
        /// the same sequence for the same seed.
        /// </summary>
        System.Random rng;
		int perfectAnimsCount;
		int willBlockAnimsCount;
		int validAnimsCount;
        #endregion

        #region Properties
        /// <summary>
        /// Set in Awake from the GameObject's "Player" tag; it chooses which side's shots
        /// PrepareNewShot reads and gates server reporting.
        /// </summary>
        public bool isPlayerGK { get; private set; }
		/// <summary>
		/// Its normal is the reverse of the shot direction, so it faces the shooter;
		/// GetDistanceToPoint is positive on the shooter's side.
		/// </summary>
		public Plane GKPlane { get; private set; }
		/// <summary>
		/// CheckPlunge fires the save once the ball's next position is no longer on this plane's
		/// positive side; OnShot places it 0.4 toward the shooter, or at the depth of a high-ball
		/// reach point.
		/// </summary>
		public Plane GKPlaneShadow { get; private set; }
		/// <summary>
		/// The goal mouth projected onto GKPlane in GKPlaneCenter's local space, 2.44 high.
		/// </summary>
		public Rect GKArea { get; private set; }
		public Vector3 GKCenter { get { return GKPlaneCenter.TransformPoint(new Vector3(0, 0, 0f)); } }
		/// <summary>
		/// Absolute TimeManager time at which the ball is expected, moved earlier by the 0.4 margin
		/// and shifted by OnRollback.
		/// </summary>
		public float ballETA { get; private set; }
		public bool willBlock { get; private set; }
		public bool tooSoon { get; private set; }
		/// <summary>
		/// Final validSwipe after every override; startPlunge reads it to choose the playback
		/// speeds of missed dives.
		/// </summary>
		public bool wasWalidSwipe { get; private set; }
		public bool validSwipe { get; private set; }
		/// <summary>
		/// Signed screen-space swipe angle in degrees, from -90 (straight down) to 90 (straight
		/// up).
		/// </summary>
		public float lastTouchAngle { get; private set; }
		public Vector3 perfectPlungeTarget { get; private set; }
        #endregion


        // Collider Management.
        private void setCollidersEnabled(bool enabled)
		{
            enabled = false;
            if (collidersEnabled == enabled)
				return;

			// For each body capsule, toggles its GameObject and, when switching on, records its
			// current position so the first sweep in CheckPlunge measures movement from that pose.
			for (int i = 0, c = colliders.Length; i < c; i++)
			{
				colliders[i].gameObject.SetActive(enabled);
				if (enabled)
					prevCollidersPos[i] = colliders[i].transform.position;
			}

			fakeBall.gameObject.SetActive(enabled);
			fakeBall.center = Vector3.zero;
			fakeBall.radius = 0.126f;
            collidersEnabled = enabled;
		}

        /// <summary>
        /// This function is called to know where the goalkeeper will plunge,
        /// based in player inputs.
        /// </summary>
        public void computePlungeTarget(GameplayManager.StateData data, GoalkeeperInputs.TouchData touchData) {
			// Projects both screen points of the swipe onto GKPlane, so the swipe direction is
			// expressed in world space on the defence plane.
			Camera cam = data.cameraManager.cam;

            Ray rayStart = cam.ScreenPointToRay(touchData.startPostion);
            Ray rayEnd = cam.ScreenPointToRay(touchData.endPosition);

            float dist;
			GKPlane.Raycast(rayStart, out dist);
			Vector3 ptStart = rayStart.GetPoint(dist);

			GKPlane.Raycast(rayEnd, out dist);
			Vector3 ptEnd = rayEnd.GetPoint(dist);
			Vector3 swipeDir = ptEnd - ptStart;
			swipeDir.Normalize();

            // A fresh referee record is built on every call and snapshots the inputs that the save
            // decision is based on.
            RefereeGoalkeeperData.LastRefereeGKData = new RefereeGoalkeeperData();
            RefereeGoalkeeperData.LastRefereeGKData.autoOrnullPlunge = false;

            RefereeGoalkeeperData.LastRefereeGKData.ptStart = ptStart;
            RefereeGoalkeeperData.LastRefereeGKData.ptEnd = ptEnd;
            RefereeGoalkeeperData.LastRefereeGKData.ballETA = ballETA;
            RefereeGoalkeeperData.LastRefereeGKData.extraTime = extraTime;
            RefereeGoalkeeperData.LastRefereeGKData.time = TimeManager.time;
            RefereeGoalkeeperData.LastRefereeGKData.lastShotStrength = data.otherPlayerShots.lastShot.strength;
            RefereeGoalkeeperData.LastRefereeGKData.lastShotFinalTarget = data.otherPlayerShots.lastShot.finalTarget;
            RefereeGoalkeeperData.LastRefereeGKData.LastShotPositionIndex = data.otherPlayerShots.lastShot.positionIndex;
            RefereeGoalkeeperData.LastRefereeGKData.LastShotTrickIndex = data.otherPlayerShots.trickIndex;
            RefereeGoalkeeperData.LastRefereeGKData.goalKeeperPosition = GKGraphics.position;
            RefereeGoalkeeperData.LastRefereeGKData.perfectPlungeTarget = perfectPlungeTarget;

            Vector3 elevate = Vector3.up * 1.2f;
			// Raw swipe target: 1.2 above the keeper, plus the direction times length times 3.6.
			// For a rightward swipe of length 0.5 it lands 1.8 to the right at 1.2 height. Every
			// later step either keeps it or replaces parts of it.
			plungeTarget = GKGraphics.position + elevate + swipeDir * touchData.length * kPlungeLengthMultiplier;
			willBlock = false;


            int skill = 1;
            // In bot battles against a basic AI, the effective skill is raised to at least 2 so
            // the timing bonus applies.
            if (GameManager.Instance.IsBotBattle && data.otherPlayerAI.skillLevel == AISkillLevel.Basic)
            {
                skill = Mathf.Max(glovesSkill, 2); //Level 2 is the minimum for basic bot
            }
            else
            {
                skill = glovesSkill;
            }

            // Without a detected shot, plungeTarget stays the raw swipe point and willBlock stays
            // false.
            if (strikerHasShot)
			{
				// Both points become keeper-local relative to the spot 1.2 above the keeper, so x
				// is sideways distance and y is height above or below that spot.
				Vector3 touchTargetLocal = GKGraphics.InverseTransformPoint(plungeTarget) - elevate;
				Vector3 perfectTargetLocal = GKGraphics.InverseTransformPoint(perfectPlungeTarget) - elevate;


				float ballLocalTargetX = Mathf.Abs(perfectTargetLocal.x);
				// The band that counts as an overhead ball widens with sideways distance. At |x| ≤
				// 0.5 it runs from 45° to 135°; at |x| = 1.0 the lerp factor is 0.5, giving 65° to
				// 115°; from |x| = 1.5 on it is 85° to 95°.
				float separatorAngleMax01 = Mathf.Lerp(45f, 85, Mathf.Max(0f, ballLocalTargetX - 0.5f) * 1f);
				float separatorAngleMax01B = 180f - separatorAngleMax01;

				// Both angles are measured from the keeper's local right axis and lie between 0
				// and 180.
				float minVectorAngle = Vector3.Angle(Vector3.right, perfectTargetLocal);
				float maxVectorAngle = Vector3.Angle(Vector3.right, touchTargetLocal);

                validSwipe = false;
				bool correctGrap = true;
                // Valores adicionais para escorregar as margens do swipe valido:

                float extraSwipeMargin1 = ConfigurationManager.Instance.GetGeneralParameter("extraSwipe1", 0);
                float extraSwipeMargin2 = ConfigurationManager.Instance.GetGeneralParameter("extraSwipe2", 0);

                // For balls near the middle, the bonus added below widens both tolerance margins
                // by 13.5° and 20.5°.
                bool isCloseEnough = Mathf.Abs(perfectTargetLocal.x) < 1.215f; // centro do x na goleira

                if (isCloseEnough)
                {
                    extraSwipeMargin1 += 13.5f;
                    extraSwipeMargin2 += 20.5f;
                }

                // Ball inside the overhead band: the swipe must fall inside the band widened by
                // extraSwipeMargin1. The dot of the two cross products with right reduces to the
                // sum of y and z products, so the swipe must also point to the same vertical side
                // as the ball. correctGrap keeps only the angle test.
                if (minVectorAngle > separatorAngleMax01 && minVectorAngle < separatorAngleMax01B)
				{
					// Check for correct/Valid angle;
					validSwipe = (maxVectorAngle > (separatorAngleMax01 - extraSwipeMargin1) && maxVectorAngle < (separatorAngleMax01B + extraSwipeMargin1)) &&
						(Vector3.Dot(Vector3.Cross(Vector3.right, perfectTargetLocal), Vector3.Cross(Vector3.right, touchTargetLocal)) >= 0);

					// Check for correct Catch direction.
					correctGrap = (maxVectorAngle > (separatorAngleMax01 - extraSwipeMargin1) && maxVectorAngle < (separatorAngleMax01B + extraSwipeMargin1));
				}
				else {
                    // Sideways ball: the product of the swipe and ball x must be at least this
                    // value, so a swipe slightly across the centre still counts. For example, a
                    // ball at x 1.2 with a swipe at -0.05 gives -0.06, which passes the -0.12
                    // limit.
                    float minLocalX = -0.12f;
                    if (isCloseEnough)
                    {
                        minLocalX = -0.65f;
                    }

                    // Vector completou o angulo de 360 graus entao:
                    validSwipe = (maxVectorAngle <= (separatorAngleMax01 + extraSwipeMargin2) || maxVectorAngle >= (separatorAngleMax01B - extraSwipeMargin2)) &&
                        (touchTargetLocal.x * perfectTargetLocal.x) >= minLocalX;

                    correctGrap = validSwipe;
				}


                Vector2 gestureVector = (touchData.endPosition - touchData.startPostion).normalized;
                // Angle from the horizontal toward the swipe's own side, signed by its vertical
                // direction. A swipe up and right at 45° gives 45; down and left at 30° below the
                // horizontal gives -30.
                float gestureAngle = Vector2.Angle(gestureVector, Vector2.right * Mathf.Sign(gestureVector.x)) * Math.Sign(gestureVector.y);

                lastTouchAngle = gestureAngle;

                bool aimedBall;
				string forceSide = string.Empty;
				bool shouldLower = false;
				bool shouldRaise = false;

				// Remaining flight time when the swipe is judged; larger values mean an earlier
				// swipe.
				float currentShotDuration = ballETA - TimeManager.time - extraTime;

				bool isHightTarget = perfectTargetLocal.y > 0.45f;
				// A shot can be both high and low here, because the final target y counts too; the
				// low test then runs second and its aimedBall result wins.
				bool isLowTarget = perfectTargetLocal.y < -0.45f || data.otherPlayerShots.lastShot.finalTarget.y < 0.36f;

				aimedBall = true;
				// Despite the name, this comes from the shooter's ball power (the AI stat or
				// ballPower), not from glovesSkill.
				int currentGloveSkill = data.aiEnabled ? (int)data.otherPlayerAI.powerBallStat : data.otherPlayerShots.ballPower;

                if (isHightTarget)
				{
					// Minimum upward swipe angle for a high ball. At strength 0.9 it is 35 - 1.125
					// = 33.875, and with a power of 3 it drops by a further 3.6 to 30.275.
					float minimumHigh = 35 - data.otherPlayerShots.lastShot.strength * 1.25f;
					if(data.otherPlayerShots.lastShot.strength > 0.85f)
                    {
						minimumHigh -= currentGloveSkill*1.2f;
                    }
					aimedBall = gestureAngle >= minimumHigh;

					if (!aimedBall){
						forceSide = "TOO LOW!";
						shouldRaise = true;
                    }
				}


                if (isLowTarget)
                {
					// Maximum swipe angle for a low ball. For skill 2, a non-zero position index
					// and strength 0.5 it is 36 + 1 + 8 + 0.625 = 45.625 degrees.
					float maximumLow = 36 +(skill-1)*1;

					if (data.otherPlayerShots.lastShot.positionIndex != 0) maximumLow += 8;

					maximumLow += data.otherPlayerShots.lastShot.strength * 1.25f;

					if (data.otherPlayerShots.lastShot.strength > 0.85f)
					{
						maximumLow += currentGloveSkill * 1.2f;
					}

                    aimedBall = gestureAngle <= maximumLow;

                    if (!aimedBall){
						forceSide = "TOO HIGH!";
						shouldLower = true;
					}
                }

				// Checa se a direcao eh diferente do angulo maximo de catch e nao eh um catch muito alto no eixo X.
				if (validSwipe && Mathf.Abs(perfectTargetLocal.x) > 1f)
					validSwipe = aimedBall;
				
				// perfectTargetLocal.y é trancado em 0.36 para a bola baixa, por isso precisei aceitar essa margem.
				bool lowAndCenter = false;
				bool nerfForLowCatchActive = ConfigurationManager.Instance.GetGeneralParameter("useVerticalSaveFixActive", false);

                float limitForExtremeHighDefense = 1.7f;
				if (nerfForLowCatchActive)
				{
					limitForExtremeHighDefense = 0.8f;
				}

				// Central zone where any swipe saves and height hints are dropped: |x| ≤ 0.755
				// (0.79 for balls below 0.40) and height ≤ 1.7, or ≤ 0.8 with the config flag. A
				// ball at x 0.6 and y 1.0 qualifies without the flag but not with it.
				float maxXLimit = 0.755f;
				if (perfectTargetLocal.y < 0.40f){
					maxXLimit = 0.79f;
				}

				if (Mathf.Abs(perfectTargetLocal.x) <= maxXLimit && perfectTargetLocal.y <= limitForExtremeHighDefense)
				{
					lowAndCenter = true;
					validSwipe = true;
					shouldRaise = false;
					shouldLower = false;
				}

				// Nerf para defesa alta no centro do gol.
				// low center forca o lado do swipe para realizar o centro, quando esta alto no centro.
				if (nerfForLowCatchActive && !validSwipe && Mathf.Abs(perfectTargetLocal.x) < 0.9f && perfectTargetLocal.y > limitForExtremeHighDefense)
				{
					bool correctSideSwype = (touchTargetLocal.x * perfectTargetLocal.x) >= 0;
					if (!correctSideSwype){
						correctSideSwype = Mathf.Abs(touchTargetLocal.x) < 0.3f;
					}

					validSwipe = gestureAngle > 70 && correctSideSwype;
				}	
				// End nerf high catch.
				

				if (validSwipe)
				{
					plungeTarget = perfectPlungeTarget;
				}
				else if (correctGrap)
				{
					plungeTarget.x = perfectPlungeTarget.x;
					if (shouldRaise)
						plungeTarget.y = Mathf.Min(plungeTarget.y, 0.7f);
					if (shouldLower)
						plungeTarget.y = Mathf.Max(plungeTarget.y, 1.9f);
				}
				else
					plungeTarget.x = Mathf.Clamp(plungeTarget.x, -3f, 3f);

				wasWalidSwipe = validSwipe;

				#region Swipe-tooSoon Timing.
				// Accepted window of remaining flight time, in seconds. For skill 4, strength 0.9
				// and a mid-height, mid-width target it becomes 0.168 to 0.94 (0.58 + 0.11 + 0.25
				// and 0.233 - 0.065).
				float maxTime = 0.58f;
				float minTime = 0.23300f;

                float strikerLevelIncrease = 0f;
                float strikerLevelDecrease = 0f;

                // mapeando bonus de reflexo da luva que eh sorteada no inicio da partida
                switch (skill)
                {
                    case 2:
                        strikerLevelIncrease = 0.05f;
                        strikerLevelDecrease = 0.03f;
                        break;
                    case 3:
                        strikerLevelIncrease = 0.08f;
                        strikerLevelDecrease = 0.05f;
                        break;
                    case 4:
                        strikerLevelIncrease = 0.11f;
                        strikerLevelDecrease = 0.065f;
                        break;
                    case 5:
                        strikerLevelIncrease = 0.13f;
                        strikerLevelDecrease = 0.09f;
                        break;
                    case 6:
                        strikerLevelIncrease = 0.15f;
                        strikerLevelDecrease = 0.12f;
                        break;
                }


                // Trick shots of index 1 cap the skill increase at 0.11 and cut the upper limit by
                // 0.26.
                if (data.otherPlayerShots.trickIndex == 1)
                {
                    strikerLevelIncrease = Mathf.Min(strikerLevelIncrease, 0.11f);
                    maxTime -= 0.26f;
                }

                maxTime += strikerLevelIncrease;
                minTime -= strikerLevelDecrease;

                float maxClampX = 2.86f;
                float maxClampY = 1.84f;
                float minClampY = 0.36f;

                if (data.otherPlayerShots.lastShot.strength >= 0.85f)
                {
                    maxTime += 0.25f;
                }

				if (lowAndCenter)
				{
					maxTime += 0.145f;
					minTime -= 0.05f;
				}
				else
				{
					bool isStrongShot = data.otherPlayerShots.lastShot.strength > 0.8f;
					bool slowConfuseShot = data.otherPlayerShots.lastShot.strength < 0.55f;

					// Near-post shots shrink the window by a factor that grows with how close the
					// target x is to the aim border. With border 3.57 and x 3.2, the distance is
					// 0.37 and the factor is 1 - 0.37/0.71 ≈ 0.48, so a strong shot raises minTime
					// by about 0.025. The factor is 0 at x 2.86 and 1 at or beyond the border.
					if(Mathf.Abs(data.otherPlayerShots.lastShot.finalTarget.x) > maxClampX )
					{
						//Centro da linha do gol termina em 3.66. O range da região é de 2.78f até 3.79f
						float commonMaxClampXForAimBorder = 3.57f;
						if (
							(data.otherPlayerShots.lastShot.positionIndex == 1 && data.otherPlayerShots.lastShot.finalTarget.x < 0) ||
							(data.otherPlayerShots.lastShot.positionIndex == 2 && data.otherPlayerShots.lastShot.finalTarget.x > 0)
						   )
						{
							// Shots from position 1 aimed left, or from position 2 aimed right,
							// use the nearer border, which narrows the ramp to 0.56.
							commonMaxClampXForAimBorder = 3.42f;
						}

						float distanceAbsXtoAimBorder = commonMaxClampXForAimBorder - Mathf.Abs(data.otherPlayerShots.lastShot.finalTarget.x);
						float distanceAbsXtoAimBorderClamp = Mathf.Clamp01(distanceAbsXtoAimBorder);
						float xAimProportionPoint = 1f - (distanceAbsXtoAimBorderClamp / (commonMaxClampXForAimBorder - maxClampX));
						
						float maxTimeAdd = 0f;
						float minTimeAdd = 0f;

						if (isStrongShot)
						{
							// reduz velocidade do centro, reduz o minTime para deixar o minimoTime mais cedo(80)
							minTimeAdd = 0.053f;
						}

						if (slowConfuseShot)
						{
							maxTimeAdd = 0.057f;
						}

						maxTime -= maxTimeAdd * xAimProportionPoint;
						minTime += minTimeAdd * xAimProportionPoint;
					}

					// Same ramp for high targets. With border 2.17 and y 2.0, the factor is 1 -
					// 0.17/0.33 ≈ 0.48. Strengths of 0.77 and above move the border to 2.27. Very
					// low targets instead get 0.13 s more on the upper limit.
					if (data.otherPlayerShots.lastShot.finalTarget.y > maxClampY)
					{
						// Max reais da goleira: 2.44
						float commonMaxClampYForAimBorder = 2.17f;
						if (data.otherPlayerShots.lastShot.strength >= 0.77f)
						{
							commonMaxClampYForAimBorder = 2.27f;
						}

						float distanceAbsYtoAimBorder = commonMaxClampYForAimBorder - Mathf.Abs(data.otherPlayerShots.lastShot.finalTarget.y);
						float distanceAbsYtoAimBorderClamp = Mathf.Clamp01(distanceAbsYtoAimBorder);
						float yAimProportionPoint = 1f - (distanceAbsYtoAimBorderClamp / (commonMaxClampYForAimBorder - maxClampY));

						float maxTimeAdd = 0f;
						float minTimeAdd = 0f;

						if (isStrongShot)
						{
							minTimeAdd = 0.053f;
						}

						if (slowConfuseShot)
						{
							maxTimeAdd = 0.057f;
						}

						maxTime -= maxTimeAdd * yAimProportionPoint;
						minTime += minTimeAdd * yAimProportionPoint;
					}
					else if (data.otherPlayerShots.lastShot.finalTarget.y < minClampY)
					{
						maxTime += 0.13f;
					}
				}
				#endregion

				tooSoon = false;

				// Only shots not already judged a goal are tested, and the ball's local x is
				// passed as the plunge x for the low-shot rule.
				bool isBallShotOutOfTheGoal = !willBeGoal && ShotIsVeryOut(data.otherPlayerShots.lastShot, false, perfectTargetLocal.x);

				if (validSwipe)
				{
					// Inside the window and on target, the save is locked in: willBlock lets the
					// ball lerp and the body colliders are switched off.
					if (currentShotDuration >= minTime && currentShotDuration <= maxTime)
					{
						if (!isBallShotOutOfTheGoal)
						{
							willBlock = true;
							data.otherBallPhysics.canUseLerp = willBlock;
							setCollidersEnabled(false);
						}
					}
					else
					{
						data.otherBallPhysics.canUseLerp = false;
						// Outside the window, a duration above maxTime means too early; anything
						// else here is too late.
						tooSoon = currentShotDuration > maxTime;

						if (!isBallShotOutOfTheGoal)
						{
							if (tooSoon)
							{
								if (data.otherPlayerShots.lastShot.finalTarget.y < minClampY)
								{
                                    Debug.Log("TOO SOON ON LOW SHOT " + plungeTarget.x + "target x " + perfectPlungeTarget.x + "loc" + perfectTargetLocal.x);
                                    

                                    // An early swipe at a low ball replaces the target with a
                                    // shortened dive along the swipe at ground height. For |x| =
                                    // 1.0 it moves 1.96 + 0.58 = 2.54 units, and beyond 1.9 it
                                    // uses the shorter 0.44 + 0.26|x|.
                                    if (Mathf.Abs(perfectTargetLocal.x) > 1.9f)
                                    {
                                        Debug.Log("GOING SHORT");
										plungeTarget = GKGraphics.position + elevate + swipeDir * (0.44f + Mathf.Abs(perfectTargetLocal.x) * 0.26f);
									}
									else
                                    {
                                        Debug.Log("GOING LONG");
										plungeTarget = GKGraphics.position + elevate + swipeDir * (1.96f + Mathf.Abs(perfectTargetLocal.x) * 0.58f);
									}

                                    plungeTarget.y = 0f; // Fix low defence.
                                    Debug.Log("TOO SOON ON LOW SHOT " + plungeTarget.x + "target x " + perfectPlungeTarget.x);
                                }

                                // Early feedback is scheduled at ballETA - 0.1 and late feedback
                                // at ballETA.
                                gameplayManager.StartCoroutine(gameplayManager.ShowGKMistakeFeedback(ballETA - 0.1f, "TOO EARLY"));

								SoccerAnalyticsEvents.Instance.OnKicksTooEarly();
							}
							else // Too late
							{
								gameplayManager.StartCoroutine(gameplayManager.ShowGKMistakeFeedback(ballETA, "TOO LATE"));

								SoccerAnalyticsEvents.Instance.OnKicksTooLate();
							}
						}
					}
				}
				else
				{
                    // For invalid swipes, a height hint is shown only when the direction was
                    // right. Analytics get one event for each failed aspect, and the red/blue
                    // goalkeeper mini game reports a wrong direction as "WRONG BALL".
                    string showMessageTo = string.Empty;

					if (correctGrap)
						showMessageTo = forceSide;

                    if (shouldLower)
                    {
                        SoccerAnalyticsEvents.Instance.OnKicksTooHigh();
                    }

					if (shouldRaise)
                    {
                        SoccerAnalyticsEvents.Instance.OnKicksTooLow();
                    }
					
					if (!correctGrap)
                    {
                        SoccerAnalyticsEvents.Instance.OnKicksWrongDirection();
                    }

					if (data.gameType == GameplayManager.GameType.MiniGame &&
						data.miniGameType == GameplayManager.MiniGameType.Goalkeeper &&
						data.miniGameData.redBlueConfig.useRedBlue &&
						!correctGrap) {
						showMessageTo = "WRONG BALL";
					}

					if (showMessageTo != string.Empty)
						gameplayManager.StartCoroutine(gameplayManager.ShowGKMistakeFeedback(0.2f, showMessageTo));

					data.otherBallPhysics.canUseLerp = false;
				}
			}
		}
        

        /// <summary>
        /// Tells whether a shot ends clearly off target: |x| above 3.79 or y above 2.33. With the
        /// curve flag, lateral force widens the x limit; a magnitude of 10 gives 3.945. With the
        /// low-shot flag, targets below 0.36 are judged only by |plungeTargetX| &gt; 3.8.
        /// forAnalytics turns both flag branches off.
        /// </summary>
        public static bool ShotIsVeryOut(PlayerShots.ShotData shotData, bool forAnalytics, float plungeTargetX = 0f)
        {
            float maxClampX = 3.79f;

            bool isActiveFixLowDefence = ConfigurationManager.Instance.GetGeneralParameter("accurateLowShotBlockActive", false);
			bool isActiveForCurveShotWindow = ConfigurationManager.Instance.GetGeneralParameter("largeWindowsForCurveShotActive", false);

            if (!forAnalytics && isActiveFixLowDefence)
            {
				if (shotData.finalTarget.y < 0.36f)
				{
					return Mathf.Abs(plungeTargetX) > 3.8f;
				}
            }

            if (!forAnalytics && isActiveForCurveShotWindow) {
				//Inicio em 3.79f
				//curva acentuada 3.9f - 4.1f
				//Given limit: 3.966

				float lateralMagnitude = shotData.lateralForce.magnitude;
				maxClampX += lateralMagnitude * 0.0155f;
			}
            
            return Mathf.Abs(shotData.finalTarget.x) > maxClampX || shotData.finalTarget.y > (2.33f);
        }
        
        //AI
        public void computePlungeTargetAi(bool shouldCatch, Vector3 _plungeTarget)
        {
            // The caller has already decided the AI outcome; PlungeAi later clamps this target
            // into the goal mouth before startPlunge runs.
            willBlock = shouldCatch;
            plungeTarget = _plungeTarget;
            setCollidersEnabled(!willBlock);
        }

        /// <summary>
        /// This function is called by gameplayManager if goalkeeper plunge Ai is called.
        /// </summary>
        /// <param name="shouldCatch"></param>
        public void computePlungeTargetAiOLD(GameplayManager.StateData data, bool shouldCatch, float maxTimeDisplace, Vector2 maxDistDisplace, ref float plungeTime)
		{
			// A catch dives at the ball 0.26 to 0.56 s before ballETA. A miss shifts the target by
			// up to maxDistDisplace, and its timing is picked at random either near 0.26 or near
			// 0.56 before arrival, each jittered by maxTimeDisplace.
			plungeTarget = perfectPlungeTarget;

			float minMarginOff = 0.56f;
            float minMarginHit = 0.26f;

            if (shouldCatch)
			{
				willBlock = true;
				plungeTarget = perfectPlungeTarget;
                plungeTime = ballETA - UnityEngine.Random.Range(minMarginHit, minMarginOff);
                
                setCollidersEnabled(false);
			}
			else
			{
				willBlock = false;
				plungeTarget = perfectPlungeTarget + new Vector3(UnityEngine.Random.Range(maxDistDisplace.x, -maxDistDisplace.x), UnityEngine.Random.Range(maxDistDisplace.y, -maxDistDisplace.y));
				int r = UnityEngine.Random.Range(0, 2);
				if (r == 1) 	plungeTime = ballETA - minMarginHit + UnityEngine.Random.Range(-maxTimeDisplace, maxTimeDisplace);
				else 			plungeTime = ballETA - minMarginOff - UnityEngine.Random.Range(-maxTimeDisplace, maxTimeDisplace);
			}
		}



		private void fillPlungeDataMP(GameplayManager.StateData data, int animationId, Vector2 deltaMovement, float speed, bool mirrored, bool ballSaved, Vector3 target)
		{
			// Copies a received decision into the plunge fields so that startPlungeMP can replay
			// it without running any selection.
			plungeAnimationId = animationId;
			plungeDeltaMovement = deltaMovement;
			plungeSpeed = speed;
			plungeMirrored = mirrored;
			plungeTarget = target;

			willBlock = ballSaved;
		}

		public int Compare(AnimData x, AnimData y)
		{
			// Each candidate scores the sum of its displacement, speed and distance points, and
			// returning y against x puts the higher score first. For example, a distanceFromMain
			// of 2 contributes 15 points.
			int pointsDispX = getDisplacementsPoints(x, x.anim);
			int pointsDispY = getDisplacementsPoints(y, y.anim);

			int pointsSpeedX = getSpeedPoints(x, x.anim);
			int pointsSpeedY = getSpeedPoints(y, y.anim);

			int distX = (int)Mathf.LerpUnclamped(30, 0, x.distanceFromMain / 4);
			int distY = (int)Mathf.LerpUnclamped(30, 0, y.distanceFromMain / 4);

			int xCompare = pointsDispX + pointsSpeedX + distX;
			int yCompare = pointsDispY + pointsSpeedY + distY;

			return yCompare.CompareTo(xCompare);
		}

		public int getSpeedPoints(AnimData data, GoalkeeperAnimation currentAnim)
		{
			int pointsSpeed = 0;
			// 30 points at normal speed, falling linearly to 0 at the animation's minSpeed (below
			// 1) or maxSpeed (above 1), and negative beyond them. With minSpeed 0.5, a speed of
			// 0.75 scores 15.
			if (data.speed < 1)
			{
				pointsSpeed += (int)Mathf.LerpUnclamped(30, 0, (1 - data.speed) / (1 - currentAnim.minSpeed));
			}
			else
			{
				pointsSpeed += (int)Mathf.LerpUnclamped(30, 0, (data.speed - 1) / (currentAnim.maxSpeed - 1));
			}
			return pointsSpeed;
		}

		public int getDisplacementsPoints(AnimData data, GoalkeeperAnimation currentAnim)
		{
			int pointsDisplacements = 0;
			// Downward moves start from a cap of 5 to 25 points (5 at -1, 25 at 0) and fall to 0
			// at minYMovment. With y -0.5 and minYMovment -1 the cap is 15 and the result 7.
			// Upward moves score 35 to 0 up to maxMovement.y; horizontal moves add 40 to 0 up to
			// maxMovement.x.
			if (data.deltaMovementFull.y < 0)
			{
                int valorRealDaAnimacaoPraForcar = (int)(5f + Mathf.InverseLerp(-1f, 0f, data.deltaMovementFull.y) * 20f);
                pointsDisplacements += (int)Mathf.LerpUnclamped(valorRealDaAnimacaoPraForcar, 0, data.deltaMovementFull.y / currentAnim.minYMovment); //Salto abaixo realista;
            }
            else
            {
				pointsDisplacements += (int)Mathf.LerpUnclamped(35, 0, data.deltaMovementFull.y / currentAnim.maxMovement.y);
            }
			pointsDisplacements += (int)Mathf.LerpUnclamped(40, 0, Mathf.Abs(data.deltaMovementFull.x) / currentAnim.maxMovement.x);
            
            return pointsDisplacements;
		}



        /// <summary>
        /// SP and MP
        /// </summary>
        void startPlunge(GameplayManager.StateData data, bool isABot = false, bool isTutorial = false)
		{
            // Converts plungeTarget into a goal-grid column, row and in-cell offset, which
            // CheckCollision tests against each animation's reach.
            GKCellColumn plungeColumn;

            GKCellRow plungeRow;
			Vector2 deltaMovementInCell;
			bool isGoal;
			GoalkeeperUtils.WorldToGrid(GKGraphics, plungeTarget, willBeGoal, out plungeColumn, out plungeRow, out deltaMovementInCell, out isGoal);

			Vector2 deltaMovement;
			Vector2 deltaMovementStrafe;
		    float finalSpeed;
			bool mirrored;

			// Remaining seconds until ballETA; CheckCollision and Play both use it.
			float defendTime = (ballETA - TimeManager.time);
			perfectAnimsCount = 0;
			willBlockAnimsCount = 0;
			validAnimsCount = 0;

            bool allowOutBounds = !(isGoal && willBeGoal);

            // The keeper that is data.otherGoalkeeper uses data.ballPhysics; the other keeper uses
            // otherBallPhysics.
            bool isDataPlayerGK = this == data.otherGoalkeeper;

			BallPhysics targetBallPhysics = isDataPlayerGK ? data.ballPhysics : data.otherBallPhysics;
            int opponentAppVersion = Manager<GameplayManager>.Get().opponentAppVersion;
            foreach (var anim in animations)
            {
                allowOutBounds = true;

                bool isCenter;
				bool isPerfect;
				int newHitboxId = 0;

				// Accepted animations are sorted into three buckets: centred and perfect, centred
				// only, and merely reaching.
				if (anim.CheckCollision(plungeColumn, plungeRow, deltaMovementInCell, defendTime, allowOutBounds, out deltaMovement, out deltaMovementStrafe, out finalSpeed, out mirrored, out isCenter, out isPerfect, out newHitboxId, isDataPlayerGK, opponentAppVersion))
				{
                    // These speeds only matter for misses, because saves use finalSpeed: 1.36
                    // normally, 1.07 when too soon, 1 for an invalid swipe. The SaveHigh_Far_03
                    // clip uses 1.18, 1 or 0.95.
                    float defaultSpeed = tooSoon ? 1.07f : 1.36f;

                    if (!wasWalidSwipe)
                    {
                        defaultSpeed = 1f;
                    }

                    if (anim.clipName.Contains("SaveHigh_Far_03"))
                    {
                        if (wasWalidSwipe)
                        {
                            defaultSpeed = tooSoon ? 1f : 1.18f;
                        }
                        else
                        {
                            defaultSpeed = 0.95f;
                        }
                    }

                    // Human misses are softened. For targets above 0.5 the sideways move leans at
                    // most 0.5 toward the ball, and vertical movement is dropped after an invalid
                    // swipe or quartered after a valid one.
                    if (!willBlock && !isABot)
                    {
                        if (plungeTarget.y > 0.5f)
                        {
                            deltaMovement.x = Mathf.Clamp(perfectPlungeTarget.x - plungeTarget.x, -0.5f, 0.5f);
                        }

                        if (!wasWalidSwipe)
                        {
                            deltaMovement.y = 0f; //Posição deve ser a inicial!

                        }
                        else
                        {
                            deltaMovement.y = deltaMovement.y * 0.25f;
                        }
                    }

                    if (isCenter && isPerfect)
					{
						perfectAnimations[perfectAnimsCount++] = new AnimData() {
							anim = anim,
							deltaMovement = deltaMovement,
							deltaMovementFull = deltaMovementStrafe,
							speed = willBlock ? finalSpeed : defaultSpeed,
							mirrored = mirrored,
							distanceFromMain = 0f,
							hitboxId = newHitboxId
						};
					}
					else if (isCenter)
					{
						willBlockAnimations[willBlockAnimsCount++] = new AnimData() {
							anim = anim,
							deltaMovement = deltaMovement,
							deltaMovementFull = deltaMovementStrafe,
							speed = willBlock ? finalSpeed : defaultSpeed,
							mirrored = mirrored,
							distanceFromMain = anim.GetDistanceFromMain(GKGraphics.position, GKGraphics.rotation, mirrored, plungeTarget),
							hitboxId = newHitboxId
						};
					}
					else
					{
						validAnimations[validAnimsCount++] = new AnimData() {
							anim = anim,
							deltaMovement = deltaMovement,
							deltaMovementFull = deltaMovementStrafe,
							speed = willBlock ? finalSpeed : defaultSpeed,
							mirrored = mirrored,
							distanceFromMain = anim.GetDistanceFromMain(GKGraphics.position, GKGraphics.rotation, mirrored, plungeTarget),
							hitboxId = newHitboxId
						};
					}
				}
			}
			// -1 means no animation was played; it remains so when every bucket is empty, and
			// startPlungeMP checks for it.
			plungeAnimationId = -1;
			plungeHitboxId = -1;
			plungeImpactTime = TimeManager.time + defendTime;

			if (perfectAnimsCount > 0)
			{
				// Perfect candidates are not ranked; one is picked at random with
				// UnityEngine.Random, not the seeded rng.
				int animSelector = UnityEngine.Random.Range(0, perfectAnimsCount);

				AnimData selectedData = perfectAnimations[animSelector];

				plungeAnimationId = Array.IndexOf(animations, selectedData.anim);

                // Force compensate animation for a better fit
                if (isTutorial || willBlock)
                {
                    // Speed is stretched so the hitbox frame, at 60 frames per second, coincides
                    // with the ball. A frame of 30 is 0.5 s, and with 0.4 s of flight the speed
                    // becomes 1.25.
                    selectedData.speed = (animations[plungeAnimationId].hitboxes[selectedData.hitboxId].frame / 60f) / (gkPlaneBallIntersectTime - targetBallPhysics.shotTime);
                    selectedData.deltaMovement = CalculateNewDisplacement(plungeAnimationId, selectedData.hitboxId);
                }

                selectedData.anim.Play(this, willBlock, animator, defendTime, selectedData.deltaMovement, selectedData.speed,
					selectedData.mirrored, backDisplace, isABot);

				plungeHitboxId = selectedData.hitboxId;
				plungeDeltaMovement = selectedData.deltaMovement;
				plungeSpeed = selectedData.speed;
				plungeMirrored = selectedData.mirrored;
			}
			else if (willBlockAnimsCount > 0)
			{
				// Ranked best first by Compare. In the hard tutorial, the last SaveHigh_Near_02
				// candidate found replaces the top one.
				Array.Sort(willBlockAnimations, 0, willBlockAnimsCount, this);
				int bestSelectedData = 0;

                if (Manager<TutorialManager>.Get().IsInHardTutorial())
                {
                    for (int i = 0; i < willBlockAnimsCount; i++)
                    {
                        if(willBlockAnimations[i].anim.clipName == "SaveHigh_Near_02") { //Nearest Left Selector
                            bestSelectedData = i;
                        }
                    }
                }

                AnimData selectedData = willBlockAnimations[bestSelectedData];

				plungeAnimationId = Array.IndexOf(animations, selectedData.anim);

                // Force compensate animation for a better fit
                if (isTutorial || willBlock)
                {
                    selectedData.speed = (animations[plungeAnimationId].hitboxes[selectedData.hitboxId].frame / 60f) / (gkPlaneBallIntersectTime - targetBallPhysics.shotTime);
                    selectedData.deltaMovement = CalculateNewDisplacement(plungeAnimationId, selectedData.hitboxId);

                    // The tutorial adds a fixed nudge of 0.2 sideways and 0.05 up after fitting.
                    if (isTutorial)
                        selectedData.deltaMovement += Vector2.right * 0.2f + Vector2.up * 0.05f;
                }

                selectedData.anim.Play(this, willBlock, animator, defendTime, selectedData.deltaMovement, selectedData.speed,
					selectedData.mirrored, backDisplace, isABot);

				plungeHitboxId = selectedData.hitboxId;
				plungeDeltaMovement = selectedData.deltaMovement;
				plungeSpeed = selectedData.speed;
				plungeMirrored = selectedData.mirrored;
			}
			else if (validAnimsCount > 0)
			{
				// Only reaching candidates remain, and the highest-scoring one is taken.
				Array.Sort(validAnimations, 0, validAnimsCount, this);

				AnimData selectedData = validAnimations[0];

				plungeHitboxId = selectedData.hitboxId;
				plungeAnimationId = Array.IndexOf(animations, selectedData.anim);

                // Force compensate animation for a better fit
                if (isTutorial || willBlock)
                {
                    selectedData.speed = (animations[plungeAnimationId].hitboxes[selectedData.hitboxId].frame / 60f) / (gkPlaneBallIntersectTime - targetBallPhysics.shotTime);
                    selectedData.deltaMovement = CalculateNewDisplacement(plungeAnimationId, selectedData.hitboxId);
                }

                selectedData.anim.Play(this, willBlock, animator, defendTime, selectedData.deltaMovement, selectedData.speed,
					selectedData.mirrored, backDisplace, isABot);

				plungeDeltaMovement = selectedData.deltaMovement;
				plungeSpeed = selectedData.speed;
				plungeMirrored = selectedData.mirrored;
			}
		}

		//SP and MP
		void startPlungeMP(GameplayManager.StateData data)
		{
            // Replays a stored decision in multiplayer, timing it from
            // data.ballPhysics.startShotTime instead of ballETA, so both sides meet the ball at
            // the same shot time.
            GKCellColumn plungeColumn;
			GKCellRow plungeRow;
			Vector2 deltaMovementInCell;
			bool isGoal;
			GoalkeeperUtils.WorldToGrid(GKGraphics, plungeTarget, willBeGoal, out plungeColumn, out plungeRow, out deltaMovementInCell, out isGoal);

			float t = TimeManager.time - data.ballPhysics.startShotTime;
			float defendTime = gkPlaneBallIntersectTime - t;
			plungeImpactTime = data.ballPhysics.startShotTime + gkPlaneBallIntersectTime;

			if (willBlock)
				setCollidersEnabled(false);
			
			data.ballPhysics.canUseLerp = willBlock;
			if (plungeAnimationId > -1)
			{
				var anim = animations[plungeAnimationId];
				anim.Play(this, willBlock, animator, defendTime, plungeDeltaMovement, plungeSpeed, plungeMirrored, backDisplace, true);
			}
		}


		/// <summary>
		/// Waits until endTime while plungeEnded stays true; if a plunge starts in the meantime,
		/// the idle crossfade is skipped.
		/// </summary>
		private IEnumerator ChangeIdleAnim(string anim, float animSpeed, float endTime)
        {
            // Wait last one finish
            while (TimeManager.time < endTime && Manager<GameplayManager>.Get().GetStateData().plungeEnded)
                yield return null;

            if (Manager<GameplayManager>.Get().GetStateData().plungeEnded)
            {
				this.animator.CrossFade(anim, UnityEngine.Random.Range(0.25f, 0.4f));
				this.animator.SetFloat("IdleSpeed", animSpeed);
            }
        }

		/// <summary>
		/// The keeper model is shown only in penalty kicks and the goalkeeper mini game; the seed
		/// fixes CheckPlunge's random rebounds.
		/// </summary>
		public void OnStartGame(GameplayManager.StateData data)
		{
			if (GKGraphics != null)
			{
				GKGraphics.gameObject.SetActive(data.gameType == GameplayManager.GameType.PenaltyKicks ||
					(data.gameType == GameplayManager.GameType.MiniGame && data.miniGameType == GameplayManager.MiniGameType.Goalkeeper));
			}

			rng = new System.Random(data.randomSeed);
		}

		public void PrepareNewShot(GameplayManager.StateData data, bool isReplay)
		{
            hasSendedPlunge = false;
            // The keeper defends against the opposite side's shots: the player's keeper uses
            // otherPlayerShots.
            var playerShots = this.isPlayerGK ? data.otherPlayerShots : data.playerShots;

			var goalPlane = playerShots.goalPlane;

			// The posts lie 3.66 to each side of goalCenter. distLeft and distRight measure how
			// far each post sits beyond the centre along the shot direction, counting only
			// positive distances.
			var left = data.goalCenter.TransformPoint(Vector3.right * 7.32f * 0.5f);
			var right = data.goalCenter.TransformPoint(-Vector3.right * 7.32f * 0.5f);

			float centerDist = Vector3.Dot(data.goalCenter.position, playerShots.direction);
			float distLeft = Mathf.Max(0, Vector3.Dot(left, playerShots.direction) - centerDist);
			float distRight = Mathf.Max(0, Vector3.Dot(right, playerShots.direction) - centerDist);
			// Offset toward the player
			float offset = 0.2f;

			if (playerShots.ShotStartPosition.index == 0)
			{
				offset = 1.9f; // goleiro na defesa de pênalti.
			}

            offset = 0.1f; // don't use this condition


            // The offset ends up 1.25 for start position index 0 and 0.1 for every other position.
            if (playerShots.ShotStartPosition.index == 0)
            {
                offset = 1.25f; // goleiro na defesa de pênalti.
            }
            
			// Plane is a struct, so only this local copy moves, pushed out past the further post
			// minus the offset. The shot ray hitting it gives GKPlane's centre, where the keeper
			// stands.
			goalPlane.distance += Mathf.Max(distLeft, distRight) * Vector3.Dot(goalPlane.normal, playerShots.direction) - offset;
			Ray ray = new Ray(playerShots.startPosition, playerShots.direction);
			float t;
			goalPlane.Raycast(ray, out t);
			Vector3 point = ray.GetPoint(t);
			GKPlane = new Plane(-playerShots.direction, point);
			GKPlaneCenter.position = point;
			GKPlaneCenter.rotation = Quaternion.LookRotation(GKPlane.normal);
			// Rays from the shot start toward each post, cut by GKPlane, give the goal mouth's
			// width in plane-local x.
			ray.direction = left - ray.origin;
			GKPlane.Raycast(ray, out t);
			Vector3 r = GKPlaneCenter.InverseTransformPoint(ray.GetPoint(t));

			ray.direction = right - ray.origin;
			GKPlane.Raycast(ray, out t);
			Vector3 l = GKPlaneCenter.InverseTransformPoint(ray.GetPoint(t));

			GKArea = new Rect(l.x, 0, r.x - l.x, 2.44f);
			GKGraphics.gameObject.SetActive(false);
			GKGraphics.gameObject.SetActive(true);
			GKGraphics.position = GKPlaneCenter.TransformPoint(new Vector3(0f, 0f, 0f));
			GKGraphics.rotation = GKPlaneCenter.rotation;

			strikerHasShot = false;
			plungeImpactTime = -1;

			collidersEnabled = false;
			setCollidersEnabled(true);

			// Cancels idle changes still pending from the previous shot.
			StopAllCoroutines();

            // Keep the same animation, only one storage time. Prevent rollback and not use stored id.
            if (!isReplay)
                randomIdleId = data.universalRandom.Next(0, 10);

            //setup the idel arm for the first one, keep the next idel from the animator.
            if (randomIdleId == 0)
            {
                this.animator.Play("Idle_Start");
            }
            else if (randomIdleId == 1)
            {
                this.animator.Play("Idle_Start_02");
                StartCoroutine(ChangeIdleAnim("Idle", 1f, TimeManager.time + UnityEngine.Random.Range(0.4f, 1f)));
            }
            else if (randomIdleId == 2)
            {
                this.animator.Play("Idle_Start_03");
                StartCoroutine(ChangeIdleAnim("Idle", 1f, TimeManager.time + UnityEngine.Random.Range(0.5f, 1f)));
            }
            else if (randomIdleId == 3)
            {
                this.animator.Play("Idle_Start_04"); // with no inital random arm movement.
            }
            else
            {
                this.animator.Play("Idle");
            }
        }

		public void OnShot(GameplayManager.StateData stateData, PlayerShots.ShotData data, BallPhysics ball, float delay)
		{
			Vector3 velocity = ball.GetVelocity();
			Vector3 acceleration = ball.GetConstantAcceleration();

			// Only horizontal components count, because the plane normal is treated as horizontal.
			float velocityAlongNormal = (GKPlane.normal.x * velocity.x + GKPlane.normal.z * velocity.z);
			float accelerationAlongNormal = (GKPlane.normal.x * acceleration.x + GKPlane.normal.z * acceleration.z );

			// The target is a parallel plane 0.4 toward the shooter, matching the GKPlaneShadow
			// offset.
			float gkPlaneDist = GKPlane.GetDistanceToPoint(data.start) - 0.4f;

			// v0_n * t + a_n * t ^ 2 / 2 + c = 0
			float t = delay;
			// Solves v t + a t²/2 + d = 0 along the normal. With no acceleration, t = -d/v; for
			// example d 10 and v -20 gives 0.5 s after the delay. Otherwise it takes the smaller
			// root when both are non-negative, and the other root when one is negative.
			if (Mathf.Abs(accelerationAlongNormal) < 0.00001f)
			{
				t -= gkPlaneDist / velocityAlongNormal;
			}
			else
			{
				float velocity2 = velocityAlongNormal / accelerationAlongNormal;
				float velocity3 = velocity2 * velocity2;
				float velocity4 = 2f * gkPlaneDist / accelerationAlongNormal;
				float sqrtVel2V3 = Mathf.Sqrt(velocity3 - velocity4);

				float positiveSqrtT = -velocity2 + sqrtVel2V3;
				float negativeSqrtT = -velocity2 - sqrtVel2V3;

				if (positiveSqrtT < 0)
				{
					t += negativeSqrtT;
				}
				else if (negativeSqrtT < 0)
				{
					t += positiveSqrtT;
				}
				else
				{
					t += Mathf.Min(positiveSqrtT, negativeSqrtT);
				}
			}


			gkPlaneBallIntersectTime = t - delay;

			// Time to cover the 0.4 margin at average approach speed. A 0.5 s flight over 10 units
			// gives 0.02 s, which brings ballETA forward.
			float timeOffset = gkPlaneBallIntersectTime * 0.4f / gkPlaneDist;
			
            perfectPlungeTarget = perfectPlungeTargetInPlane = ball.GetFuturePositionInTime(t);
			ballETA = TimeManager.time + t - timeOffset;
			strikerHasShot = true;
			willBeGoal = Mathf.Abs(stateData.otherPlayerShots.lastShot.finalTarget.x) < 4.05f && stateData.otherPlayerShots.lastShot.finalTarget.y < 2.28f;

			GKPlaneShadow = new Plane(GKPlane.normal, GKCenter + GKPlane.normal * 0.4f);

			if (willBeGoal)
			{
				var plungeImpactTarget = perfectPlungeTarget;
				// For a ball over crossbar height at the plane, this solves when its vertical
				// displacement reaches 2.314 under gravity plus constant acceleration. It takes
				// the later root, and the keeper reaches back toward that point.
				if (plungeImpactTarget.y > 2.44f)
				{
					acceleration += ball.GetGravity();

					float velocityYSquare = Mathf.Pow(velocity.y, 2f);
					float accelerationYHalfed = 0.5f * acceleration.y;
					float sqrRoot = Mathf.Sqrt(velocityYSquare - (4 * accelerationYHalfed * -2.314f)); // NaN issue

					float gkPlaneDistMod = 0.4f / ball.GetVelocity().z;

					float newTimePositive = ((-velocity.y + sqrRoot) / (acceleration.y)) - gkPlaneDistMod;
					float newTimeNegative = ((-velocity.y - sqrRoot) / (acceleration.y)) - gkPlaneDistMod;

					waitTime = Mathf.Max(newTimePositive, newTimeNegative) - (t - delay); // Second part translate old value acceptable to new one.

					perfectPlungeTargetInPlane = ball.GetFuturePositionInTime(Mathf.Max(newTimePositive, newTimeNegative) + delay);
					ballETA = TimeManager.time + Mathf.Max(newTimePositive, newTimeNegative) + delay - timeOffset;
                    gkPlaneBallIntersectTime = Mathf.Max(newTimePositive, newTimeNegative);

					extraTime = Mathf.Max(newTimePositive, newTimeNegative) + delay - t;
					backDisplace = perfectPlungeTargetInPlane - perfectPlungeTarget;

					float backDisplaceMag = backDisplace.magnitude;
					float backDisplaceMax = 1.5f;

					PlayerShots.ShotData sdata;
                    
                    sdata = (ball == stateData.ballPhysics) ?  stateData.playerShots.lastShot : stateData.otherPlayerShots.lastShot;
                    
                    Vector3 localTarget = transform.InverseTransformPoint(sdata.finalTarget);

					// A shot that crosses sides lets the keeper reach 0.2 plus up to 4 (the
					// otherGoalkeeper) or 2.2, scaled by |x|/3.66; other shots allow 0.2. At |x|
					// 1.83 the otherGoalkeeper may reach 2.2.
					if ( ( sdata.start.x > 0 && localTarget.x < 0 ) ||
						( sdata.start.x < 0 && localTarget.x > 0 ) )
					{
						backDisplaceMax = 0.2f + Mathf.InverseLerp(0, 3.66f, Mathf.Abs(localTarget.x)) * (stateData.otherGoalkeeper == this ? 4f : 2.2f);
					}
					else
						backDisplaceMax = 0.2f;

					// Over the limit, the reach point and extra times are scaled by the same
					// ratio. A displacement of 3 against a limit of 1.5 gives 0.5, which halves
					// extraTime and brings ballETA forward by the removed half.
					if (backDisplaceMag > backDisplaceMax) {
						backDisplace = Vector3.ClampMagnitude(backDisplace, backDisplaceMax);
						float backDisplaceRatio = backDisplaceMax / backDisplaceMag;
						perfectPlungeTargetInPlane = perfectPlungeTarget + (perfectPlungeTargetInPlane - perfectPlungeTarget) * backDisplaceRatio;
						waitTime -= extraTime * (1f - backDisplaceRatio);

                        ballETA -= extraTime * (1f - backDisplaceRatio);

                        gkPlaneBallIntersectTime -= extraTime * (1f - backDisplaceRatio);
                        extraTime *= 1f - backDisplaceRatio;

						// If the point is still more than 0.1 above 2.44, the ball is pulled in
						// with y capped at 2.666 from 0.2 s before ETA. Otherwise backDisplace
						// rises by the exact excess and the lerp happens at ETA.
						float heightCorrection = perfectPlungeTargetInPlane.y - 2.44f;
						if(heightCorrection > 0.1f)
						{
							backDisplace = backDisplace + (Vector3.up * 0.1f);

							ball.LerpToPosition(new Vector3(perfectPlungeTargetInPlane.x, Mathf.Min(2.566f + 0.1f, perfectPlungeTargetInPlane.y), perfectPlungeTargetInPlane.z),
								ballETA - 0.2f, ballETA, 0.08f);
						}
						else {
							backDisplace = backDisplace + (Vector3.up * heightCorrection);
							ball.LerpToPosition(new Vector3(perfectPlungeTargetInPlane.x, Mathf.Min(2.566f + heightCorrection, perfectPlungeTargetInPlane.y), perfectPlungeTargetInPlane.z),
								ballETA, ballETA, 0.08f);
						}
					}

					// The trigger plane moves to the reach point's depth so CheckPlunge fires
					// where the keeper meets the ball.
					GKPlaneShadow = new Plane(GKPlane.normal, GKCenter + GKPlane.normal * GKPlane.GetDistanceToPoint(perfectPlungeTarget + backDisplace));
                }
                else
				{
					backDisplace = Vector3.zero;
					extraTime = 0f;
					waitTime = 0f;
				}
			}
			else {
				backDisplace = Vector3.zero;
				extraTime = 0f;
				waitTime = 0f;
			}

			// After the shot, the keeper switches to Idle_02 at a random speed within 0.2 s,
			// unless a plunge starts first.
			StartCoroutine(ChangeIdleAnim("Idle_02", UnityEngine.Random.Range(0.8f, 1.1f), TimeManager.time + UnityEngine.Random.Range(0, 0.2f)));
		}

		public void OnRollback(float offset)
		{
			// Keeps the arrival time aligned when the shared clock is shifted.
			ballETA += offset;
		}

		public void PlungeTutorial(GameplayManager.StateData data)
		{
			// The tutorial dive is a guaranteed save aimed at the in-plane reach point.
			setCollidersEnabled(false);

			plungeTarget = perfectPlungeTargetInPlane;
			willBlock = true;
			bool saved = willBlock;
			startPlunge(data, false, true);
		}

		public void Plunge(GameplayManager.StateData data)
		{
			StopAllCoroutines();

			// Judges the last touch, then plays; computePlungeTarget sets willBlock, which
			// startPlunge reads.
			computePlungeTarget(data, data.goalkeeperInputs.lastTouch);

			bool saved = willBlock;
			startPlunge(data);

			// Reported only for the human keeper in online non-practice matches. A save sends the
			// match time; a miss sends the seconds since the other ball's shot started.
			if (ServerConnection.Instance != null && this.isPlayerGK && !data.aiEnabled && !data.isPractice)
			{
				float plungeSeconds = saved ? Manager<GameplayManager>.Get().GetMatchTime() : TimeManager.time - data.otherBallPhysics.startShotTime;
				ServerConnection.Instance.SendGoalkeeperOutcome(saved, plungeTarget, plungeSeconds, plungeAnimationId, 
					plungeHitboxId, plungeDeltaMovement, plungeSpeed, plungeMirrored, false, data);
			}
		}

		public void PlungeAi(GameplayManager.StateData data)
		{
            // Adjustment for Ai only, only for rotation catch and error, filter bug !
            plungeTarget = new Vector3(
				Mathf.Clamp(plungeTarget.x, -3.66f, 3.66f),
				Mathf.Clamp(plungeTarget.y, 0, 2.44f),
				plungeTarget.z);

			bool saved = willBlock;
			startPlunge(data, true);
		}

		public void PlungeMP(GameplayManager.StateData data, int animationId, int hitboxId, Vector2 deltaMovement, float speed,
			bool mirrored, bool ballSaved, Vector3 target)
		{
			// Stops idle coroutines, then replays the received decision exactly.
			StopAllCoroutines();

			fillPlungeDataMP(data, animationId, deltaMovement, speed, mirrored, ballSaved, target);

			startPlungeMP(data);
		}

		public void OnBallTrigger()
		{
			setCollidersEnabled(false);
		}

		public bool CheckAutoPlunge(GameplayManager gameplaymanager, GameplayManager.StateData data)
		{
			// Returns false during a live match that is being recorded for replay, or after the
			// ball hit the wall.
			if (gameplaymanager.UseReplay && !gameplaymanager.IsReplay ||
				data.otherBallPhysics.wallCollided)
				return false;
			
			if (strikerHasShot && willBeGoal)
			{
                // Saves automatically from 0.23 s before arrival for balls within 0.75 sideways
                // and 1.7 high relative to the keeper, close to the central zone of
                // computePlungeTarget.
                if (TimeManager.time >= ballETA - 0.23f )
                {
					Vector3 relPerfectPlungeTarget = GKGraphics.InverseTransformPoint(perfectPlungeTarget);
					if (Mathf.Abs(relPerfectPlungeTarget.x) <= 0.75f && relPerfectPlungeTarget.y <= 1.7f)
					{
						StopAllCoroutines();
						plungeTarget = perfectPlungeTarget;
						willBlock = true;
						bool saved = willBlock;
						setCollidersEnabled(false);
						startPlunge(data);


                        // REFEREE INFO OUT OF COMPUTE:
                        RefereeGoalkeeperData.LastRefereeGKData = new RefereeGoalkeeperData();
                        RefereeGoalkeeperData.LastRefereeGKData.autoOrnullPlunge = true;


                        if (ServerConnection.Instance != null && this.isPlayerGK && !data.aiEnabled && !data.isPractice)
                        {
                            ServerConnection.Instance.SendGoalkeeperOutcome(saved, plungeTarget, Manager<GameplayManager>.Get().GetMatchTime(), plungeAnimationId,
                                plungeHitboxId, plungeDeltaMovement, plungeSpeed, plungeMirrored, false, null);
                        }

                        return true;
					}
				}
			}

			return false;
		}


        public void sendNullPlunge(GameplayManager gameplaymanager, GameplayManager.StateData data)
        {
            // Reports a dive that never happened using marker values: animation -1, float.MaxValue
            // seconds and a zero target.
            if (ServerConnection.Instance != null && this.isPlayerGK && !data.aiEnabled && !data.isPractice)
            {
				hasSendedPlunge = true;
			    RefereeGoalkeeperData.LastRefereeGKData = new RefereeGoalkeeperData();
			    RefereeGoalkeeperData.LastRefereeGKData.autoOrnullPlunge = true;
				ServerConnection.Instance.SendGoalkeeperOutcome(false, Vector3.zero, float.MaxValue, -1, 0, Vector2.zero, 0f, false, false, null);
            }
        }


		// Used to saved with torso ---------------------------------------------------------------
		public bool CheckPlunge(BallPhysics ball)
		{
			// Called repeatedly after a plunge. The save branch fires once, when the ball's next
			// position leaves the shadow plane's positive side, and clearing willBlock afterwards
			// stops it repeating.
			ball.willBeBlocked = willBlock;

			if (willBlock && !ball.gkCollided)
			{
				float t = TimeManager.time;

				var ballGKFuturePosition = ball.GetNextPosition(-1f);

				if (!GKPlaneShadow.GetSide(ballGKFuturePosition))
				{
					Vector3 fx = animations[plungeAnimationId].extraForce;

                    // Rebound threshold: rng.Next(180, 195) scaled by 0.1 gives 18.0 to 19.4,
                    // reduced by 1.8 for balls below 0.5.
                    float rand = rng.Next(180, 195) * 0.1f; // Treshold of the ball rebound -180 -195.

					if (ball.GetPosition().y < 0.5f)
					{
						rand = rand - 1.8f;
					}

					// Only animations without their own extraForce get a random rebound, and only
					// for balls faster than the threshold.
					if (fx.sqrMagnitude <= 0)
					{
						if (ball.GetVelocity().magnitude > rand)
						{
							bool repassSkilled = false;

							// Low balls (< 0.95): 13 in 100 get no force, 55 in 100 take the
							// repass push, and the rest keep an upward bounce of 4.0 to 4.6 with
							// -6.4 back. Mid balls get the repass push with 19 in 100. High balls
							// get an up-and-back push with 69 in 100.
							if (ball.GetPosition().y < 0.95f)
							{
								fx.y = rng.Next(40, 47) * 0.1f;
								fx.z = -6.4f;
								fx.x = rng.Next(0, 3) * 0.1f;

								float rand2 = rng.Next(0, 100);
								if (rand2 < 13)
								{
									fx.y = 0;
									fx.z = 0;
									fx.x = 0;
								}
								else if (rand2 < 68)
								{
									repassSkilled = true;
								}
							}
							else if (ball.GetPosition().y < 1.8f)
							{
								if (rng.Next(0, 100) > 80)
								{
									repassSkilled = true;
								}
							}
							else
							{
								if (rng.Next(0, 100) > 30)
								{
									fx.y = rng.Next(32, 38) * 0.1f;
									fx.x = rng.Next(55, 510) * 0.001f;
									fx.z = -5.5f;
								}
							}

							if (repassSkilled)
							{
								fx.y = rng.Next(77, 80) * -0.1f;
								fx.z = -6.8f;
								fx.x = rng.Next(80, 90) * 0.01f;
							}
						}
					}

                    if (Manager<TutorialManager>.Get().IsInHardTutorial())
                    {
                        if (fx.sqrMagnitude <= 0) {
							fx.y = 4.50f;
							fx.x = 0.4f;
							fx.z = -4.5f;
                        }
                    }

					// Forces are authored for the unmirrored clip, so x flips for mirrored
					// plunges. Direct shots never rebound downward, and the result is turned into
					// the keeper's frame.
					fx.x = fx.x * (plungeMirrored ? -1 : 1);

					if (ball.lastHit.lastShotData.directShot) {
						if (fx.y < 0) {
							fx.y = -fx.y;
						}
					}

					fx = GKGraphics.transform.rotation * fx;

					ball.OnGKImpact(perfectPlungeTargetInPlane, GKPlaneCenter.forward, 0.0166666f, fx, animations[plungeAnimationId].useBounceForce);
					willBlock = false;
				}
			}

			// Body-collider path: each moving capsule is swept from last frame's pose to its
			// current pose against the fake ball. A hit reports an impact with no extra force and
			// switches the colliders off.
			if (collidersEnabled)
			{
				Vector3 vfxPos;

				var ballPos = ball.GetPosition();
				fakeBall.transform.position = ballPos;

				vfxPos = ballPos;

				RaycastHit hit;

				for (int i = 0, c = colliders.Length; i < c; i++)
				{
					var collider = colliders[i];
					var tr = collider.transform;

					var lastPos = prevCollidersPos[i];
					var currPos = tr.position;
					prevCollidersPos[i] = currPos;

					Vector3 disp = currPos - lastPos;
					float speed = Vector3.Dot(disp, disp);

					if (speed < Mathf.Epsilon)
						continue;

					speed = Mathf.Sqrt(speed);
					disp /= speed;

					Vector3 center0 = Vector3.zero;
					Vector3 center1 = Vector3.zero;

					// Offsetting the centre by the inverse displacement starts the cast at last
					// frame's position; the sweep distance equals the movement.
					var capCenter = collider.center + tr.InverseTransformVector(lastPos - currPos);

					switch (collider.direction)
					{
						case 0:
							center0 = tr.TransformPoint(capCenter.x - collider.height * 0.5f, capCenter.y, capCenter.z);
							center1 = tr.TransformPoint(capCenter.x + collider.height * 0.5f, capCenter.y, capCenter.z);
							break;
						case 1:
							center0 = tr.TransformPoint(capCenter.x, capCenter.y - collider.height * 0.5f, capCenter.z);
							center1 = tr.TransformPoint(capCenter.x, capCenter.y + collider.height * 0.5f, capCenter.z);
							break;
						case 2:
							center0 = tr.TransformPoint(capCenter.x, capCenter.y, capCenter.z - collider.height * 0.5f);
							center1 = tr.TransformPoint(capCenter.x, capCenter.y, capCenter.z + collider.height * 0.5f);
							break;
					}

					if (Physics.CapsuleCast(center0, center1, collider.radius, disp, out hit, speed, 1 << fakeBall.gameObject.layer, QueryTriggerInteraction.Collide) &&
						hit.collider == fakeBall)
					{
						ball.OnGKImpact(vfxPos, GKPlaneCenter.forward, 0.0166666f, Vector3.zero, null);
						setCollidersEnabled(false);
					}
				}
			}

			AnimatorStateInfo currentClipInfo = animator.GetCurrentAnimatorStateInfo(0);
			AnimatorStateInfo nextClipInfo = animator.GetNextAnimatorStateInfo(0);

			// Done when not saving and the animator is idle (no transition, or one into Idle), or
			// when the current clip has run over 1.5 s; && binds before ||.
			return !willBlock && (
				currentClipInfo.IsTag( "Idle" ) && 
				(nextClipInfo.fullPathHash == 0f || nextClipInfo.IsTag( "Idle" ) ) ||
				currentClipInfo.normalizedTime * currentClipInfo.length > 1.5f
				);
		}
		// --------------------------------------------------------------------------------------

		public void ResetParams()
		{
			// Clears the swipe and save flags that startPlunge and CheckPlunge read.
			validSwipe = false;
			wasWalidSwipe = false;
			willBlock = false;
		}


        public Vector2 CalculateNewDisplacement(int animId, int hitboxId)
        {
			// Finds the KeeperAnim matching the clip name (the last match wins) and asks it for
			// the displacement that puts the hitbox frame on perfectPlungeTargetInPlane. Returns
			// zero when no match exists.
			Vector3 finalPos = Vector3.zero;

			GoalkeeperAnimation animSelected = animations[animId];
			KeeperAnim scanAnim = new KeeperAnim();

            for (int i = 0; i < newAnimations.Length; i++)
            {
                if(newAnimations[i].clipName == animSelected.clipName)
                {
					scanAnim = newAnimations[i];
                }
            }

            if (string.IsNullOrEmpty(scanAnim.clipName))
            {
				Debug.LogError("Animation not found! -> Anim name : " + animSelected.clipName);
				return Vector3.zero;
            }

            Frame animatorFrame = scanAnim.GetFrame(animSelected.hitboxes[hitboxId].frame, false);
            scanAnim.GetBestHitBoxDisplace(animatorFrame, animator, perfectPlungeTargetInPlane, out finalPos);           

            // Ground-level animations keep y at or above -0.05 so the keeper does not sink into
            // the pitch.
            if (animSelected.minYMovment == 0) //Reduce the float over the ground.
            {
				finalPos.y = Mathf.Max(-0.05f, finalPos.y);
            }

            // The forward part becomes backDisplace in the animator's facing, and the returned 2D
            // move keeps only x and y.
            backDisplace = this.animator.transform.rotation * Vector3.forward * finalPos.z;
            finalPos.z = 0f; // Forward is impossible 

            return finalPos;
        }

		private void Awake()
		{
			// Captures components once: the animator, all body capsules including inactive ones,
			// matching position slots, and each animation bound to the animator.
			isPlayerGK = gameObject.CompareTag("Player");

			animator = GKGraphics.GetComponent<Animator>();
			colliders = GKGraphics.GetComponentsInChildren<CapsuleCollider>(true);

			prevCollidersPos = new Vector3[colliders.Length];
			
			gameplayManager = Manager<GameplayManager>.Get();

            foreach (GoalkeeperAnimation anim in animations)
            {
				anim.Initialize(animator);
            }
		}
	}
}
