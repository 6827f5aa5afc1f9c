using System.Collections.Generic;
using Mit_StoreChanges;

public class SoccerStoreChanges : StoreChangesManager
{
    public static SoccerStoreChanges Instance = null;

    void Awake()
    {
        Instance = this;
    }

    protected override Dictionary<string, Dictionary<string, string>> GetActiveReplacementsByCause()
    {
        if (SoccerPromotions.Instance == null)
        {
            return new Dictionary<string, Dictionary<string, string>>();
        }
        return SoccerPromotions.Instance.GetActiveStoreReplacementsByPromoId();
    }

    public static bool PriceOfferIsActiveForKit(OfficialKitsManager.OfficialKitDescription kit)
    {
        return Instance != null && kit != null && !string.IsNullOrEmpty(Instance.GetReplacementForProduct(kit.purchaseId));
    }

    public List<string> GetPromoIdsWithStoreChangesForOfficialKits()
    {
        List<string> promoIds = new List<string>();
        OfficialKitsManager kitsManager = Manager<OfficialKitsManager>.Get();
        if (kitsManager == null)
        {
            return promoIds;
        }

        List<object> kits = kitsManager.GetOfficialKitsList(false);
        if (kits == null)
        {
            return promoIds;
        }

        for (int i = 0; i < kits.Count; i++)
        {
            OfficialKitsManager.OfficialKitDescription kit = kits[i] as OfficialKitsManager.OfficialKitDescription;
            if (kit == null)
            {
                continue;
            }
            string cause = GetReplacementCause(kit.purchaseId);
            if (!string.IsNullOrEmpty(cause) && !promoIds.Contains(cause))
            {
                promoIds.Add(cause);
            }
        }
        return promoIds;
    }
}
