// The in-game tutorial overlay: a hand that shows the gesture from one screen point to another, a tooltip, and the tutorial's continue button.
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UITutorialIngamePage : MonoBehaviour
{
	public Button button;
	public RectTransform hand;
	public GameObject toolTipGo;
	public Text tfToolTip;
	public float gestureDuration = 1f;

	[HideInInspector]
	public bool animating;

	Coroutine animation;

	public void Animate(Vector3 fromScreenPoint, Vector3 toScreenPoint, bool loop = false)
	{
		EndAnim();
		animation = StartCoroutine(AnimateHand(fromScreenPoint, toScreenPoint, loop));
	}

	IEnumerator AnimateHand(Vector3 from, Vector3 to, bool loop)
	{
		animating = true;
		ShowHand();
		do
		{
			float start = Time.time;
			while (Time.time - start < gestureDuration)
			{
				hand.position = Vector3.Lerp(from, to, (Time.time - start) / gestureDuration);
				yield return null;
			}
			hand.position = to;
			yield return null;
		}
		while (loop);
		animating = false;
		animation = null;
	}

	public void EndAnim()
	{
		if (animation != null)
			StopCoroutine(animation);
		animation = null;
		animating = false;
		HideHand();
	}

	public void ShowHand()
	{
		hand.gameObject.SetActive(true);
	}

	public void HideHand()
	{
		hand.gameObject.SetActive(false);
	}

	public void ShowToolTip(string text)
	{
		tfToolTip.text = text;
		toolTipGo.SetActive(true);
	}

	public void HideToolTip()
	{
		toolTipGo.SetActive(false);
	}
}
