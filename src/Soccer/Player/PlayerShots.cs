using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Soccer.Stage;
using Soccer.Ball;

#if !UNITY_WEBGL
using Soccer;
#endif

namespace Soccer.Player
{
	[AddComponentMenu("Soccer/Player/PlayerShots")]
	public class PlayerShots : MonoBehaviour
	{
		public static bool UseCorrection = true;

		public enum Distance
		{
			Near,
			Mid,
			Far,
			Count,
			NUM = Count
		}

		public enum PositioningType
		{
			Normal,
			Left,
			Right,
			MiddleLeft,
			MiddleRight
		}

		public struct ShotData
		{
			public Distance		distance;
			public int 			positionIndex;
			public Vector3		start;
			public Vector3 		target;
			public Vector3		lateralForce;
			public float		flyingTime;
			public float		exitAngle;
			public float		strength;
			public bool			directShot;
			public int 			speed;
			public Vector3 		ballInterpolationOffset;
			public Vector3 		finalTarget;
			public int willHitWall;
			public bool			isSpecial;
		}

		public Distance	GetCurrentDistance()			{ return currDistance;	}

		public int		playerId;
		public Distance startDistance;
		public Transform striker = null;
		public int		NeedToMove;
		public int AINeedToMove;

		[HideInInspector]
		public float	speedPercent;
		[NonSerialized]
		public int		ballAccuracy = 1;
		[NonSerialized]
		public int		ballPower = 1;
		[NonSerialized]
		public int		ballCurve = 1;
		[NonSerialized]
		public int		ballFire = 1;
		public int		RealSpeed;

		public ShotData	lastShot;
		[NonSerialized]
		public int		trickIndex = 0;
		#region propertis
		private Distance				currDistance;
		private ShootPosition			shotStartPosition;
		private Vector3 				lastDestination;
		private Vector3 				lastShotTarget;

		public ShootPosition ShotStartPosition 			{ get { return shotStartPosition; } }

		private float					offsetAngle;
		private float					offsetDistance;
		private bool					moveDirection;
		private int						movesCounter;
		private string					animName;

		public int		animId;

		public Vector3		prevStartPosition { get; private set; }
		public Vector3		startPosition { get; private set; }
		public Vector3		direction { get; private set; }
		public Plane		fieldPlane { get; private set; }
		public Plane		ballPlane { get; private set; }
		public Plane		goalPlane { get; private set; }
		public Rect			goalArea { get; private set; }

		private ParticleSystem			exclamationMark;
		private ParticleSystem			redBlueIndicator;

		public int redBlueColor;
		#endregion

		#region Private
		private void ResetStartPosition(GameplayManager.StateData data)
		{
			int id = -1;
			if(shotStartPosition != null)
				id = shotStartPosition.index;

			if (id == -1)
			{
				ShootPositionsGroup pos = null;
				GameObject[] objs = GameObject.FindGameObjectsWithTag("ShotStartPositions" + currDistance.ToString());
				foreach (GameObject g in objs)
				{
					pos = g.GetComponent<ShootPositionsGroup>();
					if (pos.gameType == data.gameType || (pos.gameType == GameplayManager.GameType.PenaltyKicks && data.gameType == GameplayManager.GameType.MiniGame && data.miniGameType == GameplayManager.MiniGameType.Goalkeeper))
					{
						break;
					}
				}

				if(Manager<GameplayManager>.Get().GetStateData().gameType == GameplayManager.GameType.PenaltyKicks && 
				    !Manager<TutorialManager>.Get().IsInState(typeof(GoalkeepingTutorial)) && 
				    !Manager<TutorialManager>.Get().IsInState(typeof(ShootingRaceTutorial)))
				{
					if(data.positioningType == PositioningType.MiddleLeft)
					{
						shotStartPosition = pos.head.next;
						moveDirection = false;	
					}
					else if(data.positioningType == PositioningType.MiddleRight)
					{
						shotStartPosition = pos.head.next;
						moveDirection = true;
					}
					else if(data.positioningType == PositioningType.Left)
					{
						shotStartPosition = pos.head;
						moveDirection = true;	
					}
					else if(data.positioningType == PositioningType.Right)
					{
						shotStartPosition = pos.tail;
						moveDirection = false;
					}
					else
					{
						shotStartPosition = moveDirection ? pos.head : pos.tail;
					}
						
				}
				else
				{
					shotStartPosition = moveDirection ? pos.head : pos.tail;
				}
			}
			else
			{
				shotStartPosition = null;

				GameObject[] objs = GameObject.FindGameObjectsWithTag("ShotStartPositions" + currDistance.ToString());
				foreach(GameObject g in objs)
				{
					ShootPositionsGroup pos = g.GetComponent<ShootPositionsGroup>();
					if((pos.gameType == GameplayManager.GameType.PenaltyKicks && data.gameType == GameplayManager.GameType.SimpleGame) || (pos.gameType == GameplayManager.GameType.SimpleGame && data.gameType == GameplayManager.GameType.PenaltyKicks))
					   continue;
						
					ShootPosition tmp = pos.head;
					do
					{
						if(tmp.index == id)
						{
							shotStartPosition = tmp;
							break;
						}

						tmp = tmp.next;
					}while(tmp != pos.head);

					if(shotStartPosition != null)
						break;
				}
			}
		}

		private void clampDirection(Transform goalCenter, ref Vector3 finalDir, out float distanceMin, out float distanceMax, bool aiEnabled)
		{
			Vector3 start = shotStartPosition.GetPosition(goalCenter.position, offsetAngle, playerId, offsetDistance);
			Vector3	leftPole = goalCenter.TransformPoint(Vector3.right * 7.32f * 0.495f) - start;	leftPole.y = 0; distanceMin = leftPole.magnitude; leftPole *= (1/distanceMin);
			Vector3 middlePole = goalCenter.position - start;								middlePole.y = 0; float middleDist = middlePole.magnitude; middlePole *= (1 / middleDist);
			Vector3 rightPole = goalCenter.TransformPoint(Vector3.right * 7.32f * -0.495f) - start; rightPole.y = 0; distanceMax = rightPole.magnitude; rightPole *= (1 / distanceMax);

			if(distanceMin > distanceMax)
			{
				float swap = distanceMin;
				distanceMin = distanceMax;
				distanceMax = swap;
			}

			distanceMin = Mathf.Min(middleDist, distanceMin);
			distanceMax = Mathf.Max(middleDist, distanceMax);
			
			float MAX_ERROR_ANGLE = 0;
			switch(currDistance)
			{
			case Distance.Near:
				MAX_ERROR_ANGLE = Soccer.shotMaxAngleErrorNear;
				break;
			case Distance.Mid:
				MAX_ERROR_ANGLE = Soccer.shotMaxAngleErrorMid;
				break;
			case Distance.Far:
				MAX_ERROR_ANGLE = Soccer.shotMaxAngleErrorFar;
				break;
			}

			if(!aiEnabled && PlayerShots.UseCorrection)
			{
				leftPole = Quaternion.AngleAxis(Soccer.shotAngleTargetOffset, Vector3.up) * leftPole;
				rightPole = Quaternion.AngleAxis(-Soccer.shotAngleTargetOffset, Vector3.up) * rightPole;
			}

			float xCorrection = leftPole.x * finalDir.z - finalDir.x * leftPole.z;
			Quaternion dirCorrection = Quaternion.identity;

			if(xCorrection > 0)
			{
				float cos = leftPole.x * finalDir.x + leftPole.z * finalDir.z;
				float angle = Mathf.Atan2(xCorrection, cos) * Mathf.Rad2Deg;
				float halfExceding = Mathf.Max(-MAX_ERROR_ANGLE, -angle * 0.5f);
				dirCorrection = Quaternion.Euler(0, angle + halfExceding, 0);
			}
			else
			{
				xCorrection = rightPole.x * finalDir.z - finalDir.x * rightPole.z;
				if (xCorrection < 0)
				{
					float cos = rightPole.x * finalDir.x + rightPole.z * finalDir.z;
					float angle = Mathf.Atan2(xCorrection, cos) * Mathf.Rad2Deg;
					float halfExceding = Mathf.Min(MAX_ERROR_ANGLE, -angle * 0.5f);
					dirCorrection = Quaternion.Euler(0, angle + halfExceding, 0);
				}
			}
			
			finalDir = dirCorrection * finalDir;
		}
		#endregion

