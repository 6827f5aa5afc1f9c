// The career map's progress bar: a mark per stadium, the reached part filled, a cursor at the position dragged to; shown while dragging, faded out after.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Career3DProgressBar : MonoBehaviour
{
	public CanvasGroup canvasGroup;
	public RectTransform bar;
	public RectTransform cursor;
	public Image fill;
	public RectTransform pointPrefab;
	public float hideDelay = 1f;
	public float fadeDuration = 0.3f;

	readonly List<RectTransform> points = new List<RectTransform>();
	Coroutine fade;

	public void SetupPoints(List<float> normalizedPositions)
	{
		while (points.Count < normalizedPositions.Count)
			points.Add(Instantiate(pointPrefab, bar, false));

		for (int i = 0; i < points.Count; i++)
		{
			bool used = i < normalizedPositions.Count;
			points[i].gameObject.SetActive(used);
			if (used)
				points[i].anchoredPosition = new Vector2(normalizedPositions[i] * bar.rect.width, 0f);
		}
	}

	public void SetNormalizedPosition(float normalizedPosition)
	{
		cursor.anchoredPosition = new Vector2(Mathf.Clamp01(normalizedPosition) * bar.rect.width, cursor.anchoredPosition.y);
	}

	public void SetFillPercentage(float normalizedFill)
	{
		fill.fillAmount = Mathf.Clamp01(normalizedFill);
	}

	public void Show()
	{
		if (fade != null)
			StopCoroutine(fade);
		fade = null;
		canvasGroup.alpha = 1f;
	}

	public void Hide()
	{
		if (fade != null)
			StopCoroutine(fade);
		fade = StartCoroutine(FadeOut());
	}

	IEnumerator FadeOut()
	{
		yield return new WaitForSeconds(hideDelay);
		float start = canvasGroup.alpha;
		for (float t = 0f; t < fadeDuration; t += TimeManager.deltaTime)
		{
			canvasGroup.alpha = Mathf.Lerp(start, 0f, t / fadeDuration);
			yield return null;
		}
		canvasGroup.alpha = 0f;
		fade = null;
	}
}
