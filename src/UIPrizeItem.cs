/*
 * Fills one reward slot with an icon and an optional "x amount" label. Both FillProduct overloads
 * first reset the slot, then route by prize kind. The kinds are hard or soft currency, daily spin,
 * bag, ball quantity, special-event ticket, customization item or skill, resolved through
 * ConfigurationManager and the item managers. The Setup overloads and SetupTicket do the work for
 * each kind. For blitted customization icons the slot keeps its own render texture in rawIcon,
 * reused while the size matches and destroyed when replaced or by Free.
 */
using UnityEngine;
using UnityEngine.UI;
using Soccer;
using DALTETEC.Core;

public class UIPrizeItem : MonoBehaviour
{
	/// <summary>
	/// bgGrey, tfLabel and iconOutline are null-checked before each use, while icon, rawIcon and
	/// iconTint must be assigned.
	/// </summary>
	public Image		bgGrey;
	public Image		icon;
	public RawImage		rawIcon;
	public Image		iconTint;
	public Text			tfLabel;
	public Image		iconOutline;

	/// <summary>
	/// "coins" and "cash" select currency icons, and null, empty or "none" leave only the reset
	/// applied. Any other id is resolved as a product. bundleProductAmount must be an integer
	/// string wherever it is parsed, since int.Parse throws otherwise.
	/// </summary>
	public void FillProduct(string bundleProductID, string bundleProductAmount)
	{
		icon.gameObject.SetActive(true);
		rawIcon.gameObject.SetActive(false);

		if (iconTint.gameObject.activeSelf)
			iconTint.gameObject.SetActive(false);

		if (bgGrey != null)
		{
			bgGrey.gameObject.SetActive(false);
			
		}
		if (iconOutline != null)
		{
			iconOutline.gameObject.SetActive(false);
		}
		// The anchored offset of (70, -5) stays set for later fills of this slot.
		if (bundleProductID == "coins")
		{
			icon.sprite		= Manager<UIData>.Get().hardCurrencyIcons[2];
			icon.rectTransform.anchoredPosition = new Vector2(70, -5);

			if (tfLabel != null)
			{
				tfLabel.text = "x" + StringUtils.FormatGroupSeparator(int.Parse(bundleProductAmount));
			}
		}
		else if (bundleProductID == "cash")
		{
			icon.sprite		= Manager<UIData>.Get().softCurrencyIcons[3];

			if (tfLabel != null)
			{
				tfLabel.text = "x" + StringUtils.FormatGroupSeparator(int.Parse(bundleProductAmount));
			}
		}
		else if (!string.IsNullOrEmpty(bundleProductID) && bundleProductID != "none")
		{
			ProductData productData = null;
			int portalID = -1;
			string productType = string.Empty;
			// A numeric id is looked up as a portal id; for other ids TryParse sets portalID to 0,
			// so the ball, event, customization and skill checks below run with 0.
			if (int.TryParse(bundleProductID, out portalID))
			{
				productData = ConfigurationManager.Instance.GetProductInfo(portalID);
			}
			else
			{
				productData = ConfigurationManager.Instance.GetProductInfo(bundleProductID);
			}
			
			if (productData != null)
				productType = productData.productType;
			
			// productType stays empty when no product is found, so resolution falls through to the
			// portal-id checks.
			if (productType == "type_daily_spin")
			{
				icon.sprite = Manager<UIData>.Get().DailySpinSprite;
				
				if (tfLabel != null)
				{
					tfLabel.text = "x" + StringUtils.FormatGroupSeparator(int.Parse(bundleProductAmount));
				}
			}
			else if (productType == "type_bag")
			{
				// A bag id with no bag info gets neither a sprite nor a label.
				BagData bagData = ConfigurationManager.Instance.GetBagInfo(productData.productId);
				if (bagData != null)
				{
					if (bagData.category == BagData.BagCategory.common)
					{
						icon.sprite = Manager<UIData>.Get().CommonBagSprite;
					}
					else if (bagData.category == BagData.BagCategory.premium)
					{
						icon.sprite = Manager<UIData>.Get().PremiumBagSprite;
					}
					else if (bagData.category == BagData.BagCategory.vip)
					{
						icon.sprite = Manager<UIData>.Get().VipBagSprite;
					}
					
					if (tfLabel != null)
					{
						tfLabel.text = "x" + StringUtils.FormatGroupSeparator(int.Parse(bundleProductAmount));
					}
				}
			}
			else if (PlayerData.ProductIsBallQuantity(portalID))
			{
				Setup(portalID, int.Parse(bundleProductAmount));
			}
			else if (PlayerData.ProductIsSpecialEventItem(portalID) && Manager<SpecialEventsManager>.Get().HasActiveEvent())
			{
				SetupTicket(portalID, int.Parse(bundleProductAmount));
			}
			else
			{
				CustomizationItemData customizationItemData = Manager<CharacterCustomizationManager>.Get().GetCustomizationItem(portalID);
				if (customizationItemData != null)
				{
					Setup(customizationItemData);
					
					if (tfLabel != null)
					{
						// The amount string is shown as given, without parsing or group
						// separators.
						tfLabel.text = "x" + bundleProductAmount;
					}
				}
				else
				{
					// Last fallback is a skill matched by quantity id; if none matches, the slot
					// keeps only its reset state.
					var skill = SkillsManager.Instance.GetSkillByQuantityId(portalID);
					if (skill != null)
					{
						Setup(skill.SkillData, int.Parse(bundleProductAmount));
					}
				}
			}
		}
	}

