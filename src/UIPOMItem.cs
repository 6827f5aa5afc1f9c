// An item of the shop's POM section: its bundle content, owned and required cards, price, and its purchase through the POM promo.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIPOMItem : MonoBehaviour
{
	public event EventHandler OnAnimationEnded;

	public Image icon;
	public RectTransform contentParent;
	public Text tfOwned;
	public Text tfPrice;
	public Button btBuy;
	public GameObject completedGo;
	public Animator anim;
	public float refreshAnimDuration = 0.5f;

	SoccerPom.PromoItem promoItem;
	RectTransform content;

	public void Setup(SoccerPom.PromoItem item, Sprite uiData, GameObject contentPrefab)
	{
		promoItem = item;
		icon.sprite = uiData;
		content = Instantiate(contentPrefab, contentParent, false).transform as RectTransform;
		RefreshData(false);
	}

	public void OnResize()
	{
		if (content == null)
			return;

		content.anchorMin = Vector2.zero;
		content.anchorMax = Vector2.one;
		content.sizeDelta = Vector2.zero;
		content.anchoredPosition = Vector2.zero;
	}

	public void RefreshPrice()
	{
		tfPrice.text = SoccerInApps.Instance.GetPriceString(promoItem.ProductId);
	}

	public void RefreshData(bool animate)
	{
		tfOwned.text = Mathf.Min(promoItem.NumOwnedItems, promoItem.NumRequiredItems) + "/" + promoItem.NumRequiredItems;
		completedGo.SetActive(promoItem.OwnsAllRequired);
		btBuy.interactable = !promoItem.OwnsAllRequired;
		RefreshPrice();

		if (animate)
			StartCoroutine(RefreshAnimation());
	}

	IEnumerator RefreshAnimation()
	{
		anim.Play("Refresh");
		yield return new WaitForSeconds(refreshAnimDuration);
		if (OnAnimationEnded != null)
			OnAnimationEnded(this, EventArgs.Empty);
	}

	public void OnDeactivate()
	{
		btBuy.interactable = false;
	}

	public void Signal_OnBuyRelease()
	{
		if (!UIRoot.IsInputValid)
			return;

		GameAudioManager.Instance.PlaySound("click");
		SoccerPom.Instance.TriggerPurchase(promoItem.ButtonIdx);
	}
}