		public void OnStartGame(GameplayManager.StateData data)
		{
			shotStartPosition = null;
			NeedToMove = 0;
			AINeedToMove = 0;

			if(data.useWall)
			{
				if(data.gameType == GameplayManager.GameType.PenaltyKicks || (data.gameType == GameplayManager.GameType.MiniGame && data.miniGameType == GameplayManager.MiniGameType.Goalkeeper))
				{
					currDistance = Distance.Mid;
				}
				else
				{
					currDistance = (Distance)startDistance;
				}

				moveDirection = true;
				System.Random rnd = new System.Random(data.randomSeed);
				moveDirection = rnd.Next(0, 100) > 50;
				movesCounter = 0;
			}
			else
			{
				if(data.gameType == GameplayManager.GameType.PenaltyKicks || (data.gameType == GameplayManager.GameType.MiniGame && data.miniGameType == GameplayManager.MiniGameType.Goalkeeper))
				{
					currDistance = Distance.Mid;
				}
				else
				{
					currDistance = (Distance)startDistance;
				}

				moveDirection = ((data.gameType == GameplayManager.GameType.PenaltyKicks || (data.gameType == GameplayManager.GameType.MiniGame && data.miniGameType == GameplayManager.MiniGameType.Goalkeeper)) ? (true) : (0 == playerId));
				movesCounter = 0;
			}

			ResetStartPosition(data);
			shotStartPosition.PlacePlayer(data, playerId, out offsetAngle, out offsetDistance);

			if (data.otherPlayerShots == this)
			{
				exclamationMark = striker.Find("EsclamationMark").GetComponent<ParticleSystem>();
				redBlueIndicator = striker.Find("RedBlueIndicator").GetComponent<ParticleSystem>();
			}

			if (striker != null)
				striker.gameObject.SetActive(data.gameType == GameplayManager.GameType.PenaltyKicks || data.useStriker);
		}

		public void PrepareNewShot(GameplayManager.StateData data)
		{
			Vector3 start 	= shotStartPosition.GetPosition(data.goalCenter.position, offsetAngle, playerId, offsetDistance);			start.y = 0;
			Vector3 target 	= data.goalCenter.position;
			Vector3 dir 	= target - start;																						dir.y = 0;										dir.Normalize();

			prevStartPosition 	= startPosition;
			startPosition 		= start;
			direction 			= dir;
			trickIndex			= 0;

			fieldPlane 			= new Plane(Vector3.up, data.fieldCenter.position + Vector3.up * 0.126f);
			ballPlane 			= new Plane(-dir, start);
			goalPlane 			= new Plane(data.goalCenter.forward, data.goalCenter.position);
			goalArea 			= new Rect(target.x - 7.32f * 0.5f + 0.126f, target.y, 7.32f - 0.126f * 2, 2.44f - 0.126f);
		}

		public void PlaceStriker(bool isPlayer, GameplayManager.StateData data, bool resetHeadPos = true)
		{
			striker.position = startPosition;
			striker.rotation = Quaternion.LookRotation(direction);
			Manager<global::Soccer.Targets.TargetsManager>.Get().OnPlayerPositionChanged();

			if(data.gameType == GameplayManager.GameType.PenaltyKicks || (data.gameType == GameplayManager.GameType.MiniGame && data.miniGameType == GameplayManager.MiniGameType.Goalkeeper))
			{
				striker.localScale = Vector3.one * (isPlayer ? 0.9f : 1.131f);

				if(!isPlayer && data.otherPlayerShots.shotStartPosition.index == 0)
				{
					striker.localScale *= 1.01f;
				}

				if (!isPlayer && resetHeadPos)
				{
					switch (data.otherPlayerShots.shotStartPosition.index)
					{
						case 0:
							striker.GetComponent<LookAtShotPos>().SetShotPos(new Vector3(-0.8f, 1f, 0f), true);
							break;
						case 1:
							striker.GetComponent<LookAtShotPos>().SetShotPos(new Vector3(-0.25f, 1f, 0f), true);
							break;
						case 2:
							striker.GetComponent<LookAtShotPos>().SetShotPos(new Vector3(-1.85f, 1f, 0f), true);
							break;
					}
				}
			}
			else
			{
				striker.localScale = Vector3.one * (isPlayer ? 0.9f : 0.9f);
			}

			bool shotPos = PlayerPrefs.GetInt(Soccer.shotPos) == 1;
			string anim = "Idle";

			if (data.gameType == GameplayManager.GameType.PenaltyKicks || (data.gameType == GameplayManager.GameType.MiniGame && data.miniGameType == GameplayManager.MiniGameType.Goalkeeper))
			{
				anim = shotPos ? (isPlayer ? "Idle_Reversed" : "Idle") : (isPlayer ? "Idle" : "Idle");
			}
			else
			{
				anim = shotPos ? (isPlayer ? "Idle_Reversed" : "Idle") : (isPlayer ? "Idle" : "Idle_Reversed");
			}

			animator.Play(anim, 0, 0);
			animator.Update(0);

			if (!isPlayer && exclamationMark != null && redBlueIndicator != null)
			{
				exclamationMark.Stop();
				redBlueIndicator.Stop();
			}

			if (isPlayer)
			{
				UIRoot.Instance.IngamePage.HidePlayerPointsNotice();
			}

			if(isPlayer || (data.gameType == GameplayManager.GameType.PenaltyKicks || (data.gameType == GameplayManager.GameType.MiniGame && data.miniGameType == GameplayManager.MiniGameType.Goalkeeper)))
				WeatherManager.Instance.OnPlayerPositionChanged(striker.transform, isPlayer, true);
		}

		public bool IsFastShot(float strength)
		{
			return strength > 0.8f;
		}

		public void PrepareAnimFromNetwork(GameplayManager.StateData data, int animId)
		{
			bool shotPos = PlayerPrefs.GetInt(Soccer.shotPos) == 1;
			bool isPenaltyShot = data.gameType == GameplayManager.GameType.PenaltyKicks || (data.gameType == GameplayManager.GameType.MiniGame && data.miniGameType == GameplayManager.MiniGameType.Goalkeeper);
			bool isPlayer = data.playerShots == this;

			if (isPenaltyShot)
			{
				SoccerAnalyticsEvents.Instance.OnKicksSpecialMovePrepared(Soccer.shotAnimationsPenalty[animId].specialMove);

				animName = Soccer.shotAnimationsPenalty[animId].name;
			}
			else
			{
				animName = Soccer.shotAnimations[animId].name;

				if (!shotPos)
				{
					animName += "_Reversed";
				}
			}

			bool hasToLookAtTarget = (!isPlayer || Soccer.shotAnimationsPenalty[animId].fakeLook) && Soccer.shotAnimationsPenalty[animId].lookAtTarget;

			if (hasToLookAtTarget)
			{
				if (isPenaltyShot && !lastShot.directShot)
				{
					Debug.Log("OPP SHOT" + lastShot.lateralForce.x + "sqr" + lastShot.lateralForce.sqrMagnitude);
					striker.GetComponent<LookAtShotPos>().SetShotPos(lastShot.target, false);
				}
				else
				{
					striker.GetComponent<LookAtShotPos>().SetShotPos(lastShot.finalTarget, false);
				}

				striker.GetComponent<LookAtShotPos>().reversed = Soccer.shotAnimationsPenalty[animId].fakeLook;
			}

			this.animId = animId;
		}

		private IEnumerator ShowExclamationMark(float delay)
		{
			yield return new WaitForSeconds(delay);
			exclamationMark.Play();
		}

		public IEnumerator ShowRedBlueIndicator(float delay)
		{
			yield return null;

			while (UIRoot.Instance.IngamePage.IsCountdownActive())
			{
				yield return null;
			}

			redBlueColor = UnityEngine.Random.Range(0f, 1f) < Manager<GameplayManager>.Get().GetStateData().miniGameData.redBlueConfig.blueChance ? 0 : 1;

			redBlueIndicator.Stop();

			if (redBlueColor == 0)
			{
				var main = redBlueIndicator.main;
				main.startColor = new Color(0, 0.27058825f, 1, 1);
			}
			else
			{
				var main = redBlueIndicator.main;
				main.startColor = new Color(0.8156863f, 0.09411765f, 0.12156863f);
			}

			redBlueIndicator.Play();
		}

