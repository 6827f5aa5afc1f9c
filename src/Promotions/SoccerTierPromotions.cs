using UnityEngine;

public class SoccerTierPromotions : MonoBehaviour
{
    public static SoccerTierPromotions Instance = null;

    string pendingPromoIdRequest = string.Empty;
    string pendingPromoBundleRequest = string.Empty;
    bool pendingPromoBundleHasBeenDownloaded;
    bool pomIsActive;

    bool HasPendingRequest { get { return !string.IsNullOrEmpty(pendingPromoIdRequest); } }

    public bool ShouldShowExtraBadgeForPendingRequest { get { return !pomIsActive && HasPendingRequest && pendingPromoBundleHasBeenDownloaded; } }

    void Awake()
    {
        Instance = this;
    }

    public void OnPromoSystemInitialized()
    {
        pomIsActive = SoccerPom.Instance != null && SoccerPom.Instance.ExistsActivePromo;
    }

    public void OnPromoSystemReset()
    {
        ClearPendingRequestData();
        pomIsActive = false;
    }

    public void OnPomActivation()
    {
        pomIsActive = true;
        ClearPendingRequestData();
    }

    public void OnPromoActivated(string promoId)
    {
        if (pomIsActive || SoccerPromotions.Instance.PromoExtraData.IsPomPromo(promoId) || promoId.Equals(pendingPromoIdRequest))
        {
            return;
        }

        string bundleId = SoccerPromotions.Instance.GetBundleIdForPromo(promoId);
        if (string.IsNullOrEmpty(bundleId) || SoccerPromotions.Instance.IsBundleAvailable(promoId))
        {
            return;
        }

        pendingPromoIdRequest = promoId;
        pendingPromoBundleRequest = bundleId;
        pendingPromoBundleHasBeenDownloaded = false;
        SoccerPromotions.Instance.PreloadPromoBundle(bundleId);
    }

    public void OnPromoBundleDownloaded(string bundleId)
    {
        if (HasPendingRequest && pendingPromoBundleRequest.Equals(bundleId))
        {
            pendingPromoBundleHasBeenDownloaded = true;
        }
    }

    public void OnShopEnter()
    {
        if (!ShouldShowExtraBadgeForPendingRequest)
        {
            return;
        }

        string triggerStartEventName = "$_START_EVENT".Replace("$", pendingPromoIdRequest.ToUpper());
        ClearPendingRequestData();
        SoccerPromotions.Instance.TriggerPromotionEvent(triggerStartEventName);
    }

    public void OnInappPurchase(string productId)
    {
        if (HasPendingRequest && productId == SoccerPromotions.Instance.GetInappProductIdForPromo(pendingPromoIdRequest))
        {
            ClearPendingRequestData();
        }
    }

    void ClearPendingRequestData()
    {
        pendingPromoIdRequest = string.Empty;
        pendingPromoBundleRequest = string.Empty;
        pendingPromoBundleHasBeenDownloaded = false;
    }
}
