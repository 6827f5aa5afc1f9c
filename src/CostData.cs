/*
 * Pairs a cost with a currency string and maps that string to a CurrencyType.
 */
using UnityEngine;

public class CostData
{
    public int cost;
    public string currency;

    public CostData(int _cost, string _currency)
    {
        this.cost = _cost;
        this.currency = _currency;
    }

    public enum CurrencyType
    {
        SoftCurrency,
        HardCurrency,
        Matrix,
        /// <summary>
        /// These aliases share values with the first two members, so COINS equals SoftCurrency.
        /// </summary>
        COINS = SoftCurrency, CASH = HardCurrency, currency = HardCurrency, coin = SoftCurrency
    }

    public CurrencyType currencyType
    {
        // Case-sensitive: only "coins" and "cash" map to soft and hard currency. Anything else,
        // including "Coins" or null, gives Matrix.
        get
        {
            if (currency == "coins")
                return CurrencyType.SoftCurrency;else
                if (currency == "cash")
                    return CurrencyType.HardCurrency;
                else
                    return CurrencyType.Matrix;
        }
    }      
}