		public void PrepareAnim(GameplayManager.StateData data, out int animId, float speed = -1)
		{
			bool shotPos = PlayerPrefs.GetInt(Soccer.shotPos) == 1;
			bool isPenaltyShot = data.gameType == GameplayManager.GameType.PenaltyKicks || (data.gameType == GameplayManager.GameType.MiniGame && data.miniGameType == GameplayManager.MiniGameType.Goalkeeper);
			bool isPlayer = data.playerShots == this;

			bool hasToPlayTricks = (trickIndex > 0);
			bool isFastShot		= IsFastShot(speed >= 0 ? speed : lastShot.strength);

			bool useSpecial = data.useSpecialMove || (data.gameType == GameplayManager.GameType.MiniGame && data.miniGameData.minigameType == GameplayManager.MiniGameType.Goalkeeper);

			if (hasToPlayTricks && useSpecial)
			{
				animId = 1 + trickIndex;
			}
			else
			{
				animId = isFastShot ? 1 : 0;
			}

			if (isPenaltyShot)
			{
				if (animId < Soccer.shotAnimationsPenalty.Length)
				{
					animName = Soccer.shotAnimationsPenalty[animId].name;
					SoccerAnalyticsEvents.Instance.OnKicksSpecialMovePrepared(Soccer.shotAnimationsPenalty[animId].specialMove);
					if(shotPos && isPlayer)
					{
						animName += "_Reversed";
					}
				}
			}
			else if (animId < Soccer.shotAnimations.Length)
			{
				animName = Soccer.shotAnimations[animId].name;

				if ((isPlayer && shotPos) || (!isPlayer && !shotPos))
				{
					animName += "_Reversed";
				}
			}

			this.animId = animId;

			int lookId = Mathf.Min(animId, Soccer.shotAnimationsPenalty.Length - 1);
			bool hasToLookAtTarget = (!isPlayer || Soccer.shotAnimationsPenalty[lookId].fakeLook) && Soccer.shotAnimationsPenalty[lookId].lookAtTarget;

			if (hasToLookAtTarget)
			{
				if (isPenaltyShot && !lastShot.directShot)
				{
					striker.GetComponent<LookAtShotPos>().SetShotPos(lastShot.target, false);
				}
				else
				{
					striker.GetComponent<LookAtShotPos>().SetShotPos(lastShot.finalTarget, false);
				}

				bool redBlueCase = data.gameType == GameplayManager.GameType.MiniGame && data.miniGameType == GameplayManager.MiniGameType.Goalkeeper && UnityEngine.Random.Range(0, 1f) > 0.5f && data.miniGameData.redBlueConfig.blueChance < 1 && data.miniGameData.redBlueConfig.useRedBlue;

				striker.GetComponent<LookAtShotPos>().reversed = Soccer.shotAnimationsPenalty[lookId].fakeLook || redBlueCase;
			}

			lastShot.isSpecial = animId > 1;
		}

		public void PrepareAnimBot(GameplayManager.StateData data, float strength, Vector3 finalTarget)
		{
			bool shotPos = PlayerPrefs.GetInt(Soccer.shotPos) == 1;
			bool isPenaltyShot = data.gameType == GameplayManager.GameType.PenaltyKicks || (data.gameType == GameplayManager.GameType.MiniGame && data.miniGameType == GameplayManager.MiniGameType.Goalkeeper);

			bool hasToPlayTricks = (trickIndex > 0);
			bool isFastShot = IsFastShot(strength);

			bool useSpecial = data.useSpecialMove || (data.gameType == GameplayManager.GameType.MiniGame && data.miniGameData.minigameType == GameplayManager.MiniGameType.Goalkeeper);

			if (hasToPlayTricks && useSpecial)
			{
				animId = 1 + trickIndex;
			}
			else
			{
				animId = isFastShot ? 1 : 0;
			}

			if (isPenaltyShot)
			{
				if (animId < Soccer.shotAnimationsPenalty.Length)
				{
					animName = Soccer.shotAnimationsPenalty[animId].name;
					SoccerAnalyticsEvents.Instance.OnKicksSpecialMovePrepared(Soccer.shotAnimationsPenalty[animId].specialMove);
				}
			}
			else if (animId < Soccer.shotAnimations.Length)
			{
				animName = Soccer.shotAnimations[animId].name;

				if (!shotPos)
				{
					animName += "_Reversed";
				}
			}
		}

		public void ComputeHeadDirectionBot(GameplayManager.StateData data)
		{
			bool hasToLookAtTarget = Soccer.shotAnimationsPenalty[animId].lookAtTarget;
			bool isPenaltyShot = data.gameType == GameplayManager.GameType.PenaltyKicks || (data.gameType == GameplayManager.GameType.MiniGame && data.miniGameType == GameplayManager.MiniGameType.Goalkeeper);

			if (hasToLookAtTarget)
			{
				if (isPenaltyShot && !lastShot.directShot)
				{
					striker.GetComponent<LookAtShotPos>().SetShotPos(lastShot.target, false);
				}
				else
				{
					striker.GetComponent<LookAtShotPos>().SetShotPos(lastShot.finalTarget, false);
				}

				bool redBlueCase = data.gameType == GameplayManager.GameType.MiniGame && data.miniGameType == GameplayManager.MiniGameType.Goalkeeper && UnityEngine.Random.Range(0, 1f) > 0.5f && data.miniGameData.redBlueConfig.blueChance < 1 && data.miniGameData.redBlueConfig.useRedBlue;

				striker.GetComponent<LookAtShotPos>().reversed = Soccer.shotAnimationsPenalty[animId].fakeLook || redBlueCase;
			}
		}

		public float PlayShotTutorial()
		{
			float impactTime = Soccer.shotAnimationsPenalty[animId].impactTime;
			animator.speed = Soccer.shotAnimationsPenalty[animId].animationSpeed;
			animator.Play(animName, 0, 0);
			animator.Update(0);

			return impactTime / animator.speed;
		}

		public float GetShotDurationFK()
		{
			float impactTime = Soccer.shotAnimationsPenalty[animId].impactTime;
			return impactTime / Soccer.shotAnimationsPenalty[animId].animationSpeed;
		}

		public float PlayShot(GameplayManager.StateData data, float extraDelay, float startTime)
		{
			if(data.gameType == GameplayManager.GameType.PenaltyKicks || (data.gameType == GameplayManager.GameType.MiniGame && data.miniGameData.minigameType == GameplayManager.MiniGameType.Goalkeeper))
			{
				float impactTime 	= Soccer.shotAnimationsPenalty[animId].impactTime;
				animator.speed = Soccer.shotAnimationsPenalty[animId].animationSpeed;
				animator.Play(animName, 0, 0);
				animator.Update(0);

				return impactTime / animator.speed;
			}
			else
			{
                float impactTime    = Soccer.shotAnimations[Mathf.Min(animId, Soccer.shotAnimations.Length - 1)].impactTime;
				float t = impactTime / (impactTime + extraDelay - startTime);
				
				if (t < 1.2f && t > 0)
				{
					animator.speed = t;
					animator.Play(animName, 0, 0);
					animator.Update(0);
					
					return impactTime / animator.speed;
				}
				else
				{
					animator.speed = 1;
					animator.Play(animName, 0, 0);
					animator.Update(0);
					AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
					float offset = startTime <= info.length ? startTime : info.length;
					animator.Play(animName, 0, offset / info.length);
					animator.Update(0);
				
					return (impactTime - startTime) / animator.speed;
				}
			}
		}
		public void PlayShotStartAnim()
		{
			bool isPlayer = Manager<GameplayManager>.Get().GetStateData().playerShots.playerId == playerId;
			bool shotPos = PlayerPrefs.GetInt(Soccer.shotPos) == 1;
			animator.Play(shotPos ? (isPlayer ? "Shot_Start_Reversed" : "Shot_Start") : (isPlayer ? "Shot_Start" : "Shot_Start_Reversed"), 0, 0);
			animator.Update(0);
		}

