using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Career3DProgressBar : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public RectTransform pointsRoot;
    public RectTransform pointPrefab;
    public RectTransform handle;
    public Image fill;
    public float fadeSpeed = 4f;
    public float hideDelay = 1f;

    private readonly List<RectTransform> points = new List<RectTransform>();
    private float targetAlpha;
    private float hideTime = -1f;

    public void SetupPoints(List<float> positions)
    {
        for (int i = 0; i < points.Count; i++)
            Destroy(points[i].gameObject);
        points.Clear();

        for (int i = 0; i < positions.Count; i++)
        {
            RectTransform point = Instantiate(pointPrefab, pointsRoot);
            point.gameObject.SetActive(true);
            point.anchorMin = point.anchorMax = new Vector2(Mathf.Clamp01(positions[i]), 0.5f);
            point.anchoredPosition = Vector2.zero;
            points.Add(point);
        }
    }

    public void Show()
    {
        hideTime = -1f;
        targetAlpha = 1f;
    }

    public void Hide()
    {
        hideTime = TimeManager.time + hideDelay;
    }

    public void SetNormalizedPosition(float position)
    {
        handle.anchorMin = handle.anchorMax = new Vector2(Mathf.Clamp01(position), handle.anchorMin.y);
    }

    public void SetFillPercentage(float percentage)
    {
        fill.fillAmount = Mathf.Clamp01(percentage);
    }

    void Update()
    {
        if (hideTime >= 0f && TimeManager.time >= hideTime)
        {
            hideTime = -1f;
            targetAlpha = 0f;
        }

        canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, targetAlpha, fadeSpeed * TimeManager.deltaTime);
    }
}
