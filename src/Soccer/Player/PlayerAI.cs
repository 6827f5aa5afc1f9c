/*
 * Drives a computer-controlled striker in two modes: in the Targets game type it picks an active
 * target and decides hit or miss from per-distance accuracy tables that rubber banding adjusts,
 * and in the other modes (penalty kicks, goalkeeper mini-game) it rolls speed, curve, height and
 * lateral aim for a goal or a miss. InitPlayerAI loads the skill parameters once; OnBeginThink
 * resets the per-shot values through SetupAISkill and sets chooseTargetDelay; OnThink is then
 * called every frame to count nextShotTimer down. When the timer reaches chooseTargetDelay,
 * OnThink runs PrepareTarget (plus PrepareShot in target modes) once and hands lastShotData to
 * ComputeAIShotData, and it returns true once the timer hits zero.
 */
namespace Soccer.Player
{
	using global::Soccer.Targets;
	using System;
	using UnityEngine;

	[AddComponentMenu("Soccer/Player/PlayerAI")]
	public class PlayerAI : MonoBehaviour
	{
		/// <summary>
		/// Final aim handed to ComputeAIShotData: in penalty modes PrepareTarget fills it directly
		/// (AimAtWall may then overwrite it); in target modes PrepareShot rebuilds it from
		/// lastPrepareData.
		/// </summary>
		public PlayerAI.ShotData lastShotData;
		/// <summary>
		/// Target choice and hit decision made by the Targets branch of PrepareTarget; OnThink may
		/// replace its targetPos with a predicted position before PrepareShot reads it.
		/// </summary>
		public PlayerAI.PrepareData lastPrepareData;
		public AISkillLevel skillLevel;
		/// <summary>
		/// Seconds until the bot shoots, reduced by TimeManager.deltaTime in OnThink; OnThink
		/// returns true once it is at or below zero.
		/// </summary>
		private float nextShotTimer;
		/// <summary>
		/// Each of these arrays holds three percentages indexed by (int)PlayerShots.Distance, later
		/// compared against Random.Range(0, 100).
		/// </summary>
		private float[] baseAngleAccuracy;
		private float[] baseBullseyeFixedAccuracy;
		private float[] baseBullseyeFixedPerfectChance;
		/// <summary>
		/// Working copies of the base arrays: SetupAISkill restores them every shot, then rubber
		/// banding may scale them, so its changes last for one shot only.
		/// </summary>
		private float[] angleAccuracy;
		private float[] bullsEyeFixedAccuracy;
		private float[] bullseyeFixedPerfectChance;
		private float nextShotDelayMin;
		private float nextShotDelayMax;
		private float minAimTime;
		private float maxAimTime;
		/// <summary>
		/// Lead in hits that triggers rubber banding; OnBeginThink compares it against the score
		/// difference in each direction.
		/// </summary>
		private int rubberBandingBetterActivation;
		private int rubberBandingWorseActivation;
		/// <summary>
		/// Percent chance to aim again at prevTarget after a miss streak.
		/// </summary>
		private float stubborness;
		/// <summary>
		/// Streak caps: reaching maxConsecutiveHitShots forces a miss, and reaching
		/// maxConsecutiveMissedShots forces a hit.
		/// </summary>
		private int maxConsecutiveMissedShots;
		private int maxConsecutiveHitShots;
		private int baseMaxConsecutiveMissedShots;
		private int baseMaxConsecutiveHitShots;
		private bool mustGetWorse;
		private bool mustGetBetter;
		public bool hasUsedTrickShot;
		public int curveBallStat = 1;
		public int powerBallStat = 1;
		public int accuracyBallStat = 1;
		/// <summary>
		/// Value of nextShotTimer at which the shot is prepared; -1 means the shot has already been
		/// prepared this cycle, and OnThink skips preparation while it is negative.
		/// </summary>
		private float chooseTargetDelay = -1f;
		private float bullsEyeMovingAccuracyFactor = 1f;
		private float bullsEyeMovingPerfectChanceFactor = 1f;
		private float baseBullsEyeMovingAccuracyFactor = 1f;
		private float baseBullsEyeMovingPerfectChanceFactor = 1f;
		/// <summary>
		/// Fraction of nextShotTimer that remains when the target is chosen; smaller values make
		/// the choice later, so it lands closer to the shot.
		/// </summary>
		private float reactionToTargetLoss = 1f;
		/// <summary>
		/// Scaled by rubber banding and passed as the speed argument of GetShotTarget.
		/// </summary>
		private float shotPower;
		/// <summary>
		/// Value from 0 to 1 checked against Random.Range(0f, 1f); PrepareTarget raises it after
		/// every penalty shot it prepares, so a trick shot grows more likely until one is used.
		/// </summary>
		public float useTrickShotProbability = 0.2f;
		/// <summary>
		/// Target of the previous shot, kept so a stubborn bot can retry it after a miss.
		/// </summary>
		private TargetBase prevTarget;
		/// <summary>
		/// Countdown timers for the waiting panel; -1 keeps them inactive until SetupAISkill sets
		/// them.
		/// </summary>
		private float fakeConnectionTimer;
		private float fakeConnectionRemoveTimer;
		private bool fakeConnectionShown;
		private bool showFakeConnectionPopup;
		public bool forceShoot;
		public float strikerSpeedMin = 0.5f;
		public float strikerSpeedMax = 0.5f;
		public float strikerEffectMin;
		public float strikerEffectMax;
		/// <summary>
		/// strikerHeightMax is reused as the chosen shot height in metres in goalCenter space, and
		/// PrepareTarget overwrites it on every penalty shot.
		/// </summary>
		public float strikerHeightMin = 1f;
		public float strikerHeightMax = 1f;
		/// <summary>
		/// Starting lateral aim as a fraction of the 7.32 m goal width; the goal branch of
		/// PrepareTarget replaces it.
		/// </summary>
		public bool lateralLeftRightOnly = true;
		public float strikerLateral = 0.45f;
		private float strikerSpeed;
		private float strikerEffect;
		protected AITraits trait;
		protected bool botFrozen;
		/// <summary>
		/// All *Chance fields are percentages compared against a Random.Range roll from 0 to 100.
		/// </summary>
		protected float willGoalChance = 65f;
		protected float topPoleGoalChance = 10f;
		protected float lateralPoleGoalChance = 10f;
		protected float lowShotChance;
		/// <summary>
		/// Speed bands for fast, normal and slow shots; PrepareTarget picks one band from a single
		/// roll.
		/// </summary>
		protected float maxShotFast = 1f;
		protected float minShotFast = 0.9f;
		protected float maxShotNormal = 0.8f;
		protected float minShotNormal = 0.5f;
		protected float maxShotSlow = 0.2f;
		protected float minShotSlow;
		protected float slowShotChance = 20f;
		protected float normalShotChance = 60f;
		protected float curveShotChance = 10f;
		protected float maliciousShotChance;
		protected float curveShotMin = 0.5f;
		protected float curveShotMax = 1f;
		protected float internalCurveChance;
		/// <summary>
		/// Lateral values are fractions of the 7.32 m goal width measured from the centre, so 0.5
		/// is half the width (3.66 m); heights are in metres.
		/// </summary>
		protected float willGoalLateralMin = 0.31f;
		protected float willGoalLateralMax = 0.465f;
		protected float willGoalHeightMin = 0.76f;
		protected float willGoalHeightMax = 2.2f;
		protected float willMissLateralMin = 0.58f;
		protected float willMissLateralMax = 0.75f;
		protected float willMissVerticalMax = 3f;
		protected float centralShotChance;
		protected float centralHighShotChance;
		protected float slowAndCurveChance = 50f;
		protected float movingTargetPreference;
		protected float baseMovingTargetPreference;
		/// <summary>
		/// Reusable buffer that GetActiveTargets fills; the returned count says how many entries
		/// are valid this shot.
		/// </summary>
		protected TargetBase[] activeTargets = new TargetBase[8];
		protected bool willGoal;
		protected bool mustHitWall;
		protected float traitChance;

