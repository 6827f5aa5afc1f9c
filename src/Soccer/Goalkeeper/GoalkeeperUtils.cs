using UnityEngine;

namespace Soccer.Goalkeeper
{
	public static class GoalkeeperUtils
	{
		public const float kGKCellWidth = 7.32f / 7f;
		public const float kGKCellHeight = 2.44f / 4f; // 0.61
		private static readonly Vector3 kToCellIndex = new Vector3( 1f/ kGKCellWidth, 1f / kGKCellHeight, 0f );

		public static Vector3 GridToWorld( Vector3 position, Quaternion rotation, GKCellColumn column, GKCellRow row, Vector2 normalizedOffset){
			Vector3 diff = new Vector3(-((float)kGKCellWidth * ((float)column + normalizedOffset.x) - 3.66f), (float)kGKCellHeight * ((float)row + normalizedOffset.y), 0);
			diff = position + rotation * diff;
			return diff;
		}
	} // class GoalkeeperUtils
} // namespace Soccer.GoalKeeper
