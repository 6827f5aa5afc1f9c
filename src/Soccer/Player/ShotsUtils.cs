using UnityEngine;
using Soccer.Ball;
using Soccer.Cameras;

namespace Soccer.Player
{
	public static class ShotsUtils
	{
		const float kPerfectTouchSpeed = 6f;
		const float kBallRadius = BallPhysics.BALL_RADIUS;

		static void GetBaseFlyingTimes(GameplayManager.GameType gameType, PlayerShots.Distance distance, out float timeMin, out float timeMax, out float goalDistance)
		{
			if (gameType == GameplayManager.GameType.PenaltyKicks)
			{
				timeMin = 0.4f;
				timeMax = 0.8f;
				goalDistance = 11f;
				return;
			}
			switch (distance)
			{
				case PlayerShots.Distance.Near:
					timeMin = 0.55f;
					timeMax = 1.05f;
					goalDistance = 17f;
					break;
				case PlayerShots.Distance.Mid:
					timeMin = 0.65f;
					timeMax = 1.2f;
					goalDistance = 22f;
					break;
				default:
					timeMin = 0.75f;
					timeMax = 1.35f;
					goalDistance = 27f;
					break;
			}
		}

		public static float GetPerfectTouchSpeed(GameplayManager.GameType gameType, PlayerShots.Distance distance, Soccer.ShotAnim shot, int positionIndex, float angleInputFactor, int ballPower, int ballCurve, int ballAccuracy, out float speedMin, out float speedMax, float lateralInput)
		{
			float goalDistance;
			GetBaseFlyingTimes(gameType, distance, out speedMin, out speedMax, out goalDistance);
			float factor = (1f - (Mathf.Clamp(ballPower, 1, 10) - 1) * 0.02f) * (1f + 0.05f * Mathf.Clamp01(angleInputFactor)) * (1f + Mathf.Min(Mathf.Abs(lateralInput), 100f) * 0.001f);
			if (shot.specialMove == Soccer.specialMoves.panenka)
			{
				factor *= 1.3f;
			}
			speedMin *= factor;
			speedMax *= factor;
			return kPerfectTouchSpeed;
		}

		public static float GetShotHeight(GameplayManager.GameType gameType, PlayerShots.Distance distance, float touchLength)
		{
			touchLength *= InputUtils.screenToUnits;
			CamFovByAspectRatio fov = CameraManager.Instance != null ? CameraManager.Instance.GetCurrentCamFovData() : null;
			if (fov == null)
			{
				return Soccer.shotPerfectHeight;
			}
			float perfectTouchLength = 0f;
			float maxShootHeight = 0f;
			switch (distance)
			{
				case PlayerShots.Distance.Near:
					perfectTouchLength = fov.perfectTouchLengths.near;
					maxShootHeight = Soccer.shotMaxHeightNear;
					break;
				case PlayerShots.Distance.Mid:
					perfectTouchLength = gameType == GameplayManager.GameType.PenaltyKicks ? 1.535f : fov.perfectTouchLengths.med;
					maxShootHeight = Soccer.shotMaxHeightMid;
					break;
				default:
					perfectTouchLength = fov.perfectTouchLengths.far;
					maxShootHeight = Soccer.shotMaxHeightFar;
					break;
			}
			float relativeTouchPower = touchLength - perfectTouchLength;
			if (relativeTouchPower <= 0f)
			{
				relativeTouchPower = Mathf.Max(-Soccer.shotPerfectHeight, -Mathf.Pow(relativeTouchPower / (perfectTouchLength * 0.51f), 4f));
			}
			else
			{
				relativeTouchPower = Mathf.Lerp(0f, maxShootHeight - Soccer.shotPerfectHeight, Mathf.InverseLerp(0f, perfectTouchLength * 1.4f, relativeTouchPower));
			}
			if (touchLength - perfectTouchLength > -0.1f && touchLength - perfectTouchLength < 0.3f)
			{
				relativeTouchPower = -0.175f;
			}
			return Mathf.Max(0f, Soccer.shotPerfectHeight + relativeTouchPower);
		}

		public static void GetExitAngles(GameplayManager.GameType gameType, PlayerShots.Distance distance, Soccer.ShotAnim shot, float height, out float exitAngleMax, out float exitAngleMin)
		{
			float timeMin, timeMax, goalDistance;
			GetBaseFlyingTimes(gameType, distance, out timeMin, out timeMax, out goalDistance);
			float rise = height - kBallRadius;
			float gravity = -Physics.gravity.y;
			exitAngleMin = Mathf.Asin(Mathf.Clamp((rise - 0.5f * gravity * timeMin * timeMin) / goalDistance, -1f, 1f)) * Mathf.Rad2Deg;
			exitAngleMax = Mathf.Asin(Mathf.Clamp((rise - 0.5f * gravity * timeMax * timeMax) / goalDistance, -1f, 1f)) * Mathf.Rad2Deg;
		}

		public static float GetLateralForce(int ballCurve, GameplayManager.GameType gameType, Soccer.ShotAnim shot, float lateralInput, float distanceToGoal, float flyingTime, PlayerShots.Distance distance)
		{
			if (shot.specialMove == Soccer.specialMoves.panenka)
			{
				return 0f;
			}
			float maxCurve = (2f + 0.2f * Mathf.Clamp(ballCurve, 1, 10)) * (distanceToGoal / 20f);
			if (gameType == GameplayManager.GameType.PenaltyKicks)
			{
				maxCurve *= 0.5f;
			}
			return Mathf.Clamp(lateralInput, -100f, 100f) * 0.01f * maxCurve;
		}
	}
}