		public void SetAnimSwipeSpeed(float speed)
		{
			animator.SetBool("IsWeak", speed < 10);
		}

		public float GetAnimDelay(GameplayManager.StateData data)
		{
			return 0.233f / animator.speed;
		}

		public float PlayShot(GameplayManager.StateData data)
		{
			return PlayShot(data, 0, 0);
		}

		public float PlayShot(GameplayManager.StateData data, float extraDelay)
		{
			return PlayShot(data, extraDelay, 0);
		}

		public void ComputeShotData(GameplayManager.StateData stateData, BallPhysics ball = null)
		{
			if(!stateData.isPractice)
			{
				RefereeAdditionalData.LastRefereeAdditionalData = new RefereeAdditionalData();
				RefereeAdditionalData.LastRefereeAdditionalData.gameType = stateData.gameType;
				RefereeAdditionalData.LastRefereeAdditionalData.ballId = Manager<BallsManager>.Get().CurrentBall != null ? Manager<BallsManager>.Get().CurrentBall.ID : 5000;
				RefereeAdditionalData.LastRefereeAdditionalData.ballLevel = Manager<BallsManager>.Get().CurrentBall != null ? Manager<BallsManager>.Get().CurrentBall.Level : 1;
			}

			Camera cam = stateData.cameraManager.cam;
			
			PlayerInputs.TouchData touch = stateData.playerInputs.lastTouch;
			BallPhysics ballPhysics = (ball == null ? stateData.ballPhysics : ball);
			Vector3 historyPos = ballPhysics.GetHistoryPositionInTime(touch.duration);
			Vector3 ballPos = ballPhysics.physicsEnabled ? (historyPos == Vector3.zero ? ballPhysics.transform.position : historyPos) : ballPhysics.transform.position;
			Vector3 strikerPos = stateData.playerShots.striker.position + Vector3.up * 0.126f;
			
			Vector2 startOffset = (Vector2)cam.WorldToScreenPoint(ballPos) - touch.startPostion;
			Ray ballRayFromStart 	= cam.ScreenPointToRay((Vector3)touch.startPostion  + (Vector3)startOffset);
			Ray ballRayFromEnd 		= cam.ScreenPointToRay(touch.endPosition);
			float distFromStart, distFromEnd;
			ballPlane.Raycast(ballRayFromStart, out distFromStart);
			Vector3 offStart = ballRayFromStart.GetPoint(distFromStart) - ballPos;

			bool hasBallIntersection 	= ballPlane.Raycast(ballRayFromEnd, out distFromEnd);

			Vector3 offEnd = ballRayFromEnd.GetPoint(distFromEnd) - offStart;
			ballRayFromEnd.direction = (offEnd - ballRayFromEnd.origin).normalized;

			float distFromField, distFromGoal;
			bool hasFieldIntersection 	= fieldPlane.Raycast(ballRayFromEnd, out distFromField);
			bool hasGoalIntersection	= goalPlane.Raycast(ballRayFromEnd, out distFromGoal);
			
			Vector3 destination;
			
			if (!hasFieldIntersection)			destination = ballRayFromEnd.GetPoint(distFromGoal);
			else								destination = ballRayFromEnd.GetPoint(Mathf.Min(distFromField, distFromGoal));
			
			lastDestination = destination;
			
			if(!stateData.isPractice)
				RefereeAdditionalData.LastRefereeAdditionalData.lastDestination = lastDestination;
			
			Vector3 finalDir = destination - ballPos;															finalDir.y = 0;		finalDir.Normalize();
			float distanceMin, distanceMax;
			clampDirection(stateData.goalCenter, ref finalDir, out distanceMin, out distanceMax, false); 
			
			float distanceToGoal;
			Ray dirRay = new Ray(ballPos, finalDir);
			goalPlane.Raycast(dirRay, out distanceToGoal);
			float angleInputFactor = (distanceToGoal - distanceMin) / (distanceMax - distanceMin);
			
			float speedMin, speedMax;
			const float MIN_TOUCH_LENGTH = 0.3f;
			float postLimit = MIN_TOUCH_LENGTH / touch.duration;
			if (touch.duration < MIN_TOUCH_LENGTH)
			{
				postLimit += touch.length * 2;
				postLimit += Mathf.Abs(touch.lateralInput) * 0.038f;
			}
			if(touch.length < 0.7f) postLimit *= 0.85f;
			
			float maxPostLimit = 9.54f;
			if (stateData.gameType == GameplayManager.GameType.SimpleGame || (stateData.gameType == GameplayManager.GameType.MiniGame && stateData.miniGameType == GameplayManager.MiniGameType.ZodiacRace))
				maxPostLimit = 9.5f;
			
			float minPostLimit = 0.73f;
			if (InputUtils.screenInches > 5f)	maxPostLimit -= (InputUtils.screenInches - 5f) * 0.5f;
			else if (touch.duration > 0.3f) 	maxPostLimit = 2f;
			postLimit = Mathf.Clamp(postLimit, minPostLimit, maxPostLimit);
			float minPLimit01t = (postLimit - minPostLimit) / (maxPostLimit - minPostLimit);
			PrepareAnim(stateData, out animId, minPLimit01t);
			
			if(stateData.gameType == GameplayManager.GameType.PenaltyKicks)
			{
				animId = Mathf.Clamp(animId, 0, Soccer.shotAnimationsPenalty.Length-1);
			}
			else
			{
				animId = Mathf.Clamp(animId, 0, Soccer.shotAnimations.Length-1);
			}
			
			Soccer.ShotAnim shot = (stateData.gameType == GameplayManager.GameType.PenaltyKicks ? Soccer.shotAnimationsPenalty[animId] : Soccer.shotAnimations[animId]);
			float perfectSpeed = ShotsUtils.GetPerfectTouchSpeed(stateData.gameType, currDistance, shot, shotStartPosition.index, angleInputFactor, ballPower, ballCurve, ballAccuracy, out speedMin, out speedMax, touch.lateralInput);

			float minFactor = Mathf.Clamp(perfectSpeed * speedMin / touch.speed, speedMin, speedMax);
			minFactor = Mathf.Lerp(speedMax, speedMin, minPLimit01t);
			float sp1 = speedMax - speedMin;
			float sp2 = minFactor - speedMin;

			speedPercent = sp2 * 100 / (float)sp1;

			float adjustY = Math.Min(startOffset.y * InputUtils.screenToUnits, 0f);

			if (!stateData.isPractice)
			{
				RefereeAdditionalData.LastRefereeAdditionalData.adjustYval = adjustY;
				RefereeAdditionalData.LastRefereeAdditionalData.screenToUnits = InputUtils.screenToUnits;
				RefereeAdditionalData.LastRefereeAdditionalData.screenInches = InputUtils.screenInches;
				RefereeAdditionalData.LastRefereeAdditionalData.screenSize = new Vector2(Screen.width, Screen.height);
			}

			float exitAngleMax, exitAngleMin;
			float gHeight = ShotsUtils.GetShotHeight(stateData.gameType, currDistance, touch.endPosition.y - touch.startPostion.y - (adjustY > -0.65f ? startOffset.y : 0)); 
			
			ShotsUtils.GetExitAngles(stateData.gameType, currDistance, shot, gHeight, out exitAngleMax, out exitAngleMin);
			
			float exitAngle = Mathf.Lerp(exitAngleMin, exitAngleMax, Mathf.InverseLerp(speedMin, speedMax, minFactor));
			
			int currCurve = ballCurve;
			float lateralForceMedio = ShotsUtils.GetLateralForce(currCurve, stateData.gameType, shot, touch.lateralInput, distanceToGoal, minFactor, currDistance);
			lateralForceMedio /= (minFactor * minFactor);
			
			float slowingDownEffect = 0;
			
			if (Mathf.Abs(touch.lateralInput) > 40)
			{
				float parameter = (100 - speedPercent - 70) / 15f;
				parameter = Mathf.Clamp01(parameter);
				slowingDownEffect = Mathf.Lerp(0, 0.55f, parameter);
				slowingDownEffect -= (currCurve * 0.035f);
				if (slowingDownEffect <= 0) slowingDownEffect = 0;
			}
			
			lateralForceMedio *= (float)(1 - slowingDownEffect);
			
			float lateralImpulse = 0.5f * lateralForceMedio * minFactor * minFactor;
			
			bool directShot = false;
			
			Vector3 sideDir = Vector3.Cross(ballPlane.normal, Vector3.up).normalized;
			
			Vector3 finalTarget = dirRay.GetPoint(distanceToGoal);
			
			Vector3 shotTarget = finalTarget - sideDir * lateralImpulse;

			finalTarget.y = shotTarget.y = gHeight;

			if (shot.specialMove == Soccer.specialMoves.panenka)
			{
				gHeight = Mathf.Max(shotTarget.y, 0.7f);
				finalTarget.y = shotTarget.y = gHeight;
			}

			float directShotHeight = 0.53f;
			if (stateData.gameType == GameplayManager.GameType.PenaltyKicks)
			{
				directShotHeight = 0.36f;
			}
			
			if (gHeight - ballPos.y < directShotHeight)
			{
				finalTarget.y = shotTarget.y = ballPos.y;
				minFactor *= 1 + Soccer.directShotSlowdown;
				directShot = true;
			}

			Vector3 autoAimOffset = Vector3.zero;

			if (stateData.gameType == GameplayManager.GameType.SimpleGame || (stateData.gameType == GameplayManager.GameType.MiniGame && stateData.miniGameType == GameplayManager.MiniGameType.ZodiacRace))
			{
				float impactTime = Soccer.shotAnimations[IsFastShot(1 - Mathf.InverseLerp(speedMin, speedMax, minFactor)) ? 1 : 0].impactTime;
				autoAimOffset = stateData.targetsManager.GetAutoAimOffset(finalTarget, ballAccuracy, Manager<GameplayManager>.Get().GetMatchTime() + minFactor + impactTime);
				shotTarget += autoAimOffset;

				if (!stateData.isPractice)
					RefereeAdditionalData.LastRefereeAdditionalData.autoAimOffset = autoAimOffset;
			}
			else if (stateData.gameType == GameplayManager.GameType.MiniGame && stateData.miniGameType == GameplayManager.MiniGameType.Crossbar)
			{
				float impactTime = Soccer.shotAnimations[IsFastShot(1 - Mathf.InverseLerp(speedMin, speedMax, minFactor)) ? 1 : 0].impactTime;
				autoAimOffset = Manager<CrossbarChallengeManager>.Get().GetAutoAimOffset(finalTarget, ballAccuracy, Manager<GameplayManager>.Get().GetMatchTime() + minFactor + impactTime);
				shotTarget += autoAimOffset;
			}
			else
			{
				float offsetX = UnityEngine.Random.Range(0.368f, 0.52f);
				float offsetY = UnityEngine.Random.Range(0.158f, 0.25f);
				float accuracyFactor = 1;
				float postRange = 0;
				float crossbarRange = 0;

				switch (ballAccuracy)
				{
					case 2:
						accuracyFactor = 0.85f;
						break;
					case 3:
						accuracyFactor = 0.74f;
						break;
					case 4:
						accuracyFactor = 0.65f;
						break;
					case 5:
						accuracyFactor = 0.54f;
						postRange = 0.04f;
						crossbarRange = 0.03f;
						break;
					case 6:
						accuracyFactor = 0.44f;
						postRange = 0.09f;
						crossbarRange = 0.06f;
						break;
					case 7:
						accuracyFactor = 0.31f;
						postRange = 0.185f;
						crossbarRange = 0.105f;
						break;
					case 8:
						accuracyFactor = 0.2f;
						postRange = 0.265f;
						crossbarRange = 0.135f;
						break;
					case 9:
						accuracyFactor = 0.1f;
						postRange = 0.335f;
						crossbarRange = 0.185f;
						break;
					case 10:
						accuracyFactor = 0f;
						postRange = 0.43f;
						crossbarRange = 0.24f;
						break;
				}

				float power = 100 - speedPercent;
				if (power >= 85)
				{
					accuracyFactor *= 1 + power * 0.0056f;
				}

				offsetX *= accuracyFactor;
				offsetY *= accuracyFactor;

				float signX = UnityEngine.Random.Range(0, 100) >= 50 ? 1 : -1;
				float signY = UnityEngine.Random.Range(0, 100) >= 50 ? 1 : -1;

				if (directShot)
				{
					offsetY = 0;
					offsetX *= 1.11f;
				}

				shotTarget += new Vector3(offsetX * signX, offsetY * signY);
				finalTarget += new Vector3(offsetX * signX, offsetY * signY);

				float rightPost = 3.5f;
				float leftPost = 3.5f;
				float curveCorrection = 0.125f;

				switch (shotStartPosition.index)
				{
					case 0:
						rightPost = leftPost = 3.57f;
						curveCorrection = 0.1255f;
						break;
					case 1:
						rightPost = 3.58f;
						leftPost = 3.45f;
						curveCorrection = 0.117f;
						break;
					case 2:
						rightPost = 3.45f;
						leftPost = 3.58f;
						curveCorrection = 0.117f;
						break;
				}

				bool nearPost = (postRange > 0 && finalTarget.x < 0 && Mathf.Abs(finalTarget.x) > leftPost && Mathf.Abs(finalTarget.x) < leftPost + postRange)
				                || (finalTarget.x > 0 && Mathf.Abs(finalTarget.x) > rightPost && Mathf.Abs(finalTarget.x) < rightPost + postRange);
				float ratio;

				if (nearPost)
				{
					float curve = lateralForceMedio;
					if (Mathf.Abs(curve) < 2)
					{
						curve = 0;
					}
					curve = Mathf.Clamp(curve, 0, 7);

					if (finalTarget.x < 0)
					{
						ratio = (leftPost - Mathf.Abs(curve) * curveCorrection) / Mathf.Abs(finalTarget.x);
						finalTarget.x *= ratio;
						shotTarget.x *= ratio;
					}
					else
					{
						ratio = (rightPost - Mathf.Abs(curve) * curveCorrection) / Mathf.Abs(finalTarget.x);
						finalTarget.x *= ratio;
						shotTarget.x *= ratio;
					}
				}

				float crossbarHeight = 2.187f;
				if (power >= 77)
				{
					crossbarHeight = 2.285f;
				}

				if (crossbarRange > 0 && Mathf.Abs(finalTarget.x) < 4 && finalTarget.y > crossbarHeight && finalTarget.y < crossbarHeight + crossbarRange)
				{
					ratio = crossbarHeight / finalTarget.y;
					finalTarget.y *= ratio;
					shotTarget.y *= ratio;
				}
			}

			lastShotTarget = shotTarget;
			
			RealSpeed = Manager<GameplayManager>.Get().calculateSpeed(speedPercent, true, stateData);

			stateData.playerShots.RealSpeed = RealSpeed;
			Manager<GameplayManager>.Get().ToggleTouchSpeed(true, true); 
			
			lastShot = new ShotData
			(){ distance = currDistance
				, positionIndex = shotStartPosition.index
				, start = strikerPos
				, target = shotTarget
				, lateralForce = sideDir * lateralForceMedio
				, flyingTime = minFactor
				, exitAngle = exitAngle
				, strength = 1 - Mathf.InverseLerp(speedMin, speedMax, minFactor)
				, directShot = directShot	
				, finalTarget = finalTarget
				, speed = RealSpeed
				, ballInterpolationOffset = Vector3.zero
				, isSpecial = animId > 1
			};

			if (usefakeshot)
			{
				if (shotStartPosition.index == 2)
				{
					lastShot = new ShotData
					{
						distance = currDistance
						, positionIndex = shotStartPosition.index
						, start = strikerPos
						, target = targetF2
						, lateralForce = lateralForceF2
						, flyingTime = flyingTimeF
						, exitAngle = exitAngleF
						, strength = strengthF
						, directShot = false
						, finalTarget = finalTargetF2
						, ballInterpolationOffset = Vector3.zero
					};
				}
				if (shotStartPosition.index == 0)
				{
					lastShot = new ShotData
					{
						distance = currDistance
						, positionIndex = shotStartPosition.index
						, start = strikerPos
						, target = targetF0
						, lateralForce = lateralForceF0
						, flyingTime = flyingTimeF
						, exitAngle = exitAngleF
						, strength = strengthF
						, directShot = false
						, finalTarget = finalTargetF0
						, ballInterpolationOffset = Vector3.zero
					};
				}
				if (shotStartPosition.index == 1)
				{
					lastShot = new ShotData
					{
						distance = currDistance
						, positionIndex = shotStartPosition.index
						, start = strikerPos
						, target = targetF1
						, lateralForce = lateralForceF1
						, flyingTime = flyingTimeF
						, exitAngle = exitAngleF
						, strength = strengthF
						, directShot = false
						, finalTarget = finalTargetF1
						, ballInterpolationOffset = Vector3.zero
					};
				}

			}
		}

