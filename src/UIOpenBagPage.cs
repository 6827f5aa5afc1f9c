// The bag opening page: the bag shown until tapped, then one card per item the server gave, and the way back to where the bag came from.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIOpenBagPage : MonoBehaviour
{
	public static string prevPage = "MainPage";
	public static bool isInCareer;
	public static bool hasBoughtBag;
	public static bool fromGifgBag;
	public static bool promoBagFromBackButton;
	public static bool FromBallsPanel;
	public static bool FromSkillsPanel;
	public static bool FromSkillsInvitePanel;
	public static bool FromSpinAndWin;
	public static bool FromTimedBags;
	public static bool isShopBackToBallsPanel;
	public static bool isShopBackToSkillsPanel;
	public static bool isShopBackToTimedBagsPanel;
	public static bool isShopFromCustomizeBag;
	public static bool isShopFromMinigamesMenu;
	public static bool isShopFromRedirectBag;
	public static SpinAndWinBagReward LastSpinEnadWinBagReward;

	public Image bagImage;
	public Button tapArea;
	public GameObject tokenPrefab;
	public RectTransform tokensParent;
	public float tokensInterval = 0.3f;
	public GameObject currencyBarPrefab;
	public RectTransform currencyBarPlaceholder;
	public Button btBack;

	[HideInInspector]
	public bool backClose;
	[HideInInspector]
	public bool isCheat;

	private UICurrencyBar currencyBar;
	private readonly List<GameObject> tokens = new List<GameObject>();
	private List<BagsProduct> receivedItems;
	private bool openRequested;

	private void Signal_OnShow(UIPage page)
	{
		if (currencyBar == null)
		{
			GameObject go = Instantiate(currencyBarPrefab);
			go.GetComponent<RectTransform>().SetParent(currencyBarPlaceholder, false);
			currencyBar = go.GetComponent<UICurrencyBar>();
		}
		currencyBar.UpdateCurrencyBar(false);

		backClose = false;
		bagImage.sprite = Manager<UIData>.Get().GetTimedBadSprite(UIShopPopup.SelectedBagCategory);
		SetupOpenBagPage(false);
	}

	public void SetupOpenBagPage(bool clearReceivedItems)
	{
		if (clearReceivedItems)
			receivedItems = null;

		openRequested = false;
		bagImage.gameObject.SetActive(true);
		btBack.interactable = true;
		ToggleTapListeners(true);
	}

	public void ReceivedItems(List<BagsProduct> bags)
	{
		receivedItems = bags;
		if (openRequested)
			StartCoroutine(ShowTokens());
	}

	public void OpenBag()
	{
		if (openRequested)
			return;

		openRequested = true;
		ToggleTapListeners(false);
		GameAudioManager.Instance.PlaySound("menu_bag_unlock", false);

		if (receivedItems != null)
			StartCoroutine(ShowTokens());
		else
		{
			// A bag of the shop or the wheel: its items come from the server (a timed bag's came with its opening).
			ServerConnection.Instance.SendBagRequest((soccer.bag_request.bag_type)UIShopPopup.SelectedBagCategory, FromSpinAndWin ? soccer.bag_request.page_type.spin_and_win : soccer.bag_request.page_type.shop);
			UIRoot.Instance.ShowWaitingPanel(LocalizationManager.Instance.GetLocaleString("feedback_please_wait"), true, 1f);
		}
	}

	public void Signal_OnBagTap()
	{
		if (!UIRoot.IsInputValid)
			return;

		OpenBag();
	}

	IEnumerator ShowTokens()
	{
		UIRoot.Instance.RemoveWaitingPanel();
		bagImage.gameObject.SetActive(false);
		btBack.interactable = false;

		List<BagsProduct> items = receivedItems;
		receivedItems = null;
		foreach (BagsProduct item in items)
		{
			GameObject token = Instantiate(tokenPrefab, tokensParent, false);
			token.name = item.type + "_" + item.id;
			Text tfQuantity = token.GetComponentInChildren<Text>();
			if (tfQuantity != null)
				tfQuantity.text = "x" + item.quantity;
			token.SetActive(true);
			tokens.Add(token);
			GameAudioManager.Instance.PlaySound("click", false);
			yield return new WaitForSeconds(tokensInterval);
		}

		btBack.interactable = true;
		UIManager.Instance.BroadcastMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);
	}

	public List<GameObject> getTokenList()
	{
		return tokens;
	}

	public void ClearEquipTokens()
	{
		foreach (GameObject token in tokens)
			Destroy(token);
		tokens.Clear();
	}

	public void ToggleTapListeners(bool enabled)
	{
		tapArea.interactable = enabled;
	}

	public void EnableCurrencyBar(CostData.CurrencyType costType)
	{
		currencyBar.updateInterfaceEnabled = true;

		if (costType == CostData.CurrencyType.HardCurrency)
			currencyBar.LerpingSoftCurrencyEnabled = true;
		else if (costType == CostData.CurrencyType.SoftCurrency)
			currencyBar.LerpingHardCurrencyEnabled = true;
	}

	public void Hide()
	{
		StopAllCoroutines();
		UIRoot.Instance.RemoveWaitingPanel();
		ClearEquipTokens();
		receivedItems = null;
		openRequested = false;
	}

	public void OnClosePromoBagPropose()
	{
		ToggleTapListeners(!openRequested);
	}

	public void Signal_OnTicketItemRelease()
	{
		GameAudioManager.Instance.PlaySound("menu_button_collect", false);
		UIManager.Instance.BroadcastMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);
	}

	public void Signal_OnBackRelease()
	{
		if (!UIRoot.IsInputValid || !btBack.interactable)
			return;

		GameAudioManager.Instance.PlaySound("click");
		Hide();

		if (FromTimedBags)
			Manager<TimedBagManager>.Get().RemoveBagInSlot(Manager<TimedBagManager>.Get().currentSelectedBag); // its slot free again

		string pageToGo = isInCareer ? "Career3DPage" : prevPage;
		if (string.IsNullOrEmpty(pageToGo) || pageToGo == "OpenBagPage")
			pageToGo = "MainPage";

		isInCareer = false;
		hasBoughtBag = false;
		fromGifgBag = false;
		FromSpinAndWin = false;
		FromTimedBags = false;
		isCheat = false;

		UIManager.Instance.GoToPage(pageToGo);
		GameManager.Instance.OnChangingToPage(pageToGo);

		if (FromBallsPanel || isShopBackToBallsPanel)
			UIRoot.Instance.ShowBallsPanel();
		else if (FromSkillsPanel || isShopBackToSkillsPanel)
			UIRoot.Instance.ShowSkillsPanel();

		FromBallsPanel = false;
		FromSkillsPanel = false;
		FromSkillsInvitePanel = false;
		isShopBackToBallsPanel = false;
		isShopBackToSkillsPanel = false;
		isShopBackToTimedBagsPanel = false;
	}

	public static void SendBallCollectedAchievementEvent(BallObj ball)
	{
		if (ball == null)
			return;

		Dictionary<string, object> args = new Dictionary<string, object>();
		args.Add("ballId", ball.BallData.id);
		args.Add("ballType", (int)ball.BallData.category);
		args.Add("ballQuantity", ball.Quantity);
		AchievementsManager.Instance.AchievementEvent<ball_collected>(args);
	}
}

public class ball_collected
{
}
