/*
 * Lists the prizes still ahead in the active event. SetupPrizes keeps the stages, in stage-list
 * order, whose position is at or after the current stage's and that have any prize, and fills
 * pooled prize views, hiding the unused ones. OnShow then shows the guaranteed-cards note from the
 * latest such stage whose first reward has info text. Closing runs the exit animation, and Update
 * pops the popup once the animator reaches PopupStart.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISpecialEventCupInfoPopup : MonoBehaviour
{
	public Animator anim;
	public List<SpecialEventCupPrizeInfo> prizesPool;

	public Image userIcon;
	public UISliderElement userCup;
	public LocalizedText coinsInfo;
	public LocalizedText title;
	public LocalizedText guaranteedCardsTf;

	protected ActiveEventState activeEvent;
	protected SpecialEventDataSO so;
	protected SpecialEventCupSO soCup;
	
	static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");
	protected bool exiting;

	protected List<SpecialEventStageDescription> stagesWithPrize;

	protected virtual void OnShow (UIPopup popup)
	{
		activeEvent = Manager<SpecialEventsManager>.Get ().GetActiveEvent (false);
		// Both data objects are expected in memory; null is passed, so no listener callback will
		// follow.
		so = Manager<SpecialEventsManager>.Get ().GetEventRamData (activeEvent.thisEventId, null).data;
		soCup = Manager<SpecialEventsManager>.Get ().GetCupRamData (activeEvent.thisEventId, null).data;

		// Uses the last badge background with the highlighted flag, so the header shows the top
		// cup.
		UISliderElementContent content = new UISliderElementContent (so.Logo, 0, 
		                                                             so.badgeBgs [so.badgeBgs.Length - 1], true);
		
		userCup.SetNewContent (content);
		
		userIcon.sprite = PlayerData.Instance.userData.avatar;
		
		coinsInfo.SetLocalizationId ("special_event_coins_leaderboard", true, false);

		title.SetLocalizationId ("special_event_display_cups_profile", true, false);

		
		SetupPrizes ();

		bool showGuaranteedInfo = false;

		if (stagesWithPrize.Count > 0) {
			// Scans from the last stage backwards and uses the first reward's info text. The first
			// match wins, so the furthest stage with a note decides the label.
			for(int i=stagesWithPrize.Count-1; i>=0;--i){
				SpecialEventReward reward = activeEvent.GetRewards (stagesWithPrize[i].stagePosition, false) [0];
				if(!string.IsNullOrEmpty(reward.infoTextId)){

					if(!guaranteedCardsTf.gameObject.activeSelf)
						guaranteedCardsTf.gameObject.SetActive(true);
					
					guaranteedCardsTf.SetLocalizationId(reward.infoTextId, true, true);

					showGuaranteedInfo = true;

					break;
				}
			}
		}

		if(!showGuaranteedInfo)
			guaranteedCardsTf.gameObject.SetActive(false);

		anim.Play ("PopupStart");
		anim.SetBool ("entering", true);
		GameAudioManager.Instance.PlaySound ("menu_panel");
		exiting = false;
	}

	private void SetupPrizes ()
	{
		stagesWithPrize = new List<SpecialEventStageDescription> ();


		foreach (SpecialEventStageDescription stage in activeEvent.thisEvent.stages) {

			// The current stage is included. With the current stage at position 3, stages at
			// positions 3, 4 and 5 that have any prize are kept, and earlier ones are skipped.
			if (activeEvent.thisEvent.GetStageById(activeEvent.currentProgress.currentStageId).stagePosition <= stage.stagePosition && 
				activeEvent.StageHasAnyPrize (stage.stagePosition, false)) {
				stagesWithPrize.Add (stage);
			}
		}

		// Views are matched to stages by index. With 4 views and 2 stages, views 0 and 1 are
		// filled and views 2 and 3 are hidden; stages beyond the pool size are not shown.
		for (int i=0; i<prizesPool.Count; ++i) {
			if (i < stagesWithPrize.Count) {
				SpecialEventStageDescription item = stagesWithPrize [i];
				
				prizesPool [i].gameObject.SetActive (true);
				prizesPool [i].	Setup (activeEvent.GetRewards (item.stagePosition, false), soCup.CupUIPrefab ,
				                       so.cupSpriteLogoTransformPrefab, (int)stagesWithPrize [i].cup - 1, 
				                       stagesWithPrize [i].stagePosition, so, activeEvent.ShouldReceiveCup(item.stagePosition, false), true, false);
			} else {
				prizesPool [i].gameObject.SetActive (false);
			}
		}
	}
	
	/// <summary>
	/// Only views active in the hierarchy are closed, which skips the pool entries hidden in
	/// SetupPrizes.
	/// </summary>
	private void ClosePopupInternal ()
	{
		if(exiting)
			return;

		for(int i=0;i<prizesPool.Count;++i)
		if(prizesPool[i].gameObject.activeInHierarchy)
			prizesPool[i].OnClose();

		exiting = true;
		anim.SetBool ("entering", false);
	}
	
	public void Signal_OnCloseRelease ()
	{
		GameAudioManager.Instance.PlaySound ("click");
		ClosePopupInternal ();
	}
	
	/// <summary>
	/// Back closes the popup just as the close button does, click sound included.
	/// </summary>
	protected void OnBackButtonAction ()
	{
		Signal_OnCloseRelease ();
	}

	void Update ()
	{
		
		if (exiting) {
			if (anim.GetCurrentAnimatorStateInfo (0).fullPathHash == pageExitId) {
				Manager<UIManager>.Get ().PopPopup ();
			}
		}
	}
}
