/*
 * Draws one ball as a selectable reward card: icon, name, level, experience count and bar, and
 * three five-tick stat rows tinted by the ball's category. SetupById loads the ball and category
 * data, tints the tick backgrounds and caches the stat labels once, then calls SetupStatus to draw
 * the resting state. SetSelectFeedback toggles selection. Selecting starts the AnimateToXP
 * coroutine, which counts the shown experience up by the reward one unit at a time; deselecting
 * stops it and redraws the resting state. ToggleUpgradeUi, used by both paths, lights the ticks a
 * level-up would add. quantity, currentQuantity and nextQuantity are shared between SetupStatus
 * and the coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UIBallPickerItem : UIGenericItem
{
    [SerializeField]
    private Animation levelAnim = null;
    [SerializeField]
    private Image icoImage = null;
    [SerializeField]
    private Image expCircle = null;
    [SerializeField]
    private Image expBar = null;
    [SerializeField]
    private GameObject selectedFeedbackGO = null;
    [SerializeField]
    private Text tfLevel = null;
    [SerializeField]
    private Text tfName = null;
    [SerializeField]
    private Text tfExp = null;
    [SerializeField]
    private Text tfRewardAmount = null;
    [SerializeField]
    private Transform ballStat1 = null;
    [SerializeField]
    private Transform ballStat2 = null;
    [SerializeField]
    private Transform ballStat3 = null;
    [SerializeField]
    private Image statsBG = null;
    [SerializeField]
    private CanvasGroup barLightFX = null;
    [SerializeField]
    private Image background = null;
    [SerializeField]
    private Image iconBackground;
    [SerializeField]
    private Image titleGradient = null;
    /// <summary>
    /// Set in SetupById and read by SetupStatus, ToggleUpgradeUi and AnimateToXP, so SetupById must
    /// run before any selection change.
    /// </summary>
    private BallObj ballObj;

    private Text tfStat1Label;
    private Text tfStat2Label;
    private Text tfStat3Label;

    /// <summary>
    /// quantity is the ball's stored amount and nextQuantity the amount the next level needs.
    /// currentQuantity is the amount on screen, which can run ahead of quantity by the reward.
    /// </summary>
    private int quantity;
    private int currentQuantity;
    private int nextQuantity;

    /// <summary>
    /// Guards the one-time lookup of the three stat label Text components.
    /// </summary>
    private bool initialized;

    private int rewardAmount;
    private BallsManager.UIBallCategoryData ballCategoryData;

    public override void SetupById(int id, bool isSelected, int rewardAmount = 0)
    {
        this.isSelected = isSelected;
        this.rewardAmount = rewardAmount;
        productType = UIRewardPickerPage.ProductType.ball;
        itemId = id;
        ballObj = Manager<BallsManager>.Get().GetBall(id);
        ballCategoryData = Manager<UIData>.Get().GetBallCategoryData(ballObj.BallData.category);

        // Each stat row has five background ticks under "stat_tick_backgorund". They are recolored
        // on every call, unlike the labels below, which are looked up only on the first call.
        Transform barChildTransform = ballStat1.Find("stat_tick_backgorund").transform;
        for (int i = 0; i < 5; i++)
        {
            Image ticket = barChildTransform.GetChild(i).GetComponent<Image>();
            ticket.color = ballCategoryData.skillBarItemColor;
        }

        barChildTransform = ballStat2.Find("stat_tick_backgorund").transform;
        for (int i = 0; i < 5; i++)
        {
            Image ticket = barChildTransform.GetChild(i).GetComponent<Image>();
            ticket.color = ballCategoryData.skillBarItemColor;
        }

        barChildTransform = ballStat3.Find("stat_tick_backgorund").transform;
        for (int i = 0; i < 5; i++)
        {
            Image ticket = barChildTransform.GetChild(i).GetComponent<Image>();
            ticket.color = ballCategoryData.skillBarItemColor;
        }

        if (!initialized)
        {
            tfStat1Label = ballStat1.Find("tfStatLabel").GetComponent<Text>();
            tfStat2Label = ballStat2.Find("tfStatLabel").GetComponent<Text>();
            tfStat3Label = ballStat3.Find("tfStatLabel").GetComponent<Text>();
            initialized = true;
        }

        GameUtils.Reset(levelAnim);
        levelAnim.Stop();
        selectedFeedbackGO.SetActive(isSelected);
        // For example, a reward of 3 shows "x3".
        tfRewardAmount.text = "x" + rewardAmount;
        // SetupStatus reads isSelected and rewardAmount, so both must be assigned above before
        // this call.
        SetupStatus();
    }

    public override string GetWantedNextPage()
    {
        return "balls";
    }

    public void Signal_OnItemClicked()
    {
        TriggerItemClicked();
    }

    public override void SetSelectFeedback(bool val)
    {
        selectedFeedbackGO.SetActive(val);
        isSelected = val;
        if (val)
        {
            // The count starts from the stored amount, so the animation runs from quantity up to
            // quantity + rewardAmount. StopAllCoroutines keeps two counts from writing the same
            // text and bar at once.
            currentQuantity = quantity;
            StopAllCoroutines();
            StartCoroutine(AnimateToXP(quantity + rewardAmount));
        }

        else
        {
            // SetupStatus runs with isSelected now false, so it shows the stored amount without
            // the reward.
            StopAllCoroutines();
            SetupStatus();
        }
    }

    private void SetupStatus()
    {
        // Stops any running count so it cannot overwrite the values drawn here.
        StopAllCoroutines();
        quantity = ballObj.getQuantity();
        nextQuantity = ballObj.getQuantityForTheNextLevel();
        currentQuantity = quantity;

        // A selected card shows the total after the reward at once, with no animation. For
        // example, quantity 3 and reward 2 display 5 against the target.
        if (isSelected)
        {
            currentQuantity = quantity + rewardAmount;
        }

        // At level 0 the target is the amount for level 1, requested with an explicit argument.
        nextQuantity = ballObj.Level == 0 ? ballObj.getQuantityForTheNextLevel(1) : nextQuantity;

        tfLevel.color = Color.white;
        tfExp.color = Color.white;

        Soccer.Soccer.ToggleCanvasGroup(transform.parent.GetComponent<CanvasGroup>(), true);

        if (ballObj != null)
        {
            tfExp.color = Color.clear;
            tfLevel.color = Color.clear;

            icoImage.sprite = ballObj.GetBallIconForUi();
            if (tfName != null)
            {
                tfName.text = ballObj.BallData.BallName;
                tfName.color = ballCategoryData.nameColor;
                tfName.GetComponent<Outline>().effectColor = ballCategoryData.outlineColor;
            }

            // At max level this shows the localized "stats_max" text. Otherwise it shows
            // "current/next", with current clamped to at least 0, e.g. "3/5".
            tfExp.text = ballObj.Level == ballObj.BallData.MaxLevel ? LocalizationManager.Instance.GetLocaleString("stats_max") : Mathf.Clamp((currentQuantity), 0, int.MaxValue) + "/" + nextQuantity;
            // Level 0 is displayed as 1.
            tfLevel.text = (ballObj.Level == 0) ? "1" : ballObj.Level.ToString();

            tfStat2Label.text = LocalizationManager.Instance.GetLocaleString("ball_accuracy");
            tfStat1Label.text = LocalizationManager.Instance.GetLocaleString("ball_power");
            tfStat3Label.text = LocalizationManager.Instance.GetLocaleString("ball_curve");

            // Row 2 is accuracy, row 1 power and row 3 curve, matching the labels above. In each
            // row, ticks with an index below the value are opaque and the rest transparent, so a
            // value of 3 shows ticks 0 to 2. At level 0 the next upgrade value is previewed
            // instead of the current skill, and an inactive ball shows no ticks.
            Transform tr1 = ballStat2.Find("stat_tick_active").transform;

            for (int i = 0; i < 5; i++)
            {
                Image ticket = tr1.GetChild(i).GetComponent<Image>();
                Color c = ticket.color;

                int canUpgr = ballObj.Level == 0 ? ballObj.NextUpgradeAccuracy() : ballObj.SkillAccuracy;

                c.a = canUpgr > i && !ballObj.IsUnactive() ? 1 : 0f;

                ticket.color = c;
            }

            tr1 = ballStat1.Find("stat_tick_active").transform;

            for (int i = 0; i < 5; i++)
            {
                Image ticket = tr1.GetChild(i).GetComponent<Image>();
                Color c = ticket.color;

                int canUpgr = ballObj.Level == 0 ? ballObj.NextUpgradePower() : ballObj.SkillPower;

                c.a = canUpgr > i && !ballObj.IsUnactive() ? 1 : 0f;

                ticket.color = c;
            }

            tr1 = ballStat3.Find("stat_tick_active").transform;

            for (int i = 0; i < 5; i++)
            {
                Image ticket = tr1.GetChild(i).GetComponent<Image>();
                Color c = ticket.color;

                int canUpgr = ballObj.Level == 0 ? ballObj.NextUpgradeCurve() : ballObj.SkillCurve;

                c.a = canUpgr > i && !ballObj.IsUnactive() ? 1 : 0f;

                ticket.color = c;
            }

            // Upgrade ticks appear only below max level and when the ball reports it can level up.
            bool canUpgrade = ballObj.Level < ballObj.BallData.MaxLevel && ballObj.CanLevelUp();

            // ToggleUpgradeUi paints the bar and circle with its fixed color. The assignment below
            // runs afterwards and replaces that color, so this order decides the resting bar
            // color.
            ToggleUpgradeUi(canUpgrade);

            // Uses the fixed color when the shown amount exceeds the target or the ball is at max
            // level; otherwise uses the category bar color.
            Color barColor = currentQuantity > nextQuantity || ballObj.Level == ballObj.BallData.MaxLevel ? new Color(106 / 255.0f, 232 / 255.0f, 96 / 255.0f, 1) : ballCategoryData.barsColor;
            expBar.color = barColor;
            expCircle.color = barColor;

            iconBackground.sprite = ballCategoryData.backgroundIcon;
            background.color = ballCategoryData.backgroundColor;

            if (titleGradient != null)
                titleGradient.color = ballCategoryData.gradientColor;

            statsBG.color = ballCategoryData.skillBarColor;

            tfExp.GetComponent<Outline>().effectColor = currentQuantity > nextQuantity || ballObj.Level == ballObj.BallData.MaxLevel ? new Color(0.156f, 0.392f, 0.156f) : ballCategoryData.expOutlineColor;
            tfLevel.GetComponent<Outline>().effectColor = currentQuantity > nextQuantity || ballObj.Level == ballObj.BallData.MaxLevel ? new Color(0.156f, 0.392f, 0.156f) : ballCategoryData.expOutlineColor;

            // For example, 3 of 5 gives a scale of 0.6. At max level the bar is drawn full.
            float progressRatio = Mathf.Clamp01((float)currentQuantity / (float)nextQuantity);
            expBar.transform.localScale = new Vector3(ballObj.Level < ballObj.BallData.MaxLevel ? Mathf.Clamp01(progressRatio) : 1.0f, 1.0f, 1.0f);

            icoImage.sprite = ballObj.GetBallIconForUi();

            // Replaces the plain name set above with the localized text for the ball's tag.
            if (tfName != null)
                tfName.text = LocalizationManager.Instance.GetLocaleString(ballObj.BallData.Tag);

            tfLevel.color = Color.white;
            tfExp.color = Color.white;
        }
    }

    /// <summary>
    /// Enables and plays the upgrade ticks in each stat row, covering the slots from the current
    /// skill value up to the value after the next upgrade, and paints the bar and circle with a
    /// fixed color.
    /// </summary>
    private void ToggleUpgradeUi(bool canUpgrade)
    {
        Color barColor = new Color32(106, 232, 96, 255);

        if (expBar != null)
        {
            expBar.color = barColor;
        }

        if (expCircle != null)
        {
            expCircle.color = barColor;
        }

        // The argument to the NextUpgrade methods is 1 while the ball is at level 0 and 0
        // otherwise.
        int level = ballObj.Level > 0 ? 0 : 1;
        Transform tr1 = ballStat2.Find("stat_tick_upgrade").transform;
        tr1.GetComponent<Animation>().enabled = canUpgrade;

        if (canUpgrade)
        {
            tr1.GetComponent<Animation>().Play();
        }

        // For example, accuracy 2 with next upgrade accuracy 4 enables ticks 2 and 3. enabled is
        // written only when it changes.
        for (int i = 0; i < 5; i++)
        {
            Image ticket = tr1.GetChild(i).GetComponent<Image>();
            bool enable = i >= ballObj.SkillAccuracy && i < ballObj.NextUpgradeAccuracy(level) && canUpgrade;

            if (enable != ticket.enabled)
            {
                ticket.enabled = enable;
            }
        }

        tr1 = ballStat1.Find("stat_tick_upgrade").transform;
        tr1.GetComponent<Animation>().enabled = canUpgrade;

        if (canUpgrade)
        {
            tr1.GetComponent<Animation>().Play();
        }

        for (int i = 0; i < 5; i++)
        {
            Image ticket = tr1.GetChild(i).GetComponent<Image>();
            bool enable = i >= ballObj.SkillPower && i < ballObj.NextUpgradePower(level) && canUpgrade;

            if (enable != ticket.enabled)
            {
                ticket.enabled = enable;
            }
        }

        tr1 = ballStat3.Find("stat_tick_upgrade").transform;
        tr1.GetComponent<Animation>().enabled = canUpgrade;

        if (canUpgrade)
        {
            tr1.GetComponent<Animation>().Play();
        }

        for (int i = 0; i < 5; i++)
        {
            Image ticket = tr1.GetChild(i).GetComponent<Image>();
            bool enable = i >= ballObj.SkillCurve && i < ballObj.NextUpgradeCurve(level) && canUpgrade;

            if (enable != ticket.enabled)
            {
                ticket.enabled = enable;
            }
        }
    }

    /// <summary>
    /// Counts the shown amount from currentQuantity up to endValue, one unit per step of 0.42
    /// seconds of TimeManager time. At max level it does nothing.
    /// </summary>
    private IEnumerator AnimateToXP(int endValue)
    {
        if (ballObj.Level != ballObj.BallData.MaxLevel)
        {
            float duration = .42f;
            float t = duration;
            tfExp.color = Color.white;
            tfLevel.color = Color.white;

            Color barColor = new Color32(106, 232, 96, 255);

            // The bar takes the level-up color at once if the stored amount already reaches the
            // target.
            if (quantity >= nextQuantity)
            {
                expBar.color = barColor;
                expCircle.color = barColor;
            }

            while (currentQuantity < endValue && t > 0)
            {
                // t equals duration only at the start of a step. So the text pulse restarts once
                // per unit, and the bar pulse also restarts when this unit reaches the target.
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
                    // The lerp factor goes from 0 at t=0.42 to 1 at t=0.3; Mathf.Lerp clamps it
                    // above 1, so the fill completes by t=0.3 and holds. Scale updates stop below
                    // t=0.2. For example, 3/5 grows from 0.6 to 0.8.
                    float currentScale = Mathf.Lerp((float)currentQuantity / (float)nextQuantity, ((float)currentQuantity + 1) / ((float)nextQuantity), 1f - (t - 0.3f) / (duration - 0.3f));
                    expBar.transform.localScale = new Vector3(Mathf.Clamp01(currentScale), 1.0f, 1.0f);
                }

                // Once the "token_increase_exp_text" animation passes 12%, the text shows the next
                // value. If that value reaches the target, the bar, circle and outlines switch to
                // the level-up colors and the upgrade ticks appear.
                if (tfExp.transform.parent.GetComponent<Animation>()["token_increase_exp_text"].normalizedTime >= 0.12f)
                {
                    if (currentQuantity + 1 >= nextQuantity)
                    {
                        expBar.color = barColor;
                        expCircle.color = barColor;
                        tfExp.GetComponent<Outline>().effectColor = new Color32(40, 100, 40, 255);
                        tfLevel.GetComponent<Outline>().effectColor = new Color32(40, 100, 40, 255);

                        ToggleUpgradeUi(true);
                    }

                    tfExp.text = (currentQuantity + 1) + "/" + nextQuantity;
                }

                // When the step's time runs out, the unit is committed and the timer restarts. For
                // example, quantity 3, reward 2 and target 5 take two steps, and the second one
                // turns on the upgrade display.
                if (t < 0)
                {
                    currentQuantity++;
                    t = duration;
                }

                yield return null;
            }
        }
    }
}
