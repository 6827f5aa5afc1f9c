/*
 * Shows the minutes left until a deadline, rounded up, and raises Driiin once when the count
 * reaches zero.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class MinutesCounter : MonoBehaviour {

	public Text TextField;

	private int minutes;
	public event EventHandler Driiin;

	private float finalTime = -1;

	public void SetTime(float secondsToWait) {
		finalTime = TimeManager.time + secondsToWait;
		UpdateText();
	}

	public void Stop() {
		finalTime = -1;
		minutes = 0;
	}

	// Update is called once per frame
	void Update () {
		// The cached minutes value gates the update, so it runs only after SetTime shows a nonzero
		// count; Stop zeroes it so no event fires.
		if (minutes > 0) {
			UpdateText();
			if (minutes == 0) {
				//Finished
				finalTime = -1;
				if (Driiin != null) {
					Driiin(this, null);
				}
			}
		}
	}

	private int GetCurrentMinutes() {
		if (finalTime > TimeManager.time) {
			// Rounds up, so 61 s left shows 2 minutes and 60 s shows 1.
			return Mathf.CeilToInt((finalTime - TimeManager.time) / 60f);
		} else {
			return 0;
		}
	}

	private void UpdateText() {
		int currMinutes = GetCurrentMinutes();
		if (minutes != currMinutes) {
			if (currMinutes != 1) {
				TextField.text = currMinutes + " " + LocalizationManager.Instance.GetLocaleString("minutes_word");
			} else {
				TextField.text = "1 " + LocalizationManager.Instance.GetLocaleString("minute_word");
			}
			minutes = currMinutes;
		}
	}
}