		/// <summary>
		/// Turns the chosen target and hit decision into a world-space aim point. Bullseye aims are
		/// offsets from endPos; angle aims are points in goalCenter space. Target types not handled
		/// in the switch leave shotTarget at Vector3.zero.
		/// </summary>
		private void GetShotTarget(TargetBase target, Vector3 endPos, bool willHit, bool willHitCenter, float speed, float lateralForce, GameplayManager.StateData data, out Vector3 shotTarget)
		{
			float angleLateral = 0f;
			float angleHeight = 0f;
			shotTarget = Vector3.zero;
			switch (target.targetType)
			{
				case TargetType.Bullseye:
					Bullseye bullseye = (Bullseye) target;
					// side is the sign of the horizontal offset; leftChance is the percent chance
					// it becomes -1.
					float side = 1f;
					float leftChance = 50f;
					// Targets to the right of x = 0.5 favour a negative offset, with 71 of 100
					// integer rolls (0 through 70) passing; targets left of it favour positive,
					// and exactly 0.5 keeps 50.
					if (bullseye.transform.position.x > 0.5f)
					{
						leftChance = 70f;
					}
					if (bullseye.transform.position.x < 0.5f)
					{
						leftChance = 30f;
					}
					if (UnityEngine.Random.Range(0, 100) <= leftChance)
					{
						side = -1f;
					}
					float offsetY = 0f;
					float offsetX = 0f;
					if (willHit)
					{
						// A centre hit aims at endPos itself, with no offset.
						if (willHitCenter)
						{
							shotTarget = endPos;
							return;
						}
						// A non-centre hit lands 0.5 m plus a bit to one side: with lateralForce
						// 0.8 the offset is 0.5 + 0.056 = 0.556 m.
						offsetY = UnityEngine.Random.Range(-0.25f, 0.26f);
						offsetX = (0.5f + Mathf.Abs(lateralForce) * 0.07f) * side;
						shotTarget = endPos + new Vector3(offsetX, offsetY, 0f);
						return;
					}
					// A miss on a fixed bullseye is pushed 0.83 to 0.89 m out plus 0.73 per unit
					// of curve, so up to about 1.47 m at lateralForce 0.8.
					offsetY = UnityEngine.Random.Range(-0.3f, 0.8f);
					offsetX = (UnityEngine.Random.Range(0.83f, 0.89f) + Mathf.Abs(lateralForce) * 0.73f) * side;
					if (bullseye.speed != 0f)
					{
						// A bullseye that moves horizontally gets a fixed ±1.1 m sideways miss;
						// the other moving targets get the 1.1 m offset vertically instead.
						if (bullseye.worldStartPosition.x != bullseye.worldEndPosition.x)
						{
							offsetX = 1.1f * (UnityEngine.Random.Range(0, 100) < 50 ? 1 : -1);
							offsetY = UnityEngine.Random.Range(-0.4f, 0.4f);
							shotTarget = endPos + new Vector3(offsetX, offsetY, 0f);
							return;
						}
						// Below 1.4 m the vertical miss is always upward, so the aim is never
						// pushed down toward the ground.
						offsetY = 1.1f * ((UnityEngine.Random.Range(0, 100) < 50 || (endPos.y < 1.4f)) ? 1 : -1);
						offsetX = UnityEngine.Random.Range(-0.5f, 0.5f);
					}
					shotTarget = endPos + new Vector3(offsetX, offsetY, 0f);
					return;

				case TargetType.TopLeftAngle:
				case TargetType.TopRightAngle:
					// A hit aims 0.42 of the goal width from the centre (about 3.07 m) at 0.79 to
					// 0.88 of the 2.44 m crossbar height (about 1.93 to 2.15 m).
					if (willHit)
					{
						angleLateral = -0.42f;
						angleHeight = UnityEngine.Random.Range(0.79f, 0.88f);
					}
					else
					{
						// 40% of misses aim just outside the post: 0.535 of the width is about
						// 3.92 m, past the 3.66 m half-width, and curve toward the outside pushes
						// the aim 0.75 further out per unit.
						bool aimAtPost = UnityEngine.Random.Range(0f, 100f) < 40f;
						if (aimAtPost)
						{
							if (target.targetType == TargetType.TopLeftAngle)
							{
								if (lateralForce < 0f)
								{
									angleLateral = -0.535f + (lateralForce * 0.75f);
								}
								else
								{
									angleLateral = -0.535f;
								}
							}
							else if (lateralForce > 0f)
							{
								angleLateral = -0.53f - (lateralForce * 0.75f);
							}
							else
							{
								angleLateral = -0.53f;
							}
							angleHeight = UnityEngine.Random.Range(0.49f, 1f);
						}
						else
						{
							// The remaining misses aim inside the post; each unit of curve moves
							// the aim 0.1 toward the centre, and aims that end up nearer the
							// centre use a higher height band.
							angleLateral = UnityEngine.Random.Range(-0.33f, -0.42f);
							angleLateral += Mathf.Abs(lateralForce) * 0.1f;
							if (angleLateral > -0.35f)
							{
								angleHeight = UnityEngine.Random.Range(0.6f, 0.75f);
								if (UnityEngine.Random.Range(0, 100) < 30)
								{
									angleHeight = 1f;
								}
							}
							else
							{
								angleHeight = UnityEngine.Random.Range(0.61f, 0.72f);
							}
						}
					}
					// The values above are written for TopRightAngle (negative local x), so
					// TopLeftAngle mirrors them by flipping the sign.
					if (target.targetType == TargetType.TopLeftAngle)
					{
						angleLateral *= -1f;
					}
					// Scales the fractions by 7.32 m of width and 2.44 m of height in goalCenter's
					// local frame, then converts the result to world space.
					shotTarget = data.goalCenter.TransformPoint((Vector3.right * 7.32f * angleLateral) + (Vector3.up * 2.44f * angleHeight));
					return;
			}
		}

