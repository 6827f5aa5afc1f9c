using System;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

[Serializable]
public class BallCategoryBonus
{
    //In which category ball will applicate
    public BallJsonData.BallCategory Category;
    public BallBonusType prize;
    public float[] levels;
    public float[] values;

    public float Step = 1;
    public float MaxValue = 5;

    public enum BallBonusType
    {
        none,
        coins,
        xp,
        loss,
        winnings
    }
}

[Serializable]
public class BallJsonData
{
    // From XML file
    public int id;
    public int QuantityId;
    public int UpgradePurchaseId;

    public string Tag; // The event ball release
    public BallCategory category;

    public int levelToUnlock; // The level unlocks to be unlocked so player can buy it

    public int[] levelValueList;// The level that can be unlocked for the specific ball to acquire when is the first time they acquired it!
    public int[] PowerLevelString;
    public int[] CurveLevelString;
    public int[] AccuracyLevelString;
    public int[] UpgradeCosts;

    public int MinTier = 1; //For VIP Tier

    /// <summary>
    /// Ball max value definded by inventory
    /// </summary>
    /// <value>The max level.</value>
    public int MaxLevel
    {
        get
        {
            // A ball has as many levels as there are thresholds in levelValueList, so the length
            // of that array sets the level cap.
            return levelValueList.Length;
        }
    }

    public int cardNumber;
    /// <summary>
    ///  Minimal client version for actual ball (to know if it is available)
    /// </summary>
    public int MinClientVersion;

    public string package;
    public OtherProductData productData;


    public string BallName
    {
        get
        {
            return LocalizationManager.Instance.GetLocaleString(Tag.ToLower());
        }
    }

    public string toString()
    {
        string retVal = string.Empty;
        retVal += " ID: " + id;
        retVal += " TAG: " + Tag.ToLower();
        return retVal;
    }

    public enum BallCategory
    {
        common = 0,
        premium = 1,
        vip = 2,
        legendary = 3,
        /// <summary>
        /// normal shares the value 0 with common, so the two compare equal and read as the same
        /// category.
        /// </summary>
        normal = common,
    }
}

[Serializable]
public class BallObj
{

    // XML Data
    public int ID;
    public BallJsonData BallData;

    private BallCustomizationModelSO ballModelSO;

    public int PrevQuantity;
    public int Quantity;

    public int Level;
    public int SkillPower;
    public int SkillAccuracy;
    public int SkillCurve;

    public BallObj() { }

    /// <summary>
    /// PrevQuantity starts equal to Quantity, so getQuantity(true) and getQuantity() agree until
    /// Quantity is changed.
    /// </summary>
    public BallObj(BallJsonData _balljsonData, int _quantity, int _level = 0)
    {
        this.BallData = _balljsonData;
        this.ID = _balljsonData.id;
        this.Quantity = _quantity;
        this.PrevQuantity = _quantity;
        this.Level = _level;
    }

    public Sprite GetBallIconForUi()
    {
        // The model is looked up by lowercased tag on first use and kept in the field for later
        // calls.
        if (!ballModelSO)
            ballModelSO = Manager<CharacterCustomizationManager>.Get().getBallCustomizationModel(BallData.Tag.ToLower());
        // When no model matches the tag, the category's disabled icon is shown.
        if (ballModelSO == null)
            return Manager<UIData>.Get().GetBallCategoryData(BallData.category).disabledIcon;
        return ballModelSO.EquipIcon;
    }

    public bool IsUnLoked()
    {
        return Level > 0;
    }

    public bool IsOwned()
    {
        return Level > 0;
    }

    /// <summary>
    /// Check if the ball hasn't been bought (equiped, but ball is not buyed so upgrade button should be red color )
    /// </summary>
    /// <returns><c>true</c>, if ball not bought was ise, <c>false</c> otherwise.</returns>
    public bool IsUnactive()
    {
        return !IsOwned() && IsUnLoked();
    }

    public void updateSkillValues()
    {
        int tempLevelSkill = Level - 1;//minus one so we can see correct value visible to the player
        int ind2;
        int ind3;
        int ind4;
        ind2 = ind3 = ind4 = tempLevelSkill;
        // Each index is clamped so Level 0 reads entry 0 and levels beyond the array reuse its
        // last entry; for example, Level 3 reads index 2.
        ind2 = Mathf.Clamp(ind2, 0, BallData.PowerLevelString.Length - 1);
        ind3 = Mathf.Clamp(ind2, 0, BallData.CurveLevelString.Length - 1);
        ind4 = Mathf.Clamp(ind2, 0, BallData.AccuracyLevelString.Length - 1);

        SkillPower = BallData.PowerLevelString[ind2];
        SkillCurve = BallData.CurveLevelString[ind3];
        SkillAccuracy = BallData.AccuracyLevelString[ind4];
    }

    public int NextUpgradePower(int extra = 0)
    {
        // Level itself is the index of the next level's value, because the current value is read
        // at Level - 1; for example, Level 2 reads the third entry.
        int index = Mathf.Clamp(Level + extra, 0, BallData.PowerLevelString.Length - 1);
        return BallData.PowerLevelString[index];
    }

    public int NextUpgradeCurve(int extra = 0)
    {
        int index = Mathf.Clamp(Level + extra, 0, BallData.CurveLevelString.Length - 1);
        return BallData.CurveLevelString[index];
    }

    public int NextUpgradeAccuracy(int extra = 0)
    {
        int index = Mathf.Clamp(Level + extra, 0, BallData.AccuracyLevelString.Length - 1);
        return BallData.AccuracyLevelString[index];
    }

