/*
 * Shop tile for a ball deal. SetupDeal fills in the name, price, currency and icons, and the
 * experience bar from the ball's quantity against what the next level needs. UpdateDeal redraws
 * from the previous quantity and then runs AddExp, which counts up one unit per 0.42-second step
 * while filling the bar. UpdateBuyableGfx shows the sold-out overlay and disables input when the
 * deal can't be bought or the ball is at max level.
 */
using UnityEngine;
using UnityEngine.UI;
using GameDTO;
using System.Collections;

public class UIShopBallItem : MonoBehaviour
{
	[SerializeField]
    private Text tfProductName;
	[SerializeField]
    private Text tfProductPrice;
	[SerializeField]
	private Image productCurrencyIcon;
	[SerializeField]
	private Image ballBackgroundIcon;
	[SerializeField]
	private Image ballIcon;
	[SerializeField]
	private Image barExpIcon;
	[SerializeField]
	private Text tfBallExp;
	[SerializeField]
	private RectTransform soldOutPanel;

	[SerializeField]
	private Text tfSoldOut = null;

	public ParticleSystem starParticle;
	public Sprite[] ballBGs;

	private int dealIdx;
	private BallObj ball;

	/// <summary>
	/// updateBuyableGfx is set by UpdateDeal and tells AddExp to apply the sold-out overlay once
	/// the count-up finishes.
	/// </summary>
	private bool buyable, updateBuyableGfx;

	public void SetupDeal(int dealIdx, ProductData purchase, bool buyable, int price, string currency, bool usePrevValue = false, bool updateBuyableGfx = true)
    {
		StopAllCoroutines();

		this.dealIdx = dealIdx;
		this.buyable = buyable;
		// purchase.id must parse as an integer ball id; int.Parse throws otherwise.
		ball = Manager<BallsManager>.Get().GetBall(int.Parse(purchase.id));

		tfProductName.text = ball.BallData.BallName;
		tfProductPrice.text = DALTETEC.Core.StringUtils.FormatGroupSeparator(price);

		UIData dataRef = Manager<UIData>.Get();

		BallsManager.UIBallCategoryData category = Manager<UIData>.Get().GetBallCategoryData(ball.BallData.category);

		// Only "coins" gets the soft-currency icon; anything else shows hard currency.
		if (currency == "coins") 
		{
			productCurrencyIcon.sprite = dataRef.softCurrencyBaseIcon;
		}
		else 
		{
			productCurrencyIcon.sprite = dataRef.hardCurrencyBaseIcon;
		}

		// ballBGs is indexed by the category's enum value, so it needs an entry for every
		// category.
		ballBackgroundIcon.sprite = ballBGs[(int)ball.BallData.category];
		ballIcon.sprite = ball.GetBallIconForUi();
        
		int levelUpExp = ball.getQuantity(usePrevValue);

		int requiredQuantity = ball.getQuantityForTheNextLevel(ball.Level == 0 ? 1 : 0);
		// At max level the localized max label is shown. Otherwise the text reads count/required
		// with a negative count shown as 0, for example "7/10".
		tfBallExp.text = ball.Level == ball.BallData.MaxLevel ? LocalizationManager.Instance.GetLocaleString("stats_max") : Mathf.Clamp(levelUpExp, 0, int.MaxValue).ToString() + "/" + requiredQuantity;
		barExpIcon.color = category.barsColor;

		// The bar's x scale is the filled fraction: 7/10 gives 0.7, and 15/10 is clamped to 1.
		barExpIcon.transform.localScale = new Vector3(Mathf.Clamp((float)levelUpExp / requiredQuantity, 0, 1), 1, 1);

		if (levelUpExp >= requiredQuantity)
		{
			Color barReadyToLevelUpColor = new Color32(106, 232, 96, 255);
			barExpIcon.color = barReadyToLevelUpColor;
		}

		// Stars appear only for non-common balls while the sold-out panel is not shown.
		starParticle.gameObject.SetActive((ball.BallData.category != BallJsonData.BallCategory.common) && !soldOutPanel.gameObject.activeInHierarchy);

		if (updateBuyableGfx)
			UpdateBuyableGfx(this.buyable);
    }


	public bool IsSameObj(BallObj newObj)
	{
		return newObj == ball;
	}

	/// <summary>
	/// Redraws with the previous quantity and the old buyable value, leaving the overlay alone, so
	/// the tile shows the state before the gain. If the deal just stopped being buyable, the
	/// overlay is applied after AddExp finishes.
	/// </summary>
	public void UpdateDeal(int dealIdx, ProductData purchase, bool buyable, int price, string currency)
	{
		if (this.buyable && !buyable)
			updateBuyableGfx = true;
		SetupDeal(dealIdx, purchase, this.buyable, price, currency, true, false);
		this.buyable = buyable;

		StartCoroutine(AddExp(ball, ball.Quantity - ball.PrevQuantity, true));
	}


	public void Idle()
	{
		Animator animator = null;
		if ((animator = GetComponent<Animator>()) != null)
			animator.Play("UIShopBallItemIdle");
	}

