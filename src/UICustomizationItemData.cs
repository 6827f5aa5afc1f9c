/*
 * One tile in the customization item grid. Setup stores the item and sets the background tint,
 * rarity badges, tag texts and official-kit logo, then calls UpdateStatus. UpdateStatus reads the
 * current slot from the customize page and the new and equipped state from the managers. It then
 * shows either a sprite icon or a render texture blitted from the item model, sizes the tint
 * overlay to match, and shows the unwearable overlay when needed. A tap is forwarded to the active
 * UICustomizePage. FreeRenderTexture releases the texture the raw icon owns.
 */
using UnityEngine;

public class UICustomizationItemData : MonoBehaviour
{
    public GameObject commonGo;
    public GameObject premiumGo;
    public GameObject vipGo;
    public GameObject officialKitGo;
    public UnityEngine.UI.Image officialKitLogo;
    public GameObject disequipGo;
    public UnityEngine.UI.Text tfIDDebug;
    [SerializeField]
    private GameObject unwearableTapGo;
    public GameObject selectedStroke;
    public UnityEngine.UI.Image icon;
    public UnityEngine.UI.RawImage rawIcon;
    public UnityEngine.UI.Image iconTint;
    public GameObject newGo;
    public UnityEngine.UI.Text tfNew;
    public UnityEngine.UI.Text tfPremium;
    public UnityEngine.UI.Text tfVip;
    [SerializeField]
    private GameObject womanOnly;
    [SerializeField]
    private GameObject manOnly;

    private CustomizationItemData customizationItemData;

    /// <summary>
    /// True only when the item type has no unequip fallback. It gates the disequip badge and taps
    /// on an equipped item.
    /// </summary>
    private bool isDisequippable = false; 
    

    public CustomizationItemData GetCustomizationItemData()
    {
        return customizationItemData;
    }

    public void Setup(CustomizationItemData customizationData)
    {
        // Null data leaves the tile and the stored item unchanged.
        if(customizationData == null)
            return;

        tfIDDebug.gameObject.SetActive(false);

		// Background tint is applied only when a child at this path exists with an Image.
		var bgTransform = transform.Find ("bt/bg");
        if(bgTransform != null)
        {
            var bgImage = bgTransform.GetComponent<UnityEngine.UI.Image>();
            if(bgImage != null && customizationData.model != null)
            {
                bgImage.color = customizationData.model.EquipIconTintColor;
            }
        }

        // Tag texts are localized only for the rarity that uses them.
        if (customizationData.rarity == CustomizationItemRarity.premium)
        {
            tfPremium.text = LocalizationManager.Instance.GetLocaleString("items_premium_tag");
        }

        if (customizationData.rarity == CustomizationItemRarity.vip)
        {
            tfVip.text = LocalizationManager.Instance.GetLocaleString("items_vip_tag");
        }

		customizationItemData = customizationData;

        // These toggles must run before UpdateStatus, because SetupIconPositions reads premiumGo
        // and vipGo to pick the icon scale and offset.
        commonGo.SetActive(customizationData.rarity == CustomizationItemRarity.common);
        premiumGo.SetActive(customizationData.rarity == CustomizationItemRarity.premium);
        vipGo.SetActive(customizationData.rarity == CustomizationItemRarity.vip);

        if(customizationData.model != null)
        {
            officialKitGo.SetActive(customizationData.model.HasOfficialKit());
            officialKitLogo.sprite = customizationData.model.officialKitSprite;
            officialKitLogo.SetNativeSize();
		}
        else
        {
            officialKitGo.SetActive(false);
        }

        isDisequippable = customizationItemData.type.unequipFallback == null;
        
        UpdateStatus();   
    }

