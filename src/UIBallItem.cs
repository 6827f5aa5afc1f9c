/*
 * Drives one ball card in the menus. Setup binds a BallObj and its category styling, and
 * SetupStatus redraws the level, experience bar, three five-tick stat rows, lock state and
 * equipped state from the ball's numbers. Experience gains are played one unit at a time by the
 * AddExp coroutine. The upgrade button hands the upgrade to BallsManager and starts UpgradingBall,
 * which drains and refills the bar and swaps the level text. The upgradingBall, addingExp and
 * hasUpdated flags are shared by these coroutines and the button handlers, so equipping and new
 * exp animations wait for a running one. Setup must run before SetupStatus, since it caches the
 * stat labels and category data.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Soccer;
public class UIBallItem : MonoBehaviour
{
	[SerializeField] public CanvasGroup upgradeGO;
	/// <summary>
	/// Model shown by this card; set by Setup and read by every redraw, handler and coroutine.
	/// </summary>
	[HideInInspector] public BallObj ballObj;

	public ParticleSystem upgradeFX;
	public Animation levelAnim;
	public Image icoImage;
	public Image titleBG;
	public Image expCircle;
	public Image expBar;
	public Image currencyIcon;
	public Text tfLevel;
	public Text tfName;
	public Text tfExp;
	public Text tfUpgradeButtonLabel;
	public Text tfUpgradeButtonCost;
	public Text tfUnlockLabel;
	public Text tfEquippedLabel;
	public Text tfDebugId;
	public Transform ballStat1;
	public Transform ballStat2;
	public Transform ballStat3;
	public Image statsBG;
	public Transform efcPerkStartPos;
	/// <summary>
	/// In the shop the cost icon is shifted down, and upgrade presses are accepted even while a
	/// front popup is open.
	/// </summary>
	public bool IsInShop;
	/// <summary>
	/// Token cards ignore upgrade presses while the shop scroller page is active.
	/// </summary>
	public bool IsToken;

	/// <summary>
	/// Cleared when an upgrade press is accepted, so repeated taps are ignored; set again by
	/// SetupStatus and at the end of UpgradingBall.
	/// </summary>
	private bool canUpgradeButton = true;
	public CanvasGroup barLightFX;
	public CanvasGroup upgradeButton;
	public CanvasGroup LockedObj;
	public CanvasGroup EquippedObj;
	public CanvasGroup upgradeArrow;

	public Image background;
	public Image iconBackground;
	public Image titleGradient;
	public Image[] backgroundAdded;

	/// <summary>
	/// Cached from the stat rows on the first Setup; SetupStatus writes to them, so calling it
	/// before Setup would dereference null.
	/// </summary>
	Text tfStat1Label;
	Text tfStat2Label;
	Text tfStat3Label;

	#region Private Members

	/// <summary>
	/// Quantity the exp bar currently shows. SetupStatus sets it to the live quantity and AddExp
	/// advances it one unit per step, so AnimateExpFromCurrentToActual animates only the
	/// difference.
	/// </summary>
	int currentQ = 0;
	bool initialized = false;
	/// <summary>
	/// Busy flags: while either is set, equipping is refused and AnimateExpFromCurrentToActual
	/// defers its animation.
	/// </summary>
	bool upgradingBall = false;

	BallsManager.UIBallCategoryData ballCategoryData;
	/// <summary>
	/// False after a Setup that shows previous exp, until AddExp finishes or the upgrade UI is
	/// shown; equipping is refused while it is false.
	/// </summary>
	bool hasUpdated = false;
	bool addingExp = false;
	#endregion

	#region Public Methods

	public void Setup(BallObj _ballObj, bool usePrevExp = false, bool forceUnlocked = false)
	{
		ballObj = _ballObj;
		ballCategoryData = UIData.Get().GetBallCategoryData(ballObj.BallData.category);
		hasUpdated = !usePrevExp;

		// Each stat row holds five tick background images as the first children of
		// stat_tick_backgorund, and all of them take the category's tick color.
		Transform stat_tick_backgorund = ballStat1.Find("stat_tick_backgorund").transform;

		for (int i = 0; i < 5; i++) {
			Image bars = stat_tick_backgorund.GetChild(i).GetComponent<Image>();
			bars.color = ballCategoryData.skillBarItemColor;
		}
		stat_tick_backgorund = ballStat2.Find("stat_tick_backgorund").transform;
		for (int i = 0; i < 5; i++) {
			Image bars = stat_tick_backgorund.GetChild(i).GetComponent<Image>();
			bars.color = ballCategoryData.skillBarItemColor;
		}
		stat_tick_backgorund = ballStat3.Find("stat_tick_backgorund").transform;
		for (int i = 0; i < 5; i++) {
			Image bars = stat_tick_backgorund.GetChild(i).GetComponent<Image>();
			bars.color = ballCategoryData.skillBarItemColor;
		}

		// Label lookups run once per component; later Setup calls with another ball reuse them.
		if (!initialized) {
			tfStat1Label = ballStat1.Find("tfStatLabel").GetComponent<Text>();
			tfStat2Label = ballStat2.Find("tfStatLabel").GetComponent<Text>();
			tfStat3Label = ballStat3.Find("tfStatLabel").GetComponent<Text>();
			initialized = true;
		}

		// Clears leftover particles and level animation, since Setup can rebind this card while a
		// previous upgrade effect is still showing.
		upgradeFX.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		tfUpgradeButtonLabel.text = LocalizationManager.Instance.GetLocaleString("stat_upgrade");
		GameUtils.Reset(levelAnim);
		levelAnim.Stop();
		// A coroutine stopped midway would leave these flags set, so Setup clears them before
		// SetupStatus stops all coroutines.
		upgradingBall = false;
		addingExp = false;
		SetupStatus(usePrevExp, forceUnlocked);
	}

	public void SetupStatus(bool usePrevExp = false, bool forceUnlocked = false, bool forceShowAnim = false)
	{
		// Stops any running exp or upgrade animation so it cannot overwrite the redraw below.
		StopAllCoroutines();
		// currentQ always takes the live quantity, while quantity may be the previous one, so the
		// bar can be drawn at the old value and animated up later.
		currentQ = ballObj.getQuantity();
		this.canUpgradeButton = true;
		int quantity = ballObj.getQuantity(usePrevExp);
		int totalQuantity = ballObj.getQuantityForTheNextLevel();

		// A level-0 ball forced to show as unlocked displays the level-1 requirement, matching the
		// level text "1" set below.
		totalQuantity = ballObj.Level == 0 && forceUnlocked ? ballObj.getQuantityForTheNextLevel(1) : totalQuantity;

		upgradeArrow.transform.localScale = Vector3.one;
		upgradeGO.GetComponent<CanvasGroup>().alpha = 0f;

		tfLevel.color = Color.white;
		tfExp.color = Color.white;
		tfExp.transform.parent.GetComponentInChildren<CanvasGroup>().alpha = 0f;
		transform.parent.GetComponent<CanvasGroup>().ToggleCanvasGroup(true, false);
		if (ballObj != null) {
			// Text starts hidden; lines near the end make it white again only when the ball is
			// unlocked.
			tfExp.color = Color.clear;
			tfLevel.color = Color.clear;
			icoImage.sprite = ballObj.GetBallIconForUi();
			if (tfName != null) {
				tfName.text = ballObj.BallData.BallName;
				tfName.color = ballCategoryData.nameColor;
				tfName.GetComponent<Outline>().effectColor = ballCategoryData.outlineColor;
			}
			// At max level the counter shows a localized max label; otherwise, for example, 7 of
			// 10 reads "7/10", and a negative quantity is shown as 0.
			tfExp.text = ballObj.Level == ballObj.BallData.MaxLevel ? LocalizationManager.Instance.GetLocaleString("stats_max") : Mathf.Clamp(quantity, 0, int.MaxValue).ToString() + "/" + totalQuantity.ToString();
			tfLevel.text = ballObj.Level == 0 && forceUnlocked ? "1" : ballObj.Level.ToString();
			tfStat2Label.text = LocalizationManager.Instance.GetLocaleString("ball_accuracy");
			tfStat1Label.text = LocalizationManager.Instance.GetLocaleString("ball_power");
			tfStat3Label.text = LocalizationManager.Instance.GetLocaleString("ball_curve");
			// Tick i is lit when the stat value exceeds i, so accuracy 3 lights ticks 0 to 2. An
			// unactive ball lights none, and a forced-unlocked level-0 ball shows
			// NextUpgradeAccuracy(0) instead.
			Transform stat_tick_active = ballStat2.Find("stat_tick_active").transform;
			for (int i = 0; i < 5; i++) {
				Image bars = stat_tick_active.GetChild(i).GetComponent<Image>();
				Color c = bars.color;
				int skillAccuracy = ballObj.Level == 0 && forceUnlocked ? ballObj.NextUpgradeAccuracy(0) : ballObj.SkillAccuracy;
				c.a = skillAccuracy > i && !ballObj.IsUnactive() ? 1f : 0f;
				bars.color = c;
			}

			stat_tick_active = ballStat1.Find("stat_tick_active").transform;
			for (int i = 0; i < 5; i++) {
				Image bars = stat_tick_active.GetChild(i).GetComponent<Image>();
				Color c = bars.color;
				int skillPower = ballObj.Level == 0 && forceUnlocked ? ballObj.NextUpgradePower(0) : ballObj.SkillPower;
				c.a = skillPower > i && !ballObj.IsUnactive() ? 1f : 0f;
				bars.color = c;
			}

			stat_tick_active = ballStat3.Find("stat_tick_active").transform;
			for (int i = 0; i < 5; i++) {
				Image bars = stat_tick_active.GetChild(i).GetComponent<Image>();
				Color c = bars.color;
				int skillCurve = ballObj.Level == 0 && forceUnlocked ? ballObj.NextUpgradeCurve(0) : ballObj.SkillCurve;
				c.a = skillCurve > i && !ballObj.IsUnactive() ? 1f : 0f;
				bars.color = c;
			}

			// Green when the requirement is exceeded or the ball is maxed; it matches the
			// Color32(106, 232, 96) green used elsewhere. A quantity exactly equal to the
			// requirement keeps the category color unless ToggleUpgradeUi below sets green.
			Color color = (quantity > totalQuantity || ballObj.Level == ballObj.BallData.MaxLevel) ? new Color(0.41568628F, 0.9098039F, 0.3764706F, 1) : ballCategoryData.barsColor;
			expBar.color = color;
			expCircle.color = color;
			iconBackground.sprite = ballCategoryData.backgroundIcon;
			background.color = ballCategoryData.backgroundColor;
			if (backgroundAdded != null && backgroundAdded.Length > 0) {
				for (int i = 0; i < backgroundAdded.Length; i++)
				{
					backgroundAdded[i].sprite = ballCategoryData.addedBgSprite;
				}
			}
			if (titleGradient != null)
			{
				titleGradient.color = ballCategoryData.gradientColor;
			}
			statsBG.color = ballCategoryData.skillBarColor;
			tfExp.GetComponent<Outline>().effectColor = ballCategoryData.expOutlineColor;
			tfLevel.GetComponent<Outline>().effectColor = ballCategoryData.expOutlineColor;

			// Fill ratio of the bar: 3 of 10 gives 0.3, an overflow such as 12 of 10 is clamped to
			// 1, and at max level the bar is full.
			float scaleX = Mathf.Clamp01((float)quantity / (float)totalQuantity);
			expBar.transform.localScale = new Vector3(ballObj.Level < ballObj.BallData.MaxLevel ? Mathf.Clamp01(scaleX) : 1f, 1f, 1f);
			// The upgrade UI is offered only for live numbers; a card showing previous exp leaves
			// it to AddExp.
			bool canUpgrade = ballObj.Level < ballObj.BallData.MaxLevel && ballObj.CanLevelUp() && !usePrevExp;
			ToggleUpgradeUi(canUpgrade, forceShowAnim);

			bool equipped = ballObj == BallsManager.Get().CurrentBall;
			EquippedObj.alpha = equipped ? 1f : 0f;
			tfEquippedLabel.text = LocalizationManager.Instance.GetLocaleString("ball_equipped");

			// forceUnlocked draws a locked ball as unlocked.
			bool isUnlocked = ballObj.IsUnLoked() || forceUnlocked;

			// Locked cards hide and disable the upgrade button and show the category's disabled
			// icon. Their unlock text has the ball's MinTier put in place of "$".
			if (!isUnlocked)
			{
				upgradeGO.alpha = 0f;
				OnTapEvent tap = upgradeButton.GetComponent<OnTapEvent>();

				if (tap != null)
				{
					tap.enabled = false;
				}

				upgradeButton.ToggleCanvasGroup(false);
				icoImage.sprite = ballCategoryData.disabledIcon;
				if (tfName != null)
				{
					tfName.text = LocalizationManager.Instance.GetLocaleString("menu_locked");
				}

				tfUnlockLabel.text = LocalizationManager.Instance.GetLocaleString("unlock_ball_level").Replace("$", ballObj.BallData.MinTier.ToString());
				expBar.color = new Color32(12, 66, 60, 255);
				expCircle.color = new Color32(12, 66, 60, 255);
				tfExp.color = Color.clear;
				tfLevel.color = Color.clear;
			}

			if (LockedObj != null) {
				LockedObj.alpha = isUnlocked ? 0f : 1f;
				LockedObj.blocksRaycasts = !isUnlocked;
			}
			// These override the clear colors set above, so the text is visible exactly when the
			// ball is unlocked.
			tfLevel.color = isUnlocked ? Color.white : Color.clear;
			tfExp.color = isUnlocked ? Color.white : Color.clear;

			tfDebugId.text = ballObj.ID.ToString();
			// The debug id text is filled in but hidden here.
			tfDebugId.gameObject.SetActive(false);
		}
	}

	public void AnimateExpFromPrevToCurrent()
	{
		// Plays the gain from PrevQuantity to Quantity. statQType -1 makes AddExp start from
		// getQuantity(true), the same call SetupStatus uses for previous exp.
		StartCoroutine(AddExp(ballObj, ballObj.Quantity - ballObj.PrevQuantity));
	}

	public void AnimateExpFromCurrentToActual()
	{
		// If an exp or upgrade animation is running, the request waits for it instead of stopping
		// it.
		if (upgradingBall || addingExp)
		{
			StartCoroutine(AnimateExpFromCurrentToActualDelayed());
			return;
		}
		StopAllCoroutines();
		// statQType 0 starts AddExp from currentQ, so only units not yet shown are animated; for
		// example, currentQ 5 and live quantity 8 animates three units.
		StartCoroutine(AddExp(ballObj, ballObj.getQuantity() - currentQ, 0));
	}

	IEnumerator AnimateExpFromCurrentToActualDelayed()
	{
		while (upgradingBall || addingExp)
		{
			yield return null;
		}
		StartCoroutine(AddExp(ballObj, ballObj.getQuantity() - currentQ, 0));
	}

	/// <summary>
	/// With canUpgrade it paints the bar green, fills the cost and currency icon and marks the card
	/// as updated. In every case it sets the preview ticks, button, arrow and tap handler to match
	/// canUpgrade.
	/// </summary>
	private void ToggleUpgradeUi(bool canUpgrade, bool showAnim = true)
	{
		if (canUpgrade) {
			Color color = new Color32(106, 232, 96, 255);
			if (expBar != null)
			{
				expBar.color = color;
			}
			if (expCircle != null)
			{
				expCircle.color = color;
			}
			currencyIcon.sprite = ballObj.CostType == CostData.CurrencyType.SoftCurrency ? UIData.Get().softCurrencyBaseIcon : UIData.Get().hardCurrencyBaseIcon;
			tfUpgradeButtonCost.text = this.ballObj.UpgradeCost.ToString();
			if (IsInShop) {
				currencyIcon.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -25);
			}

			// The enter group is hidden before its clip is rewound and played below when showAnim
			// is set.
			CanvasGroup group = upgradeButton.transform.Find("enter_anim").GetComponent<CanvasGroup>();
			group.alpha = 0f;

			if (showAnim) {
				GameAudioManager.Instance.PlaySound("menu_stats_upgrade_ready");
			}
			hasUpdated = true;
		}

		// Preview ticks mark the points the next upgrade adds. Accuracy 2 with
		// NextUpgradeAccuracy() 4 enables ticks 2 and 3; with canUpgrade false every tick is
		// disabled and the row's Animation component is turned off.
		Transform stat_tick_active = ballStat2.Find("stat_tick_upgrade").transform;
		stat_tick_active.GetComponent<Animation>().enabled = canUpgrade;
		if (canUpgrade)
		{
			stat_tick_active.GetComponent<Animation>().Play();
		}
		for (int i = 0; i < 5; i++) {
			Image bars = stat_tick_active.GetChild(i).GetComponent<Image>();
			bool show = i >= ballObj.SkillAccuracy && i < ballObj.NextUpgradeAccuracy() && canUpgrade;
			if (show != bars.enabled) {
				bars.enabled = show;
			}
		}

		stat_tick_active = ballStat1.Find("stat_tick_upgrade").transform;
		stat_tick_active.GetComponent<Animation>().enabled = canUpgrade;
		if (canUpgrade)
		{
			stat_tick_active.GetComponent<Animation>().Play();
		}
		for (int i = 0; i < 5; i++) {
			Image bars = stat_tick_active.GetChild(i).GetComponent<Image>();
			bool show = i >= ballObj.SkillPower && i < ballObj.NextUpgradePower() && canUpgrade;
			if (show != bars.enabled) {
				bars.enabled = show;
			}
		}

		stat_tick_active = ballStat3.Find("stat_tick_upgrade").transform;
		stat_tick_active.GetComponent<Animation>().enabled = canUpgrade;
		if (canUpgrade)
		{
			stat_tick_active.GetComponent<Animation>().Play();
		}
		for (int i = 0; i < 5; i++) {
			Image bars = stat_tick_active.GetChild(i).GetComponent<Image>();
			bool show = i >= ballObj.SkillCurve && i < ballObj.NextUpgradeCurve() && canUpgrade;
			if (show != bars.enabled) {
				bars.enabled = show;
			}
		}

		// The bar light effect that AddExp uses is switched off and unmasked here in every case.
		barLightFX.transform.parent.GetComponent<RectMask2D>().enabled = false;
		barLightFX.ToggleCanvasGroup(false, true);
		upgradeButton.ToggleCanvasGroup(canUpgrade, true);
		upgradeGO.ToggleCanvasGroup(canUpgrade, false);
		OnTapEvent tap = upgradeButton.GetComponent<OnTapEvent>();
		if (tap != null)
		{
			tap.enabled = canUpgrade;
		}

		Animation anim = upgradeButton.transform.Find("enter_anim").GetComponent<Animation>();

		// Rewinds so the clip plays from its start, even if UpgradingBall left it midway.
		if (showAnim) {
			anim["token_upgrade_show"].speed = 1f;
			anim.Rewind();
			anim.Play();
		}

		upgradeArrow.ToggleCanvasGroup(canUpgrade, true);
	}

	#endregion

	#region Signals

	public void Signal_OnPlusOneCheatRelease()
	{
	}

	public void Signal_OnPlusFiveCheatRelease()
	{
	}

	public void Signal_OnBallUpgradeRelease()
	{
		// Token cards do nothing while the shop scroller page is open.
		if (IsToken && UIRoot.Instance.ShopScrollerPage.gameObject.activeInHierarchy) {
			return;
		}
		// Ignored while an upgrade is in progress or the ball is at max level; outside the shop,
		// any front popup also blocks the press.
		if (canUpgradeButton && ballObj.Level != ballObj.BallData.MaxLevel) {
			if (UIManager.Instance.FrontPopup != null && !IsInShop) {
				return;
			}

			GameAudioManager.Instance.PlaySound("click");

			// The cost is read from UpgradeCosts at index Level - 1. When the player can't afford
			// it, the shop is shown at the Coins or Cash section for the ball's currency and no
			// upgrade is made.
			if (!PlayerData.Instance.CanAfford(ballObj.CostType, ballObj.BallData.UpgradeCosts[ballObj.Level - 1])) {
				if (ballObj.CostType == CostData.CurrencyType.SoftCurrency) {
					UIShopScrollerPage.areaToBeShownAtStartup = "Coins";
				} else {
					UIShopScrollerPage.areaToBeShownAtStartup = "Cash";
				}

				// An open shop page scrolls there in 0.3 s and closes the ball description panel.
				// Otherwise the shop is pushed as a popup, and the bag menu's tap listeners are
				// turned off if that menu is visible.
				if (UIRoot.Instance.ShopScrollerPage.gameObject.activeInHierarchy) {
					UIRoot.Instance.ShopScrollerPage.shopScroller.AnimateTo(ballObj.CostType == CostData.CurrencyType.HardCurrency ? "Cash" : "Coins", 0.3f);
					if (UIRoot.Instance.shopBallsDescriptionPanel.gameObject.activeInHierarchy) {
						UIRoot.Instance.RemoveShopBallsDescriptionPanel();
					}
				} else {
					UIShopScrollerPage.shopOpenedFromFooter = false;
					UIManager.Instance.PushPopup("ShopScrollerPage");
					if (UIRoot.Instance.OpenBagMenu.gameObject.activeInHierarchy) {
						UIRoot.Instance.OpenBagMenu.ToggleTapListeners(false);
					}
				}
				return;
			}

			GameAudioManager.Instance.PlaySound("menu_stats_upgrade_pressed");
			// Locks the button until UpgradingBall finishes.
			canUpgradeButton = false;
			if (upgradeFX != null)
			{
				upgradeFX.Play();
			}

			// Shows the currency bar of whichever screen hosts this card: the balls panel, the
			// open bag page or the special event cup reward page.
			if (UIRoot.Instance.ballsPanel.activeInHierarchy)
			{
				UIRoot.Instance.ballsPanel.GetComponent<UIBallsPanel>().EnableCurrencyBar(ballObj.CostType);
			}
			else if (UIManager.Instance.ActivePageName == "OpenBagPage")
			{
				UIManager.Instance.ActivePage.GetComponent<UIOpenBagPage>().EnableCurrencyBar(ballObj.CostType);
			}
            else if (UIManager.Instance.ActivePageName == "SpecialEventCupRewardPage")
            {
                UIManager.Instance.ActivePage.GetComponent<UISpecialEventCupRewardPage>().EnableCurrencyBar(ballObj.CostType);
            }

			// The upgrade goes to BallsManager before the animation starts; UpgradingBall later
			// waits on BallsManager.waitingUpdateData before reading the new quantities.
			BallsManager.Get().SendUpgradeBall(this.ballObj);

			if (SoccerAnalyticsEvents.Instance != null) {
				SoccerAnalyticsEvents.Instance.OnUpgradeBall(ballObj.ID, ballObj.CostType == CostData.CurrencyType.HardCurrency, ballObj.UpgradeCost);
			}

			// Stopping coroutines may interrupt AddExp with its flag still set, so addingExp is
			// cleared by hand; UpgradingBall then owns the card until it clears upgradingBall.
			StopAllCoroutines();
			addingExp = false;
			FooterManager.Instance.RequestUpdate();
			StartCoroutine(UpgradingBall());
		}
	}

	public void Signal_OnEquipRelease()
	{
        if (ballObj == null) {
            return;
        }
		// Equipping needs an unlocked ball, no running animation and hasUpdated set, so a card
		// still waiting to show an exp gain can't be equipped yet. Tapping the ball that is
		// already equipped does nothing.
		if (ballObj.IsUnLoked() && !upgradingBall && !addingExp && hasUpdated) {
			if (BallsManager.Get().CurrentBall == ballObj) {
				return;
			}
			GameAudioManager.Instance.PlaySound("click");
			BallsManager.Get().onEquipBall(ballObj);
			// Redraws this card so its equipped marker shows; the balls panel and the hub stats
			// indicator are refreshed only when the panel is active.
			SetupStatus();
			UIBallsPanel ballsPanel = UIRoot.Instance.ballsPanel.GetComponent<UIBallsPanel>();
			if (ballsPanel != null && ballsPanel.gameObject.activeInHierarchy) {
				ballsPanel.OnEquipBall();
				UIManager.Instance.ActivePage.GetComponent<UIHubPage>().statsIndicator.UpdateSkillsValues();
			}
		}
	}

	#endregion

	#region Coroutines

	/// <summary>
	/// Animates amount exp units one at a time, each taking 0.42 s of TimeManager time: the bar
	/// grows by one unit, the text pulses and counts up, and reaching the requirement plays a light
	/// sweep. statQType picks the start: 0 uses currentQ, -1 uses getQuantity(true), any other
	/// value uses getQuantity(false). At max level nothing animates. For example, start 8, amount 3
	/// and requirement 10 step through 9 and 10, with the sweep at 10, end at 11 and offer the
	/// upgrade.
	/// </summary>
	IEnumerator AddExp(BallObj obj, int amount, int statQType = -1)
	{
		if (obj.Level != obj.BallData.MaxLevel) {
			addingExp = true;
			float duration = 0.42f;
			float t = duration;
			int quantity = statQType == 0 ? this.currentQ : obj.getQuantity(statQType == -1);
			int totalQuantity = obj.getQuantityForTheNextLevel();
			tfExp.color = Color.white;
			tfLevel.color = Color.white;
			Color color = new Color32(106, 232, 96, 255);
			currentQ = quantity;
			// A start already at or over the requirement is painted green at once.
			if (currentQ >= totalQuantity) {
				expBar.color = color;
				expCircle.color = color;
			}

			// Stops once currentQ reaches quantity + amount; a zero or negative amount skips the
			// loop entirely.
			while (currentQ < (quantity + amount) && (t > 0f && (currentQ + amount) > 0)) {
				// t equals duration only on the first frame of each unit, so the text pulse
				// restarts once per unit. The bar animation also plays when this unit reaches the
				// requirement.
				if (t == duration) {
					GameUtils.Reset(tfExp.transform.parent.GetComponent<Animation>());
					tfExp.transform.parent.GetComponent<Animation>().Stop();
					tfExp.transform.parent.GetComponent<Animation>().Play();
					if (currentQ + 1 >= totalQuantity) {
						GameUtils.Reset(expBar.transform.parent.GetComponent<Animation>());
						expBar.transform.parent.GetComponent<Animation>().Stop();
						expBar.transform.parent.GetComponent<Animation>().Play();
					}
				}
				t -= TimeManager.deltaTime;

				if (t > 0.2f)
				{
					// Bar growth uses the first 0.12 s of each unit: the lerp factor is 0 at t
					// 0.42, reaches 1 at t 0.3, and Mathf.Lerp clamps it after that. For example,
					// 4 of 10 grows from 0.4 to 0.5.
					float scaleX = Mathf.Lerp((float)currentQ / (float)totalQuantity, (float)(currentQ + 1) / (float)totalQuantity, 1f - (t - 0.3f) / (duration - 0.3f));
					expBar.transform.localScale = new Vector3(Mathf.Clamp01(scaleX), 1f, 1f);
				}

				// The counter switches to the next value once the pulse animation is 12 percent
				// through.
				if (tfExp.transform.parent.GetComponent<Animation>()["token_increase_exp_text"].normalizedTime >= 0.12f) {
					if (currentQ + 1 >= totalQuantity) {
						expBar.color = color;
						expCircle.color = color;
						tfExp.GetComponent<Outline>().effectColor = new Color32(40, 100, 40, 255);
					}

					tfExp.text = (currentQ + 1).ToString() + "/" + totalQuantity.ToString();
				}
				// When a unit's time runs out, the shown quantity advances and the timer restarts.
				if (t < 0f) {
					currentQ++;
					t = duration;
					// Reaching the requirement exactly plays a light sweep masked by the bar's
					// parent. It pauses about 0.55 s in total before the next unit.
					if (currentQ == totalQuantity || ((quantity > totalQuantity) && currentQ == quantity)) {
						expBar.color = color;
						expCircle.color = color;
						tfExp.GetComponent<Outline>().effectColor = new Color32(40, 100, 40, 255);
						barLightFX.ToggleCanvasGroup(true);
						barLightFX.transform.parent.GetComponent<RectMask2D>().enabled = true;

						barLightFX.GetComponent<Animation>()["lightEffectMovingOnX"].speed = 1.2f;
						barLightFX.GetComponent<Animation>().Stop();
						GameUtils.Reset(barLightFX.GetComponent<Animation>());
						barLightFX.GetComponent<Animation>().Play();
						yield return new WaitForSeconds(0.45f);
						barLightFX.GetComponent<Animation>().Stop();
						barLightFX.ToggleCanvasGroup(false);
						barLightFX.transform.parent.GetComponent<RectMask2D>().enabled = false;

						yield return new WaitForSeconds(0.1f);
					}
				}
				yield return null;
			}

			// When the final quantity meets the requirement, the upgrade UI is shown with sound
			// and enter clip after 0.45 s.
			if ((quantity + amount) >= totalQuantity) {
				yield return new WaitForSeconds(0.45f);
				ToggleUpgradeUi(true);
			}
		}
		// Marks the card ready and redraws from the live model; SetupStatus also resets currentQ
		// to the live quantity.
		hasUpdated = true;
		SetupStatus();
		addingExp = false;
	}

	IEnumerator AddingLevel()
	{
		float duration = 0.50f;
		float t = duration;
		while (t > 0f) {
			t -= UIManager.Instance.UITimeSource.DeltaTime;
			yield return null;
		}
	}
		
	/// <summary>
	/// Runs after a paid press: press effect, arrow bounce, a 0.45 s bar drain, and the level
	/// animation with the new level text. It then waits for BallsManager's pending update and
	/// refills the bar with the leftover quantity. upgradingBall stays set the whole time, blocking
	/// equipping and deferring exp animations.
	/// </summary>
	IEnumerator UpgradingBall()
	{
		upgradingBall = true;
		CanvasGroup group = upgradeButton.GetComponent<CanvasGroup>();
		CanvasGroup group2 = upgradeGO.GetComponent<CanvasGroup>();
		// With upgradeFX assigned, the enter clip runs 0.05 s and is frozen at speed 0, the
		// particles start, and both groups fade from alpha 1 to 0 over 0.2 s through alpha = s *
		// 5.
		if (upgradeFX != null) {
			Animation anim = upgradeButton.transform.Find("enter_anim").GetComponent<Animation>();
			anim["token_upgrade_show"].speed = 1f;
			anim.Play();

			yield return new WaitForSeconds(0.05f);
			anim["token_upgrade_show"].speed = 0f;

			yield return new WaitForSeconds(0.08f);
			upgradeFX.Play();

			float s = .2f;
			while (s > 0f) {
				s -= TimeManager.deltaTime;
				group.alpha = s * 5f;
				group2.alpha = s * 5f;
				yield return null;
			}

			// Restores the clip speed so a later ToggleUpgradeUi can play it normally.
			anim["token_upgrade_show"].speed = 1f;
		}
		tfExp.GetComponent<Outline>().effectColor = new Color32(40, 100, 40, 255);
		group.alpha = 1f;
		group2.alpha = 1f;
		// The tap handler stays off until a later ToggleUpgradeUi finds another upgrade possible.
		group.interactable = false;

		OnTapEvent tap = group.GetComponent<OnTapEvent>();

		if (tap != null)
		{
			tap.enabled = false;
		}
		tfExp.color = Color.white;
		tfLevel.color = Color.white;
		barLightFX.transform.parent.GetComponent<RectMask2D>().enabled = false;
		barLightFX.ToggleCanvasGroup(false, true);
		upgradeButton.ToggleCanvasGroup(false, true);
		upgradeGO.ToggleCanvasGroup(false, true);
		upgradeArrow.ToggleCanvasGroup(true, true);
		upgradeArrow.transform.localScale = Vector3.one;

		// Requirement read before the drain; the text counts down from it, so 10 reads 10/10 near
		// the start and about 5/10 halfway.
		int oldQuantity = ballObj.getQuantityForTheNextLevel();
		float duration = 0.15f;
		float t = duration;
		float scaleX = 1f;

		// Arrow bounce over 0.15 s of UI time, scaled by the eased value; afterwards the arrow is
		// hidden and reset to scale 1.
		while (t > 0f) {
			t -= UIManager.Instance.UITimeSource.DeltaTime;
			yield return null;
			scaleX = DALTETEC.Math.DALTETECEasing.EaseInBounce(duration - t, 1f, -1f, duration);
			upgradeArrow.transform.localScale = Vector3.one * scaleX;
		}

		upgradeArrow.ToggleCanvasGroup(false, true);
		upgradeArrow.transform.localScale = Vector3.one;
		duration = 0.45f;
		t = duration;
		scaleX = 1f;
		while (t > 0f) {
			t -= UIManager.Instance.UITimeSource.DeltaTime;
			scaleX = Mathf.Clamp01(Mathf.Lerp(1f, 0f, (duration - t) / duration));
			expBar.transform.localScale = new Vector3(scaleX, 1f, 1f);
			int exp = (int)(scaleX * oldQuantity);
			tfExp.text = ballObj.getCurrentLevel() == ballObj.BallData.MaxLevel ? LocalizationManager.Instance.GetLocaleString("stats_max") : exp.ToString() + "/" + oldQuantity.ToString();
			yield return null;
		}

		expBar.transform.localScale = new Vector3(0f, 1f, 1f);
		// Waits the level clip's length minus 0.5 s and sets the new Level text once 0.2 s have
		// passed. A 1.5 s clip swaps the text at 0.2 s and the loop ends at 1.0 s.
		float animDuration = levelAnim.clip.length;
		float animT = animDuration;
		duration = 0.20f;
		bool changed = false;

		GameAudioManager.Instance.PlaySoundDelayed("menu_number_stats", 0.2f);
		levelAnim.enabled = true;
		GameUtils.Reset(levelAnim);
		levelAnim.Play();
		if (UIRoot.Instance.ballsPanel.activeInHierarchy) {
			UIRoot.Instance.ballsPanel.GetComponent<UIBallsPanel>().ShowPerkFeedback(efcPerkStartPos.position, ballCategoryData.category);
		}

		while (animT > .5f) {
			animT -= UIManager.Instance.UITimeSource.DeltaTime;
			yield return null;
			if (!changed && animT <= (animDuration - duration)) {
				changed = true;
				tfLevel.text = ballObj.Level.ToString();
			}
		}
		UIRoot.Instance.ballsPanel.GetComponent<UIBallsPanel>().SetupCategoryDescription();

		// A waiting panel shows while BallsManager still waits for update data, so the quantities
		// below are read only after it clears.
		if (BallsManager.Get().waitingUpdateData) {
			UIRoot.Instance.ShowWaitingPanel(LocalizationManager.Instance.GetLocaleString("feedback_please_wait"), true);
		}
		while (BallsManager.Get().waitingUpdateData) {
			yield return null;
		}
		UIRoot.Instance.RemoveWaitingPanel();

		expBar.transform.localScale = new Vector3(0f, 1f, 1f);
		// At max level both values are 1, so the bar fills to 1 and the text shows the max label.
		// Otherwise the leftover fills at 0.05 s per unit, so 4 of 20 takes 0.2 s and ends at 0.2.
		int quantity = ballObj.getCurrentLevel() == ballObj.BallData.MaxLevel ? 1 : ballObj.getQuantity();
		int newQuantity = ballObj.getCurrentLevel() == ballObj.BallData.MaxLevel ? 1 : ballObj.getQuantityForTheNextLevel();

		if (quantity > 0) {
			upgradeArrow.ToggleCanvasGroup(false, true);
			expBar.color = ballObj.getCurrentLevel() == ballObj.BallData.MaxLevel ? new Color32(106, 232, 96, 255) : ballCategoryData.barsColor;
			expCircle.color = expBar.color;
			upgradeGO.alpha = 0f;
			upgradeButton.ToggleCanvasGroup(false, true);
			duration = (ballObj.getCurrentLevel() == ballObj.BallData.MaxLevel ? 0.2f : 0.05f) * quantity;
			t = duration;
			while (t > 0f) {
				t -= UIManager.Instance.UITimeSource.DeltaTime;
				yield return null;
				scaleX = Mathf.Lerp(0f, (float)quantity / (float)newQuantity, (duration - t) / duration);
				// exp is taken before clamping, so an overflow such as 25 of 20 counts up to 25
				// while the bar stops full.
				int exp = (int)(scaleX * newQuantity);
				scaleX = Mathf.Clamp01(scaleX);
				expBar.transform.localScale = new Vector3(scaleX, 1f, 1f);
				tfExp.text = ballObj.getCurrentLevel() == ballObj.BallData.MaxLevel ? LocalizationManager.Instance.GetLocaleString("stats_max") : exp.ToString() + "/" + newQuantity.ToString();
			}
		}

		// Enough leftover for another upgrade turns the bar green and offers the upgrade again
		// after 0.35 s.
		if (quantity >= newQuantity) {
			if (ballObj.getCurrentLevel() < ballObj.BallData.MaxLevel) {
				Color color = new Color32(106, 232, 96, 255);

				if (expBar != null)
				{
					expBar.color = color;
				}
				if (expCircle != null)
				{
					expCircle.color = color;
				}
				yield return new WaitForSeconds(0.35f);
				ToggleUpgradeUi(true);
				yield return null;
			}
		}

		// The final redraw passes forceShowAnim, so an available next upgrade replays the ready
		// sound and enter clip. The button and the busy flag are released only after it.
		SetupStatus(false, false, true);
		canUpgradeButton = true;
		upgradingBall = false;
	}
	#endregion
}
