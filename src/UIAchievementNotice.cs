/*
 * Shows a timed achievement popup. OnShow fills title and description from AchievementNotifData,
 * plays the enter animation and stamps the show time with TimeManager.time. Update closes the
 * popup once the timeout, 2.2 s unless changed, has passed. Close plays the exit animation and
 * counts closeTimer up; after 0.6 s the object is deactivated and OnHide is called.
 */
using UnityEngine;
using UnityEngine.UI;
using GameDTO;
using SoccerNotification;

public class UIAchievementNotice : Notification
{
	public Image cup;
	public Text tfTitle;
    public Text tfDesc;

    public Animation Anim;

    public RectTransform ContentRectTransform;
    Vector2 positionOnStart;

    float timeout;

    /// <summary>
    /// -1 means no exit is running; zero or more is seconds elapsed in the exit animation, and it
    /// blocks repeated closes.
    /// </summary>
    float closeTimer = -1f;

    /// <summary>
    /// Show time stamp, or -1 once the timeout has fired.
    /// </summary>
    float timeoutTimer = -1f;

    SoccerNotification.AchievementNotifData achievementNotif;

    public override void OnShow (NotificationData notifData)
	{
        base.OnShow(notifData);

        GameAudioManager.Instance.PlaySound("achievement_popup");

        achievementNotif = (SoccerNotification.AchievementNotifData) notifData;
        
        GameUtils.Reset(Anim);
        Anim.Play("NotificationEnter@");

        tfTitle.text = achievementNotif.title;
        tfDesc.text = achievementNotif.desc;

        timeout = 2.2f;
        timeoutTimer = TimeManager.time;
        closeTimer = -1f;
    }

    /// <summary>
    /// The new timeout is still measured from the original show time.
    /// </summary>
    public override void OnChangeTimeOut(float newTimeout)
    {
        base.OnChangeTimeOut(newTimeout);

        timeout = newTimeout;
    }

    public void Close()
    {
        if (closeTimer >= 0f)
            return;

        Anim.Play("NotificationExit@");
        closeTimer = 0f;
    }

	protected void OnBackButtonAction ()
	{
		Signal_OnDismissRelease ();
    }

    public void Signal_OnDismissRelease()
    {
        if (closeTimer >= 0f)
            return;

        SoccerAnalyticsEvents.Instance.OnFacebookFriendStatusNotificationDismiss();
        GameAudioManager.Instance.PlaySound("click");
        Close();
    }

    void Awake()
    {
        positionOnStart = ContentRectTransform.anchoredPosition;

        // Shifts the content 50 units up on that device and stores the shifted position.
        if (UIRoot.IsIPhoneX)
        {
            positionOnStart.y += 50f;
            ContentRectTransform.anchoredPosition = positionOnStart;
        }
    }

    void Update()
    {        
        if(timeoutTimer > 0f)
        {
            // The closeTimer check keeps the timeout from restarting an exit already begun by a
            // dismiss.
            if(TimeManager.time - timeoutTimer > timeout && closeTimer < 0)
            {
                timeoutTimer = -1f;
                Close();
            }
        }

        if (closeTimer >= 0f)
        {
            closeTimer += TimeManager.deltaTime;

            if (closeTimer >= 0.6f)
            {
                closeTimer = -1f;
                this.gameObject.SetActive(false);
                OnHide();
            }
        }
    }
}
