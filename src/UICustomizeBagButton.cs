/*
 * Bag button for the customize page. Setup adds up the player's owned bags across six categories
 * (common, premium and vip, each with a promo version) and shows a badge with the total.
 * SetInteractable switches the button and its rays together. Pressing sends the equipped items to
 * the server and then hands the click to the active UICustomizePage.
 */
using UnityEngine;

public class UICustomizeBagButton : MonoBehaviour
{
    public UnityEngine.UI.Image icon;
    public UnityEngine.UI.Text tfMore;
    public GameObject badgeGo;
    public UnityEngine.UI.Text tfBadgeLabel;
    public UnityEngine.UI.Button button;
    public GameObject raysRoot;

    public void Setup()
    {
            tfMore.text = LocalizationManager.Instance.GetLocaleString("items_bags");

        var commonBagQuantity = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.common).id);
        // A missing bag entry means the player owns none of that bag, so it counts as zero.
        var commonCount = (commonBagQuantity == null) ? 0 : commonBagQuantity.quantity;

        var premiumBagQuantity = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.premium).id);
        var premiumCount = (premiumBagQuantity == null) ? 0 : premiumBagQuantity.quantity;

        var vipBagQuantity = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.vip).id);
        var vipCount = (vipBagQuantity == null) ? 0 : vipBagQuantity.quantity;

        var promoCommonBagQuantity = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.commonPromo).id);
        var promoCommonCount = (promoCommonBagQuantity == null) ? 0 : promoCommonBagQuantity.quantity;
        
        var promoPremiumBagQuantity = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.premiumPromo).id);
        var promoPremiumCount = (promoPremiumBagQuantity == null) ? 0 : promoPremiumBagQuantity.quantity;
        
        var promoVipBagQuantity = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(BagData.BagCategory.vipPromo).id);
        var promoVipCount = (promoVipBagQuantity == null) ? 0 : promoVipBagQuantity.quantity;
        
        // Example: 2 common and 1 vip promo bag give a badge of 3.
        var totalCount = commonCount + premiumCount + vipCount + promoCommonCount + promoPremiumCount + promoVipCount;
        
        var itemsRange = totalCount;
        
        // At zero the badge is hidden and its label keeps its previous text.
        badgeGo.SetActive(itemsRange > 0);
        
        if(itemsRange > 0)
        {
            tfBadgeLabel.text = itemsRange.ToString();
        }

    }

    public void UpdateStatus()
    {
    }

    public void SetInteractable(bool value)
    {
        button.interactable = value;
        // The rays show only while the button can be pressed.
        raysRoot.SetActive(value);
    }
    
    public void Signal_OnPressed()
    {
        if (!UIRoot.IsInputValid)
        {
            return;
        }
            
        GameAudioManager.Instance.PlaySound("click", false);
		// Equipped items are sent to the server before the page handles the bag click.
		ServerConnection.Instance.SendEquippedItems();
        UIManager.Instance.ActivePage.GetComponent<UICustomizePage>().OnCustomizeBagClick(this);
    }
    
    public void Signal_OnOver()
    {
    }
    
    public void Signal_OnOut()
    {
    }
    
    private void OnPointerEnterDetection()
    {
        Signal_OnOver();
    }
    
    private void OnPointerExitDetection()
    {
        Signal_OnOut();
    }
}
