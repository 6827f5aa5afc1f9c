/*
 * A skill entry in the reward picker. SetupById resolves the skill by id, stores the reward amount
 * and paints the card. Whenever the selection marker is active, SetupStatus previews the quantity
 * plus the reward. SetSelectFeedback either animates the counter from the stored quantity to
 * quantity plus reward, or stops that animation and repaints.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UISkillPickerItem : UIGenericItem 
{
    [SerializeField] private GameObject state;
    [SerializeField] private Text tfName;
    [SerializeField] private Text tfExp;
    [SerializeField] private Text tfRewardAmount;
    [SerializeField] private Image icoImage;
    [SerializeField] private Image titleBG;
    [SerializeField] private Image expCircle;
    [SerializeField] private Image expBar;
    [SerializeField] private Text tfLevel;
    [SerializeField] private GameObject barLightFX;
    [SerializeField] GameObject selectedFeedback;

    /// <summary>
    /// quantity is the skill's stored amount and nextQuantity the next-level threshold;
    /// currentQuantity is the shown value that AnimateToXP advances.
    /// </summary>
    private int quantity;
    private int currentQuantity;
    private int nextQuantity;
    private int rewardAmount;
    

    Soccer.Skill currSkill;
    Soccer.SkillTypes skillType;

    public void Signal_OnItemClicked()
    {
        TriggerItemClicked();
    }

    public override void SetupById(int id, bool isSelected, int rewardAmount = 0)
    {
        this.isSelected = isSelected;
        productType = UIRewardPickerPage.ProductType.skill;
        itemId = id;
        currSkill = Soccer.SkillsManager.Instance.GetSkill(id);
        skillType = currSkill.Type;
        tfRewardAmount.text = "x" + rewardAmount;
        state.SetActive(true);

        // The marker is set before SetupStatus runs, because SetupStatus reads the marker's
        // activeSelf to decide whether to add the reward.
        selectedFeedback.SetActive(isSelected);

        this.rewardAmount = rewardAmount;

        SetupStatus();
    }

    public override string GetWantedNextPage()
    {
        return "skills";
    }

    public override void SetSelectFeedback(bool val)
    {
        selectedFeedback.SetActive(val);
        isSelected = val;

        if (!val)
        {
            // Stops any running AnimateToXP before repainting, so the animation cannot overwrite
            // the restored text.
            StopAllCoroutines();
            SetupStatus();
        }
        else
        {
            // Resets the counter, which SetupStatus may have raised to quantity plus reward, so
            // the animation starts from the real value: quantity 4 with reward 3 counts 4→5→6→7.
            currentQuantity = quantity;
            StopAllCoroutines();
            StartCoroutine(AnimateToXP(quantity + rewardAmount));
        }
    }

    private void SetupStatus()
    {
        Soccer.SkillData skillData = currSkill.SkillData;
        quantity = currSkill.getQuantity(false);
        nextQuantity = currSkill.getQuantityForTheNextLevel();

        currentQuantity = quantity;

        if (selectedFeedback.gameObject.activeSelf)
        {
            // While selected, the preview includes the reward, e.g. 4 stored plus reward 3 shows
            // 7/10.
            currentQuantity = quantity + rewardAmount;
        }

        if (skillData != null)
        {
            if (icoImage != null) icoImage.sprite = skillData.SkillIcon;
            if (tfName != null) tfName.text = skillData.SkillTitle;
            if (tfExp != null) tfExp.text = currSkill.getCurrentLevel() == skillData.MaxLevel ? LocalizationManager.Instance.GetLocaleString("stats_max") : currentQuantity + "/" + nextQuantity;
            if (tfLevel != null) tfLevel.text = currSkill.getCurrentLevel().ToString();

            // Green only when the previewed value strictly exceeds the threshold or the skill is
            // maxed.
            Color color = (currentQuantity > nextQuantity || currSkill.getCurrentLevel() == currSkill.SkillData.MaxLevel) ? new Color(106.0f / 255.0f, 232.0f / 255.0f, 96.0f / 255.0f, 1.0f) : skillData.SkillColor;
            if (expBar != null)    expBar.color = color;
            if (expCircle != null) expCircle.color = color;

            color = skillData.SkillColor;
            color.a = 0.8f;
            if (titleBG != null) titleBG.color = color;

            float trueq = currSkill.getCurrentLevel() == currSkill.SkillData.MaxLevel ? 1.0f : (float)currentQuantity / (float)nextQuantity;
            expBar.transform.localScale = new Vector3(Mathf.Clamp01(trueq), 1.0f, 1.0f);
        }
    }

    void Signal_OnInfoStatRelease()
    {
        GameAudioManager.Instance.PlaySound("click");
        UIRoot.Instance.ShowInfoSingleStatPanel(Soccer.SkillsManager.Instance.GetSkillByType(this.skillType));
    }

    /// <summary>
    /// Uses the same 0.42 s per-point timing and 0.3–0.42 s bar lerp as UISkillItem.AddExp, without
    /// the light sweep or the final repaint; nothing runs at max level.
    /// </summary>
    IEnumerator AnimateToXP(int endValue)
    {
        if (currSkill.Level != currSkill.SkillData.MaxLevel)
        {
            float duration = 0.42f;
            float t = duration;

            tfExp.color = Color.white;
            tfLevel.color = Color.white;

            Color color = new Color32(106, 232, 96, 255);

            if (quantity >= nextQuantity)
            {
                expBar.color = color;
                expCircle.color = color;
            }

            while (currentQuantity < endValue && t > 0.0f)
            {
                // Restarts the text pulse at the start of each step, and the bar pulse too when
                // that step reaches the threshold.
                if (t == duration)
                {
                    GameUtils.Reset(tfExp.transform.parent.GetComponent<Animation>());
                    tfExp.transform.parent.GetComponent<Animation>().Stop();
                    tfExp.transform.parent.GetComponent<Animation>().Play();

                    if (currentQuantity + 1 >= nextQuantity)
                    {
                        GameUtils.Reset(expBar.transform.parent.GetComponent<Animation>());
                        expBar.transform.parent.GetComponent<Animation>().Stop();
                        expBar.transform.parent.GetComponent<Animation>().Play();
                    }
                    
                }

                t -= TimeManager.deltaTime;

                if (t > 0.2f)
                {
                    float trueq = Mathf.Lerp((float)currentQuantity / (float)nextQuantity, (float)(currentQuantity + 1) / (float)nextQuantity, 1.0f - ((t - 0.3f) / (duration - 0.3f)));
                    expBar.transform.localScale = new Vector3(Mathf.Clamp01(trueq), 1.0f, 1.0f);
                }

                if (tfExp.transform.parent.GetComponent<Animation>()["token_increase_exp_text"].normalizedTime >= 0.12f)
                {
                    if (currentQuantity + 1 >= nextQuantity)
                    {
                        expBar.color = color;
                        expCircle.color = color;
                        // Once the threshold is reached, the text outline turns dark green along
                        // with the green bar and circle.
                        tfExp.GetComponent<Outline>().effectColor = new Color32(40, 100, 40, 255);
                    }
                    tfExp.text = (currentQuantity + 1) + "/" + nextQuantity;
                }

                if (t < 0.0f)
                {
                    // A step ends when t drops below zero; the loop stops once currentQuantity
                    // reaches endValue.
                    currentQuantity++;
                    t = duration;
                }

                yield return null;
            }
        }
    }
}
