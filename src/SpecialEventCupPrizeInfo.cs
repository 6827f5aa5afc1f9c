/*
 * Fills a special-event prize panel from a reward list: an optional cup, a wins label, a coin
 * amount with one of several coin images, an extra-item amount and a row of card tokens. Setup
 * stores the data object and flags, then SetupCards counts the card rewards, shows the token
 * layout whose size matches, styles each card by reward type and calls SetupCoins. Random-card
 * rewards get an endless coroutine that cross-fades two glow colors. animatedCardsList and the
 * animating flag let StopCoroutines and RestartAnimations halt and replay those loops, and OnClose
 * tears down the card elements of visible layouts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DALTETEC.Math;

public class SpecialEventCupPrizeInfo : MonoBehaviour
{
    public RectTransform cupContainer;
    public LocalizedText winsCountText;
    public Text coinsAmount;
    public Text extraItemAmount;
    public RectTransform plusCoinsContainer;
    public RectTransform plusCupContainer;
    public RectTransform plusItemContainer;

    public Image [] coinVariation;

    /// <summary>
    /// One layout of card slots, with the parent that is shown or hidden as a whole; SetupCards
    /// matches a layout to the rewards by the size of tokens.
    /// </summary>
    [System.Serializable]
    public struct TokenCombination
    {
        [SerializeField]
        public List<UICardContainerElements> tokens;
        public RectTransform parent;
    }

    public TokenCombination[] tokensCombinations;

    public Sprite randomCardSprite;
    public Sprite normalCardSprite;

    /// <summary>
    /// Random-card slots of the last layout shown by SetupCards, kept so RestartAnimations can
    /// start their glow loops again.
    /// </summary>
    List<UICardContainerElements> animatedCardsList;

    protected SpecialEventDataSO so;

    /// <summary>
    /// Cup made by the last SetupCup call, kept so the next Setup can destroy it first.
    /// </summary>
    private GameObject instantiatedUICup;

    private float waitBeforeChangeColor = .1f;
    /// <summary>
    /// Seconds each cross-fade lasts; the light starts at 35% of it, about 0.47 s.
    /// </summary>
    private float timeForFade = 1.35f;
    
    private bool showCoinsCount;

    /// <summary>
    /// Set by any glow coroutine and cleared only by StopCoroutines, so RestartAnimations cannot
    /// start a second loop on top of running ones.
    /// </summary>
    private bool animating = false;

    public void Setup (List<SpecialEventReward> rewards, CupSprite cupPrefab, RectTransform logo, int cupType, int winsCount, SpecialEventDataSO so, bool showCup, bool showWinCount = true, bool showCoinsCount = false)
    {
        // Destroying the previous cup keeps repeated Setup calls from stacking cups in
        // cupContainer.
        if (instantiatedUICup)
        {
            Destroy(instantiatedUICup);
        }

        this.so  = so;
        this.showCoinsCount = showCoinsCount;

        SetupCards(rewards);

        if (showCup) 
        {
            plusCupContainer.gameObject.SetActive(true);
            // ReferenceEquals tests only for an unassigned field, because it bypasses Unity's
            // overloaded null check.
            if (!object.ReferenceEquals(null, cupContainer)) 
            {
                cupContainer.gameObject.SetActive(true);
                SetupCup(cupPrefab, logo, cupType);
            }
        } 
        else if (cupContainer != null && plusCupContainer != null) 
        {
            cupContainer.gameObject.SetActive(false);
            plusCupContainer.gameObject.SetActive(false);
        }
        winsCountText.transform.parent.gameObject.SetActive(showWinCount);
        // The value passed is winsCount + 1, e.g. winsCount 2 gives "3".
        winsCountText.SetLocalizationId("special_event_info_wins", "$", (winsCount + 1).ToString());
    }

    public void OnClose() 
    {
        // Only layouts active in the hierarchy have their card elements destroyed.
        foreach (TokenCombination tc in tokensCombinations)
        {
            if (tc.parent.gameObject.activeInHierarchy)
            {
                for(int i = 0; i < tc.tokens.Count; i++)
                {
                    UICardContainerElements uiCard = tc.tokens[i];
                    uiCard.DestroyElements();
                }
            }
        }
    }

    void OnDestroy()
    {
        StopCoroutines();
    }

    public void StopCoroutines()
    {
        StopAllCoroutines();
        animating = false;
    }

    public void RestartAnimations() 
    {
        // Does nothing before SetupCards has built the list or while loops are marked running;
        // otherwise starts one glow loop per stored card.
        if (animatedCardsList != null && !animating) {
            for(int i = 0; i < animatedCardsList.Count; i++)
            {
                StartCoroutine(AnimateRandomCardParticlesWithTwoGlows(animatedCardsList[i]));
            }
        }
    }


    public void SetupCards(List<SpecialEventReward> rewards) 
    {
        // Counts rewards that need a card slot, meaning every type but Coins and ExtraItem; the
        // count picks the layout.
        int specialCount = 0;

        // If several Coins or ExtraItem rewards appear, the last of each type is the one shown.
        SpecialEventReward coins = null;
        SpecialEventReward extraItem = null;

        if (plusItemContainer != null) {
            plusItemContainer.gameObject.SetActive(false);
        }

        foreach (SpecialEventReward reward in rewards)
        {
            if (reward.type == SpecialEventReward.Type.Coins || reward.type == SpecialEventReward.Type.ExtraItem)
            {
                if (reward.type == SpecialEventReward.Type.Coins) {
                    coins = reward;
                }
                else if (reward.type == SpecialEventReward.Type.ExtraItem) {
                    extraItem = reward;
                    if (plusItemContainer != null && extraItemAmount != null) {
                        plusItemContainer.gameObject.SetActive(true);
                        extraItemAmount.text = "+" + reward.quantity;
                    }
                }
            }
            else 
            {
                specialCount++;
            }
        }

        // Index is specialCount - 1 clamped to the array: with three layouts, 2 card rewards pick
        // index 1 and 5 pick index 2; 0 picks index 0, but then every layout is hidden below.
        TokenCombination correctTokens = tokensCombinations[Mathf.Max(0, Mathf.Min(tokensCombinations.Length - 1, specialCount - 1))];

        foreach (TokenCombination tc in tokensCombinations)
        {
            // Layouts are compared by slot count, so any layout with the same count as the chosen
            // one is shown and filled too.
            if (specialCount == 0 || tc.tokens.Count != correctTokens.tokens.Count)
            {
                tc.parent.gameObject.SetActive(false);
            }
            else
            {
                // Recreated for each shown layout, so after the loop it holds the random cards of
                // the last one only.
                animatedCardsList = new List<UICardContainerElements>();
                tc.parent.gameObject.SetActive(true);

                int rewardIndex = 0;
                // i advances only after a slot is filled while rewardIndex advances every pass, so
                // Coins and ExtraItem entries use no slot; for [Coins, Common, RandomCard] in a
                // two-slot layout, entry 0 is skipped, 1 fills slot 0 and 2 fills slot 1.
                for (int i = 0; i < tc.tokens.Count; rewardIndex++)
                {
                    if (rewards[rewardIndex].type == SpecialEventReward.Type.Coins || rewards[rewardIndex].type == SpecialEventReward.Type.ExtraItem) {
                        //Special rewards are not using cards to show
                        continue;
                    }
                    UICardContainerElements uiCard = tc.tokens[i];

                    if (rewards[rewardIndex].type == SpecialEventReward.Type.RandomCard)
                    {
                        StartCoroutine(AnimateRandomCardParticlesWithTwoGlows(uiCard));
                        animatedCardsList.Add(uiCard); 
                    }
                    else 
                    {
                        // Other cards get one glow, the plain icon, particles for all types but
                        // Common, and the cardColors entry at the type's numeric value, clamped to
                        // the last index.
                        uiCard.ActivateSecondGlow(false);
                        if (normalCardSprite != null)
                        {
                            uiCard.ChangeCardIconSprite(normalCardSprite);
                        }

                        uiCard.SetEmissionModuleEnable(rewards[rewardIndex].type != SpecialEventReward.Type.Common);
                        uiCard.SetEffectColor(UIBagCardSection.cardColors[Mathf.Min(UIBagCardSection.cardColors.Length - 1, (int) rewards[rewardIndex].type)]);

                        // Vip cards also get the automatic light animation in color index 2,
                        // clamped, at 0.6 alpha.
                        if (rewards[rewardIndex].type == SpecialEventReward.Type.Vip) {
                            uiCard.AddAnimation();
                            Color c = UIBagCardSection.cardColors [Mathf.Min(UIBagCardSection.cardColors.Length - 1, 2)];
                            uiCard.SetLightColor(new Color(c.r, c.g, c.b, 0.6f));
                            uiCard.StartAutoLightAnimation();
                        }
                    }
                    i = i + 1;
                }
            }
            // Runs once per layout inside the loop; each run applies the same coin state.
            SetupCoins(coins);
            SetupExtraItem(extraItem);
        }
    }

    public void SetupCoins(SpecialEventReward coinReward)
    {
        // No reward or a quantity of zero or less hides the coin images' parent and the plus sign.
        if (coinReward == null || coinReward.quantity <= 0)
        {
            coinVariation[0].transform.parent.gameObject.SetActive(false);
            plusCoinsContainer.gameObject.SetActive(false);
            return;
        }
        coinVariation[0].transform.parent.gameObject.SetActive(true);
        plusCoinsContainer.gameObject.SetActive(true);

        int index;
        coinsAmount.text = DALTETEC.Core.StringUtils.FormatGroupSeparator(coinReward.quantity);

        if (showCoinsCount) {
            coinsAmount.text += " " + LocalizationManager.Instance.GetLocaleString("shop_bt_coins");
        }


        // 49000 or more shows image 2, 19000 to 48999 image 1, less image 0; e.g. 25000 leaves
        // only image 1 active.
        if (coinReward.quantity >= 49000) 
        {
            index = 2;
        }
        else if (coinReward.quantity >= 19000) 
        {
            index = 1;
        }
        else 
        {
            index = 0;
        }

        for (int i = 0; i < coinVariation.Length; i++)
        {
            coinVariation[i].gameObject.SetActive(i == index);
        }


    }

    void SetupExtraItem(SpecialEventReward extraItem) {}

    public void SetupCup(CupSprite cupPrefab, RectTransform logo, int cupType)
    {
        CupSprite cup = Instantiate(cupPrefab, cupContainer, false);
        cup.Setup(cupType, logo);
        instantiatedUICup = cup.gameObject;
    }

    /// <summary>
    /// Endless loop for one random card: premium fades out while vip fades in over timeForFade, a
    /// short pause, then the reverse, until the coroutines are stopped.
    /// </summary>
    IEnumerator AnimateRandomCardParticlesWithTwoGlows(UICardContainerElements cardElements)
    {   
        animating = true;
        // Premium and vip are cardColors entries 1 and 2, each clamped to the last index.
        Color premium = UIBagCardSection.cardColors[Mathf.Min(UIBagCardSection.cardColors.Length - 1, 1)];
        Color vip = UIBagCardSection.cardColors[Mathf.Min(UIBagCardSection.cardColors.Length - 1, 2)];

        cardElements.ChangeCardIconSprite(randomCardSprite);
        cardElements.ActivateSecondGlow(true);
        cardElements.SetEmissionModuleEnable(true);

        float alphaTransitionValue = 0;
        float premiumStartAlpha = premium.a;
        float vipStartAlpha = vip.a;

        cardElements.SetTwoEffectColor(new Color(vip.r, vip.g, vip.b, alphaTransitionValue), premium);

        while (true) 
        {
            float time = 0;
            bool animStarted = false;
            // Called with elapsed time, start alpha, change to the target alpha and fade length:
            // premium goes from its own alpha to 0, vip from 0 to its own alpha.
            while(time <= timeForFade) 
            {
                //vip first, then premium
                float value = DALTETECEasing.EaseOutCubic(time, premiumStartAlpha, (-premiumStartAlpha + alphaTransitionValue), timeForFade);
                Color currentPremiumColor = new Color(premium.r, premium.g, premium.b, value);
                value = DALTETECEasing.EaseOutCubic(time, alphaTransitionValue, (vipStartAlpha - alphaTransitionValue), timeForFade);
                Color currentVipColor = new Color(vip.r, vip.g, vip.b, value);
                cardElements.SetTwoEffectColor(currentVipColor, currentPremiumColor);

                // At 35% of the fade the light is tinted vip at 0.6 alpha and started; animStarted
                // allows this once per half.
                if (time/timeForFade >= 0.35 && !animStarted) 
                {
                    //activate animators
                    cardElements.SetLightColor(new Color(vip.r, vip.g, vip.b, 0.6f));
                    cardElements.StartLightAnimation();
                    animStarted = true;
                }

                time += Time.deltaTime;
                yield return null;
            }

            // The loop can end a frame short of the target, so the exact end colors are set here.
            cardElements.SetTwoEffectColor(vip, new Color(premium.r, premium.g, premium.b, alphaTransitionValue));

            time = 0;
            while(time <= waitBeforeChangeColor)
            {
                time += Time.deltaTime;
                yield return null;
            }

            animStarted = false;
            time = 0;
            while(time <= timeForFade) 
            {
                
                //premium first, then vip
                float value = DALTETECEasing.EaseOutCubic(time, alphaTransitionValue, (premiumStartAlpha - alphaTransitionValue), timeForFade);
                Color currentPremiumColor = new Color(premium.r, premium.g, premium.b, value);
                value = DALTETECEasing.EaseOutCubic(time, vipStartAlpha, (-vipStartAlpha + alphaTransitionValue), timeForFade);
                Color currentVipColor = new Color(vip.r, vip.g, vip.b, value);
                cardElements.SetTwoEffectColor(currentVipColor, currentPremiumColor);

                if (time/timeForFade >= 0.35 && !animStarted) 
                {
                    //activate animators
                    cardElements.SetLightColor(new Color(premium.r, premium.g, premium.b, 0.6f));
                    cardElements.StartLightAnimation();

                    animStarted = true;
                }
                time += Time.deltaTime;
                yield return null;
            }

            // Restores the starting colors so each outer pass begins alike.
            cardElements.SetTwoEffectColor(new Color(vip.r, vip.g, vip.b, alphaTransitionValue), premium);

            time = 0;
            while(time <= waitBeforeChangeColor)
            {
                time += Time.deltaTime;
                yield return null;
            }
        }
    }


}
