// The info panel of one player skill: its name, level and progress to the next level.
using Soccer;
using UnityEngine;
using UnityEngine.UI;

public class UIInfoSingleStat : MonoBehaviour
{
	public Text tfName;
	public Text tfLevel;
	public Slider progress;

	public void OnShow(Skill skill)
	{
		tfName.text = LocalizationManager.Instance.GetLocaleString("stat_" + skill.Type.ToString().ToLower());
		tfLevel.text = skill.getCurrentLevel().ToString();
		int needed = skill.getQuantityForTheNextLevel();
		progress.value = needed > 0 ? Mathf.Clamp01((float)skill.getQuantity() / needed) : 1f;
		GameAudioManager.Instance.PlaySound("menu_panel", false);
	}

	public void OnHide()
	{
	}

	public void Signal_OnCloseRelease()
	{
		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveInfoSingleStatPanel();
	}
}
