/*
 * Shows a purchase as plain text: Setup keeps the given ProductData as current data and writes its
 * id and price into the two labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIShopDefaultItem : UIShopPurchaseItem
{    
    [SerializeField] private Text tfProductName = null;
    [SerializeField] private Text tfProductPrice = null;
    [SerializeField] private Image productCurrencyIcon = null;

    public override void Setup(ProductData purchase)
    {
        this.currentData = purchase;
        this.tfProductName.text = this.currentData.id;
        this.tfProductPrice.text = this.currentData.price.ToString();
    }
}