		public bool CheckFutureWallCollsion(GameplayManager.StateData stateData, BallPhysics ball, Vector3 startPos, float delay)
		{
			if (stateData.wallManager.showWall)
			{
				Vector3 wallForward = stateData.wallManager.wallTransform.rotation * Vector3.forward;
				Plane p = new Plane(wallForward, stateData.wallManager.wallTransform.position);
				
				Vector3 ballVelocity = ball.GetVelocity();
				Vector3 ballAcceleration = ball.GetConstantAcceleration();
				float v1 = wallForward.x * ballVelocity.x + wallForward.z * ballVelocity.z;
				float a1 = wallForward.x * ballAcceleration.x + wallForward.z * ballAcceleration.z;
				float d0 = p.GetDistanceToPoint(startPos);
				float t1 = 0;
				if(Mathf.Abs(a1) < 0.00001f)
				{
					t1 -= d0 / v1;
				}
				else
				{
					float v1a11 = v1/a1;
					float v1a12 = v1a11 * v1a11;
					float d0a12 = 2*d0/a1;
					float sq = Mathf.Sqrt(v1a12 - d0a12);
					float t11 = -v1a11 + sq;
					float t12 = -v1a11 - sq;
					
					if(t11 < 0)
						t1 += t12;
					else if(t12 < 0)
						t1 += t11;
					else
						t1 += Mathf.Min(t11, t12);
				}
				
				Vector3 ballPos1 = ball.GetFuturePositionInTimeUnClamped(t1);
				Vector3 wallPos1 = stateData.wallManager.wall.GetFutureWallWorldPosition(Manager<GameplayManager>.Get().GetMatchTime() + t1 + delay + stateData.inputLag);
				Vector3 storedPos = stateData.wallManager.wallTransform.position;
				stateData.wallManager.wallTransform.position = wallPos1;
				Collider[] futureCollisions = Physics.OverlapSphere(ballPos1, 0.126f * ball.transform.localScale.x, (int)ball.wallMask);
				stateData.wallManager.wallTransform.position = storedPos;
				return futureCollisions.Length > 0;
			}
			
			return false;
		}

