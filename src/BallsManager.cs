/*
 * Holds the ball catalogue and the player's ball state, built by initialize from JSON data: each
 * entry becomes a BallObj, and only balls whose minimum client version the running client meets
 * are kept. Lookups by ball id or quantity id fall back to fixed per-category or default ids when
 * an id is missing. Every quantity, level or upgrade change refreshes the ball's skill values,
 * pushes stats to SkillsManager for the equipped ball and recomputes the per-category bonuses from
 * summed levels. Upgrades go through a server purchase whose reply arrives in
 * OnUpgradeBallResults. Equipping sends the choice to the server, and a finished download batch
 * re-equips the current ball once content updates are allowed.
 */
using Soccer.Cameras;
using Soccer;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BallsManager : Manager<BallsManager>, AssetBundleDownloadsManager.IListener
{
    /// <summary>
    /// Per-category colours, sprites and display flags for ball UI, marked Serializable so Unity
    /// can save and edit it.
    /// </summary>
    [Serializable]
    public struct UIBallCategoryData
    {
        public BallJsonData.BallCategory category;
        public UnityEngine.Color outlineColor;
        public UnityEngine.Color barsColor;
        public UnityEngine.Color gradientColor;
        public UnityEngine.Color skillBarColor;
        public UnityEngine.Color skillBarOutlineColor;
        public UnityEngine.Color skillBarItemColor;
        public UnityEngine.Color skillBarItemActiveColor;
        public UnityEngine.Color skillBarItemUpgradeColor;
        public UnityEngine.Color backgroundColor;
        public UnityEngine.Color expOutlineColor;
        public UnityEngine.Color nameColor;
        public Sprite backgroundIcon;
        public Sprite addedBgSprite;
        public Sprite disabledIcon;
        public bool showExtraBackground;
        public bool showSkillOutline;
    }

    /// <summary>
    /// Set when an upgrade purchase is sent and cleared when its result is handled, so callers can
    /// tell a request is still in flight.
    /// </summary>
    public bool waitingUpdateData = false;

    //This can only store json data.
    Dictionary<int, BallJsonData> ballsJsonsDictionary;
    /// <summary>
    /// Subset of the JSON entries that passed the client-version check in initialize; GetBallIds
    /// and GetUsableBallJsonData read only this map.
    /// </summary>
    Dictionary<int, BallJsonData> usableBallsJsonsDictionary;
    /// <summary>
    /// Same BallObj instances as ballsDictionary, keyed by each ball's QuantityId instead of its
    /// ball id, so updates that carry quantity ids can find the ball.
    /// </summary>
    Dictionary<int, BallObj> ballsByQuantityIdDictionary;

    /// <summary>
    /// Version-filtered BallObj per ball id; every level, quantity, bonus and bot query works on
    /// these objects.
    /// </summary>
    Dictionary<int, BallObj> ballsDictionary;

    /// <summary>
    /// Equipped ball, null until onEquipBall runs; while it is null, updatePlayerBallStats treats
    /// any ball as the current one.
    /// </summary>
    public BallObj CurrentBall;

    /// <summary>
    /// Set by OnCurrentRequestsCompleted and read by OnUpdateContentAllowed; nothing here resets
    /// it, so later allowed updates keep re-equipping.
    /// </summary>
    bool ShouldUpdateContent = false;

    /// <summary>
    /// Must run before any lookup, since it builds all three indexes from the given map. Each ball
    /// starts at level 0 and quantity 0. Two usable balls that share a QuantityId make
    /// Dictionary.Add throw.
    /// </summary>
    public void initialize(Dictionary<int, BallJsonData> _ballsJsonsDictionary)
    {
		ballsJsonsDictionary = new Dictionary<int, BallJsonData >();
		usableBallsJsonsDictionary = new Dictionary<int, BallJsonData> ();
		ballsByQuantityIdDictionary = new Dictionary<int, BallObj> ();

		ballsDictionary = new Dictionary<int, BallObj>();
        ballsJsonsDictionary = _ballsJsonsDictionary;

        // Version id of the running client; with a MinClientVersion of 5, a ball is kept when this
        // is 5 or higher and is logged as an error otherwise.
        int current_version = ConfigurationManager.Instance.GetClientVersionId(ServerConnection.CLIENT_VERSION);

        foreach (KeyValuePair<int, BallJsonData> data in ballsJsonsDictionary)
        {
            BallObj ballObj = new BallObj(data.Value, 0, 0);

            if (current_version >= data.Value.MinClientVersion)
            {
                //it means the ball is available to both the game and the shop
                ballsDictionary.Add(data.Key, ballObj);
                ballsByQuantityIdDictionary.Add(data.Value.QuantityId, ballObj);
                usableBallsJsonsDictionary.Add(data.Key, data.Value);
            }
            else
            {
                Debug.LogError("ball not in version " + data.Key + " name"+ ballObj.BallData.BallName);
            }
        }

        // Runs once here so BallBonusesValues is filled before any quantities arrive.
        updateBallBonuses();

        // The check keeps repeated initialize calls from subscribing this manager twice.
        if(!CustomizationDownloadsManager.Get().IsSubscribed(this))
        {
            CustomizationDownloadsManager.Get().Subscribe(this);
        }
    }

    /// <summary>
    /// Applies a level and quantity for a ball id. The ball is resolved through GetBall, so an id
    /// that was filtered out lands on its category's fallback ball. PrevQuantity keeps the count
    /// from before the change.
    /// </summary>
    public void UpdateBallQuantity(int ID, int level, int quantity)
    {
        BallObj _ball = GetBall(ID);
        
        if (_ball != null)
        {
            _ball.PrevQuantity = _ball.Quantity;
            _ball.Quantity = quantity;
            _ball.Level = level;
        }

        _ball.updateSkillValues();
        updatePlayerBallStats(_ball);
        updateBallBonuses();
    }

    /// <summary>
    /// Like UpdateBallQuantity but keyed by QuantityId and with no level given; an unknown quantity
    /// id is logged in red and nothing else changes.
    /// </summary>
    public void UpdateBallQuantityByQuantityId(int ID, int quantity)
    {
        BallObj _ball = IsBallQuantityId(ID) ? GetBallByQuantityId(ID) : null;
        if (_ball != null)
        {
            // A quantity of exactly 1 sets level 1 whatever the old level was. Any other positive
            // quantity sets level 1 only from level 0: quantity 3 at level 0 becomes level 1,
            // while quantity 3 at level 4 stays at 4.
            if ( quantity == 1 || (quantity > 0 && _ball.Level == 0))
                _ball.Level = 1;
            _ball.PrevQuantity = _ball.Quantity;
            _ball.Quantity = quantity;

        }
        else
        {
            var strId = "[BALLS ] UpdateBallQuantity failed --> BALL not found " + ID;
            Debug.Log(RichTextTag.AddRichTextTags(strId, RichTextTag.Color(Color.red)));
            return;
        }

        _ball.updateSkillValues();
        updatePlayerBallStats(_ball);
        updateBallBonuses();
    }

    /// <summary>
    /// True once initialize has assigned the JSON map.
    /// </summary>
    public bool IsInitialized()
    {
		return ballsJsonsDictionary != null;
    }

    /// <summary>
    /// Reads the full, unfiltered JSON map; a missing id returns the entry for id 5000, and the
    /// indexer throws if that entry is missing too.
    /// </summary>
    public BallJsonData GetBallJsonData(int ballId)
    {
        BallJsonData outdata = null;

        if (ballsJsonsDictionary.ContainsKey(ballId))
        {
            outdata = ballsJsonsDictionary[ballId];

        }
        else
        {
            outdata = ballsJsonsDictionary[5000]; //default ball
        }
        return outdata;
    }
	/// <summary>
	/// Returns version-filtered data. An id outside the filtered map goes to its category's
	/// fallback id, with the category taken from GetBallJsonData, so an unknown id uses the
	/// category of ball 5000.
	/// </summary>
	public BallJsonData GetUsableBallJsonData(int ballId)
	{
		BallJsonData outdata = null;

		if (usableBallsJsonsDictionary.ContainsKey(ballId))
		{
			outdata = usableBallsJsonsDictionary[ballId];
		}
		else
		{
            BallJsonData originalBallData = GetBallJsonData(ballId);
            int fallbackId = getBallFallbackId(originalBallData.category);
            outdata = usableBallsJsonsDictionary[fallbackId];
		}
		return outdata;
	}

    /// <summary>
    /// Same fallback path as GetUsableBallJsonData but returns the BallObj: a premium ball above
    /// the client version, for example, returns the premium fallback's object.
    /// </summary>
    public BallObj GetBall(int ballId)
    {
        BallObj outdata = null;
        if (ballsDictionary != null && ballsDictionary.ContainsKey(ballId))
        {
            outdata = ballsDictionary[ballId];
        }
        else
        {
            BallJsonData originalBallData = GetBallJsonData(ballId);
            int fallbackId = getBallFallbackId(originalBallData.category);
            outdata = ballsDictionary[fallbackId];
        }
        return outdata;
    }

    /// <summary>
    /// Checks both that the key exists and that its value is non-null, so
    /// UpdateBallQuantityByQuantityId can skip unknown ids instead of reaching the 6000 default in
    /// GetBallByQuantityId.
    /// </summary>
    public bool IsBallQuantityId(int ballQuantityId)
    {
        return ballsByQuantityIdDictionary.ContainsKey(ballQuantityId) &&  ballsByQuantityIdDictionary[ballQuantityId] != null;
    }

    /// <summary>
    /// A missing quantity id returns the ball stored under quantity id 6000.
    /// </summary>
    public BallObj GetBallByQuantityId (int ballQuantityId)
    { 
        BallObj outdata = null;
        if (ballsByQuantityIdDictionary.ContainsKey(ballQuantityId))
        {
            outdata = ballsByQuantityIdDictionary[ballQuantityId];
        }
        else
        {
            outdata = ballsByQuantityIdDictionary[6000];
        }
        return outdata;

    }

    /// <summary>
    /// Per-category fallback ball ids read by getBallFallbackId; they are public fields, so other
    /// code can change which ball each category falls back to.
    /// </summary>
    public int kFallbackCommonBallID = 5000;
    public int kFallbackPremiumBallID = 5006;
    public int kFallbackVipBallID = 5011;
    public int kFallbackLegendBallID = 5011;

    /// <summary>
    /// Maps a category to its fallback field; a category matching none of the four keeps 5000.
    /// </summary>
    public int getBallFallbackId(BallJsonData.BallCategory category)
    {
        int fallbackId = 5000;

        if (category == BallJsonData.BallCategory.common)
        {
            fallbackId = kFallbackCommonBallID;
        }
        if (category == BallJsonData.BallCategory.premium)
        {
            fallbackId = kFallbackPremiumBallID;
        }
        if (category == BallJsonData.BallCategory.vip)
        {
            fallbackId = kFallbackVipBallID;
        }
        if (category == BallJsonData.BallCategory.legendary)
        {
            fallbackId = kFallbackLegendBallID;
        }
        return fallbackId;
    }

    /// <summary>
    /// Filters the usable balls by category, keeping dictionary enumeration order.
    /// </summary>
    public List<BallObj> GetBallListByCategory(BallJsonData.BallCategory cat)
    {
        List<BallObj> outdata = new List<BallObj>();

        foreach (BallObj ball in ballsDictionary.Values.ToList())
        {
            if (ball.BallData.category == cat)
            {
                outdata.Add(ball);
            }
        }

        return outdata;
    }


    public List<BallObj> GetBallList()
    {
        return ballsDictionary.Values.ToList();
    }

    /// <summary>
    /// Counts a ball as collected when its level is above 0, unlike GetCollectedBallsCount, which
    /// asks IsOwned.
    /// </summary>
    public List<BallObj> GetCollectedBallsOfCategory(BallJsonData.BallCategory cat)
    {
        List<BallObj> ballsOfCategory = GetBallListByCategory(cat);
        List<BallObj> outList = new List<BallObj>();

        for (int i = 0; i < ballsOfCategory.Count; i++)
        {
            if (ballsOfCategory[i].Level > 0)
            {
                outList.Add(ballsOfCategory[i]);
            }
        }

        return outList;
    }

    public int GetCollectedBallsCount()
    {
        int outCount = 0;

        foreach (var ball in ballsDictionary.Values.ToList())
        {
            //if this ball is owned ( has one or more )
            if (ball.IsOwned())
                outCount++;
        }

        return outCount;
    }

    /// <summary>
    /// Counts upgrades past the first level among owned balls: owned balls at levels 1, 3 and 4
    /// give 0 + 2 + 3 = 5.
    /// </summary>
    public int GetBallUpgradeCountByCategory(BallJsonData.BallCategory cat)
    {
        List<BallObj> ballsOfCategory = GetBallListByCategory(cat);
        int upgradesCount = 0;

        for (int i = 0; i < ballsOfCategory.Count; i++)
        {
            if (ballsOfCategory[i].Level > 1 && ballsOfCategory[i].IsOwned())
            {
                upgradesCount += ballsOfCategory[i].Level - 1;
            }
        }
      
        return upgradesCount;
    }

    /// <summary>
    /// Number of usable balls whose CanLevelUp returns true.
    /// </summary>
    public int GetPossibleBallUpgradeCount()
    {
        int outCount = 0;

        foreach (var ball in ballsDictionary.Values.ToList())
        {
            if(ball.CanLevelUp())
                outCount++;
        }

        return outCount;
    }

    /// <summary>
    /// Ids of the version-filtered balls only.
    /// </summary>
    public List<int> GetBallIds()
    {
        return usableBallsJsonsDictionary.Keys.ToList();
    }

    //Apply to default/current ball
    public void updatePlayerBallStats(BallObj balldata)
    {
        // Pushes stats to SkillsManager only for the equipped ball, or for every ball while none
        // is equipped.
        if (CurrentBall == null || CurrentBall.ID == balldata.ID)
        {
            SkillsManager.Instance.UpdatePlayerSkill(balldata);
        }
    }

    /// <summary>
    /// Sends the upgrade as a generic purchase with the ball id as the purchase id;
    /// OnUpgradeBallResults parses that id back to find the ball.
    /// </summary>
    public void SendUpgradeBall(BallObj ball)
    {
        ServerConnection.Instance.PurchaseOtherProduct("" + ball.BallData.UpgradePurchaseId, "" + ball.ID);
        waitingUpdateData = true;
    }

    /// <summary>
    /// On success, charges the upgrade cost in the ball's currency type, then raises the level and
    /// refreshes skills, bonuses, related deals and achievements. On failure, it only removes the
    /// waiting panel.
    /// </summary>
    public void OnUpgradeBallResults(soccer.purchase_other_result data)
    {
        if (data.result == soccer.purchase_other_result.result_enum.success)
        {
            // ball purchase successful
            BallObj ball = GetBall(int.Parse(data.purchase_id));
            if (ball.CostType == CostData.CurrencyType.SoftCurrency)
            {
                PlayerData.Instance.SpendSoftCurrency(ball.UpgradeCost);
            }
            else if (ball.CostType == CostData.CurrencyType.HardCurrency)
            {
                PlayerData.Instance.SpendHardCurrency(ball.UpgradeCost);
            }
            

            // The level rises only after the cost is spent; skill values, player stats and bonuses
            // are then recomputed in the same order as the quantity updates use.
            ball.Level++;
            ball.updateSkillValues();
            updatePlayerBallStats(ball);
            updateBallBonuses();
            
            // Update related offers
            DealsManager.Get().RequestCardUpdate(ball);

            SendBallUpgradeAchievementEvent(ball);

        }
        else
        {
            // purchase failed
            OnUpgradeBallError(int.Parse(data.purchase_id));
        }
        // Runs for both success and failure, so the interface always refreshes and the in-flight
        // flag always clears.
        UIManager.Instance.BroadcastMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);
        waitingUpdateData = false;
    }

    /// <summary>
    /// Removes the waiting panel shown during the purchase.
    /// </summary>
    public void OnUpgradeBallError(int skillId)
    {
        UIRoot.Instance.RemoveWaitingPanel();
    }


    public void print()
    {
    }

    /// <summary>
    /// Re-applies the equipped ball through the customization data manager; CurrentBall must
    /// already be set.
    /// </summary>
    public void RefreshPlayerBall()
    {
        int currentBallId = CurrentBall.ID;
        Manager<BallsCustomizationDataManager>.Get().EquipPlayerBall(currentBallId);
    }

    /// <summary>
    /// Sets CurrentBall, applies it, and stores its id in slot 1 of the player customization CSV
    /// before sending that data to the server.
    /// </summary>
    public void onEquipBall(BallObj ball)
    {
        CurrentBall = ball;
        int current = ball.ID;
        Manager<BallsCustomizationDataManager>.Get().EquipPlayerBall(current);
        Manager<soccer.PlayerCustomizationDataHolder>.Get().SetDataCSV(1, "" + current);
        Manager<soccer.PlayerCustomizationDataHolder>.Get().SendPlayerDataToServer();
    }

    /// <summary>
    /// Same as the BallObj overload after resolving the id through GetBall, so an id that was
    /// filtered out equips its category's fallback ball.
    /// </summary>
    public void onEquipBall(int ballId)
    {
        BallObj ball = GetBall(ballId);

        CurrentBall = ball;
        int current = ball.ID;
        Manager<BallsCustomizationDataManager>.Get().EquipPlayerBall(current);
        Manager<soccer.PlayerCustomizationDataHolder>.Get().SetDataCSV(1, "" + current);
        Manager<soccer.PlayerCustomizationDataHolder>.Get().SendPlayerDataToServer();
    }

    /// <summary>
    /// Bonus per category; each updateBallBonuses call replaces it with a new dictionary.
    /// </summary>
    public Dictionary<BallJsonData.BallCategory, float> BallBonusesValues = new Dictionary<BallJsonData.BallCategory, float>();

    /// <summary>
    /// For each category cast from 0 to 3, sums the levels of all its balls and turns that sum into
    /// a piecewise-linear bonus. levels holds the tier thresholds, values holds the rate per level
    /// inside each tier, and values[levels.Length] applies past the last threshold.
    /// </summary>
    public void updateBallBonuses()
    {
        BallBonusesValues = new Dictionary<BallJsonData.BallCategory, float>();
        for (int i = 0; i <= 3; i++)
        {
            BallJsonData.BallCategory category = (BallJsonData.BallCategory)i;
            float aggregatedValue = 0;
            int levelsCount = 0;


            // The indexer throws if the configuration has no bonus entry for any of the four
            // categories.
            BallCategoryBonus data = ConfigurationManager.Instance.ballsBonusDictionary[category];

            //calculate amounts of balls and levels
            foreach (KeyValuePair<int, BallObj> item in ballsDictionary)
            {
                if (item.Value.BallData.category == category)
                {
                    levelsCount += item.Value.Level;
                }
            }


            // Example with levels [10, 20] and values [1, 0.5, 0.2]: a sum of 15 adds 10 × 1 at j
            // = 0 and then (15 − 10) × 0.5 at j = 1, giving 12.5. A sum of 25 adds 10, then at the
            // last tier (20 − 10) × 0.5 = 5 plus (25 − 20) × 0.2 = 1, giving 16.
            for (int j = 0; j < data.levels.Length; j++)
            {
                if (levelsCount < data.levels[j])
                {
                    if (j == 0)
                    {
                        float value = (levelsCount * data.values[j]);
                        aggregatedValue += value;
                    }
                    else
                    {
                        float value = ((levelsCount - data.levels[j - 1]) * data.values[j]);
                        aggregatedValue += value;
                    }
                    break;
                }
                else if (j == data.levels.Length - 1)
                {
                    float firstValue = ((data.levels[j] - data.levels[j - 1]) * data.values[j]);

                    float lastValue = ((levelsCount - data.levels[j]) * data.values[j + 1]);

                    aggregatedValue += firstValue;
                    aggregatedValue += lastValue;
                }
                else
                {
                    float value = ((j == 0 ? data.levels[j] : data.levels[j] - data.levels[j - 1]) * data.values[j]);
                    aggregatedValue += value;
                }
            }

            // MaxValue also sets the sign of the result: a positive cap clamps to [0, cap] and a
            // negative one to [cap, 0], so a cap of −5 turns −8 into −5.
            if (data.MaxValue >= 0)
            {
                BallBonusesValues[category] = Mathf.Clamp( aggregatedValue, 0 , data.MaxValue);
            }
            else if (data.MaxValue <= 0)
            {
                BallBonusesValues[category] = Mathf.Clamp(aggregatedValue, data.MaxValue, 0);
            }
        }
    }

    /// <summary>
    /// Picks a random usable ball id for a bot. Category weights come from the config's premium and
    /// vip percentages, with the rest as common. The skill level then moves a share of the common
    /// weight to higher categories, and a dice roll picks a category and then a ball inside it.
    /// </summary>
    public int ChooseBallForBot(int botLevel, CustomizationBotConfiguration botConfig, Soccer.Soccer.AISkillLevel skillLevel)
    {
        //----------------SKILL LEVEL
        
        List<BallJsonData> commonBalls = new List<BallJsonData>();
        List<BallJsonData> premiumBalls = new List<BallJsonData>();
        List<BallJsonData> vipBalls = new List<BallJsonData>();
        List<BallJsonData> legendaryBalls = new List<BallJsonData>();

        // Buckets usable balls by category; any ball that is not legendary, vip or premium counts
        // as common.
        foreach (KeyValuePair<int, BallObj> item in ballsDictionary)
        {
            if (item.Value.BallData.category == BallJsonData.BallCategory.legendary)
            {
                legendaryBalls.Add(item.Value.BallData);
            }
           else if (item.Value.BallData.category == BallJsonData.BallCategory.vip)
            {
                vipBalls.Add(item.Value.BallData);
            }
            else if (item.Value.BallData.category == BallJsonData.BallCategory.premium)
            {
                premiumBalls.Add(item.Value.BallData);
            }
            else
            {
                commonBalls.Add(item.Value.BallData);
            }
        }

        float commonPercentage;

        float premiumPercentage = botConfig.premiumPercentage / 100.0f;
        float vipPercentage = botConfig.vipPercentage / 100.0f;
        // Example: premium 20 and vip 10 give 0.2 and 0.1, leaving 0.7 for common.
        commonPercentage = 1 - premiumPercentage - vipPercentage;


        float legendaryPercentage = 0;

        float levelPercentage = 0;

        // The skill level sets the share of common weight to move: hard moves 0.7 × 0.7 = 0.49,
        // leaving common at 0.21, and a level that matches no branch moves nothing.
        if (skillLevel == Soccer.Soccer.AISkillLevel.easy)
        {
            levelPercentage = commonPercentage * 0.25f;
        }
        else if(skillLevel == Soccer.Soccer.AISkillLevel.medium)
        {
            levelPercentage = commonPercentage * 0.45f;
        }
        else if (skillLevel == Soccer.Soccer.AISkillLevel.hard)
        {
            levelPercentage = commonPercentage * 0.7f;
        }
        else if (skillLevel == Soccer.Soccer.AISkillLevel.very_hard)
        {
            levelPercentage = commonPercentage * 0.85f;
        }
        else if (skillLevel == Soccer.Soccer.AISkillLevel.ultra_hard)
        {
            levelPercentage = commonPercentage * 1f;
        }

        commonPercentage -= levelPercentage;


        // The moved share is split 50/40/10 across premium, vip and legendary, and any part whose
        // target is at zero goes to the next lower non-zero category, down to common. Legendary
        // starts at 0, so its tenth always goes lower. Continuing the example: premium becomes 0.2
        // + 0.245 = 0.445 and vip becomes 0.1 + 0.196 + 0.049 = 0.345.
        if (premiumPercentage > 0)
        {
            premiumPercentage += (levelPercentage * 0.5f);
        }
        else
        {
            commonPercentage += (levelPercentage * 0.5f);
        }

        if (vipPercentage > 0)
        {
            vipPercentage += (levelPercentage * 0.4f);
        }
        else
        {
            if (premiumPercentage > 0)
            {
                premiumPercentage += (levelPercentage * 0.4f);
            }
            else
            {
                commonPercentage += (levelPercentage * 0.4f);
            }
        }

        if (legendaryPercentage > 0)
        {
            legendaryPercentage += (levelPercentage * 0.1f);
        }
        else
        {
            if (vipPercentage > 0)
            {
                vipPercentage += (levelPercentage * 0.1f);
            }
            else
            {
                if (premiumPercentage > 0)
                {
                    premiumPercentage += (levelPercentage * 0.1f);
                }
                else
                {
                    commonPercentage += (levelPercentage * 0.1f);
                }
            }
        }


        // A category with no usable balls drops to zero weight, so the roll never indexes an empty
        // list.
        if (commonBalls.Count == 0)
        {
            commonPercentage = 0;
        }
        if (premiumBalls.Count == 0)
        {
            premiumPercentage = 0;
        }
        if (vipBalls.Count == 0)
        {
            vipPercentage = 0;
        }
        if (legendaryBalls.Count == 0)
        {
            legendaryPercentage = 0;
        }

        // calculate percentages discarding those with zero probabilities
        int amountOfTypes = 0;
        // remaining is the total weight left after those drops, and dividing by it makes the
        // surviving weights sum to 1: with no vip balls, 0.21 and 0.445 become about 0.32 and
        // 0.68.
        float remaining = 0;
        if (commonPercentage > 0)
        {
            amountOfTypes++;
            remaining += commonPercentage;
        }
        if (premiumPercentage > 0)
        {
            amountOfTypes++;
            remaining += premiumPercentage;
        }
        if (vipPercentage > 0)
        {
            amountOfTypes++;
            remaining += vipPercentage;
        }
        if (legendaryPercentage > 0)
        {
            amountOfTypes++;
            remaining += legendaryPercentage;
        }

        // With no positive weight left, the default ball 5000 is returned.
        if (remaining <= 0)
            return 5000; // no balls? o.O


        if (commonPercentage > 0)
            commonPercentage /= remaining;
        if (premiumPercentage > 0)
            premiumPercentage /= remaining;
        if (vipPercentage > 0)
            vipPercentage /= remaining;
        if (legendaryPercentage > 0)
            legendaryPercentage /= remaining;

        // get the ball
        float dice = UnityEngine.Random.value;
        // Cumulative bands start from legendary and go up: with vip 0.345 and premium 0.445, a
        // roll of 0.5 falls in premium and a roll of 0.9 in common.
        if (dice < legendaryPercentage)
        {
            return legendaryBalls[UnityEngine.Random.Range(0, legendaryBalls.Count)].id;
        }
        else if (dice < legendaryPercentage + vipPercentage)
        {
            return vipBalls[UnityEngine.Random.Range(0, vipBalls.Count)].id;
        }
        else if (dice < legendaryPercentage + vipPercentage + premiumPercentage)
        {
            return premiumBalls[UnityEngine.Random.Range(0, premiumBalls.Count)].id;
        }
        else
        {
            return commonBalls[UnityEngine.Random.Range(0, commonBalls.Count)].id;
        }
    }

    #region achievement events
    /// <summary>
    /// Reports the upgraded ball and the common, premium and vip upgrade totals to
    /// AchievementsManager as a ball_upgrade event.
    /// </summary>
    public void SendBallUpgradeAchievementEvent(BallObj ball)
    {
        Dictionary<string, object> args = new Dictionary<string, object>();
        args.Add("ballId" ,ball.BallData.id);
        args.Add("ballType" ,(int) ball.BallData.category);
        args.Add("ballLevel" , ball.getCurrentLevel());
        args.Add("upgradeCost" ,ball.UpgradeCost );
        args.Add("commonBallUpgradeCount", BallsManager.Get().GetBallUpgradeCountByCategory(BallJsonData.BallCategory.common) );
        args.Add("premiumBallUpgradeCount", BallsManager.Get().GetBallUpgradeCountByCategory(BallJsonData.BallCategory.premium) );
        args.Add("vipBallUpgradeCount", BallsManager.Get().GetBallUpgradeCountByCategory(BallJsonData.BallCategory.vip));

        AchievementsManager.Instance.AchievementEvent<ball_upgrade>(args);
    }
    #endregion

	public int GetPriority() 
	{
		return 2;
	}

	#region IListener
	/// <summary>
	/// Download callbacks that need no work in this manager are left empty.
	/// </summary>
	public void OnRequestReceived()
	{
	}

	public void OnPackageDownloadStarted(string packageName)
	{
	}

	public void OnPackageDownloadEnded(string packageName, string error)
	{
	}

	public void OnPackageLoadFromCacheStarted(string packageName)
	{
	}

	public void OnPackageLoadFromCacheEnded(string packageName)
	{
	}

	public void OnPackageLoadInRAMStarted(string packageName)
	{
	}

	public void OnPackageLoadInRAMEnded(string packageName)
	{
	}

	/// <summary>
	/// Only records that a batch finished; re-equipping waits for OnUpdateContentAllowed.
	/// </summary>
	public void OnCurrentRequestsCompleted(bool newContentDownloaded)
	{
        ShouldUpdateContent = true;
	}

    /// <summary>
    /// Re-equips CurrentBall once a finished batch has been recorded.
    /// </summary>
    public void OnUpdateContentAllowed()
    {
        if (ShouldUpdateContent)
        {
            RefreshPlayerBall();
        }
    }

	#endregion  

}
