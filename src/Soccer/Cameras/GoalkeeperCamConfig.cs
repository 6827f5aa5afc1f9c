/*
 * Value type holding seven float settings named for goalkeeper camera position, look direction,
 * field of view, side and center displacement and net alpha, plus a displace vector. The
 * constructor sets the seven floats from its arguments and always starts displace at Vector3.zero,
 * so callers must set that vector separately.
 */
using Soccer;
using UnityEngine;

namespace Soccer.Cameras
{
	public struct GoalkeeperCamConfig
	{
		public float camPosDir;
		public float camPosUp;
		public float camLookDir;
		public float camFovValue;
		public float sidePosDisplace;
		public float centerPosDisplace;
		public float netAlpha;
		public Vector3 displace;
		
		public GoalkeeperCamConfig(float camPosDir, float camPosUp, float camLookDir, float camFovValue, float sidePosDisplace, float centerPosDisplace, float netAlpha)
		{
			this.camPosDir = camPosDir;
			this.camPosUp = camPosUp;
			this.camLookDir = camLookDir;
			this.camFovValue = camFovValue;
			this.sidePosDisplace = sidePosDisplace;
			this.centerPosDisplace = centerPosDisplace;
			this.netAlpha = netAlpha;
			this.displace = Vector3.zero;
		}
		
	}
}
