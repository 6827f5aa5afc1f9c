/*
 * Selects an easing curve, from linear through quadratic up to quintic.
 */
using UnityEngine;

public enum PulseEffectEasingTypes
{
	Linear,
	Quad,
	Cubic,
	Quartic,
	Quintic
}
