using UnityEngine;

namespace Soccer.Targets
{
	public abstract class PlaceableTargetBase : TargetBase, IPlaceableTarget
	{
		public Vector2 fixedGoalPosition { get; set; }

		public Vector3 fixedWorldPosition { get { return GoalToWorld(fixedGoalPosition); } }

		public virtual bool isMoving { get { return false; } }

		public void Setup(PlaceableTargetData data)
		{
			Spawn(data.id, data.spawnTime);
			fixedGoalPosition = data.goalPosition;
			transform.position = fixedWorldPosition;
		}
	}
}
