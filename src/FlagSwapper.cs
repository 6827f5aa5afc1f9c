/*
 * Cycles through allFlags by sliding two images: FlagA shows the current flag at its resting spot
 * and FlagB waits at an outer spot with the next one. Update runs a small state machine on two
 * timestamps: a positive start time means a slide is running, otherwise a positive end time means
 * the pause between slides is counting, and both at -1 means idle. After each slide the images
 * snap back and the sprite passes from B to A, so the view looks continuous.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FlagSwapper : MonoBehaviour {

	public Image FlagA;
	public Image FlagB;
	public float SwapAnimationDuration;
	public float TimeBetweenSwaps;

	public Sprite[] allFlags;

	private float swapAnimationStartTime;
	private float swapAnimationEndTime;

	private Vector2 basePos;
	private Vector2 outerPos;

	public bool randomizeNext;
	private int currentFlagIdx;
	
	public bool autoStart;

	// Use this for initialization
	void Awake () {
		// The editor-placed positions of the two images define the resting and outer spots, which
		// OnDisable and each finished slide restore.
		basePos = FlagA.rectTransform.anchoredPosition;
		outerPos = FlagB.rectTransform.anchoredPosition;
		swapAnimationStartTime = -1;
		swapAnimationEndTime = -1;

		currentFlagIdx = -1;
	} 

	// called when enable
	void OnEnable() {
		if (autoStart) {
			FlagA.sprite = GetNextFlag();
			FlagB.sprite = GetNextFlag();
			swapAnimationEndTime = TimeManager.time;
		}
	}

	void OnDisable() {
		//Reset state
		FlagA.rectTransform.anchoredPosition = new Vector2(basePos.x, basePos.y);
		FlagB.rectTransform.anchoredPosition = new Vector2(outerPos.x, outerPos.y);
		swapAnimationStartTime = -1;
		swapAnimationEndTime = -1;
	}

	// Update is called once per frame
	void Update () {
		if (swapAnimationStartTime > 0f) {
			if (TimeManager.time - swapAnimationStartTime < SwapAnimationDuration) {
				// Both flags shift by the same offset, basePos - outerPos, eased over
				// SwapAnimationDuration; FlagA starts from basePos and FlagB from outerPos.
				FlagA.rectTransform.anchoredPosition = new Vector2(DALTETEC.Math.DALTETECEasing.EaseInOutExpo((TimeManager.time - swapAnimationStartTime), basePos.x, basePos.x - outerPos.x, SwapAnimationDuration), DALTETEC.Math.DALTETECEasing.EaseInOutExpo((TimeManager.time - swapAnimationStartTime), basePos.y, basePos.y - outerPos.y, SwapAnimationDuration));
				FlagB.rectTransform.anchoredPosition = new Vector2(DALTETEC.Math.DALTETECEasing.EaseInOutExpo((TimeManager.time - swapAnimationStartTime), outerPos.x, basePos.x - outerPos.x, SwapAnimationDuration), DALTETEC.Math.DALTETECEasing.EaseInOutExpo((TimeManager.time - swapAnimationStartTime), outerPos.y, basePos.y - outerPos.y, SwapAnimationDuration));
			} else {
				FlagA.rectTransform.anchoredPosition = new Vector2(basePos.x, basePos.y);
				FlagA.sprite = FlagB.sprite;
				FlagB.rectTransform.anchoredPosition = new Vector2(outerPos.x, outerPos.y);
				FlagB.sprite = GetNextFlag();
				swapAnimationStartTime = -1f;
				swapAnimationEndTime = TimeManager.time;
			}
		} else if (swapAnimationEndTime > 0 && TimeManager.time - swapAnimationEndTime >= TimeBetweenSwaps) {
			swapAnimationStartTime = TimeManager.time;
			swapAnimationEndTime = -1;
		}
	}

	Sprite GetNextFlag() {
		if (randomizeNext) {
			currentFlagIdx = UnityEngine.Random.Range(0, allFlags.Length);
		} else {
			currentFlagIdx = (currentFlagIdx + 1) % allFlags.Length;
		}
		return allFlags[currentFlagIdx];
	}

}
