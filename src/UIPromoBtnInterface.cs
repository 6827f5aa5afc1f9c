/*
 * Contract for a promo button: get and set its promo id, initialize, set up, and handle clicks.
 */
using UnityEngine;

public interface UIPromoBtnInterface
{  
    void SetPromoId(string value);
    string GetPromoId();
    void Initialize();
    void Setup();
    void OnClick();
}
