/*
 * Shows one wheel sector. Setup stores the prize, writes its amount into a big or small label, and
 * picks the icon, icon scale and bag glow from the type string. Colors and the zoom and blink
 * animations are applied through separate calls. GetSpinPrize returns the stored prize so the
 * owner can read back what a sector holds.
 */
using UnityEngine;
using UnityEngine.UI;

using DALTETEC.Core;

public class UIWheelItem : MonoBehaviour {
	public Image 			bg;
	public Image			bg2;
	public Image			glow;
	public Image			glow2;
	public Text 			tfLabel_Big;
	public Text 			tfLabel_Small;
	public Image 			icon;
	public Animation 		prizeZoomAnim;
	public Animation 		bgBlinkAnim;
	public Animation 		bagGlowAnim;
	private SpinAndWinData.SpinPrize spinPrize;
	
	public void Setup(SpinAndWinData.SpinPrize _spinPrize, int idx=0) {
		spinPrize = _spinPrize;
		
		tfLabel_Small.text = spinPrize.amount.FormatGroupSeparator();
		tfLabel_Big.text = spinPrize.amount.FormatGroupSeparator();
		
		// Amounts up to 99 use the big label and 100 or more the small one, so 50 shows big and
		// 1,000 small. Both texts are filled so either can show.
		tfLabel_Big.gameObject.SetActive(spinPrize.amount <= 99);
		tfLabel_Small.gameObject.SetActive(spinPrize.amount > 99);
		
		// The glow is cleared first so a reused item dropping from a bag type loses it.
		bagGlowAnim.gameObject.SetActive(false);
		
		icon.transform.localScale = Vector3.one;
		
		// Every bag type, timed or not, ends 5% larger; all other types end at scale 1 once the
		// final assignment applies.
		float extraScale = 1;
		
		switch(spinPrize.type){
		case "coins":
			icon.sprite = Manager<UIData>.Get().softCurrencyIcons[2];
			icon.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
			break;
		case "cash":
			icon.sprite = Manager<UIData>.Get().hardCurrencyIcons[3];
			icon.transform.localScale = new Vector3(1.2f,1.2f,1.2f);
			break;
		case "bag_common":
			extraScale = 1.05f;
			icon.sprite = Manager<UIData>.Get().CommonBagSprite;
			// Only non-timed bags turn the glow animation on.
			bagGlowAnim.gameObject.SetActive(true);
			break;
		case "bag_premium":
			extraScale = 1.05f;
			icon.sprite = Manager<UIData>.Get().PremiumBagSprite;
			bagGlowAnim.gameObject.SetActive(true);
			break;
		case "bag_vip":
			extraScale = 1.05f;
			icon.sprite = Manager<UIData>.Get().VipBagSprite;
			bagGlowAnim.gameObject.SetActive(true);
			break;
		case "timed_bag_common":
			extraScale = 1.05f;
			icon.sprite = Manager<UIData>.Get().GetTimedBadSprite(BagData.BagCategory.timedCommon);
			break;
		case "timed_bag_premium":
			extraScale = 1.05f;
			icon.sprite = Manager<UIData>.Get().GetTimedBadSprite(BagData.BagCategory.timedPremium);
			break;
		case "timed_bag_vip":
			extraScale = 1.05f;
			icon.sprite = Manager<UIData>.Get().GetTimedBadSprite(BagData.BagCategory.timedVip);
			break;
		}
		
		icon.transform.localScale = Vector3.one * extraScale;
		
		// The blink starts hidden; PlayBlinkAnim shows it again.
		bgBlinkAnim.gameObject.SetActive(false);
	}
    
    public void SetupBgColor(Color bgColor) {
    	bg.color = bgColor;
    	bg2.color = bgColor;
    }
    
    public void SetupGlowColor(Color glowColor) {
    	glow.color = glowColor;
    	glow2.color = glowColor;
    }
    
    public SpinAndWinData.SpinPrize GetSpinPrize() {
    	return spinPrize;
    }
    
	public void PlayZoomAnim() {
		// GameUtils.Reset is called on the clip before every Play.
		GameUtils.Reset(prizeZoomAnim);
		prizeZoomAnim.Play();
    }
    
    public void PlayBlinkAnim() {
		// The blink object must be active before playing, since Setup and StopBlinkAnim leave it
		// inactive.
		bgBlinkAnim.gameObject.SetActive(true);
		GameUtils.Reset(bgBlinkAnim);
    	bgBlinkAnim.Play();
    }
    
    public void StopBlinkAnim() {
		bgBlinkAnim.gameObject.SetActive(false);
    }
}