		/// <summary>
		/// Loads the skill parameters once per match. The Targets branch fills the accuracy tables
		/// and the rubber-banding limits; the other branch fills the shot-shape chances and rolls
		/// an optional trait. Both branches then adjust for a wall.
		/// </summary>
		public void InitPlayerAI(GameplayManager.GameType gameType)
		{
			bool isTargetsGame = gameType == GameplayManager.GameType.Targets;
			this.botFrozen = false;
			if (isTargetsGame)
			{
				// A bot retries its previous target on 80% of shots that follow a miss streak.
				this.stubborness = 80f;
				ConfigurationManager.AISkillsStrikerSR aISkillsStrikerSR = ConfigurationManager.Instance.GetAISkillsStrikerSR(this.skillLevel.ToString());
				// Copies only the first three entries of each config array, one for each shot
				// distance.
				this.baseAngleAccuracy = new float[] { aISkillsStrikerSR.baseAngleAccuracy[0], aISkillsStrikerSR.baseAngleAccuracy[1], aISkillsStrikerSR.baseAngleAccuracy[2] };
				this.baseBullseyeFixedAccuracy = new float[] { aISkillsStrikerSR.baseBullseyeFixedAccuracy[0], aISkillsStrikerSR.baseBullseyeFixedAccuracy[1], aISkillsStrikerSR.baseBullseyeFixedAccuracy[2] };
				this.baseBullseyeFixedPerfectChance = new float[] { aISkillsStrikerSR.baseBullseyeFixedPerfectChance[0], aISkillsStrikerSR.baseBullseyeFixedPerfectChance[1], aISkillsStrikerSR.baseBullseyeFixedPerfectChance[2] };
				this.nextShotDelayMin = aISkillsStrikerSR.nextShotDelayMin;
				this.nextShotDelayMax = aISkillsStrikerSR.nextShotDelayMax;
				switch (this.skillLevel)
				{
					case AISkillLevel.very_easy:
						this.rubberBandingBetterActivation = 7;
						this.rubberBandingWorseActivation = 3;
						this.slowShotChance = 30f;
						this.normalShotChance = 68f;
						this.maxShotFast = 0.8f;
						this.minShotFast = 0.75f;
						this.maxShotNormal = 0.72f;
						this.minShotNormal = 0.44f;
						this.maxShotSlow = 0.3f;
						this.minShotSlow = 0f;
						// Integer Random.Range excludes the maximum, so this gives 2 or 3 allowed
						// misses in a row; Range(1, 3) below gives 1 or 2.
						this.baseMaxConsecutiveMissedShots = UnityEngine.Random.Range(2, 4);
						this.baseMaxConsecutiveHitShots = 2;
						this.baseBullsEyeMovingAccuracyFactor = 0.81f;
						this.baseBullsEyeMovingPerfectChanceFactor = 0.67f;
						this.baseMovingTargetPreference = 5f;
						break;

					case AISkillLevel.easy:
						this.rubberBandingBetterActivation = 7;
						this.rubberBandingWorseActivation = 4;
						this.slowShotChance = 25f;
						this.normalShotChance = 70f;
						this.maxShotFast = 0.82f;
						this.minShotFast = 0.75f;
						this.maxShotNormal = 0.75f;
						this.minShotNormal = 0.45f;
						this.maxShotSlow = 0.3f;
						this.minShotSlow = 0f;
						this.baseMaxConsecutiveMissedShots = UnityEngine.Random.Range(2, 4);
						this.baseMaxConsecutiveHitShots = 3;
						this.baseBullsEyeMovingAccuracyFactor = 0.82f;
						this.baseBullsEyeMovingPerfectChanceFactor = 0.69f;
						this.baseMovingTargetPreference = 15f;
						break;

					case AISkillLevel.medium:
						this.rubberBandingBetterActivation = 7;
						this.rubberBandingWorseActivation = 6;
						this.slowShotChance = 20f;
						this.normalShotChance = 53f;
						this.maxShotFast = 0.89f;
						this.minShotFast = 0.77f;
						this.maxShotNormal = 0.77f;
						this.minShotNormal = 0.48f;
						this.maxShotSlow = 0.32f;
						this.minShotSlow = 0.11f;
						this.baseMaxConsecutiveMissedShots = UnityEngine.Random.Range(1, 3);
						this.baseMaxConsecutiveHitShots = 5;
						this.baseBullsEyeMovingAccuracyFactor = 0.83f;
						this.baseBullsEyeMovingPerfectChanceFactor = 0.82f;
						this.bullsEyeMovingPerfectChanceFactor = 0.71f;
						this.baseMovingTargetPreference = 22f;
						break;

					case AISkillLevel.hard:
						this.rubberBandingBetterActivation = 7;
						this.rubberBandingWorseActivation = 7;
						this.slowShotChance = 11f;
						this.normalShotChance = 18f;
						this.maxShotFast = 0.95f;
						this.minShotFast = 0.82f;
						this.maxShotNormal = 0.81f;
						this.minShotNormal = 0.61f;
						this.maxShotSlow = 0.4f;
						this.minShotSlow = 0.22f;
						this.baseMaxConsecutiveMissedShots = UnityEngine.Random.Range(1, 3);
						this.baseMaxConsecutiveHitShots = 11;
						this.baseBullsEyeMovingAccuracyFactor = 0.89f;
						this.baseBullsEyeMovingPerfectChanceFactor = 0.77f;
						this.baseMovingTargetPreference = 29f;
						break;

					case AISkillLevel.very_hard:
						this.rubberBandingBetterActivation = 7;
						this.rubberBandingWorseActivation = 10;
						this.slowShotChance = 7f;
						this.normalShotChance = 11f;
						this.maxShotFast = 1f;
						this.minShotFast = 0.85f;
						this.maxShotNormal = 0.81f;
						this.minShotNormal = 0.68f;
						this.maxShotSlow = 0.43f;
						this.minShotSlow = 0.23f;
						this.curveBallStat = 3;
						this.baseMaxConsecutiveMissedShots = UnityEngine.Random.Range(1, 3);
						// A hit-streak cap this high almost never forces a miss.
						this.baseMaxConsecutiveHitShots = 160;
						this.baseBullsEyeMovingAccuracyFactor = 0.9f;
						this.baseBullsEyeMovingPerfectChanceFactor = 0.79f;
						this.baseMovingTargetPreference = 32f;
						break;

					case AISkillLevel.ultra_hard:
						this.rubberBandingBetterActivation = 7;
						this.rubberBandingWorseActivation = 12;
						this.slowShotChance = 4f;
						this.normalShotChance = 8f;
						this.maxShotFast = 1f;
						this.minShotFast = 0.88f;
						this.maxShotNormal = 0.8f;
						this.minShotNormal = 0.63f;
						this.maxShotSlow = 0.45f;
						this.minShotSlow = 0.28f;
						this.baseMaxConsecutiveMissedShots = 1;
						this.baseMaxConsecutiveHitShots = 200;
						this.baseBullsEyeMovingAccuracyFactor = 0.98f;
						this.baseBullsEyeMovingPerfectChanceFactor = 0.9f;
						this.powerBallStat = 2;
						this.curveBallStat = 3;
						this.baseMovingTargetPreference = 36f;
						break;
				}
				// A wall lowers every accuracy and perfect chance by 13% and scales the shot
				// delays by config coefficients, with an extra factor when the wall moves. The
				// delays are then floored at 0.2 s and 0.45 s.
				if (Manager<GameplayManager>.Get().GetStateData().useWall)
				{
					for (int i = 0; i <= 2; i++)
					{
						this.baseAngleAccuracy[i] *= 0.87f;
						this.baseBullseyeFixedAccuracy[i] *= 0.87f;
						this.baseBullseyeFixedPerfectChance[i] *= 0.87f;
					}
					this.nextShotDelayMin *= aISkillsStrikerSR.nextShotDelayMinWallsCoeff;
					this.nextShotDelayMax *= aISkillsStrikerSR.nextShotDelayMaxWallsCoeff;
					bool wallMoving = Manager<GameplayManager>.Get().GetStateData().wallManager.wall.speed > 0f;
					if (wallMoving)
					{
						this.nextShotDelayMin *= aISkillsStrikerSR.nextShotDelayMinMovingWallsCoeff;
						this.nextShotDelayMax *= aISkillsStrikerSR.nextShotDelayMaxMovingWallsCoeff;
					}
					this.nextShotDelayMin = Math.Max(this.nextShotDelayMin, 0.2f);
					this.nextShotDelayMax = Mathf.Max(this.nextShotDelayMax, 0.45f);
				}
				// Fresh working copies, so later per-shot scaling never changes the base arrays.
				this.angleAccuracy = new float[] { this.baseAngleAccuracy[0], this.baseAngleAccuracy[1], this.baseAngleAccuracy[2] };
				this.bullsEyeFixedAccuracy = new float[] { this.baseBullseyeFixedAccuracy[0], this.baseBullseyeFixedAccuracy[1], this.baseBullseyeFixedAccuracy[2] };
				this.bullseyeFixedPerfectChance = new float[] { this.baseBullseyeFixedPerfectChance[0], this.baseBullseyeFixedPerfectChance[1], this.baseBullseyeFixedPerfectChance[2] };
				this.movingTargetPreference = this.baseMovingTargetPreference;
				this.bullsEyeMovingAccuracyFactor = this.baseBullsEyeMovingAccuracyFactor;
				this.bullsEyeMovingPerfectChanceFactor = this.baseBullsEyeMovingPerfectChanceFactor;
				this.mustGetWorse = false;
				this.mustGetBetter = false;
				this.hasUsedTrickShot = false;
			}
			else
			{
				this.hasUsedTrickShot = false;
				// Starting trick-shot probability for this match; PrepareTarget raises it after
				// each shot until a trick shot is used.
				this.useTrickShotProbability = UnityEngine.Random.Range(0.25f, 0.5f);
				// Shot-speed and goal chances come from the free-kick config; the switch below
				// sets the shot geometry by skill level.
				ConfigurationManager.AISkillsStrikerFK aISkillsStrikerFK = ConfigurationManager.Instance.GetAISkillsStrikerFK(this.skillLevel.ToString());
				this.slowShotChance = aISkillsStrikerFK.slowShotChance;
				this.normalShotChance = aISkillsStrikerFK.normalShotChance;
				this.willGoalChance = aISkillsStrikerFK.willGoalChance;
				switch (this.skillLevel)
				{
					case AISkillLevel.very_easy:
						this.nextShotDelayMin = 0.75f;
						this.nextShotDelayMax = 1.4f;
						this.lowShotChance = 0f;
						this.willGoalLateralMin = 0.32f;
						this.willGoalLateralMax = 0.43f;
						this.willGoalHeightMin = 0.8f;
						this.willGoalHeightMax = 1.85f;
						this.willMissLateralMin = 0.59f;
						this.willMissLateralMax = 0.64f;
						this.willMissVerticalMax = 2.7f;
						this.maxShotFast = 0.8f;
						this.minShotFast = 0.77f;
						this.maxShotNormal = 0.75f;
						this.minShotNormal = 0.5f;
						this.maxShotSlow = 0.5f;
						this.minShotSlow = 0.3f;
						this.curveShotChance = 5f;
						this.maliciousShotChance = 0f;
						this.internalCurveChance = 0f;
						this.curveShotMin = 0f;
						this.curveShotMax = 0.25f;
						this.curveBallStat = 1;
						this.powerBallStat = 1;
						this.accuracyBallStat = 1;
						this.slowAndCurveChance = 10f;
						this.centralShotChance = 10f;
						this.centralHighShotChance = 0f;
						this.topPoleGoalChance = 0f;
						this.lateralPoleGoalChance = 0f;
						this.traitChance = 0f;
						break;

					case AISkillLevel.easy:
						this.nextShotDelayMin = 0.75f;
						this.nextShotDelayMax = 1.5f;
						this.lowShotChance = 8f;
						this.willGoalLateralMin = 0.32f;
						this.willGoalLateralMax = 0.43f;
						this.willGoalHeightMin = 0.78f;
						this.willGoalHeightMax = 1.95f;
						this.willMissLateralMin = 0.59f;
						this.willMissLateralMax = 0.7f;
						this.willMissVerticalMax = 3.1f;
						this.maxShotFast = 0.88f;
						this.minShotFast = 0.8f;
						this.maxShotNormal = 0.76f;
						this.minShotNormal = 0.47f;
						this.maxShotSlow = 0.32f;
						this.minShotSlow = 0.2f;
						this.curveShotChance = 7f;
						this.internalCurveChance = 30f;
						this.maliciousShotChance = 0f;
						this.curveShotMin = 0.1f;
						this.curveShotMax = 0.3f;
						this.curveBallStat = 1;
						this.powerBallStat = 1;
						this.accuracyBallStat = 1;
						this.slowAndCurveChance = 10f;
						this.centralShotChance = 10f;
						this.centralHighShotChance = 0f;
						this.topPoleGoalChance = 0f;
						this.lateralPoleGoalChance = 0f;
						this.traitChance = 0f;
						break;

					case AISkillLevel.medium:
						this.nextShotDelayMin = 0.74f;
						this.nextShotDelayMax = 1.7f;
						this.lowShotChance = 9f;
						this.willGoalLateralMin = 0.31f;
						this.willGoalLateralMax = 0.45f;
						this.willGoalHeightMin = 0.76f;
						this.willGoalHeightMax = 2.1f;
						this.willMissLateralMin = 0.58f;
						this.willMissLateralMax = 0.7f;
						this.willMissVerticalMax = 3f;
						this.maxShotFast = 0.93f;
						this.minShotFast = 0.85f;
						this.maxShotNormal = 0.76f;
						this.minShotNormal = 0.45f;
						this.maxShotSlow = 0.25f;
						this.minShotSlow = 0.1f;
						this.curveShotChance = 15f;
						this.internalCurveChance = 50f;
						this.maliciousShotChance = 0f;
						this.curveShotMin = 0.45f;
						this.curveShotMax = 0.75f;
						this.curveBallStat = 2;
						this.powerBallStat = 1;
						this.accuracyBallStat = 2;
						this.slowAndCurveChance = 25f;
						this.centralShotChance = 7f;
						this.centralHighShotChance = 3f;
						this.topPoleGoalChance = 8f;
						this.lateralPoleGoalChance = 8f;
						this.traitChance = 8f;
						break;

					case AISkillLevel.hard:
						this.nextShotDelayMin = 0.73f;
						this.nextShotDelayMax = 1.9f;
						this.lowShotChance = 15f;
						this.willGoalLateralMin = 0.31f;
						this.willGoalLateralMax = 0.45f;
						this.willGoalHeightMin = 0.76f;
						this.willGoalHeightMax = 2.1f;
						this.willMissLateralMin = 0.58f;
						this.willMissLateralMax = 0.7f;
						this.willMissVerticalMax = 2.9f;
						this.maxShotFast = 0.94f;
						this.minShotFast = 0.83f;
						this.maxShotNormal = 0.81f;
						this.minShotNormal = 0.55f;
						this.maxShotSlow = 0.2f;
						this.minShotSlow = 0.05f;
						this.curveShotChance = 22f;
						this.internalCurveChance = 75f;
						this.maliciousShotChance = 60f;
						this.curveShotMin = 0.55f;
						this.curveShotMax = 0.78f;
						// Integer ranges: this gives a stat of 3 or 4; Range(6, 9) below gives 6
						// to 8, and Range(8, 11) gives 8 to 10.
						this.curveBallStat = UnityEngine.Random.Range(3, 5);
						this.powerBallStat = 2;
						this.accuracyBallStat = UnityEngine.Random.Range(3, 5);
						this.slowAndCurveChance = 25f;
						this.centralShotChance = 5f;
						this.centralHighShotChance = 10f;
						this.topPoleGoalChance = 8f;
						this.lateralPoleGoalChance = 8f;
						this.traitChance = 13f;
						break;

					case AISkillLevel.very_hard:
						this.nextShotDelayMin = 0.71f;
						this.nextShotDelayMax = 2f;
						this.lowShotChance = 18f;
						this.willGoalLateralMin = 0.31f;
						this.willGoalLateralMax = 0.465f;
						this.willGoalHeightMin = 0.76f;
						this.willGoalHeightMax = 2.2f;
						this.willMissLateralMin = 0.58f;
						this.willMissLateralMax = 0.61f;
						this.willMissVerticalMax = 2.7f;
						this.maxShotFast = 1f;
						this.minShotFast = 0.92f;
						this.maxShotNormal = 0.85f;
						this.minShotNormal = 0.6f;
						this.maxShotSlow = 0.1f;
						this.minShotSlow = 0f;
						this.curveShotChance = 27f;
						this.internalCurveChance = 84f;
						this.maliciousShotChance = 80f;
						this.curveShotMin = 0.7f;
						this.curveShotMax = 0.95f;
						this.curveBallStat = 7;
						this.powerBallStat = 8;
						this.accuracyBallStat = UnityEngine.Random.Range(6, 9);
						// Half of very_hard bots swap to curve 8 and power 7 instead of curve 7
						// and power 8.
						if (UnityEngine.Random.Range(0, 100) < 50)
						{
							this.curveBallStat = 8;
							this.powerBallStat = 7;
						}
						this.slowAndCurveChance = 75f;
						this.centralShotChance = 4f;
						this.centralHighShotChance = 12f;
						this.topPoleGoalChance = 10f;
						this.lateralPoleGoalChance = 10f;
						this.traitChance = 15f;
						break;

					case AISkillLevel.ultra_hard:
						this.nextShotDelayMin = 0.71f;
						this.nextShotDelayMax = 2.1f;
						this.lowShotChance = 18f;
						this.willGoalLateralMin = 0.31f;
						this.willGoalLateralMax = 0.465f;
						this.willGoalHeightMin = 0.76f;
						this.willGoalHeightMax = 2.2f;
						this.willMissLateralMin = 0.58f;
						this.willMissLateralMax = 0.61f;
						this.willMissVerticalMax = 2.6f;
						this.maxShotFast = 1f;
						this.minShotFast = 0.95f;
						this.maxShotNormal = 0.85f;
						this.minShotNormal = 0.6f;
						this.maxShotSlow = 0.05f;
						this.minShotSlow = 0f;
						this.curveShotChance = 31f;
						this.internalCurveChance = 86f;
						this.maliciousShotChance = 85f;
						this.curveShotMin = 0.76f;
						this.curveShotMax = 1f;
						this.curveBallStat = UnityEngine.Random.Range(8, 11);
						this.powerBallStat = UnityEngine.Random.Range(9, 11);
						this.accuracyBallStat = UnityEngine.Random.Range(8, 11);
						this.slowAndCurveChance = 75f;
						this.centralShotChance = 3f;
						this.centralHighShotChance = 14f;
						this.topPoleGoalChance = 10f;
						this.lateralPoleGoalChance = 10f;
						this.traitChance = 18f;
						break;
				}
				// With a wall, goals are 15% less likely and shots slower and later. Example:
				// normalShotChance 53 becomes 43, and a value of 12 would be clamped up to 5
				// rather than fall to 2.
				if (Manager<GameplayManager>.Get().GetStateData().useWall)
				{
					this.willGoalChance *= 0.85f;
					this.nextShotDelayMax += 0.25f;
					this.slowShotChance += 15f;
					this.normalShotChance = Mathf.Clamp(this.normalShotChance - 10f, 5f, 100f);
					if (Manager<GameplayManager>.Get().GetStateData().wallManager.wall.speed > 0f)
					{
						this.nextShotDelayMax += 1.5f;
					}
				}
				this.trait = AITraits.None;
				// An integer roll from 0 to 99 passes when it is at most traitChance, so a chance
				// of 8 passes on 9 of 100 rolls. Mini-games never get a trait.
				bool hasTrait = (UnityEngine.Random.Range(0, 100) <= this.traitChance) && !(Manager<GameplayManager>.Get().GetStateData().gameType == GameplayManager.GameType.MiniGame);
				if (hasTrait)
				{
					// Integer Range(1, 7) picks 1 to 6, which covers SlowShooter through
					// LongWaiter and never None or Count.
					this.trait = (AITraits) UnityEngine.Random.Range(1, 7);
					switch (this.trait)
					{
						case AITraits.CentralPreference:
							this.centralHighShotChance = 35f;
							this.willGoalLateralMin = 0.29f;
							break;

						case AITraits.CurveShooter:
							this.curveShotChance = 90f;
							this.lowShotChance = 5f;
							this.slowAndCurveChance = 90f;
							this.curveShotMin = 0.75f;
							this.curveShotMax = 1f;
							this.maliciousShotChance *= 1.1f;
							this.internalCurveChance *= 1.1f;
							// Curve shooters get a curve stat of at least 6, except at medium
							// skill, where it is set to 4.
							this.curveBallStat = Mathf.Max(6, this.curveBallStat);
							if (this.skillLevel == AISkillLevel.medium)
							{
								this.curveBallStat = 4;
							}
							break;

						case AITraits.FastShooter:
							this.slowShotChance = 16f;
							this.normalShotChance = 10f;
							break;

						case AITraits.SlowShooter:
							this.slowShotChance = 70f;
							this.normalShotChance = 10f;
							break;

						case AITraits.LowShooter:
							this.lowShotChance = 70f;
							break;

						case AITraits.LongWaiter:
							this.nextShotDelayMax *= 1.35f;
							this.nextShotDelayMin *= 1.33f;
							break;
					}
				}
				// Clears the waiting-panel state, so a popup from an earlier match cannot carry
				// over.
				this.fakeConnectionShown = false;
				this.showFakeConnectionPopup = false;
				this.fakeConnectionTimer = -1f;
				this.fakeConnectionRemoveTimer = -1f;
			}
		}

