using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CareerTextAnimator : MonoBehaviour
{
    public Text text;
    public float lateralDistance = 1500f;

    public void AnimateStageCompletedText(string value, float enterDuration, float exitDelay, float exitDuration)
    {
        StopAllCoroutines();
        StartCoroutine(AnimateCoroutine(value, enterDuration, exitDelay, exitDuration));
    }

    public void AnimateLateralExit(string value, float exitDuration, float exitDelay)
    {
        StopAllCoroutines();
        StartCoroutine(AnimateCoroutine(value, 0f, exitDelay, exitDuration));
    }

    IEnumerator AnimateCoroutine(string value, float enterDuration, float exitDelay, float exitDuration)
    {
        RectTransform rect = text.rectTransform;
        Vector2 startPosition = rect.anchoredPosition;

        text.text = value;
        text.gameObject.SetActive(true);

        float t = 0f;
        while (t < enterDuration)
        {
            rect.localScale = Vector3.one * DALTETEC.Math.DALTETECEasing.EaseOutBack(t, 0f, 1f, enterDuration);
            yield return null;
            t += TimeManager.deltaTime;
        }
        rect.localScale = Vector3.one;

        if (exitDelay > t)
            yield return new WaitForSeconds(exitDelay - t);

        t = 0f;
        while (t < exitDuration)
        {
            rect.anchoredPosition = startPosition + Vector2.left * DALTETEC.Math.DALTETECEasing.EaseInQuint(t, 0f, lateralDistance, exitDuration);
            yield return null;
            t += TimeManager.deltaTime;
        }

        text.gameObject.SetActive(false);
        rect.anchoredPosition = startPosition;
    }
}
