/*
 * Shows the collect popup with the user's country flag and a points count on both the cup and
 * no-cup layouts. Both counts default to "1" before base.OnShow fills rewards.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIWCCollectPopup : UISpecialEventCupCollectPopup
{
    [Header("Points Section - Cup")]
    [SerializeField] private Text pointsCount;
    [SerializeField] private Image flagImage;

    [Header("Points Section - No cup")]
    [SerializeField] private Text pointsCountNoCup;
    [SerializeField] private Image flagImageNoCup;

    protected override void OnShow(UIPopup popup)
    {
        pointsCountNoCup.text = "1";
        pointsCount.text = "1";
        base.OnShow(popup);

        // Any ExtraItem reward overwrites both counts with its quantity; if several exist, the
        // last one in the list wins.
        if (rewards != null)
        {
            for (int k = 0; k < rewards.Count; k++)
            {
                if (rewards[k].type == SpecialEventReward.Type.ExtraItem)
                {
                    pointsCountNoCup.text = rewards[k].quantity.ToString();
                    pointsCount.text = rewards[k].quantity.ToString();
                }
            }
        }

        var sprite = Manager<UIData>.Get().GetCountryFlagSprite(WclManager.Get().userCountry.country_code);
        flagImage.sprite = sprite;
        flagImageNoCup.sprite = sprite;
    }
}