		/// <summary>
		/// Per-shot reset, called from OnBeginThink before rubber banding. It rolls the delay for
		/// this shot; in target mode it also restores the working accuracy values from the base
		/// values.
		/// </summary>
		private void SetupAISkill(GameplayManager.StateData data)
		{
			bool isTargetsGame = data.gameType == GameplayManager.GameType.Targets;
			if (isTargetsGame)
			{
				this.maxConsecutiveMissedShots = this.baseMaxConsecutiveMissedShots;
				this.maxConsecutiveHitShots = this.baseMaxConsecutiveHitShots;
				this.movingTargetPreference = this.baseMovingTargetPreference;
				this.bullsEyeMovingAccuracyFactor = this.baseBullsEyeMovingAccuracyFactor;
				this.bullsEyeMovingPerfectChanceFactor = this.baseBullsEyeMovingPerfectChanceFactor;
				// A wave-mode bot chooses its target earlier in the countdown, because its
				// reaction fraction is 0.5 to 0.8 instead of 0.8 to 1.
				this.reactionToTargetLoss = UnityEngine.Random.Range(0.8f, 1f);
				if (GameManager.WaveModeEnabled)
				{
					this.reactionToTargetLoss = UnityEngine.Random.Range(0.5f, 0.8f);
				}
				for (int i = 0; i <= 2; i++)
				{
					this.angleAccuracy[i] = this.baseAngleAccuracy[i];
					this.bullsEyeFixedAccuracy[i] = this.baseBullseyeFixedAccuracy[i];
					this.bullseyeFixedPerfectChance[i] = this.baseBullseyeFixedPerfectChance[i];
				}
				// Far shots get 0.1 s more before the bot shoots.
				this.nextShotTimer = UnityEngine.Random.Range(this.nextShotDelayMin, this.nextShotDelayMax);
				if (data.otherPlayerShots.GetCurrentDistance() == PlayerShots.Distance.Far)
				{
					this.nextShotTimer += 0.1f;
				}
			}
			else
			{
				this.nextShotTimer = UnityEngine.Random.Range(this.nextShotDelayMin, this.nextShotDelayMax);
				// 20% of penalty shots outside mini-games wait an extra 0.5 to 1.2 s.
				if ((UnityEngine.Random.Range(0, 100) < 20) && data.gameType != GameplayManager.GameType.MiniGame)
				{
					this.nextShotTimer += UnityEngine.Random.Range(0.5f, 1.2f);
				}
				// 6% of shots for players above level 12 outside mini-games add a waiting-panel
				// pause. Example: fakeDelay 3.0 adds 3.1 s to the shot; with fakeConnectionTimer
				// 0.5 and factor 0.6, the panel is removed after 0.5 + 1.8 = 2.3 s.
				bool showFakeConnection = ((data.gameType != GameplayManager.GameType.MiniGame) && (UnityEngine.Random.Range(0, 100) < 6)) && (PlayerData.Instance.userData.level > 12);
				if (showFakeConnection)
				{
					this.showFakeConnectionPopup = true;
					float fakeDelay = UnityEngine.Random.Range(2.2f, 3.5f);
					this.nextShotTimer += fakeDelay + 0.1f;
					this.fakeConnectionTimer = UnityEngine.Random.Range(0.1f, 1.1f);
					this.fakeConnectionRemoveTimer = this.fakeConnectionTimer + (fakeDelay * UnityEngine.Random.Range(0.52f, 0.82f));
				}
				// The red/blue goalkeeper mini-game replaces every delay above with a fixed 2 to
				// 2.4 s window.
				if (((data.gameType == GameplayManager.GameType.MiniGame) && (data.miniGameType == GameplayManager.MiniGameType.Goalkeeper)) && data.miniGameData.redBlueConfig.useRedBlue)
				{
					this.nextShotTimer = UnityEngine.Random.Range(2f, 2.4f);
				}
			}
		}

