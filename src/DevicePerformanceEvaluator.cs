// Rates the device from 0 to 1 by the frame rate it holds while evaluation is on (during matches); the mark is kept in PlayerPrefs (in thousandths).
using UnityEngine;

public class DevicePerformanceEvaluator : Manager<DevicePerformanceEvaluator>
{
	private const string MarkKey = "device_performance_mark";
	private const float TargetFrameTime = 1f / 60f;

	private bool evaluating;
	private float evaluatedTime;
	private int evaluatedFrames;

	public float GetPerformanceMark()
	{
		return PlayerPrefs.GetInt(MarkKey, 1000) / 1000f;
	}

	public void SetEvaluation(bool enabled)
	{
		if (evaluating && !enabled && evaluatedFrames > 0 && evaluatedTime > 0f)
		{
			PlayerPrefs.SetInt(MarkKey, Mathf.RoundToInt(1000f * Mathf.Clamp01(TargetFrameTime * evaluatedFrames / evaluatedTime)));
			PlayerPrefs.Save();
		}
		if (enabled && !evaluating)
		{
			evaluatedTime = 0f;
			evaluatedFrames = 0;
		}
		evaluating = enabled;
	}

	void Update()
	{
		if (evaluating)
		{
			evaluatedTime += Time.unscaledDeltaTime;
			evaluatedFrames++;
		}
	}
}
