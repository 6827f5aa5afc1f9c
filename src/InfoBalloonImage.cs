using System;
using UnityEngine;
using UnityEngine.UI;

public class InfoBalloonImage : MonoBehaviour
{
    public Text label;

    public event Action<InfoBalloonImage> onDisable;

    public void Setup(string text, bool isUpsideDown)
    {
        if (label != null)
            label.text = text;
        transform.localScale = new Vector3(1f, isUpsideDown ? -1f : 1f, 1f);
        if (label != null)
            label.transform.localScale = transform.localScale;
    }

    public void SetMaxWidth(float maxWidth)
    {
        if (maxWidth <= 0f)
            return;
        RectTransform rect = GetComponent<RectTransform>();
        if (rect != null && rect.sizeDelta.x > maxWidth)
            rect.sizeDelta = new Vector2(maxWidth, rect.sizeDelta.y);
    }

    public void Hide(float delay)
    {
        Destroy(gameObject, delay);
    }

    void OnDisable()
    {
        if (onDisable != null)
            onDisable(this);
    }
}
