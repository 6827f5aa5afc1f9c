// Moves a UI element elastically in to its place, or out by an offset (and back in), telling listeners when the way out ends.
using System;
using DALTETEC.Math;
using UnityEngine;

public class UIElasticInAndOut : MonoBehaviour
{
	public Vector2 outOffset = new Vector2(0f, -1000f);
	public float duration = 0.6f;
	public bool MovementOut;
	public bool outThenIn;

	public event Action OnOutAnimationEndListeners;

	private RectTransform rectTransform;
	private Vector2 inPosition;
	private Vector2 from;
	private Vector2 to;
	private float elapsed;
	private bool animating;
	private bool movingOut;

	private void Initialize()
	{
		if (rectTransform != null)
			return;
		rectTransform = GetComponent<RectTransform>();
		inPosition = rectTransform.anchoredPosition;
	}

	public void StartAnimation()
	{
		Initialize();
		Begin(MovementOut);
	}

	public void StopAnimation()
	{
		Initialize();
		if (animating)
			rectTransform.anchoredPosition = to;
		animating = false;
	}

	public void ResetPosition(bool outside)
	{
		Initialize();
		animating = false;
		rectTransform.anchoredPosition = outside ? inPosition + outOffset : inPosition;
	}

	private void Begin(bool outwards)
	{
		movingOut = outwards;
		from = outwards ? inPosition : inPosition + outOffset;
		to = outwards ? inPosition + outOffset : inPosition;
		rectTransform.anchoredPosition = from;
		elapsed = 0f;
		animating = true;
	}

	void Update()
	{
		if (!animating)
			return;
		elapsed += Time.deltaTime;
		if (elapsed < duration)
		{
			EasingFunction ease = movingOut ? (EasingFunction)DALTETECEasing.EaseInBack : DALTETECEasing.EaseOutElastic;
			rectTransform.anchoredPosition = new Vector2(ease(elapsed, from.x, to.x - from.x, duration), ease(elapsed, from.y, to.y - from.y, duration));
			return;
		}
		rectTransform.anchoredPosition = to;
		animating = false;
		if (movingOut)
		{
			if (OnOutAnimationEndListeners != null)
				OnOutAnimationEndListeners();
			if (outThenIn)
				Begin(false);
		}
	}
}
