public class ProductData
{
    public string id;
    public int productId;
    public int amount;
    public int price;
    public string currency;
    public string productType;
    public string purchaseType;
    public string promotionType;
    public string shopSection;
    public int previousAmount;
    public int previousPrice;
    public int freePercentage;
}
