// The skills panel: one item per player skill (the selected one shows its upgrade), the perk feedback flying from an upgraded skill,
// and its back to the hub.
using System.Collections.Generic;
using Soccer;
using UnityEngine;

public class UISkillsPanel : MonoBehaviour
{
	public class UISkillItemData
	{
		public SkillTypes skillType;
		public bool isWantMore;
	}

	public static bool NoEnterAnim = false;
	public static Skill selectedSkill;
	public static bool upgradingStat = false;

	public Animator anim;
	public UISkillItem skillItemPrefab;
	public RectTransform itemsParent;
	public GameObject PerkFeedback;

	readonly List<UISkillItem> items = new List<UISkillItem>();

	public void OnShow(Skill skill)
	{
		selectedSkill = skill;
		upgradingStat = false;

		List<SkillTypes> skillTypes = SkillsManager.Instance.GetSkillsTypesList();
		while (items.Count < skillTypes.Count)
			items.Add(Instantiate(skillItemPrefab, itemsParent));

		for (int i = 0; i < skillTypes.Count; i++)
			items[i].Setup(new UISkillItemData { skillType = skillTypes[i], isWantMore = false });

		PerkFeedback.SetActive(false);

		if (!NoEnterAnim)
			anim.Play("PopupStart");
		NoEnterAnim = false;

		GameAudioManager.Instance.PlaySound("menu_panel", false);
	}

	// Gone, it gives the hub its elements back, as the balls panel does.
	public void OnHide()
	{
		selectedSkill = null;
		upgradingStat = false;
		PerkFeedback.SetActive(false);
		UIHubPage.goingToCustomizePanel = false;
		UIHubPage hubPage = UIManager.Instance.ActivePage.GetComponent<UIHubPage>();
		if (hubPage != null)
			hubPage.EnableElementsAfterPanel();
	}

	public void Signal_OnBackRelease()
	{
		if (!UIRoot.IsInputValid)
			return;
		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveSkillsPanel();
	}

	public void ShowPerkFeedback(Vector3 position, SkillTypes skillType)
	{
		PerkFeedback.transform.position = new Vector3(position.x, position.y, PerkFeedback.transform.parent.position.z);
		PerkFeedback.SetActive(true);
		PerkFeedback.GetComponent<ParticleSystem>().Play();
	}
}
