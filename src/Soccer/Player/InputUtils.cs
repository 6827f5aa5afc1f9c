using UnityEngine;

namespace Soccer.Player
{
	public static class InputUtils
	{
		public static float baseScreenInches = 5f;

		static float screenDiagonal
		{
			get { return Mathf.Sqrt((float)Screen.width * Screen.width + (float)Screen.height * Screen.height); }
		}

		static float dpi
		{
			get { return Screen.dpi > 0f ? Screen.dpi : Mathf.Max(1f, screenDiagonal / baseScreenInches); }
		}

		public static float screenInches
		{
			get { return screenDiagonal / dpi; }
		}

		public static float screenToUnits
		{
			get { return 1f / dpi; }
		}
	}
}
