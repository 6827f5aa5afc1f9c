using UnityEngine;

public class SpecialEventActivable : MonoBehaviour
{

	// Object set to Active while Special Events is active (can have special themes)
	public GameObject content;

	private void OnEnable()
	{
		bool enable = Manager<SpecialEventsManager>.Get().HasActiveEvent() || Manager<SpecialEventsManager>.Get().HasVisibleEvent();

		// Content shows only when an event is active or visible and the active event is not
		// UI-ended.
		bool lastSeen = enable && Manager<SpecialEventsManager>.Get().GetActiveEvent(false) != null && !Manager<SpecialEventsManager>.Get().GetActiveEvent(false).IsInUIEndedState();
		content.SetActive(lastSeen);
	}

}