		/// <summary>
		/// Makes the bot stronger for this shot. Because the moving-target factors are multiplied
		/// inside the three-pass loop, they grow by the factor cubed: 1.26 cubed is about 2.0, 1.12
		/// cubed about 1.40, and 1.2 cubed about 1.73.
		/// </summary>
		private void RubberBandingBetter()
		{
			this.maxConsecutiveHitShots += 4;
			// This can drop the miss-streak cap to zero or below; the streak check in
			// PrepareTarget also needs a miss count above zero before it forces a hit.
			this.maxConsecutiveMissedShots -= 3;
			// Shortens the delay that SetupAISkill has just rolled, and lowers the reaction
			// fraction, so the shot comes sooner.
			this.nextShotTimer *= 0.8f;
			for (int i = 0; i <= 2; i++)
			{
				this.angleAccuracy[i] *= 1.57f;
				this.bullsEyeFixedAccuracy[i] *= 1.57f;
				this.bullseyeFixedPerfectChance[i] *= 1.57f;
				this.bullsEyeMovingAccuracyFactor *= 1.26f;
				this.bullsEyeMovingPerfectChanceFactor *= 1.12f;
				this.movingTargetPreference *= 1.2f;
			}
			this.shotPower *= 1.145f;
			this.reactionToTargetLoss *= 0.75f;
		}

		/// <summary>
		/// Makes the bot weaker for this shot. The loop applies the moving-target factors three
		/// times: 0.9 cubed is about 0.73, 0.85 cubed about 0.61, and 0.95 cubed about 0.86.
		/// </summary>
		private void RubberBandingWorse()
		{
			this.maxConsecutiveHitShots--;
			this.maxConsecutiveMissedShots += 2;
			this.nextShotTimer *= 1.22f;
			this.shotPower *= 0.84f;
			for (int i = 0; i <= 2; i++)
			{
				this.angleAccuracy[i] *= 0.85f;
				this.bullsEyeFixedAccuracy[i] *= 0.85f;
				// Each perfect-hit chance drops to a quarter, so a 40% chance becomes 10%.
				this.bullseyeFixedPerfectChance[i] *= 0.25f;
				this.bullsEyeMovingAccuracyFactor *= 0.9f;
				this.bullsEyeMovingPerfectChanceFactor *= 0.85f;
				this.movingTargetPreference *= 0.95f;
			}
		}

		/// <summary>
		/// Passes secondsPassed (default -1) to FakeServer.Instance.BotRandomPointsForMinimize,
		/// unfreezes the bot and starts a new think cycle.
		/// </summary>
		public void RestartBot(float secondsPassed = -1f)
		{
			FakeServer.Instance.BotRandomPointsForMinimize(secondsPassed);
			this.botFrozen = false;
			this.OnBeginThink(Manager<GameplayManager>.Get().GetStateData());
		}

		/// <summary>
		/// While frozen, OnThink returns false and does not advance any timer.
		/// </summary>
		public void FreezeBot()
		{
			this.botFrozen = true;
		}

		public void UnfreezeBot()
		{
			this.botFrozen = false;
		}

		/// <summary>
		/// Starts one shot cycle. It reads both scores, resets the per-shot values, applies rubber
		/// banding in target mode, and sets when the shot will be prepared.
		/// </summary>
		public void OnBeginThink(GameplayManager.StateData data)
		{
			int opponentHits = UIRoot.Instance.IngamePage.OpponentHits;
			int playerHits = UIRoot.Instance.IngamePage.PlayerHits;
			// Must run before rubber banding, which scales the values this call has just reset.
			this.SetupAISkill(data);
			bool isTargetsGame = data.gameType == GameplayManager.GameType.Targets;
			if (!isTargetsGame)
			{
				// In penalty modes the shot is prepared when 1 s remains on nextShotTimer.
				this.chooseTargetDelay = 1f;
			}
			else
			{
				// The bot gets better when playerHits leads opponentHits by the activation value.
				// Example: activation 7 with 10 to 3 triggers it. If both conditions could hold,
				// better wins.
				this.mustGetBetter = (playerHits - opponentHits) >= this.rubberBandingBetterActivation;
				this.mustGetWorse = (opponentHits - playerHits) >= this.rubberBandingWorseActivation;
				if (this.mustGetBetter)
				{
					this.RubberBandingBetter();
				}
				else if (this.mustGetWorse)
				{
					this.RubberBandingWorse();
				}
				// Example: a timer of 2.0 s and a reaction of 0.9 give 1.8, so the target is
				// chosen 0.2 s into the countdown.
				this.chooseTargetDelay = this.nextShotTimer * this.reactionToTargetLoss;
			}
		}

