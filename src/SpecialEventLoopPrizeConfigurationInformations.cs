/*
 * Holds one configured loop prize: the level and attempt ranges it applies to, its coin, per-tier
 * card and extra item amounts, and the text id for its info popup; ToString gives a one-line debug
 * summary.
 */
using System.Text;

public struct SpecialEventLoopPrizeConfigurationInformations
{
    public string rewardId;
    /// <summary>
    /// The parser treats both ranges as inclusive at both ends.
    /// </summary>
    public int fromLevel;
    public int toLevel;
    public int fromAttempt;
    public int toAttempt;

    public int coins;

    public int commonCards;
    public int premiumCards;
    public int vipCards;
    public int randomCards;

    public int extraItemId;
    public int extraItemQuantity;

    public string prizeId;

    public string infoPopupTextId;

    /// <summary>
    /// The summary leaves out the attempt range and the popup text id.
    /// </summary>
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("This Prize -> ");
        sb.Append(this.rewardId);
        sb.Append(", fromLevel ");
        sb.Append(this.fromLevel);
        sb.Append(", toLevel ");
        sb.Append(this.toLevel);        
        sb.Append(", prizeId ");
        sb.Append(this.prizeId);
        sb.Append(", coins: ");
        sb.Append(this.coins);
        sb.Append(", common: ");
        sb.Append(this.commonCards);
        sb.Append(", premium: ");
        sb.Append(this.premiumCards);
        sb.Append(", vip: ");
        sb.Append(this.vipCards);
        sb.Append(", random: ");
        sb.Append(this.randomCards);
        sb.Append(", extra item: ");
        sb.Append(this.extraItemId);
        sb.Append(", quantity: ");
        sb.Append(this.extraItemQuantity);
        return sb.ToString();
    }

}
