/// <summary>
/// Plain data record for a product with parallel price and currency arrays. PrintDatas joins each
/// array into a comma-terminated string, so prices 10 and 20 give "10,20,".
/// </summary>
public class OtherProductData 
{
    public int id;
    public string type;
    public int productId;

    public int[] priceList;
    public string[] currencyList;
    
    public OtherProductData()
    {
    }

    public void PrintDatas()
    {
        string priceText = string.Empty;
        foreach (int item in priceList)
        {
            priceText += item.ToString()+",";
        }
        string currencyText = string.Empty;
        foreach (string item in currencyList)
        {
            currencyText += item + ",";
        }
        

    }
}
