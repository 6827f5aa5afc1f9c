// DALTETEC cubic Bezier curve between two points, each handle given relative to its point.
using UnityEngine;

namespace DALTETEC.Math
{
	public class Bezier
	{
		private Vector3 p0;
		private Vector3 p1;
		private Vector3 p2;
		private Vector3 p3;

		public void SetCurve(Vector3 start, Vector3 startHandle, Vector3 endHandle, Vector3 end)
		{
			p0 = start;
			p1 = start + startHandle;
			p2 = end + endHandle;
			p3 = end;
		}

		public Vector3 GetPointAtTime(float t)
		{
			float u = 1f - t;
			return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
		}
	}
}
