/*
 * Shows a special event notification with a title, a description and an image, plays an enter
 * animation, and closes on its own once a timeout has passed, which is 3.5 seconds unless
 * OnChangeTimeOut replaces it. Closing plays an exit animation; Update then counts 0.6 seconds
 * before deactivating the object and calling OnHide.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISpecialEventNotice : SoccerNotification.Notification
{
    public LocalizedText titleText;
    public LocalizedText descText;
    public Image eventImage;

    public Animation Anim;

    /// <summary>
    /// -1 means no close is in progress; from zero upward it counts the seconds since the exit
    /// animation started.
    /// </summary>
    private float closeTimer = -1;
    /// <summary>
    /// Time at which the notice was shown; set to -1 once the timeout has fired so that it fires
    /// only once.
    /// </summary>
    private float timeoutTimer = -1;
    private float timeout;

    private string titleId;
    private string descId;
    private Sprite texture;
    public override void OnShow(SoccerNotification.NotificationData notifData) {
        base.OnShow(notifData);

        // A direct cast, so any data that is not special-event notification data throws here.
        SoccerNotification.SpecialEventNotifData notifDataCast = (SoccerNotification.SpecialEventNotifData)notifData;
        descId = notifDataCast.descId;
        titleId = notifDataCast.titleId;
        texture = notifDataCast.texture;
        
        titleText.SetLocalizationId(titleId);
        descText.SetLocalizationId(descId);
        eventImage.sprite = texture;

        timeout = 3.5f;

        GameAudioManager.Instance.PlaySound("menu_panel");

        GameUtils.Reset(Anim);

        Anim.Play("NotificationEnter@");

        timeoutTimer = TimeManager.time;
        closeTimer = -1;
    }

    public override void OnChangeTimeOut(float newTimeout) {
        base.OnChangeTimeOut(newTimeout);

        timeout = newTimeout;
    }

    public void Close() {
        // Guarding on closeTimer keeps the exit animation from restarting while a close is already
        // running.
        if (closeTimer >= 0)
            return;

        Anim.Play("NotificationExit@");

        closeTimer = 0;
    }


    protected void OnBackButtonAction()
    {
        Signal_OnDismissRelease();
    }

    public void Signal_OnDismissRelease() {
        if (closeTimer >= 0)
            return;
        GameAudioManager.Instance.PlaySound("click");
        Close();
    }

    void Update() {
        // Example: shown at time 10 with the 3.5 second timeout, the first frame after time 13.5
        // starts the close.
        if (timeoutTimer > 0 && TimeManager.time - timeoutTimer > timeout && closeTimer < 0) {
            timeoutTimer = -1;
            Close();
        }

        if (closeTimer < 0)
            return;

        closeTimer += TimeManager.deltaTime;

        if (closeTimer >= .6f) {
            closeTimer = -1;
            gameObject.SetActive(false);
            OnHide();

        }
    }
}