		public float GetFlyingTime(GameplayManager.StateData data, Vector3 start, Vector3 target,
			float strength, float lateralInput, int ballPower, out Vector3 lateralForce, out float exitAngle, out bool directShot, out Vector3 shotTarget, out Vector3 finalTarget)
		{
			bool isPenaltyShot = data.gameType == GameplayManager.GameType.PenaltyKicks || (data.gameType == GameplayManager.GameType.MiniGame && data.miniGameData.minigameType == GameplayManager.MiniGameType.Goalkeeper);
			Soccer.ShotAnim shotToPlayer = (isPenaltyShot ? Soccer.shotAnimationsPenalty[Mathf.Min(animId, Soccer.shotAnimationsPenalty.Length - 1)] : Soccer.shotAnimations[Mathf.Min(animId, Soccer.shotAnimations.Length - 1)]);
			
			Vector3 ballPos	= start;
			Vector3 direzEndToBalTar = target;
			Vector3 finalDir = direzEndToBalTar - ballPos;																finalDir.y = 0;				finalDir.Normalize();
			float distanceMin, distanceMax;																			clampDirection(data.goalCenter, ref finalDir, out distanceMin, out distanceMax, true); 
			
			float distanceToGoal;
			Ray dirRay = new Ray(ballPos, finalDir);
			goalPlane.Raycast(dirRay, out distanceToGoal);
			float angleInputFactor = (distanceToGoal - distanceMin) / (distanceMax - distanceMin);
			
			float speedMin, speedMax;
			int powerStat = data.otherPlayerAI.powerBallStat;
			int curveStat = data.otherPlayerAI.curveBallStat;
			int accuracyStat = data.otherPlayerAI.accuracyBallStat;
			ShotsUtils.GetPerfectTouchSpeed(data.gameType, currDistance, shotToPlayer, shotStartPosition.index, angleInputFactor, powerStat, curveStat, accuracyStat, out speedMin, out speedMax, 0);
			
			float flyingTime = Mathf.Lerp(speedMin, speedMax, 1 - Mathf.Clamp01(strength));
			
			float sp1 = (speedMax - speedMin);
			float sp2 = (flyingTime - speedMin);
			speedPercent = sp2 * 100 / (float)sp1;

			float lateralForceMedio = ShotsUtils.GetLateralForce(curveStat, data.gameType, shotToPlayer, lateralInput * Soccer.lateralInputPower, distanceToGoal, flyingTime, currDistance);
			float lateralImpulse = 0.5f * lateralForceMedio * flyingTime * flyingTime;

			float hypDistance = 2 * Mathf.Sqrt(0.25f * distanceToGoal * distanceToGoal + lateralImpulse * lateralImpulse);
			flyingTime *= hypDistance / distanceToGoal;
			flyingTime = Mathf.Clamp(flyingTime, speedMin, speedMax);
			lateralImpulse = 0.5f * lateralForceMedio * flyingTime * flyingTime;

			directShot = false;

			Vector3 sideDir = Vector3.Cross(ballPlane.normal, Vector3.up).normalized;

			finalTarget = dirRay.GetPoint(distanceToGoal);
			shotTarget = finalTarget - sideDir * lateralImpulse;

			float gHeight = lastDestination.y;
			float exitAngleMax, exitAngleMin;
			ShotsUtils.GetExitAngles(data.gameType, currDistance, shotToPlayer, gHeight, out exitAngleMax, out exitAngleMin);
			exitAngle = Mathf.Lerp(exitAngleMin, exitAngleMax, Mathf.InverseLerp(speedMin, speedMax, flyingTime));

			finalTarget.y = shotTarget.y = gHeight;

			if (gHeight - ballPos.y < 0.252f)
			{
				finalTarget.y = shotTarget.y = ballPos.y;
				flyingTime *= 1 + Soccer.directShotSlowdown;
				directShot = true;
			}

			lateralForce = sideDir * lateralForceMedio;
			return flyingTime;
		}

		public float GetMaxFlyingTime(GameplayManager.StateData data)
		{
			Soccer.ShotAnim s = data.gameType == GameplayManager.GameType.PenaltyKicks ? Soccer.shotAnimationsPenalty[Mathf.Min(animId, Soccer.shotAnimationsPenalty.Length - 1)] : Soccer.shotAnimations[Mathf.Min(animId, Soccer.shotAnimations.Length - 1)];
			float speedMin, speedMax;

			ShotsUtils.GetPerfectTouchSpeed(data.gameType, currDistance, s, shotStartPosition.index, 1f, ballPower, ballCurve, ballAccuracy, out speedMin, out speedMax, 0);

			return speedMax;
		}

		public float GetMinFlyingTime(GameplayManager.StateData data)
		{
			Soccer.ShotAnim s = data.gameType == GameplayManager.GameType.PenaltyKicks ? Soccer.shotAnimationsPenalty[animId] : Soccer.shotAnimations[animId];
			float speedMin, speedMax;
			ShotsUtils.GetPerfectTouchSpeed(data.gameType, currDistance, s, shotStartPosition.index, 1f, ballPower, ballCurve, ballAccuracy, out speedMin, out speedMax, 0);

			return speedMin;
		}

