/*
 * Shows one achievement row with its title, localized description, progress or single layout, cup
 * icon and reward. Setup binds an Achievement, moves the OnRewardCollected subscription to it and
 * calls Refresh, which rebuilds every visual from the achievement's UI getters according to
 * bOtherUserData. A collect tap calls ManageCollect. When the achievement raises
 * OnRewardCollected, the handler starts CollectCoroutine, which spawns coin feedback, animates the
 * icon group, refreshes with effects and plays the cup animation. The ps field holds the spawned
 * particle instance that Refresh and the coroutine share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI component for each achievement item. Displays its progress, cup and reward.
/// </summary>
public class UIAchievementItem : MonoBehaviour
{
    /// <summary>
    /// Visuals for one cup tier; Refresh chooses an entry from cupIconColorSets by the collected
    /// level, and particleSystemPrefab is spawned only when effects are requested.
    /// </summary>
    [Serializable]
    public class IconColorSet
    {
        public Sprite icon;
        public Color color;
        public ParticleSystem particleSystemPrefab;
    }

    [SerializeField]
    private Text TitleText;
    [SerializeField]
    private Text DescText;
    [SerializeField]
    private Text DescSingleText;
    [SerializeField]
    private Text StatusText;
    [SerializeField]
    private UIBar StatusBar;
    [SerializeField]
    private Transform CupIconParent;
    [SerializeField]
    private Image CupIcon;
    [SerializeField]
    private List<IconColorSet> cupIconColorSets;
    [SerializeField]
    private UIIconGroup IconGroup;
    [SerializeField]
    private GameObject WithProgress;
    [SerializeField]
    private GameObject Single;
    [SerializeField]
    private GameObject Completed;
    [SerializeField]
    private GameObject NotCompleted;
    [SerializeField]
    private Text tfRewardAmount;
    [SerializeField]
    private Image RewardIcon;

    [SerializeField]
    private Sprite softCurrencyIcon;
    [SerializeField]
    private Sprite hardCurrencyIcon;
    [SerializeField]
    private Button collectButton;
    [SerializeField]
    private GameObject collectLoading;
    [SerializeField]
    private GameObject loadingImage;

    [SerializeField]
    private Animator myAnimator;

    [SerializeField]
    private Animation cupAnimation;

    [SerializeField]
    private Text TfReward;
    [SerializeField]
    private Text TfBtnCollect;

    /// <summary>
    /// Setup hides this on every call; only Signal_OnCheatClicked acts on it.
    /// </summary>
    public GameObject btCheat;

    private Achievement achievement;
    /// <summary>
    /// When true, the getters report another user's data: NotCompleted stays hidden, the progress
    /// layout is not used and the collect button is disabled.
    /// </summary>
    private bool bOtherUserData;

    /// <summary>
    /// Particle instance created by Refresh with instantiateFxes set; it stays inactive until
    /// CollectCoroutine plays it, then it is destroyed.
    /// </summary>
    private ParticleSystem ps;

    /// <summary>
    /// Kept so a new collect sequence, or Setup, can stop the running one and only one sequence
    /// runs at a time.
    /// </summary>
    private Coroutine collectCoroutine;

    /// <summary>
    /// A disabled Animator loses its state, so on re-enable the collect or reward state is
    /// replayed. Update(0f) applies it in this frame rather than the next.
    /// </summary>
    void OnEnable()
    {
        if(achievement != null)
        {
            bool isCompleted = achievement.GetIsCompletedUI(bOtherUserData);

            if(!isCompleted)
            {
                if (achievement.GetIsCollectable(bOtherUserData))
                {
                    if (myAnimator != null)
                    {
                        myAnimator.Play("CollectState");
                        myAnimator.Update(0f);
                    }
                }
                else
                {
                    if (myAnimator != null)
                    {
                        myAnimator.Play("ShowReward");
                        myAnimator.Update(0f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// instantiateFxes spawns the cup particle prefab, kept inactive; animationAtStart restarts the
    /// cup animation instead of posing it.
    /// </summary>
    private void Refresh(bool instantiateFxes = false, bool animationAtStart = false)
    {
        if (achievement == null)
        {
            return;
        }

        // Any earlier particle instance is destroyed first, so repeated refreshes never stack
        // effects.
        if(ps != null)
        {
            GameUtils.DestroyChildrenRecursive(ps.transform);
            Destroy(ps.gameObject);
            ps = null;
        }

        bool isCompleted = achievement.GetIsCompletedUI(bOtherUserData);

        Completed.SetActive(isCompleted);
        NotCompleted.SetActive(!isCompleted && !bOtherUserData);

        TitleText.text = LocalizationManager.Instance.GetLocaleString(achievement.TagTitle);

        TfBtnCollect.text = LocalizationManager.Instance.GetLocaleString("menu_collect");
        TfReward.text = LocalizationManager.Instance.GetLocaleString("levelup_reward");

        if (achievement.GetIsWithProgress())
        {
            // An objective above 1 shows a count. An objective of 1 uses the "_single" description
            // key with no "$" substitution.
            if(achievement.GetObjectiveForThisLevelUI(bOtherUserData) > 1)
            {
                // The bar layout needs the achievement's progressBar flag and the viewer's own
                // data, so these reads pass false. Example: step 3 of objective 10 gives "3/10"
                // and a bar at 3 of 10.
                if (achievement.progressBar && !bOtherUserData)
                {
                    WithProgress.SetActive(true);
                    Single.SetActive(false);
                    DescText.text = LocalizationManager.Instance.GetLocaleString(achievement.TagDesc).Replace("$", achievement.GetObjectiveForThisLevelUI(false).ToString());
                    StatusText.text = achievement.GetLocalStepUI().ToString() + "/" + achievement.GetObjectiveForThisLevelUI(false).ToString();
                    StatusBar.SetValue((float)achievement.GetLocalStepUI(), (float)achievement.GetObjectiveForThisLevelUI(false));
                }
                else
                {
                    WithProgress.SetActive(false);
                    Single.SetActive(true);
                    DescSingleText.text = LocalizationManager.Instance.GetLocaleString(achievement.TagDesc).Replace("$", achievement.GetObjectiveForThisLevelUI(bOtherUserData).ToString());
                }
            }
            else
            {
                WithProgress.SetActive(false);
                Single.SetActive(true);
                DescSingleText.text = LocalizationManager.Instance.GetLocaleString(achievement.TagDesc + "_single");
            }
            
            if(IconGroup != null)
            {
                IconGroup.Setup(achievement.GetMaxLevel() - 1, (achievement.GetLocalCollectedUI(bOtherUserData) + 1));
            }

            if (CupIcon != null && cupIconColorSets != null)
            {
                int index;

                // The tier is collected level plus one, clamped to the last entry. Example: with 4
                // sets, collected -1 gives 0, collected 1 gives 2 and collected 5 gives 3.
                if (cupIconColorSets.Count > (achievement.GetLocalCollectedUI(bOtherUserData) + 1))
                {
                    index = (achievement.GetLocalCollectedUI(bOtherUserData) + 1);
                }
                else
                {
                    index = cupIconColorSets.Count - 1;
                }

                CupIcon.sprite = cupIconColorSets[index].icon;
                CupIcon.color = cupIconColorSets[index].color;

                if (instantiateFxes && cupIconColorSets[index].particleSystemPrefab != null)
                {
                    ps = Instantiate(cupIconColorSets[index].particleSystemPrefab, this.CupIconParent);
                    // Left inactive so it only appears when CollectCoroutine activates and plays
                    // it.
                    ps.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            WithProgress.SetActive(false);
            Single.SetActive(true);
            DescSingleText.text = LocalizationManager.Instance.GetLocaleString(achievement.TagDesc).Replace("$", achievement.GetObjectiveForThisLevelUI(bOtherUserData).ToString());

            if (IconGroup != null)
            {
                IconGroup.Setup(0, (achievement.GetLocalCollectedUI(bOtherUserData) + 1));
            }

            if (CupIcon != null && cupIconColorSets != null)
            {
                // With no level-based progress there are only two tiers. Index 0 applies while
                // nothing is collected (negative). Once collected, index 1 applies if the list has
                // more than two entries, otherwise the last entry.
                int index = 0;
                if (achievement.GetLocalCollectedUI(bOtherUserData) < 0 && cupIconColorSets.Count > 0)
                {
                    index = 0;
                }
                else if (achievement.GetLocalCollectedUI(bOtherUserData) >= 0 && cupIconColorSets.Count > 2)
                {
                    index = 1;
                }
                else if (achievement.GetLocalCollectedUI(bOtherUserData) >= 0)
                {
                    index = cupIconColorSets.Count - 1;
                }

                CupIcon.sprite = cupIconColorSets[index].icon;
                CupIcon.color = cupIconColorSets[index].color;

                if (instantiateFxes && cupIconColorSets[index].particleSystemPrefab != null)
                {
                    ps = Instantiate(cupIconColorSets[index].particleSystemPrefab, this.CupIconParent);
                    ps.gameObject.SetActive(false);
                }
            }
        }

        StatusBar.gameObject.SetActive(!isCompleted);

        if (!isCompleted)
        {
            tfRewardAmount.text = achievement.GetThisLevelRewardAmountUI(bOtherUserData).ToString();

            // Text and bar are drawn at half opacity until the first step is made. Example: step 0
            // gives 0.5, step 1 gives 1.
            float alpha = achievement.GetLocalStepUI() <= 0 ? 0.5f : 1f;

            Color theColor = StatusText.color;
            theColor.a = alpha;
            StatusText.color = theColor;

            // The bar images are found by the child names "barBg" and "bar", so renaming those
            // children breaks this lookup.
            Image bg = StatusBar.transform.Find("barBg").GetComponent<Image>();
            theColor = bg.color;
            theColor.a = alpha;
            bg.color = theColor;

            bg = StatusBar.transform.Find("bar").GetComponent<Image>();
            theColor = bg.color;
            theColor.a = alpha;
            bg.color = theColor;

            if (achievement.GetThisLevelRewardIsHardCurrencyUI(bOtherUserData))
            {
                RewardIcon.sprite = hardCurrencyIcon;
                // The width is set on the icon's parent LayoutElement: 55 for the hard-currency
                // sprite, 30 for the soft one.
                RewardIcon.transform.parent.GetComponent<LayoutElement>().preferredWidth = 55;
            }
            else
            {
                RewardIcon.sprite = softCurrencyIcon;
                RewardIcon.transform.parent.GetComponent<LayoutElement>().preferredWidth = 30;
            }

            if (achievement.GetIsCollectable(bOtherUserData))
            {                
                if (myAnimator != null)
                {
                    myAnimator.Play("CollectState");
                    myAnimator.Update(0f);
                }
            }
            else
            {
                if (myAnimator != null)
                {
                    myAnimator.Play("ShowReward");
                    myAnimator.Update(0f);
                }
            }
        }
        else
        {
            StatusText.text = string.Empty;
        }

        // Without a restart, the clip is sampled at the 10-second mark, so the cup is posed at
        // that frame without playing. Toggling enabled off and on restarts it instead.
        if (!animationAtStart)
        {
            cupAnimation["UIAchievementItem@CupAnim"].time = 10f;
            cupAnimation.Sample();
        }
        else
        {
            cupAnimation.enabled = false;
            cupAnimation.enabled = true;
        }

        // Every refresh hides the loading indicator, which ends the loading state started by a
        // collect tap or the reward event.
        if(collectButton != null)
            collectButton.enabled = !bOtherUserData;
        if(collectLoading != null)
            collectLoading.SetActive(false);
    }

    /// <summary>
    /// Keeps the button disabled and the loading object shown, but hides the spinner image that the
    /// tap turned on. A coroutine cannot start on an inactive object, so the handler stops there,
    /// and the next Refresh restores the button.
    /// </summary>
    public void Achievement_OnRewardCollected(object sender, Achievement.OnRewardCollectedEventArgs e)
    {
        if (collectButton != null)
        {
            collectButton.enabled = false;
        }

        if (collectLoading != null)
        {
            collectLoading.SetActive(true);
            if (loadingImage != null)
            {
                loadingImage.SetActive(false);
            }
        }

        if (!gameObject.activeInHierarchy)
            return;

        if (collectCoroutine != null)
            StopCoroutine(collectCoroutine);

        collectCoroutine = StartCoroutine(CollectCoroutine(e));
    }

    /// <summary>
    /// Steps: spawn coin or cash feedback, wait 0.5 s of UI time, animate the icon group, wait 0.5
    /// s, refresh with effects and restart the cup animation, play particles for 1 s, then destroy
    /// them. Hard currency spawns at most 6 cash items (amount 3 gives 3, amount 20 gives 6). Soft
    /// currency always spawns 6 coins.
    /// </summary>
    private IEnumerator CollectCoroutine(Achievement.OnRewardCollectedEventArgs e)
    {
        float duration = 0.5f;
        float t = duration;
    
        if (e.isHardCurrency)
        {
            UICoinsFeedback.Instance.SpawnCash(Mathf.Min(e.amount, 6), RewardIcon.transform.position);
        }
        else
        {
            UICoinsFeedback.Instance.SpawnCoins(6, RewardIcon.transform.position);
        }

        while (t > 0f)
        {
            yield return null;
            // Counts down with the UI time source's delta, so the pauses follow that clock.
            t -= UIManager.Instance.UITimeSource.DeltaTime;
        }

        if (IconGroup != null)
        {
            // Receives the newly collected level, while Refresh passes collected plus one, so the
            // group animates toward the tier just earned.
            IconGroup.StartAnimation(achievement.GetMaxLevel() - 1, achievement.GetLocalCollectedUI(bOtherUserData));
        }

        duration = 0.5f;
        t = duration;

        while (t > 0f)
        {
            yield return null;
            t -= UIManager.Instance.UITimeSource.DeltaTime;
        }

        // Both flags set: the particle instance for the new tier is created and the cup animation
        // restarts.
        Refresh(true, true);
        GameAudioManager.Instance.PlaySound("menu_achievement_cup");

        GameUtils.Reset(cupAnimation);
        cupAnimation.Play();

        if (ps != null)
        {
            ps.gameObject.SetActive(true);
            ps.transform.localPosition = Vector3.zero;
            // The scale is set on the instance placed under CupIconParent, at its local origin.
            ps.transform.localScale = new Vector3(18f, 18f, 18f);
            ps.Play();
            
            yield return new WaitForSeconds(1f);

            // ps is shared state and may already have been destroyed and cleared during the
            // one-second wait.
            if (ps != null)
            {
                GameUtils.DestroyChildrenRecursive(ps.transform);
                Destroy(ps.gameObject);
                ps = null;
            }
        }

        collectCoroutine = null;
    }

    /// <summary>
    /// Unsubscribing from the previous achievement first keeps a reused item from reacting to that
    /// achievement's collect events. Any running collect sequence is stopped before the plain
    /// refresh.
    /// </summary>
    public void Setup(Achievement pAchi, bool bOtherUserData, bool bShowingMyData)
    {
        if(achievement != null)
            achievement.OnRewardCollected -= new EventHandler<Achievement.OnRewardCollectedEventArgs>(Achievement_OnRewardCollected);

        achievement = pAchi; 
        achievement.OnRewardCollected += new EventHandler<Achievement.OnRewardCollectedEventArgs>(Achievement_OnRewardCollected);
        this.bOtherUserData = bOtherUserData;

        btCheat.SetActive(false);

        if (collectCoroutine != null)
            StopCoroutine(collectCoroutine);

        Refresh();
    }

    /// <summary>
    /// Drops the subscription so the achievement no longer holds this item through its event.
    /// </summary>
    public void Empty()
    {
        if (achievement != null)
            achievement.OnRewardCollected -= new EventHandler<Achievement.OnRewardCollectedEventArgs>(Achievement_OnRewardCollected);

        achievement = null;
    }

    public void Signal_OnCheatClicked()
    {
        // Advances the achievement by the steps left this level. Example: objective 10 with
        // LocalStep 7 adds 3.
        AchievementsManager.Instance.AchievementUpdate(achievement.ID, achievement.GetObjectiveForThisLevel() - achievement.LocalStep);
    }

    /// <summary>
    /// Acts only when the achievement is collectable for the viewer's own data. The button locks
    /// and the spinner shows until the OnRewardCollected handler and the next Refresh clear them.
    /// </summary>
    public void Signal_OnCollectRelease()
    {
        if (achievement != null)
        {
            if (achievement.GetIsCollectable())
            {
                if (collectButton != null)
                {
                    collectButton.enabled = false;
                }

                if (collectLoading != null)
                {
                    collectLoading.SetActive(true);
                    if (loadingImage != null)
                    {
                        loadingImage.SetActive(true);
                    }
                }

                GameAudioManager.Instance.PlaySound("menu_button_collect");
                achievement.ManageCollect();
            }
        }        
    }
}
