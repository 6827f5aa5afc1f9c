// Animates the career's stage-completed texts: a scale-in that stays then fades, or an entry from the side that stays then leaves the other way.
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CareerTextAnimator : MonoBehaviour
{
	public Text text;
	public RectTransform target;
	public float lateralDistance = 800f;

	public void AnimateStageCompletedText(string value, float scaleDuration, float stayDuration, float fadeDuration)
	{
		StopAllCoroutines();
		StartCoroutine(ScaleInAndFade(value, scaleDuration, stayDuration, fadeDuration));
	}

	public void AnimateLateralExit(string value, float moveDuration, float stayDuration)
	{
		StopAllCoroutines();
		StartCoroutine(LateralInAndOut(value, moveDuration, stayDuration));
	}

	IEnumerator ScaleInAndFade(string value, float scaleDuration, float stayDuration, float fadeDuration)
	{
		Begin(value);
		for (float t = 0f; t < scaleDuration; t += TimeManager.deltaTime)
		{
			target.localScale = Vector3.one * Mathf.Lerp(0f, 1f, t / scaleDuration);
			yield return null;
		}
		target.localScale = Vector3.one;
		yield return new WaitForSeconds(stayDuration);

		Color color = text.color;
		for (float t = 0f; t < fadeDuration; t += TimeManager.deltaTime)
		{
			text.color = new Color(color.r, color.g, color.b, Mathf.Lerp(1f, 0f, t / fadeDuration));
			yield return null;
		}
		End();
	}

	IEnumerator LateralInAndOut(string value, float moveDuration, float stayDuration)
	{
		Begin(value);
		Vector2 center = Vector2.zero;
		yield return Move(center + Vector2.left * lateralDistance, center, moveDuration);
		yield return new WaitForSeconds(stayDuration);
		yield return Move(center, center + Vector2.right * lateralDistance, moveDuration);
		End();
	}

	IEnumerator Move(Vector2 from, Vector2 to, float duration)
	{
		for (float t = 0f; t < duration; t += TimeManager.deltaTime)
		{
			target.anchoredPosition = Vector2.Lerp(from, to, t / duration);
			yield return null;
		}
		target.anchoredPosition = to;
	}

	void Begin(string value)
	{
		text.text = value;
		text.color = new Color(text.color.r, text.color.g, text.color.b, 1f);
		target.localScale = Vector3.one;
		target.anchoredPosition = Vector2.zero;
		target.gameObject.SetActive(true);
	}

	void End()
	{
		target.gameObject.SetActive(false);
	}
}