    /// <summary>
    /// Returns ball curent level from ball data structure
    /// </summary>
    /// <returns>The current level.</returns>
    public int getCurrentLevel()
    {
        return Level;
    }

    /// <summary>
    /// Returns level form quantity
    /// </summary>
    /// <returns></returns>
    public int getLevelFromQuantity()
    {
        int[] levelValue = BallData.levelValueList;
        int levelNum = 0;
        // Counts leading thresholds that Quantity reaches and stops at the first unmet one, so
        // thresholds are expected in ascending order. With {1,3,6} and Quantity 4 this gives 2;
        // Quantity 0 or an empty list gives 0.
        for (int i = 0; i < levelValue.Length; i++)
        {
            if (Quantity >= levelValue[i])
                levelNum++;
            else
                break;
        }
        return levelNum;

    }
    /// <summary>
    /// Returns quantity for the next level
    /// </summary>
    /// <param name="plusExtra"></param>
    /// <returns></returns>
    public int getQuantityForTheNextLevel(int plusExtra = 0)
    {
        int[] levelValue = BallData.levelValueList;
        int curLevel = getCurrentLevel();
        int curLevelSkillValue = 0;
        // Returns the gap between the threshold at Level + plusExtra and the one before it. With
        // {1,3,6}, Level 2 and plusExtra 0 this gives 6 - 3 = 3. At MaxLevel the upper value stays
        // 0, so the result is minus the previous threshold.
        if (curLevel < BallData.MaxLevel)
            curLevelSkillValue = levelValue[Mathf.Clamp(curLevel + plusExtra, 0, levelValue.Length - 1)];
        int prevLevelSkillValue = 0;
        if (curLevel > 0)
        {
            prevLevelSkillValue = levelValue[Mathf.Clamp(curLevel - 1 + plusExtra, 0, levelValue.Length - 1)];

        }
        else if (plusExtra > 0)
        {
            prevLevelSkillValue = levelValue[Mathf.Clamp(plusExtra - 1, 0, levelValue.Length - 1)];

        } else
        {
            // An unowned ball with no extra levels always needs exactly 1.
            return 1;
        }
        return curLevelSkillValue - prevLevelSkillValue;
    }

    /// <summary>
    /// Returns quantity for the next skill level
    /// </summary>
    public int getQuantityForLevel(int level)
    {
        // With {1,3,6}, level 1 gives 3 - 1 = 2 and level 0 gives 1. At or past MaxLevel the upper
        // value is -1 and an error is logged.
        int[] levelValue = BallData.levelValueList;
        int curLevelSkillValue = 0;
        if (level < BallData.MaxLevel)
            curLevelSkillValue = levelValue[Mathf.Clamp(level, 0, levelValue.Length - 1)];
        else
        {
            curLevelSkillValue = -1;
            Debug.LogError("[BALL] Skill Is MAXIMIZED");
        }
        int prevLevelSkillValue = 0;
        if (level > 0)
            prevLevelSkillValue = levelValue[Mathf.Clamp(level - 1, 0, levelValue.Length - 1)];
        return curLevelSkillValue - prevLevelSkillValue;
    }


    /// <summary>
    /// Returns quantity left to the player that need to be acquired in order to level up the skill
    /// </summary>
    /// <returns></returns>
    public int getQuantity(bool usePrev = false)
    {
        int[] levelValue = BallData.levelValueList;

        int currentQ = usePrev ? PrevQuantity : Quantity;
        // The threshold is subtracted only from skill level 1 upward, so at Level 1 or 2 the raw
        // quantity is returned. With {1,3,6}, Level 3 and Quantity 7 this gives 7 - 6 = 1.
        int currentSkillLevel = getCurrentLevel() - 1;

        int skillLevelValue = 0;
        if (currentSkillLevel >= 1)
            skillLevelValue = levelValue[Mathf.Clamp(currentSkillLevel, 0, levelValue.Length - 1)];
        else
            skillLevelValue = 0;

        int quantityToFillLevel = currentQ - skillLevelValue;

        return quantityToFillLevel;

    }

    public bool CanLevelUp()
    {
        // Only owned balls can level up; it is allowed once the reached thresholds exceed the
        // current level.
        if (Level > 0)
            return Level < getLevelFromQuantity();
        return false;
    }

    /// <summary>
    /// Level 1 reads index 0, Level 0 is clamped to index 0, and levels past the array end reuse
    /// the last cost.
    /// </summary>
    public int UpgradeCost
    {
        get
        {
            // index is minus 1 because at datacenter arrays start from 0 index
            return BallData.UpgradeCosts[Mathf.Clamp(getCurrentLevel() - 1, 0, BallData.UpgradeCosts.Length - 1)];
        }
    }

    public CostData.CurrencyType CostType
    {
        get
        {
            string currencyString = BallData.productData.currencyList[Mathf.Clamp(getCurrentLevel() - 1, 0, BallData.productData.currencyList.Length - 1)];
            // Only the exact string "cash" maps to currency; any other value is charged in coins.
            CostData.CurrencyType currencyType = currencyString == "cash" ? CostData.CurrencyType.currency : CostData.CurrencyType.coin;
            return currencyType;
        }
    }

    public float getStatsSum()
    {
        float ballStatsSum = SkillPower + SkillCurve + SkillAccuracy + ((CanLevelUp()) ? 0.5f : 0); //faking value to show that ball can be level up
        return ballStatsSum;
    }
}