    public void UpdateStatus()
    {
        // Before any successful Setup there is nothing to show.
        if(customizationItemData == null)
            return;

        womanOnly.SetActive(false);
        manOnly.SetActive(false);

        var slotId = (int)UIRoot.Instance.CustomizePage.slotId;
        var isNew = Manager<UserPlayerPrefsHandler>.Get().ItemIsInList(customizationItemData.id);
        var isEquipped = Manager<soccer.PlayerCustomizationDataManager>.Get().IsEquipped(slotId, customizationItemData.id);
         
        // The new badge is hidden once the item is equipped in the current slot.
        newGo.SetActive(isNew && !isEquipped);
        selectedStroke.SetActive(isEquipped);
        disequipGo.SetActive(isEquipped && isDisequippable);

        // Sprite path: the model does not ask for blitting and has an equip sprite.
        if(customizationItemData.model != null && !customizationItemData.model.blitIcon && customizationItemData.model.EquipIcon != null)
        {
            icon.gameObject.SetActive(true);
            rawIcon.gameObject.SetActive(false);
            icon.sprite = customizationItemData.model.EquipIcon;

            var hasTint = customizationItemData.model.EquipIconTint != null;
            iconTint.gameObject.SetActive(hasTint);

            if(hasTint)
            {
                iconTint.sprite = customizationItemData.model.EquipIconTint;

                if(customizationItemData.model.useIconTintColor)
                {
                    iconTint.color = customizationItemData.model.EquipIconTintColor;
                }
                else
                {
                    iconTint.color = Color.white;
                }
            }

            // With useIconTintSize the tint keeps its own sprite size. Otherwise it takes the
            // icon's size so the two overlap exactly.
            if(hasTint && customizationItemData.model.useIconTintSize)
            {
                SetupIconPositions(icon.GetComponent<RectTransform>(), customizationItemData.model.EquipIcon.rect.width, customizationItemData.model.EquipIcon.rect.height,
                                   iconTint.GetComponent<RectTransform>(), customizationItemData.model.EquipIconTint.rect.width, customizationItemData.model.EquipIconTint.rect.height);
            }
            else
            {
                SetupIconPositions(icon.GetComponent<RectTransform>(), customizationItemData.model.EquipIcon.rect.width, customizationItemData.model.EquipIcon.rect.height,
                                   iconTint.GetComponent<RectTransform>(), customizationItemData.model.EquipIcon.rect.width, customizationItemData.model.EquipIcon.rect.height);
            }
                        
        }
        else if(customizationItemData.model != null && customizationItemData.model.blitIcon && customizationItemData.model.EquipIconTexture != null && customizationItemData.model.EquipIconMask != null && customizationItemData.model.EquipIconBlitMaterial != null)
        {
            icon.gameObject.SetActive(false);
            rawIcon.gameObject.SetActive(true);
            
            // The existing render texture is reused only when its size matches the source. For
            // example, a 256x256 texture shown for a 128x128 source is destroyed and a new one is
            // generated.
            if (rawIcon.texture == null || rawIcon.texture.width != customizationItemData.model.EquipIconTexture.width ||
                rawIcon.texture.height != customizationItemData.model.EquipIconTexture.height)
            {
                if(rawIcon.texture != null)
                {
                    var auxTex = rawIcon.texture;
                    rawIcon.texture = null;
                    Destroy(auxTex);
                }
                
                rawIcon.texture = customizationItemData.model.GenerateRenderTextureForIcon();
            }

            // Blitting runs on every call, so a reused texture always shows the current item.
            customizationItemData.model.BlitIconOnRenderTexture(rawIcon.texture as RenderTexture);
                        
            
            var hasTint = customizationItemData.model.EquipIconTint != null;
            iconTint.gameObject.SetActive(hasTint);
            
            if(hasTint)
            {
                iconTint.sprite = customizationItemData.model.EquipIconTint;
                
                if(customizationItemData.model.useIconTintColor)
                {
                    iconTint.color = customizationItemData.model.EquipIconTintColor;
                }
                else
                {
                    iconTint.color = Color.white;
                }
            }
            
            if(hasTint && customizationItemData.model.useIconTintSize)
            {
                SetupIconPositions(rawIcon.GetComponent<RectTransform>(), customizationItemData.model.EquipIconTexture.width, customizationItemData.model.EquipIconTexture.height,
                                   iconTint.GetComponent<RectTransform>(), customizationItemData.model.EquipIconTint.rect.width, customizationItemData.model.EquipIconTint.rect.height);
            }
            else
            {
                SetupIconPositions(rawIcon.GetComponent<RectTransform>(), customizationItemData.model.EquipIconTexture.width, customizationItemData.model.EquipIconTexture.height,
                                   iconTint.GetComponent<RectTransform>(), customizationItemData.model.EquipIconTexture.width, customizationItemData.model.EquipIconTexture.height);
            }
        }
        else
        {
			// Neither icon source is usable, so all icon layers are hidden.
			icon.gameObject.SetActive(false);
            rawIcon.gameObject.SetActive(false);
			iconTint.gameObject.SetActive(false);
        }

        if(customizationItemData.model != null)
        {
            // The tap blocker shows when the item can't be worn with an official kit and the
            // current slot has one equipped.
            unwearableTapGo.SetActive(customizationItemData.model.unavailableIfOfficialKitEquipped && Manager<soccer.PlayerCustomizationDataManager>.Get().HasOfficialKit((int)UIRoot.Instance.CustomizePage.slotId));
        }
        else
        {
            unwearableTapGo.SetActive(false);
        }
    }
    
