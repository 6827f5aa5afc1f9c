/*
 * Groups the tuning values for the crossbar challenge into one serializable struct, so Unity can
 * store them as a block and show each Tooltip text on hover in the Inspector. The fields describe
 * a target area on the crossbar: its size, the random spread on that size and how much it shrinks
 * per hit, a lower bound, and its movement speed with its growth per hit, an upper bound and a
 * travel range. No field has an initializer, so a value made with new holds zero in every field,
 * and any non-zero value comes from serialized data.
 */
using UnityEngine;

namespace Soccer
{
	[System.Serializable]
	public struct CrossbarChallengeConfig
	{
		[Tooltip ("Float in the interval (0,1], where 0 (excluded) indicates a null portion of the crossbar, while 1 (included) indicates the whole crossbar")]
		public float crossbarActivePortion;

		/// <summary>
		/// This value uses the same normalized units as crossbarActivePortion, so a variance of 0.1
		/// around a portion of 0.5 spans 0.4 to 0.6.
		/// </summary>
		[Tooltip ("This value is used to add some randomness to crossbarActivePortion. This value should be intended as a maximum absolute value to add to or subtract from crossbarActivePortion.\r\n        If the final value exceeds 1, 1 will be chosen. If the final value is 0 or less than minValue, minValue will be chosen")]
		public float crossbarActivePortionVariance;

		[Tooltip ("If this value is greater than 0, it will be used to reduce the active portion by a percentage factor at each player hit.\r\n        For example, if this value is 0.02, 2% of the active portion will be removed from the original value at each Step.\r\n        Note that crossbarActivePortionVariance is not influenced by this value")]
		public float crossbarActivePortionReductionStep;

		[Tooltip ("Used to indicate the minimum active portion possible. No active portions smaller than this will be created even if the computation should do so")]
		public float crossbarActivePortionMinValue;

		[Tooltip ("Movement speed of the active portion, if 0, the area will be steady, otherwise it will move around")]
		public float activePortionSpeed;

		[Tooltip ("If this value is greater than 0, it will be used to increment (linearly) the speed of the active portion at each player hit.\r\n        For example if this value is 0.01, activePortionSpeed will be incremented by 0.01 at each step.\r\n        This works even if the original speed was 0")]
		public float activePortionSpeedIncrementStep;

		[Tooltip ("Used to indicate the maximum active portion speed possible. If computed speed should exceed this value, this value will be used for speed.\r\n        Defaults to '1'")]
		public float activePortionMaxSpeed;

		[Tooltip ("if activePortionSpeed is greater than 0, this indicates the maximum distance that can be covered by the active portion while moving. Value is normalized")]
		public float activePortionMaxMovement;
	}
}
