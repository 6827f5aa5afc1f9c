using UnityEngine;

namespace Soccer.Targets
{
	[System.Serializable]
	public class BrokenTargetData
	{
		public Vector3[] localPositions;
		public Quaternion[] localRotations;
		public Renderer[] renderers;
		public int matIndex;
	}
}
