/*
 * Holds one owned skill: its static SkillData, its owned quantity and its purchased level. Level
 * thresholds come from SkillData.getLevelValueList and are read as cumulative quantities, so the
 * quantity helpers subtract the previous level's threshold to get per-level amounts. Level is
 * stored apart from Quantity. CanLevelUp compares the two, and upgrade cost and currency are
 * looked up by the current level.
 */
using UnityEngine;

namespace Soccer{
    public class Skill
    {
        #region FIELDS

        public SkillData SkillData;

        public int ID;
        public SkillTypes Type;

        public int PrevQuantity;
        public int Quantity;
        public int Level;

        public bool IsUpgrading = false;

        private float skillValue;

        #endregion


        #region CONSTRUCTOR
        public Skill()
        {

        }

        /// <summary>
        /// Copies ID and Type from the data and starts PrevQuantity equal to Quantity, so the first
        /// update has a baseline; the level defaults to 1.
        /// </summary>
        public Skill( SkillData _skilldata, int _qunatity, int _level = 1 )
        {
            SkillData = _skilldata;
            ID = _skilldata.ID;
            Type = SkillData.Type;

            Quantity = _qunatity;
            PrevQuantity = _qunatity;

            Level = _level;
        }

        #endregion

        #region PROPERTIES
        public float SkillValue
        {
            get
            {
                return skillValue;
            }
        }

        #endregion

        //get the level
        public int getCurrentLevel()
        {
            return Level;
        }

        //get the level depending on quantity
        public int getLevelFromQuantity()
        {
            // Counts thresholds met in order and stops at the first one not reached; e.g.
            // thresholds 10, 30, 60 with Quantity 35 give 2.
            int[] _levelArray = SkillData.getLevelValueList();
            int level = 0;
            for( int i = 0; i < _levelArray.Length; ++i )
            {
                if( Quantity >= _levelArray[i] )
                {
                    level++;
                }
                else
                {
                    break;
                }
            }
            return level;
        }

        //get the target quantity value for the next level
        public int getQuantityForTheNextLevel()
        {
            int[] _levelArray = SkillData.getLevelValueList();
            int level = getCurrentLevel();

            int nextQuantity = 0;
            // At MaxLevel the next amount stays 0.
            if( level < SkillData.MaxLevel )
            {
                nextQuantity = _levelArray[level];
            }

            int prevQuantity = 0;
            if( level > 0 )
            {
                prevQuantity = _levelArray[Mathf.Clamp( Level - 1, 0, _levelArray.Length - 1 )];
            }


            // Width of the current level's band; e.g. Level 1 with thresholds 10, 30, 60 gives 30
            // - 10 = 20.
            return nextQuantity - prevQuantity;
        }

        //get total quantity needed to unlock skill for the given level
        public int getQuantityForLevel( int level )
        {
            int[] _levelArray = SkillData.getLevelValueList();

            int nextQuantity = 0;
            if( level < SkillData.MaxLevel )
            {
                nextQuantity = _levelArray[level];
            }
            else
            {
                // For a level at or past MaxLevel the result is negative, starting from -1 minus
                // the previous threshold.
                nextQuantity = -1;
                Debug.LogError( "[SKILL] Skill Is MAXIMIZED" );
            }

            int prevQuantity = 0;
            if( level > 0 )
            {
                prevQuantity = _levelArray[Mathf.Clamp( level - 1, 0, _levelArray.Length - 1 )];
            }

            return nextQuantity - prevQuantity;
        }

        public int getMaxQuantity()
        {
            int[] _levelArray = SkillData.getLevelValueList();

            int maxQuantity = 0;
            for( int i = 0; i < _levelArray.Length; ++i )
            {
                // Adds every threshold together.
                maxQuantity += _levelArray[i];
            }

            return maxQuantity;
        }

        public int getQuantity( bool usePrev = false )
        {
            int[] _levelArray = SkillData.getLevelValueList();
            // Progress inside the current level: e.g. Level 2, thresholds 10, 30, 60 and Quantity
            // 35 give 35 - 30 = 5; usePrev measures the quantity from before the last update
            // instead.
            int skillLevel = getCurrentLevel() - 1;

            int baseQuantity = 0;
            if( skillLevel >= 0 )
            {
                baseQuantity = _levelArray[Mathf.Clamp( skillLevel, 0, _levelArray.Length - 1 )];
            }

            return ( usePrev ? PrevQuantity : Quantity ) - baseQuantity;
        }

        public SkillTypes Skilltype
        {
            get
            {
                return SkillData.Type;
            }
        }


        public string toString()
        {
            return "[SKILL] owned t:" + Type + " q:" + Quantity + " l:" + getCurrentLevel() + " n:" + getQuantityForTheNextLevel();
        }


        public bool CanLevelUp()
        {
            // True when the quantity already covers more levels than have been bought.
            return Level < getLevelFromQuantity();
        }


        public int UpgradeCost
        {
            get
            {
                // Indexed by Level - 1 and clamped into the array, so levels past the end reuse
                // the last cost.
                return SkillData.UpgradeCosts[Mathf.Clamp( getCurrentLevel() - 1, 0, SkillData.UpgradeCosts.Length - 1 )];
            }
        }
        public CostData.CurrencyType CostType
        {
            get
            {
                string _costType = SkillData.productData.currencyList[Mathf.Clamp( Level - 1, 0, SkillData.productData.currencyList.Length - 1 )];
                // Only the exact string "cash" means hard currency; any other entry counts as
                // soft.
                global::CostData.CurrencyType _type = _costType == "cash" ? global::CostData.CurrencyType.HardCurrency : global::CostData.CurrencyType.SoftCurrency;
                return _type;
            }
        }

    }
}
