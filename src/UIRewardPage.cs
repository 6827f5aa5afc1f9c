// The match result page: scores and result, the opponent's chat and rematch requests, the timed bags bar, and the way back to the menus.
using UnityEngine;
using UnityEngine.UI;

public class UIRewardPage : MonoBehaviour
{
	public Text tfPlayerScore;
	public Text tfOpponentScore;
	public GameObject wonGo;
	public GameObject lostGo;
	public UIChatMenu chatMenu;
	public UITimedBagsBar timedBagsBar;
	public GameObject loadingGo;
	public GameObject rematchRequestedGo;
	public GameObject rematchRefusedGo;
	public Button btContinue;
	public Button btRematch;
	public GameObject currencyBarPrefab;
	public RectTransform currencyBarPlaceholder;

	private UICurrencyBar currencyBar;

	private void Signal_OnShow(UIPage page)
	{
		if (currencyBar == null)
		{
			GameObject go = Instantiate(currencyBarPrefab);
			go.GetComponent<RectTransform>().SetParent(currencyBarPlaceholder, false);
			currencyBar = go.GetComponent<UICurrencyBar>();
		}

		tfPlayerScore.text = UIRoot.Instance.IngamePage.PlayerHits.ToString();
		tfOpponentScore.text = UIRoot.Instance.IngamePage.OpponentHits.ToString();
		bool won = ServerConnection.Instance.CurrentEndGameStatus.GetGameWon();
		wonGo.SetActive(won);
		lostGo.SetActive(!won);
		rematchRequestedGo.SetActive(false);
		rematchRefusedGo.SetActive(false);
		btContinue.interactable = true;
		// A rematch is asked after a match against a player or the bot, not after the career's stages, an event's or the tutorial's.
		btRematch.gameObject.SetActive(!GameManager.isInCareerMode && !GameManager.isInSpecialEventMode && !Manager<TutorialManager>.Get().IsInTutorial());
		btRematch.interactable = true;
		bool chatOff = !ChatManager.CHAT_ENABLED;
		chatMenu.Setup(chatOff);
		chatMenu.SetChatButtonActive(!chatOff);
		ServerConnection.Instance.CheckChatMsgOutsideReward();
		ResetComingBackFromShop();
	}

	public void SetupElements(bool animate)
	{
		timedBagsBar.OnShow();
		ToggleLoading(false);
	}

	public void ToggleLoading(bool loading)
	{
		loadingGo.SetActive(loading);
	}

	public void ResetComingBackFromShop()
	{
		currencyBar.UpdateCurrencyBar(false);
		SetupElements(false);
	}

	public void OnLevelUpCompleted()
	{
		btContinue.interactable = true;
		currencyBar.UpdateCurrencyBar(true);
	}

	public void OnRematchOpponentRequested()
	{
		rematchRequestedGo.SetActive(true);
		Debug.Log("RewardPage: the opponent asks for a rematch");
	}

	public void OnRematchOpponentRefused()
	{
		rematchRequestedGo.SetActive(false);
		rematchRefusedGo.SetActive(true);
		Debug.Log("RewardPage: the opponent refused the rematch");
	}

	// The rematch button: the last opponent asked for a rematch in the same tier (or the opponent's ask accepted); the bot stops chatting.
	public void Signal_OnRematchRelease()
	{
		if (!UIRoot.IsInputValid || !btRematch.interactable)
			return;

		GameAudioManager.Instance.PlaySound("click");
		btRematch.interactable = false;
		ServerConnection.Instance.SendRematchRequest();
		Manager<ChatManager>.Get().NotifyPlayerRematchRequested();
	}

	public void GoToOpenBagPage(TimedBag bag)
	{
		UIShopPopup.SelectedBagCategory = bag.data.Category;
		UIOpenBagPage.prevPage = "RewardPage";
		ServerConnection.Instance.SendOpenReadyTimedBag(bag.slotId + 1);
		GameManager.Instance.OnChangingToPage("OpenBagPage");
		UIManager.Instance.GoToPage("OpenBagPage");
	}

	public void Signal_OnContinueRelease()
	{
		if (!UIRoot.IsInputValid || !btContinue.interactable)
			return;

		GameAudioManager.Instance.PlaySound("click");
		if (btRematch.gameObject.activeSelf)
			ServerConnection.Instance.DeclineRematchRequest(); // leaving the page declines a rematch, as quitting the game on it does
		ForceClose();
	}

	public void ForceClose()
	{
		string pageName = GameManager.isInCareerMode ? "Career3DPage" : "MainPage";
		ActiveEventState activeEvent = Manager<SpecialEventsManager>.Get().GetActiveEvent(false);
		if (!GameManager.isInCareerMode && GameManager.isInSpecialEventMode && activeEvent != null && activeEvent.IsInOngoingState(true) && activeEvent.IsPlaying())
		{
			// An event match: back to the event's progress page while the player is in it (its state as the server moved it).
			string progressPage = Manager<CustomViewManager>.Get().GetSpecialEventProgressPageName(activeEvent.thisEvent.customEventTag);
			if (!string.IsNullOrEmpty(progressPage))
				pageName = progressPage;
		}
		if (GameManager.isInCareerMode)
		{
			// Back to the career: it shows what the stage just played won (Career3DManager.UpdateCareerUpdateData, read when the page shows FromReward).
			CareerStageData playedStage = GameManager.Instance.CurrentCareerStageData;
			Manager<Career3DManager>.Get().UpdateCareerUpdateData(playedStage, ServerConnection.Instance.CurrentEndGameStatus.GetGameWon(), playedStage.starsWon);
			UICareer3DPage.FromReward = true;
		}
		GameManager.Instance.OnChangingToPage(pageName);
		UIManager.Instance.GoToPage(pageName);
	}
}
