/*
 * Converts between world positions and a grid of cells across the goalkeeper's plane. The cells
 * are kGKCellWidth wide and kGKCellHeight high, column 0 starts at local x = 3.66 and x runs
 * toward negative values, and rows start at local y = 0. The two methods are inverses within the
 * grid.
 */
using UnityEngine;

namespace Soccer.Goalkeeper
{
	public static class GoalkeeperUtils
	{
		/// <summary>
		/// 7.32 split into 7 columns and 2.44 split into 4 rows give a cell of about 1.0457 by
		/// 0.61.
		/// </summary>
		public const float kGKCellWidth = 7.32f / 7f;
		public const float kGKCellHeight = 2.44f / 4f; // 0.61
		private static readonly Vector3 kToCellIndex = new Vector3( 1f/ kGKCellWidth, 1f / kGKCellHeight, 0f );

		public static Vector3 GridToWorld( Vector3 position, Quaternion rotation, GKCellColumn column, GKCellRow row, Vector2 normalizedOffset){
			// Example: column 3 with an offset x of 0.5 gives -(1.0457 * 3.5 - 3.66) = 0, the
			// centre line. The local offset is then rotated and added to the origin.
			Vector3 diff = new Vector3(-((float)kGKCellWidth * ((float)column + normalizedOffset.x) - 3.66f), (float)kGKCellHeight * ((float)row + normalizedOffset.y), 0);
			diff = position + rotation * diff;
			return diff;
		}

		public static void WorldToGrid(Transform gk, Vector3 position, bool clamp, out GKCellColumn column, out GKCellRow row, out Vector2 normalizedOffset, out bool inside){
			// The world point is brought into the keeper's local frame by undoing its position and
			// rotation.
			Vector3 local = Quaternion.Inverse(gk.rotation) * (position - gk.position);
			float u = (3.66f - local.x) * kToCellIndex.x;
			float v = local.y * kToCellIndex.y;
			// inside is computed before any clamping, so it is false for points outside the grid
			// even when clamp is true.
			inside = u >= 0f && u < (float)GKCellColumn.Count && v >= 0f && v < (float)GKCellRow.Count;
			if (clamp) {
				// Clamping just below Count keeps the floor in the last cell and the offset under
				// 1.
				u = Mathf.Clamp(u, 0f, (float)GKCellColumn.Count - 0.001f);
				v = Mathf.Clamp(v, 0f, (float)GKCellRow.Count - 0.001f);
			}
			int c = Mathf.Clamp(Mathf.FloorToInt(u), 0, (int)GKCellColumn.Count - 1);
			int r = Mathf.Clamp(Mathf.FloorToInt(v), 0, (int)GKCellRow.Count - 1);
			column = (GKCellColumn)c;
			row = (GKCellRow)r;
			// Example: a local x of 0 gives u = 3.66 / 1.0457 = 3.5, so column 3 with an offset of
			// 0.5. Without clamping, an outside point gets an edge cell and an offset outside 0 to
			// 1.
			normalizedOffset = new Vector2(u - c, v - r);
		}
	} // class GoalkeeperUtils
} // namespace Soccer.GoalKeeper