    /// <summary>
    /// The texture reference is cleared before Destroy so the RawImage never points at a destroyed
    /// texture. Render textures are also released first.
    /// </summary>
    public void FreeRenderTexture()
    {
        if(rawIcon.texture != null)
        {
            var tempTexture = rawIcon.texture;
            rawIcon.texture = null;
            
            if(tempTexture is RenderTexture)
            {
                (tempTexture as RenderTexture).Release();
            }
            
            Destroy(tempTexture);
        }
    }

    /// <summary>
    /// Premium and vip tiles scale the icon to 0.98 and lower it to y -9. Other tiles use scale 1
    /// at y -2. For example, a common 100x80 sprite gets sizeDelta 100x80 at (0, -2). The tint
    /// copies the icon's scale and position.
    /// </summary>
    private void SetupIconPositions(RectTransform mainIcon, float width, float height, RectTransform iconTint, float tintWidth, float tintHeight)
    {
        const float yOffset = -2f;   
        float scale = 1f;

        var yValue = yOffset;
        
        if(premiumGo.activeSelf || vipGo.activeSelf)
        {
            scale = 0.98f;
            yValue = -9f;
        }

        mainIcon.sizeDelta = new Vector2(width, height);
        mainIcon.anchoredPosition = new Vector2(0, yValue);
        mainIcon.localScale = Vector3.one * scale;

        iconTint.localScale = mainIcon.localScale;
        iconTint.sizeDelta = new Vector2(tintWidth, tintHeight);
        iconTint.anchoredPosition = mainIcon.anchoredPosition;
    }
    
    public void Signal_OnPressed()
    {
        if (!UIRoot.IsInputValid)
            return;

		// Tapping an equipped item that can't be unequipped does nothing. Other taps play a click
		// and go to the page.
		if(Manager<soccer.PlayerCustomizationDataManager>.Get().IsEquipped((int)UIRoot.Instance.CustomizePage.slotId, customizationItemData.id))
        {
            if(!isDisequippable)
                return;
        }
		
        GameAudioManager.Instance.PlaySound("click", false);
        UIManager.Instance.ActivePage.GetComponent<UICustomizePage>().OnEquipmentItemClick(this);
    }
    
    public void Signal_OnOver()
    {
    }

    public void Signal_OnOut()
    {
    }
    
    /// <summary>
    /// Pointer detection only relays to the empty over and out handlers.
    /// </summary>
    private void OnPointerEnterDetection()
    {
        Signal_OnOver();
    }
    
    private void OnPointerExitDetection()
    {
        Signal_OnOut();
    }
}
