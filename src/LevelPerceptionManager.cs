using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class LevelPerceptionManager : Manager<LevelPerceptionManager>
{
    /// <summary>
    /// Key to setup on PlayerPrefs the local stored data for this manager
    /// </summary>
    public static string PP_LEVEL_PERCEPTION_ALTERED_USER_KEY = "pp_level_perception_auk";

    /// <summary>
    /// Data structure to hold all the information related with the level perception for each user
    /// </summary>
    [Serializable]
    public class Data
    {
        /// <summary>
        /// The player identifier of the user
        /// </summary>
        public string playerId;

        /// <summary>
        /// The real user level
        /// </summary>
        public int realLevel;

        /// <summary>
        /// The variation applied to the real user level
        /// </summary>
        public int variation;

        /// <summary>
        /// Unix time stamp of the last match with that user
        /// </summary>
        public int utsMatch;

        /// <summary>
        /// Serializes the specified level perceptiondata
        /// </summary>
        /// <param name="data">Level perception data.</param>
        public static string Serialize(LevelPerceptionManager.Data data)
        {
            // <playerId> : <realLevel> , <variation> , <utsMatch>
            StringBuilder sb = new StringBuilder();
            sb.Append(data.playerId);
            sb.Append(":");
            sb.Append(data.realLevel);
            sb.Append(",");
            sb.Append(data.variation);
            sb.Append(",");
            sb.Append(data.utsMatch);
            return sb.ToString();
        }

        /// <summary>
        /// Deserializes the data
        /// </summary>
        /// <returns>The deserialized data</returns>
        /// <param name="serializedData">Serialized data</param>
        public static LevelPerceptionManager.Data Deserialize(string serializedData)
        {
            // "<playerId> : <realLevel> , <variation> , <utsMatch>"
            if (serializedData == null)
                return null;
            // Only the text before the first ':' becomes playerId, so an id containing ':' or ';'
            // does not survive a save and load.
            string[] playerAndData = serializedData.Split(new char[] { ':' });
            if (playerAndData.Length < 2)
                return null;//not enough information
            LevelPerceptionManager.Data _data = new LevelPerceptionManager.Data();
            _data.playerId = playerAndData[0];
            string[] dataValues = playerAndData[1].Split(new char[] { ',' });
            int val;
            // Missing or non-numeric fields stay 0. For example, "abc:5,2" gives realLevel 5,
            // variation 2 and utsMatch 0, and such an entry is dropped on load whenever the
            // current Unix time exceeds maxTimePeriod.
            if (dataValues.Length > 0 && int.TryParse(dataValues[0], out val))
                _data.realLevel = val;
            if (dataValues.Length > 1 && int.TryParse(dataValues[1], out val))
                _data.variation = val;
            if (dataValues.Length > 2 && int.TryParse(dataValues[2], out val))
                _data.utsMatch = val;
            return _data;
        }

        /// <summary>
        /// Determines whether this instance is more recent than the specified other
        /// </summary>
        /// <returns><c>true</c> if this instance is more recent; otherwise, <c>false</c>.</returns>
        /// <param name="other">Other.</param>
        public bool IsMoreRecent(Data other)
        {
            // Equal timestamps count as more recent.
            return utsMatch >= other.utsMatch;
        }
    }

    /// <summary>
    /// Level Range Data Structure that contains the variation for a level difference with a given player
    /// </summary>
    public class LevelSpan
    {
        /// <summary>
        /// The level difference
        /// </summary>
        public int levelDifference;

        /// <summary>
        /// The base variation, this variation will be reduced over time, but will be flat while match score prevails
        /// </summary>
        public int baseVariation;
    }

    /// <summary>
    /// Level range data structre that contains the level spans for a given level of the player
    /// </summary>
    public class LevelRange
    {
        /// <summary>
        /// The player level
        /// </summary>
        public int playerLevel;

        /// <summary>
        /// The level spans
        /// </summary>
        public List<LevelSpan> levelSpans;
    }

    /// <summary>
    /// Configuration data
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// The max data in ram.
        /// </summary>
        public int maxDataInRam;

        /// <summary>
        /// The max data on disk.
        /// </summary>
        public int maxDataOnDisk;

        /// <summary>
        /// The max time period to be stored (in seconds)
        /// </summary>
        public int maxTimePeriod;

        /// <summary>
        /// The recovery period (in seconds)
        /// </summary>
        public int recoveryPeriod;

        /// <summary>
        /// The level ranges (list of level range data structure)
        /// </summary>
        public List<LevelRange> levelRanges;
    }

    /// <summary>
    /// The configuration data
    /// </summary>
    private Configuration config;

    /// <summary>
    /// Dictionary that contains the association between a player and his data 
    /// </summary>
    private Dictionary<string, LevelPerceptionManager.Data> allLevelPerceptionData;

	void Awake()
	{
		base.Awake();
        if (allLevelPerceptionData == null)
            Initialize();
	}

    /// <summary>
    /// Initialize this instance.
    /// </summary>
    private void Initialize()
    {
        allLevelPerceptionData = new Dictionary<string, LevelPerceptionManager.Data>();
        if (config == null)
            LoadConfigFromFile();
        LoadPlayerPref();
    }

    /// <summary>
    /// Loads the configuration from file.
    /// </summary>
    public void LoadConfigFromFile()
    {
        config = ConfigurationManager.Instance.ParseLevelPerceptionConfiguration();
        if (config.levelRanges != null)
        {
            //guarantee that the levelRanges are ordered from the lowest to the highest, it's important for the logic of this manager
            config.levelRanges = config.levelRanges.OrderBy(lr => lr.playerLevel).ToList();
        }
    }

    /// <summary>
    /// Loads the player prefs.
    /// </summary>
    private void LoadPlayerPref()
    {
        string serializedData = PlayerPrefs.GetString(LevelPerceptionManager.PP_LEVEL_PERCEPTION_ALTERED_USER_KEY);
        if (string.IsNullOrEmpty(serializedData))
            return;//no configuration saved
        int currentTimeStamp = (int)(GameUtils.GetCurrentUnixTimestamp() + 1);
        string[] serializedDatas = serializedData.Split(new char[] { ';' });
        for (int i = 0; i < serializedDatas.Length; i++)
        {
            LevelPerceptionManager.Data data = LevelPerceptionManager.Data.Deserialize(serializedDatas[i]);
            // A later record with the same playerId replaces an earlier one.
            if (data != null && currentTimeStamp - data.utsMatch < config.maxTimePeriod)
                allLevelPerceptionData[data.playerId] = data;//only append datas that are not expired
        }
    }

    /// <summary>
    /// Saves the level perception settings on player prefs.
    /// </summary>
    private void SavePlayerPrefs()
    {
        // With no entries nothing is written, so the previously stored string remains. If every
        // entry has expired, an empty string is written.
        if (allLevelPerceptionData == null || allLevelPerceptionData.Count == 0)
            return;
        int currentTimeStamp = (int)(GameUtils.GetCurrentUnixTimestamp() + 1);
        List<LevelPerceptionManager.Data> sortedList = new List<LevelPerceptionManager.Data>();
        foreach (KeyValuePair<string, LevelPerceptionManager.Data> pair in allLevelPerceptionData)
        {
            // This is the same expiry rule as LoadPlayerPref: entries aged maxTimePeriod or more
            // are dropped.
            if (currentTimeStamp - pair.Value.utsMatch >= config.maxTimePeriod)
                continue;//ignore expired data
            //insert on the right position
            bool inserted = false;
            // This keeps sortedList newest first by utsMatch, so the maxDataOnDisk cut below drops
            // the oldest entries. For example, 10, 30, 20 become 30, 20, 10.
            for (int i = sortedList.Count - 1; i >= 0; i--)
            {
                if (sortedList[i].utsMatch > pair.Value.utsMatch)
                {
                    sortedList.Insert(i + 1, pair.Value);
                    inserted = true;
                    break;
                }
            }
            if (!inserted)
                sortedList.Insert(0, pair.Value);
        }
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < sortedList.Count; i++)
        {
            if (i >= config.maxDataOnDisk)
                break;//we reached the limit
            if (i > 0)
                sb.Append(";");//separator
            sb.Append(LevelPerceptionManager.Data.Serialize(sortedList[i]));
        }
        PlayerPrefs.SetString(LevelPerceptionManager.PP_LEVEL_PERCEPTION_ALTERED_USER_KEY, sb.ToString());
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Assures that the level perception for the given user is reseted and the player is rematched ready
    /// </summary>
    /// <param name="playerId">The player identifier of the user</param>
    /// <param name="playerLevel">The real level of the user</param>
    /// <param name="referenceLevel">The level of the user that start the match</param>
    /// <returns>Whether is match was altered or not (we must show the match with wrong level or not)</returns>
    public bool OnMatchWithPlayer(string playerId, int playerLevel, int referenceLevel)
    {
        // A maxDataInRam of 0 turns the alteration off.
        if (this.config == null || this.config.maxDataInRam == 0)
            return false;//no perception manager

        if (Manager<PlayWithFriendsManager>.Get().IsFriend(playerId))
            return false;//do not change level if is a friend
        // An existing entry is kept as is; its variation and utsMatch are not refreshed.
        if (allLevelPerceptionData.ContainsKey(playerId))
            return true;//we match a player wrongly now, but we reseted the user as fast as possible
        LevelPerceptionManager.LevelRange levelRange = GetLevelRangeForLevel(playerLevel);
        if (levelRange == null)
            return false;//no level range found for that level, no alteration needed
        int variation = GetVariation(levelRange, playerLevel - referenceLevel);
        if (variation == 0)
            return false;//no variation for that to divergence on levels, no alteration needed

        LevelPerceptionManager.Data data = new LevelPerceptionManager.Data();
        data.playerId = playerId;
        data.realLevel = playerLevel;
        data.variation = variation;
        data.utsMatch = (int)GameUtils.GetCurrentUnixTimestamp();
        allLevelPerceptionData.Add(playerId, data);
        //guarantee that the dictionary doesn't contain too many entries
        if (allLevelPerceptionData.Count > this.config.maxDataInRam)
        {
            //remove the oldest
            LevelPerceptionManager.Data olderData = null;
            foreach (KeyValuePair<string, LevelPerceptionManager.Data> kvp in allLevelPerceptionData)
            {
                // The comparison is strict, so among equal timestamps the first one found is
                // removed.
                if (olderData == null || olderData.utsMatch > kvp.Value.utsMatch)
                    olderData = kvp.Value;
            }
            if (olderData != null)
                allLevelPerceptionData.Remove(olderData.playerId);
        }
        SavePlayerPrefs();
        return true;
    }

    /// <summary>
    /// Gets the visible player level.
    /// </summary>
    /// <returns>The visible player level.</returns>
	/// <param name="playerId">The player identifier of the user</param>
    /// <param name="currentLevel">Current level of the user</param>
    public int GetVisiblePlayerLevel(string playerId, int currentLevel)
    {
        if (allLevelPerceptionData.ContainsKey(playerId))
        {
            LevelPerceptionManager.Data data = allLevelPerceptionData[playerId];
            int currentTimeStamp = (int)(GameUtils.GetCurrentUnixTimestamp() + 1);
            // The visible level is built from the stored realLevel, not currentLevel. The last
            // argument is the time left until this entry expires.
            int variation = LevelInterpolationLogic(currentLevel, currentTimeStamp, data.realLevel, data.variation, data.utsMatch, data.utsMatch + config.maxTimePeriod - currentTimeStamp);
            int visibleLevel = data.realLevel + variation;
            return visibleLevel;
        }
        return currentLevel;
    }

    /// <summary>
    /// Levels the interpolation logic.
    /// </summary>
    /// <returns>The interpolation logic.</returns>
    /// <param name="currentLevel">Current level.</param>
    /// <param name="currentTime">Current time.</param>
    /// <param name="originalLevel">Original level.</param>
    /// <param name="variation">Variation.</param>
    /// <param name="variationTime">Variation time.</param>
    /// <param name="remainingTimeToExpiration">Remaining time to expiration.</param>
    private int LevelInterpolationLogic(int currentLevel, int currentTime, int originalLevel, int variation, int variationTime, int remainingTimeToExpiration)
    {
        if (currentTime <= variationTime)
            return variation;//initial match
        else if (currentTime - variationTime <= config.recoveryPeriod)
        {
            //recovering from initial match, decrees variation until recovery is over
            float ratio = (float)(currentTime - variationTime) / (float)config.recoveryPeriod;
            // Example: variation 4, recoveryPeriod 100, 25 s elapsed gives ratio 0.25 and a result
            // of 4 - 1 = 3.
            return variation - (int)((float)variation * ratio);
        }
        if (currentLevel > originalLevel)
        {
            //score advantage, reduce disparity due to initial match
            float ratio = (float)(currentTime - (variationTime + config.recoveryPeriod)) / (float)(currentTime + remainingTimeToExpiration - (variationTime + config.recoveryPeriod));
            int scoreVariation = (int)((float)(currentLevel - originalLevel) * ratio);
            // Past recovery this ratio exceeds 1, so recoveryVariation is at most 0 for a positive
            // variation.
            ratio = (float)(currentTime - variationTime) / (float)config.recoveryPeriod;
            int recoveryVariation = variation - (int)((float)variation * ratio);
            int winningVariation = Math.Max(scoreVariation, recoveryVariation);
            // The result never exceeds currentLevel - originalLevel. Example: original 10, current
            // 14, maxTimePeriod 1000, recovery 100 and 550 s elapsed give ratio 0.5, score 2 and
            // visible level 12.
            if (winningVariation + originalLevel <= currentLevel)
                return winningVariation;//user is winning more than our variation suggests, be fair
            else return currentLevel - originalLevel;
        }
        return 0;
    }

    /// <summary>
    /// Gets the level range for the specific level.
    /// </summary>
    /// <returns>The level range for the specific level.</returns>
    /// <param name="level">Level.</param>
    private LevelPerceptionManager.LevelRange GetLevelRangeForLevel(int level)
    {
        if (config == null || config.levelRanges == null)
            return null;
        LevelPerceptionManager.LevelRange levelRange = null;
        for (int i = 0; i < config.levelRanges.Count; i++)
        {
            // Ranges are ascending, so this yields the last range with playerLevel <= level. For
            // example, ranges 1, 10, 20 with level 15 give range 10. A level below the first range
            // gives null.
            if (config.levelRanges[i].playerLevel <= level)
                levelRange = config.levelRanges[i];
            else break;
        }
        return levelRange;
    }

    /// <summary>
    /// Gets the variation.
    /// </summary>
    /// <returns>The variation.</returns>
    /// <param name="levelRange">Level range.</param>
    /// <param name="levelDifference">Level difference.</param>
    private int GetVariation(LevelPerceptionManager.LevelRange levelRange, int levelDifference)
    {
        // Only a positive difference, meaning the player is above the reference level, can get a
        // variation.
        if (levelDifference <= 0 || levelRange.levelSpans == null)
            return 0;
		int variation = 0;
		// Spans are not sorted on load and the loop stops at the first larger levelDifference, so
		// the configuration must list them in ascending order.
		for (int i = 0; i < levelRange.levelSpans.Count; i++)
		{
			// This takes the baseVariation of the last span whose levelDifference <=
			// levelDifference. A difference below the first span gives 0.
			if (levelRange.levelSpans[i].levelDifference <= levelDifference)
				variation = levelRange.levelSpans[i].baseVariation;
			else 
				break;
		}
		return variation;
	}
}
