// An info balloon: a text in a bubble, kept within a maximum width, hidden after a delay; tells its listeners when it goes away.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class InfoBalloonImage : MonoBehaviour
{
	public Text text;
	public RectTransform bubble;
	public LayoutElement layout;

	public event Action<InfoBalloonImage> onDisable;

	public void SetMaxWidth(float maxWidth)
	{
		if (maxWidth > 0f)
			layout.preferredWidth = Mathf.Min(text.preferredWidth, maxWidth);
	}

	public void Hide(float delay)
	{
		StopAllCoroutines();
		if (delay <= 0f)
			gameObject.SetActive(false);
		else
			StartCoroutine(HideDelayed(delay));
	}

	IEnumerator HideDelayed(float delay)
	{
		yield return new WaitForSeconds(delay);
		gameObject.SetActive(false);
	}

	void OnDisable()
	{
		if (onDisable != null)
			onDisable(this);
	}
}
