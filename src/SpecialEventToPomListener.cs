/*
 * Fires a promotion trigger once the active special event reaches its ongoing state. On Start it
 * subscribes to the manager's EventConfigured and registers any active event. Registering tracks
 * that event, subscribes to its state updates and checks its state after each update.
 */
using System;
using UnityEngine;

public class SpecialEventToPomListener : MonoBehaviour {

	ActiveEventState activeEvent;
	bool ongoingSignalled;

	void Start() {

		Manager<SpecialEventsManager>.Get().EventConfigured += SpecialEventToPomListener_EventConfigured;

		//Init values
		if (Manager<SpecialEventsManager>.Get().HasActiveEvent() && Manager<SpecialEventsManager>.Get().GetActiveEvent(false).thisEvent != null) {
			RegisterEvent();
		}
	}

	private void SpecialEventToPomListener_EventConfigured(object sender, EventArgs e) {
		RegisterEvent();
	}

	void RegisterEvent() {

		// When the active event changes, the handler is removed from the previous event and the
		// flag is reset, so the new event can fire its own trigger.
		if (Manager<SpecialEventsManager>.Get().GetActiveEvent(false) != activeEvent) { //If there is a swap in activeEvent
			if (activeEvent != null) { //Unregister at least if initialized
				activeEvent.OnEventStateUpdated -= ActiveEvent_OnEventStateUpdated;
			}

			ongoingSignalled = false;
		}
		activeEvent = Manager<SpecialEventsManager>.Get().GetActiveEvent(false);
		if (activeEvent == null)
			return;

		activeEvent.OnEventStateUpdated += ActiveEvent_OnEventStateUpdated;

		CheckEventStarted();
	}

	private void ActiveEvent_OnEventStateUpdated(object sender, EventArgs e) {
		CheckEventStarted();
	}

	void CheckEventStarted() {
		// ongoingSignalled limits the trigger to one per tracked event; the trigger name is the
		// event id followed by "_CUP_EVENT_ACTIVATION".
		if (!ongoingSignalled && activeEvent.IsInOngoingState(false)) {
			ongoingSignalled = true;
			SoccerPromotions.Instance.TriggerPromotionEvent(activeEvent.thisEventId + "_CUP_EVENT_ACTIVATION");
		}
	}
}
