// The page of a special event in progress: the event's name, its end countdown and progress; custom events derive their own (UIWCProgressPage).
using UnityEngine;
using UnityEngine.UI;

public class UISpecialEventProgressPage : MonoBehaviour
{
	public static bool AnimateEntrance = true;

	public Animator anim;
	public LocalizedText eventName;
	public LocalizedText chooseLabel;
	public LocalizedText endLabel;
	public CountdownShower endTimer;
	public Image[] logoBgs;
	public Image logo;
	public UISpecialEventProgressPanel specialEventProgressPanel;

	protected ActiveEventState activeEvent;
	protected SpecialEventDataSO so;
	protected bool setupedUi;
	protected bool registered;

	protected virtual void Signal_OnShow(UIPage page)
	{
		activeEvent = Manager<SpecialEventsManager>.Get().GetActiveEvent(false);
		eventName.SetLocalizationId(activeEvent.thisEvent.nameId);
		endLabel.SetLocalizationId("special_event_ends_in");
		endTimer.SetRemainigTime(activeEvent.secsToUIEnd);
		specialEventProgressPanel.Setup(AnimateEntrance);
		AnimateEntrance = true;
		UIRoot.InputsEnabled = true;
	}

	public void Signal_OnHide()
	{
		if (anim != null)
			anim.Play("Idle");
	}

	public virtual void Signal_OnInfoRelease()
	{
	}

	// The event's match: the tiers page lists the event's tiers (IsFromSp), of their gameplay; the mode is set once that page has shown,
	// as its show leaves it, so that the matchmaking and the match read it.
	public void Signal_OnPlayRelease()
	{
		if (!UIRoot.IsInputValid || !UIRoot.InputsEnabled)
			return;

		GameAudioManager.Instance.PlaySound("click");
		TierData tier;
		if (activeEvent.allowedTierIds.Count > 0 && ConfigurationManager.Instance.tiersData.TryGetValue(activeEvent.allowedTierIds[0], out tier))
			GameManager.Instance.GameplayTypeForOffgame = tier.gameplayType;
		UITiersPage.IsFromSp = true;
		Manager<UIManager>.Get().GoToPage("TiersPage");
		GameManager.Instance.OnChangingToPage("TiersPage");
		GameManager.isInSpecialEventMode = true;
	}

	public void Signal_OnBackRelease()
	{
		if (!UIRoot.IsInputValid || !UIRoot.InputsEnabled)
			return;

		GameAudioManager.Instance.PlaySound("click");
		Manager<UIManager>.Get().GoToPage("MainPage");
		GameManager.Instance.OnChangingToPage("MainPage");
	}
}
