using UnityEngine;
using Soccer.Targets;

namespace Soccer
{
	public static class Soccer
	{
		public enum AISkillLevel
		{
			Basic = -1,
			very_easy = 0,
			easy,
			medium,
			hard,
			very_hard,
			ultra_hard
		}

		public enum specialMoves
		{
			none = 0,
			strong_shot,
			stop_fake,
			left_right,
			panenka,
			rabona
		}

		public class ShotAnim
		{
			public string name;
			public float impactTime;
			public float animationSpeed;
			public specialMoves specialMove;
			public bool fakeLook;
			public bool lookAtTarget;

			public ShotAnim(string name, float impactTime, float animationSpeed, specialMoves specialMove, bool fakeLook, bool lookAtTarget)
			{
				this.name = name;
				this.impactTime = impactTime;
				this.animationSpeed = animationSpeed;
				this.specialMove = specialMove;
				this.fakeLook = fakeLook;
				this.lookAtTarget = lookAtTarget;
			}
		}

		public class FireModeConfig
		{
			public float decreaseMultiplier;

			public FireModeConfig(float decreaseMultiplier)
			{
				this.decreaseMultiplier = decreaseMultiplier;
			}
		}

		public static readonly ShotAnim[] shotAnimations = new ShotAnim[]
		{
			new ShotAnim("Shot", 0.6f, 1f, specialMoves.none, false, false),
			new ShotAnim("ShotStrong", 0.55f, 1.1f, specialMoves.strong_shot, false, false),
		};

		public static readonly ShotAnim[] shotAnimationsPenalty = new ShotAnim[]
		{
			new ShotAnim("Penalty", 0.8f, 1f, specialMoves.none, false, true),
			new ShotAnim("PenaltyStrong", 0.75f, 1.1f, specialMoves.strong_shot, false, true),
			new ShotAnim("PenaltyStopFake", 1.4f, 1f, specialMoves.stop_fake, false, true),
			new ShotAnim("PenaltyLeftRight", 1.1f, 1f, specialMoves.left_right, true, true),
			new ShotAnim("PenaltyPanenka", 0.9f, 1f, specialMoves.panenka, false, false),
			new ShotAnim("PenaltyRabona", 1f, 1f, specialMoves.rabona, false, true),
		};

		public static readonly FireModeConfig[] fireModeConfigs = new FireModeConfig[]
		{
			new FireModeConfig(1f),
			new FireModeConfig(0.8f),
			new FireModeConfig(0.65f),
			new FireModeConfig(0.5f),
			new FireModeConfig(0.4f),
		};

		public static readonly Vector2[] windDirections = new Vector2[]
		{
			new Vector2(1f, 0f),
			new Vector2(0.7071f, 0.7071f),
			new Vector2(0f, 1f),
			new Vector2(-0.7071f, 0.7071f),
			new Vector2(-1f, 0f),
		};

		public static readonly float[] windDirectionAngles = new float[] { 0f, 45f, 90f, 135f, 180f };

		public const string shotPos = "shotPos";

		public static float comboDiminishingMultiplyer = 1f;

		public static bool moveCamera = true;
		public static float cameraDistance = 3.2f;
		public static float cameraDistanceWithStriker = 4.2f;
		public static float cameraBallScreenY = 0.2f;
		public static float cameraAngle = 10f;
		public static float PK_cameraDistance = 3.6f;
		public static float PK_cameraBallScreenY = 0.18f;
		public static float PK_cameraAngle = 8f;

		public static float lateralInputPower = 1f;
		public static float directShotSlowdown = 0.25f;
		public static float directShotParabolaStrength = 0.1f;
		public static float directShotGravityMultiplier = 0.5f;
		public static float shotMaxStrengthError = 0.05f;
		public static float shotAngleTargetOffset = 2f;
		public static float shotMaxAngleErrorNear = 6f;
		public static float shotMaxAngleErrorMid = 5f;
		public static float shotMaxAngleErrorFar = 4f;
		public static float shotPerfectHeight = 1.2f;
		public static float shotMaxHeightNear = 4f;
		public static float shotMaxHeightMid = 4.5f;
		public static float shotMaxHeightFar = 5f;

		public static int hitsToMoveNear = 2;
		public static int hitsToMoveMid = 2;
		public static int hitsToMoveDiastInWallMode = 1;

		public static Vector3 ToVector3(soccer.vector v)
		{
			return new Vector3((float)v.x, (float)v.y, (float)v.z);
		}

		public static Vector2 ToVector2(soccer.vector v)
		{
			return new Vector2((float)v.x, (float)v.y);
		}

		public static TargetType ConvertTargetType(soccer.target.type_enum type)
		{
			return (TargetType)(int)type;
		}

		public static soccer.target.type_enum ConvertServerTargetType(TargetType type)
		{
			return (soccer.target.type_enum)(int)type;
		}

		public static soccer.target.class_enum ConvertServerTargetClass(TargetBase target)
		{
			switch (target.targetTypeData.classType)
			{
				case TargetClass.Placeable:
				case TargetClass.Movable:
					return ((IPlaceableTarget)target).isMoving ? soccer.target.class_enum.Movable : soccer.target.class_enum.Placeable;
				default:
					return soccer.target.class_enum.Fixed;
			}
		}

		public static Player.PlayerShots.Distance ConvertDistance(int distance)
		{
			return (Player.PlayerShots.Distance)distance;
		}

		public static int ConvertServerDistance(Player.PlayerShots.Distance distance)
		{
			return (int)distance;
		}

		public static bool IsVisibleFrom(Renderer renderer, Camera camera)
		{
			if (renderer == null || camera == null)
			{
				return false;
			}
			Vector3 p = camera.WorldToViewportPoint(renderer.bounds.center);
			return p.z > 0f && p.x >= 0f && p.x <= 1f && p.y >= 0f && p.y <= 1f;
		}

		public static void ToggleCanvasGroup(this CanvasGroup group, bool visible, bool interactable = true)
		{
			if (group == null)
			{
				return;
			}
			group.alpha = visible ? 1f : 0f;
			group.interactable = visible && interactable;
			group.blocksRaycasts = visible && interactable;
		}
	}
}
