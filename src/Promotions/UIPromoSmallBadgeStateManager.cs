using System.Collections.Generic;
using UnityEngine;

public class UIPromoSmallBadgeStateManager : MonoBehaviour
{
    public static UIPromoSmallBadgeStateManager Instance = null;

    public GameObject bubbleNewDeal;
    public GameObject bubbleNewKit;

    private List<string> unseenPromoIds = new List<string>();
    private int newOfficialKitId = -1;
    private bool newKitSeen;

    public int NewOfficialKitId { get { return newOfficialKitId; } }

    void Awake()
    {
        Instance = this;
    }

    public bool IsNoNewDealPromo(string promoId)
    {
        return !SoccerPromotions.Instance.PromoExtraData.PromoHasBubble(promoId);
    }

    public bool IsBubbleNewDealVisible()
    {
        return unseenPromoIds.Count > 0;
    }

    public bool IsBubbleNewKitVisible()
    {
        return newOfficialKitId >= 0 && !newKitSeen;
    }

    public void OnPromoActivation(string promoId)
    {
        if (!IsNoNewDealPromo(promoId) && !unseenPromoIds.Contains(promoId))
        {
            unseenPromoIds.Add(promoId);
        }
        RefreshUI(true);
    }

    public void OnPromoDeactivation(string promoId)
    {
        unseenPromoIds.Remove(promoId);
        RefreshUI(true);
    }

    public void OnPromoSystemReset()
    {
        unseenPromoIds.Clear();
    }

    public void OnShopEnter()
    {
        unseenPromoIds.Clear();
        newKitSeen = newOfficialKitId >= 0;
        RefreshUI(true);
    }

    public void RefreshUI(bool isConnected)
    {
        if (newOfficialKitId < 0)
        {
            FindNewOfficialKit();
        }

        if (bubbleNewDeal != null)
        {
            bubbleNewDeal.SetActive(isConnected && IsBubbleNewDealVisible());
        }
        if (bubbleNewKit != null)
        {
            bubbleNewKit.SetActive(isConnected && !IsBubbleNewDealVisible() && IsBubbleNewKitVisible());
        }
    }

    private void FindNewOfficialKit()
    {
        OfficialKitsManager kitsManager = Manager<OfficialKitsManager>.Get();
        UserPlayerPrefsHandler prefs = Manager<UserPlayerPrefsHandler>.Get();
        if (kitsManager == null || prefs == null)
        {
            return;
        }

        List<object> kits = kitsManager.GetOfficialKitsList(false);
        if (kits == null)
        {
            return;
        }

        for (int i = 0; i < kits.Count; i++)
        {
            OfficialKitsManager.OfficialKitDescription kit = kits[i] as OfficialKitsManager.OfficialKitDescription;
            if (kit != null && kit.canBeNew && prefs.IsOfficialKitNew(kit.id))
            {
                newOfficialKitId = kit.id;
                newKitSeen = false;
                return;
            }
        }
    }
}
