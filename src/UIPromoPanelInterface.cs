/*
 * Contract for a promo panel with promo and bundle ids, show and hide hooks, and close and buy
 * clicks. Buy clicks pass a button index in, and the bought item index is read back.
 */
using UnityEngine;

public interface UIPromoPanelInterface
{
   void SetPromoId(string value);
   string GetPromoId();
   void SetBundleId(string value);
   string GetBundleId();
   void OnUnloadPromo();
   void Initialize();
   void OnShow();
   void OnHide();
   void OnCloseClick();
   void OnBuyClick(int btnIdx);
   bool IsActive ();
   int GetBoughtItemIdx();
}
