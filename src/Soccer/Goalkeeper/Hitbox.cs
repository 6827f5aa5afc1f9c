/*
 * Serializable hitbox with a t0 to t1 range, a frame, normal pitch and yaw, a main flag, and the
 * grid cells it covers.
 */
namespace Soccer.Goalkeeper
{
	[System.Serializable]
	public struct Hitbox
	{
		public float t0;
		public float t1;
		public int frame;
		public float normalPitch;
		public float normalYaw;
		public bool isMain;
		public HitboxCell[] cells;
	}
}
