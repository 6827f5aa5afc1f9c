/*
 * Shows a ranking button with a countdown to the next competition. Each frame it turns the button
 * on or off according to the server connection and offline mode, moving the label and hiding the
 * timer while off, and refreshes the timer text at most once per second.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using GamePB;

public class UIWeeklyCompetition : MonoBehaviour
{
    public Text tfLabel;
    public Text tfTimer;
    public Button button;

    bool isOn = true;
    bool competitionEnded;
    Vector3 labelPos;
    /// <summary>
    /// Label position used while the button is disabled and the timer hidden.
    /// </summary>
    Vector3 labelDisabledPos = new Vector3(0,4,0);

    /// <summary>
    /// Time of the last refresh; -1 lets the next check pass once TimeManager.time exceeds 0.
    /// </summary>
    float updateTimer = -1;

    public void Setup()
    {
        tfLabel.text = LocalizationManager.Instance.GetLocaleString("ranking_btn_label");
        updateTimer = -1;
        competitionEnded = false;
    }

    public void Signal_OnRelease()
    {
    }

    void Awake()
    {
        isOn = true;
        // Keeps the enabled position so it can be restored after disabling.
        labelPos = tfLabel.transform.localPosition;
    }

    void Update()
    {
        if (ServerConnection.Instance.CurrentState == ServerConnection.STATE.INIT)
        {
            return;
        }

        bool isEnabled = ServerConnection. Instance.IsConnected() && !PlayerData.Instance.loginData.offlineMode;
        // isOn records the applied state, so changes happen only on transitions.
        if (isOn && !isEnabled)
        {
            button.interactable = false;
            tfLabel.transform.localPosition = labelDisabledPos;
            tfTimer.gameObject.SetActive(false);
            isOn = false;
        }
        else if (isEnabled && !isOn)
        {
            button.interactable = true;
            tfLabel.transform.localPosition = labelPos;
            tfTimer.gameObject.SetActive(true);
            isOn = true;
        }

        if (isOn && TimeManager.time - updateTimer > 1)
        {
            updateTimer = TimeManager.time;
            int timeLeft = (int) GameManager.Instance.TimeToNextCompetition();
            if (timeLeft < 0)
            {
                // The ended text is set once, not every second.
                if (!competitionEnded)
                {
                    competitionEnded = true;
                    tfTimer.text = LocalizationManager.Instance.GetLocaleString("ranking_btn_competition_ended");
                }
            }
            else
            {
                competitionEnded = false;
                // For example, 3725 seconds becomes a TimeSpan of 1 hour, 2 minutes, 5 seconds.
                tfTimer.text = GameManager.Instance.GetTimeString(new TimeSpan(0, 0, timeLeft), true);
            }

        }

    }
}
