// The main page's "more" popup: the way to the language choice and the credits.
using UnityEngine;

public class UIMainMorePopup : MonoBehaviour
{
	public void OnShow()
	{
		GameAudioManager.Instance.PlaySound("menu_panel", false);
	}

	public void Signal_OnLanguageRelease()
	{
		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveMainMorePopup();
		UIRoot.Instance.ShowLanguagePanel();
	}

	public void Signal_OnCreditsRelease()
	{
		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveMainMorePopup();
		UIRoot.Instance.ShowCreditsPanel();
	}

	public void Signal_OnCloseRelease()
	{
		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveMainMorePopup();
	}
}
