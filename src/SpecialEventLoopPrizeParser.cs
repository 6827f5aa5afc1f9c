/*
 * Turns a reward id, attempt number and player level into a list of rewards by taking the first
 * configured prize with a non-empty prize id whose inclusive level and attempt ranges both contain
 * the inputs. Coins and the extra item each become one reward carrying their amount, while each
 * card of every tier becomes its own reward of quantity one. Returns null when no entry matches.
 */
using System;
using System.Collections.Generic;

public static class SpecialEventLoopPrizeParser
{
    public static List<SpecialEventReward> GetPrizeFromConfiguration(string rewardId, int attemptCounter, int playerLevel)
    {
        // Read Configuration
        List<SpecialEventLoopPrizeConfigurationInformations>  allPossiblePrizes = ConfigurationManager.Instance.GetAllPossibleSpecialEventLoopPrizes(rewardId);

        int currentPlayerLevel = playerLevel;
        // A level of zero or below is treated as level 10.
        if (currentPlayerLevel <= 0)
        {
            currentPlayerLevel = 10;
        }
        // Looking for prize
        for(int i = 0; i < allPossiblePrizes.Count; i++)
        {
            SpecialEventLoopPrizeConfigurationInformations prizeToUse = allPossiblePrizes[i];
            if(string.IsNullOrEmpty(prizeToUse.prizeId))
            {
                continue;
            }

            // Example: an entry with levels 5 to 15 and attempts 1 to 3 matches level 10, attempt
            // 2; with overlapping entries, configuration order decides.
            if((prizeToUse.fromLevel<= currentPlayerLevel && prizeToUse.toLevel >= currentPlayerLevel) &&
                (prizeToUse.fromAttempt <= attemptCounter && prizeToUse.toAttempt >= attemptCounter))
            {
                List<SpecialEventReward> prizeList = new List<SpecialEventReward>();
                if(prizeToUse.coins > 0)
                {
                    prizeList.Add(new SpecialEventReward(SpecialEventReward.Type.Coins, prizeToUse.infoPopupTextId, prizeToUse.coins));
                }
                if(prizeToUse.commonCards > 0)
                {
                    // Three common cards yield three separate Common rewards, not one reward with
                    // quantity three.
                    for(int j=0;j<prizeToUse.commonCards;j++)
                    {
                        prizeList.Add(new SpecialEventReward(SpecialEventReward.Type.Common, prizeToUse.infoPopupTextId, 1));
                    }
                }
                if (prizeToUse.premiumCards > 0)
                {
                    for (int j = 0; j < prizeToUse.premiumCards; j++)
                    {
                        prizeList.Add(new SpecialEventReward(SpecialEventReward.Type.Premium, prizeToUse.infoPopupTextId, 1));
                    }
                }
                if (prizeToUse.vipCards > 0)
                {
                    for (int j = 0; j < prizeToUse.vipCards; j++)
                    {
                        prizeList.Add(new SpecialEventReward(SpecialEventReward.Type.Vip, prizeToUse.infoPopupTextId, 1));
                    }
                }
                if (prizeToUse.randomCards > 0)
                {
                    for (int j = 0; j < prizeToUse.randomCards; j++)
                    {
                        prizeList.Add(new SpecialEventReward(SpecialEventReward.Type.RandomCard, prizeToUse.infoPopupTextId, 1));
                    }
                }
                if (prizeToUse.extraItemQuantity > 0)
                {
                    prizeList.Add(new SpecialEventReward(SpecialEventReward.Type.ExtraItem, prizeToUse.infoPopupTextId, prizeToUse.extraItemQuantity, prizeToUse.extraItemId));
                }
                // The list can be empty when a matching entry has no positive amounts, unlike the
                // null returned when nothing matches.
                return prizeList;
            }            
        }
        return null;
    }
}
