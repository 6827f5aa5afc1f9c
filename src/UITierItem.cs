/*
 * Drives one tier card in a tier-selection scroller or career stage panel: it fills labels and
 * images from a TierData or CareerStageData, opens a match, a friend challenge or the shop when
 * pressed, and flips between the card face and an info face. Setup and SetupForCareer reset the
 * card and may find a running asset-bundle download for the tier, showing a progress panel. Update
 * runs every frame. It greys out regular tier cards whose content is not on the device, spins a
 * loader, and reloads the images once the content arrives. It also steps the flip animation
 * through the TierRotState values.
 */
using DALTETEC.Math;
using Soccer;
using SoccerNotification;
using static StadiumPersonalization;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UITierItem : MonoBehaviour
{
	/// <summary>
	/// Flip cycle of the card: Normal -&gt; RotatingToInfoes -&gt; Infoes -&gt; RotatingToNormal
	/// -&gt; Normal; only UpdateRotation and OnEnable move a rotating state on to its resting
	/// state.
	/// </summary>
	private enum TierRotState
	{
		Normal,
		RotatingToInfoes,
		Infoes,
		RotatingToNormal
	}

	/// <summary>
	/// Alpha 0, so a coming-soon card shows no snapshot picture even though the image object stays
	/// active.
	/// </summary>
	public static Color comingSoonSnapColor = new Color(1f, 1f, 1f, 0f);

	public static Color comingSoonBgColor = new Color(0.16862746f, 0.23529412f, 0.30588236f, 0.29411766f);

	public Image tierSnap;

	public Image tierLogo;

	public Image titleBg;

	public GameObject taxRootGO;

	public GameObject onlineRootGO;

	public GameObject specialPrizeRootGO;

	public GameObject starsRootGO;

	public GameObject starsContainerGO;

	public GameObject starsDescriptionGO;

	public Text tfStarBronze;

	public Text tfStarSilver;

	public Text tfStarGold;

	public Text tfStarBronzeDesc;

	public Text tfStarSilverDesc;

	public Text tfStarGoldDesc;

	public Text tfStarsDescription;

	public Text tfStageLabel;

	public Text tfTaxValue;

	public Text tfMedalsLabel;

	public Text tfTitle;

	public Text tfChapter;

	public RawImage careerFlagImage;

	public GameObject variationsGo;

	public GameObject rulesGo;

	public Image variationsBG;

	public Image rulesBG;

	public GameObject variationWindIcon;

	public GameObject variationTargetIcon;

	public GameObject variationRingIcon;

	public GameObject variationWallIcon;

	public GameObject ruleTimeIcon;

	public GameObject ruleLivesIcon;

	public GameObject ruleShotsIcon;

	public Text tfShotsVar;

	public Text tfLivesVar;

	public Text tfTimeVar;

	public GameObject spIcon;

	public GameObject mpIcon;

	public GameObject rootGo;

	public Text tfPrizeLabel;

	public Text tfPrizeValue;

	public GameObject prizeRoot;

	public Text tfTaxLabel;

	public Text tfRulesLabel;

	public Text tfRulesDescr;

	public Text tfOnlineLabel;

	public Button button;

	public GameObject comingSoonGo;

	public Text tfComingSoon;

	public Image careerStageFlag;

	public Image careerChallengeFlag;

	public Image bgInfoGo;

	public Text tfInfoPrizeLabel;

	public Text tfInfoPrizeValue;

	public Text tfInfoGameMode;

	public Text tfInfo;

	public GameObject prizeInfoRoot;

	public Animation anim;

	public List<Animation> prizeBounceAnims;

	public GameObject innerContent;

	public GameObject downloadingStuff;

	public Text tfDownloadLabel;

	public Text tfDownloadInfo;

	public UIBar downloadBar;

	public GameObject downloadingStuffError;

	public Text tfDownloadLabelError;

	public Text tfRetryBtnLabel;

	public GameObject iconLoadingImages;

	public Text textLoading;

	public GameObject LevelLockObject;

	public LocalizedText tfLocked;

	public bool IsForChallenge;

	public bool IsForCareer;

	/// <summary>
	/// Tier whose data the card shows and launches; for career cards it is the tier picked in
	/// SetupForCareer.
	/// </summary>
	private TierData internalData;

	/// <summary>
	/// Read by Setup and Signal_OnPressed whenever IsForCareer is set, so it must be assigned
	/// before Setup runs for a career card.
	/// </summary>
	private CareerStageData careerStageData;

	private GameObject tiersScroller;

	/// <summary>
	/// Set back to Normal by Setup; Signal_OnPressed launches nothing unless this is Normal.
	/// </summary>
	private UITierItem.TierRotState tierRotState;

	/// <summary>
	/// Set when the scroller moves away while the card is still turning to its info face;
	/// UpdateRotation then turns it straight back once it arrives, and clears the flag on reaching
	/// Normal.
	/// </summary>
	private bool haveToRestoreRot;

	public bool btnsEnabled;

	/// <summary>
	/// Download found for this tier in Setup or OnRefreshTiersDownloads; null when no download for
	/// it was found.
	/// </summary>
	private AssetBundles2.AssetBundleDownloadOperation tierDownloadOp;

	/// <summary>
	/// Cleared by Setup and set once a snapshot sprite is applied, or for coming-soon cards; while
	/// false, a missing sprite shows the loading icon and text.
	/// </summary>
	private bool imagesReady;

	private CanvasGroup myCanvasGroup;

	/// <summary>
	/// Guards ShowingMedalDescription against being restarted while its scale animation is running.
	/// </summary>
	private bool starsDescriptionAnimated;

	public bool BtnsEnabled
	{
		get
		{
			return this.btnsEnabled;
		}
		// Also enables or disables every prize bounce Animation, so those animations play only
		// while the card accepts presses.
		set
		{
			this.btnsEnabled = value;
			for (int i = 0; i < this.prizeBounceAnims.Count; i++)
			{
				this.prizeBounceAnims[i].enabled = value;
			}
		}
	}

	private void UpdatePrizeAlignment()
	{
		// Centres the prize group from the text width: a preferred width of 200 gives x = -(200 *
		// 1.4 + 100) * 0.5 = -190, while y and z are kept.
		this.prizeRoot.transform.localPosition = new Vector3(-(this.tfPrizeValue.preferredWidth * 1.4f + 100f) * 0.5f, this.prizeRoot.transform.localPosition.y, this.prizeRoot.transform.localPosition.z);
	}

	private void UpdatePrizeInfoAlignment()
	{
	}

	/// <summary>
	/// Builds a career stage card on top of the regular tier setup and then shows the flag of the
	/// chapter that the career page is currently showing.
	/// </summary>
	public void SetupForCareer(CareerStageData careerStageData)
	{
		// Multiplayer stages use their own tier id; every other stage type reads tier 1 for its
		// base TierData.
		int tierId = (careerStageData.stageType != CareerManager.CareerStageTypes.multi) ? 1 : careerStageData.multiPlayerTierId;
		TierData tierData = ConfigurationManager.Instance.tiersData[tierId];
		// Stored and flagged before Setup, because Setup reads this.careerStageData for the entry
		// fee, the career branch and SetupTierImages.
		this.careerStageData = careerStageData;
		this.IsForCareer = true;
		// No scroller is passed; the career branch of Signal_OnPressed never touches
		// tiersScroller.
		this.Setup(tierData, null, true);
		if (this.IsForCareer)
		{
			CareerChapterUiData chapterUiData = null;
			UICareer3DPage careerPage = UnityEngine.Object.FindObjectOfType<UICareer3DPage>();
			if (careerPage != null)
			{
				chapterUiData = careerPage.GetCurrentVisualizedChapter();
			}
			if (chapterUiData != null)
			{
				StadiumConfiguration stadiumConfiguration = Manager<StadiumPersonalization>.Get().GetStadiumConfiguration(chapterUiData.configurationId);
				if (stadiumConfiguration != null)
				{
					this.careerFlagImage.texture = stadiumConfiguration.smallFlagTexture;
				}
			}
		}
	}

	public void Setup(TierData data, GameObject scrollerGO)
	{
		this.Setup(data, scrollerGO, false);
	}

	/// <summary>
	/// Resets the card to its face, with no download panels, and fills it from data. Coming-soon
	/// tiers get only the placeholder. Other tiers get title, prize, fee, population, images, rules
	/// and level lock. With isForCareer true, the career overrides are applied afterwards, which
	/// needs this.careerStageData to be set already.
	/// </summary>
	public void Setup(TierData data, GameObject scrollerGO, bool isForCareer)
	{
		this.tierDownloadOp = null;
		this.innerContent.SetActive(true);
		this.downloadingStuff.SetActive(false);
		this.downloadingStuffError.SetActive(false);
		this.tierRotState = UITierItem.TierRotState.Normal;
		this.button.gameObject.SetActive(true);
		GameUtils.Reset(this.anim);
		this.internalData = data;
		this.tiersScroller = scrollerGO;
		this.imagesReady = false;
		if (this.tfLocked != null)
		{
			// Optional label; the "$1" placeholder gets the tier's unlock level.
			this.tfLocked.SetLocalizationId("unlocks_at_level", "$1", data.levelLock.ToString(), false);
		}
		this.tfDownloadInfo.text = LocalizationManager.Instance.GetLocaleString("menu_downloading");
		// Coming-soon cards swap the content root for the placeholder and count their images as
		// ready, so no loader ever shows for them.
		if (this.internalData.isComingSoon)
		{
			this.comingSoonGo.SetActive(true);
			this.rootGo.SetActive(false);
			this.tfComingSoon.text = LocalizationManager.Instance.GetLocaleString("tier_comingsoon");
			this.titleBg.color = UITierItem.comingSoonBgColor;
			this.tierSnap.color = UITierItem.comingSoonSnapColor;
			this.imagesReady = true;
			this.iconLoadingImages.SetActive(false);
			if (this.textLoading != null)
			{
				this.textLoading.gameObject.SetActive(false);
			}
		}
		else
		{
			// Tiers are matched by name rather than id. The download that is running now wins;
			// otherwise any queued operation for the tier name is used.
			int downloadingTierId;
			AssetBundles2.AssetBundleDownloadOperation currentDownloadOperation = Manager<DownloadsManager>.Get().GetCurrentDownloadOperation(out downloadingTierId);
			if (currentDownloadOperation != null && ConfigurationManager.Instance.GetTierName(downloadingTierId) == ConfigurationManager.Instance.GetTierName(this.internalData.id))
			{
				this.tierDownloadOp = currentDownloadOperation;
			}
			else
			{
				string tierName = ConfigurationManager.Instance.GetTierName(this.internalData.id);
				AssetBundles2.AssetBundleDownloadOperation assetBundleDownloadOperation = Manager<DownloadsManager>.Get().GetAssetBundleDownloadOperation(tierName);
				if (assetBundleDownloadOperation != null)
				{
					this.tierDownloadOp = assetBundleDownloadOperation;
				}
			}
			// A known download hides the inner content behind the progress panel. Progress is
			// shown as a rounded-up percentage, e.g. progress 0.423 gives 43%.
			if (this.tierDownloadOp != null)
			{
				float progressPercent = Mathf.CeilToInt(this.tierDownloadOp.progress * 100f);
				if (progressPercent != 50f)
				{
					this.downloadBar.SetValue((float)Mathf.CeilToInt(this.tierDownloadOp.progress * 100f), 100f);
					this.tfDownloadLabel.text = LocalizationManager.Instance.GetLocaleString("menu_downloading") + ": " + (int)progressPercent + "%";
				}
				// Sets the label back to the plain "downloading" text, replacing the percentage
				// text written just above.
				this.ShowDownloading();
			}
			this.comingSoonGo.SetActive(false);
			this.rootGo.SetActive(true);
			// The tier colour is applied here and may be replaced by the chapter colour in the
			// career branch below.
			this.titleBg.color = Manager<UIData>.Get().GetTierTitleColor(this.internalData);
			this.tierSnap.color = Color.white;
			this.tierSnap.sprite = null;
			if (this.tfTitle != null)
			{
				this.tfTitle.text = LocalizationManager.Instance.GetLocaleString("tier_item_title");
				this.tfTitle.text = this.tfTitle.text.Replace("$", this.internalData.TierId.ToString());
			}
			// The "$" in the localized prize text is replaced by the prize with group separators.
			string prizeText = LocalizationManager.Instance.GetLocaleString("tier_prize");
			prizeText = prizeText.Replace("$", DALTETEC.Core.StringUtils.FormatGroupSeparator(data.prize));
			this.tfPrizeValue.text = prizeText;
			// Career cards show the stage's own entry fee instead of the tier's.
			this.tfTaxLabel.text = LocalizationManager.Instance.GetLocaleString("tier_fee") + ": " + DALTETEC.Core.StringUtils.FormatGroupSeparator((!this.IsForCareer) ? data.entryFee : this.careerStageData.entryFee);
			if (this.tfOnlineLabel != null)
			{
				this.tfOnlineLabel.text = LocalizationManager.Instance.GetLocaleString("tier_players_online") + ": " + DALTETEC.Core.StringUtils.FormatGroupSeparator(data.GetTierDisplayPopulation());
			}
			// Needs internalData and IsForCareer to be set, since it chooses the snapshot source
			// from them.
			this.SetupTierImages();
			if (this.tfRulesLabel != null)
			{
				this.tfRulesLabel.text = LocalizationManager.Instance.GetLocaleString("tier_rules") + ": ";
			}
			// Only these two gameplay types set a rules text, keyed by display name plus "_rules";
			// for other types the label keeps its previous text.
			if (this.internalData.gameplayType == GameManager.GameplayTypes.Penaltykick)
			{
				this.tfRulesDescr.text = LocalizationManager.Instance.GetLocaleString(data.displayName + "_rules");
			}
			else if (this.internalData.gameplayType == GameManager.GameplayTypes.TargetRace)
			{
				this.tfRulesDescr.text = LocalizationManager.Instance.GetLocaleString(data.displayName + "_rules");
			}
			this.UpdatePrizeInfoAlignment();
			if (this.LevelLockObject != null)
			{
				// Strictly below the lock level means locked: a level 4 player on a tier locked at
				// 5 sees the lock overlay and cannot press the button.
				if (PlayerData.Instance.userData.level < data.levelLock)
				{
					this.LevelLockObject.SetActive(true);
					this.button.interactable = false;
				}
				else
				{
					this.LevelLockObject.SetActive(false);
					this.button.interactable = true;
				}
			}
		}
		// Career overrides: prize and fee rows appear only for multiplayer stages, and the
		// challenge flag only for the others.
		if (isForCareer)
		{
			bool isMultiplayer = careerStageData.stageType == CareerManager.CareerStageTypes.multi;
			CareerChapterUiData chapterUIData = CareerManager.Instance.GetChapterUIData(careerStageData.chapterID);
			this.titleBg.color = chapterUIData.tierLogoColor;
			this.prizeRoot.gameObject.SetActive(isMultiplayer);
			this.taxRootGO.gameObject.SetActive(isMultiplayer);
			this.specialPrizeRootGO.gameObject.SetActive(false);
			this.onlineRootGO.gameObject.SetActive(false);
			this.starsRootGO.gameObject.SetActive(true);
			this.starsDescriptionGO.gameObject.SetActive(false);
			this.tfStarsDescription.text = LocalizationManager.Instance.GetLocaleString("stars_intro_description");
			this.tfTaxValue.text = LocalizationManager.Instance.GetLocaleString("tier_fee") + ": " + DALTETEC.Core.StringUtils.FormatGroupSeparator((!this.IsForCareer) ? data.entryFee : this.careerStageData.entryFee);
			this.starsContainerGO.gameObject.SetActive(true);
			this.starsDescriptionGO.gameObject.SetActive(false);
			this.careerChallengeFlag.gameObject.SetActive(!isMultiplayer);
			this.tfStageLabel.text = careerStageData.ID.ToString();
			this.tfPrizeValue.text = LocalizationManager.Instance.GetLocaleString("tier_prize");
			this.tfPrizeValue.text = this.tfPrizeValue.text.Replace("$", DALTETEC.Core.StringUtils.FormatGroupSeparator(careerStageData.winPrize));
			// The description template gets $1 = first star target, $2 = time limit cut to whole
			// seconds, $3 = lives limit. StarsDataList must hold at least three entries for the
			// lines below.
			this.tfMedalsLabel.text = LocalizationManager.Instance.GetLocaleString(careerStageData.infoDescrId);
			this.tfMedalsLabel.text = this.tfMedalsLabel.text.Replace("$1", DALTETEC.Core.StringUtils.FormatGroupSeparator(careerStageData.StarsDataList[0].value));
			this.tfMedalsLabel.text = this.tfMedalsLabel.text.Replace("$2", DALTETEC.Core.StringUtils.FormatGroupSeparator((int)careerStageData.minigameData.timeLimit));
			this.tfMedalsLabel.text = this.tfMedalsLabel.text.Replace("$3", DALTETEC.Core.StringUtils.FormatGroupSeparator(careerStageData.minigameData.lifesLimit));
			if (isMultiplayer)
			{
				// Medal texts read the three star targets in order bronze, silver, gold; a bronze
				// target of 0 shows the plain win label instead.
				if (data.gameplayType == GameManager.GameplayTypes.TargetRace)
				{
					string medalFormat = LocalizationManager.Instance.GetLocaleString("career_intro_medal_points");
					string bronzeDesc = (careerStageData.StarsDataList[0].value != 0) ? medalFormat.Replace("$1", careerStageData.StarsDataList[0].value.ToString()) : LocalizationManager.Instance.GetLocaleString("win_label");
					string silverDesc = medalFormat.Replace("$1", careerStageData.StarsDataList[1].value.ToString());
					string goldDesc = medalFormat.Replace("$1", careerStageData.StarsDataList[2].value.ToString());
					this.tfStarBronzeDesc.text = bronzeDesc;
					this.tfStarSilverDesc.text = silverDesc;
					this.tfStarGoldDesc.text = goldDesc;
				}
				else
				{
					string medalFormat = LocalizationManager.Instance.GetLocaleString("career_intro_medal_goals_conceded");
					string bronzeDesc = (careerStageData.StarsDataList[0].value != 0) ? medalFormat.Replace("$1", careerStageData.StarsDataList[0].value.ToString()) : LocalizationManager.Instance.GetLocaleString("win_label");
					string silverDesc = medalFormat.Replace("$1", careerStageData.StarsDataList[1].value.ToString());
					// For goals conceded, a gold target of 0 uses its own zero-goals text rather
					// than putting 0 into the template.
					string goldDesc = (careerStageData.StarsDataList[2].value != 0) ? medalFormat.Replace("$1", careerStageData.StarsDataList[2].value.ToString()) : LocalizationManager.Instance.GetLocaleString("career_intro_medal_goals_conceded_zero");
					this.tfStarBronzeDesc.text = bronzeDesc;
					this.tfStarSilverDesc.text = silverDesc;
					this.tfStarGoldDesc.text = goldDesc;
				}
			}
			else
			{
				MiniGameData minigameData = careerStageData.minigameData;
				string medalFormat = string.Empty;
				string silverDesc = string.Empty;
				string goldDesc = string.Empty;
				// The default minigame type uses the points template; Crossbar and every other
				// type also fill any remaining "$" in the medals label with the first star target.
				if (minigameData.minigameType == default(GameplayManager.MiniGameType))
				{
					medalFormat = LocalizationManager.Instance.GetLocaleString("career_intro_medal_points");
				}
				else if (minigameData.minigameType == GameplayManager.MiniGameType.Crossbar)
				{
					Text medalsLabel = this.tfMedalsLabel;
					string medalsText = this.tfMedalsLabel.text;
					string placeholder = "$";
					CareerManager.CareerStarsData firstStars = careerStageData.StarsDataList[0];
					medalsLabel.text = medalsText.Replace(placeholder, firstStars.value.ToString());
					medalFormat = LocalizationManager.Instance.GetLocaleString("career_intro_medal_crossbar_challenge");
				}
				else
				{
					Text medalsLabel = this.tfMedalsLabel;
					string medalsText = this.tfMedalsLabel.text;
					string placeholder = "$";
					CareerManager.CareerStarsData firstStars = careerStageData.StarsDataList[0];
					medalsLabel.text = medalsText.Replace(placeholder, firstStars.value.ToString());
					medalFormat = LocalizationManager.Instance.GetLocaleString("career_intro_medal_saves");
				}
				string bronzeDesc = (careerStageData.StarsDataList[0].value != 0) ? medalFormat.Replace("$1", careerStageData.StarsDataList[0].value.ToString()) : LocalizationManager.Instance.GetLocaleString("win_label");
				silverDesc = medalFormat.Replace("$1", careerStageData.StarsDataList[1].value.ToString());
				goldDesc = medalFormat.Replace("$1", careerStageData.StarsDataList[2].value.ToString());
				this.tfStarBronzeDesc.text = bronzeDesc;
				this.tfStarSilverDesc.text = silverDesc;
				this.tfStarGoldDesc.text = goldDesc;
			}
			if (this.tfTitle != null)
			{
				this.tfTitle.text = LocalizationManager.Instance.GetLocaleString(careerStageData.infoTitleId);
			}
			// Restores the stars block to full scale with the medals showing, in case a toggle
			// animation was cut short on a reused card.
			this.starsRootGO.transform.localScale = Vector3.one;
			this.starsDescriptionAnimated = false;
			// Only the default stage type gets a rules line. It gives lives or time, followed by
			// ", "-joined extras. For example, 3 lives with wind gives the lives text with 3 and
			// then the wind text.
			if (careerStageData.stageType == default(CareerManager.CareerStageTypes))
			{
				MiniGameData stageMinigame = careerStageData.minigameData;
				if (stageMinigame.useLifesLimit)
				{
					this.tfRulesDescr.text = LocalizationManager.Instance.GetLocaleString("career_intro_rules_challenge_lives");
					this.tfRulesDescr.text = this.tfRulesDescr.text.Replace("$", DALTETEC.Core.StringUtils.FormatGroupSeparator(careerStageData.minigameData.lifesLimit));
				}
				else
				{
					this.tfRulesDescr.text = LocalizationManager.Instance.GetLocaleString("career_intro_rules_challenge_time");
					this.tfRulesDescr.text = this.tfRulesDescr.text.Replace("$", DALTETEC.Core.StringUtils.FormatGroupSeparator((int)careerStageData.minigameData.timeLimit));
				}
				if (stageMinigame.useWind)
				{
					this.tfRulesDescr.text = this.tfRulesDescr.text + ", " + LocalizationManager.Instance.GetLocaleString("career_intro_rules_wind");
				}
				if (stageMinigame.useMovingTargets)
				{
					this.tfRulesDescr.text = this.tfRulesDescr.text + ", " + LocalizationManager.Instance.GetLocaleString("career_intro_rules_moving_targets");
				}
				if (stageMinigame.useWall)
				{
					this.tfRulesDescr.text = this.tfRulesDescr.text + ", " + LocalizationManager.Instance.GetLocaleString("career_intro_rules_walls");
				}
				// Goalkeeper stages replace the whole rules line, extras included, with the shot
				// count.
				if (stageMinigame.minigameType == GameplayManager.MiniGameType.Goalkeeper)
				{
					this.tfRulesDescr.text = LocalizationManager.Instance.GetLocaleString("career_intro_rules_shots");
					this.tfRulesDescr.text = this.tfRulesDescr.text.Replace("$", DALTETEC.Core.StringUtils.FormatGroupSeparator(careerStageData.minigameData.redBlueConfig.shotCount));
				}
			}
		}
	}

	/// <summary>
	/// Swaps between the medal list and the stars description. It squeezes the stars block on X to
	/// nothing over 0.2 seconds of UI time, switches the two children, then grows it back. Passing
	/// true (description showing) brings the medals back, and false brings the description.
	/// </summary>
	private IEnumerator ShowingMedalDescription(bool wasShowingText)
	{
		this.starsDescriptionAnimated = true;
		float scaleX = 1f;
		float duration = 0.2f;
		float t = duration;
		// Each step waits a frame first, so t goes below zero at the end; the fixed scale set
		// after each loop puts the block in its exact end pose.
		while (t > 0f)
		{
			yield return null;
			t -= UIManager.Instance.UITimeSource.DeltaTime;
			scaleX = DALTETECEasing.EaseInCubic(duration - t, 1f, -1f, duration);
			this.starsRootGO.transform.localScale = new Vector3(scaleX, 1f, 1f);
		}
		this.starsRootGO.transform.localScale = new Vector3(1f, 0f, 1f);
		this.starsContainerGO.gameObject.SetActive(wasShowingText);
		this.starsDescriptionGO.gameObject.SetActive(!wasShowingText);
		t = duration;
		while (t > 0f)
		{
			yield return null;
			t -= UIManager.Instance.UITimeSource.DeltaTime;
			scaleX = DALTETECEasing.EaseOutCubic(duration - t, 0f, 1f, duration);
			this.starsRootGO.transform.localScale = new Vector3(scaleX, 1f, 1f);
		}
		this.starsRootGO.transform.localScale = new Vector3(1f, 1f, 1f);
		this.starsDescriptionAnimated = false;
	}

	public TierData GetTierData()
	{
		return this.internalData;
	}

	/// <summary>
	/// When the scroller changes item, a card on its info face flips back now; one still turning to
	/// it is flagged to flip back once it gets there.
	/// </summary>
	public void OnScrollerActualItemChanged()
	{
		if (this.tierRotState != UITierItem.TierRotState.Normal && this.tierRotState != UITierItem.TierRotState.RotatingToNormal)
		{
			if (this.tierRotState == UITierItem.TierRotState.Infoes)
			{
				this.StartRotToNormal();
			}
			else
			{
				this.haveToRestoreRot = true;
			}
		}
	}

	/// <summary>
	/// Refreshes only the progress bar and label for the download running now; it does not change
	/// which panels are visible.
	/// </summary>
	public void OnRefreshTiersDownloads()
	{
		int downloadingTierId;
		AssetBundles2.AssetBundleDownloadOperation currentDownloadOperation = Manager<DownloadsManager>.Get().GetCurrentDownloadOperation(out downloadingTierId);
		if (currentDownloadOperation != null && ConfigurationManager.Instance.GetTierName(downloadingTierId) == ConfigurationManager.Instance.GetTierName(this.internalData.id))
		{
			this.tierDownloadOp = currentDownloadOperation;
			float progressPercent = Mathf.CeilToInt(this.tierDownloadOp.progress * 100f);
			if (progressPercent != 50f)
			{
				this.downloadBar.SetValue((float)Mathf.CeilToInt(this.tierDownloadOp.progress * 100f), 100f);
				this.tfDownloadLabel.text = LocalizationManager.Instance.GetLocaleString("menu_downloading") + ": " + (int)progressPercent + "%";
			}
		}
	}

	/// <summary>
	/// Hides the card content behind the downloading panel and clears any error panel.
	/// </summary>
	private void ShowDownloading()
	{
		this.innerContent.SetActive(false);
		this.downloadingStuff.SetActive(true);
		this.tfDownloadLabel.text = LocalizationManager.Instance.GetLocaleString("menu_downloading");
		this.downloadingStuffError.SetActive(false);
	}

	/// <summary>
	/// Error counterpart of ShowDownloading, with the localized error and retry texts.
	/// </summary>
	private void ShowDowloadingError()
	{
		this.innerContent.SetActive(false);
		this.downloadingStuff.SetActive(false);
		this.tfDownloadLabelError.text = LocalizationManager.Instance.GetLocaleString("tier_download_error");
		this.tfRetryBtnLabel.text = LocalizationManager.Instance.GetLocaleString("network_error_retry");
		this.downloadingStuffError.SetActive(true);
	}

	private void SetTierSnapSprite(Sprite sprite)
	{
		this.tierSnap.sprite = sprite;
	}

	/// <summary>
	/// Does nothing when there is no logo image or no sprite, so an earlier logo stays in place.
	/// </summary>
	private void SetTierLogoSprite(Sprite sprite)
	{
		if (this.tierLogo != null && sprite != null)
		{
			this.tierLogo.sprite = sprite;
			this.tierLogo.gameObject.SetActive(true);
			this.tierLogo.SetNativeSize();
		}
	}

	/// <summary>
	/// Ignored while the toggle animation is running; otherwise the current visibility of the
	/// description decides which way to swap.
	/// </summary>
	public void Signal_OnStarsInfoRelease()
	{
		if (this.starsDescriptionAnimated)
		{
			return;
		}
		GameAudioManager.Instance.PlaySound("click", false);
		base.StartCoroutine(this.ShowingMedalDescription(this.starsDescriptionGO.activeInHierarchy));
	}

	/// <summary>
	/// Guards in order: input enabled, buttons enabled, not coming soon, content on device. Then
	/// tutorial routing, affordability, rest state, and finally launch as career stage, friend
	/// challenge or regular tier.
	/// </summary>
	public void Signal_OnPressed()
	{
		if (!UIRoot.InputsEnabled)
		{
			return;
		}
		if (!BtnsEnabled)
		{
			return;
		}
		if (this.internalData.isComingSoon)
		{
			return;
		}
		if (!this.internalData.IsTierRedyOnDevice())
		{
			return;
		}
		// Only regular penalty-kick tiers route tutorials. An unfinished goalkeeping tutorial
		// takes over and ends the press; the free-kick tutorial state is entered but the launch
		// still goes on.
		if (this.internalData.gameplayType == GameManager.GameplayTypes.Penaltykick && !this.IsForCareer && !this.IsForChallenge)
		{
			if (Manager<TutorialManager>.Get().IsInTutorial() && !Manager<TutorialManager>.Get().GetStateDone(typeof(GoalkeepingTutorial)))
			{
				Manager<TutorialManager>.Get().GoToState(typeof(GoalkeepingTutorial));
				return;
			}
			if (Manager<TutorialManager>.Get().IsInTutorial() && !Manager<TutorialManager>.Get().GetStateDone(typeof(MatchWithBotFreeKicks)))
			{
				Manager<TutorialManager>.Get().GoToState(typeof(MatchWithBotFreeKicks));
			}
		}
		bool isExternal = this.internalData.package != StagePackage.Local;
		// Uses the career stage fee for career cards. When the player cannot afford it, an open
		// shop popup is told about the shortfall; otherwise the shop page opens on the coins area.
		if (!PlayerData.Instance.CanAfford(CostData.CurrencyType.SoftCurrency, (!this.IsForCareer) ? this.internalData.entryFee : this.careerStageData.entryFee))
		{
			UIPopup frontPopup = UIManager.Instance.FrontPopup;
			if (frontPopup != null)
			{
				UIShopPopup shopPopup = frontPopup.GetComponent<UIShopPopup>();
				if (shopPopup != null)
				{
					shopPopup.OnNotEnoughSoftCurrency();
				}
				else
				{
					UIShopScrollerPage.areaToBeShownAtStartup = "Coins";
					UIShopScrollerPage.shopOpenedFromFooter = false;
					UIManager.Instance.PushPopup("ShopScrollerPage");
				}
			}
			else
			{
				UIShopScrollerPage.areaToBeShownAtStartup = "Coins";
				UIShopScrollerPage.shopOpenedFromFooter = false;
				UIManager.Instance.PushPopup("ShopScrollerPage");
			}
			return;
		}
		// Checked after the shop redirect, so a card that is flipped or turning can still open the
		// shop but never launches.
		if (this.tierRotState != UITierItem.TierRotState.Normal)
		{
			return;
		}
		GameAudioManager.Instance.PlaySound("click", false);
		if (this.IsForCareer)
		{
			if (PlayWithFriendsManager.Instance.ChallengeActive)
			{
				PlayWithFriendsManager.Instance.ChallengeActive = false;
			}
			GameManager.Instance.CurrentCareerStageData = this.careerStageData;
			// Career launches always use multiPlayerTierId here, and the stage name to load comes
			// from that tier.
			GameManager.Instance.CurrentTierId = this.careerStageData.multiPlayerTierId;
			TierData tierData = ConfigurationManager.Instance.tiersData[GameManager.Instance.CurrentTierId];
			UIMatchMakingPage.StageToLoad = tierData.stageName;
			UIMatchMakingPage.StageIsExternal = (tierData.package != StagePackage.Local);
			UIRoot.Instance.RemoveCareerTierPanel();
			CareerManager careerManager = CareerManager.Instance;
			careerManager.StageStarsBeforeGame = this.careerStageData.stars;
			// The next stage is marked locked when this stage was never played before or when
			// there is no next stage; NextStageWas is recorded only when a next stage exists.
			careerManager.NextStageWasLocked = (!this.careerStageData.AlreadyPlayed() || careerManager.GetNextStage(this.careerStageData) == null);
			if (careerManager.GetNextStage(this.careerStageData) != null)
			{
				careerManager.NextStageWas = careerManager.GetNextStage(this.careerStageData).ID;
			}
			GameManager.Instance.StartGameplay(tierData, tierData.id);
		}
		else if (this.IsForChallenge)
		{
			// Starts the friend cooldown, using a number of seconds read from the
			// challengeFriendCooldown general parameter with 60 passed in the call, then sends the
			// request and queues the sent notification.
			PlayWithFriendsManager.Instance.SetFriendCooldown(GameManager.Instance.ChallengingFriendInfo.user_id, DateTime.Now.AddSeconds((double)ConfigurationManager.Instance.GetGeneralParameter("challengeFriendCooldown", 60)));
			PlayWithFriendsManager.Instance.SendMatchWithFriendsRequest(GameManager.Instance.ChallengingFriendInfo.user_id, this.internalData.id);
			NotificationsManager.Instance.EnqueueNotification(new ChallangeSentNotifData(GameManager.Instance.ChallengingFriendInfo, 0, 2f));
			if (SoccerAnalyticsEvents.Instance != null)
			{
				SoccerAnalyticsEvents.Instance.OnFacebookChallengeSend(this.internalData.gameplayType.Equals(GameManager.GameplayTypes.Penaltykick), this.internalData.id);
			}
			if (SoccerAdjust.Instance != null)
			{
				SoccerAdjust.Instance.OnPlayWithFriendChallengeSent();
			}
			// First returns to the career or main page. Then, depending on where the challenge
			// page was opened from, it may go on to the play-with-friends page or push the
			// leaderboard popup on top.
			if (GameManager.isInCareerMode || GameManager.wasInCareerModeBefore)
			{
				GameManager.Instance.OnChangingToPage("Career3DPage", false);
				UIManager.Instance.GoToPage("Career3DPage");
			}
			else
			{
				GameManager.Instance.OnChangingToPage("MainPage", false);
				UIManager.Instance.GoToPage("MainPage");
			}
			if (UIChallengeTiersPage.backTo.Equals("PlayWithFriendsPage"))
			{
				UIPlayWithFriendsPage.requestedSection = UIPlayWithFriendsPage.Sections.playSection;
				GameManager.Instance.OnChangingToPage("PlayWithFriendsPage", false);
				UIManager.Instance.GoToPage("PlayWithFriendsPage");
			}
			else if (UIChallengeTiersPage.backTo.Equals("LeaderboardPopup"))
			{
				UILeaderboardPopup.NoEnterAnim = true;
				UIManager.Instance.PushPopup("LeaderboardPopup");
			}
		}
		else
		{
			if (PlayWithFriendsManager.Instance.ChallengeActive)
			{
				PlayWithFriendsManager.Instance.ChallengeActive = false;
			}
			GameManager.Instance.CurrentTierId = this.internalData.id;
			UIMatchMakingPage.StageToLoad = this.internalData.stageName;
			UIMatchMakingPage.StageIsExternal = isExternal;
			int tierId = this.internalData.id;
			GameManager.Instance.StartGameplay(this.internalData, tierId);
			// For tutorial or default off-game types it goes straight to the in-game page;
			// otherwise it only hides the scroller.
			if (GameManager.Instance.GameplayTypeForOffgame == GameManager.GameplayTypes.Tutorial || GameManager.Instance.GameplayTypeForOffgame == default(GameManager.GameplayTypes))
			{
				Manager<UIManager>.Get().GoToPage("IngamePage");
			}
			else
			{
				this.tiersScroller.SetActive(false);
			}
			// Needs a non-null tiersScroller, so regular cards must be set up through Setup with a
			// scroller object.
			UITiersPage.GoneInPlaying = true;
			this.tiersScroller.GetComponent<UITiersScroller>().SaveLastScrollerIdx();
		}
	}

	/// <summary>
	/// Uses UIRoot.IsInputValid, unlike Signal_OnPressed, and starts the flip only from the Normal
	/// state.
	/// </summary>
	public void Signal_OnInfoPressed()
	{
		if (!UIRoot.IsInputValid)
		{
			return;
		}
		if (!BtnsEnabled)
		{
			return;
		}
		if (this.tierRotState == UITierItem.TierRotState.Normal)
		{
			GameAudioManager.Instance.PlaySound("click", false);
			this.StartRotToInfoes();
		}
	}

	public void Signal_OnCloseInfoPressed()
	{
		if (this.tierRotState == UITierItem.TierRotState.Infoes)
		{
			GameAudioManager.Instance.PlaySound("click", false);
			this.StartRotToNormal();
		}
	}

	private void OnTierStageLoaded()
	{
	}

	private void OnTierStageLoading(float fPercent)
	{
	}

	/// <summary>
	/// Both directions play the same two clips. The state decides which face SwapCardForInfo shows
	/// when the first clip ends.
	/// </summary>
	private void StartRotToNormal()
	{
		this.tierRotState = UITierItem.TierRotState.RotatingToNormal;
		this.anim.Play("tier_rot_to_infoes");
	}

	private void StartRotToInfoes()
	{
		this.tierRotState = UITierItem.TierRotState.RotatingToInfoes;
		this.anim.Play("tier_rot_to_infoes");
	}

	/// <summary>
	/// true hides the card face and its main button so the info face behind shows; false brings
	/// them back.
	/// </summary>
	private void SwapCardForInfo(bool showInfo)
	{
		if (showInfo)
		{
			this.rootGo.SetActive(false);
			this.button.gameObject.SetActive(false);
		}
		else
		{
			this.rootGo.SetActive(true);
			this.button.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Polled each frame. When the first half-turn clip reaches normalizedTime 1, it starts the
	/// second clip and swaps faces. When the second clip reaches its end, the rest state is set.
	/// </summary>
	private void UpdateRotation()
	{
		if (this.tierRotState == UITierItem.TierRotState.RotatingToInfoes)
		{
			if (this.anim.IsPlaying("tier_rot_to_infoes"))
			{
				if (this.anim["tier_rot_to_infoes"].normalizedTime >= 1f)
				{
					this.anim.Play("tier_rot_to_infoes2");
					this.SwapCardForInfo(true);
				}
			}
			else if (this.anim.IsPlaying("tier_rot_to_infoes2") && this.anim["tier_rot_to_infoes2"].normalizedTime >= 1f)
			{
				// A scroller change during the turn sets haveToRestoreRot, and the card flips back
				// at once.
				this.tierRotState = UITierItem.TierRotState.Infoes;
				if (this.haveToRestoreRot)
				{
					this.StartRotToNormal();
				}
			}
		}
		else if (this.tierRotState == UITierItem.TierRotState.RotatingToNormal)
		{
			if (this.anim.IsPlaying("tier_rot_to_infoes"))
			{
				if (this.anim["tier_rot_to_infoes"].normalizedTime >= 1f)
				{
					this.anim.Play("tier_rot_to_infoes2");
					this.SwapCardForInfo(false);
				}
			}
			else if (this.anim.IsPlaying("tier_rot_to_infoes2") && this.anim["tier_rot_to_infoes2"].normalizedTime >= 1f)
			{
				// Clearing the flag here keeps an old request from flipping a later opening of the
				// info face.
				this.tierRotState = UITierItem.TierRotState.Normal;
				this.haveToRestoreRot = false;
			}
		}
	}

	/// <summary>
	/// Career cards take the snapshot from the stage's info image id and get no logo. A null sprite
	/// shows the loader only while imagesReady is false and hides both pictures.
	/// </summary>
	private void SetupTierImages()
	{
		UIData uiData = Manager<UIData>.Get();
		Sprite sprite = (!this.IsForCareer) ? uiData.GetTierSnapSprite(this.internalData) : uiData.GetTierSnapSprite(this.careerStageData.infoImageId);
		if (sprite != null)
		{
			this.imagesReady = true;
			this.tierSnap.gameObject.SetActive(true);
			this.SetTierSnapSprite(sprite);
			if (!this.IsForCareer)
			{
				Sprite tierLogoSprite = uiData.GetTierLogoSprite(this.internalData);
				if (tierLogoSprite != null)
				{
					this.SetTierLogoSprite(tierLogoSprite);
				}
			}
			this.iconLoadingImages.SetActive(false);
			if (this.textLoading != null)
			{
				this.textLoading.gameObject.SetActive(false);
			}
		}
		else
		{
			this.iconLoadingImages.SetActive(!this.imagesReady);
			this.tierLogo.gameObject.SetActive(false);
			if (this.textLoading != null)
			{
				this.textLoading.gameObject.SetActive(!this.imagesReady);
				this.textLoading.text = LocalizationManager.Instance.GetLocaleString("menu_updating");
			}
			this.tierSnap.gameObject.SetActive(false);
		}
	}

	private void SetupMinigameImages()
	{
	}

	/// <summary>
	/// Speeds both half-turn clips up 3.5 times and starts with the card content showing and both
	/// download panels hidden.
	/// </summary>
	private void Awake()
	{
		this.myCanvasGroup = base.GetComponent<CanvasGroup>();
		this.anim["tier_rot_to_infoes"].speed = 3.5f;
		this.anim["tier_rot_to_infoes2"].speed = 3.5f;
		this.innerContent.SetActive(true);
		this.downloadingStuff.SetActive(false);
		this.downloadingStuffError.SetActive(false);
	}

	/// <summary>
	/// If the card was disabled mid-flip, the animation never finished, so the flip is completed at
	/// once: the face is swapped, the rest state is set, and the second clip is sampled at its last
	/// frame and stopped.
	/// </summary>
	private void OnEnable()
	{
		if (this.tierRotState != UITierItem.TierRotState.Normal && this.tierRotState != UITierItem.TierRotState.Infoes)
		{
			if (this.tierRotState == UITierItem.TierRotState.RotatingToInfoes)
			{
				this.SwapCardForInfo(true);
				this.tierRotState = UITierItem.TierRotState.Infoes;
			}
			else if (this.tierRotState == UITierItem.TierRotState.RotatingToNormal)
			{
				this.SwapCardForInfo(false);
				this.tierRotState = UITierItem.TierRotState.Normal;
			}
			this.anim.Play("tier_rot_to_infoes2");
			this.anim["tier_rot_to_infoes2"].normalizedTime = 1f;
			this.anim.Sample();
			this.anim.Stop();
		}
	}

	/// <summary>
	/// Regular tier cards with data check every frame whether their content is on the device; the
	/// flip state machine runs for all cards.
	/// </summary>
	private void Update()
	{
		if (!this.IsForCareer && this.internalData != null)
		{
			// Missing content dims the whole card to 70% alpha, hides the pictures and turns the
			// loader at 150 degrees per second of master time.
			if (!this.internalData.IsTierRedyOnDevice())
			{
				if (this.myCanvasGroup != null)
				{
					this.myCanvasGroup.alpha = 0.7f;
				}
				this.tierSnap.gameObject.SetActive(false);
				this.tierLogo.gameObject.SetActive(false);
				this.iconLoadingImages.gameObject.SetActive(true);
				if (this.textLoading != null)
				{
					this.textLoading.gameObject.SetActive(true);
					this.textLoading.text = LocalizationManager.Instance.GetLocaleString("menu_updating");
				}
				this.iconLoadingImages.transform.Rotate(-Vector3.forward, TimeManager.Instance.MasterSource.DeltaTime * 150f, Space.Self);
			}
			else
			{
				if (this.myCanvasGroup != null)
				{
					this.myCanvasGroup.alpha = 1f;
				}
				// The loader being active marks the frame content became ready, so images are
				// reloaded once. If the sprite is still missing, SetupTierImages turns the loader
				// back on and the next frame tries again.
				if (this.iconLoadingImages.gameObject.activeSelf)
				{
					this.iconLoadingImages.gameObject.SetActive(false);
					if (this.textLoading != null)
					{
						this.textLoading.gameObject.SetActive(false);
					}
					this.SetupTierImages();
				}
			}
		}
		this.UpdateRotation();
	}
}
