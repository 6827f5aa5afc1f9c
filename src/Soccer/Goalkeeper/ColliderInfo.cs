/*
 * Records data for one collider: a frame, a main flag, a distance and a flag for too much
 * movement.
 */
namespace Soccer.Goalkeeper
{
	public struct ColliderInfo
	{
		public int frame;
		public bool isMain;
		public float distance;
		public bool hasToMoveToMuch;
	}
}
