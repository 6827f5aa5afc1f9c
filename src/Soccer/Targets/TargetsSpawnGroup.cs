/*
 * Pairs a set of target types with a short percentage, visible only inside this assembly.
 */
namespace Soccer.Targets
{
    internal struct TargetsSpawnGroup
    {
		public TargetType[] types;
		public short percentage;
    }
}
