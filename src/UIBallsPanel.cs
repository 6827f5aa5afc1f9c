/*
 * Runs the balls customization panel. When shown, it hides the 3D scene, creates or refreshes a
 * currency bar, writes the bonus text for each ball category, fills a scroller with sorted balls
 * and starts an Animator-driven enter. Update polls the Animator. While checkIfEnterFinished is
 * set, back and info buttons are blocked. Once exiting is set, the panel is removed when the
 * animator reaches the PopupStart state. Separately, ShowPerkFeedback starts a particle effect
 * that Update tweens toward the icon matching the ball's rarity. Messages about the shop popup
 * hide and restore heavy elements through a nesting counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Soccer;
using UnityEngine;
using UnityEngine.UI;
using Soccer.Lighting;

public class UIBallsPanel : MonoBehaviour, AssetBundleDownloadsManager.IListener
{
	/// <summary>
	/// When true, OnShow plays no sound, jumps the animator to the end of PopupEnter and clears
	/// checkIfEnterFinished so input works at once. Signal_OnHide resets it to false.
	/// </summary>
	public static bool NoEnterAnim = false;


	public GameObject currencyBarPrefab;
	public RectTransform currencyBarPlaceholder;
	/// <summary>
	/// Instantiated from currencyBarPrefab on the first show and reused on later shows.
	/// </summary>
	[HideInInspector] public UICurrencyBar currencyBar;
	
	public RectTransform customizeFooterPlaceholder;
	public GameObject PerkFeedback;
	public GameObject PerkFeedbackCommonIcon;
	public GameObject PerkFeedbackCommonGlowBg;
	public GameObject PerkFeedbackPremiumIcon;
	public GameObject PerkFeedbackPremiumGlowBg;
	public GameObject PerkFeedbackVipIcon;
	public GameObject PerkFeedbackVipGlowBg;
	/// <summary>
	/// These three are chosen per rarity by ShowPerkFeedback. While perkIconToReach is still null,
	/// no feedback has started and UpdatePerksFeedbacksAnim returns at once.
	/// </summary>
	private GameObject	perkGlowToUse;
	private GameObject	perkIconToReach;
	private Text		perkTextToUse;
	
	public Text tfTitle;
    public Text tfValueStandard;
    public Text tfValuePremium;
    public Text tfValueVip;
    public Text tfGetMoreButtonLabel;
    public Text tfGetMoreDescription;
    public RectTransform BallsRectTransform;

    public GameObject BallsSection;
    public GameObject ballItemContainerPrefab;
    public Button btInfoBall;
    public Button btGet;

    /// <summary>
    /// Hidden while the shop popup covers this panel and shown again when it leaves, governed by
    /// disableElementsCounter.
    /// </summary>
    public List<GameObject> disactivablesElements;
    public Animator anim;
	public ContentScrollerUI newScroller;

    /// <summary>
    /// Compared against fullPathHash in Update. The exit is treated as finished once the animator
    /// is back in PopupStart.
    /// </summary>
    static int pageEnterId = Animator.StringToHash("Base Layer.PopupEnter");
    static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");

    /// <summary>
    /// Static, so all instances share it. ClosePopupInternal sets it and Signal_OnShow clears it.
    /// While set, back, shop and close requests are ignored.
    /// </summary>
    public static bool exiting = false;
    
    /// <summary>
    /// Keeps OnStartRemoveBallsPanel to one send per show: ClosePopupInternal sends it and sets
    /// this flag, so Signal_OnHide sends it only when the panel was hidden by another path.
    /// </summary>
    private bool startRemoveMsgSent;
    private int disableElementsCounter;
    /// <summary>
    /// True from Signal_OnShow until Update sees the PopupEnter state reach normalized time 1.
    /// </summary>
    private bool checkIfEnterFinished;
    private bool isInitialized;
    private Animation ballsSectionAnim;
	
    private float howManyBallItemsOnScreen;
    private List<BallObj> scrollerEntries;

    

    /// <summary>
    /// The savable ball list category.
    /// </summary>
    private BallJsonData.BallCategory SavedBallCategoryTab;

    private Coroutine fillBallsScrollerCoroutine;
    
    PromoManager.PromoBtnData promoBtnData;
	
	private float	perkSpeedCommon;
	private float	perkCommonDisableTime;
	private bool	perkCommonTxtAnimDone;
	public Color	ParticlesColorCommon;
	public Color	ParticlesColorRare;
	public Color	ParticlesColorVip;
	public ParticleSystem PerkParticles_01;
	public ParticleSystem PerkParticles_02;

	public Scrollbar scrollBar;
	public RectTransform itemsParent;
	private float howManyItemsOnScreen;

	/// <summary>
	/// Only acts once the bar exists. It always enables interface updates, and it turns on one lerp
	/// flag for a HardCurrency or SoftCurrency cost.
	/// </summary>
	public void EnableCurrencyBar(CostData.CurrencyType costType)
	{
		if (currencyBar != null)
		{
			currencyBar.updateInterfaceEnabled = true;

			if (costType == CostData.CurrencyType.HardCurrency)
			{
				currencyBar.LerpingSoftCurrencyEnabled = true;
			}
			else if (costType == CostData.CurrencyType.SoftCurrency)
			{
				currencyBar.LerpingHardCurrencyEnabled = true;
			}
		}
	}

    /// <summary>
    /// Forwards the back action only once the enter animation has finished. Signal_OnBackRelease
    /// repeats these checks along with the input check.
    /// </summary>
    protected void OnBackButtonAction()
    {
        if (exiting)
        {
            return;
        }

        if (!checkIfEnterFinished)
        {
            Signal_OnBackRelease();
        }
    }

    public void OnShow()
    {
        Signal_OnShow();
    }
    
	/// <summary>
	/// Ignored while a feedback is already visible. Normal, premium, and vip or legendary each set
	/// the particle colour, glow, target icon and value text. Other categories keep the targets
	/// from the previous call.
	/// </summary>
	public void ShowPerkFeedback(Vector3 kPos, BallJsonData.BallCategory eRarity)
	{
		if(PerkFeedback.activeSelf == true)
		{
			return;			
		}
		
		if(eRarity == BallJsonData.BallCategory.normal)
		{
			ParticleSystem.MainModule settings = PerkParticles_01.main;		
			settings.startColor = ParticlesColorCommon;
			
			ParticleSystem.MainModule settings2 = PerkParticles_02.main;
			settings2.startColor = ParticlesColorCommon;

			perkGlowToUse	= PerkFeedbackCommonGlowBg;
			perkIconToReach	= PerkFeedbackCommonIcon;
			perkTextToUse	= tfValueStandard;
		}
		else if(eRarity == BallJsonData.BallCategory.premium)
		{
			ParticleSystem.MainModule settings = PerkParticles_01.main;		
			settings.startColor = ParticlesColorRare;
			
			ParticleSystem.MainModule settings2 = PerkParticles_02.main;
			settings2.startColor = ParticlesColorRare;
			
			perkGlowToUse	= PerkFeedbackPremiumGlowBg;
			perkIconToReach	= PerkFeedbackPremiumIcon;
			perkTextToUse	= tfValuePremium;
		}
		else if(eRarity == BallJsonData.BallCategory.vip || eRarity == BallJsonData.BallCategory.legendary)
		{
			ParticleSystem.MainModule settings = PerkParticles_01.main;		
			settings.startColor = ParticlesColorVip;
			
			ParticleSystem.MainModule settings2 = PerkParticles_02.main;
			settings2.startColor = ParticlesColorVip;
			
			perkGlowToUse	= PerkFeedbackVipGlowBg;
			perkIconToReach	= PerkFeedbackVipIcon;
			perkTextToUse	= tfValueVip;
		}
		
		PerkFeedback.transform.position = new Vector3(kPos.x, kPos.y, PerkFeedback.transform.parent.position.z);//this ensures the particles don't go behind of the other panels
		PerkFeedback.SetActive(true);
		PerkFeedback.GetComponent<ParticleSystem>().Play();
		
		// Restarts the speed ramp from zero and the 2-second auto-hide timer for this feedback.
		perkSpeedCommon 		= 0f;
		perkCommonDisableTime	= 0f;

		perkCommonTxtAnimDone	= false;
		
		// The glow stays hidden until the effect reaches its icon in UpdatePerksFeedbacksAnim.
		perkGlowToUse.SetActive(false);
	}
	
	/// <summary>
	/// Called every frame from Update. The speed eases toward 8, and the position moves by a
	/// fraction deltaTime*speed*2 of the remaining gap. At 60 fps the first frame gives speed =
	/// Lerp(0, 8, 0.0167) ≈ 0.13 and a step of about 0.0044 of the gap, so the motion starts slow
	/// and accelerates.
	/// </summary>
	private void UpdatePerksFeedbacksAnim()
	{
		if(perkIconToReach == null)
		{
			return;
		}
		
		if(PerkFeedback.activeSelf == true)
		{
			// The object is switched off 2 seconds after ShowPerkFeedback, whether or not it has
			// reached the icon.
			perkCommonDisableTime += Time.deltaTime;
			if(perkCommonDisableTime >= 2f)
			{
				PerkFeedback.SetActive(false);
			}
		}
		
		Vector3 kUIPanelPos = perkIconToReach.transform.position;
		
		if(PerkFeedback.activeSelf == true && PerkFeedback.transform.position != tfValueStandard.transform.position)
		{
			perkSpeedCommon = Mathf.Lerp(perkSpeedCommon, 8f, Time.deltaTime * 1f);
			
			Vector3 kTweenedPos = Vector3.Lerp(PerkFeedback.transform.position, kUIPanelPos, Time.deltaTime * perkSpeedCommon * 2f);
			kTweenedPos = new Vector3(kTweenedPos.x, kTweenedPos.y, PerkFeedback.transform.parent.position.z);//this ensures the particles don't go behind of the other panels
			PerkFeedback.transform.position = kTweenedPos;
			float fDistance = Vector3.Distance(PerkFeedback.transform.position, new Vector3(kUIPanelPos.x, kUIPanelPos.y, PerkFeedback.transform.parent.position.z));
			// Within 0.1 units the text animation and glow fire once per feedback, and the
			// particles stop. The object stays active until the 2-second timeout.
			if(fDistance < 0.1f)
			{
				if(perkCommonTxtAnimDone == false)
				{
					perkCommonTxtAnimDone = true;
					
					// Rewinds the text animation through GameUtils.Reset before replaying it, so
					// repeated feedbacks restart it from the beginning.
					GameUtils.Reset(perkTextToUse.GetComponent<Animation>());
					perkTextToUse.GetComponent<Animation>().Play();
					perkGlowToUse.SetActive(true);
				}
				
				PerkFeedback.GetComponent<ParticleSystem>().Stop();
			}
		}
	}

    private void Signal_OnShow()
    {
	    UI3DManager.Get().HideScene(true);
	    LightingManager.Instance.SetState(LightStates.None);
	    
		PerkFeedback.SetActive(false);
		PerkFeedbackCommonGlowBg.SetActive(false);
		PerkFeedbackPremiumGlowBg.SetActive(false);
		PerkFeedbackVipGlowBg.SetActive(false);
		
        // The forced call zeroes the nesting counter, so elements hidden by a shop popup that
        // never sent its removal message are shown again.
        ReEnableElementsForFPS(true);

        if (currencyBar == null)
        {
            GameObject currencybar = Instantiate(currencyBarPrefab);
            RectTransform cBar = currencybar.GetComponent<RectTransform>();
            cBar.SetParent(currencyBarPlaceholder, false);
            cBar.localPosition = Vector3.zero;
            cBar.localScale = Vector3.one;

            currencyBar = currencybar.GetComponent<UICurrencyBar>();

            currencyBar.transform.SetAsFirstSibling();
        }

        currencyBar.UpdateCurrencyBar();

        FooterManager.Instance.HideBar();

        // The currency plus buttons are enabled only when the server is connected and the login is
        // not in offline mode.
        bool showCurrencyButtons = ServerConnection.Instance.IsConnected() && !PlayerData.Instance.loginData.offlineMode;
        if (!showCurrencyButtons)
        {
            currencyBar.DisableSoftCurrencyPlusButton();
            currencyBar.DisableHardCurrencyPlusButton();
        }
        else
        {
            currencyBar.EnableSoftCurrencyPlusButton();
            currencyBar.EnableHardCurrencyPlusButton();
        }

        // The clip speeds are set only once, on the first show.
        if (!isInitialized)
        {
            ballsSectionAnim = BallsSection.GetComponent<Animation>();
            ballsSectionAnim["shop_section_enter"].speed = 3.0f;
            ballsSectionAnim["shop_section_exit"].speed = 4.0f;

            isInitialized = true;
        }

		tfTitle.text				= LocalizationManager.Instance.GetLocaleString("menu_balls");
		tfGetMoreDescription.text 	= LocalizationManager.Instance.GetLocaleString("balls_get_it");
		tfGetMoreButtonLabel.text 	= LocalizationManager.Instance.GetLocaleString("balls_get_it");
		
		SetupCategoryDescription();

        ballsSectionAnim.Play("shop_section_enter");
        BallsSection.SetActive(true);
        ballsSectionAnim.Stop();

        if (!NoEnterAnim)
        {
            GameAudioManager.Instance.PlaySound("menu_panel");
        }
        startRemoveMsgSent = false;
        checkIfEnterFinished = true;

        // Signal_OnShow sets the "entering" flag true and ClosePopupInternal sets it false, which
        // drives the animator toward PopupStart for the exit.
        anim.SetBool("entering", true);

        if (NoEnterAnim)
        {
            anim.Play("PopupEnter", 0, 1.0f);
            checkIfEnterFinished = false;
        }
        else
        {
            anim.Play("PopupStart", 0, 0.0f);
			// Evaluates the animator at zero time so that GetCurrentAnimatorStateInfo on the next
			// call reports the state just played.
			anim.Update( 0.0f );
        }

        // Passes the current state's duration in seconds to the scroller. For example, a 0.6 s
        // state at speed 2 gives a wait of 0.3.
        SetupBallSection(anim.GetCurrentAnimatorStateInfo(0).length / anim.GetCurrentAnimatorStateInfo(0).speed);
        StartCoroutine(PrepareCanvas());
	    
        // Lets the page underneath react. DontRequireReceiver avoids an error when it has no
        // handler.
        UIManager.Instance.ActivePage.SendMessage("OnBallsPanelAppeared", SendMessageOptions.DontRequireReceiver);
        exiting = false;
        
        SoccerAnalyticsEvents.Instance.OnUICustomizationEnter("BallsPage");

    }

    /// <summary>
    /// Maps the category values 0, 1 and 2 to the standard, premium and vip labels. Each label's
    /// localization key is built from the category's prize name in lower case. In the localized
    /// string, "$" becomes the bonus value and every "-" is removed. For example, a prize string of
    /// Coins and a bonus of 10 look up "balls_coins_bonus", and "+$" becomes "+10".
    /// </summary>
    public void SetupCategoryDescription()
    {
	    BallsManager ballsManager = Manager<BallsManager>.Get();
	    for (int i = 0; i < 3; i++)
	    {
		    BallJsonData.BallCategory category = (BallJsonData.BallCategory)i;
			int collected = Manager<BallsManager>.Get().GetCollectedBallsOfCategory(category).Count;
		    int total = Manager<BallsManager>.Get().GetBallListByCategory(category).Count;
		    float bonus = ballsManager.BallBonusesValues[category];
		    BallCategoryBonus categoryBonus = ConfigurationManager.Instance.ballsBonusDictionary[category];

		    Text textToShow = i == 0 ? tfValueStandard : (i == 1 ? tfValuePremium : tfValueVip);
		    textToShow.text		= LocalizationManager.Instance.GetLocaleString("balls_" + categoryBonus.prize.ToString().ToLower() + "_bonus");
		    textToShow.text		= textToShow.text.Replace("$", bonus.ToString());
		    textToShow.text		= textToShow.text.Replace("-", string.Empty);
	    }
    }

    public void OnHide()
    {
		Signal_OnHide();
    }

    /// <summary>
    /// StopAllCoroutines ends a PrepareCanvas fade that is still running. The hub page re-enables
    /// its own elements after the remove messages are sent.
    /// </summary>
    private void Signal_OnHide()
    {
	    UIHubPage.goingToCustomizePanel = false;
        PerkFeedback.SetActive(false);
        PerkFeedbackCommonGlowBg.SetActive(false);
        PerkFeedbackPremiumGlowBg.SetActive(false);
        PerkFeedbackVipGlowBg.SetActive(false);
		
        StopAllCoroutines();

        NoEnterAnim = false;
        if (!startRemoveMsgSent)
        {
            UIManager.Instance.ActivePage.SendMessage("OnStartRemoveBallsPanel", SendMessageOptions.DontRequireReceiver);
        }

        UIManager.Instance.ActivePage.SendMessage("OnBallsPanelRemoved", SendMessageOptions.DontRequireReceiver);

        UIHubPage hubPage = UIManager.Instance.ActivePage.GetComponent<UIHubPage>();
        if (hubPage != null)
        {
            hubPage.EnableElementsAfterPanel();
        }

		// Clears the scroller's children so the next show can rebuild them through
		// SetupBallSection.
		newScroller.DisableAllChildren();
    }

    /// <summary>
    /// Requires valid UI input, no exit in progress and a finished enter animation. Otherwise the
    /// release is ignored without playing a sound.
    /// </summary>
    public void Signal_OnBackRelease()
    {
        if (!UIRoot.IsInputValid)
        {
            return;
        }

        if (exiting)
        {
            return;
        }

        if (checkIfEnterFinished)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("click");
        StopFillBallsScrollerCoroutine();
        ClosePopupInternal();
    }

    public void Signal_OnWantMoreBagsRelease()
    {
        Signal_OnShopBagRelease();
    }

    /// <summary>
    /// Sets static flags on the shop popup so it opens on the Bags area and marks this panel as the
    /// place to return to, then pushes the shop page.
    /// </summary>
    public void Signal_OnShopBagRelease()
    {
        if (!UIRoot.IsInputValid)
        {
            return;
        }

        if (exiting)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("click");
        UIShopPopup.gotoBags = true;
        UIShopPopup.FromBallsPanel = true;
        UIShopPopup.backToBallsPanel = true;
        UIShopScrollerPage.areaToBeShownAtStartup = "Bags";
        UIShopScrollerPage.shopOpenedFromFooter = false;

        UIManager.Instance.PushPopup("ShopScrollerPage");
    }

    /// <summary>
    /// Like Signal_OnBallsInfoRelease, this is blocked until the enter animation finishes, but it
    /// does not check exiting.
    /// </summary>
    public void Signal_OnBallsBonusInfo()
    {
        if (!UIRoot.IsInputValid)
        {
            return;
        }

        if (checkIfEnterFinished)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("click");
        UIRoot.Instance.ShowBallsBonusPanel();
    }

    public void Signal_OnBallsInfoRelease()
    {
        if (!UIRoot.IsInputValid)
        {
            return;
        }

        if (checkIfEnterFinished)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("click");
        UIRoot.Instance.ShowInfoBallsPanel();
    }

    /// <summary>
    /// These four handlers follow the shop popup's lifecycle. The currency bar is hidden while the
    /// shop shows, and the heavy elements are toggled through the counter.
    /// </summary>
    void OnShopPopupAppearing()
    {
        currencyBar.gameObject.SetActive(false);
    }

    void OnShopPopupAppeared()
    {
        DisableElementsForFPS();
    }

    void OnStartRemoveShopPopup()
    {
        ReEnableElementsForFPS();
    }

    void OnShopPopupRemoved()
    {
        currencyBar.gameObject.SetActive(true);
        currencyBar.UpdateCurrencyBar();
    }

    /// <summary>
    /// Each call adds one level of nesting. For example, two disables followed by one
    /// ReEnableElementsForFPS leave the counter at 1 and the elements stay hidden.
    /// </summary>
    void DisableElementsForFPS()
    {
        disableElementsCounter++;
        int lenght = disactivablesElements.Count;
        for (int i = 0; i < lenght; i++)
        {
            disactivablesElements[i].SetActive(false);
        }
    }

    void ReEnableElementsForFPS(bool forced = false)
    {
        if (forced)
        {
            disableElementsCounter = 0;
        }
        else
        {
            disableElementsCounter--;
        }

        // The counter is clamped back to 0, so an extra re-enable cannot drive it negative and
        // unbalance later disables.
        if (disableElementsCounter <= 0)
        {
            int lenght = disactivablesElements.Count;
            for (int i = 0; i < lenght; i++)
            {
                disactivablesElements[i].SetActive(true);
            }

            disableElementsCounter = 0;
        }
    }

    /// <summary>
    /// Returns 0 for every category.
    /// </summary>
    int GetLastBallsScrollerActiveIdx(BallJsonData.BallCategory ballCategory)
    {
        return 0;
    }

    BallJsonData.BallCategory GetSavedBallCategoryTab()
    {
        return SavedBallCategoryTab;
    }

    void SetSavedBallCategortyTab(BallJsonData.BallCategory ballCategory)
    {
        SavedBallCategoryTab = ballCategory;
    }

    /// <summary>
    /// Starts the exit only. The actual removal happens in Update once the animator reaches
    /// PopupStart.
    /// </summary>
    void ClosePopupInternal()
    {
        if (exiting)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("menu_panel");
        UIManager.Instance.ActivePage.SendMessage("OnStartRemoveBallsPanel", SendMessageOptions.DontRequireReceiver);
        startRemoveMsgSent = true;

        exiting = true;

        anim.SetBool("entering", false);
    }

    void SetupBallSectionFast()
    {
        SetupBallSection();
    }

    /// <summary>
    /// Builds a fresh list on each call. Owned balls come first. Among owned balls, a higher stats
    /// sum sorts first, then a higher category, then a higher level. Unowned balls sort only by
    /// higher category. For example, owned balls with stats sums 30 and 25 order as 30 then 25, and
    /// both come before any unowned ball.
    /// </summary>
    void SetupBallSection( float wait = 0f )
    {
        scrollerEntries = new List<BallObj>();

        var ballList = Manager<BallsManager>.Get().GetBallList();
        
		scrollerEntries.AddRange(ballList);

		scrollerEntries.Sort( delegate( BallObj x, BallObj y )
		{
			int ownedComparason = y.IsOwned().CompareTo(x.IsOwned());
			
			if ( ownedComparason == 0 )
			{
				if(x.IsOwned())
				{
					int xSum = y.getStatsSum().CompareTo(x.getStatsSum());
					
					if ( xSum == 0 )
					{
						int bonuses = y.BallData.category.CompareTo(x.BallData.category);

						if (bonuses == 0)
						{
							return y.Level.CompareTo(x.Level);
						}
						else
						{
							return y.BallData.category.CompareTo(x.BallData.category);
						}
					}
					else
					{
						return xSum;
					}
				}
				else
				{
					return y.BallData.category.CompareTo(x.BallData.category);
				}
			}
			
			//Owned items will be first
			return ownedComparason;
		} );
		
		// The wait is the enter-animation duration passed in by Signal_OnShow, or 0 through
		// SetupBallSectionFast.
		newScroller.Setup(scrollerEntries, wait);
    }
	
	public void OnEquipBall()
	{
		newScroller.UpdateAllChildren();
	}

    /// <summary>
    /// Nulls the handle after stopping the coroutine, so a second call does nothing.
    /// </summary>
    void StopFillBallsScrollerCoroutine()
    {
        if (fillBallsScrollerCoroutine != null)
        {
            StopCoroutine(fillBallsScrollerCoroutine);
            fillBallsScrollerCoroutine = null;
        }
    }

    /// <summary>
    /// Waits one frame, then fades the hub background's "light" image toward clear over 0.5 s. The
    /// lerp factor 1 - t/duration grows from 0, and each frame it is applied to the already faded
    /// colour. Halfway through, the factor is 0.5, and the last pass has a factor of 1 or more,
    /// which ends at Color.clear.
    /// </summary>
    IEnumerator PrepareCanvas()
    {
        yield return null;
        Image light = UIBackgroundController.Instance.hubElementsGO.transform.GetChild(0).Find("light").GetComponent<Image>();

        float duration = 0.5f;
        float t = duration;
        while (t > 0)
        {
            t -= Time.smoothDeltaTime;
            light.color = Color.Lerp(light.color, Color.clear, 1.0f - (t / duration));
            yield return null;
        }
    }

    /// <summary>
    /// Hides the scrollbar and item parent, then yields a single frame.
    /// </summary>
    IEnumerator FillScroller()
    {
        scrollBar.gameObject.SetActive(false);
        itemsParent.gameObject.SetActive(false);

        int maxBallsNum = scrollerEntries.Count;
        yield return null;
    }

    void Update()
    {
		UpdatePerksFeedbacksAnim();
		
        // The enter counts as finished only when the PopupEnter state reaches normalized time 1.
        if (checkIfEnterFinished && !exiting)
        {
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageEnterId)
            {
                if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
                {
                    checkIfEnterFinished = false;
                }
            }
        }

        // Requests removal from UIRoot on every frame that the animator sits in PopupStart while
        // exiting is set.
        if (exiting)
        {
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
            {
                UIRoot.Instance.RemoveBallsPanel();
            }
        }
    }
    
    /**
	 * IListener
	 */
	public int GetPriority()
	{
		// This is the priority value reported to AssetBundleDownloadsManager.
		return 5;
	}

	public void OnRequestReceived()
	{
	}

	public void OnPackageDownloadStarted(string packageName)
	{
	}

	public void OnPackageDownloadEnded(string packageName, string error)
	{
	}

	public void OnPackageLoadFromCacheStarted(string packageName)
	{
	}

	public void OnPackageLoadFromCacheEnded(string packageName)
	{
	}

	public void OnPackageLoadInRAMStarted(string packageName)
	{
	}

	public void OnPackageLoadInRAMEnded(string packageName)
	{
	}
	
	public void OnCurrentRequestsCompleted(bool newContentDownloaded)
	{
	}

	/// <summary>
	/// This is the only listener callback with a body. It refreshes every scroller child once
	/// content updates are allowed.
	/// </summary>
	public void OnUpdateContentAllowed()
	{
		newScroller.UpdateAllChildren();
	}
}
