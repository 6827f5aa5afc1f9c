/*
 * Tracks a player's progress through a career of chapters and stages, and provides stage
 * navigation, star totals, lives and infinite-match timers, friend markers and prize display for
 * the career screens. A single MonoBehaviour instance, published through Instance in Awake, holds
 * all of this state. Initialize must supply the chapter, stage, UI and prize dictionaries before
 * OnConfigDataParsed, and every lookup below reads those dictionaries. Server status messages
 * reset the stars and recompute the current stage and chapter through SetupProgressStatus and
 * UpdateCareerStatus. Status updates that arrive during play are held in careerStatusUpdateData,
 * and Update applies them once the player is on a page outside the listed play-flow pages.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DALTETEC.Core;
using soccer;

public class CareerManager : MonoBehaviour {

	#region CareerManager
	
	// Singleton.
	private static CareerManager myInstance = null;

	public static int CAREER_UNLOCK_LEVEL = 3;
	public static bool CAREER_TIER_POPUP_AUTO_OPEN = true;

	public static string RefillProductId = "career_refill";

	public static CareerManager Instance
	{
		get
		{
			return myInstance;
		}
	}
    
	// Current database.
	public Dictionary< int, CareerStageData >	stagesData { get; private set; }
	public bool use3DCareer = false;
	public bool FriendsLabelsEnabled = true;

	public bool CareerStageWasPlayedWithInfiniteMatchesActive = false;

	public Dictionary<int, CareerDecorationData> decorationList;

    /// <summary>
    /// Prize entry looked up by string id in prizesData; purchaseType is matched as a string in the
    /// prize switches, and purchaseID is used as a bag, skill or product id depending on that type.
    /// </summary>
    public struct CareerPrizeData
    {
        public string prizeID;
        public string purchaseType;
        public int purchaseID;
    }

	public enum CareerStageTypes
	{
		single,
		multi
	}

	public enum CareerStarsRewardType
	{
		score,
		time
	}

	public enum CareerPrizeTypes
	{ 
		none,
		link,
		final
	}

	public enum CareerStarsType
	{
		bronze,
		silver,
		gold
	}

    public struct CareerStarsData
    {
        public CareerManager.CareerStarsRewardType rewardType;
        public CareerManager.CareerStarsType type;
        public int value;

        // Default constructor
        public CareerStarsData(CareerManager.CareerStarsRewardType rewardType, int value)
        {
            // Only the reward type and value are taken from the caller; the star type always
            // starts as bronze.
            this.rewardType = rewardType;
            this.value = value;
            this.type = CareerManager.CareerStarsType.bronze;
        }
    }

	public int StageStarsBeforeGame { get { return stageStarsBeforePlaying; } set { stageStarsBeforePlaying = value; } }
	public bool NextStageWasLocked { get { return nextStageWasUnlocked; } set { nextStageWasUnlocked = value; } }
	public int NextStageWas { get { return nextStageWas; } set { nextStageWas = value; } }

	// Career_fx temporal variables
	private int stageStarsBeforePlaying = 0;
	private bool nextStageWasUnlocked = false;
	private int nextStageWas = -1;

	private bool waitingUpdateStatus = false;
	private bool enableEndlessInfiniteMatches = false;
	private int endlessInfiniteMatchesProductId = 0;

	/// <summary>
	/// Last reward received from the server; it is kept until the next CareerRewardReceived
	/// replaces it and is read back through GetCareerReward.
	/// </summary>
	private soccer.career_reward careerReward = null;

	// Called when the Config data has been parsed.
	public void OnConfigDataParsed()
	{
		// Chapters are initialised before the first stage is resolved, so Initialize must already
		// have filled chaptersData and stagesData.
		foreach (KeyValuePair<int, CareerChapterData> chapterData in chaptersData)
		{
			chapterData.Value.Init();
		}

		// Get first stage.
		int minIndex = int.MaxValue;
		// The first stage is the one with the lowest key, whatever order the dictionary enumerates
		// in; with no stages, minIndex stays at int.MaxValue and the lookup below throws.
		foreach (KeyValuePair<int, CareerStageData> stageData in stagesData)
		{
			if(stageData.Key < minIndex)
				minIndex = stageData.Key;
		}

		firstStage = stagesData[minIndex];

		// The fallback of 30 * 60 matches the field's initial 1800, so the friend-progress
		// throttle in MakeCareerFriendsProgressRequest keeps the same interval when the key is
		// absent.
		friendProgressRequestTimer = ConfigurationManager.Instance.GetInt("friendProgressRequestTimer", 30 * 60); // default value 30 min			
	} 

	// Called when piece of game is initialized.
	public void Initialize(	Dictionary< int, CareerChapterData > chapters,
							Dictionary< int, CareerStageData > stages,
							Dictionary<int, CareerChapterUiData> chapterUi,
							Dictionary<string, CareerPrizeData> prizes)
	{
		// The dictionaries are taken by reference, and the animation queue is recreated, so any
		// stages queued for animation before a re-initialize are dropped.
		chaptersData = chapters;
		stagesData	= stages;
		stagesToBeAnimated = new List<CareerStageData> ();
        prizesData = prizes;
        chaptersUIData = chapterUi;
	}

    public CareerPrizeData GetCareerPrizeData(string id)
    {
        CareerPrizeData prize;
        // A missing id logs a warning and returns a default struct whose purchaseType is "coins",
        // with a null prizeID and a purchaseID of 0, so callers still get a displayable value.
        if (!prizesData.TryGetValue(id, out prize))
        {
            Debug.LogWarning("Couldn't find career prize " + id);
            prize.purchaseType = "coins";
        }
        return prize;
    }

    public Sprite GetPrizeSprite(CareerPrizeData prizeData)
    {
        Sprite sprite = null;
        // Only bag and skill prizes resolve to a sprite here; coins, cash, spin, equip and unknown
        // types all return null.
        switch (prizeData.purchaseType)
        {
            case "coins":
            case "SoftCurrency":
                break;
            case "cash":
            case "HardCurrency":
                break;
            case "bag":

                // The bag's category picks one of the three large bag sprites; any other category
                // leaves the sprite null.
                BagData bag = ConfigurationManager.Instance.GetBagInfo(prizeData.purchaseID);
                if (bag.category == BagData.BagCategory.common)
                {
                    sprite = Manager<UIData>.Get().CommonBagSpriteBig;
                }
                else if (bag.category == BagData.BagCategory.premium)
                {
                    sprite = Manager<UIData>.Get().PremiumBagSpriteBig;
                }
                else if (bag.category == BagData.BagCategory.vip)
                {
                    sprite = Manager<UIData>.Get().VipBagSpriteBig;
                }
                break;
            case "spin":
                break;
            case "skill":

                // Search for a skill id.
                Soccer.Skill skill = Soccer.SkillsManager.Instance.GetSkill(prizeData.purchaseID);
                if (skill == null)
                {
                    Debug.LogError("THIS DUNK REWARD IS NOT A SKILL!");
                }
                else
                {
                    sprite = skill.SkillData.SkillIcon;
                }

                break;
            case "equip":
                break;
            default:
                break;
        }

        return sprite;
    }

    public Sprite GetPrizeSprite(user_info_update userInfoUpdateData)
    {
        // A null update falls back to the soft-currency icon at index 5, the same icon used for a
        // soft-currency prize below.
        if (userInfoUpdateData == null)
        {
            return Manager<UIData>.Get().softCurrencyIcons[5];
        }

        Sprite sprite = null;
        switch (userInfoUpdateData.type)
        {
            case user_info_update.type_enum.HardCurrencyName:
                sprite = Manager<UIData>.Get().hardCurrencyIcons[5];
                break;
            case user_info_update.type_enum.SoftCurrencyName:
                sprite = Manager<UIData>.Get().softCurrencyIcons[5];
                break;
            case user_info_update.type_enum.InventoryName:
                // Inventory items are checked as skills first, then as configured products;
                // products that are neither a bag nor a daily spin, or are missing from
                // configuration, give a null sprite.
                if (PlayerData.ProductIsSkill(userInfoUpdateData.product_id))
                {
                    Soccer.Skill skill = Soccer.SkillsManager.Instance.GetSkill(userInfoUpdateData.product_id);
                    if (skill != null)
                    {
                        sprite = skill.SkillData.SkillIcon;
                    }
                }
                else
                {
                    ProductData productData = ConfigurationManager.Instance.GetProductInfo(userInfoUpdateData.product_id);
                    if(productData != null){
                        if (productData.productType == ("type_bag"))
                        {
                            BagData bag = ConfigurationManager.Instance.GetBagInfo(userInfoUpdateData.product_id);
                            if (bag.category == BagData.BagCategory.common)
                            {
                                sprite = Manager<UIData>.Get().CommonBagSpriteBig;
                            }
                            else if (bag.category == BagData.BagCategory.premium)
                            {
                                sprite = Manager<UIData>.Get().PremiumBagSpriteBig;
                            }
                            else if (bag.category == BagData.BagCategory.vip)
                            {
                                sprite = Manager<UIData>.Get().VipBagSpriteBig;
                            }
                        }
                        else if (productData.productType == ("type_daily_spin"))
                        {
                        }                        
                    }
                }
                break;
            default:
                break;
        }

        return sprite;
    }

    public string GetPrizeInfoAmountText(CareerPrizeData prizeData, int prizeAmount)
    {
        // Wraps the prize in a temporary user_info_update so that the formatting below is shared
        // with server-sent rewards.
        user_info_update userInfoUpdateData = new user_info_update();
        userInfoUpdateData.delta_amount = prizeAmount;
        userInfoUpdateData.product_id = prizeData.purchaseID;

        switch (prizeData.purchaseType)
        {
            case "coins":
                userInfoUpdateData.type = user_info_update.type_enum.HardCurrencyName;
                break;
            case "cash":
                userInfoUpdateData.type = user_info_update.type_enum.SoftCurrencyName;
                break;
            default:
                userInfoUpdateData.type = user_info_update.type_enum.InventoryName;
                break;
        }
        
        return GetPrizeInfoAmountText(userInfoUpdateData);
    }

    public string GetPrizeInfoAmountText(user_info_update userInfoUpdateData)
    {
        if (userInfoUpdateData == null)
        {
            // A null update is shown as a zero amount rather than an empty string.
            return "x " + 0.ToString();
        }

        string text = string.Empty;
        switch (userInfoUpdateData.type)
        {
            case user_info_update.type_enum.HardCurrencyName:
                text = DALTETEC.Core.StringUtils.FormatGroupSeparator(userInfoUpdateData.delta_amount);
                break;
            case user_info_update.type_enum.SoftCurrencyName:
                text = DALTETEC.Core.StringUtils.FormatGroupSeparator(userInfoUpdateData.delta_amount);
                break;
            case user_info_update.type_enum.InventoryName:
                if (PlayerData.ProductIsSkill(userInfoUpdateData.product_id))
                {
                    Soccer.Skill skill = Soccer.SkillsManager.Instance.GetSkill(userInfoUpdateData.product_id);
                    if (skill != null)
                    {
                        // The percentage is the skill's current level times the delta; for
                        // example, level 3 with a delta of 5 gives "+15% " followed by the skill
                        // title.
                        text = "+" + (skill.getCurrentLevel() * userInfoUpdateData.delta_amount).ToString() + "% " + skill.SkillData.SkillTitle;
                    }
                }
                else
                {
                    ProductData productData = ConfigurationManager.Instance.GetProductInfo(userInfoUpdateData.product_id);
                    if (productData != null)
                    {
                        if (productData.productType == ("type_bag"))
                        {
                            // Bags and daily spins show a count, such as "x2" for a delta of 2;
                            // other product types leave the text empty.
                            text = "x" + userInfoUpdateData.delta_amount;
                        }
                        else if (productData.productType == ("type_daily_spin"))
                        {
                            text = "x" + userInfoUpdateData.delta_amount;
                        }
                    }
                }
                break;
            default:
                break;
        }

        return text;
    }

    public void AssignRewardPrize(user_info_update userInfoUpdateData)
    {
        switch (userInfoUpdateData.type)
        {
            case user_info_update.type_enum.HardCurrencyName:
                PlayerData.Instance.AddSoftCurrency(userInfoUpdateData.delta_amount);
                break;
            case user_info_update.type_enum.SoftCurrencyName:
                PlayerData.Instance.AddHardCurrency(userInfoUpdateData.delta_amount);
                break;
            case user_info_update.type_enum.InventoryName:
                // Skill rewards are granted only if SkillsManager knows the skill, and they add
                // the full delta as inventory.
                if (PlayerData.ProductIsSkill(userInfoUpdateData.product_id))
                {
                    Soccer.Skill skill = Soccer.SkillsManager.Instance.GetSkill(userInfoUpdateData.product_id);
                    if (skill != null)
                    {
                        
                        PlayerData.Instance.UpdateProduct(userInfoUpdateData.product_id.ToString(), user_info_update.type_enum.InventoryName, userInfoUpdateData.delta_amount);
                    }
                }
                else
                {
                    ProductData productData = ConfigurationManager.Instance.GetProductInfo(userInfoUpdateData.product_id);
                    if (productData != null)
                    {
                        if (productData.productType == ("type_bag"))
                        {
                            // Bags are added in delta_amount units, while a daily spin below
                            // always adds exactly 1 whatever the delta.
                            PlayerData.Instance.UpdateBagsOwned(userInfoUpdateData.product_id, userInfoUpdateData.delta_amount);
                        }
                        else if (productData.productType == ("type_daily_spin"))
                        {
                            PlayerData.Instance.UpdateProduct(userInfoUpdateData.product_id.ToString(), user_info_update.type_enum.InventoryName, 1);
                        }
                    }
                }
                break;
        }

    }

	#endregion

	#region Chapters	
	
	// Returns currently selected stage id.
	public int GetCurrentStageId()
	{
		return currentStageId;
	}

    /// <summary>
    /// Gathers friends on stages after the given one by walking keys stageIdx+1 through
    /// stagesData.Count in friendsProgressData, which is keyed by stage ID. The maxAmount check
    /// runs only before each stage, so a whole stage's list is added at once. For example, with
    /// maxAmount 3 and two stages holding 2 friends each, 4 friends come back. The result is
    /// ordered from the highest stage downward.
    /// </summary>
    public List<friend_progress> GetFriendsAbove(int stageIdx, int maxAmount = -1)
    {
        List<friend_progress> friends = new List<friend_progress>();
        for (int i = (stageIdx + 1); i <= stagesData.Count; ++i)
        {
            if (maxAmount > 0 && friends.Count >= maxAmount)
            {
                break;
            }

            if (friendsProgressData.ContainsKey(i))
            {
                List<friend_progress> friendList = friendsProgressData[i];
                for (int j = 0; j < friendList.Count; ++j)
                {
                    // friendsProgressData may hold players who are no longer friends, so each
                    // entry is checked again against the current friends list.
                    if (PlayWithFriendsManager.Instance.IsFriend(friendList[j].user_id))
                    {
                        friends.Add(friendList[j]);
                    }
                }
            }            
        }

        friends = friends.OrderBy(o => -o.stage).ToList();

        return friends;
    }
    public List<friend_progress> GetFriendsBelow(int stageIdx, int maxAmount = -1)
    {
        List<friend_progress> friends = new List<friend_progress>();
        // Walks downward from the stage before stageIdx to key 1, with the same per-stage
        // maxAmount check as GetFriendsAbove; entries whose stage is 1 are left out.
        for (int i = (stageIdx - 1); i > 0; --i)
        {
            if (maxAmount > 0 && friends.Count >= maxAmount)
            {
                break;
            }

            if (friendsProgressData.ContainsKey(i))
            {
                List<friend_progress> friendList = friendsProgressData[i];
                for (int j = 0; j < friendList.Count; ++j)
                {
                    if (friendList[j].stage != 1 && PlayWithFriendsManager.Instance.IsFriend(friendList[j].user_id))
                    {
                        friends.Add(friendList[j]);
                    }
                }
            }            
        }

        friends = friends.OrderBy(o => -o.stage).ToList();

        return friends;
    }
    
	// Returns the first stage data.
	public CareerStageData GetFirstStage()
	{
		return firstStage;
	}

	// Returns the next stage data.
	public CareerStageData GetNextStage(CareerStageData data)
	{
		// Stage order runs within a chapter by stageIndexOfChapter, then on to the first stage of
		// the chapter whose ID is one higher.
		if (data == null)
		{
			return null;
		}

		// GetCareerMaxChapterID returns the chapter count, so this step to chapterID + 1 relies on
		// chapter IDs being consecutive from 1.
		if (data.stageIndexOfChapter >= 
			GetChapterData(data.chapterID).stages.Count - 1)
		{
			// We are at the latest stage of the chapter.
			if (data.chapterID < GetCareerMaxChapterID())
			{
				CareerChapterData chapterData = GetChapterData(data.chapterID + 1);
				return chapterData.stages.Count > 0 ?
					chapterData.stages[0] : null;
			}
			else 
			{
				return null;
			}
		}
		else
		{
			// We can just retrieve the next stage from current chapter.
			return GetChapterData(data.chapterID).
				stages[ data.stageIndexOfChapter + 1 ];
		}
	} // GetNextStage.

	// Returns the next stage ID.
	public int GetNextStageId(CareerStageData data)
	{
		// -1 is the "no next stage" value, returned both at the end of the career and for a null
		// stage.
		CareerStageData nextStage = GetNextStage(data);
		if (nextStage != null)
		{
			return nextStage.ID;
		}

		return -1;
	} // GetNextStageId.

	// Returns the next stage ID by given stage ID.
	public int GetNextStageId(int stageId)
	{
		// GetStageData clamps IDs above the stage count to the last stage, so an out-of-range ID
		// resolves as the last stage does.
		CareerStageData data = GetStageData(stageId);
		if (data != null)
		{
			return GetNextStageId(data);
		}

		return -1;
	} // GetNextStageId.

	// Returns the previous stage data.
	public CareerStageData GetPreviousStage(CareerStageData data)
	{
		if (data == null)
		{
			return null;
		}

		// At the first stage of a chapter, the previous stage is the last stage of the chapter
		// with the next-lower ID; if that chapter is not in chaptersData, GetChapterData logs a
		// warning and null is returned.
		if (data.stageIndexOfChapter == 0)
		{
			// and we are on the begging of a chapter -> we need to get previous chapter data.
			if (data.chapterID > 0)
			{
				CareerChapterData chapterData = GetChapterData(data.chapterID - 1);
				if (chapterData == null)
				{
					return null;
				}
				return chapterData.stages[chapterData.stages.Count - 1];
			}
			else 
				return null;		
		}
		else
		{
			// We can just go for previous stage from current chapter.		
			return GetChapterData(data.chapterID).
					stages[ data.stageIndexOfChapter -1 ];
		}
	} // GetPreviousStage.

	// Returns the previous stage ID.
	public int GetPreviousStageId(CareerStageData data)
	{
		CareerStageData prevStage = GetPreviousStage(data);
		if (prevStage != null)
		{
			return prevStage.ID;
		}

		return -1;
	} // GetPreviousStageId.

	// Returns the previous stage ID by given stage ID.
	public int GetPreviousStageId(int stageId)
	{
		CareerStageData data = GetStageData(stageId);
		if (data != null)
		{
			return GetPreviousStageId(data);
		}
		
		return -1;
	} // GetPreviousStageId.

	// Returns the index of the career stage with the Id passed.
	public int GetStageIdx(int stageId)
	{
		// Returns numIdx, the ordering used for all unlock and friend placement comparisons; it
		// dereferences the looked-up stage without a null check.
		return GetStageData(stageId).numIdx;
	} // GetStageIdx.
	
	// Call when a match is won in the career
	public void WonAtStage(int stageId, int starsWon, bool checkingLock = true)
	{
		// Improves the recorded stars only upward and moves the current stage on when the won
		// stage is the current one.
		CareerStageData stageData = GetStageData(stageId);
		
		// Update mission status.
		int starsDiff = 0;
		// Stars of 0 or -1 mean no stars are recorded yet, so every star won counts as new;
		// otherwise only the gain counts. For example, stored 1 and won 3 gives a diff of 2, while
		// stored 3 and won 2 gives 0 and leaves the stage at 3.
		if (stageData.stars > 0)
		{
			if (stageData.stars <= starsWon)
			{
				starsDiff = (starsWon - stageData.stars);
			}
		}
		else 
		{
			starsDiff = starsWon;
		}
		
		// Assign star amounts.
		stageData.stars = Mathf.Max(stageData.stars, starsWon);

		// Update chapter stars
		if (starsDiff > 0)
		{
			// update chapter stars
			GetChapterData(currentChapterID).stars += starsDiff;

			// update player stars
			OnStarsWon();
		}

		// Winning an older, already passed stage only updates stars and leaves currentStageId
		// where it is.
		if (stageId == GetCurrentStageId())
		{
			// update current stage of player
			AdvanceNextStage(checkingLock);
		}
	} // WonAtStage.

	/// <summary>
	/// Moves currentStageId to the next stage when that stage reports itself unlocked, or when
	/// checkingLock is false, which skips both the stage and chapter lock checks.
	/// </summary>
	private void AdvanceNextStage(bool checkingLock = true)
	{
		if (GetCurrentStageId() >= GetCareerMaxStageID())
		{
			Debug.LogWarning("Reached Max Stage Level!");
		}
		else
		{
			int nextId = GetNextStageId(currentStageId);
			
			// When there is no next stage, nextId is -1; GetStageData then finds nothing and logs
			// a warning, and nothing changes.
			if (nextId <= GetCareerMaxStageID())
			{
				
				CareerStageData nextStageData = GetStageData(nextId);

				if (nextStageData != null)
				{
					if(nextStageData.IsStageUnlocked() || !checkingLock)
					{ 
						int currentChapter = nextStageData.chapterID;

						// Crossing into another chapter also needs that chapter unlocked. The
						// stage and chapter are then advanced together, so currentChapterID goes
						// up by exactly one.
						if (currentChapter != currentChapterID)
						{	
							// next chapter stage
							if ((IsChapterUnlocked(nextStageData.chapterID)) || !checkingLock)
							{
								currentStageId = nextId;
								AdvanceNextChapter();
							}
						}
						else
						{
							currentStageId = nextId;
						}
					}					
				}
			}
		}
	}

	public int GetCurrentChapterID()
	{
		return currentChapterID;
	}

	// Ups the current chapter from the current accessible ones.
	private  void AdvanceNextChapter()
	{
		// Assumes the next chapter's ID is the current one plus one, and caches its data in
		// currentChapter.
		if (currentChapterID >= GetCareerMaxChapterID())
		{
			Debug.LogWarning("Reached Max Career Level!");
		}
		else
		{
			++currentChapterID;
			currentChapter = GetChapterData(currentChapterID);
		}
	} // AdvanceNextChapter.


	// Returns the max chapter ID defined in the CareerLibrary.
	public int GetCareerMaxChapterID()
	{
		// The count is treated as the highest ID, which holds while IDs run from 1 without gaps.
		return chaptersData.Count;
	} // GetCareerMaxChapterID.

	// Returns the max stageId defined in the CareerLibrary.
	public int GetCareerMaxStageID()
	{
		return stagesData.Count;
	} // GetCareerMaxStageID.

	public Dictionary<int, CareerStageData> StagesData
	{
		get
		{
			return stagesData;
		}
	} // StagesData

	// Returns if the chapter is available in the current player stage.
	public bool IsChapterUnlocked(int ID)
	{		
		return IsChapterUnlocked(GetChapterData(ID));
	} // IsChapterUnlocked.

	/// <summary>
	/// A chapter with a positive thisSessionRequiredStars unlocks once the player's star total
	/// reaches it; a chapter with no such requirement is always unlocked, and a null chapter never
	/// is.
	/// </summary>
	public bool IsChapterUnlocked(CareerChapterData chapterData)
	{
		if (chapterData != null)
		{
			if (chapterData.thisSessionRequiredStars > 0)
			{
				return GetPlayerStars() >= chapterData.thisSessionRequiredStars;
			}
			return true;
		}
		return false;
	}

	public void OnPlayerLevelChanged()
	{
	}

	/// <summary>
	/// Recomputes the current stage starting from the current chapter and stage, so the new stars
	/// can move the player forward.
	/// </summary>
	private void OnStarsWon()
	{
		UpdateCareerStatus(currentChapterID, currentStageId);
	}

	#endregion

	#region ChapterUIData

	// Returns the list of chapters UI ids
	public List<int> GetChapterIdsList()
	{
		// Returns null rather than an empty list when there is no UI data, so callers must check
		// for null.
		if(chaptersUIData != null && chaptersUIData.Count > 0)
			return Enumerable.ToList(chaptersUIData.Keys);
		return null;
	}

	// Returns the list of chapters UI
	public Dictionary<int, CareerChapterUiData> GetChaptersList()
	{
		return chaptersUIData;
	}

	public Dictionary<int, CareerChapterData> GetChaptersDataList()
	{
		return chaptersData;
	}
	
	// Returns the data for the specific chapter requested.
	public CareerChapterData GetChapterData(int ID)
	{
		CareerChapterData data;
		if (!chaptersData.TryGetValue(ID, out data))
		{
			Debug.LogWarning("chapter " + ID + " not found in dictionary!");
		}
		return data;
	}

	// Returns data UI data for the specific chapter requested.
	public CareerChapterUiData GetChapterUIData(int ID)
	{
		CareerChapterUiData data = null;
		if (!chaptersUIData.TryGetValue(ID, out data))
		{
			Debug.LogWarning("chapter " + ID + " UIdata not found in dictionary!");
		}

		return data;
	}

	// Returns all UI data for chapters.
	public List<CareerChapterUiData> GetAllChaptersUIData()
	{
		List<CareerChapterUiData> uiChapters = new List<CareerChapterUiData>();
		foreach (KeyValuePair<int, CareerChapterUiData> kvp in chaptersUIData)
		{
			if (kvp.Value != null)
			{
				uiChapters.Add(kvp.Value);
			}
		}

		return uiChapters;
	}

	// Returns if there is data for the specific chapter requested.
	public bool HasChapterData(int ChapterID)
	{
		return chaptersData!= null && chaptersData.ContainsKey(ChapterID);
	}

    // Returns the current chapter data
	public CareerChapterData GetCurrentChapterData()
	{
		// currentChapter is a cache that is refreshed here whenever currentChapterID has moved on
		// without the cache being reloaded.
		if (currentChapter == null || currentChapter.ID != currentChapterID)
		{
			currentChapter = GetChapterData(currentChapterID);
		}
		return currentChapter;
	}

	/// <summary>
	/// Clears stars only; unlike ResetProgressStatus, it leaves chapter star totals and the current
	/// stage and chapter as they are.
	/// </summary>
	public void ResetStagesStatus()
	{
		foreach (KeyValuePair<int, CareerStageData> stageData in stagesData)
		{						
			stageData.Value.stars = -1;
		}
	}

	#endregion

	#region Stage

	public bool HasStageData(int ID)
	{
        return stagesData != null && stagesData.ContainsKey(ID);
	}

	// Returns if the stage is the currently selected one.
	public bool IsStageSelected(int ID)
	{
		return (ID == GetCurrentStageId());
	} // IsStageSelected.

	// Returns if the stage is unlocked.
	public bool IsStageUnlocked(int ID)
	{
		// Compare current numIdx with required one.
		return GetStageData(ID).numIdx <= GetStageData(currentStageId).numIdx;
	} // IsStageUnlocked.
	
	// Returns the amount of stages referenced in the stagesData dictionary.
	public int StageCount()
	{
		return stagesData.Count;
	} // StageCount.


	// Returns the data with in the specified Stage Id.
	public CareerStageData GetStageData(int ID)
	{		
		// Stage IDs run from 1 to StageCount. Any ID above the count is clamped to the last one,
		// so with 60 stages an ID of 75 returns stage 60. Zero, negative or missing IDs log a
		// warning and return null.
		CareerStageData data;
		if (ID > StageCount())
		{
			if (!stagesData.TryGetValue(StageCount(), out data))
			{
				Debug.LogWarning("stage " + ID + " not found in dictionary!");
				return null;
			}
		}
		else if (!stagesData.TryGetValue(ID, out data))
		{
			Debug.LogWarning("stage " + ID + " not found in dictionary!");
			return null;
		}
		return data;
	} // GetStageData.

	// Returns if the stage can be played.
	public bool IsStagePlayable(int ID)
	{				
		// A stage is playable only if it exists, reports itself unlocked, is not completed, and
		// does not lie past the player's current stage in numIdx order.
		CareerStageData stageData = GetStageData(ID);
		
		if (stageData == null)
		{
			return false;
		}

		if (!stageData.IsStageUnlocked())
		{
			return false;
		}

		if (stageData.IsCompleted())
		{
			return false;			
		}

		if(stageData.numIdx > GetStageData(currentStageId).numIdx)
		{
			return false;
		}

        return true;
	} // IsStagePlayable.

	#endregion

	#region Stars

	// Returns the sum of stars obtained in every chapter.
	public int GetPlayerStars()
	{
		// The total is built from the chapter star counters that WonAtStage and
		// SetupProgressStatus keep up to date, not from the per-stage stars.
		int starsWon = 0;
		foreach (KeyValuePair<int, CareerChapterData> chapterData in chaptersData)
		{			
			starsWon += chapterData.Value.stars;
		}

		return starsWon;
	}

	public int GetCareerMaxStars()
	{
		int maxStars = 0;
		foreach (KeyValuePair<int, CareerChapterData> chapterData in chaptersData)
		{			
			maxStars += chapterData.Value.maxStars;
		}
		
		return maxStars;
	}
	#endregion


    private Dictionary<int, CareerChapterUiData> chaptersUIData;
    private Dictionary<int, CareerChapterData> chaptersData;
	
    // Stages Ids:
	// The first one is 1.
	// Every +1 is a match or a completed stage.

	// chapters ids:
	// The first one is 1
	// Every + 1 classifies a whole new part of the career.

	// Current data to work with.
	private int currentStageId = 1;

	/// <summary>
	/// Both current IDs start at 1, matching the first IDs described above, and are overwritten by
	/// UpdateCareerStatus and ResetProgressStatus.
	/// </summary>
	private int currentChapterID = 1;

	private CareerStageData firstStage;

	// Private members.
    private Dictionary<string, CareerPrizeData> prizesData = null;

	// Represents a loaded Chapter object.
	private CareerChapterData currentChapter = null;

	//////////////////////////////////////////////////////////////////////////

	#region Career Health
	public int Health
	{
		get { return health; }
		set { health = value; }
	}

	public int MaxHealth
	{
		get { return maxHealth; }
		set { maxHealth = value; }
	}		    
    
	public bool WaitingUpdateStatus
	{
		get { return waitingUpdateStatus; }
		set { waitingUpdateStatus = value; }
	}		    

	/// <summary>
	/// Full status sync. The life and infinite-match timers are taken first, then stage stars and
	/// the current stage are rebuilt, and lives are copied last. Any pending after-match update is
	/// then discarded, because this data replaces it.
	/// </summary>
	public void SetupCareerStatus(career_status_data data)
	{
		if (data == null)
		{
			return;
		}
		SetupNextFreeLifeTime(data);
		SetupInfiniteMatchesTime(data);

		SetupProgressStatus(data, true);

		Health = (int)data.lives;		
		MaxHealth = (int)data.max_lives;	

		careerStatusUpdateData = null;	    
	}

	/// <summary>
	/// Status received during play, held until Update or UpdateCareerDataAfterMatch applies it;
	/// null means nothing is pending.
	/// </summary>
	private career_status_data careerStatusUpdateData = null;
	private float careerStatusUpdateDataReceiveTime = 0;
	/// <summary>
	/// The arrival time is stored with the data so that, when it is applied later, the countdowns
	/// are measured from arrival rather than from the moment of applying.
	/// </summary>
	public void CareerStatusUpdateReceived(career_status_data data)
	{		
		careerStatusUpdateData = data;		
		careerStatusUpdateDataReceiveTime = PluginsUtils.GetNativeRealtimeSinceStartup();
		
		UIRoot.Instance.careerHealthUI.OnCareerStatusUpdateReceived(data);
		waitingUpdateStatus = false;
	}

	public void CareerRewardReceived(career_reward data)
	{
		// Assign reward
		careerReward = data;
		// Only the first prize entry is forwarded to PlayerData, with true for soft currency and
		// false for hard currency; other types and later entries are only stored.
		if (careerReward.prize.Count > 0)
		{
			if (careerReward.prize[0].type == user_info_update.type_enum.SoftCurrencyName)
			{
				PlayerData.Instance.OnCareerServerRewardReceived(true, careerReward.prize[0].delta_amount);
			}
			else if (careerReward.prize[0].type == user_info_update.type_enum.HardCurrencyName)
			{
				PlayerData.Instance.OnCareerServerRewardReceived(false, careerReward.prize[0].delta_amount);
			}
		}
	}

	public career_reward GetCareerReward()
	{
		return careerReward;
	}

	/// <summary>
	/// Applies the pending status. For example, secs_to_next_free_life = 600 received at time 100
	/// and applied at time 160 gives a remaining time of 600 - (160 - 100) = 540. Stages are
	/// rebuilt only when updateProgressStatus is true, and the pending data is cleared even when
	/// none was waiting.
	/// </summary>
	public void UpdateCareerDataAfterMatch(bool updateProgressStatus = false)
	{		
		if (careerStatusUpdateData != null)
		{
			SetupNextFreeLifeTime(careerStatusUpdateData, careerStatusUpdateDataReceiveTime);
			SetupInfiniteMatchesTime(careerStatusUpdateData, careerStatusUpdateDataReceiveTime);

			if (updateProgressStatus)
			{
				SetupProgressStatus(careerStatusUpdateData, true);
			}
			
			Health = (int)careerStatusUpdateData.lives;		
			MaxHealth = (int)careerStatusUpdateData.max_lives;		
		}
		
		careerStatusUpdateData = null;
	}

	public void ResetCareerDataTest()
	{
		// Test reset: wipes stage and chapter progress, refills lives to the maximum and clears
		// the life timer.
		ResetProgressStatus();		
		Health = MaxHealth;		
		nextFreeLifeTime = -1;	
	}

	public void SetNextFreeLifeTimeForTest(float value)
	{
		nextFreeLifeTime = value;
		nextFreeLifeTimeReceiveTime = PluginsUtils.GetNativeRealtimeSinceStartup();
	}
	
	/// <summary>
	/// Remaining seconds are the server value minus the time elapsed since it was received; -1
	/// means no timer is set, or it has run out.
	/// </summary>
	public float NextFreeLifeRemainingTime()
	{
		float remainingTime = -1;
		if (nextFreeLifeTime > 0)
		{
			remainingTime = nextFreeLifeTime - (PluginsUtils.GetNativeRealtimeSinceStartup() - nextFreeLifeTimeReceiveTime);
			if (remainingTime < 0) remainingTime = -1;
		}
		return remainingTime;
	}

    /// <summary>
    /// Adds one full refill period for each missing life after the next one. For example, with
    /// health 2, max 5, 300 s left on the current timer and the default 7200 s period, the loop
    /// runs for i = 3 and 4, giving 300 + 2 * 7200 = 14700. At full health it returns -1.
    /// </summary>
    public float TimeToFullLifes()
    {
        float time = -1;
        if (health < maxHealth)
        {
            time = NextFreeLifeRemainingTime();
        }
        for (int i = health + 1; i < maxHealth; i++)
        {
            time += ConfigurationManager.Instance.GetGeneralParameter("careerRefillLifeTime", 2 * 60 * 60);
        }
        return time;
    }

    /// <summary>
    /// Returns the remaining infinite-match time, counted the same way as
    /// NextFreeLifeRemainingTime, but a stored value of 0 still counts as a running timer here.
    /// </summary>
    public float CareerInfiniteMatchesElapsedTime()
	{
		float remainingTime = -1;
		if (infiniteMatchesTime >= 0)
		{
			remainingTime = infiniteMatchesTime - (PluginsUtils.GetNativeRealtimeSinceStartup() - infiniteMatchesReceiveTime);
			if (remainingTime < 0) remainingTime = -1;
		}
		return remainingTime;
	}

	public void SetupNextFreeLifeTime(career_status_data data, float receivedTime = -1)
	{
		// A receivedTime of zero or less means "now", which is what SetupCareerStatus uses;
		// pending updates pass their stored arrival time.
		nextFreeLifeTimeReceiveTime = (receivedTime > 0) ? receivedTime : PluginsUtils.GetNativeRealtimeSinceStartup();
		nextFreeLifeTime = data.secs_to_next_free_life;
	}

	public void SetupInfiniteMatchesTime(career_status_data data, float receivedTime = -1)
	{
		infiniteMatchesReceiveTime = (receivedTime > 0) ? receivedTime : PluginsUtils.GetNativeRealtimeSinceStartup();
		infiniteMatchesTime = data.secs_to_infinite_match_end;
	}

	public void SetupEndlessInfiniteMatches()
	{
		ConfigurationManager.Instance.ParseEndlessInfiniteMatchesForCareer(out enableEndlessInfiniteMatches, out endlessInfiniteMatchesProductId);
	}

	public bool IsInfiniteMatchesActive()
	{
		// This checks the stored server value rather than the countdown, so any value from 0
		// upward counts as active until new status replaces it.
		return IsEndlessInfiniteMatchesActive() || infiniteMatchesTime > -1;
	}

	public bool CanBuyEndlessInfiniteMatches()
	{
		return enableEndlessInfiniteMatches;
	}

	public int GetEndlessInfiniteMatchesProductId()
	{
		return endlessInfiniteMatchesProductId;
	}

	public bool IsEndlessInfiniteMatchesProductId(int productId)
	{
		return endlessInfiniteMatchesProductId == productId;
	}

	public bool IsEndlessInfiniteMatchesActive()
	{
		// Endless infinite matches need a configured product id above zero that the player owns.
		return endlessInfiniteMatchesProductId > 0 && PlayerData.Instance.OwnProduct(endlessInfiniteMatchesProductId);
	}

	public CostData GetRefillCost()
	{
        return ConfigurationManager.Instance.GetProductCost(RefillProductId);
    }

	#endregion

	#region Friends Career

	public void MakeCareerFriendsProgressRequest()
	{
        // A request is sent when none has been made yet (-1), when more than
        // friendProgressRequestTimer has passed since the last one, or while an earlier request is
        // still awaiting its response, in which case each call resends it.
        if (lastFriendCareerProgressRequestTime < 0.0f ||
               (TimeManager.time - lastFriendCareerProgressRequestTime) > friendProgressRequestTimer ||
               (lastFriendCareerProgressRequestTime > 0.0f && lastFriendCareerProgressResponseReceived == false))
        {
            lastFriendCareerProgressRequestTime = TimeManager.time;
            lastFriendCareerProgressResponseReceived = false;

            ServerConnection.Instance.SendCareerFriendsProgressRequest();
        }
    }
    
    public void OnUserChanged()
    {
        string sessionId = PlayerData.Instance.userData.id;

        // The friend-label preference is stored per user by prefixing the user id, and defaults to
        // enabled (1) when no value has been saved.
        FriendsLabelsEnabled = PlayerPrefs.GetInt(sessionId + "_career_show_friends", 1) == 1;
        
        ResetFriendCareerProgress();
    }

    public void SaveFriendsLabelsEnabled()
    {
        string sessionId = PlayerData.Instance.userData.id;

        PlayerPrefs.SetInt(sessionId + "_career_show_friends",  (FriendsLabelsEnabled == true) ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void ResetFriendCareerProgress()
	{	
		// Resetting the request time to -1 makes the next MakeCareerFriendsProgressRequest send at
		// once.
		lastFriendCareerProgressRequestTime = -1;
		lastFriendCareerProgressResponseReceived = false;
		friendsProgressData.Clear();
        friendProgressList.Clear();
	}

	public List<friend_progress> GetFriendsAtStage(int stageID)
	{
		if (friendsProgressData.ContainsKey(stageID))
		{ 
			return friendsProgressData[stageID];		
		}
		else
		{
			return new List<friend_progress>();
		}
	}

	public void OnCareerFriendsProgressReceived(career_friends_progress data)
	{
        // The response is marked received before the null checks, so even an empty reply stops
        // MakeCareerFriendsProgressRequest from resending until the timer elapses.
        lastFriendCareerProgressResponseReceived = true;

        if (data == null)
        {
            Debug.LogError("carteerfriends data is null");
            return;
        }

        if (data.progress == null)
        {
            Debug.LogError("carteerfriends data.progress is null");
            return;
        }

        // NOTE: keeping every received friend data regardless of data is displayed
        friendProgressList = data.progress;

        // A new dictionary replaces the old one, so a dictionary handed to PlaceFriends earlier
        // keeps its previous contents.
        friendsProgressData = new Dictionary<int, List<friend_progress>>();

		// Soft filter by stage
		// -------------------------------------
		int stageIdx1_noRestrictions = ConfigurationManager.Instance.GetGeneralParameter("CareerFriendsStageMin", 0);

		// Hard limits
		// -------------------------------------
		int maxStageAbove = ConfigurationManager.Instance.GetGeneralParameter("CareerFriendsAboveMax", 100);
		int maxStageBelow = ConfigurationManager.Instance.GetGeneralParameter("CareerFriendsBelowMax", 100);
		int maxSameStage = ConfigurationManager.Instance.GetGeneralParameter("CareerFriendsSameStageMax", 4);

		// Friends group limits
		// -------------------------------------
		int groupFriendsLimitAbove = ConfigurationManager.Instance.GetGeneralParameter("CareerFriendsAboveGroupMax", 100);
		int groupFriendsLimitBelow = ConfigurationManager.Instance.GetGeneralParameter("CareerFriendsBelowGroupMax", 100);

		List<friend_progress> uniqueFriendsAbove = new List<friend_progress>();
		List<friend_progress> uniqueFriendsBelow = new List<friend_progress>();
		List<friend_progress> uniqueFriendsOnCurrent = new List<friend_progress>(); 

		// Friends are sorted into above, below and same-stage groups by comparing numIdx with the
		// player's current stage, not by raw stage IDs.
		int currentStageIdx = GetStageIdx(currentStageId);
		int count = friendProgressList.Count;
		for (int i = 0; i < count; ++i)
		{
			friend_progress progressData = friendProgressList[i];
			
			// A stage of 0 is treated as stage 1, so friends with no reported progress are placed
			// at the start.
			if (progressData.stage == 0)
			{
				progressData.stage = 1;
			}

			int stageIndex = GetStageIdx(progressData.stage);

			if (stageIndex == currentStageIdx)
			{
				uniqueFriendsOnCurrent.Add(progressData);
			}
			else
			{
				if (stageIndex < currentStageIdx)
				{
					uniqueFriendsBelow.Add(progressData);
				}
				else
				{
					uniqueFriendsAbove.Add(progressData);
				}
			}
		}

		// Both lists are sorted by rising stage index. The above list is then read from its start
		// and the below list from its end, so in each direction the stages nearest the player are
		// filled first.
		uniqueFriendsAbove = uniqueFriendsAbove.OrderBy(o => GetStageIdx(o.stage)).ToList();
		uniqueFriendsBelow = uniqueFriendsBelow.OrderBy(o => GetStageIdx(o.stage)).ToList();
		int friendsAboveCount = 0;
		int stageGroupsAboveCount = 0;
		int countAbove = uniqueFriendsAbove.Count;
		for (int i = 0; i < countAbove; ++i)
		{
			int stage = uniqueFriendsAbove[i].stage;
			// Stages at or below the CareerFriendsStageMin index are skipped entirely. A cap of 0
			// or less turns off the matching total-friend or stage-group limit.
			if (GetStageIdx(stage) > stageIdx1_noRestrictions)
			{
				if(!friendsProgressData.ContainsKey(stage))
				{
					friendsProgressData.Add(stage, new List<friend_progress>());
					++stageGroupsAboveCount;
				}
				friendsProgressData[stage].Add(uniqueFriendsAbove[i]);
				++friendsAboveCount;
				if (maxStageAbove > 0 && friendsAboveCount >= maxStageAbove)
				{
					break;
				}

				// The group limit is checked after a friend is added, so the stage that reaches
				// the limit keeps only one friend. For example, with a group limit of 2, the scan
				// stops after the first friend of the second stage.
				if (groupFriendsLimitAbove > 0 && stageGroupsAboveCount >= groupFriendsLimitAbove)
				{
					break;
				}
			}
		}

		int friendsBelowCount = 0;
		int stageGroupsBelowCount = 0;
		int countBelow = uniqueFriendsBelow.Count;
		// Below the player, the scan starts at the highest index, the stage just under the current
		// one, and works downward under the same caps.
		for (int i = countBelow - 1; i >= 0; --i)
		{
			int stage = uniqueFriendsBelow[i].stage;
			if (GetStageIdx(stage) > stageIdx1_noRestrictions)
			{
				if(!friendsProgressData.ContainsKey(stage))
				{
					friendsProgressData.Add(stage, new List<friend_progress>());
					++stageGroupsBelowCount;
				}
				friendsProgressData[stage].Add(uniqueFriendsBelow[i]);
				++friendsBelowCount;
				if (maxStageBelow > 0 && friendsBelowCount >= maxStageBelow)
				{
					break;				
				}

				if (groupFriendsLimitBelow > 0 && stageGroupsBelowCount >= groupFriendsLimitBelow)
				{
					break;
				}
			}
		}

		// Friends on the player's own stage are capped by CareerFriendsSameStageMax, default 4,
		// with no stage-group limit.
		int friendsOnCurrentCount = 0;
		int countOnCurrent = uniqueFriendsOnCurrent.Count;
		for (int i = 0; i < countOnCurrent; ++i)
		{
			int stage = uniqueFriendsOnCurrent[i].stage;
			if (GetStageIdx(stage) > stageIdx1_noRestrictions)
			{
				if(!friendsProgressData.ContainsKey(stage))
				{
					friendsProgressData.Add(stage, new List<friend_progress>());
				}

				friendsProgressData[stage].Add(uniqueFriendsOnCurrent[i]);
				++friendsOnCurrentCount;		

				if (maxSameStage > 0 && friendsOnCurrentCount >= maxSameStage)
				{
					break;
				}
			}
		}

		// The filtered map, keyed by stage ID, is handed to the 3D career view to draw the friend
		// markers.
		Manager<Career3DManager>.Get().PlaceFriends(friendsProgressData);
	}

	private List<soccer.friend_progress> friendProgressList = null;
	/// <summary>
	/// Friend markers keyed by stage ID. It is created in Awake and replaced on each
	/// friends-progress response.
	/// </summary>
	public Dictionary<int, List<soccer.friend_progress>> friendsProgressData;
	private bool lastFriendCareerProgressResponseReceived = false;

	#endregion

	#region Career3DAnimation
	
	/// <summary>
	/// Stages waiting for their unlock or star animation. The Contains checks below keep each stage
	/// in it at most once.
	/// </summary>
	private List<CareerStageData> stagesToBeAnimated;

	/// <summary>
	/// The int overloads resolve the stage through GetStageData, so out-of-range IDs act on the
	/// last stage, and missing IDs act on a null entry.
	/// </summary>
	public void SetStageAsToBeAnimated(int stageId)
	{
		CareerStageData stageData = GetStageData(stageId);
		if (!stagesToBeAnimated.Contains(stageData))
		{
			stagesToBeAnimated.Add(stageData);
		}
	}

	public void SetStageAsToBeAnimated(CareerStageData stage)
	{
		if (!stagesToBeAnimated.Contains(stage))
		{
			stagesToBeAnimated.Add(stage);
		}
	}
	
	public void SetStageAsNotAnimated(int stageId)
	{
		CareerStageData stageData = GetStageData(stageId);
		if (stagesToBeAnimated.Contains(stageData))
		{
			stagesToBeAnimated.Remove(stageData);
		}
	}

	public void SetStageAsNotAnimated(CareerStageData stage)
	{
		if (stagesToBeAnimated.Contains(stage))
		{
			stagesToBeAnimated.Remove(stage);
		}		
	}

	public bool IsStageWaitingForAnimation(int stageId)
	{
		CareerStageData stageData = GetStageData(stageId);
		return stagesToBeAnimated.Contains(stageData);
	}

	public bool IsStageWaitingForAnimation(CareerStageData stage)
	{
		return stagesToBeAnimated.Contains(stage);
	}

	#endregion

	#region PrivateMethods

	// Setup progress status from server response
	private void SetupProgressStatus(career_status_data data, bool checkStagesData)
	{
		// Progress is rebuilt only when the server sent a stage list and checkStagesData is set;
		// otherwise the local stars are left untouched.
		if (data.stages != null && checkStagesData)
		{
			// Clearing first means stages absent from the server list stay at -1, and chapter star
			// totals are recounted from zero.
			ResetProgressStatus();
			// Reset main stage
			for (int i = 0; i < data.stages.Count; i++)
			{
				career_stage stage = data.stages[i];
				CareerStageData stageData = GetStageData(stage.id);
				if (stageData != null)
				{
					// The server status becomes the stage's stars directly; only positive values
					// add to the owning chapter's total.
					stageData.stars = stage.status;
					if (stageData.stars > 0)
					{
						GetChapterData(stageData.chapterID).stars += stageData.stars;
					}
				}
			}
			UpdateCareerStatus();
		}
	}

	// Update progress status
	public void UpdateCareerStatus(int startFromChapterId = -1, int startFromStageId = -1)
	{
		// Order matters: the chapter is taken from the newly detected stage, and the chapter cache
		// is reloaded from that chapter ID.
		currentStageId = DetectCurrentStageId(startFromChapterId, startFromStageId);
		currentChapterID = GetStageData(currentStageId).chapterID;
		currentChapter = GetChapterData(currentChapterID);
	}

	// Detect current stage on progress data
	private int DetectCurrentStageId(int startFromChapterId = -1, int startFromStageId = -1)
	{
		// Finds the player's current stage. Stages in chapters before startFromChapterId, and
		// stages in that chapter with a lower numIdx than startFromStageId, are skipped. The scan
		// keeps the highest numIdx seen and stops at the first stage met whose stars are negative.
		// A call with both arguments at -1 scans from the start.
		int startFromStageIdx = -1;
		if (startFromStageId > 0 && HasStageData(startFromStageId))
		{
			startFromStageIdx = GetStageData(startFromStageId).numIdx;
		}

		int minStage = -1;
		int maxStage = 0;
		CareerStageData minStageData = null;
		CareerStageData maxStageData = null;
		foreach (KeyValuePair<int, CareerStageData> stageData in stagesData)
		{
			CareerStageData stage = stageData.Value;

			// skip stages in chapters previous from updating chapter
			if (stage.chapterID < startFromChapterId)
			{
				continue;
			}

			// skip stages before updating stage
			int stageIdx = stage.numIdx;
			if (stage.chapterID == startFromChapterId && stageIdx < startFromStageIdx)
			{
				continue;
			}

			// searching for minimum not-completed stage, and maximum index
			if (maxStage < stageIdx)
			{
				maxStage = stageIdx;
				maxStageData = stage;
			}

			// Stars below zero mark a stage with no result yet, as ResetProgressStatus sets them;
			// the first such stage met ends the scan and becomes the candidate.
			if (stage.stars < 0)
			{
				if (stageIdx < minStage || minStage < 0)
				{
					minStage = stageIdx;
					minStageData = stage;
				}

				// Find only first not-completed stage
				break;
			}			
		}


		// When every scanned stage has a result, the stage with the highest numIdx becomes the
		// current one.
		if (minStage < 0)
		{
			if (maxStage == 0 && startFromStageIdx >= 0)
			{
				// special case for not updating chapter, updating stage instead
				minStage = startFromStageIdx;
				maxStageData = GetStageData(startFromStageId);
			}

			minStage = maxStage;
			minStageData = maxStageData;
		}
		
		CareerStageData currentStage = minStageData;
		int stageId = currentStage.ID;
		// Uses the chapter's requiredStars, which differs from the thisSessionRequiredStars used
		// by IsChapterUnlocked. If the candidate opens a chapter the player lacks stars for, the
		// previous stage stays current.
		CareerChapterData chapter = GetChapterData(currentStage.chapterID);
		// first stage of a chapter still locked: stay on the previous stage.
		if (chapter.requiredStars > GetPlayerStars() && currentStage.stageIndexOfChapter == 0)
		{
			stageId = GetPreviousStageId(currentStage);
		}

		return stageId;
	}

	// Reset all progress status
	private void ResetProgressStatus()
	{
		// Reset stage
		foreach (KeyValuePair<int, CareerStageData> stageData in stagesData)
		{						
			// -1 marks each stage as having no result, which DetectCurrentStageId treats as not
			// yet completed.
			stageData.Value.stars = -1;
		}
		// Reset to first stage
		currentStageId = 1;

		// Reset chapter
		currentChapterID = 1;
		// Chapter totals go back to 0, because SetupProgressStatus adds each stage's stars on top
		// of them again.
		foreach (KeyValuePair<int, CareerChapterData> data in chaptersData) {
			data.Value.stars = 0;
		}
	}
    
    /// <summary>
    /// Test helper: fills every stage with four markers for the first friend in the list and sends
    /// them to the 3D view, replacing the real friend data.
    /// </summary>
    private void PlaceFriendForTest()
    {
		List<friend_info> list = PlayWithFriendsManager.Instance.GetFriendsList();
		if (list == null)
		{
			return;
		}

		if (list.Count == 0)
		{
			return;
		}

        friendsProgressData.Clear();
		foreach (KeyValuePair<int, CareerStageData> stages in Instance.StagesData)
		{
			List<friend_progress> list2 = new List<friend_progress>();
			int count = 4;
			for(int i =0; i< count; ++i)
			{
				friend_progress progress = new friend_progress();
				progress.user_id = list[0].user_id;
				progress.stage = stages.Value.ID;
				list2.Add(progress);
			}
			friendsProgressData.Add(stages.Key, list2);
		}

		Manager<Career3DManager>.Get().PlaceFriends(friendsProgressData);
	}

	// Called on instance awake.
	void Awake()
	{
		// The instance and both friend containers are set here, so ResetFriendCareerProgress and
		// PlaceFriendForTest can clear them before any server data arrives.
		myInstance = this;
		friendsProgressData = new Dictionary<int, List<soccer.friend_progress>>();
		friendProgressList = new List<soccer.friend_progress>();
	}

	/// <summary>
	/// Lives default to 3 of 5 until server status arrives. The timer fields use -1 to mean no
	/// timer.
	/// </summary>
	private int health = 3;
	private int maxHealth = 5;
	private float nextFreeLifeTimeReceiveTime = -1;
	private float nextFreeLifeTime = -1;
	private float infiniteMatchesReceiveTime = -1;
	private float infiniteMatchesTime = -1;

	private int friendProgressRequestTimer = 1800;
	
	private float lastFriendCareerProgressRequestTime = -1;

	#endregion

	void Update ()
	{		
		// Pending status is applied only outside the wait, matchmaking, in-game, reward and 3D
		// career pages. It also needs an open server connection and online mode; otherwise it
		// stays pending for a later frame.
		if (careerStatusUpdateData != null && UIManager.Instance != null)
		{
			string currentpage = UIManager.Instance.ActivePageName;
			if (!currentpage.Equals("WaitPage") && 
			    !currentpage.Equals("MatchMakingPage") &&
			    !currentpage.Equals("IngamePage") &&	
			    !currentpage.Equals("RewardPage") &&	
			    !currentpage.Equals("Career3DPage"))
			{
				bool haveInternetConnection = ServerConnection.Instance.CurrentState != ServerConnection.State.STATE_CLOSED && ServerConnection.Instance.IsConnected() && !PlayerData.Instance.loginData.offlineMode;
				if (haveInternetConnection) {
					UpdateCareerDataAfterMatch(true);				
				}
			}		
		}


        // Reaching the main page ends career mode by clearing both career flags on GameManager.
        if (GameManager.isInCareerMode && UIManager.Instance != null)
        {
            string currentpage = UIManager.Instance.ActivePageName;
            if (currentpage.Equals("MainPage"))
            {
                GameManager.isInCareerMode = false;
                GameManager.wasInCareerModeBefore = false;
            }
        }
    } // Update

}
