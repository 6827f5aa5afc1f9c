/*
 * Holds a product id and quantity for bag contents and sorts the id into a BagsProductType by
 * asking PlayerData and the current special event. It is a struct, so classifying a copy leaves
 * the original's type unchanged.
 */
using System.Text;

public struct BagsProduct 
{
    public int id;
    public int quantity;

    public BagsProductType type;

    /// <summary>
    /// Checks run in order and each match overwrites the last, so a later test wins. An id that is
    /// both a ball and hard currency ends as hardCurr. This method never assigns xp.
    /// </summary>
    public void setproductTypeById()
    {
        
        type = BagsProductType.none;
        if (PlayerData.ProductIsCustomizationItem(id))
        {
            type = BagsProductType.customization;
        }
        if (PlayerData.ProductIsBallQuantity(id))
        {
            type = BagsProductType.ball;
        }
        if (PlayerData.ProductIsSkillQuantity(id))
        {
            type = BagsProductType.skill;
        }
        if (PlayerData.ProductIsSoftCurrency(id))
        {
            type = BagsProductType.softCurr;
        }
        if (PlayerData.ProductIsHardCurrency(id))
        {
            type = BagsProductType.hardCurr;
        }
        // An event ticket overrides all earlier results. The visible event is consulted only when
        // there is no active one.
        if (SpecialEventsManager.Get().HasActiveEvent())
        {
            ProductData pdata = ConfigurationManager.Instance.GetProductInfo(SpecialEventsManager.Get().GetActiveEvent(false).thisEvent.ticketProductId);
            if (id == pdata.productId)
            {
                type = BagsProductType.eventTicket;
            }
        }
        else if (SpecialEventsManager.Get().HasVisibleEvent())
        {
            ProductData pdata = ConfigurationManager.Instance.GetProductInfo(SpecialEventsManager.Get().GetVisibleEvent().thisEvent.ticketProductId);
            if (id == pdata.productId)
            {
                type = BagsProductType.eventTicket;
            }
        }

       
        
    }
	
	/// <summary>
	/// Formats as id, " x ", quantity, so id 12 with quantity 3 gives "12 x 3".
	/// </summary>
	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		
		stringBuilder.Append(this.id);
		stringBuilder.Append(" x ");
		stringBuilder.Append(this.quantity);
		
		return stringBuilder.ToString();
	}

   public enum BagsProductType
   {
       none,
       skill,
       ball,
       hardCurr,
       softCurr,
       xp,
       customization,
       eventTicket
   }
}
