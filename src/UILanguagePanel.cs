// The language choice: one button per language (its id in the button's name), the current one marked; a choice changes the game's language.
using UnityEngine;
using UnityEngine.UI;

public class UILanguagePanel : MonoBehaviour
{
	public Button[] languageButtons;
	public GameObject selectedMark;

	public void OnShow()
	{
		foreach (Button button in languageButtons)
		{
			bool available = LocalizationManager.Instance.LanguageIsDefined(button.name);
			button.gameObject.SetActive(available);
			if (button.name == LocalizationManager.Instance.CurrentLangId)
				selectedMark.transform.SetParent(button.transform, false);
		}
		GameAudioManager.Instance.PlaySound("menu_panel", false);
	}

	public void OnHide()
	{
	}

	public void Signal_OnLanguageRelease(string langId)
	{
		if (!UIRoot.IsInputValid)
			return;

		GameAudioManager.Instance.PlaySound("click");
		LocalizationManager.Instance.ChangeLanguage(langId);
		UIRoot.Instance.RemoveLanguagePanel();
	}

	public void Signal_OnCloseRelease()
	{
		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveLanguagePanel();
	}
}
