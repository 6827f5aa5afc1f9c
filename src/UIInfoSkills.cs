// The skills info panel; in the tutorial it is closed by the tutorial's own flow, not by its close button.
using UnityEngine;

public class UIInfoSkills : MonoBehaviour
{
	public GameObject closeButton;

	public void OnShow(bool isTutorial)
	{
		closeButton.SetActive(!isTutorial);
		GameAudioManager.Instance.PlaySound("menu_panel", false);
	}

	public void OnHide()
	{
	}

	public void Signal_OnCloseRelease()
	{
		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveInfoSkillsPanel();
	}
}
