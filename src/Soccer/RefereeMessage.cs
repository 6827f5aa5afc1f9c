/*
 * Recomputes a shot result and a goalkeeper save result from server requests, then replies through
 * ServerConnection. For shots, OnRefereeRequest copies the request into a RefereeMessage, adds
 * ball stats for the ball's level, builds planes from the GameplayManager state and calls
 * SimulateComputeShotData. That method turns the aim with clampDirection, gets a height from
 * GetShotHeight, uses ShotsUtils for timing, angle and curve, and sends only the computed final
 * target. For saves, OnrefereeGoalkeeperRequest fills a RefereeMessageGoalkeeper, and
 * simulategoalkeeper sends a success flag when the dive matches the ball's side and the timing
 * margin falls inside a window set by skill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Soccer;
using Soccer.Cameras;
using Soccer.Player;
using static Soccer.Player.PlayerInputs;
using static Soccer.Player.PlayerShots;
using static Soccer.Goalkeeper.GoalkeeperInputs;

namespace Soccer
{
	/// <summary>
	/// Holds the same shot fields as RefereeMessage; the static LastRefereeAdditionalData has no
	/// initializer, so it stays null until something assigns it.
	/// </summary>
	public class RefereeAdditionalData
	{
		public static RefereeAdditionalData LastRefereeAdditionalData;

		public Vector2 screenSize = Vector2.zero;
		public float screenInches;
		public float adjustYval;
		public float screenToUnits;
		public Player.PlayerShots.Distance distance;
		public int positionIndex;
		public GameplayManager.GameType gameType;

		public Vector3 lastDestination = Vector3.zero;
		public Vector3 shootStartPos = Vector3.zero;
		public Vector3 ballStartPosition = Vector3.zero;
		public Vector3 autoAimOffset = Vector3.zero;

		public int ballId;
		public int ballLevel;
	}

	/// <summary>
	/// Holds the goalkeeper shot fields; the static LastRefereeGKData is created eagerly, so it is
	/// never null before first use.
	/// </summary>
	public class RefereeGoalkeeperData {

		public Vector3 ptStart = Vector3.zero;
		public Vector3 ptEnd = Vector3.zero;
		public float ballETA;
		public float time;
		public float extraTime;
		public float lastShotStrength;
		public Vector3 lastShotFinalTarget = Vector3.zero;
		public int LastShotPositionIndex;
		public int LastShotTrickIndex;
		public bool autoOrnullPlunge;
		public Vector3 goalKeeperPosition = Vector3.zero;
		public Vector3 perfectPlungeTarget = Vector3.zero;
		public static RefereeGoalkeeperData LastRefereeGKData = new RefereeGoalkeeperData();

	}

	/// <summary>
	/// Carries one shot request in four groups: shot data, skills, simulated touch, and the values
	/// built for the simulation. OnRefereeRequest fills it and SimulateComputeShotData reads it.
	/// </summary>
	public class RefereeMessage
	{
		//ShotData
		public int animationId;
		public Vector2 screenSize = Vector2.zero;
		public float screenInches;
		public float adjustYval;
		public float screenToUnits;
		public Player.PlayerShots.Distance distance;
		public int positionIndex;
		public GameplayManager.GameType gameType;

		//Skills
		public Vector3 lastDestination = Vector3.zero;
		public Vector3 shootStartPos = Vector3.zero;
		public Vector3 ballStartPosition = Vector3.zero;
		public Vector3 autoAimOffset = Vector3.zero;

		public int ballId;
		public int ballLevel;

		//SimulateInputTouch
		public Vector2 startPostion = Vector2.zero;
		public Vector2 endPosition = Vector2.zero;
		public float duration;
		public float length;
		public float lateralInput;
		public float speed;

		//SimulateComputeShotData
		public Plane fieldPlane;
		/// <summary>
		/// ballPlane's normal points away from the goal and gives the sideways curve axis;
		/// goalPlane is the surface the aim ray is cast onto.
		/// </summary>
		public Plane ballPlane;
		public Plane goalPlane;
		/// <summary>
		/// These start at 1, but OnRefereeRequest overwrites all three before any simulation runs.
		/// </summary>
		public int ballAccuracy = 1;
		public int ballPower = 1;
		public int ballCurve = 1;
	}

	/**
	 * @brief Class used to send \a Shot info to all the players
	 */
	public class RefereeMessageGoalkeeper
	{
		//SimulateInputTouch
		public Vector2 startPostion;
		public Vector2 endPosition;
		public float duration;
		public float length;

		/** The shot simulation starting point */
		public Vector3 ptStart;
		/** The shot simulation ending point */
		public Vector3 ptEnd;
		/// <summary>
		/// Values 2 to 6 widen the save timing window in simulategoalkeeper; any other value adds
		/// nothing.
		/// </summary>
		public int glovesSkill;
		/// <summary>
		/// These three combine as ballETA - time - extraTime into the margin that is tested against
		/// the timing window.
		/// </summary>
		public float ballETA;
		public float time;
		public float extraTime;
		public int opponentPowerSkill;
		public float lastShotStrength;
		public Vector3 lastShotFinalTarget;
		public int LastShotPositionIndex;
		public int LastShotTrickIndex;
		public Vector3 goalKeeperPosition;
		public Vector3 perfectPlungeTarget;

	}

	/**
	 * @brief Class used to handle the shot flow to all the players
	 */
	public class Referee : Manager<Referee>
	{
		/// <summary>
		/// Scales swipe length into dive distance: a length of 1 puts the dive end 3.6 units from
		/// the keeper along ptStart to ptEnd.
		/// </summary>
		public const float kPlungeLengthMultiplier = 3.6f;

		/// <summary>
		/// Copies every request field, casting numeric fields to float. Note that ballStartPosition
		/// is read from shoot_start_pos.
		/// </summary>
		public static void OnRefereeRequest(soccer.referee_request refereeRequestData)
		{
			RefereeMessage _mess = new RefereeMessage ();
			_mess.animationId = refereeRequestData.animation_id;
			_mess.startPostion = Soccer.ToVector2 (refereeRequestData.input_start_pos);
			_mess.endPosition = Soccer.ToVector2 (refereeRequestData.input_end_pos);
			_mess.duration = (float)refereeRequestData.input_duration;
			_mess.length = (float)refereeRequestData.input_length;
			_mess.speed = (float)refereeRequestData.input_speed;
			_mess.lateralInput = (float)refereeRequestData.lateral_input;
			_mess.screenSize = Soccer.ToVector2 (refereeRequestData.screen_size);
			_mess.screenInches = (float)refereeRequestData.screen_inches;
			_mess.adjustYval = (float)refereeRequestData.adjust_y_val;
			_mess.screenToUnits = (float)refereeRequestData.screen_to_units;
			_mess.lastDestination = Soccer.ToVector3 (refereeRequestData.last_destination);
			_mess.shootStartPos = Soccer.ToVector3 (refereeRequestData.shoot_start_pos);
			_mess.distance = (Distance)refereeRequestData.distance;
			_mess.positionIndex = refereeRequestData.position_index;
			_mess.gameType = (GameplayManager.GameType)refereeRequestData.game_type;
			_mess.ballStartPosition = Soccer.ToVector3 (refereeRequestData.shoot_start_pos);
			_mess.ballId = refereeRequestData.ball_id;
			_mess.ballLevel = refereeRequestData.ball_level;
			_mess.autoAimOffset = Soccer.ToVector3 (refereeRequestData.auto_aim_offset);
			BallJsonData ballData = Manager<BallsManager>.Get ().GetBallJsonData (_mess.ballId);
			// Ball levels are 1-based, so level 3 reads entry 2. If the ball data is missing or
			// any of the three level tables is too short, the method returns and sends no
			// response.
			int levelIndex = _mess.ballLevel - 1;
			if (ballData == null
				|| !IsValidIndex (ballData.CurveLevelString, levelIndex)
				|| !IsValidIndex (ballData.PowerLevelString, levelIndex)
				|| !IsValidIndex (ballData.AccuracyLevelString, levelIndex))
			{
				return;
			}
			// Each stat is the level entry plus the skill minus one, so a skill of 1 leaves the
			// entry unchanged.
			_mess.ballCurve = ballData.CurveLevelString [_mess.ballLevel - 1] + refereeRequestData.skill_curve- 1;
			_mess.ballPower = ballData.PowerLevelString [_mess.ballLevel - 1] + refereeRequestData.skill_power - 1;
			_mess.ballAccuracy = ballData.AccuracyLevelString [_mess.ballLevel - 1] + refereeRequestData.skill_accuracy - 1;

			GameplayManager.StateData _localData = Manager<GameplayManager>.Get().GetStateData();

			//Init planes
			Vector3 _goalCenter = _localData.goalCenter.position;
			// The vector runs from the shot start toward the goal. Negating it gives a ball plane
			// whose normal faces away from the goal. The field plane is raised 0.126 above the
			// field center.
			Vector3 _backFieldDir = _goalCenter - _mess.shootStartPos;
			_mess.ballPlane = new Plane (-_backFieldDir, _mess.shootStartPos);
			_mess.fieldPlane = new Plane (Vector3.up, _localData.fieldCenter.position + Vector3.up * 0.126f);
			_mess.goalPlane = new Plane (_localData.goalCenter.forward, _localData.goalCenter.position);

			SimulateComputeShotData (_mess, _localData);
		}

		/// <summary>
		/// A null-safe bounds check. Count() walks the sequence, so it works for arrays and lists
		/// alike.
		/// </summary>
		private static bool IsValidIndex<T>(IEnumerable<T> items, int index)
		{
			return items != null && index >= 0 && index < items.Count ();
		}

		/// <summary>
		/// Runs the shot pipeline: horizontal aim, clamping to the goal mouth, goal-plane hit,
		/// flight time from swipe speed, height from swipe length, exit angle, curve force and
		/// target. Only finalTarget is sent back; if the animation is invalid or the height is
		/// negative, nothing is sent.
		/// </summary>
		public static void SimulateComputeShotData(RefereeMessage refereeMessage, GameplayManager.StateData stateData)
		{
			Camera cam = stateData.cameraManager.cam;

			Distance distance = refereeMessage.distance;
			int animationId = refereeMessage.animationId;
			float exitAngle;
			float normal_shotFlyAngle_forced = 0f;
			float shotType;
			float correctionMultiplier;
			global::Soccer.Player.PlayerInputs.TouchData touchData = new global::Soccer.Player.PlayerInputs.TouchData ()
			{
				startPostion = refereeMessage.startPostion,
				endPosition = refereeMessage.endPosition,
				duration = refereeMessage.duration,
				length = refereeMessage.length,
				lateralInput = refereeMessage.lateralInput,
				speed = refereeMessage.speed,

			};

			Vector3 ballStartPosition = refereeMessage.ballStartPosition;
			Vector3 shootStartPosition = refereeMessage.shootStartPos;
			// Screen-space offset from the touch start to the ball's projected position. Its y is
			// removed from the swipe height when adjustYval is above -0.65.
			Vector2 screenToBall = (Vector2)cam.WorldToScreenPoint (ballStartPosition) - touchData.startPostion;

			Vector3 lastDest = refereeMessage.lastDestination;
			// The aim is flattened to the ground plane. If lastDestination lies straight above or
			// below the ball, Normalize yields a zero vector.
			Vector3 _finalDir = lastDest - ballStartPosition;
			_finalDir.y = 0f;
			_finalDir.Normalize ();

			float distanceMin, distanceMax;
			// Turns an aim outside the posts back toward them and returns the smallest and largest
			// horizontal distances to the posts and goal center.
			clampDirection (refereeMessage, stateData.goalCenter, ref _finalDir, out distanceMin, out distanceMax);

			//Calc where the light beam rays hit the goal plane to determine where the player has shot.
			float hitDistanceToGoal;
			Ray _finalRay = new Ray (ballStartPosition, _finalDir);
			refereeMessage.goalPlane.Raycast (_finalRay, out hitDistanceToGoal);
			// The return value of Raycast is ignored. The hit distance maps linearly between the
			// post distances: with min 10, max 12 and a hit at 11 the aim is 0.5, and it can fall
			// outside 0..1.
			float normalizedPlayerAim = (hitDistanceToGoal - distanceMin) / (distanceMax - distanceMin);

			// Penalty kicks use their own animation table; an id outside the chosen table ends the
			// simulation without a response.
			if (refereeMessage.gameType == GameplayManager.GameType.PenaltyKicks
				? !IsValidIndex (Soccer.shotAnimationsPenalty, animationId)
				: !IsValidIndex (Soccer.shotAnimations, animationId))
			{
				return;
			}

			Soccer.ShotAnim animation = refereeMessage.gameType == GameplayManager.GameType.PenaltyKicks? Soccer.shotAnimationsPenalty [animationId] : Soccer.shotAnimations [animationId];
			// Besides the perfect speed, this returns correctionMultiplier and shotType, which act
			// as the shortest and longest flight times for the rest of the method.
			float perfectTouchSpeed = ShotsUtils.GetPerfectTouchSpeed (refereeMessage.gameType, distance, animation, refereeMessage.positionIndex, normalizedPlayerAim, refereeMessage.ballPower, refereeMessage.ballCurve, refereeMessage.ballAccuracy, out correctionMultiplier, out shotType, touchData.lateralInput);
			float flyingTime = Mathf.Clamp (perfectTouchSpeed * correctionMultiplier / touchData.speed, correctionMultiplier, shotType);

			#region ConvertSpeedToFlightTime
			// Estimates swipe speed. With duration 0.15, length 1 and no lateral input: 0.3/0.15 =
			// 2, plus 2×1 gives 4. A length under 0.7 would scale that by 0.85.
			float _finalFlyingSpeed = 0.3f / touchData.duration;
			if (touchData.duration < 0.3f)
			{
				_finalFlyingSpeed += touchData.length * 2f;
				_finalFlyingSpeed += Mathf.Abs (touchData.lateralInput) * 0.039f;
			}
			if (touchData.length < 0.7f)
			{
				_finalFlyingSpeed *= 0.85f;
			}

			float _endFlyingSpeed = 9.7f;
			float _startFlyingSpeed = 0.73f;

			// The speed cap drops by 0.5 per inch above 5, so a 7-inch screen caps at 8.7. Screens
			// of 5 inches or less cap at 2 when the swipe lasted more than 0.3 s.
			if (refereeMessage.screenInches >5f)
			{
				_endFlyingSpeed -=(refereeMessage.screenInches-5f)*0.5f;
			}
			else if (touchData.duration > 0.3f)
			{
				_endFlyingSpeed = 2f;
			}

			_finalFlyingSpeed = Mathf.Clamp(_finalFlyingSpeed, _startFlyingSpeed, _endFlyingSpeed);
			// This replaces the clamped value from above. A speed of 4 with a cap of 9.7 gives t =
			// 3.27/8.97 ≈ 0.365, moving from shotType (slowest) 36.5% of the way toward
			// correctionMultiplier (fastest).
			flyingTime = Mathf.Lerp (shotType, correctionMultiplier, (_finalFlyingSpeed - _startFlyingSpeed)/(_endFlyingSpeed - _startFlyingSpeed));
			
			#endregion

			// normalizedPlayerAim is reused here as a percentage: 0 at the fastest flight time and
			// 100 at the slowest.
			float _absFalseCross = shotType - correctionMultiplier;
			float _falseCross = flyingTime - correctionMultiplier;
			normalizedPlayerAim = _falseCross*100f /_absFalseCross;

			float _yFinalCorrect = refereeMessage.adjustYval;

			float speed;
			// The vertical swipe length sets the height. GetShotHeight returns -1 when screen or
			// camera data is unusable, and the check below then stops without a response.
			float initialHeight = GetShotHeight (refereeMessage, distance, touchData.endPosition.y - touchData.startPostion.y - (_yFinalCorrect >-0.65f? screenToBall.y: 0f));

			//Just in case
			if (initialHeight < 0)
			{
				return;
			}

			ShotsUtils.GetExitAngles (refereeMessage.gameType, distance, animation, initialHeight, out speed, out exitAngle);
			// The final angle moves from the exitAngle output toward the speed output as the
			// flight time grows from correctionMultiplier to shotType.
			float angleFin = Mathf.Lerp(exitAngle, speed, Mathf.InverseLerp(correctionMultiplier, shotType, flyingTime));

			int liveDataBallCurveVar = refereeMessage.ballCurve;
			// The force is divided by t², and the sideways shift is 0.5·coef·t², which is
			// constant-acceleration displacement. A force of 2 with t = 1 and no damping gives a
			// shift of 1.
			float coef = ShotsUtils.GetLateralForce(liveDataBallCurveVar, refereeMessage.gameType, animation, touchData.lateralInput, hitDistanceToGoal, flyingTime, distance);
			coef /= flyingTime * flyingTime;

			float _wet = 0f;
			float _drag = 0f;
			// Only strong side input (above 40) damps the curve. drag = (30 - aim%)/15, and
			// Mathf.Lerp clamps it to 0..1. At 0% aim with curve 5, damping is 0.55 - 0.175 =
			// 0.375, so coef keeps 62.5%.
			if (Mathf.Abs (touchData.lateralInput) > 40f) {
				_drag = ((100f - normalizedPlayerAim - 70f) / 15f);
				Mathf.Clamp01 (_drag);
				_wet = Mathf.Lerp (0.0f, 0.55f, _drag);
				_wet -= liveDataBallCurveVar * 0.035f;
				if (_wet <= 0f) {
					_wet = 0f;
				}
			}

			coef *= 1f - _wet;
			float magnitudeHorizontal = 0.5f*coef*flyingTime*flyingTime;

			bool directShot = false;
			// The sideways axis is perpendicular to the ball plane normal on the ground. target is
			// the goal-plane hit moved against that axis by the curve shift, while lateralForce
			// points along it.
			Vector3 horizontalDir = Vector3.Cross(refereeMessage.ballPlane.normal, Vector3.up).normalized;
			Vector3 mid = _finalRay.GetPoint(hitDistanceToGoal);
			Vector3 midAndTransverse = mid - horizontalDir * magnitudeHorizontal;
			midAndTransverse.y = mid.y = midAndTransverse.y = initialHeight;

			//Panenka corrections
			if (animation.specialMove == Soccer.specialMoves.panenka)
			{
				// A panenka is never aimed lower than 0.7.
				float _hc = Mathf.Max (midAndTransverse.y, 0.7f);
				initialHeight = _hc;
				mid.y = _hc;
				midAndTransverse.y = _hc;
			}

			// The low-shot threshold is 0.53, or 0.36 in penalties. A shot rising less than that
			// above the ball is aimed at ball height and flies longer by directShotSlowdown.
			float _directShotHeight = 0.53f;
			if (refereeMessage.gameType == GameplayManager.GameType.PenaltyKicks)
			{
				_directShotHeight = 0.36f;
			}

			if (initialHeight - ballStartPosition.y < _directShotHeight)
			{
				midAndTransverse.y = mid.y = ballStartPosition.y;
				flyingTime *= 1f+ Soccer.directShotSlowdown;
				directShot = true;
			}

			Vector3 AIautoAimOffset = refereeMessage.autoAimOffset;
			// Only Instantshot adds the auto-aim offset, and it applies to target only, not to
			// finalTarget, which is the value sent.
			switch (refereeMessage.gameType)
			{
				case GameplayManager.GameType.Instantshot:

					midAndTransverse += AIautoAimOffset;

					break;
				default:
					break;
			}


			// strength is 1 at the fastest flight and 0 at the slowest. Animation ids above 1
			// count as special.
			ShotData _finalShotData = new ShotData()
			{
				distance = distance,
				positionIndex = refereeMessage.positionIndex,
				start = shootStartPosition,
				target = midAndTransverse,
				lateralForce = horizontalDir * coef,
				flyingTime = flyingTime,
				exitAngle = angleFin,
				strength = 1f - Mathf.InverseLerp (correctionMultiplier, shotType, flyingTime),
				directShot = directShot,
				finalTarget = mid,
				speed = (int)normal_shotFlyAngle_forced,
				ballInterpolationOffset = Vector3.zero,
				isSpecial = animationId > 1
			};

			ServerConnection.Instance.SendRefereeResponse (_finalShotData.finalTarget);
		}

		/// <summary>
		/// Builds horizontal unit vectors to the right post, the goal center and the left post, at
		/// ±0.495×7.32 along the goal's local x. Distances are sorted and widened to include the
		/// center. Each post vector is turned outward by shotAngleTargetOffset. A 2D cross product
		/// finds an aim beyond a post, and the aim is then turned back toward that post.
		/// </summary>
		private static void clampDirection(RefereeMessage refereeMessage, Transform goalCenter, ref Vector3 finalDir, out float distanceMin, out float distanceMax)
		{
			Vector3 shootStartPosition = refereeMessage.shootStartPos;
			Vector3 goalPostRight = goalCenter.TransformPoint (Vector3.right * 7.32f * 0.495f) - shootStartPosition;
			goalPostRight.y = 0f;
			distanceMin = goalPostRight.magnitude;
			goalPostRight *= 1f/distanceMin;
			Vector3 goalPostCenter = goalCenter.position - shootStartPosition;
			goalPostCenter.y = 0f;
			float distanceToPostCenter = goalPostCenter.magnitude;
			goalPostCenter *= 1f/distanceToPostCenter;
			Vector3 goalPostLeft = goalCenter.TransformPoint(Vector3.right * 7.32f * -0.495f) - shootStartPosition;
			goalPostLeft.y = 0f;
			distanceMax = goalPostLeft.magnitude;
			goalPostLeft *= 1.0f / distanceMax;

			if (distanceMin>distanceMax)
			{
				float auxiliarDistMinMax = distanceMin;
				distanceMin = distanceMax;
				distanceMax = auxiliarDistMinMax;
			}
			distanceMin = Mathf.Min (distanceToPostCenter, distanceMin);
			distanceMax = Mathf.Max (distanceToPostCenter, distanceMax);



			// An unmatched distance leaves the allowance at 0, so the aim is pulled fully onto the
			// post line.
			float errorAngle = 0;

			switch (refereeMessage.distance)
			{
			case Distance.Near:
				errorAngle = Soccer.shotMaxAngleErrorNear;
				break;
			case Distance.Mid:
				errorAngle = Soccer.shotMaxAngleErrorMid;
				break;
			case Distance.Far:
				errorAngle = Soccer.shotMaxAngleErrorFar;
				break;
			}

			goalPostRight = Quaternion.AngleAxis(Soccer.shotAngleTargetOffset, Vector3.up) * goalPostRight;
			goalPostLeft = Quaternion.AngleAxis(-Soccer.shotAngleTargetOffset, Vector3.up) * goalPostLeft;

			float goalPostRightCross = goalPostRight.x * finalDir.z - finalDir.x * goalPostRight.z;
			Quaternion qua = Quaternion.identity;
			if (goalPostRightCross > 0)
			{
				float dotProductRight = goalPostRight.x * finalDir.x + goalPostRight.z * finalDir.z;
				float angleRight = Mathf.Atan2(goalPostRightCross, dotProductRight) * Mathf.Rad2Deg;
				// The aim is rotated by the overshoot less an allowance equal to the smaller of
				// errorAngle and half the overshoot. A 20° overshoot with a 5° error becomes a 15°
				// turn; a 6° overshoot becomes a 3° turn.
				float correctionErrorAngle = Mathf.Max(-errorAngle , -angleRight * 0.5f);

				qua = Quaternion.Euler (0, angleRight + correctionErrorAngle,  0);
			}
			else
			{		
				float goalPostLeftCross = goalPostLeft.x * finalDir.z - finalDir.x * goalPostLeft.z;
				if (goalPostLeftCross < 0)
				{
					float dotProductLeft = goalPostLeft.x * finalDir.x + goalPostLeft.z * finalDir.z;
					float angleLeft = Mathf.Atan2(goalPostLeftCross, dotProductLeft) * Mathf.Rad2Deg;
					// This mirrors the right side with negative angles: -20° with a 5° error
					// becomes a -15° turn.
					float correctionErrorAngle = Mathf.Min(errorAngle , -angleLeft * 0.5f);
					qua = Quaternion.Euler (0, angleLeft + correctionErrorAngle,  0);
				}	
			}

			finalDir = qua * finalDir;

		}

		/// <summary>
		/// Converts a swipe length to a shot height around shotPerfectHeight, using the perfect
		/// touch length from the camera FOV set for the screen's aspect ratio. A mid-distance
		/// penalty fixes that length at 1.535, and an unmatched distance leaves both references at
		/// 0.
		/// </summary>
		public static float GetShotHeight(RefereeMessage refereeMessage, Distance distanceType, float touchLength)
		{
			float _perfectTouchLength = 0f;
			float _maxShootHeight = 0f;

			touchLength *= refereeMessage.screenToUnits;

			// A zero screen height or a missing camera or FOV set returns -1, which callers treat
			// as an abort.
			if (refereeMessage.screenSize.y == 0 || CameraManager.Instance == null)
				return -1;

			float aspectRatio = refereeMessage.screenSize.x / refereeMessage.screenSize.y;
			CamFovByAspectRatio fovByAspect = CameraManager.Instance.ChooseCamFovSet (aspectRatio);

			if (fovByAspect == null)
				return -1;

			switch(distanceType)
			{
			case Distance.Near:
				_perfectTouchLength = fovByAspect.perfectTouchLengths.near;
				_maxShootHeight = Soccer.shotMaxHeightNear;
				break;
			case Distance.Mid:
				_perfectTouchLength = fovByAspect.perfectTouchLengths.med;
				_maxShootHeight = Soccer.shotMaxHeightMid;
				if (refereeMessage.gameType == GameplayManager.GameType.PenaltyKicks) {
					_perfectTouchLength = 1.535f;
				}
				break;
			case Distance.Far:
				_perfectTouchLength = fovByAspect.perfectTouchLengths.far;
				_maxShootHeight = Soccer.shotMaxHeightFar;
				break;
			}

			// A short swipe lowers the shot by (diff/(0.51·perfect))⁴, capped at
			// shotPerfectHeight: perfect 1.5 with touch 1.0 gives -0.1825. A long swipe raises it
			// linearly, reaching the full max height at an excess of 1.4·perfect.
			float _relativeTouchPower = touchLength - _perfectTouchLength;
			if(_relativeTouchPower<=0f)
			{
				_relativeTouchPower = Mathf.Max(-Soccer.shotPerfectHeight, -Mathf.Pow(_relativeTouchPower/(_perfectTouchLength*0.51f),4f));
			}
			else
			{
				_relativeTouchPower = Mathf.Lerp(0f,_maxShootHeight - Soccer.shotPerfectHeight,Mathf.InverseLerp(0f,_perfectTouchLength*1.4f,_relativeTouchPower));
			}

			// A swipe from 0.1 under to 0.3 over the perfect length always gives shotPerfectHeight
			// - 0.175. The result is never below 0.
			if (touchLength - _perfectTouchLength > -0.1f && touchLength - _perfectTouchLength < 0.3f)
			{
				_relativeTouchPower = -0.175f;
			}
			return Mathf.Max(0f, Soccer.shotPerfectHeight + _relativeTouchPower);
		}

		//GoalKeeper section

		public static void OnrefereeGoalkeeperRequest(soccer.referee_request_goalkeeper refereeRequestData)
		{
			RefereeMessageGoalkeeper _mess = new RefereeMessageGoalkeeper ();
			// Negative length, ETA, time and extraTime become 0. Start and end positions are read
			// as 3D vectors and narrowed to Vector2, which drops z. Any exception is swallowed, so
			// no response is sent in that case.
			try {

				_mess.startPostion = Soccer.ToVector3 (refereeRequestData.start_pos);
				_mess.endPosition = Soccer.ToVector3 (refereeRequestData.end_pos);
				_mess.duration = (float)refereeRequestData.duration;
				_mess.length = refereeRequestData.length < 0 ? 0f : (float)refereeRequestData.length;
				_mess.ptStart = Soccer.ToVector3 (refereeRequestData.pt_start);
				_mess.ptEnd = Soccer.ToVector3 (refereeRequestData.pt_end);
				_mess.glovesSkill = refereeRequestData.gloves_skill;
				_mess.ballETA = refereeRequestData.ball_eta < 0 ? 0f : (float)refereeRequestData.ball_eta;
				_mess.time = refereeRequestData.time < 0 ? 0f : (float)refereeRequestData.time;
				_mess.extraTime = refereeRequestData.extra_time < 0 ? 0f : (float)refereeRequestData.extra_time;
				_mess.opponentPowerSkill = refereeRequestData.opp_power_skill;
				_mess.lastShotStrength = (float)refereeRequestData.last_shot_strength;
				_mess.lastShotFinalTarget = Soccer.ToVector3 (refereeRequestData.last_shot_final_target);
				_mess.LastShotPositionIndex = refereeRequestData.last_shot_pos_index;
				_mess.LastShotTrickIndex = refereeRequestData.last_shot_trick_index;
				_mess.goalKeeperPosition = Soccer.ToVector3 (refereeRequestData.goalkeeper_pos);
				_mess.perfectPlungeTarget = Soccer.ToVector3 (refereeRequestData.perfect_plunge_target);
				GameplayManager.StateData _localData = Manager<GameplayManager>.Get ().GetStateData ();
				simulategoalkeeper (_mess, _localData);

			} catch (Exception) {
			}
		}



	/// <summary>
	/// Decides a save. The dive end is the keeper position raised 1.2, plus the unit direction from
	/// ptStart to ptEnd times length×3.6. The dive end and the perfect target are then taken into
	/// the keeper's local space. Success needs a matching direction, a timing margin inside the
	/// window and a shot that is not far out.
	/// </summary>
	public static void simulategoalkeeper(RefereeMessageGoalkeeper refereeMessageGK, GameplayManager.StateData localdata)
		{
			global::Soccer.Goalkeeper.GoalkeeperInputs.TouchData _touchdataGK = new global::Soccer.Goalkeeper.GoalkeeperInputs.TouchData ()
			{
				startPostion = refereeMessageGK.startPostion,
				endPosition = refereeMessageGK.endPosition,
				duration = refereeMessageGK.duration,
				length = refereeMessageGK.length,
			};

			#region PlungeCalcs
			// If ptStart equals ptEnd, the direction normalizes to zero and the dive end stays at
			// the raised keeper position.
			Vector3 _pt1 = refereeMessageGK.ptEnd - refereeMessageGK.ptStart;
			_pt1.Normalize ();
			Vector3 _offsetPos = (Vector3.up*1.2f);
			Vector3 _endPlungePos = refereeMessageGK.goalKeeperPosition+ _offsetPos + _pt1 * _touchdataGK.length * Referee.kPlungeLengthMultiplier;
			#endregion

			bool success = false;

			int _gloveSkill = refereeMessageGK.glovesSkill;

			Vector3 ptEndLocal = localdata.goalkeeper.GKGraphics.InverseTransformPoint(_endPlungePos)-_offsetPos;
			Vector3 _ptBallEndLocal = localdata.goalkeeper.GKGraphics.InverseTransformPoint(refereeMessageGK.perfectPlungeTarget)-_offsetPos;

			#region Set Signs
			// The base angle runs from 45° at |x| ≤ 0.5 to 85° at |x| ≥ 1.5, since Lerp clamps;
			// |x| = 1 gives 65°. An angle to local right between base and 180 - base means the
			// target lies more vertically than sideways.
			float _dist = Mathf.Abs (_ptBallEndLocal.x);

			float _baseAngle = Mathf.Lerp (45f, 85f, Mathf.Max (0, _dist - 0.5f) * 1.0f);
		
			float _complementBaseAngle = 180 - _baseAngle;
			float _baseAngleSigned = Vector3.Angle (Vector3.right, _ptBallEndLocal);
			float _baseAngleSignedIntend = Vector3.Angle (Vector3.right, ptEndLocal);

			bool _sameDirection = false;
			bool _needsExtraAngle = true;
			if (_baseAngleSigned > _baseAngle && _baseAngleSigned < _complementBaseAngle) {
				// For a vertical ball, the dive must also be vertical and on the same side, judged
				// by the dot of their crosses with the right axis. For a sideways ball, the dive
				// must be sideways with the same x sign.
				_sameDirection = (_baseAngleSignedIntend > _baseAngle && _baseAngleSignedIntend < _complementBaseAngle) && Vector3.Dot (Vector3.Cross (Vector3.right, _ptBallEndLocal), Vector3.Cross (Vector3.right, ptEndLocal)) >= 0;
				_needsExtraAngle = _baseAngleSignedIntend > _baseAngle && _baseAngleSignedIntend < _complementBaseAngle;
			} else {
				_sameDirection = (_baseAngleSignedIntend <= _baseAngle || _baseAngleSignedIntend >= _complementBaseAngle) && ptEndLocal.x * _ptBallEndLocal.x >= 0;
				_needsExtraAngle = _sameDirection;
			}

			#endregion

			Vector2 _finalDir = (_touchdataGK.endPosition - _touchdataGK.startPostion).normalized;
			// Gives the swipe's tilt from horizontal, signed by its vertical part: (1,1) gives 45
			// and (-1,-1) gives -45. Math.Sign(0) is 0, so a flat swipe gives 0.
			float _angleUp = Vector2.Angle (_finalDir, Vector2.right * Mathf.Sign(_finalDir.x)) * System.Math.Sign (_finalDir.y);

			#region Bool declarations
			bool _heightCheck;
			bool _noUpFly = false;
			bool _noDownFly = false;
			// Positive when the ball arrives after the elapsed and extra time; the window below
			// bounds this value.
			float _extraBallETAGK = refereeMessageGK.ballETA - refereeMessageGK.time - refereeMessageGK.extraTime;
			// A ball more than 0.45 above or below the keeper's raised center needs a steep enough
			// swipe.
			bool isHighSide = _ptBallEndLocal.y > 0.45f;
			bool isLowSide = _ptBallEndLocal.y < -0.45f;
			_heightCheck = true;
			int _reactionTimePer1000Skill = 1;
			#endregion
			#region FlyAngle Sky

			if (isHighSide) {

				// The required tilt drops by 0.9 per glove level above 1 and by 1.25×strength.
				// With y = 1, skill 3 and strength 0.5, the swipe needs at least 30.575°.
				float _extraAngle = 32f + _ptBallEndLocal.y - (_gloveSkill - 1) * 0.9f - refereeMessageGK.lastShotStrength * 1.25f;
				
				if (refereeMessageGK.lastShotStrength > 0.85f) {
					_extraAngle -= _reactionTimePer1000Skill * 1.2f; 
				}
				
				_heightCheck = (_angleUp >= _extraAngle);
				if(!_heightCheck)
				{
					_noUpFly = true;
				}
			}
			#endregion
			#region FlyAngle Down

			if (isLowSide)
			{
				
				float _extraAngle = 35f;
				
				//Down ball has considerable extra angle and special angle needs
				if (refereeMessageGK.LastShotPositionIndex != 0) {
					_extraAngle += 5f;
				}
				// With y = -0.8, skill 1, strength 0 and position index 0, the limit is 34.2°, and
				// the swipe tilt must not exceed it.
				_extraAngle += (_ptBallEndLocal.y + (_gloveSkill-1) * 0.9f + refereeMessageGK.lastShotStrength * 1.25f);

				if (refereeMessageGK.lastShotStrength > 0.85f) {
					_extraAngle += _reactionTimePer1000Skill * 1.2f; 
				}
				_heightCheck = _angleUp <= _extraAngle;
				if (!_heightCheck)
				{
					_noDownFly = true;
				}
			}
			#endregion

			#region Sideways change
			// For balls more than 1 unit to the side, a matching direction also requires the
			// height check to pass.
			if (_sameDirection && Mathf.Abs(_ptBallEndLocal.x)>1f)
			{
				_sameDirection = _heightCheck;
			}


			#endregion

			#region PlungeTargetChange
			bool _isNearCenterX = false;

			// A ball near the center (|x| < 0.75, y ≤ 1.7) always counts as the same direction,
			// clears both height failures, and later widens the timing window.
			if (Mathf.Abs(_ptBallEndLocal.x) < 0.75f && _ptBallEndLocal.y<= 1.7f)
			{
				_isNearCenterX = true;
				_sameDirection = true;
				_noDownFly = false;
				_noUpFly = false;
			}

			// On a match, the dive aims at the perfect target. Otherwise, when the extra angle is
			// needed, only x snaps to it, and y is capped at 0.7 or raised to 1.9 after a failed
			// height check.
			if (_sameDirection)
			{
				_endPlungePos = refereeMessageGK.perfectPlungeTarget;
			}
			else if (_needsExtraAngle)
			{
				_endPlungePos.x = refereeMessageGK.perfectPlungeTarget.x;
				if (_noUpFly)
				{
					_endPlungePos.y = Mathf.Min(_endPlungePos.y,0.7f);
				}
				if (_noDownFly)
				{
					_endPlungePos.y = Mathf.Max(_endPlungePos.y,1.9f);
				}
			}
			#endregion

			// The base window is [0.24, 0.58]; glove skill widens both ends. Skill 4 gives [0.175,
			// 0.71]. Trick index 1 caps the upper bonus at 0.12 and lowers the upper end by 0.07.
			float _ballETAErrorUp = 0.58f;
			float _ballETAErrorDown = 0.24f;
			float _correctedByPlayerPowerUp = 0f;
			float _correctedByPlayerPowerDown = 0f;

			switch (_gloveSkill)
			{
			case 2:
				_correctedByPlayerPowerUp = 0.055f;
				_correctedByPlayerPowerDown = 0.03f;

				break;
			case 3:
				_correctedByPlayerPowerUp = 0.095f;
				_correctedByPlayerPowerDown = 0.05f;

				break;
			case 4:
				_correctedByPlayerPowerUp = 0.13f;
				_correctedByPlayerPowerDown = 0.065f;

				break;
			case 5:
				_correctedByPlayerPowerUp = 0.17f;
				_correctedByPlayerPowerDown = 0.09f;

				break;
			case 6:
				_correctedByPlayerPowerUp = 0.225f;
				_correctedByPlayerPowerDown = 0.125f;
				break;
			}

			if (refereeMessageGK.LastShotTrickIndex == 1) {
				_correctedByPlayerPowerUp = Mathf.Min(_correctedByPlayerPowerUp, 0.12f);
				_ballETAErrorUp -= 0.07f;
			}

			_ballETAErrorUp += _correctedByPlayerPowerUp;
			_ballETAErrorDown -= _correctedByPlayerPowerDown;
			float _lateralyFarAngle = 2.9f;
			float _lowAngleMax = 1.85f;
			float _heightMinAngle = 0.35f;

			// A shot strength of 0.85 or more extends the upper end by 0.25.
			if (refereeMessageGK.lastShotStrength >= 0.85f) {
				_ballETAErrorUp += 0.25f; //GK more anticipation
			}

			if (_isNearCenterX) {
				_ballETAErrorUp += 0.15f;
				_ballETAErrorDown -= 0.05f;
			} else {
				// Between |x| 2.9 and 3.41 the factor climbs from 0 to 1. |x| = 3.2 gives fac 0.21
				// and a factor of about 0.588, so the upper end drops by 0.0294 and the lower end
				// rises by 0.0188.
				if (Mathf.Abs (refereeMessageGK.lastShotFinalTarget.x) > _lateralyFarAngle) { //Final Multipliers
					float _finalLateralyFarAngle = 3.41f;
					float _fac = Mathf.Clamp01((_finalLateralyFarAngle-Mathf.Abs (refereeMessageGK.lastShotFinalTarget.x)));
					float _finalFactor = 1f- _fac/(_finalLateralyFarAngle-_lateralyFarAngle);
					float _finalSubstractEta = 0.05f;
					float _finalAddJump = 0.032f;
					_ballETAErrorUp -= _finalSubstractEta * _finalFactor;
					_ballETAErrorDown += _finalAddJump * _finalFactor;
				}
				if (refereeMessageGK.lastShotFinalTarget.y > _lowAngleMax) {

					//Final Multipliers
					float _finalLowAngleMax = 2.25f;
					// This uses the same scheme over y from 1.85 to 2.25; a low shot under 0.35
					// instead extends the upper end by 0.39.
					float _fac = Mathf.Clamp01(_finalLowAngleMax - Mathf.Abs(refereeMessageGK.lastShotFinalTarget.y));
					float _finalFactor = 1f- _fac/(_finalLowAngleMax-_lowAngleMax);
					float _finalSubstractEta = 0.05f;
					float _finalAddJump = 0.032f;
					_ballETAErrorUp -= _finalSubstractEta* _finalFactor;
					_ballETAErrorDown += _finalAddJump * _finalFactor;
				
				} else if (refereeMessageGK.lastShotFinalTarget.y < _heightMinAngle) {
					_ballETAErrorUp += 0.39f;
				}

			} 

			// The margin bounds are inclusive, and any shot beyond ShotIsVeryOut fails regardless
			// of timing.
			if (_sameDirection && _extraBallETAGK >= _ballETAErrorDown && _extraBallETAGK <= _ballETAErrorUp && !(ShotIsVeryOut(refereeMessageGK.lastShotFinalTarget)))
			{
				success = true;
			}

			// This send runs for every call that does not throw.
			ServerConnection.Instance.SendRefereeGolkeeperResponse (success);
		}
		
		/// <summary>
		/// Counts a target as far out when |x| exceeds 3.75 or y exceeds 2.34, in the same
		/// coordinates as lastShotFinalTarget.
		/// </summary>
		public static bool ShotIsVeryOut(Vector3 finalTarget)
		{
			return (Mathf.Abs (finalTarget.x) > 3.75f || finalTarget.y>2.34f);
		}


	}
}
