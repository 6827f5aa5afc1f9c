// The shop button of the footer and the tiers page: its badge counts the bags the player owns and has not opened.
using UnityEngine;
using UnityEngine.UI;

public class UIShopButton : MonoBehaviour
{
	public GameObject badgeGo;
	public Text tfBadge;

	public void Setup()
	{
		int bags = 0;
		foreach (BagData.BagCategory category in new[] { BagData.BagCategory.common, BagData.BagCategory.premium, BagData.BagCategory.vip })
		{
			PlayerData.ProductInfo bag = PlayerData.Instance.GetBagsInfo(ConfigurationManager.Instance.GetBagInfo(category).id);
			if (bag != null)
				bags += bag.quantity;
		}

		badgeGo.SetActive(bags > 0);
		tfBadge.text = bags.ToString();
	}
}
