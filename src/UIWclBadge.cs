/*
 * Badge for the world championship event. OnShow extends the base badge: it subscribes OnEventEnd,
 * shows the ended label when only a visible event remains, and refreshes the ticket counter, which
 * OnEventUpdate also refreshes on each state change. Signal_OnEventTap routes a tap by event state
 * to the progress page, the enter popup or enter page, the buffer reward page, the gold cup
 * presentation, the start popup or an end-reward page.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIWclBadge : UISpecialEventBadgeBase
{

    [SerializeField]
    private GameObject ticketsContainer;
    [SerializeField]
    private Text ticketsCount;

    public override void OnShow()
    {
        base.OnShow();

        if (activeEvent != null)
        {
            activeEvent.OnEventEnd += OnEventEnd;
        }

        // With no active event left but a visible one still present, the countdown is replaced by
        // the ended label.
        if (!Manager<SpecialEventsManager>.Get().HasActiveEvent() && Manager<SpecialEventsManager>.Get().HasVisibleEvent())
        {
            dueDateLabel.SetLocalizationId("special_event_ended_label");
            countdown.gameObject.SetActive(false);
        }

        SetupTicket();

        logo.gameObject.SetActive(false);
    }

    void SetupTicket()
    {
        // The tag is empty when no event is active, so the tag test below only matters for an
        // active event.
        string tag = Manager<SpecialEventsManager>.Get().HasActiveEvent() ? Manager<SpecialEventsManager>.Get().GetActiveEvent(false).thisEvent.customEventTag : string.Empty;

        int count = Manager<WclManager>.Get().GetTicketsQuantity();

        ticketsCount.text = count.ToString();

        // A count above zero shows the tickets; zero or less hides them.
        bool active = count > 0;

        // Tickets are also hidden while the event is coming soon, except in the final phase, and
        // once it has UI-ended. For example, 3 tickets in a coming-soon group phase are hidden,
        // but 3 tickets in a coming-soon final phase are shown.
        if (Manager<SpecialEventsManager>.Get().HasActiveEvent()
            && ((Manager<SpecialEventsManager>.Get().GetActiveEvent(false).IsInComingSoonState() && (tag != "world_final_phase"))
            || Manager<SpecialEventsManager>.Get().GetActiveEvent(false).IsInUIEndedState()))
        {
            active = false;
        }

        // The container is switched only when its state actually changes.
        if (ticketsContainer.activeSelf != active)
        {
            ticketsContainer.SetActive(active);
        }
    }

    private void OnEventEnd(object sender, EventArgs e)
    {
        if (visibleEvent != null)
        {
            // The static flag tells the end-reward page to send its server request the next time
            // it is shown.
            UIWCEndRewardPage.SendServerRequest = true;
            dueDateLabel.SetLocalizationId("special_event_ended_label");
            countdown.gameObject.SetActive(false);
        }
    }

    public override void OnEventUpdate(object sender, EventArgs e)
    {
        base.OnEventUpdate(sender, e);

        SetupTicket();
    }

    public override void Signal_OnEventTap(bool force = false)
    {
        // force bypasses both input checks, so code can trigger the tap even while input is
        // blocked.
        if (!UIRoot.IsInputValid && !force)
        {
            return;
        }

        if (!UIRoot.InputsEnabled && !force)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("click");

        if (Manager<SpecialEventsManager>.Get().HasActiveEvent())
        {
            // If the active event has changed since the last OnShow, the badge rebinds to it
            // before routing.
            if (activeEvent == null || Manager<SpecialEventsManager>.Get().GetActiveEvent(false).thisEventId != activeEvent.thisEventId)
            {
                OnShow();
            }

            if (activeEvent == null || activeEvent.thisEvent == null)
            {
                return;
            }

            // Branch order decides the route. For example, an ongoing, completed, not endless
            // event that is not playing and not UI-ended fails the first two branches and shows
            // the gold cup presentation.
            if (activeEvent.IsInOngoingState(true) 
                && activeEvent.IsPlaying())
            {
                string progressPageName = Manager<CustomViewManager>.Get().GetSpecialEventProgressPageName(activeEvent.thisEvent.customEventTag);
                if (!string.IsNullOrEmpty(progressPageName))
                {
                    UIManager.Instance.GoToPage(progressPageName);
                }
            }
            else if (activeEvent.IsInOngoingState(true) && (!activeEvent.IsCompleted() || activeEvent.IsEndless))
            {
                // Input is disabled before the enter popup opens; the progress page turns it back
                // on when it is shown.
                UIRoot.InputsEnabled = false;
                string enterPopupPageName = Manager<CustomViewManager>.Get().GetSpecialEventEnterPopupName(activeEvent.thisEvent.customEventTag);
                if (!string.IsNullOrEmpty(enterPopupPageName))
                {
                    Manager<UIManager>.Get().PushPopup(enterPopupPageName);
                }
                else
                {
                    string enterPageName = Manager<CustomViewManager>.Get().GetSpecialEventEnterPageName(activeEvent.thisEvent.customEventTag);
                    if (!string.IsNullOrEmpty(enterPageName))
                    {
                        UIManager.Instance.GoToPage(enterPageName);
                    }
                }
            }
            else if (activeEvent.IsInUIEndedState())
            {
                string bufferRewardPageName = Manager<CustomViewManager>.Get().GetSpecialEventBufferRewardPageName(activeEvent.thisEvent.customEventTag );
                if (!string.IsNullOrEmpty(bufferRewardPageName))
                {
                    UIWCBufferRewardPage bufferPage = UIManager.Instance.GetPage(bufferRewardPageName).GetComponent<UIWCBufferRewardPage>();
                    bufferPage.ShowCollect = false;
                    bufferPage.SetVisibleEvent(activeEvent.thisEvent);
                    UIManager.Instance.GoToPage(bufferRewardPageName);
                }
            }
            else if (activeEvent.IsCompleted() && !activeEvent.IsEndless)
            {
                UIRoot.Instance.ShowCupPresentation(SpecialEventCup.Gold, activeEvent.thisEventId, so);
            }
            else if (activeEvent.IsInComingSoonState())
            {
                // While the active event is coming soon, a different visible event gets its
                // end-reward page first; only without one does the start popup open.
                if (Manager<SpecialEventsManager>.Get().HasVisibleEvent() && 
                    Manager<SpecialEventsManager>.Get().GetVisibleEvent().thisEvent.id != activeEvent.thisEventId)
                {
                    VisibleEventState ve = Manager<SpecialEventsManager>.Get().GetVisibleEvent();
                    string rewardPageName = Manager<CustomViewManager>.Get().GetSpecialEventEndRewardPageName(ve.thisEvent.customEventTag);
                    if (!string.IsNullOrEmpty(rewardPageName))
                    {
                        UIWCEndRewardPage endRewardPage = UIManager.Instance.GetPage(rewardPageName).GetComponent<UIWCEndRewardPage>();
                        endRewardPage.ShowCollect = false;
                        endRewardPage.SetVisibleEvent(ve.thisEvent);
                        UIManager.Instance.GoToPage(rewardPageName);
                    }
                }
                else
                {
                    string startPopupName = Manager<CustomViewManager>.Get().GetSpecialEventStartPopupName(activeEvent.thisEvent.customEventTag );
                    if (!string.IsNullOrEmpty(startPopupName))
                    {
                        Manager<UIManager>.Get().PushPopup(startPopupName);
                    }
                }
            }
        }
        else if (Manager<SpecialEventsManager>.Get().HasVisibleEvent())
        {
            // With no active event, a tap shows the visible event's end-reward page, if the view
            // manager names one.
            VisibleEventState ve = Manager<SpecialEventsManager>.Get().GetVisibleEvent();
            if (ve.thisEvent == null)
            {
                return;
            }
            string rewardPageName = Manager<CustomViewManager>.Get().GetSpecialEventEndRewardPageName(ve.thisEvent.customEventTag);
            if (!string.IsNullOrEmpty(rewardPageName))
            {
                UIWCEndRewardPage endRewardPage = UIManager.Instance.GetPage(rewardPageName).GetComponent<UIWCEndRewardPage>();
                endRewardPage.ShowCollect = false;
                endRewardPage.SetVisibleEvent(ve.thisEvent);
                UIManager.Instance.GoToPage(rewardPageName);
            }
        }
    }
}
