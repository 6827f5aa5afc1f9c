// The career stage panel: the stage's title and entry, and its tier item set up for the career (which starts the stage's match).
using UnityEngine;
using UnityEngine.UI;

public class UICareerTierPanel : MonoBehaviour
{
	public UITierItem tierItem;
	public Text tfTitle;
	public Text tfEntryFee;
	public Text tfPrize;

	public void OnShow(CareerStageData stageData)
	{
		tierItem.SetupForCareer(stageData);
		if (!string.IsNullOrEmpty(stageData.customTitleId))
			tfTitle.text = LocalizationManager.Instance.GetLocaleString(stageData.customTitleId);
		tfEntryFee.text = DALTETEC.Core.StringUtils.FormatGroupSeparator(stageData.entryFee);
		tfPrize.text = DALTETEC.Core.StringUtils.FormatGroupSeparator(stageData.winPrize);
		GameAudioManager.Instance.PlaySound("menu_panel", false);
	}

	public void OnHide()
	{
		UICareer3DPage.canTap = true;
	}

	public void Signal_OnCloseRelease()
	{
		if (!UIRoot.IsInputValid)
			return;

		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveCareerTierPanel();
	}
}
