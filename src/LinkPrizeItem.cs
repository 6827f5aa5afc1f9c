// The prize shown at a career stage; when the stage's medals are won it is taken: it grows and fades away.
using System.Collections;
using UnityEngine;

public class LinkPrizeItem : MonoBehaviour
{
	public SpriteRenderer[] renderers;
	public float takenScale = 1.5f;

	public void AnimateTaking(float duration)
	{
		StopAllCoroutines();
		StartCoroutine(Taking(duration));
	}

	IEnumerator Taking(float duration)
	{
		Vector3 startScale = transform.localScale;
		for (float t = 0f; t < duration; t += TimeManager.deltaTime)
		{
			float k = t / duration;
			transform.localScale = startScale * Mathf.Lerp(1f, takenScale, k);
			foreach (SpriteRenderer spriteRenderer in renderers)
			{
				Color color = spriteRenderer.color;
				spriteRenderer.color = new Color(color.r, color.g, color.b, 1f - k);
			}
			yield return null;
		}

		transform.localScale = startScale;
		gameObject.SetActive(false);
	}
}