		/// <summary>
		/// Chooses what the next shot aims at. In penalty and goalkeeper modes it builds
		/// lastShotData directly. In target mode it fills lastPrepareData, which PrepareShot turns
		/// into a shot later.
		/// </summary>
		protected void PrepareTarget(GameplayManager.StateData data)
		{
			// A single roll sets the speed band. Example: with slow 20 and normal 53, a roll of 15
			// gives slow, 50 gives normal and 80 gives fast.
			float speedRoll = UnityEngine.Random.Range(0f, 100f);
			if (speedRoll < this.slowShotChance)
			{
				this.strikerSpeed = UnityEngine.Random.Range(this.minShotSlow, this.maxShotSlow);
			}
			else if (speedRoll < (this.slowShotChance + this.normalShotChance))
			{
				this.strikerSpeed = UnityEngine.Random.Range(this.minShotNormal, this.maxShotNormal);
			}
			else
			{
				this.strikerSpeed = UnityEngine.Random.Range(this.minShotFast, this.maxShotFast);
			}
			if ((data.gameType == GameplayManager.GameType.PenaltyKicks) || ((data.gameType == GameplayManager.GameType.MiniGame) && (data.miniGameType == GameplayManager.MiniGameType.Goalkeeper)))
			{
				float lateral = 0f;
				if (this.lateralLeftRightOnly)
				{
					lateral = (UnityEngine.Random.value >= 0.5f) ? strikerLateral : -strikerLateral;
				}
				else
				{
					lateral = UnityEngine.Random.Range(-strikerLateral, strikerLateral);
				}
				bool randomizeSide = true;
				// Slow shots replace the normal curve chance with slowAndCurveChance; shots
				// without curve still get a small effect of 0 to 0.1.
				bool useCurve = UnityEngine.Random.Range(0f, 100f) < curveShotChance;
				if (speedRoll < this.slowShotChance)
				{
					useCurve = UnityEngine.Random.Range(0f, 100f) < slowAndCurveChance;
				}
				if (useCurve)
				{
					this.strikerEffect = UnityEngine.Random.Range(this.curveShotMin, this.curveShotMax);
				}
				else
				{
					this.strikerEffect = UnityEngine.Random.Range(0f, 0.1f);
				}
				float trickGoalBonus = 0f;
				// Reset to 0 on every shot; a trick shot below sets it to 1 to 4, since integer
				// Range(1, 5) excludes 5.
				data.otherPlayerShots.trickIndex = 0;
				bool miniGameSpecialMoves = ((data.gameType == GameplayManager.GameType.MiniGame) && (data.miniGameData.minigameType == GameplayManager.MiniGameType.Goalkeeper)) && data.miniGameData.canDoSpecialMoves;
				if (miniGameSpecialMoves)
				{
					this.hasUsedTrickShot = false;
					this.useTrickShotProbability = 0.4f;
				}
				// At most one trick shot is allowed until InitPlayerAI runs again, except in the
				// special-moves goalkeeper mini-game, which resets the flag every shot. A trick
				// shot also adds 2.5 to the goal chance.
				if (!this.hasUsedTrickShot && (UnityEngine.Random.Range(0f, 1f) <= this.useTrickShotProbability))
				{
					if (data.useSpecialMove || miniGameSpecialMoves)
					{
						this.hasUsedTrickShot = true;
						int trickIndex = UnityEngine.Random.Range(1, 5);
						data.otherPlayerShots.trickIndex = trickIndex;
						trickGoalBonus = 2.5f;
					}
				}
				this.useTrickShotProbability += UnityEngine.Random.Range(0.25f, 0.3f);
				// Every mini-game shot is a goal attempt.
				this.willGoal = ((UnityEngine.Random.Range(0f, 100f) < (this.willGoalChance + trickGoalBonus)) || (data.gameType == GameplayManager.GameType.MiniGame));
				if (this.willGoal)
				{
					lateral = UnityEngine.Random.Range(this.willGoalLateralMin, this.willGoalLateralMax);
					bool lowShot = UnityEngine.Random.Range(0f, 100f) < this.lowShotChance;
					this.strikerHeightMax = UnityEngine.Random.Range(this.willGoalHeightMin, this.willGoalHeightMax);
					// 85% of low goal shots are played along the ground (height 0); the rest are
					// kept between 0.35 and 0.75 m.
					if (lowShot)
					{
						if (UnityEngine.Random.Range(0, 100) < 85)
						{
							this.strikerHeightMax = 0f;
						}
						else
						{
							this.strikerHeightMax = UnityEngine.Random.Range(0.35f, 0.75f);
						}
					}
					// With a wall, a slow shot aimed above 1.3 m gets speed 0 and a height of
					// about 2.06 m.
					if ((Manager<GameplayManager>.Get().GetStateData().useWall && (speedRoll < this.slowShotChance)) && (this.strikerHeightMax > 1.3f))
					{
						this.strikerSpeed = 0f;
						this.strikerHeightMax = UnityEngine.Random.Range(2.05f, 2.07f);
					}
					// Mini-game goals are capped at 2.07 m high and 0.44 of the goal width to the
					// side.
					if (data.gameType == GameplayManager.GameType.MiniGame)
					{
						this.strikerHeightMax = UnityEngine.Mathf.Min(this.strikerHeightMax, 2.07f);
						lateral = UnityEngine.Mathf.Min(lateral, 0.44f);
					}
					// Pole variants are not used in mini-games. The lateral pole variant takes
					// priority over the central variants and fixes the side, so randomizeSide is
					// turned off.
					bool topPoleShot = (UnityEngine.Random.Range(0f, 100f) < this.topPoleGoalChance) && (data.gameType != GameplayManager.GameType.MiniGame);
					bool lateralPoleShot = (UnityEngine.Random.Range(0f, 100f) < this.lateralPoleGoalChance) && (data.gameType != GameplayManager.GameType.MiniGame);
					if (topPoleShot)
					{
						this.strikerHeightMax = UnityEngine.Random.Range(2.22f, 2.234f);
						if (this.strikerEffect > 0.9f)
						{
							this.strikerHeightMax = 2.2f;
						}
					}
					if (lateralPoleShot)
					{
						randomizeSide = false;
						// Aims near a post chosen by the start position index. Index 0 has one
						// fixed aim; indexes 1 and 2 pick between the far and near post at random.
						// Strong curve pulls the aim in by 2.5%.
						switch (data.otherPlayerShots.ShotStartPosition.index)
						{
							case 0:
								lateral = -0.49f;
								break;

							case 1:
								lateral = (UnityEngine.Random.value >= 0.5f) ? -0.465f : 0.49f;
								break;

							case 2:
								lateral = (UnityEngine.Random.value >= 0.5f) ? -0.49f : 0.465f;
								break;
						}
						if (this.strikerEffect > 0.7f)
						{
							lateral *= 0.975f;
						}
					}
					else
					{
						bool centralShot = UnityEngine.Random.Range(0f, 100f) < this.centralShotChance;
						if (centralShot)
						{
							lateral = UnityEngine.Random.Range(0.05f, 0.11f);
							this.strikerHeightMax = UnityEngine.Random.Range(0.2f, 1.35f);
						}
						else
						{
							bool centralHighShot = UnityEngine.Random.Range(0f, 100f) < this.centralHighShotChance;
							if (centralHighShot)
							{
								lateral = UnityEngine.Random.Range(0f, 0.13f);
								this.strikerHeightMax = UnityEngine.Random.Range(1.85f, this.willGoalHeightMax);
							}
						}
					}
				}
				else
				{
					// 60% of misses go wide of the posts (0.58 of the width or more); the rest go
					// over the bar at 2.44 m or more, or at 2.31 to 2.4 m near the top pole.
					bool wideMiss = UnityEngine.Random.Range(0f, 100f) < 60f;
					bool nearLateralPole = UnityEngine.Random.Range(0f, 100f) < this.lateralPoleGoalChance;
					bool nearTopPole = UnityEngine.Random.Range(0f, 100f) < this.topPoleGoalChance;
					if (wideMiss)
					{
						lateral = UnityEngine.Random.Range(this.willMissLateralMin, this.willMissLateralMax);
						this.strikerHeightMax = UnityEngine.Random.Range(0.45f, 2.2f);
						bool overBar = UnityEngine.Random.Range(0f, 100f) < 10f;
						if (overBar)
						{
							this.strikerHeightMax = UnityEngine.Random.Range(2.4f, 3.3f);
						}
						bool lowMiss = UnityEngine.Random.Range(0f, 100f) < this.lowShotChance;
						// A low miss goes along the ground and is kept at least 0.63 of the width
						// out, so it stays wide.
						if (lowMiss)
						{
							this.strikerHeightMax = UnityEngine.Random.Range(0f, 0f);
							lateral = UnityEngine.Mathf.Max(lateral, 0.63f);
						}
						if (nearLateralPole && !overBar)
						{
							lateral = UnityEngine.Random.Range(0.53f, 0.57f);
						}
					}
					else
					{
						bool nearCenter = UnityEngine.Random.Range(0f, 100f) < 10f;
						if (nearCenter)
						{
							lateral = UnityEngine.Random.Range(0f, 0.3f);
						}
						else
						{
							lateral = UnityEngine.Random.Range(0.3f, 0.5f);
						}
						if (nearTopPole)
						{
							this.strikerHeightMax = UnityEngine.Random.Range(2.31f, 2.4f);
						}
						else
						{
							this.strikerHeightMax = UnityEngine.Random.Range(2.44f, this.willMissVerticalMax);
						}
					}
				}
				// Up to here lateral is positive; this picks a side at random unless a pole aim
				// fixed it.
				if (randomizeSide)
				{
					lateral = (UnityEngine.Random.value >= 0.5f) ? lateral : -lateral;
				}
				// Curve shots higher than 0.6 m set the direction of the effect. An internal curve
				// ends with a sign opposite to lateral, so it bends back toward the centre; an
				// external curve ends with the same sign.
				if (useCurve && (this.strikerHeightMax > 0.6f))
				{
					bool internalCurve = UnityEngine.Random.Range(0f, 100f) < this.internalCurveChance;
					bool flipEffect = (internalCurve && (UnityEngine.Mathf.Sign(lateral) == UnityEngine.Mathf.Sign(this.strikerEffect))) || (!internalCurve && (UnityEngine.Mathf.Sign(lateral) != UnityEngine.Mathf.Sign(this.strikerEffect)));
					if (flipEffect)
					{
						this.strikerEffect *= -1f;
					}
					// On an inward-curving goal shot from start index 2 aimed left (or index 1
					// aimed right), the aim widens to 0.45 of the width and rises to at least 1.76
					// m.
					if (internalCurve && this.willGoal)
					{
						bool widenAim = (lateral < -0.25f) && (data.otherPlayerShots.ShotStartPosition.index == 2);
						if (!widenAim)
						{
							widenAim = (lateral > 0.25f) && (data.otherPlayerShots.ShotStartPosition.index == 1);
						}
						if (widenAim)
						{
							lateral = 0.45f * UnityEngine.Mathf.Sign(lateral);
							this.strikerHeightMax = UnityEngine.Mathf.Max(this.strikerHeightMax, 1.76f);
						}
					}
				}
				// With a wall, half of the miss shots are sent at a wall block instead, through
				// AimAtWall below.
				this.mustHitWall = (data.useWall && !this.willGoal) && (UnityEngine.Random.Range(0f, 100f) < 50f);
				// Trick shot 3 is a slow lofted shot, at least 1.1 m high.
				if ((trickGoalBonus > 0f) && (data.otherPlayerShots.trickIndex == 3))
				{
					this.strikerSpeed = UnityEngine.Random.Range(this.minShotSlow, this.maxShotSlow * 1.1f);
					this.strikerHeightMax = UnityEngine.Mathf.Max(this.strikerHeightMax, UnityEngine.Random.Range(1.1f, this.willGoalHeightMax));
				}
				// Only applies without a wall, outside mini-games, and to curved shots above 1 m.
				// It replaces speed, effect and aim with a hard-curving shot near the centre.
				bool maliciousShot = ((!data.useWall && useCurve) && (this.strikerHeightMax > 1f)) && ((UnityEngine.Random.Range(0f, 100f) <= this.maliciousShotChance) && !(data.gameType == GameplayManager.GameType.MiniGame));
				if (maliciousShot)
				{
					bool mirrored = false;
					bool fastMalicious = UnityEngine.Random.Range(0f, 100f) > 50f;
					this.strikerEffect = UnityEngine.Random.Range(0.85f, 1f);
					if (fastMalicious)
					{
						this.strikerSpeed = UnityEngine.Random.Range(0.9f, 1f);
						lateral = UnityEngine.Random.Range(-0.2f, -0.21f);
						if (this.strikerHeightMax < 1.8f)
						{
							lateral = -0.26f;
						}
					}
					else
					{
						this.strikerSpeed = UnityEngine.Random.Range(0.7f, 0.8f);
						lateral = UnityEngine.Random.Range(-0.28f, -0.36f);
					}
					// Keeps the curve stat between 5 and 9 for these shots.
					this.curveBallStat = UnityEngine.Mathf.Clamp(this.curveBallStat, 5, 9);
					bool farPostStart = (!mirrored && (data.otherPlayerShots.ShotStartPosition.index == 2)) || (mirrored && (data.otherPlayerShots.ShotStartPosition.index == 1));
					if (farPostStart)
					{
						lateral = -0.445f;
						this.strikerHeightMax = Mathf.Max(this.strikerHeightMax, 1.75f);
					}
					if (mirrored)
					{
						lateral *= -1f;
						this.strikerEffect *= -1f;
					}
				}
				this.lastShotData = new PlayerAI.ShotData();
				// Example: lateral 0.4 at height 1.5 gives a local point 2.93 m to the side and
				// 1.5 m up, converted to world space through goalCenter.
				this.lastShotData.targetPos = data.goalCenter.TransformPoint((7.32f * lateral), this.strikerHeightMax, 0f);
				this.lastShotData.speed = this.strikerSpeed;
				this.lastShotData.lateralForce = this.strikerEffect;
				if (this.mustHitWall)
				{
					this.AimAtWall(data);
				}
			}
			else
			{
				// Target mode: with no active targets the bot tries again after 0.25 s. Setting
				// chooseTargetDelay equal to the timer makes the next OnThink prepare again at
				// once.
				int activeCount = data.targetsManager.GetActiveTargets(this.activeTargets);
				if (activeCount <= 0)
				{
					this.nextShotTimer = 0.25f;
					this.chooseTargetDelay = this.nextShotTimer;
					return;
				}
				TargetBase bullseye;
				// Keeps the previous target only after a miss streak, on a stubbornness roll, and
				// only if that target is still active and enabled.
				bool keepPrevTarget = ((UnityEngine.Random.Range(0, 100) < this.stubborness) && (data.otherBallPhysics.playerStats.continuousTargetMissCount > 0)) && ((this.prevTarget != null) && this.prevTarget.isActiveAndEnabled);
				if (keepPrevTarget)
				{
					bullseye = this.prevTarget;
				}
				else
				{
					int randomIndex = UnityEngine.Random.Range(0, activeCount);
					bullseye = this.activeTargets[randomIndex];
					// Moving bullseyes can override the random pick. The chance is movingCount ×
					// movingTargetPreference percent: two movers at 22 give 44%, and five movers
					// at 32 give 160%, which always passes.
					if (data.useMovingTargets)
					{
						// Holds the indices of moving bullseyes among the active targets, with at
						// most six slots.
						int[] movingIndices = new int[6];
						int movingCount = 0;
						int i = 0;
						while (i < activeCount)
						{
							if ((this.activeTargets[i].targetType == TargetType.Bullseye) && (((Bullseye) this.activeTargets[i]).speed != 0f))
							{
								movingIndices[movingCount] = i;
								movingCount++;
							}
							i++;
						}
						if (movingCount > 0)
						{
							bool preferMoving = UnityEngine.Random.Range(0, 100) < (movingCount * this.movingTargetPreference);
							if (preferMoving)
							{
								int movingPick = UnityEngine.Random.Range(0, movingCount);
								bullseye = this.activeTargets[movingIndices[movingPick]];
							}
						}
					}
				}
				if (null == bullseye)
				{
					return;
				}
				this.prevTarget = bullseye;
				float accuracy = 0f;
				float perfectChanceFixed = 0f;
				// Casts the distance enum to index the three-entry accuracy arrays.
				int currentDistance = (int) data.otherPlayerShots.GetCurrentDistance();
				float lateralForce = UnityEngine.Random.Range(-0.8f, 0.8f);
				// Only bullseyes have a perfect-hit chance; angle targets leave it at 0, so
				// willHitCenter is always false for them.
				switch (bullseye.targetType)
				{
					case TargetType.Bullseye:
						accuracy = this.bullsEyeFixedAccuracy[currentDistance];
						perfectChanceFixed = this.bullseyeFixedPerfectChance[currentDistance];
						if (((Bullseye) bullseye).speed != 0f)
						{
							accuracy *= this.bullsEyeMovingAccuracyFactor;
							perfectChanceFixed *= this.bullsEyeMovingPerfectChanceFactor;
						}
						break;

					case TargetType.TopLeftAngle:
					case TargetType.TopRightAngle:
						accuracy = this.angleAccuracy[currentDistance];
						break;
				}
				bool willHit = UnityEngine.Random.Range(0, 100) < accuracy;
				bool willHitCenter = UnityEngine.Random.Range(0, 100) < perfectChanceFixed;
				int continuousTargetHitCount = data.otherBallPhysics.playerStats.continuousTargetHitCount;
				int continuousTargetMissCount = data.otherBallPhysics.playerStats.continuousTargetMissCount;
				// Streak caps override the accuracy roll. The miss cap is checked second, so it
				// wins when both caps apply.
				if ((continuousTargetHitCount >= this.maxConsecutiveHitShots) && (continuousTargetHitCount > 0))
				{
					willHit = false;
				}
				if ((continuousTargetMissCount >= this.maxConsecutiveMissedShots) && (continuousTargetMissCount > 0))
				{
					willHit = true;
				}
				this.lastPrepareData = new PlayerAI.PrepareData();
				this.lastPrepareData.selectedTarget = bullseye;
				// The current position is stored here; for a moving bullseye, OnThink replaces it
				// with a predicted position before PrepareShot runs.
				this.lastPrepareData.targetPos = bullseye.transform.position;
				this.lastPrepareData.willHit = willHit;
				this.lastPrepareData.willHitCenter = willHitCenter;
				this.lastPrepareData.lateralForce = lateralForce;
			}
		}

