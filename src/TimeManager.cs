// The game's clocks: the master (game) time source with slow motion and pause, and the static time / deltaTime read everywhere.
using DALTETEC.Math;
using UnityEngine;

public class TimeSource
{
	private readonly bool unscaled;
	private int frame = -1;
	private float totalTime;
	private float deltaTime;
	private float timeMultiplier = 1f;
	private bool isPaused;

	private EasingFunction sloMoEasing;
	private float sloMoFrom;
	private float sloMoTo;
	private float sloMoDuration;
	private float sloMoElapsed;

	public TimeSource(bool unscaled)
	{
		this.unscaled = unscaled;
	}

	public float TotalTime
	{
		get { Sync(); return totalTime; }
	}

	public float DeltaTime
	{
		get { Sync(); return deltaTime; }
	}

	public float TimeMultiplier
	{
		get { Sync(); return timeMultiplier; }
		set { Sync(); timeMultiplier = value; }
	}

	public bool IsPaused
	{
		get { return isPaused; }
		internal set { Sync(); isPaused = value; }
	}

	public void PlaySloMo(float from, float to, float duration, EasingFunction easing)
	{
		Sync();
		sloMoFrom = from;
		sloMoTo = to;
		sloMoDuration = duration;
		sloMoElapsed = 0f;
		sloMoEasing = easing;
		timeMultiplier = from;
	}

	public void StopSloMo()
	{
		sloMoEasing = null;
	}

	internal void Sync()
	{
		if (frame == Time.frameCount)
			return;
		frame = Time.frameCount;
		float realDelta = unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
		if (sloMoEasing != null)
		{
			sloMoElapsed += realDelta;
			if (sloMoElapsed >= sloMoDuration)
			{
				timeMultiplier = sloMoTo;
				sloMoEasing = null;
			}
			else
			{
				timeMultiplier = sloMoEasing(sloMoElapsed, sloMoFrom, sloMoTo - sloMoFrom, sloMoDuration);
			}
		}
		deltaTime = isPaused ? 0f : realDelta * timeMultiplier;
		totalTime += deltaTime;
	}
}

public class TimeManager : MonoBehaviour
{
	public static TimeManager Instance;

	public static float time
	{
		get { return Instance != null ? Instance.MasterSource.TotalTime : Time.time; }
	}

	public static float deltaTime
	{
		get { return Instance != null ? Instance.MasterSource.DeltaTime : Time.deltaTime; }
	}

	public TimeSource MasterSource = new TimeSource(false);
	public Signal onGamePaused = new Signal();
	public Signal onGameResumed = new Signal();
	public bool avoidApplicationPause;

	void Awake()
	{
		Instance = this;
	}

	void Update()
	{
		MasterSource.Sync();
	}

	void OnApplicationPause(bool paused)
	{
		if (avoidApplicationPause || MasterSource.IsPaused == paused)
			return;
		MasterSource.IsPaused = paused;
		if (paused)
			onGamePaused.Invoke();
		else
			onGameResumed.Invoke();
	}
}