	/// <summary>
	/// Same routing as the string overload, but the type comes from type_enum and delta_amount is
	/// shown directly, so nothing is parsed. Here the skill lookup also requires
	/// ProductIsSkillQuantity, and iconTint is not reset.
	/// </summary>
	public void FillProduct(soccer.user_info_update product)
	{
		icon.gameObject.SetActive(true);
		rawIcon.gameObject.SetActive(false);
		
		if (bgGrey != null)
		{
			bgGrey.gameObject.SetActive(false);
		}
		
		if (iconOutline != null)
		{
			iconOutline.gameObject.SetActive(false);
		}
		
		if (product.type == soccer.user_info_update.type_enum.hard_currency)
		{
			icon.sprite		= Manager<UIData>.Get().hardCurrencyIcons[2];
			icon.rectTransform.anchoredPosition = new Vector2(70, -5);

			if (tfLabel != null)
			{
				tfLabel.text = "x" + StringUtils.FormatGroupSeparator(product.delta_amount);
			}
		}
		else if (product.type == soccer.user_info_update.type_enum.soft_currency)
		{
			icon.sprite		= Manager<UIData>.Get().softCurrencyIcons[3];
			
			if (tfLabel != null)
			{
				tfLabel.text = "x" + StringUtils.FormatGroupSeparator(product.delta_amount);
			}
		}
		else if (product.type == soccer.user_info_update.type_enum.portal_item)
		{
			ProductData productData = ConfigurationManager.Instance.GetProductInfo(product.product_id);
			string productType = string.Empty;
			
			if (productData != null)
				productType = productData.productType;
			
			if (productType == "type_daily_spin")
			{
				icon.sprite = Manager<UIData>.Get().DailySpinSprite;
				
				if (tfLabel != null)
				{
					tfLabel.text = "x" + StringUtils.FormatGroupSeparator(product.delta_amount);
				}
			}
			else if (productType == "type_bag")
			{
				// productData is non-null here, because an empty productType never equals
				// "type_bag".
				BagData bagData = ConfigurationManager.Instance.GetBagInfo(productData.productId);
				if (bagData != null)
				{
					if (bagData.category == BagData.BagCategory.common)
					{
						icon.sprite = Manager<UIData>.Get().CommonBagSprite;
					}
					else if (bagData.category == BagData.BagCategory.premium)
					{
						icon.sprite = Manager<UIData>.Get().PremiumBagSprite;
					}
					else if (bagData.category == BagData.BagCategory.vip)
					{
						icon.sprite = Manager<UIData>.Get().VipBagSprite;
					}
					
					if (tfLabel != null)
					{
						tfLabel.text = "x" + StringUtils.FormatGroupSeparator(product.delta_amount);
					}
				}
			}
			else if (PlayerData.ProductIsBallQuantity(product.product_id))
			{
				Setup(product.product_id, product.delta_amount);
			}
			else if (PlayerData.ProductIsSpecialEventItem(product.product_id) && Manager<SpecialEventsManager>.Get().HasActiveEvent())
			{
				SetupTicket(product.product_id, product.delta_amount);
			}
			else
			{
				CustomizationItemData customizationItemData = Manager<CharacterCustomizationManager>.Get().GetCustomizationItem(product.product_id);
				if (customizationItemData != null)
				{
					Setup(customizationItemData);
					
					if (tfLabel != null)
					{
						tfLabel.text = "x" + product.delta_amount;
					}
				}
				else if (PlayerData.ProductIsSkillQuantity(product.product_id))
				{
					var skill = SkillsManager.Instance.GetSkillByQuantityId(product.product_id);
					if (skill != null)
					{
						Setup(skill.SkillData, product.delta_amount);
					}
				}
			}
		}
	}