		public static bool LinePlaneIntersection(out Vector3 intersection, Vector3 linePoint, Vector3 lineVec, Vector3 planeNormal, Vector3 planePoint)
		{
			intersection = Vector3.zero;

			float length;
			float dotNumerator = Vector3.Dot((planePoint - linePoint), planeNormal);
			float dotDenominator = Vector3.Dot(lineVec, planeNormal);

			if (dotDenominator != 0.0F)
			{
				length = dotNumerator / dotDenominator;

				var vector = lineVec.normalized * length;

				intersection = linePoint + vector;

				return true;
			}
			else
			{
				return false;
			}
		}

		public void ComputeAIShotData(GameplayManager.StateData data, Vector3 target, float strength, float lateralInput, bool willHit, float extraTime)
		{
			Vector3 start	= data.otherBallPhysics.transform.position;
			lastDestination = target;

			data.otherPlayerShots.PrepareAnimBot(data, strength, target);

			Vector3 lateralForce;
			Vector3 shotTarget;
			bool directShot;
			float exitAngle;
			float flyingTime = GetFlyingTime(data, start, target, strength, lateralInput, ballPower, out lateralForce, out exitAngle, out directShot, out lastShotTarget, out shotTarget);
			 
			bool fakeHit = flyingTime > 1.3f && target.y > 2f;
			
			if(data.useWall && willHit && !fakeHit)
			{
				RaycastHit hitInfo;
				Vector3 direction = target - start;
				float lenDir = direction.magnitude;
				Vector3 storedPos = data.wallManager.wallTransform.position;
				float time = (data.gameType == GameplayManager.GameType.MiniGame ? TimeManager.time : Manager<GameplayManager>.Get().GetMatchTime());
                float offsetNew = 5.5f / (shotTarget - start).magnitude * flyingTime + 0.7f +extraTime;

                data.wallManager.wallTransform.position = data.wallManager.wall.GetFutureWallWorldPosition(offsetNew + time);
				if(Physics.SphereCast(start, 0.126f * data.otherBallPhysics.transform.localScale.x * 1.5f, direction / lenDir, out hitInfo, lenDir, (int)data.ballPhysics.wallMask))
				{
					Transform parent = hitInfo.collider.transform.parent;
					Transform colli = hitInfo.collider.transform;
					int side = (hitInfo.point.x - colli.position.x < 0 ? 1 : -1);
					
					const int INVALID_INDEX = -1;
					int rightIndex	 = INVALID_INDEX;
					float rightKA	 = 0f;
					int leftIndex		 = INVALID_INDEX;
					float leftKA	 = 0f;
					
					for (int i = 0; i < parent.childCount; i++)
					{
						Transform c = parent.GetChild (i);
						float currOff	 = c.position.x - colli.position.x;
						if (c != colli && c.gameObject.activeInHierarchy)
						{
							if ((currOff < rightKA || rightKA == 0) && currOff > 0)
							{
								rightIndex	 = i;
								rightKA = currOff;
							}
							
							if ((currOff > leftKA || leftKA == 0) && currOff < 0)
							{
								leftIndex	 = i;
								leftKA = currOff;
							}
						}
					}
					
					float dMax		 = UnityEngine.Random.Range(0.55f, 0.7f);
					Transform right = null, left = null;
					float rDis		 = 0, lDis = 0;
					
					if (rightIndex != INVALID_INDEX)
					{
						right			 = parent.GetChild (rightIndex);
						rDis			 = Vector3.Distance (colli.position, right.position);
					}
					if (leftIndex != INVALID_INDEX)
					{
						left			 = parent.GetChild (leftIndex);
						lDis			 = Vector3.Distance (colli.position, left.position);
					}
					
					Vector3 forwardTarget = Vector3.zero;
					if (side == -1 || (leftIndex != INVALID_INDEX && Mathf.Abs (lDis) < 0.75f))
					{
						if (side == 1)
						{
							dMax += Mathf.Abs (hitInfo.point.x - colli.position.x) * 1.5f;
						}
						
						if (rightIndex == INVALID_INDEX)
						{
							forwardTarget = colli.position + colli.right * dMax;
						}
						else if (Mathf.Abs (rDis) > 0.75f)
						{
							forwardTarget = colli.position + colli.right * dMax;
						}
						else if (leftIndex != INVALID_INDEX && Mathf.Abs (lDis) < 0.75f)
						{
							forwardTarget = right.position + right.right * dMax;
						}

					}
					if (side == 1 || (rightIndex != INVALID_INDEX && Mathf.Abs (rDis) < 0.75f))
					{
						if (side == -1)
						{
							dMax += Mathf.Abs (colli.position.x - hitInfo.point.x) * 1.5f;
						}
						
						if (leftIndex == INVALID_INDEX)
						{
							forwardTarget = colli.position - colli.right * dMax;
						}
						else if (Mathf.Abs (lDis) > 0.75f)
						{
							forwardTarget = colli.position - colli.right * dMax;
						}
						else if (rightIndex != INVALID_INDEX && Mathf.Abs (rDis) < 0.75f)
						{
							forwardTarget = left.position - left.right * dMax;
						}
					}
					LinePlaneIntersection(out lastShotTarget, data.otherBallPhysics.transform.position, (forwardTarget - start).normalized, ballPlane.normal, shotTarget);
					lastShotTarget.y = shotTarget.y;
					Vector3 diff = shotTarget - lastShotTarget;
					float diffDim = diff.magnitude;
					Vector3 diffUnit = diff / diffDim;
					lateralForce = diffUnit * (diffDim / (0.5f * flyingTime * flyingTime));	
					
					Debug.DrawRay(start, shotTarget - start, Color.green, 2f);
					Debug.DrawRay(start, lastShotTarget - start, Color.blue, 2f);
				}
				else
				{
					lastShotTarget = shotTarget = target;
					lateralForce = Vector3.zero;
				}
				data.wallManager.wallTransform.position = storedPos;
			}
			
			lastShot = new ShotData
			(){ distance = currDistance
				, positionIndex = shotStartPosition.index
				, start = start
				, target = lastShotTarget
				, lateralForce = lateralForce
				, flyingTime = flyingTime
				, exitAngle = exitAngle
				, strength = strength
				, directShot = directShot	
				, finalTarget = shotTarget
				, ballInterpolationOffset = Vector3.zero
				, isSpecial = animId > 1
			};
		}