		/// <summary>
		/// Aims the shot at a block of the wall. It moves wallTransform to where the wall will be
		/// 1.4 s from now, reads the world positions of the active children, then puts the
		/// transform back.
		/// </summary>
		protected void AimAtWall(GameplayManager.StateData data)
		{
			float aimAheadTime = 1.4f;
			data.wallManager.wallTransform.position = data.wallManager.wall.GetFutureWallWorldPosition(aimAheadTime + Manager<GameplayManager>.Get().GetMatchTime());
			Vector3 position = data.wallManager.wallTransform.position;
			// Holds up to five active wall blocks.
			Vector3[] blockPositions = new Vector3[5];
			int blockCount = 0;
			for (int i = 0; i < data.wallManager.wall.transform.childCount; i++)
			{
				Transform child = data.wallManager.wall.transform.GetChild(i);
				if (child.gameObject.activeInHierarchy)
				{
					blockPositions[blockCount] = child.transform.position;
					blockCount++;
				}
			}
			data.wallManager.wallTransform.position = position;
			// Picks a random block position, keeps its x and z, and replaces its height with 1.1
			// to 1.5 m (1.33 m at most for a moving wall); the shot gets no curve.
			this.lastShotData.targetPos = blockPositions[UnityEngine.Random.Range(0, blockCount)];
			float maxHeight = 1.5f;
			if (data.wallManager.wall.speed > 0f)
			{
				maxHeight = 1.33f;
			}
			this.lastShotData.targetPos.y = UnityEngine.Random.Range(1.1f, maxHeight);
			this.lastShotData.lateralForce = 0f;
		}

