/*
 * Fills a purchase item's title and description with fixed upgrade text instead of product
 * details, still storing the given ProductData.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIShopUpgradeItem : UIShopPurchaseItem
{
    [SerializeField]
    private Text tfTitle;
    [SerializeField]
    private Text tfDescription;

    public override void Setup(ProductData purchase)
    {
        currentData = purchase;

        tfTitle.text = "UPGRADE";

        tfDescription.text = "Please, update the game to be able to see this content";
    }
}
