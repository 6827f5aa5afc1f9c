/*
 * Shows the reward popup for a coin, buck or bag prize and pays out currency when it is collected.
 * A caller stores the prize through the static Setup, and OnShow then builds the icon, text and
 * buttons from those statics. Continue credits currency and starts a delayed close, while Open Now
 * sends bag prizes to the open-bag page. Both set exiting, and Update removes the panel once the
 * animator reaches the tracked state. OnForcedRemove credits currency still pending when the panel
 * is dropped without Continue.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DALTETEC.Core;

public class UIPrizeAcquiredPanel : MonoBehaviour
{
	public enum PrizeEnum
	{
		Coins = 0,
		Bucks,
		Bag_Common,
		Bag_Premium,
		Bag_Vip
	}

	public Text tfPurchaseCompleted;
	public Text tfAward;
	public Text tfPurchase;
	public Button btContinue;
	public Text tfContinue;
	public Button btOpenNow;
	public Text tfOpenNowLabel;
	public Button btContinueSmall;
	public Text tfSmallContinueButtonLabel;

	public Animator anim;
	public Image bgSquaredImage;
	public Image iconProduct;
	public GameObject raysRoot;
	public ParticleSystem itemParticles;
	public Color squaredBgColor;
	public Color itemSquaredBgColor;
	public GameObject collectFxPlaceholder;
	public ParticleSystem collectFxPrefab;

	/// <summary>
	/// Set when a close begins; it blocks further button handling and makes Update watch the
	/// animator.
	/// </summary>
	bool exiting = false;

	/// <summary>
	/// Being static, the prize set by Setup is read by whichever panel shows next and by the static
	/// OnForcedRemove.
	/// </summary>
	static string title;
	static string descr;
	static int amount;
	static string prizeId;
	static PrizeEnum prizeEnum;
	static bool isHardCurrency;
	static int productIdx;
	static bool isSoftOrHardCurrency = false;
	/// <summary>
	/// True from Setup until currency is credited; it is read only by OnForcedRemove.
	/// </summary>
	static bool updateWallet = false;
	ParticleSystem collectFxParticleSystem;

	/// <summary>
	/// Run by Update just before removal and then cleared, so it fires at most once per
	/// SetExtraCallback.
	/// </summary>
	System.Action extracallback = null;

	/// <summary>
	/// Cleared once the career reward hook fires, so the hook is not reported again for the same
	/// prize.
	/// </summary>
	static bool isCareerReward = false;

	/// <summary>
	/// Hash of the animator state whose arrival, while exiting, triggers removal in Update.
	/// </summary>
	static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");

	/// <summary>
	/// "cash" maps to Coins, "gold" to Bucks and the bag ids to the three bag kinds; a null or
	/// unknown id falls back to Coins.
	/// </summary>
	public static PrizeEnum PrizeEnumFromString(string _prizeId)
	{
		if (prizeId != null)
		{
			if (prizeId.Equals("cash"))			return PrizeEnum.Coins;
			if (prizeId.Equals("gold"))			return PrizeEnum.Bucks;
			if (prizeId.Equals("bag_common"))	return PrizeEnum.Bag_Common;
			if (prizeId.Equals("bag_premium"))	return PrizeEnum.Bag_Premium;
			if (prizeId.Equals("bag_vip"))		return PrizeEnum.Bag_Vip;
		}

		return PrizeEnum.Coins;
	}

	public static void Setup(string _title, string _descr, string _prizeId, int _amount, bool _isCareerReward = false)
	{
		title = _title;
		descr = _descr;
		// The id is stored before the enum is derived, because PrizeEnumFromString compares
		// against the static prizeId.
		prizeId = _prizeId;
		amount = _amount;
		prizeEnum = PrizeEnumFromString(_prizeId);
		isCareerReward = _isCareerReward;

		updateWallet = true;
	}

	public void OnShow()
	{
		tfPurchaseCompleted.text			= title;
		tfAward.text						= descr;

		// Removes a currency icon instantiated by an earlier OnShow; only the first child is
		// destroyed.
		if (iconProduct.transform.childCount > 0)
		{
			DestroyImmediate(iconProduct.transform.GetChild(0).gameObject);
		}

		if (prizeEnum == PrizeEnum.Coins || prizeEnum == PrizeEnum.Bucks)
		{
			itemParticles.gameObject.SetActive(false);
			raysRoot.SetActive(true);
			bgSquaredImage.color				= squaredBgColor;
			tfPurchase.text						= StringUtils.FormatGroupSeparator(amount) + " " + (prizeEnum == PrizeEnum.Coins ? LocalizationManager.Instance.GetLocaleString("menu_coins") : LocalizationManager.Instance.GetLocaleString("menu_cash"));
			iconProduct.enabled					= false;

			// A copy of element 3 of the currency icon array becomes a child of iconProduct, whose
			// own Image is hidden.
			var newGo = Instantiate(prizeEnum == PrizeEnum.Bucks ? Manager<UIData>.Get().hardCurrencyIconGos[3] : Manager<UIData>.Get().softCurrencyIconGos[3]);
			newGo.transform.SetParent(iconProduct.transform);
			newGo.transform.localPosition = Vector3.zero;
			newGo.transform.localScale = Vector3.one;
		}
		else
		{
			if (prizeEnum == PrizeEnum.Bag_Common)
			{
				iconProduct.sprite = Manager<UIData>.Get().CommonBagSpriteBig;
			}
			else if (prizeEnum == PrizeEnum.Bag_Premium)
			{
				iconProduct.sprite = Manager<UIData>.Get().PremiumBagSpriteBig;
			}
			else if (prizeEnum == PrizeEnum.Bag_Vip)
			{
				iconProduct.sprite = Manager<UIData>.Get().VipBagSpriteBig;
			}

			tfPurchase.text						= "X " + StringUtils.FormatGroupSeparator(amount);
			itemParticles.gameObject.SetActive(true);
			raysRoot.SetActive(false);
			bgSquaredImage.color				= itemSquaredBgColor;
			iconProduct.enabled					= true;
		}

		// Sizes the icon to its sprite's pixel size; for currency prizes this is the hidden
		// Image's current sprite.
		iconProduct.GetComponent<RectTransform>().sizeDelta = new Vector2(iconProduct.sprite.rect.width, iconProduct.sprite.rect.height);
		
		btContinue.gameObject.SetActive(true);
		tfOpenNowLabel.text = LocalizationManager.Instance.GetLocaleString("timed_bag_opennow");

		tfContinue.text = LocalizationManager.Instance.GetLocaleString("menu_collect");
		tfSmallContinueButtonLabel.text = LocalizationManager.Instance.GetLocaleString("menu_collect");

		// Bags get the small Collect button plus Open Now; currency gets only the large Collect
		// button.
		bool isBag = (prizeEnum == PrizeEnum.Bag_Common || prizeEnum == PrizeEnum.Bag_Premium || prizeEnum == PrizeEnum.Bag_Vip);
		btContinue.gameObject.SetActive(!isBag);
		btContinueSmall.gameObject.SetActive(isBag);
		btOpenNow.gameObject.SetActive(isBag);

		GameAudioManager.Instance.PlaySound("menu_panel");
		GameAudioManager.Instance.PlaySound("menu_congratulation_panel");

		anim.Play("PopupStart");
		anim.SetBool("entering", true);

		// Reset so a reused panel accepts input again.
		exiting = false;
	}

	public void OnHide()
	{
		Manager<Career3DManager>.Get().OnLinkPrizePopupClosed();
	}

	protected void OnBackButtonAction()
	{
		Signal_OnContinueRelease();
	}

	/// <summary>
	/// Credits pending currency when the panel goes away without Continue; bags are never credited
	/// here. Example: Setup with "gold" and 50, then forced removal, adds 50 hard currency once,
	/// and clearing updateWallet stops a repeat. The broadcast and the buyingObject reset run even
	/// when nothing is credited.
	/// </summary>
	public static void OnForcedRemove()
	{
		//If we have to update the wallet
		if (updateWallet)
		{
			if (prizeEnum == PrizeEnum.Coins || prizeEnum == PrizeEnum.Bucks)
			{
				if (prizeEnum == PrizeEnum.Bucks)
				{
					if (isCareerReward)
					{
						PlayerData.Instance.OnCareerClientRewardCollected(true, amount);
						isCareerReward = false;
					}

					PlayerData.Instance.AddHardCurrency(amount);
				}
				else
				{
					if (isCareerReward)
					{
						PlayerData.Instance.OnCareerClientRewardCollected(false, amount);
						isCareerReward = false;
					}

					PlayerData.Instance.AddSoftCurrency(amount);
				}

				updateWallet = false;
				GameManager.CheckUserInfoUpdateDataDelayed();
			}
		}
		
		//If we changed the currencies amounts, the rest of UIs will have to update their interface
		UIManager.Instance.BroadcastMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);

		UIShopPopup.buyingObject = false;
	}

	/// <summary>
	/// Ignored once exiting. Coins and Bucks are credited here without checking updateWallet, which
	/// is then cleared so OnForcedRemove will not pay them again; bag prizes are not credited.
	/// </summary>
	public void Signal_OnContinueRelease()
	{
		if (exiting)
			return;

		GameAudioManager.Instance.PlaySound("menu_button_collect");

		// The collect effect is instantiated once per panel and replayed on later collects.
		if (collectFxParticleSystem == null)
		{
			collectFxParticleSystem = Instantiate(collectFxPrefab);
			collectFxParticleSystem.transform.SetParent(collectFxPlaceholder.transform);
			collectFxParticleSystem.transform.localPosition = Vector3.zero;
			collectFxParticleSystem.transform.localRotation = Quaternion.identity;
		}

		collectFxParticleSystem.Play();

		btContinue.gameObject.SetActive(false);
		btContinueSmall.gameObject.SetActive(false);
		btOpenNow.gameObject.SetActive(false);
		// ClosePopupInternalDelayed sets exiting at once, so repeat taps during the 1.4 s wait are
		// ignored.
		StartCoroutine(ClosePopupInternalDelayed(1.4f));

		//If we have to update the wallet
		if (prizeEnum == PrizeEnum.Coins || prizeEnum == PrizeEnum.Bucks)
		{
			if (prizeEnum == PrizeEnum.Bucks)
			{
				if (isCareerReward)
				{
					PlayerData.Instance.OnCareerClientRewardCollected(true, amount);
					isCareerReward = false;
				}

				PlayerData.Instance.AddHardCurrency(amount);
			}
			else
			{
				if (isCareerReward)
				{
					PlayerData.Instance.OnCareerClientRewardCollected(false, amount);
					isCareerReward = false;
				}

				PlayerData.Instance.AddSoftCurrency(amount);
			}

			updateWallet = false;
			GameManager.CheckUserInfoUpdateDataDelayed();

			if (prizeEnum == PrizeEnum.Bucks)
			{
				UICoinsFeedback.Instance.SpawnCash(6, iconProduct.transform.position, 0.1f);

			}
			if (prizeEnum == PrizeEnum.Coins)
			{
				UICoinsFeedback.Instance.SpawnCoins(6, iconProduct.transform.position, 0.1f);
			}

			UICoinsFeedback.Instance.CollectedColor(iconProduct);
		}
		
		//If we changed the currencies amounts, the rest of UIs will have to update their interface
		UIManager.Instance.BroadcastMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);

		UIShopPopup.buyingObject = false;
	}

	/// <summary>
	/// Maps the bag kind to the shop's selected category, flags the open-bag page as opened from
	/// career and navigates there while the popup closes after 0.1 s. For a currency prize the
	/// category is left unchanged.
	/// </summary>
	public void Signal_OnOpenNowRelease()
	{
		if (exiting)
			return;

		GameAudioManager.Instance.PlaySound("menu_button_collect");

		btContinue.gameObject.SetActive(false);
		btContinueSmall.gameObject.SetActive(false);
		btOpenNow.gameObject.SetActive(false);
		StartCoroutine(ClosePopupInternalDelayed(0.1f));

		if (prizeEnum == PrizeEnum.Bag_Common)
		{
			UIShopPopup.SelectedBagCategory = BagData.BagCategory.common;
		}
		else if (prizeEnum == PrizeEnum.Bag_Premium)
		{
			UIShopPopup.SelectedBagCategory = BagData.BagCategory.premium;
		}
		else if (prizeEnum == PrizeEnum.Bag_Vip)
		{
			UIShopPopup.SelectedBagCategory = BagData.BagCategory.vip;
		}

		UIOpenBagPage.isInCareer = true;
		UIManager.Instance.GoToPage("OpenBagPage");
	}

	/// <summary>
	/// exiting is set before waiting, so input stays blocked for the whole delay; only then is the
	/// animator told to leave the entering state.
	/// </summary>
	IEnumerator ClosePopupInternalDelayed(float delay)
	{
		exiting = true;
		yield return new WaitForSeconds(delay);
		anim.SetBool("entering", false);
	}

	void ClosePopupInternal()
	{
		if (exiting)
			return;

		exiting = true;
		anim.SetBool("entering", false);
	}

	/// <summary>
	/// While exiting, checks the base layer each frame; when its current state matches pageExitId,
	/// the extra callback runs once and the panel is removed.
	/// </summary>
	void Update()
	{
		if (exiting)
		{
			if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
			{
				if (extracallback != null)
				{
					extracallback();
					extracallback = null;
				}

				UIRoot.Instance.RemovePrizeAcquiredPanel();
			}
		}
	}

	/// <summary>
	/// Replaces any earlier callback, so only the last one set will run.
	/// </summary>
	public void SetExtraCallback(System.Action callback)
	{
		extracallback = callback;
	}
}
