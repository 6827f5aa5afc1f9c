namespace Soccer.Targets
{
	public struct TargetTypeData
	{
		public TargetClass classType;
		public TargetsSpawnData spawnData;
		public bool shouldSphereCast;
	}
}
