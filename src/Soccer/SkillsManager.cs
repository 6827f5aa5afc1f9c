/*
 * Keeps the player's skills in lookup tables and applies their levels to the match's shot and
 * goalkeeper stats. Initialize fills the tables by ID, by quantity ID and by type, and keeps
 * quantities from earlier calls. Quantity updates and confirmed upgrades both call
 * UpdatePlayerSkill, which adds each skill's level to the current ball's base stats. An upgrade is
 * a round trip: SendUpgradeSkill sends the purchase and raises waitingUpdateData, then
 * OnUpgradeSkillResults spends the currency, raises the level, lowers the flag and broadcasts
 * UpdateInterface. Instance is set in Awake, and the update methods call through it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Soccer
{
    public class SkillsManager : MonoBehaviour
    {
        public static SkillsManager Instance = null;
        public bool waitingUpdateData;


        /// <summary>
        /// Player level needed to unlock skills, read from config with a default of 6.
        /// </summary>
        private int skillsUnlockLevel;

        /// <summary>
        /// The ID and quantity-ID maps are never cleared, so their entries survive repeated
        /// Initialize calls; the type map and the lists are rebuilt each time.
        /// </summary>
        private Dictionary<int, Skill> skillsByID = new Dictionary<int, Skill>();
        private Dictionary<int, Skill> skillsByQuantityID = new Dictionary<int, Skill>();
        private Dictionary<SkillTypes, Skill> skillsByType = new Dictionary<SkillTypes, Skill>();
        private List<Skill> skillsList = new List<Skill>();
        private List<SkillTypes> skillTypeList = new List<SkillTypes>();


        void Awake()
        {
            Instance = this;
        }

        public void Initialize( List<Skill> aSkills )
        {
            skillsByType.Clear();
            skillsList.Clear();
            skillTypeList.Clear();

            for( int i = 0; i < aSkills.Count; ++i )
            {
                Skill d = aSkills[i];
                // A new ID is added to both maps; Dictionary.Add throws if another skill already
                // uses the same quantity ID.
                if( !skillsByID.ContainsKey( d.ID ) )
                {
                    skillsByID.Add( d.ID, d );
                    skillsByQuantityID.Add( d.SkillData.QuantityId, d );
                }
                else
                {
                    // A skill already known by ID takes over the stored quantity, so reloaded
                    // definitions keep their progress; PrevQuantity is set equal so no change
                    // shows.
                    d.PrevQuantity = skillsByID[d.ID].Quantity;
                    d.Quantity = skillsByID[d.ID].Quantity;

                    skillsByID[d.ID] = d;
                    skillsByQuantityID[d.SkillData.QuantityId] = d;
                }

                skillsList.Add( d );
                // The first skill of each type wins; later skills of the same type are listed but
                // cannot be reached by type.
                if( !skillsByType.ContainsKey( d.Type ) )
                {
                    skillsByType.Add( d.Type, d );
                }
            }

            // The type list is a new snapshot, so a list returned earlier by GetSkillsTypesList
            // keeps the old types.
            skillTypeList = skillsByType.Keys.ToList();
        }


        public void OnConfigDataParsed()
        {
            skillsUnlockLevel = ConfigurationManager.Instance.GetGeneralParameter( "skillsUnlockLevel", 6 );
        }

        public bool AreSkillsUnlocked()
        {
            return PlayerData.Instance.userData.level >= skillsUnlockLevel;
        }


        /// <summary>
        /// Zeroes quantities only; levels and PrevQuantity are kept.
        /// </summary>
        public void ResetSkills()
        {
            for( int i = 0; i < skillsList.Count; ++i )
            {
                skillsList[i].Quantity = 0;
            }
        }

        public void UpdateSkillQuantity( int ID, int quantity )
        {
            Skill _skill = GetSkill( ID );

            if( _skill != null )
            {
                // Moves the old quantity into PrevQuantity so getQuantity(true) can still show the
                // value from before this update.
                _skill.PrevQuantity = _skill.Quantity;
                _skill.Quantity = quantity;
                Instance.UpdatePlayerSkill();
            }
        }

        public void UpdateSkillQuantity( int ID, int quantity, int level )
        {
            Skill _skill = GetSkill( ID );

            if( _skill != null )
            {
                _skill.PrevQuantity = _skill.Quantity;
                _skill.Quantity = quantity;
                _skill.Level = level;
            }

            // Unlike the two-argument overload, this refreshes the stats even when the ID is
            // unknown.
            Instance.UpdatePlayerSkill();
        }

        public void UpdateSkillQuantityByQuantityId( int ID, int quantity )
        {
            Skill _skill = GetSkillByQuantityId( ID );

            if( _skill != null )
            {
                _skill.PrevQuantity = _skill.Quantity;
                _skill.Quantity = quantity;
                Instance.UpdatePlayerSkill();
            }
        }


        /// <summary>
        /// Sums SkillValue times Quantity over skills of the given type and clamps it between 0 and
        /// the MaxLevel of the last matching skill; with no match the cap is 0, so the result is 0.
        /// </summary>
        public float GetSkillTotalValue( SkillTypes eSkillType )
        {
            float skillValue = 0;
            int count = skillsList.Count;
            float maxValue = 0;
            for( int i = 0; i < count; ++i )
            {
                Skill d = skillsList[i];
                if( d == null )
                    continue;

                if( d.Skilltype == eSkillType )
                {
                    maxValue = d.SkillData.MaxLevel;

                    skillValue += d.SkillValue * d.Quantity;
                }
            }

            return Mathf.Clamp( skillValue, 0, maxValue );
        }

        public List<SkillTypes> GetSkillsTypesList()
        {
            return skillTypeList;
        }

        public List<Skill> GetAllSkills()
        {
            return skillsList;
        }

        public Skill GetSkill( int iSkillID )
        {
            // IDs below 6000 are rejected without a lookup; the quantity-ID lookup uses 6500
            // instead.
            if( iSkillID < 6000 )
                return null;

            Skill skill = null;
            skillsByID.TryGetValue( iSkillID, out skill );
            if( skill == null )
            {
                return null;
            }

            return skill;
        }

        public int[] GetSkillIds()
        {
            return skillsByID.Keys.ToArray();
        }

        public Skill GetSkillByQuantityId( int iSkillID )
        {
            if( iSkillID < 6500 )
                return null;

            Skill skill = null;
            skillsByQuantityID.TryGetValue( iSkillID, out skill );
            if( skill == null )
            {
                return null;
            }

            return skill;
        }

        public Skill GetSkillByType( SkillTypes skillType )
        {
            Skill skill = null;
            skillsByType.TryGetValue( skillType, out skill );

            if( skill == null )
            {
                return null;
            }

            return skill;
        }

        /// <summary>
        /// Counts at most one skill per type, because it walks the type map.
        /// </summary>
        public int GetPossibleStatUpgradeCount()
        {
            int possibleUpgrades = 0;

            foreach( KeyValuePair<SkillTypes, Skill> d in skillsByType )
            {
                if( d.Value.CanLevelUp() )
                    possibleUpgrades++;
            }

            return possibleUpgrades;
        }


        public void UpdatePlayerSkill( BallObj balldata )
        {
            GameplayManager.StateData match = Manager<GameplayManager>.Get().GetStateData();

            // Each stat is the ball's base value plus the skill level minus 1, so level 1 leaves
            // the base unchanged; e.g. SkillPower 3 and POWER level 2 give 4. All four types must
            // be in the type map, or this throws.
            match.playerShots.ballAccuracy = balldata.SkillAccuracy - 1 + GetSkillByType( SkillTypes.ACCURACY ).getCurrentLevel();
            match.playerShots.ballPower = balldata.SkillPower - 1 + GetSkillByType( SkillTypes.POWER ).getCurrentLevel();
            match.playerShots.ballCurve = balldata.SkillCurve - 1 + GetSkillByType( SkillTypes.CURVE ).getCurrentLevel();
            match.goalkeeper.glovesSkill = GetSkillByType( SkillTypes.GLOVES ).getCurrentLevel();

            // Refreshes the hub's stat display only while that page is active.
            if( UIRoot.Instance.HubPage.isActiveAndEnabled )
            {
                UIRoot.Instance.HubPage.statsIndicator.UpdateSkillsValues();
            }
        }

        public void UpdatePlayerSkill()
        {
            GameplayManager.StateData match = Manager<GameplayManager>.Get().GetStateData();
            BallObj balldata = Manager<BallsManager>.Get().CurrentBall;

            // Without a current ball the stats stay as they are.
            if( Manager<BallsManager>.Get().CurrentBall != null )
            {
                match.playerShots.ballAccuracy = balldata.SkillAccuracy - 1 + GetSkillByType( SkillTypes.ACCURACY ).getCurrentLevel();
                match.playerShots.ballPower = balldata.SkillPower - 1 + GetSkillByType( SkillTypes.POWER ).getCurrentLevel();
                match.playerShots.ballCurve = balldata.SkillCurve - 1 + GetSkillByType( SkillTypes.CURVE ).getCurrentLevel();
                match.goalkeeper.glovesSkill = GetSkillByType( SkillTypes.GLOVES ).getCurrentLevel();
            }
        }

        /// <summary>
        /// Same as printSkill, except that each level is shown plus one.
        /// </summary>
        public string printSkillCheat()
        {
            string _str = string.Empty;
            for( int i = 0; i < skillsList.Count; i++ )
            {
                _str += skillsList[i].Type;
                _str += skillsList[i].getCurrentLevel() + 1;
                _str += "  ";
            }
            return _str;
        }

        public string printSkill()
        {
            string _str = string.Empty;
            for( int i = 0; i < skillsList.Count; i++ )
            {
                _str += skillsList[i].Type;
                _str += skillsList[i].getCurrentLevel();
                _str += "  ";
            }
            return _str;
        }

        public void SendUpgradeSkill( int skillproductid )
        {
            // Sends the product ID as its decimal string; the reply arrives in
            // OnUpgradeSkillResults, which clears waitingUpdateData.
            ServerConnection.Instance.PurchaseOtherProduct( "" + skillproductid, string.Empty );
            waitingUpdateData = true;
        }

        public void OnUpgradeSkillResults( soccer.purchase_other_result data )
        {
            if( data.result == soccer.purchase_other_result.result_enum.result_success )
            {
                // purchase_id is parsed back into a skill ID; int.Parse throws on non-numeric
                // text.
                Skill _skilldata = GetSkill( int.Parse( data.purchase_id ) );

                // Currency and cost are read before Level++, so they belong to the level being
                // upgraded from.
                if( _skilldata.CostType == global::CostData.CurrencyType.SoftCurrency )
                {
                    PlayerData.Instance.SpendSoftCurrency( _skilldata.UpgradeCost );
                }
                else if( _skilldata.CostType == global::CostData.CurrencyType.HardCurrency )
                {
                    PlayerData.Instance.SpendHardCurrency( _skilldata.UpgradeCost );
                }

                // The achievement event below reports this new level.
                _skilldata.Level++;
                _skilldata.IsUpgrading = false;
                Instance.UpdatePlayerSkill();

                SendSkillUpgradeAchievementEvent( _skilldata );
            }
            else
            {
                Skill _skilldata = GetSkill( int.Parse( data.purchase_id ) );
                OnUpgradeSkillError( int.Parse( data.purchase_id ) );
                // On failure the ID may not match a known skill, so the flag is reset only when
                // one is found; the error is logged in either case.
                if( _skilldata != null )
                {
                    _skilldata.IsUpgrading = false;
                }
            }
            // Cleared on both outcomes; every object under UIManager then gets UpdateInterface,
            // with no error if none handles it.
            waitingUpdateData = false;

            UIManager.Instance.BroadcastMessage( "UpdateInterface", SendMessageOptions.DontRequireReceiver );
        }

        public void OnUpgradeSkillError( int skillId )
        {
            Debug.LogError( "[skill] OnUpgradeSkillError " + skillId   );
        }

        public void SendSkillUpgradeAchievementEvent(Skill skill)
        {

            Dictionary<string, object> list = new Dictionary<string, object>();

            list.Add( "statType", (int)skill.Skilltype );
            list.Add( "statId", skill.SkillData.ID );
            list.Add( "statLevel", skill.Level );
            // UpgradeCost here uses the level after the upgrade.
            list.Add( "upgradeCost", skill.UpgradeCost );

            // Upgrade counts are levels above 1; e.g. POWER 3, ACCURACY 1, CURVE 2 and GLOVES 1
            // give a total of 2 + 0 + 1 + 0 = 3.
            list.Add( "powerUpgradeCount", GetSkillByType( SkillTypes.POWER ).Level - 1 );
            list.Add( "accuracyUpgradeCount", GetSkillByType( SkillTypes.ACCURACY ).Level - 1 );
            list.Add( "curveUpgradeCount", GetSkillByType( SkillTypes.CURVE ).Level - 1 );
            list.Add( "glovesUpgradeCount", GetSkillByType( SkillTypes.GLOVES ).Level -1  );
            list.Add( "totalStatUpgradeCount", GetSkillByType(SkillTypes.GLOVES).Level - 1 + GetSkillByType(SkillTypes.ACCURACY).Level - 1 + Instance.GetSkillByType(SkillTypes.CURVE).Level - 1 + GetSkillByType(SkillTypes.POWER).Level - 1);

            global::AchievementsManager.Instance.AchievementEvent<stat_upgrade>( list );

        }

    }
}
