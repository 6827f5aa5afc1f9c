/// <summary>
/// Plain data record for a bag's id, tag, category and card counts. BagCategory also names the
/// timed, promo and tutorial bags.
/// </summary>
public class BagData {
    public int id;
    public string tag;
    public BagCategory category;
    public int ItemNumber;
    public int premiumCards;
    public int vipCards;

    public BagData()
    {
        
        
    }

    public void PrintDatas()
    {

    }

    public enum BagCategory
    {
        common,
        premium,
        vip,
        legendary,
        commonPromo,
        premiumPromo,
        vipPromo,
        timedCommon,
        timedPremium,
        timedVip,
        tutorial,
        /// <summary>
        /// Alias of common with the same value, so the two compare equal.
        /// </summary>
        bronze = common
    }


}
