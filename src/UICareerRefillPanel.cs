// The career lives refill panel: lives left and time to the next free one, the endless matches offers, and on close the video ad offer when allowed.
using System;
using UnityEngine;
using UnityEngine.UI;

public class UICareerRefillPanel : MonoBehaviour
{
	public Text tfLives;
	public Text tfNextLife;
	public Text tfEndlessPrice;
	public Text tfEndlessUnlimitedPrice;

	[HideInInspector]
	public bool CanShowVideoAds;

	public void OnShow()
	{
		tfLives.text = CareerManager.Instance.Health + "/" + CareerManager.Instance.MaxHealth;
		tfEndlessPrice.text = SoccerInApps.Instance.GetPriceString(SoccerInApps.Instance.GetCareerEndlessMatchesProductId());
		tfEndlessUnlimitedPrice.text = SoccerInApps.Instance.GetPriceString(SoccerInApps.Instance.GetCareerEndlessMatchesUnlimitedProductId());
		GameAudioManager.Instance.PlaySound("menu_panel", false);
	}

	public void OnHide()
	{
	}

	void Update()
	{
		float seconds = Mathf.Max(0f, CareerManager.Instance.NextFreeLifeRemainingTime());
		tfNextLife.text = GameManager.Instance.GetTimeString(TimeSpan.FromSeconds(seconds), true);
	}

	public void Signal_OnBuyEndlessRelease()
	{
		Buy(SoccerInApps.Instance.GetCareerEndlessMatchesProductId());
	}

	public void Signal_OnBuyEndlessUnlimitedRelease()
	{
		Buy(SoccerInApps.Instance.GetCareerEndlessMatchesUnlimitedProductId());
	}

	void Buy(string productId)
	{
		if (!UIRoot.IsInputValid || SoccerInApps.Instance.PurchaseIsInProgress)
			return;

		GameAudioManager.Instance.PlaySound("click");
		SoccerInApps.Instance.PurchaseProduct(productId);
	}

	public void OnInfiniteMatchesProductPurchased()
	{
		CanShowVideoAds = false;
		UIRoot.Instance.RemoveCareerRefillPanel();
	}

	public void Signal_OnCloseRelease()
	{
		if (!UIRoot.IsInputValid)
			return;

		GameAudioManager.Instance.PlaySound("click");
		bool offerVideo = CanShowVideoAds && SoccerVideoAds.Instance != null;
		UIRoot.Instance.RemoveCareerRefillPanel();
		if (offerVideo)
			UIRoot.Instance.ShowVideoAdsCareerRefillPanel();
	}
}
