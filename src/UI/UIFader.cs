// The full screen fader: fades the screen to black and back to transparent, after a delay, calling back once black.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIFader : MonoBehaviour
{
	public static UIFader Instance;

	public Image fadeGo;
	public bool loading;

	void Awake()
	{
		Instance = this;
	}

	public static bool IsActive()
	{
		return Instance != null && Instance.fadeGo.gameObject.activeSelf;
	}

	public static void FadeToBlack(float duration, float delay = 0f)
	{
		if (Instance != null)
			Instance.Run(Instance.Fade(1f, duration, delay));
	}

	public static void FadeToTransparent(float duration, float delay = 0f)
	{
		if (Instance != null)
			Instance.Run(Instance.Fade(0f, duration, delay));
	}

	public static void FadeInAndOut(float fadeInDuration, float blackDuration, float fadeOutDuration, Action<bool> onBlack, bool realtime = true)
	{
		if (Instance != null)
			Instance.Run(Instance.InAndOut(fadeInDuration, blackDuration, fadeOutDuration, onBlack, realtime));
	}

	private void Run(IEnumerator routine)
	{
		StopAllCoroutines();
		StartCoroutine(routine);
	}

	private void SetAlpha(float alpha)
	{
		Color color = fadeGo.color;
		color.a = alpha;
		fadeGo.color = color;
	}

	private IEnumerator Fade(float targetAlpha, float duration, float delay, bool realtime = true)
	{
		if (delay > 0f)
			yield return new WaitForSecondsRealtime(delay);
		fadeGo.gameObject.SetActive(true);
		float startAlpha = fadeGo.color.a;
		for (float t = 0f; t < duration; t += realtime ? Time.unscaledDeltaTime : Time.deltaTime)
		{
			SetAlpha(Mathf.Lerp(startAlpha, targetAlpha, t / duration));
			yield return null;
		}
		SetAlpha(targetAlpha);
		if (targetAlpha <= 0f)
			fadeGo.gameObject.SetActive(false);
	}

	private IEnumerator InAndOut(float fadeInDuration, float blackDuration, float fadeOutDuration, Action<bool> onBlack, bool realtime)
	{
		yield return Fade(1f, fadeInDuration, 0f, realtime);
		if (onBlack != null)
			onBlack(true);
		if (blackDuration > 0f)
			yield return realtime ? new WaitForSecondsRealtime(blackDuration) : new WaitForSeconds(blackDuration);
		yield return Fade(0f, fadeOutDuration, 0f, realtime);
	}
}
