/// <summary>
/// Callback contract with a single method, RefreshPrices, for objects that respond to in-app price
/// updates.
/// </summary>
public interface SoccerInAppsPricesRefreshListener
{
	void RefreshPrices();
}