		/// <summary>
		/// Builds lastShotData for target modes from lastPrepareData and the speed chosen in
		/// PrepareTarget; it must run after PrepareTarget has filled lastPrepareData.
		/// </summary>
		protected void PrepareShot(GameplayManager.StateData data)
		{
			Vector3 shotTarget;
			this.GetShotTarget(this.lastPrepareData.selectedTarget, this.lastPrepareData.targetPos, this.lastPrepareData.willHit, this.lastPrepareData.willHitCenter, this.shotPower, this.lastPrepareData.lateralForce, data, out shotTarget);
			this.lastShotData = new PlayerAI.ShotData();
			this.lastShotData.selectedTarget = this.lastPrepareData.selectedTarget;
			this.lastShotData.targetPos = shotTarget;
			this.lastShotData.speed = this.strikerSpeed;
			this.lastShotData.lateralForce = this.lastPrepareData.lateralForce;
		}

		/// <summary>
		/// Called every frame. It manages the waiting panel, runs down the timers, prepares the
		/// shot once when nextShotTimer reaches chooseTargetDelay, and returns true when the shot
		/// is due.
		/// </summary>
		public bool OnThink(GameplayManager.StateData data)
		{
			if (this.botFrozen || ServerConnection.Instance.problemsWithNetwork)
			{
				return false;
			}
			// Shows the panel on the first think after the popup is requested and removes it once
			// fakeConnectionRemoveTimer drops below zero.
			if ((this.showFakeConnectionPopup && (this.fakeConnectionTimer > 0f)) && !this.fakeConnectionShown)
			{
				if (!UIRoot.Instance.IsWaitingMiniPanelActive())
				{
					UIRoot.Instance.ShowWaitingMiniPanel(LocalizationManager.Instance.GetLocaleString("feedback_stabilizing_connection"), 1000);
				}
				this.fakeConnectionShown = true;
			}
			else if (this.showFakeConnectionPopup && (this.fakeConnectionRemoveTimer < 0f))
			{
				if (UIRoot.Instance != null)
				{
					UIRoot.Instance.RemoveWaitingMiniPanel();
				}
				this.fakeConnectionShown = false;
				this.showFakeConnectionPopup = false;
			}
			this.fakeConnectionRemoveTimer -= TimeManager.deltaTime;
			this.fakeConnectionTimer -= TimeManager.deltaTime;
			this.nextShotTimer -= TimeManager.deltaTime;
			// Runs only once per cycle, because chooseTargetDelay is set to -1 below; the
			// remaining nextShotTimer is passed on as the delay before the shot.
			if ((this.nextShotTimer <= this.chooseTargetDelay) && (this.chooseTargetDelay >= 0f))
			{
				this.PrepareTarget(data);
				if ((data.gameType == GameplayManager.GameType.Targets) || ((data.gameType == GameplayManager.GameType.MiniGame) && (data.miniGameType == GameplayManager.MiniGameType.TargetShoting)))
				{
					// Leads a moving bullseye: it predicts the position at match time + maximum
					// flight time + remaining delay + 0.7 s.
					if ((this.lastPrepareData.selectedTarget is Bullseye) && (((Bullseye) this.lastPrepareData.selectedTarget).speed > 0f))
					{
						float flightTime = data.otherPlayerShots.GetMaxFlyingTime(data) + this.nextShotTimer;
						float time = Manager<GameplayManager>.Get().GetMatchTime() + flightTime + 0.7f;
						Vector3 futurePosition = ((Bullseye) this.lastPrepareData.selectedTarget).GetFutureWorldPosition(time);
						this.lastPrepareData.targetPos = futurePosition;
					}
					this.PrepareShot(data);
				}
				bool willHit;
				if ((data.gameType == GameplayManager.GameType.Targets) || ((data.gameType == GameplayManager.GameType.MiniGame) && (data.miniGameType == GameplayManager.MiniGameType.TargetShoting)))
				{
					willHit = this.lastPrepareData.willHit;
				}
				else
				{
					willHit = this.willGoal;
				}
				data.otherPlayerShots.ComputeAIShotData(data, this.lastShotData.targetPos, this.lastShotData.speed, this.lastShotData.lateralForce, willHit, this.nextShotTimer);
				this.chooseTargetDelay = -1f;
			}
			// Keeps returning true while the timer stays at or below zero, until OnBeginThink
			// starts the next cycle.
			return (this.nextShotTimer <= 0f);
		}

		/// <summary>
		/// Sends the last prepared shot with no delay and sets forceShoot. It uses whatever
		/// lastShotData and lastPrepareData hold, so a shot should already be prepared.
		/// </summary>
		public void ForceShoot(GameplayManager.StateData data)
		{
			this.forceShoot = true;
			bool willHit;
			if ((data.gameType == GameplayManager.GameType.Targets) || ((data.gameType == GameplayManager.GameType.MiniGame) && (data.miniGameType == GameplayManager.MiniGameType.TargetShoting)))
			{
				willHit = this.lastPrepareData.willHit;
			}
			else
			{
				willHit = this.willGoal;
			}
			data.otherPlayerShots.ComputeAIShotData(data, this.lastShotData.targetPos, this.lastShotData.speed, this.lastShotData.lateralForce, willHit, 0f);
		}

		public void OnEndThink(GameplayManager.StateData data)
		{
		}

		private void OnDrawGizmos()
		{
		}

		/// <summary>
		/// Count marks the end of the list; InitPlayerAI picks one of the six traits between None
		/// and Count.
		/// </summary>
		public enum AITraits
		{
			None,
			SlowShooter,
			FastShooter,
			CentralPreference,
			CurveShooter,
			LowShooter,
			LongWaiter,
			Count
		}

		/// <summary>
		/// Result of choosing a target in target mode, read by OnThink and PrepareShot.
		/// </summary>
		public struct PrepareData
		{
			public TargetBase selectedTarget;
			public Vector3 targetPos;
			public bool willHitCenter;
			public bool willHit;
			public float lateralForce;
		}

		/// <summary>
		/// Final aim, speed and curve passed to ComputeAIShotData.
		/// </summary>
		public struct ShotData
		{
			public TargetBase selectedTarget;
			public Vector3 targetPos;
			public float speed;
			public float lateralForce;
		}
	}
}
