using System;

namespace Soccer.Cameras
{
	[Serializable]
	public class CamFovByAspectRatio
	{
		[Serializable]
		public class FovSet
		{
			public float logicalFov;
			public float graphicalFov;
		}

		[Serializable]
		public class TouchLengths
		{
			public float near;
			public float med;
			public float far;
		}

		public float startFromAspectRatio;
		public FovSet shootingRaceFovSet = new FovSet();
		public FovSet freeKicksFovSet = new FovSet();
		public TouchLengths perfectTouchLengths = new TouchLengths();
	}
}