	public void AnimateEntrance()
	{
		CanvasGroup cG;
		if ((cG = GetComponent<CanvasGroup>()) != null)
		{
            cG.interactable = true;
            cG.blocksRaycasts = true;
		}

		Animator animator = null;
		if ((animator = GetComponent<Animator>()) != null)
			animator.Play("ShopBallItemAppear");

	}
    
    public void Signal_OnBuyRelease()
    {
		GameAudioManager.Instance.PlaySound("click");
        UIRoot.Instance.ShowShopBallsDescriptionPanel(dealIdx);
    }

	/// <summary>
	/// Each unit takes one 0.42-second step. From 7/10 with amount 3, that is three steps (about
	/// 1.26 s) showing 8/10, 9/10 and then 10/10. An amount of 0 or less skips the loop.
	/// </summary>
	private IEnumerator AddExp(BallObj obj, int amount, bool usePrevExp = false)
	{
		if (obj.Level != obj.BallData.MaxLevel)
		{
			Color barReadyToLevelUpColor = new Color32(106, 232, 96, 255);

			float duration = 0.42f;
			float t = duration;
			int quantity = obj.getQuantity(usePrevExp);
			int totalQuantity = obj.getQuantityForTheNextLevel(0);
			int currentQ = quantity;

			tfBallExp.color = Color.white;

			if (currentQ >= totalQuantity)
			{
				barExpIcon.color = barReadyToLevelUpColor;
			}

			while (currentQ < quantity + amount && t > 0 && currentQ + amount > 0)
			{
				// t equals duration only at the start of each step. That is when the text
				// animation restarts, plus the bar animation if this step reaches the required
				// total.
				if (t == duration)
				{
					GameUtils.Reset(tfBallExp.transform.parent.GetComponent<Animation>());
					tfBallExp.transform.parent.GetComponent<Animation>().Stop();
					tfBallExp.transform.parent.GetComponent<Animation>().Play();

					if (currentQ + 1 >= totalQuantity)
					{
						GameUtils.Reset(barExpIcon.transform.parent.GetComponent<Animation>());
						barExpIcon.transform.parent.GetComponent<Animation>().Stop();
						barExpIcon.transform.parent.GetComponent<Animation>().Play();
					}
				}


				t -= TimeManager.deltaTime;

				if (t > 0.2f)
				{
					// The factor goes from 0 at t=0.42 to 1 at t=0.30, and Lerp clamps it beyond
					// that. The bar therefore grows by one unit during the first 0.12 s of each
					// step.
					float newQuantity = Mathf.Lerp((float)currentQ / totalQuantity, (float)(currentQ + 1) / totalQuantity, 1 - (t - 0.30f) / (duration - 0.30f));
					barExpIcon.transform.localScale = new Vector3(Mathf.Clamp01(newQuantity), 1, 1);
				}

				// The number changes only once the text animation is 12% through.
				if (tfBallExp.transform.parent.GetComponent<Animation>()["token_increase_exp_text"].normalizedTime >= 0.12f)
				{ 
					if (currentQ + 1 >= totalQuantity)
					{
						barExpIcon.color = barReadyToLevelUpColor;
					}

					tfBallExp.text = (currentQ + 1).ToString() + "/" + totalQuantity;
				}
				// When the step's time runs out, the count advances and the timer resets for the
				// next unit.
				if (t < 0)
				{
					currentQ++;
					t = duration;
				}

				yield return null;
			}
		}
		else
		{
			barExpIcon.transform.localScale = new Vector3(1, 1, 1);
			Color barReadyToLevelUpColor = new Color32(106, 232, 96, 255);
			barExpIcon.color = barReadyToLevelUpColor;
		}

		// Applies the overlay deferred by UpdateDeal, once only.
		if (updateBuyableGfx) {
			updateBuyableGfx = false;
			UpdateBuyableGfx(buyable);
		}
	}


	private void UpdateBuyableGfx(bool buyable)
	{
		// A ball at max level shows a full green bar and is treated as not buyable, whatever the
		// caller passed.
		if (ball.getCurrentLevel() == ball.BallData.MaxLevel) {
			barExpIcon.transform.localScale = new Vector3(1, 1, 1);
			Color barReadyToLevelUpColor = new Color32(106, 232, 96, 255);
			barExpIcon.color = barReadyToLevelUpColor;
			buyable = false;
		}
		
		if (buyable) {
			soldOutPanel.gameObject.SetActive(false);
		}
		else {
			soldOutPanel.gameObject.SetActive(true);
			tfSoldOut.text = LocalizationManager.Instance.GetLocaleString("sold_out");
			starParticle.gameObject.SetActive(false);
			CanvasGroup cG;
			// Input is blocked while sold out. AnimateEntrance turns it back on.
			if ((cG = GetComponent<CanvasGroup>()) != null) {
				cG.interactable = false;
				cG.blocksRaycasts = false;
			}
		}
	}
}
