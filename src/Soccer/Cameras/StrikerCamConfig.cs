/*
 * Holds striker camera settings: field of view, ball screen area, and the velocities for position
 * and field of view.
 */
using UnityEngine;

namespace Soccer.Cameras
{
	public struct StrikerCamConfig
	{
		public float camFov;
		public float ballScreenArea;
		public Vector2 camVelocity;
		public float camFovVelociy;
	}
}
