/*
 * Shows a localized upgrade notice with a close button and a skills button. Both buttons run the
 * same exit: they set exiting and clear the animator's entering flag. The skills button also
 * records a request. Once layer 0 reaches the PopupStart path, Update opens the skills panel if
 * requested and then removes this panel through UIRoot.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIUpgradeInfoPanel : MonoBehaviour {
	private static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");
	
	public Text tfTitle;
	public Text tfMessage;
	public Button btSkills;
	public Text tfSkillsBtnLabel;
	public Animator anim;

	private bool exiting;
	private bool showSkillsPanel;

	public void OnShow() {
		tfTitle.text = LocalizationManager.Instance.GetLocaleString("upgrade_info_title_1_5");
		tfMessage.text = LocalizationManager.Instance.GetLocaleString("upgrade_info_descr_1_5");
		tfSkillsBtnLabel.text = LocalizationManager.Instance.GetLocaleString("skills_btn_label");

		// Reset on each show so a skills request from an earlier show does not carry over.
		showSkillsPanel = false;

		GameAudioManager.Instance.PlaySound("menu_panel");
		anim.Play("PopupStart");
		anim.SetBool("entering", true);
		exiting = false;
	}

	public void OnHide() {
	}

	protected void OnBackButtonAction() 
	{
		Signal_OnCloseRelease();
	}

	public void Signal_OnCloseRelease() {
		if (exiting) {
			return;
		}
		GameAudioManager.Instance.PlaySound("click");
		ClosePopupInternal();
	}

	public void Signal_OnSkillsRelease() {
		if (exiting) {
			return;
		}
		GameAudioManager.Instance.PlaySound("click");
		showSkillsPanel = true;
		ClosePopupInternal();
	}

	private void ClosePopupInternal() {
		if (exiting) {
			return;
		}
		exiting = true;
		anim.SetBool("entering", false);		
	}

	private void Update() {
		if (exiting) {
			if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId) {
				if (showSkillsPanel) {
                    UIRoot.Instance.ShowSkillsPanel(null);
				}
                UIRoot.Instance.RemoveUpgradeInfoPanel();
			}
		}
	}
}
