/*
 * Shows the rewards of one special-event progress step, with or without a cup. Setup stores
 * showCup, switches the matching content object on, makes the cup when one is due and then calls
 * SetupCards. showCup chooses both the token layouts and the coin images, so it must be set before
 * SetupCards and SetupCoins run. Card particle systems are gathered in particleReferences so
 * ToggleParticles can clear them and switch their emission together. Random-card rewards run a
 * looping two-color glow that ends when stopped or when its card leaves the hierarchy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DALTETEC.Math;

public class SpecialEventProgressPrizeUI : SpecialEventProgressUI
{
    public Image bg;

    public Image coins;
    public Image plus;
    public RectTransform content;

    public RectTransform cupContainer;
    public GameObject contentWithoutCupGO;
    public GameObject contentWithCupGO;

    /// <summary>
    /// One layout of card slots and its parent, chosen by slot count to match the number of card
    /// rewards.
    /// </summary>
    [System.Serializable]
    public struct TokenCombination
    {
        [SerializeField]
        public List<UICardContainerElements> tokens;
        public RectTransform parent;
    }

    /// <summary>
    /// Layouts and coin images used when a cup is shown; the WithoutCup arrays serve the other
    /// case.
    /// </summary>
    public TokenCombination[] tokensCombinations;

    public Image[] coinsVariations;

    public TokenCombination[] tokensCombinationsWithoutCup;

    public Image[] coinsVariationsWithoutCup;

    public GameObject extraItemContainerGO;

    public Image extraItemImg;

    public Text extraItemCount;

    public Sprite randomCardSprite;

    /// <summary>
    /// Both particle systems of each filled card; null until SetupCards first runs with a non-null
    /// list.
    /// </summary>
    protected List<ParticleSystem> particleReferences;

    private bool showCup;
    
    private float waitBeforeChangeColor = .1f;
    private float timeForFade = 1.35f;

    public void Setup (CupSprite cupPrefab, RectTransform logo, int cupType, List<SpecialEventReward> rewards, SpecialEventDataSO so, bool shouldReceiveCup) 
    {
        showCup = shouldReceiveCup;

        // With a cup, the with-cup content is switched on and the other off before the cup is
        // made; the else branch does the opposite and makes no cup.
        if (shouldReceiveCup)
        {
            if (!contentWithCupGO.activeInHierarchy)
            {
                contentWithCupGO.SetActive(true);
            }
            if (contentWithoutCupGO.activeInHierarchy)
            {
                    contentWithoutCupGO.SetActive(false);
            }
            SetupCup(cupPrefab, logo, cupType);

            SetupCards(rewards, so);
        }
        else
        {

            if (contentWithCupGO.activeInHierarchy)
            {
                contentWithCupGO.SetActive(false);
            }
            if (!contentWithoutCupGO.activeInHierarchy)
            {
                contentWithoutCupGO.SetActive(true);
            }
            SetupCards(rewards, so);
        }

    }
    
    public void ToggleParticles(bool value)
    {
        // Nothing to do before SetupCards has collected any particle systems.
        if (particleReferences == null || particleReferences.Count <= 0)
        {
            return;
        }

        for(int i = 0; i < particleReferences.Count; i++)
        {
            // Clear drops particles already alive, so the new emission state shows at once.
            particleReferences[i].Clear();
            var em = particleReferences[i].emission;
            em.enabled = value;
        }
    }

    void OnDestroy()
    {
        KillCoroutines();
    }

    public void KillCoroutines()
    {
        StopAllCoroutines();
    }

    void SetupCards(List<SpecialEventReward> rewards, SpecialEventDataSO so)
    {
        // A null list returns before particleReferences is reset, so earlier references remain.
        if (object.ReferenceEquals(null, rewards))
        {
            return;
        }
        particleReferences = new List<ParticleSystem>();

        int specialCount = 0;

        SpecialEventReward coins = null;
        SpecialEventReward extraItem = null;

        // Card rewards are counted, while the last Coins and the last ExtraItem reward are kept
        // for their own displays.
        foreach (SpecialEventReward reward in rewards)
        {
            if (reward.type == SpecialEventReward.Type.Coins || reward.type == SpecialEventReward.Type.ExtraItem)
            {
                if (reward.type == SpecialEventReward.Type.Coins) {
                    coins = reward;
                }
                else if (reward.type == SpecialEventReward.Type.ExtraItem) {
                    extraItem = reward;
                }
            }
            else
            {
                specialCount++;
            }
        }

        TokenCombination[] tokens = showCup ? tokensCombinations : tokensCombinationsWithoutCup;
        // specialCount - 1 clamped to the array; e.g. 2 card rewards pick index 1, and more
        // rewards than layouts pick the last.
        TokenCombination correctTokens = tokens[Mathf.Max(0, Mathf.Min(tokens.Length - 1, specialCount - 1))];

        foreach (TokenCombination tc in tokens)
        {
            // Cards of non-matching layouts are switched off one by one while their parent is left
            // as it is; with no card rewards every layout is cleared this way.
            if (specialCount == 0 || tc.tokens.Count != correctTokens.tokens.Count)
            {
                foreach (UICardContainerElements card in tc.tokens)
                {
                    if (card.gameObject.activeSelf)
                    {
                        card.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                tc.parent.gameObject.SetActive(true);
                int rewardIndex = 0;
                // i counts filled slots and rewardIndex walks the rewards, so Coins and ExtraItem
                // advance only rewardIndex; [Vip, Coins, RandomCard] in a two-slot layout puts Vip
                // in slot 0 and RandomCard in slot 1.
                for (int i = 0; i < tc.tokens.Count; rewardIndex++)
                {
                    if (rewards[rewardIndex].type == SpecialEventReward.Type.Coins || rewards[rewardIndex].type == SpecialEventReward.Type.ExtraItem) {
                        continue;
                    }
                    UICardContainerElements uiCard = tc.tokens[i];
                    
                    // Both systems are stored even for cards without emission, so ToggleParticles
                    // reaches every filled card.
                    particleReferences.Add(uiCard.GetFirstParticleSystem());
                    particleReferences.Add(uiCard.GetSecondParticleSystem());

                    if (rewards[rewardIndex].type == SpecialEventReward.Type.RandomCard)
                    {
                        // The glow loop starts only for a card active in the hierarchy; an
                        // inactive card keeps its previous look.
                        if (uiCard.gameObject.activeInHierarchy)
                        {
                            StartCoroutine(AnimateRandomCardParticlesWithTwoGlows(uiCard));
                        }
                    }
                    else 
                    {
                        // Other cards get one glow, no light animation, particles for all types
                        // but Common, and the cardColors entry at the type's numeric value,
                        // clamped to the last index.
                        uiCard.ActivateSecondGlow(false);
                        uiCard.StopLightAnimation();
                        uiCard.SetEmissionModuleEnable(rewards[rewardIndex].type != SpecialEventReward.Type.Common);
                        uiCard.SetEffectColor(UIBagCardSection.cardColors[Mathf.Min(UIBagCardSection.cardColors.Length - 1, (int) rewards[rewardIndex].type)]);

                        // Vip cards add the automatic light animation in color index 2, clamped,
                        // at 0.6 alpha.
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
            // Runs once per layout inside the loop; each call applies the same coin and extra-item
            // state.
            SetupCoins(coins);
            SetupExtraItem(extraItem);
        }
    }

    private void SetupCoins(SpecialEventReward coinReward)
    {
        Image[] coinsImages = showCup ? coinsVariations : coinsVariationsWithoutCup;
        // No reward or a quantity of zero or less hides the parent of the first coin image and
        // returns.
        if (coinReward == null || coinReward.quantity <= 0)
        {
            coinsImages[0].transform.parent.gameObject.SetActive(false);
            return;
        }
        coinsImages[0].transform.parent.gameObject.SetActive(true);

        int index;

        // 49000 or more uses image 2, 19000 up to that image 1, below that image 0; e.g. 50000
        // leaves only image 2 active.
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

        for (int i = 0; i < coinsImages.Length; i++)
        {
            coinsImages[i].gameObject.SetActive(i == index);
        }



    }

    private void SetupExtraItem(SpecialEventReward extraItem) {
        // No extra item hides the container; otherwise it shows "+" and the quantity, e.g. 3 gives
        // "+3".
        if (object.ReferenceEquals(null, extraItem)) {
            if (extraItemContainerGO.activeInHierarchy) {
                extraItemContainerGO.SetActive(false);
            }
            return;
        }
        if (!extraItemContainerGO.activeInHierarchy) {
            extraItemContainerGO.SetActive(true);
        }

        extraItemCount.text = "+" + extraItem.quantity;
    }

    private void SetupCup(CupSprite cupPrefab, RectTransform logo, int cupType)
    {
        CupSprite cup = Instantiate(cupPrefab, cupContainer, false);
        cup.Setup(cupType, logo);
    }

    /// <summary>
    /// Two-phase loop for one random card: premium fades out as vip fades in over timeForFade, a
    /// pause of waitBeforeChangeColor, then the reverse, repeating until stopped.
    /// </summary>
    IEnumerator AnimateRandomCardParticlesWithTwoGlows(UICardContainerElements cardElements)
    {   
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

                if (time/timeForFade >= 0.35 && !animStarted) 
                {
                    // At the 35% point the coroutine ends if the card has left the hierarchy,
                    // leaving the glow colors at their last values.
                    if (!cardElements.gameObject.activeInHierarchy)
                    {
                        yield break;
                    }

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

            // Lets the second half start the light once more, now in the premium color.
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
                    if (!cardElements.gameObject.activeInHierarchy)
                    {
                        yield break;
                    }

                    //activate animators
                    cardElements.SetLightColor(new Color(premium.r, premium.g, premium.b, 0.6f));
                    cardElements.StartLightAnimation();
                    animStarted = true;
                }
                time += Time.deltaTime;
                yield return null;
            }

            // Back to the starting colors for the next cycle.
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
