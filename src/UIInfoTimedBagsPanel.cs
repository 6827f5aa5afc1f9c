/*
 * Shows an info popup for one timed bag slot and lets the player start its unlock timer, pay hard
 * currency to open it early, or open it once it is ready. OnShow fills the title, prize rows,
 * probability text and footer from the bag data and TimedBagManager. It then resizes the window to
 * the visible rows, picks one of three action buttons and starts the entry animation. Update
 * refreshes the countdown, price and buttons whenever the formatted timer string changes, and
 * removes the panel through UIRoot once the exit animation state is reached. The button handlers
 * read the currentTimedBag and bagItem that OnShow stored.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIInfoTimedBagsPanel : MonoBehaviour {
	
	/// <summary>
	/// Title text and outline colours per bag category, applied to tfTitle and tfTitleOutline in
	/// OnShow; components are 0–1 RGB floats.
	/// </summary>
	public static Color standardTextColor = Color.white;
	public static Color standardOutlineColor = new Color(0.047f, 0.44f, 0.63f);
	public static Color premiumTextColor = Color.white;
	public static Color premiumOutlineColor = new Color(0.64f, 0.074f, 0.074f);
	public static Color vipTextColor = new Color(0.965f, 0.950f, 0f);
	public static Color vipOutlineColor = Color.black;
	
	public static Color redTextColor = new Color(0.965f, 0.1f, 0);
	
	public Animator			anim;

	public RectTransform				windowTransform;
	[Header("Header")]
	public RectTransform				headerTransform;
	public Text							tfTitle;
	public Outline						tfTitleOutline;
	
	public Text							tfTitleDesc;
	public Image						imgBagIcon;
	public GameObject					bagParticles;

	[Header("Content")]
	public RectTransform				contentTransform;
	public RectTransform				firstRowTransform;
	public Image						coinsIcon;
	public Text							tfCoinsDesc;
	public Text							tfCoinsDescText;
	public Image						cardsIcon;
	public Text							tfCardsDesc;
	public RectTransform				secondRowTransform;
	public Image						cashIcon;
	public Text							tfCashDesc;	
	public Text							tfCashDescText;
		
	public RectTransform				thirdRowTransform;
	public Text							tfBagDesc;

	[Header("Footer")]
	public RectTransform				footerTransform;
	public Text							tfOpenBtnLabel;
	public Text							tfOpenBtnValue;
	public Text							tfUnlockBtnLabel;
	public Text							tfUnlockTimerDesc;
	public Text							tfUnlockTimer;
	public Text							tfUnlockAlert;
	public GameObject					btPayToOpen;	
	public GameObject					btUnlock;
	public GameObject					btOpen;

	/// <summary>
	/// One marker object per slot; OnShow hides all of them and shows only the one at
	/// currentTimedBag.slotId, so the array needs at least slotId+1 entries.
	/// </summary>
	public GameObject[]					ArrowPosition;

	/// <summary>
	/// Set by ClosePopupInternal so repeated close requests are ignored, and cleared on each
	/// OnShow; while it is true, Update watches for the exit animation state.
	/// </summary>
	private bool						exiting;
		
	/// <summary>
	/// Full-path hash of the state that Update compares with the base layer's current state to know
	/// when the exit animation has finished.
	/// </summary>
	private static int					pageExitId = Animator.StringToHash("Base Layer.PopupExitEnd");
	
	private TimedBag					currentTimedBag;
	private UITimedBagItem				bagItem;
	
	// ----------------------------------------------
	// PUBLIC METHODS
	// ----------------------------------------------	
	public void OnShow(TimedBag bagSlot, UITimedBagItem timeBagItem)
	{
		// Stored so that Update and the button handlers, which take no parameters, act on the bag
		// that was last shown.
		currentTimedBag = bagSlot;
		bagItem = timeBagItem;
		
		// Different bag skins
		
		tfTitle.text = LocalizationManager.Instance.GetLocaleString("timed_bag_"+bagSlot.data.Category.ToString().ToLower());
		tfTitleDesc.text = LocalizationManager.Instance.GetLocaleString("timed_bags_find_in_tier")+" "+bagSlot.data.TierId;
		imgBagIcon.sprite = Manager<UIData>.Get().GetTimedBadSprite(bagSlot.data.Category);
		// Particles are switched on first, and only the common category turns them off again;
		// premium and vip keep them on with their own emission frequency.
		bagParticles.SetActive(true);
		
		switch(bagSlot.data.Category)
		{
			case BagData.BagCategory.timedCommon:
				bagParticles.SetActive(false);
				tfTitle.color = standardTextColor;
				tfTitleOutline.effectColor = standardOutlineColor;
				break;
			case BagData.BagCategory.timedPremium:
				bagParticles.GetComponent<ImagesDispatcher>().emissionFrequency = 0.4f;
				tfTitle.color = premiumTextColor;
				tfTitleOutline.effectColor = premiumOutlineColor;
				break;
			case BagData.BagCategory.timedVip:
				bagParticles.GetComponent<ImagesDispatcher>().emissionFrequency = 0.2f;
				tfTitle.color = vipTextColor;
				tfTitleOutline.effectColor = vipOutlineColor;
				break;
			default: break;
		}
		
		// Info rows 
		string[] pieces =  bagSlot.data.coinsPrizeDesc.Split(new char[] {'-'});
		// Only the last dash-separated piece is shown after the "up to" prefix, e.g. "100-500"
		// shows "500"; a string without a dash is shown whole.
		tfCoinsDesc.text = pieces[pieces.Length-1];
		tfCoinsDescText.text = LocalizationManager.Instance.GetLocaleString("timed_bag_premium_up_to")+" ";
		tfCardsDesc.text = bagSlot.data.cardsPrizeDesc;
		tfCashDesc.text = bagSlot.data.cashPrizeDesc;
		tfCashDescText.text = LocalizationManager.Instance.GetLocaleString("timed_bag_premium_up_to")+" ";
		// The cash row appears only when the bag has more than three items; its visibility also
		// feeds the height calculation below.
		secondRowTransform.gameObject.SetActive(bagSlot.data.ItemNumber>3);
		
		if(bagSlot.data.canGetPremium)
		{
			tfBagDesc.gameObject.SetActive(true); 
			if(bagSlot.data.canGetVip)
			{
				tfBagDesc.text = LocalizationManager.Instance.GetLocaleString("timed_bag_premium_vip_desc");
			}
			else
			{
				tfBagDesc.text = LocalizationManager.Instance.GetLocaleString("timed_bag_premium_desc");
			}
			// The localized description holds a "$" placeholder that is replaced with a
			// probability phrase chosen by category and tier, with stronger wording for higher
			// tiers and categories. For example, a premium bag at tier 4 gets
			// "timed_bags_probability_good". A common bag at tier 1 has no case of its own and
			// takes the default "chance" wording.
			switch(bagSlot.data.Category)
			{
				case BagData.BagCategory.timedCommon:
					switch(bagSlot.data.TierId) 
					{
						case 2: tfBagDesc.text = tfBagDesc.text.Replace("$", LocalizationManager.Instance.GetLocaleString("timed_bags_probability_very_small")); break;
						case 3: tfBagDesc.text = tfBagDesc.text.Replace("$", LocalizationManager.Instance.GetLocaleString("timed_bags_probability_small")); break;
						case 4: tfBagDesc.text = tfBagDesc.text.Replace("$", LocalizationManager.Instance.GetLocaleString("timed_bags_probability_chance")); break;
						case 5: tfBagDesc.text = tfBagDesc.text.Replace("$", LocalizationManager.Instance.GetLocaleString("timed_bags_probability_chance")); break;
						default: tfBagDesc.text = tfBagDesc.text.Replace("$", LocalizationManager.Instance.GetLocaleString("timed_bags_probability_chance")); break;
					}
					break;
				case BagData.BagCategory.timedPremium:
					switch(bagSlot.data.TierId) 
					{
						case 1: tfBagDesc.text = tfBagDesc.text.Replace("$", LocalizationManager.Instance.GetLocaleString("timed_bags_probability_very_small")); break;
						case 2: tfBagDesc.text = tfBagDesc.text.Replace("$", LocalizationManager.Instance.GetLocaleString("timed_bags_probability_small")); break;
						case 3: tfBagDesc.text = tfBagDesc.text.Replace("$", LocalizationManager.Instance.GetLocaleString("timed_bags_probability_chance")); break;
						case 4: tfBagDesc.text = tfBagDesc.text.Replace("$", LocalizationManager.Instance.GetLocaleString("timed_bags_probability_good")); break;
						case 5: tfBagDesc.text = tfBagDesc.text.Replace("$", LocalizationManager.Instance.GetLocaleString("timed_bags_probability_good")); break;
						default: tfBagDesc.text = tfBagDesc.text.Replace("$", LocalizationManager.Instance.GetLocaleString("timed_bags_probability_good")); break;
					}
					break;
				case BagData.BagCategory.timedVip:
					switch(bagSlot.data.TierId) 
					{
						case 1: tfBagDesc.text = tfBagDesc.text.Replace("$", LocalizationManager.Instance.GetLocaleString("timed_bags_probability_small")); break;
						case 2: tfBagDesc.text = tfBagDesc.text.Replace("$", LocalizationManager.Instance.GetLocaleString("timed_bags_probability_chance")); break;
						case 3: tfBagDesc.text = tfBagDesc.text.Replace("$", LocalizationManager.Instance.GetLocaleString("timed_bags_probability_good")); break;
						case 4: tfBagDesc.text = tfBagDesc.text.Replace("$", LocalizationManager.Instance.GetLocaleString("timed_bags_probability_very_good")); break;
						case 5: tfBagDesc.text = tfBagDesc.text.Replace("$", LocalizationManager.Instance.GetLocaleString("timed_bags_probability_very_good")); break;
						default: tfBagDesc.text = tfBagDesc.text.Replace("$", LocalizationManager.Instance.GetLocaleString("timed_bags_probability_very_good")); break;
					}
					break;
				default: 
					break;
			}
		}
		else
		{
			tfBagDesc.gameObject.SetActive(false);
		}
		
		// Footer	
		tfUnlockTimerDesc.text = string.Empty;
		// Only the bag that is currently unlocking shows a live countdown, and Update keeps it
		// current; any other bag shows the info alert instead.
		if(Manager<TimedBagManager>.Get().getCurrentOpeningBag() == bagSlot)
		{
			tfUnlockTimer.gameObject.SetActive(true);
			tfUnlockTimerDesc.gameObject.SetActive(true);
			tfUnlockAlert.gameObject.SetActive(false);
			tfUnlockTimer.text = UIRoot.SecondsToTimeString(Manager<TimedBagManager>.Get().CurrentOpeningBagTimer());
			tfUnlockTimerDesc.text = LocalizationManager.Instance.GetLocaleString("timed_bag_unlocking_timer");
			tfUnlockTimerDesc.color = Color.white;
		}
		else
		{
			tfUnlockTimer.gameObject.SetActive(false);
			tfUnlockTimerDesc.gameObject.SetActive(false);
			tfUnlockAlert.gameObject.SetActive(true);
			tfUnlockAlert.text = LocalizationManager.Instance.GetLocaleString("timed_bag_info_descr");
		}	
		tfUnlockBtnLabel.text = LocalizationManager.Instance.GetLocaleString("timed_bag_unlock");
		tfOpenBtnLabel.text = LocalizationManager.Instance.GetLocaleString("timed_bag_opennow");
		
		// For the unlocking bag the open-now price comes from the manager's current price; for any
		// other bag it is the bag's maximum price.
		if(Manager<TimedBagManager>.Get().getCurrentOpeningBag() == bagSlot)
		{
			tfOpenBtnValue.text = Manager<TimedBagManager>.Get().CurrentOpeningPrice().ToString();
		}
		else
		{			
			tfOpenBtnValue.text = bagSlot.data.MaxPriceToOpen().ToString();
		}
		// Size
		float deltaX = contentTransform.sizeDelta.x;
		float deltaY = firstRowTransform.sizeDelta.y;
		if(secondRowTransform.gameObject.activeSelf) deltaY += secondRowTransform.sizeDelta.y;
		if(thirdRowTransform.gameObject.activeSelf) deltaY += thirdRowTransform.sizeDelta.y;
			
		contentTransform.sizeDelta = new Vector2(deltaX, deltaY+40);
		windowTransform.sizeDelta = new Vector2(windowTransform.sizeDelta.x, headerTransform.sizeDelta.y + contentTransform.sizeDelta.y + footerTransform.sizeDelta.y);
		// Shifts the content by half the header–footer height difference so it sits between them,
		// e.g. header 200 and footer 120 give y = -40.
		contentTransform.anchoredPosition = new Vector2(0, -((headerTransform.sizeDelta.y - footerTransform.sizeDelta.y)/2));
		
		// Buttons		
		if((currentTimedBag.state == TimedBag.TimedBagState.locked) && !Manager<TimedBagManager>.Get().IsThereBagOpening())
		{
			btUnlock.SetActive(true);
			btOpen.SetActive(false);	
			btPayToOpen.SetActive(false);
		}
		else if(currentTimedBag.state != TimedBag.TimedBagState.ready)
		{
			btUnlock.SetActive(false);
			btOpen.SetActive(false);
			btPayToOpen.SetActive(true);
		}
		else
		{
			btUnlock.SetActive(false);
			btPayToOpen.SetActive(false);
			btOpen.SetActive(true);
		}

		for(int i=0; i < ArrowPosition.Length; i++)
		{
			ArrowPosition[i].SetActive(false);
		}
		ArrowPosition[currentTimedBag.slotId].SetActive(true);

		// Music and sfx
		GameAudioManager.Instance.PlaySound("menu_panel", false);

		// Show anim
		anim.Play("PopupStart");
		// ClosePopupInternal sets this flag to false to start the exit animation, whose end state
		// Update waits for.
		anim.SetBool("entering", true);
		exiting = false;
	}
	
	public void OnHide()
	{
		
	}
	
	/// <summary>
	/// The back button takes the same click sound and close path as the close button.
	/// </summary>
	protected void OnBackButtonAction()
	{
		Signal_OnCloseRelease();
	}
	
	// ----------------------------------------------
	// INTERNAL METHODS
	// ----------------------------------------------	
	public void Signal_OnCloseRelease()
	{	
		// Music and sfx
		GameAudioManager.Instance.PlaySound("click", false);
		ClosePopupInternal();
	}

	public void Signal_OnOkRelease()
	{
	
		// Music and sfx
		GameAudioManager.Instance.PlaySound("click", false);
		ClosePopupInternal();
		
	}
	
	/// <summary>
	/// Closes through the exit animation without playing a sound.
	/// </summary>
	public void OnClosePanel()
	{
		ClosePopupInternal();
	}

	/// <summary>
	/// Nothing happens if any bag is already unlocking. Otherwise the start request is sent and the
	/// list item is recorded as the opening item. The bag is set to waiting locally and the item's
	/// status is refreshed. The timed bags tutorial is advanced if it is at step 2, and then the
	/// exit animation starts.
	/// </summary>
	public void Signal_OnUnlockRelease()
	{
		
		UIRewardPage rwp = UIRoot.Instance.RewardPage;
		
		if (Manager<TimedBagManager>.Get().IsThereBagOpening())
			return;  
		
		// music and sfx
		GameAudioManager.Instance.PlaySound("click", false);
		GameAudioManager.Instance.PlaySound("menu_bag_unlock", false);

		// The loading indicator is shown only when the reward page is active in the hierarchy.
		if(rwp.gameObject.activeInHierarchy)
		{
			rwp.ToggleLoading(true);
		}

		Manager<TimedBagManager>.Get().SendStartTimedBag(currentTimedBag);
		Manager<TimedBagManager>.Get().currentOpeningBagItem = this.bagItem;
		currentTimedBag.setState(TimedBag.TimedBagState.waiting);

		if(bagItem != null)
		{
			bagItem.SetupStatus(false,false);
		}
		
		if(Manager<TutorialManager>.Get().IsInState(typeof(TimedBagsTutorial)) && Manager<TutorialManager>.Get().IsInStep(2))
		{
			Manager<TutorialManager>.Get().Step();
		}

		ClosePopupInternal();

	}

	/// <summary>
	/// The price is the manager's current price for the unlocking bag and the maximum price for any
	/// other bag. If the player can't afford it in hard currency, the shop opens on its Cash area
	/// and the panel is removed at once, without the exit animation.
	/// </summary>
	public void Signal_OnPayToOpenFullPriceRelease()
	{
	
		// music and sfx
		GameAudioManager.Instance.PlaySound("click", false);
		
		int finalPrice = currentTimedBag.data.MaxPriceToOpen();
		if(currentTimedBag == Manager<TimedBagManager>.Get().getCurrentOpeningBag())
		{
			finalPrice = Manager<TimedBagManager>.Get().CurrentOpeningPrice();
		}
		if(!PlayerData.Instance.CanAfford(CostData.CurrencyType.HardCurrency, finalPrice))
		{
			UIShopScrollerPage.areaToBeShownAtStartup = "Cash";
			UIShopScrollerPage.shopOpenedFromFooter = false;
			UIManager.Instance.PushPopup("ShopScrollerPage");
			UIRoot.Instance.RemoveInfoTimedBagPanel();
			return;
		}
			
		if((Manager<TutorialManager>.Get().IsInState(typeof(OpenTimedBagsTutorial))) && (Manager<TutorialManager>.Get().IsInStep(0)))
		{
			SoccerAnalyticsEvents.Instance.OnTutorialTimedBagPayToOpen();
		}

		Manager<TimedBagManager>.Get().currentSelectedBag = currentTimedBag;
		// The slot is sent one-based, so slotId 0 goes out as 1; the panel is removed straight
		// after the request, without the exit animation.
		ServerConnection.Instance.SendOpenWaitingTimedBag(currentTimedBag.slotId+1);
		
		UIRoot.Instance.RemoveInfoTimedBagPanel();
	}

	/// <summary>
	/// Used when the bag is ready: the manager opens the selected bag, and the panel is removed at
	/// once without the exit animation.
	/// </summary>
	public void Signal_OnOpenRelease()
	{
		
		// music and sfx
		GameAudioManager.Instance.PlaySound("click", false);
	
		Manager<TimedBagManager>.Get().currentSelectedBag = currentTimedBag;
		Manager<TimedBagManager>.Get().openBag();

		UIRoot.Instance.RemoveInfoTimedBagPanel();
	}


	// ----------------------------------------------
	private void	ClosePopupInternal()
	{
		// Guards against a second close while the exit animation is already running.
		if (exiting) return;
		exiting = true;
		anim.SetBool("entering", false);
	}
	
	// ----------------------------------------------
	// UPDATE
	// ----------------------------------------------	
	private void	Update()
	{
		// Runs only while the countdown is visible, and only when the formatted string changes.
		// The price and button work therefore happens once per displayed time step rather than
		// every frame.
		if(tfUnlockTimer.gameObject.activeInHierarchy)
		{
			string currentTime = UIRoot.SecondsToTimeString(Manager<TimedBagManager>.Get().CurrentOpeningBagTimer());
			if(currentTime != tfUnlockTimer.text)
			{
				tfUnlockTimer.text = currentTime;
				
				if(Manager<TimedBagManager>.Get().getCurrentOpeningBag() == currentTimedBag)
				{
					tfOpenBtnValue.text = Manager<TimedBagManager>.Get().CurrentOpeningPrice().ToString();
				}
				else
				{
					tfOpenBtnValue.text = currentTimedBag.data.MaxPriceToOpen().ToString();
				}

				if((currentTimedBag.state == TimedBag.TimedBagState.locked) && !Manager<TimedBagManager>.Get().IsThereBagOpening())
				{
					btUnlock.SetActive(true);
					btOpen.SetActive(false);	
					btPayToOpen.SetActive(false);
				}
				else if(currentTimedBag.state != TimedBag.TimedBagState.ready)
				{
					btOpen.SetActive(false);
					btUnlock.SetActive(false);	
					btPayToOpen.SetActive(true);
				}
				else
				{
					// During the open-bags tutorial, a bag that becomes ready closes the panel
					// instead of showing Open. The return skips the exit check for this frame
					// only.
					if(Manager<TutorialManager>.Get().IsInState(typeof(OpenTimedBagsTutorial)))
					{
						Signal_OnCloseRelease();
						return;
					}
					btOpen.SetActive(true);
					btUnlock.SetActive(false);	
					btPayToOpen.SetActive(false);
				}
			}
		}
		
		// Page
		if (exiting)
		{
			// Removal waits until the base layer reaches the exit end state; until then the panel
			// stays in place.
			if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
			{
				UIRoot.Instance.RemoveInfoTimedBagPanel();
			}
		}
	}
}
