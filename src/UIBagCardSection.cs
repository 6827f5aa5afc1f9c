/*
 * Shows how many cards a bag grants, either its VIP or its premium count, by lighting that many
 * icons with tinted glows and setting localized amount and description texts.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIBagCardSection : MonoBehaviour {

	public List<Image> cardIcons;
	public List<Image> cardGlows;
	public Text tfAmount;
	public Text tfDesc;

	/// <summary>
	/// Index 1 tints premium glows and index 2 tints VIP glows. Index 0 is fully transparent and is
	/// not used here.
	/// </summary>
	public static Color[] cardColors = new Color[] {
		new Color(0, 0, 0, 0),
		new Color(142/255f, 224/255f, 254/255f),
		new Color(253/255f, 220/255f, 0/255f)
	};

	public void Setup(BagData data, bool vip) {
		int count = vip ? data.vipCards : data.premiumCards;
		// cardGlows is indexed in step with cardIcons, so it needs at least as many entries.
		for (int i = 0; i < cardIcons.Count; i++) {
			if (i < count) {
				cardIcons[i].gameObject.SetActive(true);
				cardGlows[i].gameObject.SetActive(true);
				cardGlows[i].color = vip ? cardColors[2] : cardColors[1];
			}
			else {
				cardIcons[i].gameObject.SetActive(false);
				cardGlows[i].gameObject.SetActive(false);
			}
		}
		tfAmount.text = "x" + count;
		// For example, a VIP bag with 1 card uses "card_vip_singular", and a premium bag with 3
		// uses "card_premium_plural".
		string descKey = "card_" + (vip ? "vip_" : "premium_") + (count == 1 ? "singular" : "plural");
		tfDesc.text = LocalizationManager.Instance.GetLocaleString(descKey);
	}
}
