/*
 * Drives the home-screen badge for a special event. OnShow prefers the active event and falls back
 * to the merely visible one, subscribing to its state updates and requesting its event and cup
 * data with this object as listener. The badge stays in the "hidden" animation until both data
 * objects exist, then SetupUi paints colors and sprites. The due-date label and countdown follow
 * the event phase. SetupUi may schedule DelayedTap, which waits for a clear screen and then sends
 * a forced tap, whose handler routes to a page or popup chosen by that phase.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public abstract class UISpecialEventBadgeBase : MonoBehaviour, ISpecialEventStateListener
{
	public Animator anim;
	public LocalizedText eventName;
	public LocalizedText dueDateLabel;
	public CountdownShower countdown;
	public Image bg;
	public Image gradient;
	public Image pattern;
	public Image outline;
	public Image logo;

	protected ActiveEventState activeEvent;
	protected VisibleEventState visibleEvent;

	protected SpecialEventDataSO so;
	protected SpecialEventCupSO soCup;

	/// <summary>
	/// Handle of the running auto-tap coroutine; non-null means one is pending, which blocks every
	/// other place from starting a second one.
	/// </summary>
	protected Coroutine delayedTap;

	/// <summary>
	/// True once SetupUi has run for the current event, so later OnShow calls jump straight to the
	/// "shown" state instead of replaying "showing" and its sound.
	/// </summary>
	protected bool setupedUi;
	/// <summary>
	/// Tracks the subscription to activeEvent.OnEventStateUpdated so repeated OnShow calls add the
	/// handler only once per event.
	/// </summary>
	protected bool registered;

    /// <summary>
    /// Static, so it is shared by every badge instance: a pending auto-open requested while the
    /// badge was inactive is started by whichever badge runs OnEnable next.
    /// </summary>
    public static bool shouldStartDelayedTapCoroutine = false;

	private bool hasActiveEvent;

	public void OnEnable()
	{
		// Auto-tap is skipped in offline mode even when pending; the flag then stays set for a
		// later enable.
		if (shouldStartDelayedTapCoroutine && delayedTap == null && !PlayerData.Instance.loginData.offlineMode) 
		{
			delayedTap = StartCoroutine(DelayedTap ());
		}
	}
	public virtual void OnShow ()
	{
		hasActiveEvent = Manager<SpecialEventsManager>.Get ().HasActiveEvent ();
		if (hasActiveEvent) {
			// When the manager's active event differs by id from the one held here, the old
			// handler is removed and the flags are reset, so the code below re-registers and
			// reloads data for the new event.
			if (activeEvent == null || Manager<SpecialEventsManager>.Get ().GetActiveEvent(false).thisEventId != activeEvent.thisEventId) {
				if (activeEvent != null) {
					activeEvent.OnEventStateUpdated -= OnEventUpdate;
				}
				setupedUi = false;
				registered = false;
				so = null;
			}
			activeEvent = Manager<SpecialEventsManager>.Get ().GetActiveEvent (false);
			
			if (activeEvent == null)
				return;
			
			// The event exists but its configuration is not loaded yet;
			// UISpecialEventBadge_EventConfigured reruns OnShow once it is.
			if (activeEvent.thisEvent == null) {
				Manager<SpecialEventsManager>.Get ().EventConfigured += UISpecialEventBadge_EventConfigured;
				return;
			}
			
			if (!registered) {
				registered = true;
				activeEvent.OnEventStateUpdated += OnEventUpdate;
			}
			
			if (so == null) {
				// Passing this makes the badge the listener; if data is not ready here,
				// OnEventRamDataLoaded and OnCupRamDataLoaded fill so and soCup later and run
				// SetupUi when the second one arrives.
				SpecialEventsManager.RamDataResponse<SpecialEventDataSO> res = Manager<SpecialEventsManager>.Get ().GetEventRamData (activeEvent.thisEventId, this);
				SpecialEventsManager.RamDataResponse<SpecialEventCupSO> resCup = Manager<SpecialEventsManager>.Get ().GetCupRamData (activeEvent.thisEventId, this);
				if (res != null)
					so = res.data;
				if (resCup != null)
					soCup = resCup.data;
			}

			// Both data objects are needed for the colors, sprites and cup popups, so the badge is
			// held in the hidden pose until then.
			if (so == null || soCup == null) {
				anim.Play ("hidden", 0, 0); //setup initial animation state
				anim.Update (0.0f);
			} else {
				// First setup for this event animates in with a sound; later calls snap to the
				// shown pose.
				SetupUi (!setupedUi);
			}

			eventName.SetLocalizationId (activeEvent.thisEvent.nameId, true, true);

			if (!dueDateLabel.gameObject.activeSelf)
				dueDateLabel.gameObject.SetActive (true);
			if (!countdown.gameObject.activeSelf)
				countdown.gameObject.SetActive (true);

	
			// The branch order matters: an endless event stays in the ongoing branch even when
			// completed, while a completed non-endless event still in its ongoing window falls
			// through to the completed branch.
			if (activeEvent.IsInComingSoonState ()) {
				dueDateLabel.SetLocalizationId ("special_event_starts_in", true, true);
				countdown.SetRemainigTime (activeEvent.secsToStart);
			} else if (activeEvent.IsInOngoingState (true) && (!activeEvent.IsCompleted () || activeEvent.IsEndless)) {
				if (activeEvent.IsInLastChanceState ()) {
					dueDateLabel.SetLocalizationId ("pom_lastchance", true, true);
					countdown.gameObject.SetActive (false);
				} else {
					dueDateLabel.SetLocalizationId ("special_event_ends_in", true, true);
					countdown.SetRemainigTime (activeEvent.secsToUIEnd);
				}
			} else if (activeEvent.IsInOngoingState (false) && activeEvent.IsInUIEndedState ()) {
				Manager<WclManager>.Get ().RemoveUserCountryScore ();
				dueDateLabel.SetLocalizationId ("special_event_ended_label", true, true);
				countdown.gameObject.SetActive (false);
			} else if (activeEvent.IsCompleted () && !activeEvent.IsEndless) {
				Manager<WclManager>.Get ().RemoveUserCountryScore ();
				dueDateLabel.SetLocalizationId ("special_event_completed", true, true);
				countdown.gameObject.SetActive (false);
			} else {
				dueDateLabel.text = string.Empty;
				countdown.SetRemainigTime (0);
			}
			
			if (Manager<SpecialEventsManager>.Get ().HasVisibleEvent ()) {
				visibleEvent = Manager<SpecialEventsManager>.Get ().GetVisibleEvent ();
				visibleEvent.OnVisibleEventStateUpdated += this.OnVisibleEventUpdate;
			}
		} else if (Manager<SpecialEventsManager>.Get ().HasVisibleEvent ()) {
			visibleEvent = Manager<SpecialEventsManager>.Get ().GetVisibleEvent ();
			visibleEvent.OnVisibleEventStateUpdated += this.OnVisibleEventUpdate;
			
			if (so == null) {
				SpecialEventsManager.RamDataResponse<SpecialEventDataSO> res = Manager<SpecialEventsManager>.Get ().GetEventRamData (visibleEvent.thisEventId, this);
				SpecialEventsManager.RamDataResponse<SpecialEventCupSO> resCup = Manager<SpecialEventsManager>.Get ().GetCupRamData (visibleEvent.thisEventId, this);
				if (res != null)
					so = res.data;
				if (resCup != null)
					soCup = resCup.data;
			}

			if (so == null || soCup == null) {
				anim.Play ("hidden", 0, 0); //setup initial animation state
				anim.Update (0.0f);
			} else {
				SetupUi (!setupedUi);
			}

			eventName.SetLocalizationId (visibleEvent.thisEvent.nameId, true, true);
			dueDateLabel.text = string.Empty;
		}
	}

	/// <summary>
	/// One-shot handler: it unsubscribes itself before rerunning OnShow, so a second configuration
	/// event does not call OnShow again.
	/// </summary>
	private void UISpecialEventBadge_EventConfigured (object sender, EventArgs e)
	{
		Manager<SpecialEventsManager>.Get ().EventConfigured -= UISpecialEventBadge_EventConfigured;
		OnShow ();
	}

    public void OnHide()
    {
        anim.Play("hidding", 0, 0); //setup initial animation state
        anim.Update(0.0f);
    }

	/// <summary>
	/// Plays "showing" with a sound or jumps to "shown"; Update(0) applies the chosen pose in the
	/// same frame. It then copies the badge colors and sprites from so, so so must be non-null.
	/// Each call ends by checking whether to auto-open the entry popup.
	/// </summary>
	private void SetupUi (bool animate = true)
	{
		if (animate) {
			anim.Play ("showing", 0, 0); //setup initial animation state
			GameAudioManager.Instance.PlaySound ("menu_panel",0.75f);
			anim.Update (0.0f);
		} else {
			anim.Play ("shown", 0, 0); //setup initial animation state
			anim.Update (0.0f);
		}
		bg.color = so.BadgeBgColor;
		gradient.color = so.BadgeGradientColor;
		pattern.color = so.BadgePatternColor;
		outline.color = so.BadgeOutlineColor;

		logo.sprite = so.Logo;
		pattern.sprite = so.Pattern;

		setupedUi = true;

		HandleAutoOpenEventEnterPopup ();
	}

	/// <summary>
	/// Decides whether to auto-open the event without a tap. Nothing happens unless the event is
	/// ongoing and not being played. The retry popup takes precedence over the entry popup, and an
	/// event with any attempt skips the entry popup. If the badge is inactive, only the static flag
	/// is set, and OnEnable later starts DelayedTap with default arguments, which do not update the
	/// seen value.
	/// </summary>
	private void HandleAutoOpenEventEnterPopup ()
	{
		// Si el evento no es activo, no mostrar.
		if (activeEvent == null || !activeEvent.IsInOngoingState (false) || (activeEvent != null && activeEvent.IsPlaying()))
			return;
		
		// Si estoy bajo el minLevel del evento, nunca mostrarlo.
		if (activeEvent.thisEvent.minEntryLevel > PlayerData.Instance.userData.level) {
			// Below the entry level the seen value is forced to 0 on every check.
			Manager<SpecialEventsManager>.Get ().SetEventSeen (activeEvent.thisEventId, 0);
			return;
		}

		if (Manager<SpecialEventsManager>.Get().ShouldShowRetryPopup() && delayedTap == null) {
			if (gameObject.activeInHierarchy) {
				delayedTap = StartCoroutine (DelayedTap ());
			} else {
				shouldStartDelayedTapCoroutine = true;
			}
		} else {
			if (activeEvent.attemptCount > 0)
				return;

			//Chequeo si tengo que saltar el pop up de entrada automático.
			int eventSeen = Manager<SpecialEventsManager>.Get ().GetEventSeen (activeEvent.thisEventId);

			// Traced values: a seen value of 0 or 1 is written as 0, and when the popup opens
			// DelayedTap writes 0+2 = 2. A value of 5 is written as 4 and later becomes 4+2 = 6.
			// Any other value, such as 2, 3 or 6, opens nothing.
			if (eventSeen <= 1 && delayedTap == null) {
				Manager<SpecialEventsManager>.Get ().SetEventSeen (activeEvent.thisEventId, 0);
                if (gameObject.activeInHierarchy) {
                    delayedTap = StartCoroutine (DelayedTap (true));
                } else {
                    shouldStartDelayedTapCoroutine = true;
                }
            } else if (eventSeen == 5 && delayedTap == null) { // Se pisó cancelar.
				Manager<SpecialEventsManager>.Get ().SetEventSeen (activeEvent.thisEventId, 4);
                if (gameObject.activeInHierarchy) {
                    delayedTap = StartCoroutine (DelayedTap (true, 4));
                } else {
                    shouldStartDelayedTapCoroutine = true;
                }
            }
		}
	}
	
	
	/// <summary>
	/// The first yield skips a frame. The loop then waits while a panel or front popup is showing,
	/// or while the data or the active event is missing. The final tap is forced, so it ignores the
	/// input gates. Clearing delayedTap and the static flag lets later checks schedule a new
	/// auto-open.
	/// </summary>
	private IEnumerator DelayedTap (bool setEventSeen = false, int eventsSeenPrevValue = 0)
	{
		yield return null;

		while (UIRoot.Instance.IsPanelActive() ||
		       UIManager.Instance.FrontPopup != null ||
		      soCup == null || so == null ||
		      activeEvent == null) {
			yield return null;
		}

		if (setEventSeen) {
			Manager<SpecialEventsManager>.Get ().SetEventSeen (activeEvent.thisEventId, eventsSeenPrevValue + 2); // Anotame que lo vi!
		}
		Signal_OnEventTap (true);
		delayedTap = null;
        shouldStartDelayedTapCoroutine = false;
	}
	
	/// <summary>
	/// Removes both event handlers and releases this listener's data requests. The manager null
	/// checks cover teardown, when the manager may already be gone.
	/// </summary>
	private void OnDestroy ()
	{
		if (activeEvent != null) {
			activeEvent.OnEventStateUpdated -= OnEventUpdate;
		}
		if (visibleEvent != null) {
			visibleEvent.OnVisibleEventStateUpdated -= OnVisibleEventUpdate;
		}
		if (activeEvent != null && Manager<SpecialEventsManager>.Get () != null) {
			Manager<SpecialEventsManager>.Get ().RemoveEventRamData (activeEvent.thisEventId, this);
		}
		if (visibleEvent != null && Manager<SpecialEventsManager>.Get () != null) {
			Manager<SpecialEventsManager>.Get ().RemoveEventRamData (visibleEvent.thisEvent.id, this);
		}
	}

	/// <summary>
	/// Parameterless entry point for a user tap, always unforced so the input gates apply.
	/// </summary>
	public void Signal_OnEventTap ()
	{
		Signal_OnEventTap (false);
	}
	
	/// <summary>
	/// force skips the input-validity and inputs-enabled checks. The click sound plays even if
	/// there is no active event. The route is chosen by state: playing opens the progress page,
	/// ongoing and open opens the entry popup or else the entry page, completed and non-endless
	/// shows the Gold cup presentation, and coming soon opens the start popup.
	/// </summary>
	public virtual void Signal_OnEventTap (bool force = false)
	{
		if (!UIRoot.IsInputValid && !force)
			return;

		if (!UIRoot.InputsEnabled && !force)
			return;

		GameAudioManager.Instance.PlaySound ("click", false);
		if (activeEvent == null) {
			return;
		}

		if (activeEvent.IsInOngoingState (true) && activeEvent.IsPlaying ()) {
			string customViewName = Manager<CustomViewManager>.Get ().GetSpecialEventProgressPageName 
				(activeEvent.thisEvent.customEventTag);

			if (!string.IsNullOrEmpty (customViewName)) {
				UIManager.Instance.GoToPage (customViewName);
			}
		} else if (activeEvent.IsInOngoingState (true) && (!activeEvent.IsCompleted () || activeEvent.IsEndless)) {
			// Input is disabled before the entry popup or page is opened.
			UIRoot.InputsEnabled = false;

			string customViewName = Manager<CustomViewManager>.Get ().GetSpecialEventEnterPopupName 
				(activeEvent.thisEvent.customEventTag);

			if (!string.IsNullOrEmpty (customViewName)) {
				Manager<UIManager>.Get ().PushPopup (customViewName);
			} else {
				customViewName = Manager<CustomViewManager>.Get ().GetSpecialEventEnterPageName 
					(activeEvent.thisEvent.customEventTag);
				
				if (!string.IsNullOrEmpty (customViewName)) {
					UIManager.Instance.GoToPage (customViewName);
				}
			}
		} else if (activeEvent.IsCompleted () && !activeEvent.IsEndless) {
			// so may still be null here if event data has not loaded.
			UIRoot.Instance.ShowCupPresentation (SpecialEventCup.Gold, activeEvent.thisEventId, so);
		} else if (activeEvent.IsInComingSoonState ()) {
			string customViewName = Manager<CustomViewManager>.Get ().GetSpecialEventStartPopupName 
				(activeEvent.thisEvent.customEventTag);
			if (!string.IsNullOrEmpty (customViewName)) {
				Manager<UIManager>.Get ().PushPopup (customViewName);
			}
		}
	}


	#region ISpecialEventStateListener implementation

	/// <summary>
	/// Whichever of the two data callbacks arrives second triggers an animated SetupUi.
	/// </summary>
	public void OnEventRamDataLoaded (int eventId, SpecialEventDataSO scriptableObject)
	{
		so = scriptableObject;
		if (soCup != null) {
			SetupUi ();
		}
	}

	public void OnCupRamDataLoaded (SpecialEventCupSO scriptableObject)
	{
		soCup = scriptableObject;
		if (so != null) {
			SetupUi ();
		}
	}
	
	/// <summary>
	/// Raised by the active event. If the manager no longer has an active event, the badge hides,
	/// unless a visible event remains, and drops its subscription. Otherwise the labels are
	/// refreshed much as in OnShow. Here the UI-ended check does not require the ongoing state, and
	/// the ongoing branch rechecks auto-open.
	/// </summary>
	public virtual void OnEventUpdate (object sender, EventArgs e)
	{
		if (!Manager<SpecialEventsManager>.Get ().HasActiveEvent () && activeEvent != null) {
			if (!Manager<SpecialEventsManager>.Get ().HasVisibleEvent ()) {
				anim.Play ("hidding");
				anim.Update (0.0f);
			}
			activeEvent.OnEventStateUpdated -= OnEventUpdate;
			registered = false;
			activeEvent = null;
		} else {
			// The countdown is re-shown unless the event is completed, because earlier branches
			// may have hidden it.
			if (!countdown.gameObject.activeSelf && !activeEvent.IsCompleted())
				countdown.gameObject.SetActive (true);
			
			if (activeEvent.IsInComingSoonState ()) {
				dueDateLabel.SetLocalizationId ("special_event_starts_in", true, true);
				countdown.SetRemainigTime (activeEvent.secsToStart);
			} else if (activeEvent.IsInOngoingState (true) && (!activeEvent.IsCompleted () || activeEvent.IsEndless)) {
				if (activeEvent.IsInLastChanceState ()) {
					dueDateLabel.SetLocalizationId ("pom_lastchance", true, true);
					countdown.gameObject.SetActive (false);
				} else {
					dueDateLabel.SetLocalizationId("special_event_ends_in", true, true);
                    countdown.SetRemainigTime (activeEvent.secsToUIEnd);

					if (!countdown.gameObject.activeSelf)
						countdown.gameObject.SetActive (true);
				}
				HandleAutoOpenEventEnterPopup ();
			} else if (activeEvent.IsInUIEndedState ()) {
				Manager<WclManager>.Get ().RemoveUserCountryScore ();
				dueDateLabel.SetLocalizationId ("special_event_ended_label", true, true);
				countdown.gameObject.SetActive (false);
			} else if (activeEvent.IsCompleted () && !activeEvent.IsEndless) {
				Manager<WclManager>.Get ().RemoveUserCountryScore ();
				dueDateLabel.SetLocalizationId ("special_event_completed", true, true);
				countdown.gameObject.SetActive (false);
			}
		}
	}

	/// <summary>
	/// When the visible event disappears, the badge hides only if no active event remains, then
	/// unsubscribes.
	/// </summary>
	public virtual void OnVisibleEventUpdate (object sender, EventArgs e)
	{
		if (!Manager<SpecialEventsManager>.Get ().HasVisibleEvent () && visibleEvent != null) {
			if (!Manager<SpecialEventsManager>.Get().HasActiveEvent()) {
				anim.Play ("hidding");
				anim.Update (0.0f);
			}
			visibleEvent.OnVisibleEventStateUpdated -= OnVisibleEventUpdate;
			visibleEvent = null;
		}
	}
	#endregion
}
