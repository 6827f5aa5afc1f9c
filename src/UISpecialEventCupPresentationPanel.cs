// The panel that presents a special event's cup (bronze, silver or gold) with the event's logo and badge colour.
using UnityEngine;

public class UISpecialEventCupPresentationPanel : MonoBehaviour
{
	private static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");

	public Animator anim;
	public UISliderElement cup;
	public LocalizedText title;

	private bool exiting;

	public void OnShow(SpecialEventCup cupType, int eventID, SpecialEventDataSO specialEventDataSO)
	{
		int badge = Mathf.Clamp((int)cupType - 1, 0, specialEventDataSO.badgeBgs.Length - 1);
		cup.SetNewContent(new UISliderElementContent(specialEventDataSO.Logo, eventID, specialEventDataSO.badgeBgs[badge], cupType == SpecialEventCup.Gold));
		title.SetLocalizationId("special_event_" + cupType.ToString().ToLower());

		anim.Play("PopupStart");
		anim.SetBool("entering", true);
		GameAudioManager.Instance.PlaySound("menu_panel", false);
		exiting = false;
	}

	public void OnHide(bool force)
	{
		if (force)
		{
			exiting = false;
			gameObject.SetActive(false);
			return;
		}

		exiting = true;
		anim.SetBool("entering", false);
	}

	public void Signal_OnCloseRelease()
	{
		GameAudioManager.Instance.PlaySound("click");
		OnHide(false);
	}

	void Update()
	{
		if (exiting && anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
		{
			exiting = false;
			gameObject.SetActive(false);
		}
	}
}
