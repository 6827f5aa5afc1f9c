/*
 * Shop tile for a bag product. Setup looks up the bag configuration and the player's owned count
 * for that bag's category. It shows either the quantity with an "open" label or the price with a
 * currency icon, then styles the tile by category. Pressing the tile opens the description panel
 * for unowned bags, or starts opening an owned one. RefreshBagsQuantitiesBadges is reached by
 * UIPOMSection's BroadcastMessage after a purchase.
 */
using UnityEngine;
using UnityEngine.UI;
using GameDTO;


public class UIShopBagItem : UIShopPurchaseItem
{
    //Properties
    [SerializeField]
    private Text tfProductName, tfProductPrice;

	[SerializeField]
	private Image productCurrencyIcon;

	[SerializeField]
	private Image productIcon;

	[SerializeField]
	private Image externalStroke;

	[SerializeField]
	private Image glowBG;

	[SerializeField]
	private Image internalStroke;

	public Color externalStrokeColorCommon, externalStrokeColorPremium, externalStrokeColorVip;
	public Color GlowColorCommon, GlowColorPremium, GlowColorVip;
	public Color internalStrokeColorCommon, internalStrokeColorPremium, internalStrokeColorVip;


	public GameObject QuantityPanel;
	public Text tfQuantity;
	public ParticleSystem starParticle;

	private BagData bagData;
	private bool userOwnsThisBag;


    public override void Setup(ProductData purchase)
    {
        currentData = purchase;

		UIData uiRef = Manager<UIData>.Get();

		tfProductName.text = currentData.productType;

		// Player Data
		userOwnsThisBag = false;
		int quantity = 0;
		bagData = ConfigurationManager.Instance.GetBagInfo(currentData.productId);
		if (bagData != null) 
		{
			// The owned count is looked up by the id of the category's bag configuration, not by
			// productId, so products of the same category read the same count.
			PlayerData.ProductInfo bag = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(bagData.category).id);

			quantity = 0;
			if (bag != null)
			{
				quantity += bag.quantity;
			}

			userOwnsThisBag = quantity > 0;
		}

		// Setup UI

		if(userOwnsThisBag) 
		{
			QuantityPanel.SetActive(true);
			tfQuantity.text = quantity.ToString();
			tfProductPrice.text = LocalizationManager.Instance.GetLocaleString("menu_open");//to  open
			productCurrencyIcon.transform.parent.gameObject.SetActive(false);
		}
		else
		{
			QuantityPanel.SetActive(false);
			tfProductPrice.text = DALTETEC.Core.StringUtils.FormatGroupSeparator(currentData.price);

			// Only "cash" gets the hard-currency icon; any other currency gets the soft one.
			productCurrencyIcon.sprite = (currentData.currency == "cash") ? uiRef.hardCurrencyBaseIcon : uiRef.softCurrencyBaseIcon;

			// The icon's parent is hidden when the currency is "matrix".
			productCurrencyIcon.transform.parent.gameObject.SetActive( currentData.currency != "matrix" );
		}

		// The localized category name replaces the productType text set earlier. A category
		// outside these three keeps that text and the previous sprite and colours.
		switch (bagData.category)
		{
			case BagData.BagCategory.common:
				tfProductName.text = LocalizationManager.Instance.GetLocaleString("shop_common_bag");
				productIcon.sprite = uiRef.CommonBagSprite;
				externalStroke.color = externalStrokeColorCommon;
				glowBG.color = GlowColorCommon;
				internalStroke.color = internalStrokeColorCommon;
				break;
			case BagData.BagCategory.premium:
				tfProductName.text = LocalizationManager.Instance.GetLocaleString("shop_premium_bag");
				productIcon.sprite = uiRef.PremiumBagSprite;
				externalStroke.color = externalStrokeColorPremium;
				glowBG.color = GlowColorPremium;
				internalStroke.color = internalStrokeColorPremium;
				break;
			case BagData.BagCategory.vip:
				tfProductName.text = LocalizationManager.Instance.GetLocaleString("shop_vip_bag");
				productIcon.sprite = uiRef.VipBagSprite;
				externalStroke.color = externalStrokeColorVip;
				glowBG.color = GlowColorVip;
				internalStroke.color = internalStrokeColorVip;
				break;
		}
	}


	/// <summary>
	/// Recomputes the owned count the same way Setup does, but it only refreshes the quantity
	/// badge. The price label and currency icon stay as Setup left them.
	/// </summary>
	private void RefreshBagsQuantitiesBadges()
	{
		// Player Data
		int quantity = 0;
		if (bagData != null) 
		{
			PlayerData.ProductInfo bag = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(bagData.category).id);

			if (bag != null)
			{
				quantity += bag.quantity;
			}

			userOwnsThisBag = quantity > 0;
		}

		// Setup UI
		if(userOwnsThisBag) 
		{
			QuantityPanel.SetActive(true);
			tfQuantity.text = quantity.ToString();
		}
	}


    public void Signal_OnBagRelease()
    {
		// Presses are ignored inside the in-game shop.
		if (UIManager.Instance.ActivePageName == "IngamePage")		//Ingame shop
			return;

		GameAudioManager.Instance.PlaySound("click");

		if(!userOwnsThisBag)
		{
			UIRoot.Instance.ShowShopBagsDescriptionPanel(this.currentData);
		}
		else
		{
			//Open the bag
			UIShopPopup.SelectedBagCategory = bagData.category;
			UIRoot.Instance.ShopScrollerPage.OnBagBought();
		}
    }
}
