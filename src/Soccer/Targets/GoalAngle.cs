namespace Soccer.Targets
{
	public class GoalAngle : TargetBase, IFixedTarget
	{
		public void Setup(FixedTargetData data)
		{
			Spawn(data.id, data.spawnTime);
		}
	}
}
