// The page after a special event cup is collected: the currency bar, whose counters follow upgrades bought here, and the way back.
using UnityEngine;

public class UISpecialEventCupRewardPage : MonoBehaviour
{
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

		currencyBar.gameObject.SetActive(true);
		currencyBar.UpdateCurrencyBar(false);
	}

	public void EnableCurrencyBar(CostData.CurrencyType costType)
	{
		currencyBar.updateInterfaceEnabled = true;

		if (costType == CostData.CurrencyType.HardCurrency)
			currencyBar.LerpingSoftCurrencyEnabled = true;
		else if (costType == CostData.CurrencyType.SoftCurrency)
			currencyBar.LerpingHardCurrencyEnabled = true;
	}

	public void Signal_OnContinueRelease()
	{
		if (!UIRoot.IsInputValid)
			return;

		GameAudioManager.Instance.PlaySound("click");
		UIManager.Instance.GoToPage("MainPage");
		GameManager.Instance.OnChangingToPage("MainPage");
	}
}
