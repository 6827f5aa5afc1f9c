/*
 * Minimal target setup of id, spawn time and type, as passed to IFixedTarget.Setup.
 */
namespace Soccer.Targets
{
    public struct FixedTargetData
	{
		public int id;
		public float spawnTime;
		public TargetType targetType;
	}
}
