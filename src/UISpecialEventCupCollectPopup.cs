/*
 * Shows the reward popup for a reached event stage, read from the static stageDescription, which
 * must be assigned before the popup is shown; if it is null, OnShow pops straight away.
 * ShouldReceiveCup selects the with-cup or without-cup layout, and the matching prize view, button
 * and title are filled. Collecting plays an effect, locks the button and closes after half a
 * second. Closing sets "entering" false, and Update waits until the animator reaches PopupStart.
 * It then goes to the reward page if the prize was collected, and pops the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class UISpecialEventCupCollectPopup : MonoBehaviour {

	static public SpecialEventStageDescription stageDescription;

	public Animator anim;
	/// <summary>
	/// Full-path hash on layer 0. Update pops the popup once the animator is back in this state
	/// after exiting starts.
	/// </summary>
	static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");

	public SpecialEventCupPrizeInfo prize;
	public SpecialEventCupPrizeInfo prizeWithoutCup;


	public Image userIcon;
	public UISliderElement userCup;

	public LocalizedText title;
	public LocalizedText titleWithoutCup;
	
	public Button collectButton;
	public Button collectButtonWithoutCup;
	
	public GameObject collectFxPlaceholder;
	public ParticleSystem collectFxPrefab;

	public GameObject rootWithCupGO;
	public GameObject rootWithoutCupGO;

	private ParticleSystem collectFxParticleSystem;
	private ActiveEventState activeEvent;
	private SpecialEventDataSO so;
	private SpecialEventCupSO soCup;

	
	/// <summary>
	/// redeemed starts true, so collect does nothing until OnShow sets it false; it then works once
	/// per showing.
	/// </summary>
	private bool exiting, redeemed = true;
	private bool shouldReceiveCup = true;
	
	protected List<SpecialEventReward> rewards;

	protected virtual void OnShow (UIPopup popup)
	{
		redeemed = false;
		if (stageDescription == null) {
			Manager<UIManager>.Get ().PopPopup ();
			return;
		}
		activeEvent = Manager<SpecialEventsManager>.Get ().GetActiveEvent (false);
		// Null is passed as listener, so both data objects are expected to be in memory already; a
		// null response would throw here.
		so = Manager<SpecialEventsManager>.Get ().GetEventRamData (activeEvent.thisEventId, null).data;
		soCup = Manager<SpecialEventsManager>.Get ().GetCupRamData (activeEvent.thisEventId, null).data;

		shouldReceiveCup = activeEvent.ShouldReceiveCup (stageDescription.stagePosition, true);

		if(shouldReceiveCup)
		{
			rootWithCupGO.SetActive(true);
			rootWithoutCupGO.SetActive(false);
			collectButton.interactable = true;
			
			// The background index is the cup enum value minus one; a cup with value 1 uses
			// badgeBgs[0]. The last flag is true only for Gold.
			UISliderElementContent content = new UISliderElementContent (so.Logo, 0, 
			                                                             so.badgeBgs [(int)stageDescription.cup - 1], 
			                                                             stageDescription.cup == SpecialEventCup.Gold);
			
			userCup.SetNewContent (content);
			
			userIcon.sprite = PlayerData.Instance.userData.avatar;
			
			
			// Title text is "levelup_title", a space, then "special_event_you_won_cup" with "$"
			// replaced by the cup's localized name. For Gold, that name comes from the key
			// "special_event_gold".
			title.SetText (LocalizationManager.Instance.GetLocaleString ("levelup_title") + " " +
			               LocalizationManager.Instance.GetLocaleString ("special_event_you_won_cup")
			               .Replace ("$", LocalizationManager.Instance.GetLocaleString ("special_event_" + stageDescription.cup.ToString ().ToLower ())));
			
			rewards = activeEvent.GetRewards (stageDescription.stagePosition, true);
			
			
			prize.Setup (rewards, soCup.CupUIPrefab, so.cupSpriteLogoTransformPrefab, (int)stageDescription.cup - 1, 
			             stageDescription.stagePosition, so, shouldReceiveCup, false, true);
		}
		else
		{
			rootWithCupGO.SetActive(false);
			rootWithoutCupGO.SetActive(true);
			collectButtonWithoutCup.interactable = true;

			titleWithoutCup.SetText (LocalizationManager.Instance.GetLocaleString ("levelup_title") + " " +
				LocalizationManager.Instance.GetLocaleString ("prize_acquired_panel_description")+":");

			rewards = activeEvent.GetRewards (stageDescription.stagePosition, true);

			prizeWithoutCup.Setup (rewards, soCup.CupUIPrefab, so.cupSpriteLogoTransformPrefab, (int)stageDescription.cup - 1, 
			             stageDescription.stagePosition, so, shouldReceiveCup, false, false);

		}

		anim.Play ("PopupStart");
		anim.SetBool ("entering", true);
		GameAudioManager.Instance.PlaySound ("menu_panel");
		GameAudioManager.Instance.PlayExultSound (true);
		exiting = false;

	}
	
	/// <summary>
	/// Ignored once exiting; otherwise the active prize view is closed and the exit animation
	/// starts. redeemed stays false, so Update only pops.
	/// </summary>
	private void ClosePopupInternal ()
	{
		if(exiting)
			return;

		if(shouldReceiveCup)
			prize.OnClose ();
		else
			prizeWithoutCup.OnClose();

		exiting = true;
		anim.SetBool ("entering", false);
	}
	
	public void Signal_OnCloseRelease ()
	{
		GameAudioManager.Instance.PlaySound ("click");
		ClosePopupInternal ();
	}
	
	/// <summary>
	/// Only the first press counts. The particle system is created lazily under the placeholder and
	/// reused on later shows. Closing waits 0.5 s so the effect can play.
	/// </summary>
	public void Signal_OnCollectRelease ()
	{
		if (redeemed)
			return;
		
		redeemed = true;
		GameAudioManager.Instance.PlaySound ("menu_button_collect");
		if (collectFxParticleSystem == null) {
			collectFxParticleSystem = Instantiate (collectFxPrefab) as ParticleSystem;
			collectFxParticleSystem.transform.SetParent (collectFxPlaceholder.transform);
			collectFxParticleSystem.transform.localPosition = Vector3.zero;
			collectFxParticleSystem.transform.localRotation = Quaternion.identity;
		}
		collectFxParticleSystem.Play ();
		
		if(shouldReceiveCup)
			collectButton.interactable = false;
		else
			collectButtonWithoutCup.interactable = false;
		
		StartCoroutine (ClosePopupInternalDelayed (0.5f));
	}
	
	/// <summary>
	/// Back acts as collect, not close, so the reward page still follows.
	/// </summary>
	protected void OnBackButtonAction ()
	{
		Signal_OnCollectRelease ();
	}

	
	/// <summary>
	/// exiting is set before the wait so a close tap during the delay is ignored by
	/// ClosePopupInternal.
	/// </summary>
	private IEnumerator ClosePopupInternalDelayed (float delay)
	{
		exiting = true;

		yield return new WaitForSeconds (delay);

		if(shouldReceiveCup)
			prize.OnClose ();
		else
			prizeWithoutCup.OnClose();
		
		anim.SetBool ("entering", false);
	}

	/// <summary>
	/// After the exit animation: if collected, go to the reward page with the premium bag category
	/// selected and notify the move to OpenBagPage. In both cases asset bundle downloads resume and
	/// the popup is popped.
	/// </summary>
	void Update ()
	{
		if (exiting) {
			if (anim.GetCurrentAnimatorStateInfo (0).fullPathHash == pageExitId) {
				if(redeemed) {
					UIManager.Instance.GoToPage ("SpecialEventCupRewardPage");
					UIShopPopup.SelectedBagCategory = BagData.BagCategory.premium;
					GameManager.Instance.OnChangingToPage ("OpenBagPage");
				}

				AssetBundleDownloadsManager.ResumeAssetBundles();
				Manager<UIManager>.Get().PopPopup ();
			}
		}
	}
}
