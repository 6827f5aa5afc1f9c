/*
 * Shows a countdown in a Text, measured in native realtime from the moment SetRemainigTime is
 * called. It refreshes at most every half second of TimeManager.time unless a refresh is forced.
 * Texts come from localized ids read on each enable: an active template whose targetToReplace
 * token receives the time, a finished text, and a not-set text. Running out shows the finished
 * text, stops updates and raises OnCountdownEnded. Reset returns to the not-set state, marked by
 * remainingTimeAtSetup of -1.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class CountdownShower : MonoBehaviour
{
	[HideInInspector]
	public Text textUi;

	public bool useActiveText;

	public string activeTextId;

	public string targetToReplace;

	public bool useFinishedText;

	public string finishedTextId;

	public bool useNotSetText;

	public string notSetTextId;

	protected float remainigTime;

	protected float timeAtSetup;

	protected float lastUpdateTime;

	protected bool shouldUpdate;

	protected bool forceUpdate;

	protected string activeText;

	protected string notSetText;

	protected string finishedText;

	protected float remainingTimeAtSetup = -1f;

	public event EventHandler OnCountdownEnded;

	private void Awake()
	{
		textUi = GetComponent<Text>();
	}

	private void OnEnable()
	{
		if (!(LocalizationManager.Instance == null))
		{
			activeText = LocalizationManager.Instance.GetLocaleString(activeTextId);
			notSetText = LocalizationManager.Instance.GetLocaleString(notSetTextId);
			finishedText = LocalizationManager.Instance.GetLocaleString(finishedTextId);
			if (remainingTimeAtSetup == -1f && useNotSetText && !string.IsNullOrEmpty(notSetText))
			{
				textUi.text = notSetText;
			}
			else
			{
				textUi.text = string.Empty;
			}
			forceUpdate = true;
		}
	}

	public void SetRemainigTime(float time)
	{
		remainingTimeAtSetup = time;
		timeAtSetup = PluginsUtils.GetNativeRealtimeSinceStartup();
		shouldUpdate = true;
		forceUpdate = true;
		Update();
	}

	public void Reset()
	{
		remainingTimeAtSetup = -1f;
		lastUpdateTime = 0f;
		shouldUpdate = false;
		if (useNotSetText && !string.IsNullOrEmpty(notSetText))
		{
			textUi.text = notSetText;
		}
		else
		{
			textUi.text = string.Empty;
		}
	}

	private void Update()
	{
		// Runs while counting, or once on a forced pass after a time has been set.
		if (textUi == null || (!shouldUpdate && (!forceUpdate || remainingTimeAtSetup == -1f)))
		{
			return;
		}
		if ((TimeManager.time - lastUpdateTime > 0.5f) || (forceUpdate && remainingTimeAtSetup != -1f))
		{
			double num = remainingTimeAtSetup - (PluginsUtils.GetNativeRealtimeSinceStartup() - timeAtSetup);
			// Seconds are cut toward zero and held at 0 or more, so 12.8 seconds left shows as 12.
			TimeSpan timeSpan = new TimeSpan(0, 0, Mathf.Max((int)num, 0));
			// Without useFinishedText, a negative remaining time keeps showing zero and updates
			// carry on.
			if (num >= 0.0 || !useFinishedText)
			{
				lastUpdateTime = TimeManager.time;
				string limitedTimeString = GameManager.Instance.GetLimitedTimeString(timeSpan, 2, false);
				if (useActiveText)
				{
					textUi.text = activeText.Replace(targetToReplace, limitedTimeString);
				}
				else
				{
					textUi.text = limitedTimeString;
				}
			}
			else
			{
				shouldUpdate = false;
				textUi.text = finishedText;
				if (this.OnCountdownEnded != null)
				{
					this.OnCountdownEnded(this, null);
				}
			}
		}
		forceUpdate = false;
	}
}
