/*
 * Fills one prize row with an icon picked from UIData by the prize's type string and a label
 * reading "x " plus the amount with group separators.
 */
using UnityEngine;
using UnityEngine.UI;

using DALTETEC.Core;

public class UIWheelInfoPrizeItem : MonoBehaviour {
    public Image            icon;
    public Text             tfLabel;

    public void Setup(SpinAndWinData.SpinPrize spinPrize) {
        UIData data = Manager<UIData>.Get();
        // The hard-currency icon at index 2 is the default, so a type matching no case still shows
        // an icon. "cash" and "bucks" set that same icon explicitly.
        Sprite prizeSprite = data.hardCurrencyIcons[2]; 
		switch(spinPrize.type) {
        case "cash":
		case "bucks":
            prizeSprite = data.hardCurrencyIcons[2];
            break;
        case "coins":
            prizeSprite = data.softCurrencyIcons[2];
            break;
		case "bag_vip":
			prizeSprite = data.VipBagSprite;
			break;
  		case "bag_premium":
			prizeSprite = data.PremiumBagSprite;
			break;
		case "bag_common":
			prizeSprite = data.CommonBagSprite;
			break;
		case "timed_bag_vip":
			// Timed bags take their sprite from GetTimedBadSprite by category, not from a fixed
			// field.
			prizeSprite = data.GetTimedBadSprite(BagData.BagCategory.timedVip);
			break;
  		case "timed_bag_premium":
			prizeSprite = data.GetTimedBadSprite(BagData.BagCategory.timedPremium);
			break;
		case "timed_bag_common":
			prizeSprite = data.GetTimedBadSprite(BagData.BagCategory.timedCommon);
			break;
		}
		
        icon.sprite = prizeSprite;
        tfLabel.text = "x " + spinPrize.amount.FormatGroupSeparator();
    }  
}