	/// <summary>
	/// Chooses one of three displays from the item's model. A sprite EquipIcon with grey backdrop
	/// is used when blitIcon is false. A blitted render texture is used when blitIcon is true and
	/// texture, mask and material all exist. Otherwise both icons are hidden. The tint overlay
	/// appears only when the model supplies a tint sprite.
	/// </summary>
	public void Setup(CustomizationItemData customizationItemData)
	{
		if (customizationItemData.model != null && customizationItemData.model.blitIcon == false && customizationItemData.model.EquipIcon != null)
		{
			icon.gameObject.SetActive(true);
			rawIcon.gameObject.SetActive(false);

			icon.sprite = customizationItemData.model.EquipIcon;
			if (bgGrey != null)
				bgGrey.gameObject.SetActive(true);
		}
		else if (customizationItemData.model != null && customizationItemData.model.blitIcon == true && customizationItemData.model.EquipIconTexture != null && customizationItemData.model.EquipIconMask != null && customizationItemData.model.EquipIconBlitMaterial != null)
		{
			icon.gameObject.SetActive(false);
			rawIcon.gameObject.SetActive(true);

			// The existing render texture is reused when its size matches the source texture.
			// Otherwise the slot destroys the one it owns and generates a new one from the model.
			if (rawIcon.texture == null || rawIcon.texture.width != customizationItemData.model.EquipIconTexture.width || rawIcon.texture.height != customizationItemData.model.EquipIconTexture.height)
			{
				if (rawIcon.texture != null)
				{
					var destroyTexture = rawIcon.texture;
					rawIcon.texture = null;
					Destroy(destroyTexture);
				}

				rawIcon.texture = customizationItemData.model.GenerateRenderTextureForIcon();
			}

			// The icon is drawn into the texture on every call, including when the texture was
			// reused.
			customizationItemData.model.BlitIconOnRenderTexture(rawIcon.texture as RenderTexture);
		}
		else
		{
			icon.gameObject.SetActive(false);
			rawIcon.gameObject.SetActive(false);
		}

		if (customizationItemData.model != null && customizationItemData.model.EquipIconTint != null)
		{
			iconTint.gameObject.SetActive(true);
			iconTint.sprite = customizationItemData.model.EquipIconTint;
		}
		else if (iconTint.gameObject.activeSelf)
			iconTint.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// The id must resolve to a ball, because the result is used without a null check; the label
	/// reads the localised ball name followed by " x" and the quantity.
	/// </summary>
	public void Setup(int ballId, int quantity)
	{
		var ball = Manager<BallsManager>.Get().GetBallByQuantityId(ballId);
		
		icon.sprite = ball.GetBallIconForUi();
		
		if (iconOutline != null)
		{
			iconOutline.gameObject.SetActive (true);
			
			var iconRect = icon.GetComponent<RectTransform>();
			var iconOutlineRect = iconOutline.GetComponent<RectTransform>();
			var newHeight = iconRect.sizeDelta.y;
			// The outline keeps the sprite's aspect at the icon's height plus 2: a 50x100 sprite
			// on a 100-high icon gives 52 by 102.
			iconOutlineRect.sizeDelta = new Vector2(newHeight * icon.sprite.rect.width / icon.sprite.rect.height + 2, newHeight + 2);
		}
		
		if (tfLabel != null)
		{
			tfLabel.gameObject.SetActive(true);
			tfLabel.text = LocalizationManager.Instance.GetLocaleString(ball.BallData.Tag) + " x" + quantity;
		}
	}
	
	/// <summary>
	/// Same layout as the ball overload, using the skill's icon and localised title.
	/// </summary>
	public void Setup(SkillData skillData, int quantity)
	{
		icon.sprite = Manager<UIData>.Get().GetSkillIcon(skillData.Icon);
		
		if (iconOutline != null)
		{
			iconOutline.gameObject.SetActive (true);
			
			var iconRect = icon.GetComponent<RectTransform>();
			var iconOutlineRect = iconOutline.GetComponent<RectTransform>();
			var newHeight = iconRect.sizeDelta.y;
			iconOutlineRect.sizeDelta = new Vector2(newHeight * icon.sprite.rect.width / icon.sprite.rect.height + 2, newHeight + 2);
		}
		
		if (tfLabel != null)
		{
			tfLabel.gameObject.SetActive(true);
			tfLabel.text = LocalizationManager.Instance.GetLocaleString(skillData.TitleTag) + " x" + quantity;
		}
	}
	
	/// <summary>
	/// Shows the special-event ticket sprite and an "x amount" label with the outline hidden.
	/// </summary>
	public void SetupTicket(int id, int amount)
	{
		var ticketSprite = Manager<UIData>.Get().GetSpecialEventTicketIcon();
		
		Debug.LogError(ticketSprite);
		
		icon.sprite = ticketSprite;

		if (iconOutline != null)
			iconOutline.gameObject.SetActive(false);
		
		if (tfLabel != null)
		{
			tfLabel.gameObject.SetActive(true);
			tfLabel.text = "x " + amount;
		}
	}
	
	/// <summary>
	/// Releases the render texture created by Setup for blitted icons; sprite icons need no
	/// release.
	/// </summary>
	public void Free()
	{
		if (rawIcon.texture != null)
		{
			var destroyTexture = rawIcon.texture;
			rawIcon.texture = null;
			Destroy(destroyTexture);
		}
	}
}
