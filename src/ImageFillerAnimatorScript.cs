/*
 * Drives an Image's fill toward a target fillAmount at a fixed rate and tints it between
 * emptyColor and fullColor by the current fill. SetFill jumps straight to a value, while the
 * animate methods only set the target, and optionally the starting fill, and let Update close the
 * gap.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ImageFillerAnimatorScript : MonoBehaviour {
	
	public float fillAmount;
	
	public float completeFillAnimationDuration;
	
	public Color emptyColor;
	public Color fullColor;
	
	private Image myImage;
	
	// Use this for initialization
	void Awake () {
		myImage = GetComponent<Image>();
	}
	
	void Start() {
	}
	
	// Update is called once per frame
	void Update () {
				
		if (Mathf.Approximately(myImage.fillAmount, fillAmount)) {
			// Nothing to do
			return;
		}
		
		if (myImage.fillAmount > fillAmount) {
			//Background image is ahead --> animate loss
			if (completeFillAnimationDuration > 0) {
				// The step is 1/duration per second, so a full 0 to 1 sweep takes
				// completeFillAnimationDuration seconds; with 2 s, going from 0.8 to 0.2 takes 1.2
				// s. Overshoot is clamped to the target.
				myImage.fillAmount -= (1f/completeFillAnimationDuration) * Time.deltaTime;
				if (myImage.fillAmount < fillAmount) {
					myImage.fillAmount = fillAmount;
				}
			} else {
				myImage.fillAmount = fillAmount;
			}
		} else {
			//Foreground image is ahead --> animate win
			if (completeFillAnimationDuration > 0) {
				myImage.fillAmount += (1f/completeFillAnimationDuration) * Time.deltaTime;
				if (myImage.fillAmount > fillAmount) {
					myImage.fillAmount = fillAmount;
				}
			} else {
				myImage.fillAmount = fillAmount;
			}
		}
		
		myImage.color = Color.Lerp(emptyColor, fullColor, myImage.fillAmount);
	}
	
	public void SetFill(float fillAmount) {
		this.fillAmount = fillAmount;
		myImage.fillAmount = fillAmount;
	}
	
	public void AnimateFill(float fillAmount) {
		this.fillAmount = fillAmount;
	}
	
	public void AnimateFillFromTo(float startFill, float endFill) {
		fillAmount = endFill;
		myImage.fillAmount = startFill;
	}
	
	public void AnimateFillFromToDealyed(float startFill, float endFill) {
		StartCoroutine(setFillDealyAnim(startFill, endFill));
	}
	
	IEnumerator setFillDealyAnim(float startFill, float endFill) {
		// Waits half a second before setting start and target, so the image keeps its old fill
		// until then.
		yield return new WaitForSeconds(0.5f);
		fillAmount = endFill;
		myImage.fillAmount = startFill;
		
	}
		
}
