/*
 * Drives one skill card in the skills panel. Setup binds the card to a skill entry and resolves
 * its Soccer.Skill. SetupStatus then paints the level, the experience text, the bar fill and the
 * colours, and ToggleUpgradeUi shows the upgrade controls once the stored quantity reaches the
 * next-level threshold. An upgrade press either opens the shop on the matching currency tab or
 * sends the upgrade request, then runs UpgradingStat, which drains the bar, plays the level-up,
 * waits for SkillsManager data and refills the bar. AddExp animates the counter one point at a
 * time, and canUpgradeButton blocks repeated presses while an upgrade is being shown.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// This class is in charge of update an skill item localization and input actions.
/// </summary>

public class UISkillItem : MonoBehaviour
{
    public GameObject state;
    public ParticleSystem upgradeFX;
    public Animation levelAnim;

    public Text tfName;
    public Text tfExp;

    public Image icoImage;
    public Image titleBG;
    public Image expCircle;
    public Image expBar;
    public Image currencyIcon;

    public Text tfLevel;

    public Text tfUpgradeButtonLabel;
    public Text tfUpgradeButtonCost;

    /// <summary>
    /// When true, upgrade presses are ignored while the shop scroller page is active in the
    /// hierarchy.
    /// </summary>
    public bool IsToken;

    public GameObject barLightFX;

    [SerializeField] public GameObject SelectedFeedback;
    public GameObject UpgradeButton;

    public GameObject upgradeArrow;

    /// <summary>
    /// Assigned by Setup; its skillType selects the skill, and isWantMore keeps the selection and
    /// upgrade controls hidden.
    /// </summary>
    [HideInInspector]
    public UISkillsPanel.UISkillItemData skillItemData;

    /// <summary>
    /// Resolved in Setup from SkillsManager; SetupStatus, ToggleUpgradeUi and the upgrade handler
    /// all read it, so Setup must run before any of them.
    /// </summary>
    Soccer.Skill currSkill;

	bool addingExp = false;
    /// <summary>
    /// Cleared when an upgrade press is accepted and set again by ToggleUpgradeUi when it shows the
    /// button, or at the end of UpgradingStat.
    /// </summary>
    bool canUpgradeButton = true;

    public void Setup(UISkillsPanel.UISkillItemData _skillItemData, bool usePrevExp = false)
    {
        skillItemData = _skillItemData;
        if (upgradeFX != null)
        {
            upgradeFX.gameObject.SetActive(false);
        }

        // Selection and upgrade button start visible only for the panel's currently selected
        // skill; ToggleUpgradeUi, reached through SetupStatus below, then sets both again from the
        // upgrade check whenever the skill has SkillData.
        SelectedFeedback.SetActive(!skillItemData.isWantMore && 
            UISkillsPanel.selectedSkill != null && UISkillsPanel.selectedSkill.Type == skillItemData.skillType);

        UpgradeButton.SetActive(!skillItemData.isWantMore && 
            UISkillsPanel.selectedSkill != null && UISkillsPanel.selectedSkill.Type == skillItemData.skillType);

        currSkill = Soccer.SkillsManager.Instance.GetSkillByType(skillItemData.skillType);

        tfUpgradeButtonLabel.text = LocalizationManager.Instance.GetLocaleString("stat_upgrade");

        state.SetActive(true);

        // Reset and Stop on levelAnim so a card that is set up again does not keep playing an
        // earlier level-up animation.
        GameUtils.Reset(levelAnim);
        levelAnim.Stop();

        SetupStatus(usePrevExp);
    }

    /// <summary>
    /// usePrevExp is passed on to getQuantity and also forces canUpgrade to false, so a card
    /// showing the earlier quantity for AddExp's animation never offers an upgrade.
    /// </summary>
    public void SetupStatus(bool usePrevExp = false)
    {
        Soccer.SkillData skillData = currSkill.SkillData;
        int quantity = currSkill.getQuantity(usePrevExp);
        int quantity2 = currSkill.getQuantityForTheNextLevel();

        // UpgradingStat shrinks the arrow with a bounce, so its scale is restored before every
        // repaint.
        upgradeArrow.transform.localScale = Vector3.one;

        if (skillData != null)
        {
            if (icoImage != null) icoImage.sprite = skillData.SkillIcon;
            if (tfName != null) tfName.text = skillData.SkillTitle;
            // Shows "quantity/needed", or the localized max label once the skill is at MaxLevel.
            if (tfExp != null) tfExp.text = currSkill.getCurrentLevel() == skillData.MaxLevel ? LocalizationManager.Instance.GetLocaleString("stats_max") : quantity + "/" + quantity2;
            if (tfLevel != null) tfLevel.text = currSkill.getCurrentLevel().ToString();

            // Green only when quantity strictly exceeds the threshold or the skill is maxed: 12/10
            // is green, while 10/10 keeps the skill colour here and is turned green by
            // ToggleUpgradeUi.
            Color color = (quantity > quantity2 || currSkill.getCurrentLevel() == currSkill.SkillData.MaxLevel) ? new Color(106.0f / 255.0f, 232.0f / 255.0f, 96.0f / 255.0f, 1.0f) : skillData.SkillColor;
            if (expBar != null)    expBar.color = color;
            if (expCircle != null) expCircle.color = color;

            color = skillData.SkillColor;
            color.a = 0.8f;
            if (titleBG != null) titleBG.color = color;

            // Fill fraction, e.g. 3/10 gives 0.3; 12/10 gives 1.2, which the clamp reduces to a
            // full bar.
            float trueq = currSkill.getCurrentLevel() == currSkill.SkillData.MaxLevel ? 1.0f : (float)quantity / (float)quantity2;
            expBar.transform.localScale = new Vector3(Mathf.Clamp01(trueq), 1.0f, 1.0f);

            // Example: quantity 10, threshold 10, level below max and usePrevExp false makes
            // canUpgrade true; at max level it is always false.
            bool canUpgrade = (quantity >= quantity2 && currSkill.Level < currSkill.SkillData.MaxLevel) && !usePrevExp;
            ToggleUpgradeUi(canUpgrade);
        }
    }

    public void AnimateExpFromPrevToCurrent()
    {
        // Counts from the previous quantity by Quantity minus PrevQuantity points, e.g. 4 to 7
        // animates three steps.
        StartCoroutine(AddExp(currSkill, currSkill.Quantity - currSkill.PrevQuantity, true));
    }

    void ToggleUpgradeUi(bool canUpgrade)
    {
        if(canUpgrade)
        {
            Color color = new Color32(106, 232, 96, 255);
            if (expBar != null) expBar.color = color;
            if (expCircle != null) expCircle.color = color;

            // The currency icon follows the skill's CostType: soft currency or hard currency.
            currencyIcon.sprite = currSkill.CostType == CostData.CurrencyType.SoftCurrency ? Manager<UIData>.Get().softCurrencyBaseIcon : Manager<UIData>.Get().hardCurrencyBaseIcon;
            tfUpgradeButtonCost.text = currSkill.UpgradeCost.ToString();

            GameAudioManager.Instance.PlaySound("menu_stats_upgrade_ready");

            // The button's text group is made transparent before the show animation below is
            // started.
            CanvasGroup upgradeText = UpgradeButton.transform.Find("enter_anim").GetComponent<CanvasGroup>();
            upgradeText.alpha = 0.0f;
        }

        // The light sweep is always switched off, and the three upgrade widgets take the result of
        // the check.
        barLightFX.SetActive(false);
        SelectedFeedback.SetActive(canUpgrade);
        UpgradeButton.SetActive(canUpgrade); 
        upgradeArrow.SetActive(canUpgrade);

        if(canUpgrade)
        {
            UpgradeButton.transform.Find("enter_anim").gameObject.SetActive(true);
            Animation anim = UpgradeButton.transform.Find("enter_anim").GetComponent<Animation>();
            // Restarts the show clip from its first frame at normal speed, because UpgradingStat
            // pauses this same clip partway through.
            anim["token_upgrade_show"].speed = 1;
            anim["token_upgrade_show"].normalizedTime = 0;
            anim.Play();
            canUpgradeButton = true;
        }
    }

    public void Signal_OnPlusOneCheatRelease()
    {
    }

    public void Signal_OnPlusFiveCheatRelease()
    {
    }

    public void Signal_OnSkillUpgradeRelease()
    {
        // The guards run in order: token cards while the shop is open, a pending press, max level,
        // a skill already upgrading, and any open popup all end the press silently.
        if (IsToken && UIRoot.Instance.ShopScrollerPage.gameObject.activeInHierarchy)
            return;
        
        if (!canUpgradeButton)
            return;

        if (currSkill.getCurrentLevel() == currSkill.SkillData.MaxLevel)
        {
            return;
        }

        if (currSkill.IsUpgrading) return;
        if (UIManager.Instance.FrontPopup != null) return;
        
        // The TOTAL_SKILLS entry never starts an upgrade.
        if (skillItemData.skillType != Soccer.SkillTypes.TOTAL_SKILLS)
        {
            GameAudioManager.Instance.PlaySound("click");
            // If the player cannot pay, the shop opens on the Coins tab for soft currency or the
            // Cash tab otherwise, and open bag-menu taps are switched off.
            if (!PlayerData.Instance.CanAfford(currSkill.CostType, currSkill.UpgradeCost))
            {
                if (currSkill.CostType == CostData.CurrencyType.SoftCurrency)
                {
                    UIShopScrollerPage.areaToBeShownAtStartup = "Coins";
                }
                else
                {
                    UIShopScrollerPage.areaToBeShownAtStartup = "Cash";
                }
                UIShopScrollerPage.shopOpenedFromFooter = false;
                UIManager.Instance.PushPopup("ShopScrollerPage");

                if (UIRoot.Instance.OpenBagMenu.gameObject.activeInHierarchy)
                    UIRoot.Instance.OpenBagMenu.ToggleTapListeners(false);
                return;
            }

            // Set only after the affordability check, so a press that only opened the shop leaves
            // the button usable.
            canUpgradeButton = false;

            GameAudioManager.Instance.PlaySound("menu_stats_upgrade_pressed");

            if (upgradeFX != null)
			{
				upgradeFX.gameObject.SetActive(true);
                upgradeFX.Play();
			}

            int quantity = currSkill.getQuantity(false);
            int greaterQuantity = currSkill.getQuantityForTheNextLevel();

            // The request and the analytics event are sent only once the quantity has reached the
            // threshold; the footer update and UpgradingStat run in either case.
            if (quantity >= greaterQuantity)
            {
                // Set before sending, so the IsUpgrading guard above rejects further presses while
                // it stays set.
                currSkill.IsUpgrading = true;
                Soccer.SkillsManager.Instance.SendUpgradeSkill(currSkill.SkillData.QuantityId);

                if (SoccerAnalyticsEvents.Instance != null)
                {
                    SoccerAnalyticsEvents.Instance.OnUpgradeStat(currSkill.ID, currSkill.CostType == CostData.CurrencyType.HardCurrency, currSkill.UpgradeCost);
                }
            }

            FooterManager.Instance.RequestUpdate();
            StartCoroutine(UpgradingStat());
        }
    }

    public void Signal_OnInfoStatRelease()
    {
        GameAudioManager.Instance.PlaySound("click");
        UIRoot.Instance.ShowInfoSingleStatPanel(Soccer.SkillsManager.Instance.GetSkillByType(this.skillItemData.skillType));
    }

	/// <summary>
	/// Adds experience one point per 0.42 s step; the currSkill parameter hides the field. Example:
	/// quantity 8, amount 3, threshold 10: the counter goes 8→9→10→11, the light sweep and its 0.55
	/// s of pauses play when it reaches 10, and because 11 exceeds 10 there is a final 0.35 s wait.
	/// At max level the method only repaints.
	/// </summary>
	IEnumerator AddExp(Soccer.Skill currSkill, int amount, bool usePrevExp = false)
	{
        if (currSkill.Level != currSkill.SkillData.MaxLevel)
        {
            addingExp = true;
            float duration = 0.42f;
            float t = duration;

            int quantity = currSkill.getQuantity(usePrevExp);
            int totalQuantity = currSkill.getQuantityForTheNextLevel();

            Color color = new Color32(106, 232, 96, 255);

            // currentQ is the value the current step starts from; the text shows currentQ + 1
            // during that step.
            int currentQ = quantity;
            if (currentQ >= totalQuantity)
            {
                expBar.color = color;
                expCircle.color = color;
            }

            while (currentQ < quantity + amount && t > 0.0f && currentQ + amount > 0)
            {
                // t equals duration only on the first frame of each step, which restarts the text
                // pulse, and the bar pulse as well when this step reaches the threshold.
                if (t == duration)
                {
                    GameUtils.Reset(tfExp.transform.parent.GetComponent<Animation>());
                    tfExp.transform.parent.GetComponent<Animation>().Stop();
                    tfExp.transform.parent.GetComponent<Animation>().Play();

                    if (currentQ + 1 >= totalQuantity)
                    {
                        GameUtils.Reset(expBar.transform.parent.GetComponent<Animation>());
                        expBar.transform.parent.GetComponent<Animation>().Stop();
                        expBar.transform.parent.GetComponent<Animation>().Play();
                    }
                }

                t -= TimeManager.deltaTime;

                if (t > 0.2f)
                {
                    // The lerp factor rises from 0 at t = 0.42 to 1 at t = 0.3; e.g. at t = 0.36
                    // it is 0.5, so the bar sits halfway between currentQ/total and
                    // (currentQ+1)/total. Mathf.Lerp clamps larger factors.
                    float trueq = Mathf.Lerp((float)currentQ / (float)totalQuantity, (float)(currentQ + 1) / (float)totalQuantity, 1.0f - ((t - 0.3f) / (duration - 0.3f)));
                    expBar.transform.localScale = new Vector3(Mathf.Clamp01(trueq), 1.0f, 1.0f);
                }     

                // The text switches to the next value once the text pulse clip is 12% through.
                if (tfExp.transform.parent.GetComponent<Animation>()["token_increase_exp_text"].normalizedTime >= 0.12f)
                {
                    if (currentQ + 1 >= totalQuantity)
                    {
                        expBar.color = color;
                        expCircle.color = color;
                    }

                    tfExp.text = (currentQ + 1) + "/" + totalQuantity;
                }

                // A step ends when t drops below zero: the counter advances and the timer
                // restarts.
                if (t < 0.0f)
                {
                    currentQ++;
                    t = duration;

                    if (currentQ == totalQuantity || (quantity > totalQuantity && currentQ == quantity))
                    {
                        expBar.color = color;
                        expCircle.color = color;

                        // The parent Mask is enabled only while the light sweep plays and is
                        // disabled after 0.45 s.
                        barLightFX.transform.parent.GetComponent<Mask>().enabled = true;
                        barLightFX.GetComponent<Animation>()["lightEffectMovingOnX"].speed = 1.2f;
                        barLightFX.GetComponent<Animation>().Stop();
                        GameUtils.Reset(barLightFX.GetComponent<Animation>());
                        barLightFX.GetComponent<Animation>().Play();
                        barLightFX.SetActive(true);

                        yield return new WaitForSeconds(0.45f);

                        barLightFX.transform.parent.GetComponent<Mask>().enabled = false;

                        barLightFX.GetComponent<Animation>().Stop();
                        barLightFX.SetActive(false);

                        yield return new WaitForSeconds(0.1f);
                    }
                    	
                }

                yield return null;
            }

            if (quantity + amount > totalQuantity)
            {
                yield return new WaitForSeconds(0.35f);
            }

        }

        // Repaints with the current quantity, which may now show the upgrade button.
        SetupStatus();
        addingExp = false;

    }

    IEnumerator AddingLevel()
    {
        float duration = 0.5f;
        float t = duration;

        while (t > 0.0f)
        {
            t -= UIManager.Instance.UITimeSource.DeltaTime;
            yield return null;
        }
    }


    /// <summary>
    /// Plays the upgrade sequence: an optional button fade, an arrow bounce, draining the bar, the
    /// level animation, a wait for pending skill data, then refilling the bar for the new level.
    /// UISkillsPanel.upgradingStat stays true until the end.
    /// </summary>
    IEnumerator UpgradingStat()
    {
        UISkillsPanel.upgradingStat = true;

        Soccer.Skill currSkill = Soccer.SkillsManager.Instance.GetSkillByType(this.skillItemData.skillType);
        Soccer.SkillData skillData = currSkill.SkillData;

        CanvasGroup group = UpgradeButton.GetComponent<CanvasGroup>();
        CanvasGroup group2 = SelectedFeedback.GetComponent<CanvasGroup>();

        // The button fade runs only if upgradeFX is assigned: the show clip plays, is paused 0.05
        // s in for 0.08 s while the effect starts, then both groups fade.
        if (upgradeFX != null)
        {
            UpgradeButton.transform.Find("enter_anim").gameObject.SetActive(true);
            Animation anim = UpgradeButton.transform.Find("enter_anim").GetComponent<Animation>();
            anim["token_upgrade_show"].speed = 1;
            anim["token_upgrade_show"].normalizedTime = 0;
            anim.Play();

            // sincronize upgradeFX with text frame 
            yield return new WaitForSeconds(0.05f);
            anim["token_upgrade_show"].speed = 0;
            yield return new WaitForSeconds(0.08f);

            upgradeFX.gameObject.SetActive(true);
            upgradeFX.Play();

            // fadeout the button
            float start = 0.2f;
            while (start > 0.0f)
            {
                start -= TimeManager.deltaTime;

                // alpha = start × 5 maps the remaining 0.2 s to 1 and then down to 0, e.g. 0.1 s
                // left gives 0.5.
                group.alpha = start * 5;
                group2.alpha = start * 5;

                yield return null;
            }
            anim["token_upgrade_show"].speed = 1;
        }

        // Alphas are restored while the objects are being hidden, so the next time they are shown
        // they are visible.
        group.alpha = 1;
        group2.alpha = 1;
        barLightFX.SetActive(false);
        SelectedFeedback.gameObject.SetActive(false);
        UpgradeButton.SetActive(false);
        upgradeArrow.gameObject.SetActive(true);
        upgradeArrow.transform.localScale = Vector3.one;

        // Captures the current threshold so the drain below can count down against it.
        int oldQuantity = currSkill.getQuantityForTheNextLevel();

        float duration = 0.25f;
        float t = duration;
        float trueq = 1.0f;

        while (t > 0.0f)
        {
            t -= UIManager.Instance.UITimeSource.DeltaTime;
            yield return null;
            // Shrinks the arrow over 0.25 s with EaseInBounce before hiding it.
            trueq = DALTETEC.Math.DALTETECEasing.EaseInBounce(duration - t, 1.0f, -1.0f, duration);
            upgradeArrow.transform.localScale = Vector3.one * trueq;
        }

        upgradeArrow.gameObject.SetActive(false);
        upgradeArrow.transform.localScale = Vector3.one;

        duration = 0.4f;
        t = duration;
        trueq = 1.0f;
        while (t > 0.0f)
        {
            t -= UIManager.Instance.UITimeSource.DeltaTime;

            // Drains the bar from full to empty over 0.4 s while the text counts down, e.g.
            // oldQuantity 10 shows 5/10 halfway through.
            trueq = Mathf.Lerp(1.0f, 0.0f, ((duration - t) / duration));
            expBar.transform.localScale = new Vector3(Mathf.Clamp01(trueq), 1.0f, 1.0f);
            int value = (int)(trueq * oldQuantity);
            tfExp.text = currSkill.getCurrentLevel() == skillData.MaxLevel ? LocalizationManager.Instance.GetLocaleString("stats_max") : value + "/" + oldQuantity;

            yield return null;
        }

        expBar.transform.localScale = new Vector3(0.0f, 1.0f, 1.0f);
        // The level clip's length drives the timer, and the loop below waits until 0.5 s of it
        // remain.
        duration = levelAnim.clip.length;
        t = duration;
        GameUtils.Reset(levelAnim);
        levelAnim.Play();
        GameAudioManager.Instance.PlaySoundDelayed("menu_number_stats", 0.2f);

        // The perk feedback is shown only while the skills panel is active.
        if (UIRoot.Instance.skillsPanel.activeInHierarchy)
            UIRoot.Instance.skillsPanel.GetComponent<UISkillsPanel>().ShowPerkFeedback(expCircle.transform.position, skillData.Type);

        tfLevel.text = currSkill.getCurrentLevel().ToString();

        while (t > 0.5f)
        {
            t -= UIManager.Instance.UITimeSource.DeltaTime;
            yield return null;
        }

		// Shows a waiting panel and yields each frame while SkillsManager reports pending data;
		// RemoveWaitingPanel is called whether or not the panel was shown.
		if (Soccer.SkillsManager.Instance.waitingUpdateData)
		{
			UIRoot.Instance.ShowWaitingPanel(LocalizationManager.Instance.GetLocaleString("feedback_please_wait"), true, 0.0f);
		}

		while (Soccer.SkillsManager.Instance.waitingUpdateData)
		{
			yield return null;
		}
        UIRoot.Instance.RemoveWaitingPanel();

        expBar.transform.localScale = new Vector3(0.0f, 1.0f, 1.0f);

        // At max level both values are forced to 1, so the bar refills to full and the text shows
        // the max label.
        int quantity = currSkill.getCurrentLevel() == currSkill.SkillData.MaxLevel ? 1 : currSkill.getQuantity(false);
        int greaterQuantity = currSkill.getCurrentLevel() == currSkill.SkillData.MaxLevel ? 1 : currSkill.getQuantityForTheNextLevel();

        if (quantity > 0)
        {
            upgradeArrow.SetActive(false);
            expBar.color = (currSkill.getCurrentLevel() == currSkill.SkillData.MaxLevel) ? new Color32(106, 232, 96, 255) : currSkill.SkillData.SkillColor;
            expCircle.color = expBar.color;
            SelectedFeedback.SetActive(false);
            UpgradeButton.SetActive(false);


            // The refill lasts 0.05 s per point, e.g. 6 points take 0.3 s, or 0.2 s at max level.
            duration = (currSkill.getCurrentLevel() == currSkill.SkillData.MaxLevel) ? 0.2f : 0.05f * quantity;
            t = duration;
            trueq = 1.0f;

            while (t > 0.0f)
            {
                t -= UIManager.Instance.UITimeSource.DeltaTime;
                trueq = Mathf.Lerp(0.0f, ((float)quantity / (float)greaterQuantity), ((duration - t) / duration));
                // The value is computed before the clamp, so the text can count past the threshold
                // while the bar stops at full.
                int value = (int)(trueq * greaterQuantity);
                trueq = Mathf.Clamp01(trueq);
                expBar.transform.localScale = new Vector3(Mathf.Clamp01(trueq), 1.0f, 1.0f);
                tfExp.text = currSkill.getCurrentLevel() == skillData.MaxLevel ? LocalizationManager.Instance.GetLocaleString("stats_max") : value + "/" + greaterQuantity;

                yield return null;
            }
        }

        // If the leftover quantity still exceeds the new threshold, the bar turns green and the
        // gameplay camera shakes.
        if (quantity > greaterQuantity && currSkill.getCurrentLevel() < skillData.MaxLevel)
        {
            Color color = new Color32(106, 232, 96, 255);
            if (expBar != null) expBar.color = color;
            if (expCircle != null) expCircle.color = color;

            yield return new WaitForSeconds(0.05f);
            Manager<Soccer.GameplayManager>.Get().GetStateData().cameraManager.shake.RandomShake(0.002f, 5f, 0.25f);
            yield return new WaitForSeconds(0.35f);
        }

        // A final repaint, then the static flag and the button lock are cleared.
        SetupStatus();
        UISkillsPanel.upgradingStat = false;
        if (upgradeFX != null)
            upgradeFX.gameObject.SetActive(false);
        canUpgradeButton = true;

    }
}
