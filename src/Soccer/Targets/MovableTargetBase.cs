using UnityEngine;

namespace Soccer.Targets
{
	public abstract class MovableTargetBase : PlaceableTargetBase, IMovableTarget
	{
		public Transform MovementRail;

		float pausedAt = -1f;

		public Vector2 goalStartPosition { get; set; }

		public Vector2 goalEndPosition { get; set; }

		public Vector3 worldStartPosition { get { return GoalToWorld(goalStartPosition); } }

		public Vector3 worldEndPosition { get { return GoalToWorld(goalEndPosition); } }

		public Vector3 currentWorldPosition { get { return transform.position; } }

		public override bool isMoving { get { return speed > 0f && goalStartPosition != goalEndPosition; } }

		public void Setup(MovableTargetData data)
		{
			Spawn(data.id, data.spawnTime);
			fixedGoalPosition = goalStartPosition = data.goalStartPosition;
			goalEndPosition = data.goalEndPosition;
			speed = data.speed;
			pausedAt = -1f;
			setupMovementRail();
			Play(Manager<GameplayManager>.Get().GetMatchTime());
		}

		public void setupMovementRail()
		{
			if (MovementRail == null)
			{
				return;
			}
			MovementRail.gameObject.SetActive(isMoving);
			if (isMoving)
			{
				Vector3 start = worldStartPosition;
				Vector3 end = worldEndPosition;
				MovementRail.position = (start + end) * 0.5f;
				MovementRail.rotation = Quaternion.LookRotation(end - start);
				Vector3 scale = MovementRail.localScale;
				scale.z = (end - start).magnitude;
				MovementRail.localScale = scale;
			}
		}

		public Vector3 GetFutureWorldPosition(float time)
		{
			if (!isMoving)
			{
				return fixedWorldPosition;
			}
			if (pausedAt >= 0f)
			{
				time = pausedAt;
			}
			float leg = (worldEndPosition - worldStartPosition).magnitude;
			float travelled = Mathf.Repeat(Mathf.Max(0f, time - spawnTime) * speed, 2f * leg);
			float t = (leg - Mathf.Abs(travelled - leg)) / leg;
			return Vector3.Lerp(worldStartPosition, worldEndPosition, t);
		}

		public void Play(float time)
		{
			pausedAt = -1f;
			Move(time);
		}

		public void Move(float time)
		{
			transform.position = GetFutureWorldPosition(time);
		}

		public void Pause()
		{
			pausedAt = Manager<GameplayManager>.Get().GetMatchTime();
		}

		public void Resume()
		{
			if (pausedAt >= 0f)
			{
				spawnTime += Manager<GameplayManager>.Get().GetMatchTime() - pausedAt;
				pausedAt = -1f;
			}
		}

		public override void OnUpdate(GameplayManager.StateData data)
		{
			if (isMoving && pausedAt < 0f)
			{
				Move(Manager<GameplayManager>.Get().GetMatchTime());
			}
		}
	}
}
