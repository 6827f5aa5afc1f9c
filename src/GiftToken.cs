/*
 * Holds the data of one gift exchange entry and decides whether that entry is usable, judging fake
 * entries by looser rules than real ones.
 */
using System;
using UnityEngine;

public class GiftToken
{
    public enum GiftType
    {
        GIFT_TYPE_INVALID = 0,
        GIFT_TYPE_REQUEST = 1,
        GIFT_TYPE_GIFT = 2,
        GIFT_TYPE_NUM = 3,
        GIFT_TYPE_SUGGESTION = 4
    }

    public GiftType giftType;
    public String displayName;
    public uint amount;
    public String facebookId;
    public String giftId;
    public DateTime date;
    public bool isFake;
    public String userId;
    
    /// <summary>
    /// The party record is built from only the display name and user id.
    /// </summary>
    public soccer.gifting_exchange_party GetOtherParty ()
    {
        return new soccer.gifting_exchange_party ()
        {
            display_name = this.displayName,
            user_id = this.userId
        };
    }

    
    public bool IsValid()
    {
        // Real entries need a gift id, facebook id and display name; gifts also need a nonzero
        // amount, and requests fail unless GiftingManager reports the friend as enabled for gifts.
        if(!isFake)
        {
            if(giftId == null || String.IsNullOrEmpty(facebookId) || String.IsNullOrEmpty(displayName))
                return false;
            if(giftType == GiftType.GIFT_TYPE_GIFT && amount <= 0)
                return false;
            if(giftType == GiftType.GIFT_TYPE_REQUEST && !GiftingManager.Instance.IsFriendEnabledForGift(facebookId))
                return false;
        }
        else
        {
            // Fake entries skip the facebook id and friend checks but need a nonzero amount
            // whatever their type.
            if(giftId == null || amount <= 0 || String.IsNullOrEmpty(displayName))
                return false;
        }
        
        return true;
    }
}
