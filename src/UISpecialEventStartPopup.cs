// The popup that announces a special event's start; custom events derive their own (UIWCStartPopup).
using UnityEngine;

public class UISpecialEventStartPopup : MonoBehaviour
{
	private static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");

	public Animator anim;
	public LocalizedText eventName;

	private bool exiting;

	protected virtual void OnShow(UIPopup popup)
	{
		ActiveEventState activeEvent = Manager<SpecialEventsManager>.Get().GetActiveEvent(false);
		eventName.SetLocalizationId(activeEvent.thisEvent.nameId);

		anim.Play("PopupStart");
		anim.SetBool("entering", true);
		GameAudioManager.Instance.PlaySound("menu_panel", false);

		exiting = false;
	}

	public void Signal_OnCloseRelease()
	{
		if (exiting)
			return;

		GameAudioManager.Instance.PlaySound("click");
		exiting = true;
		anim.SetBool("entering", false);
	}

	void Update()
	{
		if (exiting && anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
		{
			exiting = false;
			Manager<UIManager>.Get().PopPopup();
		}
	}
}