		public void MoveToNextPosition(GameplayManager.StateData data, bool canChangeDistance = true)
		{
			int amount = -1;
			bool toMove = false;
			bool isPlayer = Manager<GameplayManager>.Get().GetStateData().playerShots.playerId == playerId;

			bool wallMode = (data.gameType == GameplayManager.GameType.SimpleGame || (data.gameType == GameplayManager.GameType.MiniGame && data.miniGameType == GameplayManager.MiniGameType.ZodiacRace))
			                && data.useWall && !data.isPractice;

			if (wallMode)
			{
				if (data.aiEnabled || data.isSinglePlayer)
				{
					if (isPlayer)
					{
						if (NeedToMove > 0)
						{
							NeedToMove--;

							switch (currDistance)
							{
								case Distance.Near:
									amount = Soccer.hitsToMoveDiastInWallMode;
									break;
								case Distance.Mid:
									amount = Soccer.hitsToMoveDiastInWallMode;
									break;
							}

							ShootPosition old = shotStartPosition;
							shotStartPosition = moveDirection ? shotStartPosition.next : shotStartPosition.prev;

							if (canChangeDistance && ++movesCounter == amount)
							{
								movesCounter = 0;

								currDistance = (Distance)(((int)currDistance + 1) % (int)Distance.Count);

								ResetStartPosition(data);
							}

							old.RemovePlayer(playerId);

							shotStartPosition.PlacePlayer(data, playerId, out offsetAngle, out offsetDistance);

							if (GameManager.BotEnabled || data.isSinglePlayer)
								data.wallManager.ShowWallForBotMpMatch();
						}
					}
					else if (AINeedToMove > 0)
					{
						AINeedToMove--;

						switch (currDistance)
						{
							case Distance.Near:
								amount = Soccer.hitsToMoveDiastInWallMode;
								break;
							case Distance.Mid:
								amount = Soccer.hitsToMoveDiastInWallMode;
								break;
						}

						ShootPosition old = shotStartPosition;
						shotStartPosition = moveDirection ? shotStartPosition.next : shotStartPosition.prev;

						if (canChangeDistance && ++movesCounter == amount)
						{
							movesCounter = 0;

							currDistance = (Distance)(((int)currDistance + 1) % (int)Distance.Count);

							ResetStartPosition(data);
						}

						old.RemovePlayer(playerId);

						shotStartPosition.PlacePlayer(data, playerId, out offsetAngle, out offsetDistance);
					}
				}
				else
				{
					if (NeedToMove > 0)
					{
						if (isPlayer)
						{
							NeedToMove--;
						}

						toMove = true;

						switch (currDistance)
						{
							case Distance.Near:
								amount = Soccer.hitsToMoveDiastInWallMode;
								break;
							case Distance.Mid:
								amount = Soccer.hitsToMoveDiastInWallMode;
								break;
						}
					}

					if (toMove)
					{
						ShootPosition old = shotStartPosition;
						shotStartPosition = moveDirection ? shotStartPosition.next : shotStartPosition.prev;

						if(canChangeDistance && ++movesCounter == amount)
						{
							movesCounter = 0;

							currDistance = (Distance)(((int)currDistance + 1) % (int)Distance.Count);

							ResetStartPosition(data);
						}

						old.RemovePlayer(playerId);

						shotStartPosition.PlacePlayer(data, playerId, out offsetAngle, out offsetDistance);

						if (isPlayer)
						{
							ServerConnection.Instance.SetupWalls();
						}
					}

					if(data.useWall && !isPlayer && data.playerShots.startPosition != data.otherPlayerShots.startPosition)
					{
						ShootPosition old = shotStartPosition;
						shotStartPosition = data.playerShots.shotStartPosition;
						currDistance = data.playerShots.currDistance;
						ResetStartPosition(data);
						old.RemovePlayer(playerId);
						shotStartPosition.PlacePlayer(data, playerId, out offsetAngle, out offsetDistance);
					}
				}
			}
			else
			{
				switch (currDistance)
				{
					case Distance.Near:
						amount = Soccer.hitsToMoveNear;
						break;
					case Distance.Mid:
						amount = Soccer.hitsToMoveMid;
						break;
				}

				ShootPosition old = shotStartPosition;
				shotStartPosition = moveDirection ? shotStartPosition.next : shotStartPosition.prev;

				if (canChangeDistance && ++movesCounter == amount)
				{
					movesCounter = 0;

					currDistance = (Distance)(((int)currDistance + 1) % (int)Distance.Count);

					ResetStartPosition(data);
				}

				old.RemovePlayer(playerId);

				shotStartPosition.PlacePlayer(data, playerId, out offsetAngle, out offsetDistance);

				if(data.isPractice || (data.gameType == GameplayManager.GameType.MiniGame && data.useWall))
				{
					if (!data.isPractice || UIRoot.Instance.IngamePage.barrierToggle.isOn)
					{
						data.wallManager.ShowWall();
					}
				}
			}

			striker.GetComponent<LookAtShotPos>().RequestReset();

			UIRoot.Instance.IngamePage.OnSetupNewShot();
		}

		public void MoveToNextDistance(GameplayManager.StateData data)
		{
			currDistance = (Distance)(((int)currDistance + 1) % (int)Distance.Count);

			shotStartPosition.RemovePlayer(playerId);

			ResetStartPosition(data);

			shotStartPosition.PlacePlayer(data, playerId, out offsetAngle, out offsetDistance);

			if(data.isPractice)
			{
				int wallPos = UnityEngine.Random.Range(0, 3);
				data.wallManager.ShowWall(shotStartPosition.transform, (WallManager.WallPosition)wallPos, null);
			}
		}

		public void SetNewBarrierForPractice()
		{
			int wallPos = UnityEngine.Random.Range(0, 3);
			Manager<WallManager>.Get().ShowWall(shotStartPosition.transform, (WallManager.WallPosition)wallPos, null);
		}

		public void SetupLastShotFromNetwork(GameplayManager.StateData stateData, soccer.shot_taken shotTaken)
		{
			Distance distance = Soccer.ConvertDistance(shotTaken.distance);
			if(this.currDistance != distance || this.shotStartPosition.index != shotTaken.position_index)
			{
				this.shotStartPosition.RemovePlayer(playerId);
				this.shotStartPosition = null;
				this.currDistance = distance;

				GameObject[] objs = GameObject.FindGameObjectsWithTag("ShotStartPositions" + this.currDistance.ToString());
				foreach(GameObject g in objs)
				{
					ShootPositionsGroup pos = g.GetComponent<ShootPositionsGroup>();
					if(pos.gameType != stateData.gameType && !(pos.gameType == GameplayManager.GameType.PenaltyKicks && stateData.gameType == GameplayManager.GameType.MiniGame && stateData.miniGameType == GameplayManager.MiniGameType.Goalkeeper))
						continue;

					ShootPosition tmp = pos.head;
					do
					{
						if(tmp.index == shotTaken.position_index)
						{
							this.shotStartPosition = tmp;
							break;
						}
						
						tmp = tmp.next;
					}while(tmp != pos.head);
					
					if(shotStartPosition != null)
						break;
				}

				shotStartPosition.PlacePlayer(stateData, playerId, out offsetAngle, out offsetDistance);
				PrepareNewShot(stateData);
			}
			
			Vector3 target = Soccer.ToVector3(shotTaken.target);
			Vector3 lateralForce = Soccer.ToVector3(shotTaken.lateral_force);
			float flyingTime = (float)shotTaken.flyingTime;
			Vector3 finalTarget = Soccer.ToVector3(shotTaken.final_target);
			Vector3 ballInterpOffset = startPosition - shotStartPosition.GetPosition(stateData.goalCenter.position, 0, playerId, 0);

			RealSpeed = shotTaken.speed;
			stateData.otherPlayerShots.RealSpeed = RealSpeed;
			lastShot = new ShotData
			(){ distance = currDistance
				, positionIndex = shotStartPosition.index
				, start = Soccer.ToVector3(shotTaken.start)
				, target = target
				, lateralForce = lateralForce
				, flyingTime = flyingTime
				, exitAngle = (float)shotTaken.exitAngle
				, strength = (float)shotTaken.strength
				, directShot = shotTaken.directShot	
				, finalTarget = finalTarget
				, ballInterpolationOffset = ballInterpOffset
				, speed = RealSpeed
				, willHitWall = shotTaken.compute_hit_wall
				, isSpecial = shotTaken.animation_id > 1
			};
		}
		#region Monobehaviour
		private Animator				animator;

		void Awake ()
		{
			animator = striker.GetComponent<Animator>();

		}

		void Update ()
		{
			if (exclamationMark != null && exclamationMark.isPlaying)
			{
				exclamationMark.transform.position = redBlueIndicator.transform.parent.transform.Find("HeadJoint").position + Vector3.up * 0.7f;
			}

			if (redBlueIndicator != null && redBlueIndicator.isPlaying)
			{
				redBlueIndicator.transform.position = redBlueIndicator.transform.parent.transform.Find("HeadJoint").position + Vector3.up * 0.7f;
			}
		}
		#endregion

		[Header("fakeshot")]
		public bool usefakeshot = false;
		public float flyingTimeF = 0.504863f;
		public float exitAngleF = 1f;
		public float strengthF = 0.8065857f;
		public Vector3 targetF2 = new Vector3(-3.711f, 2.1f, -20f);
		public Vector3 lateralForceF2 = new Vector3(-0.3f, 0f, 0f);
		public Vector3 finalTargetF2 = new Vector3(-3f, 2.1f, -20f);
		
		public Vector3 targetF0 = new Vector3(-3.58f,2.1f,-20f);
		public Vector3 lateralForceF0 = new Vector3(-0.3f, 0f, 0f);
		public Vector3 finalTargetF0 = new Vector3(-3f, 2.1f, -20f);
		
		public Vector3 targetF1 = new Vector3(-3.41f, 2.1f, -20f);
		public Vector3 lateralForceF1 = new Vector3(-0.3f, 0f, 0f);
		public Vector3 finalTargetF1 = new Vector3(-3f, 2.1f, -20f);
	}

}
