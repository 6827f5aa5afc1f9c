/*
 * Shakes the object around the position it had when Shake was called. It moves in y, and in z at
 * 0.3 scale, for duration seconds of TimeManager.time, then returns to that position. A Shake
 * during a shake first restores the old position, so the new base is the resting spot.
 */
using UnityEngine;

public class DiapasonEffect : MonoBehaviour
{
	public bool autoStart;

	public float amplitude = 0.5f;

	public float shakeIntensity = 0.1f;

	public float shakeFrequency = 1f;

	public float duration = 2f;

	private Vector3 basePosition;

	private float amplitudeMultiplier = 1f;

	private float shakeStartTime = -1f;

	private void Start()
	{
		if (autoStart)
		{
			Shake();
		}
	}

	private void Update()
	{
		if (!(shakeStartTime < 0f))
		{
			float num = TimeManager.time - shakeStartTime;
			if (!(num <= 0f))
			{
				if (num > duration)
				{
					base.transform.position = basePosition;
					shakeStartTime = -1f;
					return;
				}
				float num2 = ComputeShakeFunction(num, duration, amplitude * amplitudeMultiplier, shakeIntensity, shakeFrequency, 0f);
				// The z offset uses the same curve with a phase of 0.33, so the two axes do not
				// move in step.
				float num3 = ComputeShakeFunction(num, duration, amplitude * amplitudeMultiplier, shakeIntensity, shakeFrequency, 0.33f);
				base.transform.position = new Vector3(basePosition.x, basePosition.y + num2, basePosition.z + num3 * 0.3f);
			}
		}
	}

	public void Shake(float amplitudeMultiplier = 1f)
	{
		if (shakeStartTime >= 0f)
		{
			EndShake();
		}
		this.amplitudeMultiplier = amplitudeMultiplier;
		basePosition = base.transform.position;
		shakeStartTime = TimeManager.time;
	}

	public void EndShake()
	{
		base.transform.position = basePosition;
		shakeStartTime = -1f;
	}

	private float ComputeShakeFunction(float x, float duration, float amplitude, float shakeIntensity, float shakeFrequency, float shakeShift, float expLevel = 2f)
	{
		if (x <= 0f)
		{
			return 0f;
		}
		// The envelope falls from amplitude to 0 as x reaches duration: with expLevel 2 it is 75%
		// at half time. Three cosines, each weighted a third and at rates 62.8, 89 and 103 times
		// shakeFrequency, make the wobble.
		float num = amplitude - amplitude * Mathf.Pow(x / duration, expLevel);
		float num2 = shakeIntensity * (num / 3f);
		float num3 = num2 * Mathf.Cos(x * 62.8f * shakeFrequency + shakeShift) + num2 * Mathf.Cos(x * 89f * shakeFrequency + shakeShift) + num2 * Mathf.Cos(x * 103f * shakeFrequency + shakeShift);
		return num3;
	}
}
