/*
 * Serializable side insets that shrink a Rect. RemoveMirrored swaps which inset shifts xMin, for a
 * horizontally flipped cell.
 */
using UnityEngine;
using System;

namespace Soccer.Goalkeeper
{
	[Serializable]
	public struct CellOffset
	{
		public float left;
		public float right;
		public float top;
		public float bottom;
		
		public Rect Remove(Rect rect)
		{
			// Example: Rect(0,0,10,10) with left 1, right 2 gives x 1, width 7.
			return new Rect(rect.xMin + left, rect.yMin + bottom, rect.width - (left + right), rect.height - (top + bottom));
		}
		public Rect RemoveMirrored(Rect rect)
		{
			return new Rect(rect.xMin + right, rect.yMin + bottom, rect.width - (left + right), rect.height - (top + bottom));
		}
	}
}
