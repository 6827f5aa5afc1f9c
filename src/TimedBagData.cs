/// <summary>
/// Describes a timed bag whose open price is charged per block of time. It derives the full opening
/// price and maps ordinary bag categories to their timed forms.
/// </summary>
public class TimedBagData
{
    public int id;
    public int ItemNumber;
    public BagData.BagCategory Category;
    public int TimeMax;
    public string OpenPriceType;
    public int OpenPricePerTime;
    public int TimePerPrice;
    public int TierId;
    
    public string coinsPrizeDesc;
    public string cardsPrizeDesc;
    public string cashPrizeDesc;

    public bool canGetPremium;
    public bool canGetVip;

    public TimedBagData()
    {
      
    }

    public int MaxPriceToOpen()
    {
        // A zero TimePerPrice returns 0 instead of dividing by zero.
        if (TimePerPrice == 0)
        {
            return 0;
        }
        // Multiplies before dividing so truncation happens once, as in 3600 * 5 / 600 = 30.
        return TimeMax*OpenPricePerTime/TimePerPrice;
    }

    /// <summary>
    /// common, premium and vip (and bronze, equal to common) map to their timed forms, and tutorial
    /// stays tutorial. Any other category leaves Category unchanged.
    /// </summary>
    public void setCategory(BagData.BagCategory category)
    {
        switch (category)
        {
                case BagData.BagCategory.common:
                    Category = BagData.BagCategory.timedCommon;
                break;
                case BagData.BagCategory.premium:
                    Category = BagData.BagCategory.timedPremium;
                break;
                case BagData.BagCategory.vip:
                    Category = BagData.BagCategory.timedVip;
                break;
                case BagData.BagCategory.tutorial:
                    Category = BagData.BagCategory.tutorial;
                break;
        }
    }
}
