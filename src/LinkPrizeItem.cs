using System.Collections;
using UnityEngine;

public class LinkPrizeItem : MonoBehaviour
{
    public void AnimateTaking(float duration)
    {
        if (!gameObject.activeInHierarchy)
            return;

        StartCoroutine(AnimateTakingCoroutine(duration));
    }

    IEnumerator AnimateTakingCoroutine(float duration)
    {
        Vector3 startScale = transform.localScale;
        float t = 0f;
        while (t < duration)
        {
            t += TimeManager.deltaTime;
            transform.localScale = Vector3.Lerp(startScale, Vector3.zero, t / duration);
            yield return null;
        }

        gameObject.SetActive(false);
        transform.localScale = startScale;
    }
}
