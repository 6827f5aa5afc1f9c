/*
 * Shows a "2x GOLD" label with a countdown. Setup stores the remaining time and a wall-clock
 * stamp; each Update subtracts the time elapsed since the previous frame and redraws.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class UIDoubleCash : MonoBehaviour {

	public Text tfLabel;
	public Text tfTimer;
	public Button button;
	
	private TimeSpan countDownTimeSpan;
	private DateTime prevTime;

	public void Setup(TimeSpan timeSpan)
	{
		tfLabel.text = "2x GOLD";
		countDownTimeSpan = timeSpan;
		prevTime = DateTime.Now;
		
		FillTimer(countDownTimeSpan);
	}
	
	/// <summary>
	/// Hides the timer once hours, minutes and seconds are all at most zero. Otherwise it pads
	/// minutes and seconds to two digits and omits zero hours, so 1:05:07 shows "1h 05m 07s" and
	/// 0:03:09 shows "03m 09s".
	/// </summary>
	private void FillTimer(TimeSpan timeSpan)
	{
		Int32 hours = timeSpan.Hours;
		Int32 mins = timeSpan.Minutes;
		Int32 secs = timeSpan.Seconds;
		
		if(hours <= 0 && mins <= 0 && secs <= 0)
		{
			tfTimer.enabled = false;
			return;
		}
		
		tfTimer.enabled = true;
		string timeStr = string.Empty;
		if(hours > 0) timeStr = hours.ToString() + "h ";
		if(hours > 0 || mins > 0) timeStr += (mins > 9 ? mins.ToString() : ("0"+mins.ToString())) + "m ";
		timeStr += (secs > 9 ? secs.ToString() : ("0"+secs.ToString())) + "s";
		tfTimer.text = timeStr;
	}
	
	// Update is called once per frame
	void Update () {
		if(countDownTimeSpan.Seconds >= 0)
		{
			countDownTimeSpan = countDownTimeSpan.Subtract(DateTime.Now - prevTime);
			prevTime = DateTime.Now;
			FillTimer(countDownTimeSpan);
		}		
	}
}
