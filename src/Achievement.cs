/*
 * Tracks one multi-level achievement for the user in PlayerData. Progress (LocalStep) and the
 * highest completed and collected level indices are kept in PlayerPrefs, while another user's
 * indices live in plain fields. Game events enter through Compute, which runs the ActionData
 * command script: top-level calls run in order, nested calls are resolved innermost first through
 * ComputeSingleAction, and arithmetic is evaluated with XPath. Changing LocalStep pushes state to
 * the social platform and sends level-up requests to AchievementsManager, whose answers advance
 * the stored indices and grant currency. The nested ComputationDefinition parses a '[conditions]
 * variable' string into an And/Or tree and evaluates it against a data dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Text;
using System.IO;
using System.Xml.XPath;
using GameDTO;
using LorreLio;


/// <summary>
/// One instance serves whichever user PlayerData currently holds. LevelIds, LevelObjectives,
/// AchiRewards and AndroidID are all read with the same level index, so they are expected to have
/// matching lengths.
/// </summary>
public class Achievement
{
    /// <summary>
    /// Part of every PlayerPrefs key built by the Local* properties, so two achievements with the
    /// same ID would share stored progress.
    /// </summary>
    public int ID;
    public bool hidden;

    /// <summary>
    /// When set, levels whose objective is above 1 report a percentage to the platform instead of a
    /// plain unlock (see SynchGooglePlayAchi).
    /// </summary>
    public bool progressBar;

    public string TagTitle;
    public string TagDesc;
    public Type ActionType;
    /// <summary>
    /// Command script run by Compute; ManageEventActionGroups and ComputeSingleAction define what
    /// it may contain.
    /// </summary>
    public string ActionData;
    /// <summary>
    /// Social-platform achievement ids, one per level index; an empty entry means that level is
    /// never sent to the platform. Its length also sizes receivedCompletedAck.
    /// </summary>
    public string[] AndroidID;

    /// <summary>
    /// Server-side level ids in level order; a level's position here is the index stored in
    /// LocalCompleted and LocalCollected, and the response handlers map ids back to that position
    /// with Array.IndexOf.
    /// </summary>
    public int[]      LevelIds;
    /// <summary>
    /// LocalStep threshold for each level, indexed like LevelIds; CheckCompletionUpdate treats
    /// level i as reached once LocalStep &gt;= LevelObjectives[i].
    /// </summary>
    public int[]      LevelObjectives;
    /// <summary>
    /// Reward per level index, read when a level is completed (analytics) and when it is collected
    /// (currency grant).
    /// </summary>
    public AchiReward[] AchiRewards;
    public int UISortingOrder;

    public int minClientVersion;
    public int maxClientVersion;

    /// <summary>
    /// Per level index, set once the platform confirms a full unlock or a 100% report, after which
    /// SendProgress and Unlock stop sending. Held only in memory, so a new instance starts with
    /// every slot false.
    /// </summary>
    private bool[] receivedCompletedAck;

    private ComputationDefinition computation;

    /// <summary>
    /// Matches a word followed by a balanced parenthesised span (balancing group o must be empty at
    /// the end), so 'CHECK(a(b)) UPDATE(1)' yields the two whole top-level calls 'CHECK(a(b))' and
    /// 'UPDATE(1)'.
    /// </summary>
    private Regex firstLevelRegex = new Regex(@"(\w+)\((?>[^()]|(?<o>)\(|(?<-o>)\))*\)(?(o)(?!))", RegexOptions.Compiled);
    /// <summary>
    /// Matches an optional word and a parenthesised body with no parentheses except ones preceded
    /// by a space, so nested calls are found innermost first: in 'CHECK(lVAR(iGoals)&gt;=3)' only
    /// 'lVAR(iGoals)' matches on the first pass.
    /// </summary>
    private Regex lastLevelRegex = new Regex(@"(\w+)?\(([^()]+| (?<Level>\()| (?<-Level>\)))*(?(Level)(?!))\)", RegexOptions.Compiled);

    /// <summary>
    /// Command names recognised in ActionData; they are compared case-sensitively with the text
    /// before '(' through ToString and Enum.IsDefined.
    /// </summary>
    private enum CommandType
    {
        CHECK,
        UPDATE,
        SET,
        VALUE,
        gPREF,
        sPREF,
        lVAR,
        rVAR
    }

    /// <summary>
    /// Stores the definition as given; receivedCompletedAck gets one slot per AndroidID entry, so
    /// strAndoidID must not be null.
    /// </summary>
    public Achievement(int id, string[] strAndoidID, bool hidden, Type eActionType, string actionData, bool progressBar, string strTag, string strTagDesc, int[] levelIds, int[] levelObjectives, AchiReward[] achiRewards, int iSortingOrder, int minClientVersion, int maxClientVersion)
    {
        ID = id;
        AndroidID = strAndoidID;
        this.hidden = hidden;
        this.progressBar = progressBar;
        TagTitle = strTag;
        TagDesc = strTagDesc;
        ActionType = eActionType;
        ActionData = actionData;
        LevelIds = levelIds;
        LevelObjectives = levelObjectives;
        AchiRewards = achiRewards;
        UISortingOrder = iSortingOrder;
        this.minClientVersion = minClientVersion;
        this.maxClientVersion = maxClientVersion;

        receivedCompletedAck = new bool[AndroidID.Length];
        for (int i = 0; i < receivedCompletedAck.Length; i++) {
            receivedCompletedAck[i] = false;
        }
    }

    /// <summary>
    /// Runs each top-level call in order and stops at the first failure: a CHECK whose result
    /// CheckPositiveValue rejects, any other known command that resolves to null, or a name not in
    /// CommandType. For 'CHECK(lVAR(bWin)) UPDATE(1)', UPDATE runs only when bWin is true, because
    /// the bool becomes "1" or "0".
    /// </summary>
    private void ManageEventActionGroups(String actionsJson, Dictionary<String, object> data)
    {
        MatchCollection matches = firstLevelRegex.Matches(actionsJson);
        for (int i = 0; i < matches.Count; i++)
        {
            String actionGroup = matches[i].Value;
            // The text before the first '(' is the command name, with surrounding whitespace
            // dropped.
            string actionType = actionGroup.Split(new char[] { '(' })[0].Trim();
            if (actionType == CommandType.CHECK.ToString())
            {
                // it's a check function: stop processing the remaining groups unless it evaluates to a positive value.
                String strEval = ComputeActionGroup(actionGroup, data);
                if (!CheckPositiveValue(strEval))
                {
                    return;
                }
            }
            else if (Enum.IsDefined(typeof(CommandType), actionType))
            {
                String strEval = ComputeActionGroup(actionGroup, data);
                if (strEval == null)
                {
                    return;
                }
                else
                {
                    continue;
                }
            }
            else
            {
                return;
            }
        }
    }

    /// <summary>
    /// Resolves nested calls bottom-up: each pass replaces every innermost match with its
    /// ComputeSingleAction result and rescans, until no call is left or 10 passes have run, and the
    /// leftover text is then evaluated as arithmetic. Trace with iGoals=5:
    /// 'CHECK(lVAR(iGoals)&gt;=3)' becomes 'CHECK(5&gt;=3)', then '1', and "1" is returned. Any
    /// single call returning null aborts the whole group with null.
    /// </summary>
    private string ComputeActionGroup(string actionGroup, Dictionary<string, object> data)
    {
        MatchCollection matches = lastLevelRegex.Matches(actionGroup);

        int circuitbreaker = 0;
        while (matches.Count > 0 && circuitbreaker < 10)
        {
            circuitbreaker++;
            int matchesToIterate = matches.Count;
            for (int j = 0; j < matchesToIterate; j++)
            {
                String action = matches[j].Value;
                string actionType = action.Split(new char[] { '(' })[0].Trim();
                // Body between the command's '(' and the final ')': for 'lVAR(iGoals)' the type
                // has 4 characters, so 12-6=6 characters are taken from index 5, giving 'iGoals'.
                // A bare '(3+4)' has an empty type and yields '3+4'.
                string actionFunction = action.Substring(actionType.Length + 1, action.Length - (actionType.Length + 2));
                String strEval = ComputeSingleAction(actionType, actionFunction, data);
                if (strEval == null)
                {
                    return null;
                }
                // Replace substitutes every occurrence of this call's text, so identical calls
                // elsewhere in the group are resolved at the same time.
                actionGroup = actionGroup.Replace(action, strEval);
            }
            if (matchesToIterate > 0)
            {
                matches = lastLevelRegex.Matches(actionGroup);
            }
        }
        // Text left after the passes goes through Evaluate; a non-numeric leftover yields the NaN
        // text rather than null.
        return Evaluate(actionGroup).ToString();

    }

    /// <summary>
    /// Runs one call, given its name and body, and returns its result as text, or null when the
    /// call cannot be resolved; a null travels back up and stops the script.
    /// </summary>
    private string ComputeSingleAction(string actionType, string action, Dictionary<string, object> data)
    {
        // Spaces, line breaks, underscores and square brackets are stripped from both ends of the
        // body before it is interpreted.
        action = action.Trim(new char[] { ' ', '\n', '\t', '\r', '_', '[', ']' });
        if (actionType == CommandType.CHECK.ToString())
        {
            //return T or F
            string[] @params = action.Split(new char[] { ',' });
            // With one argument CHECK just evaluates it; XPath's number() turns a comparison into
            // 1 or 0, so '5>=3' gives "1".
            if (@params.Length == 1) // autoresolve action
            {
                return Evaluate(action).ToString();
            }
            else if (@params.Length == 3)
            {
                if (int.Parse(Evaluate(@params[0]).ToString()) == 1)
                {
                    return @params[1];
                }
                else
                {
                    return @params[2];
                }
            }
            else
            {
                return null;
            }
        }
        else if (actionType == CommandType.lVAR.ToString())
        {
            // Looks the body up as a key in the data passed to Compute. A missing key yields null,
            // bools map to "1" or "0" so they can take part in arithmetic, and other values use
            // ToString.
            if (!data.ContainsKey(action))
            {
                return null;
            }
            if (data[action] is bool)
            {
                return ((bool)data[action]) ? "1" : "0";
            }
            return data[action].ToString();
        }
        else if (actionType == CommandType.gPREF.ToString())
        {
            // Reads a stored string preference by key; an absent key gives null.
            if (PlayerPrefs.HasKey(action))
            {
                return PlayerPrefs.GetString(action);
            }
            return null;
        }
        else if (actionType == CommandType.sPREF.ToString())
        {
            //get key
            //SavePreference and return it
            string[] @params = action.Split(new char[] { ',' });
            // The body must be 'key,expression'. The expression is evaluated, its text is stored
            // and saved under the key, and that text is returned. Any other comma count gives
            // null.
            if (@params.Length != 2)
            {
                return null;
            }
            string strValue = Evaluate(@params[1]).ToString();
            PlayerPrefs.SetString(@params[0], strValue);
            PlayerPrefs.Save();
            return strValue;
        }
        else if (actionType == CommandType.UPDATE.ToString())
        {
            // Evaluates the body and adds it to LocalStep through Update, which also syncs the
            // platform and requests level-ups. A non-integer result such as 2.5 or NaN gives null.
            int iValue = 0;
            if (int.TryParse(Evaluate(action).ToString(), out iValue))
            {
                Update(iValue);
                return iValue.ToString();
            }
            return null;
        }
        else if (actionType == CommandType.SET.ToString())
        {
            // Like UPDATE but replaces LocalStep through Set; a non-integer result falls through
            // to the final null.
            int iValue = 0;
            if (int.TryParse(Evaluate(action).ToString(), out iValue))
            {
                Set(iValue);
                return iValue.ToString();
            }
        }
        else if (actionType == CommandType.VALUE.ToString())
        {
            // Ignores its body and returns the current stored LocalStep.
            return LocalStep.ToString();
        }
        else
        {
            // A bare '(...)' group is evaluated as arithmetic, and NaN is turned into null so a
            // non-numeric group aborts the script.
            if (string.IsNullOrEmpty(actionType.Trim()))
            {
                //it's a simple grouping of actions inside the parenthesis. 
                string evaluatedValue = Evaluate(action).ToString();
                return (!evaluatedValue.Equals(Double.NaN.ToString())) ? evaluatedValue : null;
            }
        }
        // Unknown command names, and a SET whose value is not an integer, end here.
        return null;
    }

    /// <summary>
    /// Evaluates arithmetic through XPath: +, - and * are spaced out, which stops XPath from
    /// reading 'a-b' as one name, / becomes div, % becomes mod, and the whole is wrapped in
    /// number(). '7%3' becomes 'number(7 mod 3)' = 1, and '10/4' gives 2.5. It runs against an
    /// empty '&lt;r/&gt;' document, so a bare word is an empty node-set and yields NaN.
    /// </summary>
    public double Evaluate(string expression)
    {
        var xsltExpression =
            string.Format("number({0})",
                new Regex(@"([\+\-\*])")
                    .Replace(expression, " ${1} ")
                    .Replace("/", " div ")
                    .Replace("%", " mod "));

        var result = new XPathDocument(new StringReader("<r/>"))
                        .CreateNavigator()
                        .Evaluate(xsltExpression);

        // number() always produces an XPath number, which arrives as a boxed double.
        return (double)result;
    }

    /// <summary>
    /// True only for text that parses as an int other than 0 and -1: "1" and "5" pass, while null,
    /// "0", "-1", "2.5" and "NaN" fail, and a CHECK result of -2 still counts as positive.
    /// </summary>
    public bool CheckPositiveValue(string actionResult)
    {
        if (actionResult != null)
        {
            int result = 0;
            if (int.TryParse(actionResult, out result))
            {
                if (result == 0 || result == -1)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }

        return true;
    }
    public event EventHandler<OnRewardCollectedEventArgs> OnRewardCollected;

    #region Local Getters/Setters

    /// <summary>
    /// Progress counter for the current user, stored under '&lt;user id&gt;_&lt;ID&gt;LStp' with
    /// default 0; each set is saved at once. Reading or writing needs PlayerData.Instance.userData.
    /// </summary>
    public int LocalStep
    {
        get
        {
            return PlayerPrefs.GetInt(PlayerData.Instance.userData.id + "_" + ID + "LStp", 0);
        }
        set
        {
            PlayerPrefs.SetInt(PlayerData.Instance.userData.id + "_" + ID + "LStp", value);
            PlayerPrefs.Save();
        }
    }
    /// <summary>
    /// Index into LevelIds of the highest level confirmed completed, or -1 when none; stored under
    /// '&lt;user id&gt;_&lt;ID&gt;LCmpl'.
    /// </summary>
    public int LocalCompleted
    {
        get
        {
            return PlayerPrefs.GetInt(PlayerData.Instance.userData.id + "_" + ID + "LCmpl", -1);
        }
        set
        {
            PlayerPrefs.SetInt(PlayerData.Instance.userData.id + "_" + ID + "LCmpl", value);
            PlayerPrefs.Save();
        }
    }
    /// <summary>
    /// Index of the highest level whose reward was collected, or -1 when none;
    /// RewardCollectedResponse only raises it up to LocalCompleted.
    /// </summary>
    public int LocalCollected
    {
        get
        {
            return PlayerPrefs.GetInt(PlayerData.Instance.userData.id + "_" + ID + "LClt", -1);
        }
        set
        {
            PlayerPrefs.SetInt(PlayerData.Instance.userData.id + "_" + ID + "LClt", value);
            PlayerPrefs.Save();
        }
    }
    /// <summary>
    /// Another user's level indices, filled only by SynchCompletionState with otherUser set; they
    /// are not persisted and start at 0 rather than -1.
    /// </summary>
    public int OtherUserCompleted;
    public int OtherUserCollected;

    /// <summary>
    /// Sets the completed achievements amount of levels.
    /// </summary>
    /// <param name="serverLevelId">The last id of achievements completed. between [-1; totalAchievementsLevelAmount -1]</param>
    /// <param name="stillToBeCollected">If set to <c>true</c> the reward is not collected.</param>
    public void SynchCompletionState(int serverLevelId, bool stillToBeCollected, bool otherUser = false)
    {
        for (int i = 0; i < LevelIds.Length; i++)
        {
            if (LevelIds[i] == serverLevelId)
            {
                if (!otherUser)
                {
                    if (LocalCompleted < i)
                    {
                        LocalCompleted = i;
                        if (LocalStep < LevelObjectives[i])
                        {
                            LocalStep = LevelObjectives[i];
                        }
                    }
                    if (LocalCollected < i && !stillToBeCollected)
                    {
                        LocalCollected = i;
                    }
                }
                else
                {
                    if (OtherUserCompleted < i)
                    {
                        OtherUserCompleted = i;
                    }
                    if (OtherUserCollected < i && !stillToBeCollected)
                    {
                        OtherUserCollected = i;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Replaces LocalStep, floored at the objective of the level already completed, then syncs the
    /// platform and requests any newly reached levels. The order matters because ManageLevelUP
    /// reads the value just stored.
    /// </summary>
    public void Set(int stepValue)
    {
        LocalStep = ValidateLocalStep(stepValue);
        SynchGooglePlayAchi();
        ManageLevelUP();
    }

    /// <summary>
    /// Adds to LocalStep without the ValidateLocalStep floor, so a negative amount lowers it, then
    /// does the same platform sync and level-up request as Set.
    /// </summary>
    public void Update(int iLocalStepAmount, bool bIsRefreshCompleted = false)
    {
        LocalStep += iLocalStepAmount;
        SynchGooglePlayAchi();
        ManageLevelUP();
    }

    /// <summary>
    /// For every level that has a platform id, a progress-bar achievement with an objective above 1
    /// reports a percentage; other levels are unlocked once LocalCompleted has reached them.
    /// LevelObjectives is read with the AndroidID index, so it needs at least as many entries.
    /// </summary>
    public void SynchGooglePlayAchi()
    {
        for (int j = 0; j < AndroidID.Length; j++)
        {
            if (string.IsNullOrEmpty(AndroidID[j])) { continue; }

            bool isWithProgress = progressBar && LevelObjectives[j] > 1;
            if (isWithProgress)
            {
                //if is with progress / every star is a value
                SendProgress(j);
            }
            else
            {
                //if is SingleStep / star = completion
                if (LocalCompleted >= j)
                {
                    Unlock(j);
                }
            }
        }
    }

    /// <summary>
    /// Sends one level-up request per newly reached index from CheckCompletionUpdate.
    /// LocalCompleted is not changed here, only in LevelUpResponse once the server answers.
    /// </summary>
    private void ManageLevelUP()
    {
        List<int> achis = CheckCompletionUpdate();
        if (achis != null)
        {
            for (int i = 0; i < achis.Count; i++)
            {
                if (LevelIds.Length > achis[i])
                {
                    AchievementsManager.Instance.SendAchievementLevelUpRequest(this, LevelIds[achis[i]]);
                }
            }
        }
    }

    /// <summary>
    /// Requests only the next uncollected level (LocalCollected + 1), even when several completed
    /// levels are waiting; LocalCollected moves later, in RewardCollectedResponse.
    /// </summary>
    public void ManageCollect()
    {
        if (LocalCompleted > LocalCollected)
        {
            if (LevelIds.Length > LocalCollected + 1)
            {
                AchievementsManager.Instance.SendAchievementLevelRewardCollectRequest(this, LevelIds[LocalCollected + 1]);
            }
            return;
        }
    }

    /// <summary>
    /// Lists consecutive level indices after LocalCompleted whose objective LocalStep meets,
    /// stopping at the first unmet one. Objectives {10,50,100}, LocalCompleted -1 and LocalStep 60
    /// give [0,1]. It returns null with no objectives and an empty list when nothing new is
    /// reached.
    /// </summary>
    private List<int> CheckCompletionUpdate()
    {
        if (LevelObjectives == null || LevelObjectives.Length <= 0) { return null; }
        List<int> list = new List<int>();
        for (int i = LocalCompleted + 1; i < LevelObjectives.Length; i++)
        {
            if (LocalStep >= LevelObjectives[i])
            {
                list.Add(i);
            }
            else
            {
                break;
            }
        }
        return list;
    }

    /// <summary>
    /// On a successful answer, advances LocalCompleted one index at a time up to the answered
    /// level, so each skipped level also gets its unlock notification and analytics event. A
    /// failure or unknown id changes nothing, while an already completed level skips the loop but
    /// still syncs the platform.
    /// </summary>
    public void LevelUpResponse(int levelId, bool success)
    {
        if (!success) { return; }

        int levelIndex = Array.IndexOf(LevelIds, levelId);

        if (levelIndex < 0) { return; }

        if (levelIndex > LocalCompleted)
        {
            for (int i = LocalCompleted + 1; i <= levelIndex; i++)
            {
                LocalCompleted = i;
                AchievementsManager.Instance.NotifyAchievementLevelUnlocked(this, i);

                if (SoccerAnalyticsEvents.Instance != null)
                    SoccerAnalyticsEvents.Instance.OnAchievementCompleted(TagTitle, AchiRewards[i].amount, AchiRewards[i].isHardCurrency);

            }
        }

        SynchGooglePlayAchi();
    }

    /// <summary>
    /// Moves LocalCollected forward one level at a time up to the answered level, but only across
    /// levels already completed: with collected 0, completed 2 and the id of level 2, levels 1 and
    /// 2 are each collected. Currency is granted only when success is true. LocalCollected, the
    /// manager notification and OnRewardCollected still proceed when it is false.
    /// </summary>
    public void RewardCollectedResponse(int levelId, bool success)
    {
        int levelIndex = Array.IndexOf(LevelIds, levelId);
        if (levelIndex < 0) { return; }

        if (levelIndex > LocalCollected && levelIndex <= LocalCompleted)
        {
            for (int i = LocalCollected + 1; i <= levelIndex; i++)
            {
                LocalCollected = i;
                if (AchiRewards != null && AchiRewards[i] != null && success)
                {
                    if (AchiRewards[i].isHardCurrency)
                        PlayerData.Instance.AddHardCurrency(AchiRewards[i].amount);
                    else
                        PlayerData.Instance.AddSoftCurrency(AchiRewards[i].amount);

                    if (SoccerAnalyticsEvents.Instance != null)
                        SoccerAnalyticsEvents.Instance.OnAchievementCollected(TagTitle, AchiRewards[i].amount, AchiRewards[i].isHardCurrency);
                }
                AchievementsManager.Instance.NotifyAchievementRewardCollected(this, i);
                if (AchiRewards != null && AchiRewards[i] != null)
                {// inform all the UIs subscribed to this achievement
                    if (OnRewardCollected != null)
                        OnRewardCollected(this, new OnRewardCollectedEventArgs(AchiRewards[i]));
                }
            }
        }
    }

    /// <summary>
    /// Override exceding points
    /// </summary>
    /// <param name="localStep"></param>
    /// <returns></returns>
    public int ValidateLocalStep(int localStep)
    {
        if (LevelObjectives == null || LevelObjectives.Length <= 0 || LocalCompleted < 0) { return localStep; }

        if (LevelObjectives[LocalCompleted] > localStep)
        {
            localStep = LevelObjectives[LocalCompleted];
        }

        return localStep;
    }

    /// <summary>
    /// A.k.a locally unlocked / completed (not collected)
    /// </summary>
    public bool IsCompleted
    {
        get
        {
            // True once the last level index is completed; with an empty LevelIds the default -1
            // already satisfies it.
            return LocalCompleted >= LevelIds.Length - 1;
        }
    }

    #endregion
    #region UI get/setter

    /// <summary>
    /// When To display as collected in UI
    /// </summary>
    /// <param name="otherUserData"></param>
    /// <returns></returns>
    public bool GetIsCompletedUI(bool otherUserData = false)
    {
        // Done in the UI means every level's reward has been collected, not only completed.
        if (!otherUserData)
            return LocalCollected >= LevelIds.Length - 1;
        else
            return OtherUserCollected >= LevelIds.Length - 1;
    }

    public int GetLevel()
    {
        return LocalCompleted;
    }

    public int GetLevelUI(bool otherUserData = false)
    {
        if (!otherUserData)
            return LocalCollected;
        else
            return OtherUserCollected;
    }

    public int GetMaxLevel()
    {
        // Level count; null and empty LevelIds both give 0.
        if (LevelIds == null || LevelIds.Length == 0) { return 0; }
        return LevelIds.Length;
    }

    /// <summary>
    /// Value shown on the progress bar: the raw LocalStep before anything is collected, capped at
    /// the final objective, otherwise at least the objective of the last collected level.
    /// Objectives {10,50,100} with collected 1: step 30 shows 50, step 120 shows 100.
    /// </summary>
    public int GetLocalStepUI()
    {
        if (LevelObjectives == null || LevelObjectives.Length == 0) { return 0; }

        if (LocalCollected < 0)
            return LocalStep;

        int maxObjective = GetMaxObjectiveForThisLevel();

        bool isMaxLevel = LocalStep >= maxObjective;

        if (isMaxLevel)
            return GetMaxObjectiveForThisLevel();

        return Math.Max(LocalStep, LevelObjectives[LocalCollected]);
    }

    /// <summary>
    /// When to display as Completed in UI for My Profile achievements (number of stars)
    /// </summary>
    /// <param name="otherUserData"></param>
    /// <returns></returns>
    public int GetLocalCompletedUI(bool otherUserData = false)
    {
        if (!otherUserData)
            return LocalCompleted;
        else
            return OtherUserCompleted;
    }

    /// <summary>
    /// When to display as Completed in UI for Both My Profile and Other user profile achievements (number of stars)
    /// </summary>
    /// <param name="otherUserData"></param>
    /// <returns></returns>
    public int GetLocalCollectedUI(bool otherUserData = false)
    {
        if (!otherUserData)
            return LocalCollected;
        else
            return OtherUserCollected;
    }

    /// <summary>
    /// Objective of the next level to complete, or 0 once the last level is completed or there are
    /// no objectives.
    /// </summary>
    public int GetObjectiveForThisLevel()
    {
        if (LevelObjectives == null || LevelObjectives.Length == 0 || LocalCompleted >= LevelObjectives.Length - 1) { return 0; }
        return LevelObjectives[LocalCompleted + 1];
    }
    /// <summary>
    /// Objective of the final level, or 0 with no objectives.
    /// </summary>
    public int GetMaxObjectiveForThisLevel()
    {
        if (LevelObjectives == null || LevelObjectives.Length == 0) { return 0; }
        return LevelObjectives[LevelObjectives.Length - 1];
    }

    /// <summary>
    /// When to display as [from]
    /// </summary>
    /// <param name="otherUserData"></param>
    /// <returns></returns>
    public int GetObjectiveForThisLevelUI(bool otherUserData = false)
    {
        if (LevelObjectives == null || LevelObjectives.Length == 0) { return 0; }
        if (!otherUserData)
            return LevelObjectives[Math.Min(LocalCollected + 1, LevelObjectives.Length - 1)];
        else
            return LevelObjectives[Math.Min(OtherUserCollected + 1, LevelObjectives.Length - 1)];
    }

    /// <summary>
    /// Objective of the last completed level, the same floor ValidateLocalStep applies; 0 before
    /// any completion.
    /// </summary>
    public int GetBaseValueForThisLevel()
    {
        if (LevelObjectives == null || LevelObjectives.Length == 0 || LocalCompleted < 0) { return 0; }
        return LevelObjectives[LocalCompleted];
    }

    /// <summary>
    /// When to start the progress bar in UI
    /// </summary>
    /// <param name="otherUserData"></param>
    /// <returns></returns>
    public int GetBaseValueForThisLevelUI(bool otherUserData = false)
    {
        if ((LevelObjectives == null || LevelObjectives.Length == 0) ||
            (!otherUserData && LocalCollected < 0 || OtherUserCollected < 0)
            )
        { return 0; }

        if (!otherUserData)
            return LevelObjectives[LocalCollected];
        else
            return LevelObjectives[OtherUserCollected];
    }

    /// <summary>
    /// True for multi-level achievements, regardless of the progressBar flag.
    /// </summary>
    public bool GetIsWithProgress()
    {
        return LevelIds != null && LevelIds.Length > 1;
    }

    /// <summary>
    /// A reward is waiting whenever completion is ahead of collection.
    /// </summary>
    public bool GetIsCollectable(bool otherUserData = false)
    {
        if (!otherUserData)
            return LocalCompleted > LocalCollected;
        else
            return OtherUserCompleted > OtherUserCollected;
    }

    /// <summary>
    /// We always ask for current collected Level index + 1....
    /// </summary>
    /// <param name="otherUserData"></param>
    /// <returns></returns>
    public bool GetThisLevelRewardIsHardCurrencyUI(bool otherUserData = false)
    {
        if (AchiRewards == null || AchiRewards.Length == 0) { return false; }

        if (!otherUserData)
            return AchiRewards[Math.Min(LocalCollected + 1, AchiRewards.Length - 1)].isHardCurrency;
        else
            return AchiRewards[Math.Min(OtherUserCollected + 1, AchiRewards.Length - 1)].isHardCurrency;
    }

    /// <summary>
    /// We always ask for current collected Level index + 1....
    /// </summary>
    /// <param name="otherUserData"></param>
    /// <returns></returns>
    public int GetThisLevelRewardAmountUI(bool otherUserData = false)
    {
        if (AchiRewards == null || AchiRewards.Length == 0) { return 0; }

        if (!otherUserData)
            return AchiRewards[Math.Min(LocalCollected + 1, AchiRewards.Length - 1)].amount;
        else
            return AchiRewards[Math.Min(OtherUserCollected + 1, AchiRewards.Length - 1)].amount;
    }
    #endregion

    /// <summary>
    /// Entry point for game events: runs ActionData against the event's data, and the script alone
    /// decides whether LocalStep changes.
    /// </summary>
    public void Compute(Dictionary<string, object> data)
    {
        ManageEventActionGroups(ActionData, data);
    }

    #region SocialPlatformsManagers API calls
    /// <summary>
    /// Reports LocalStep as a percentage of this level's objective, clamped to 0–100: step 30
    /// against 120 sends 25. Nothing is sent without a platform id, after a confirmed completion,
    /// or at 0%. The completion flag is set only when the platform confirms a 100% report.
    /// </summary>
    public void SendProgress(int levelIndex)
    {
        if (string.IsNullOrEmpty(AndroidID[levelIndex])) { return; }

        if (levelIndex < receivedCompletedAck.Length && receivedCompletedAck[levelIndex]) { return; }

        float progress = (float)LocalStep / (float)LevelObjectives[levelIndex] * 100;
        progress = Mathf.Clamp(progress, 0, 100);
        if (progress <= 0) { return; }

        if (SoccerSocialPlatformManager.Instance != null)
        {
            SoccerSocialPlatformManager.Instance.ProgressAchievement(AndroidID[levelIndex], progress, (success) =>
            {
                if (success && progress >= 100)
                {
                    OnCompletedAckReceived(levelIndex);
                }
            });
        }
    }

    /// <summary>
    /// Show the achi without any progress amount
    /// </summary>
    /// <param name="levelIndex"></param>
    public void Unlock(int levelIndex)
    {
        if (string.IsNullOrEmpty(AndroidID[levelIndex])) { return; }

        if (levelIndex < receivedCompletedAck.Length && receivedCompletedAck[levelIndex]) { return; }

        if (SoccerSocialPlatformManager.Instance != null)
        {
            SoccerSocialPlatformManager.Instance.UnlockAchievement(AndroidID[levelIndex], (success) =>
            {
                if (success)
                {
                    OnCompletedAckReceived(levelIndex);
                }
            });
        }
    }

    /// <summary>
    /// Records a confirmed level so later sends are skipped; indices past the array are ignored.
    /// </summary>
    private void OnCompletedAckReceived(int levelIndex)
    {
        if (levelIndex < receivedCompletedAck.Length)
        {
            receivedCompletedAck[levelIndex] = true;
        }
    }
    #endregion

    #region Private Datatypes

    /// <summary>
    /// One comparison: leftVariable and rightVariable are data keys or literals and condition is
    /// the operator. Text without an operator keeps only leftVariable and acts as a bool test.
    /// </summary>
    public class ComputationCondition
    {
        public string leftVariable;
        public string rightVariable;
        public CondType condition;

        public enum CondType
        {
            Equal,
            LessThan,
            LessThanOrEqual,
            GraterThen,
            GraterThenOrEqual,
            NotEqual
        }
    }

    /// <summary>
    /// Tree node: a Single leaf holds one condition, while And and Or nodes combine their
    /// subGroups.
    /// </summary>
    public class ComputationConditionGroup
    {
        public Relation relation;

        //only if relation is SINGLE
        public ComputationCondition singleCondition;

        //only if relation is OR/AND
        public List<ComputationConditionGroup> subGroups;

        public enum Relation
        {
            Single,
            And,
            Or
        }
    }

    /// <summary>
    /// Parses a '[conditions] variable' config into a condition tree and evaluates it against a
    /// data dictionary, returning the variable's value when the tree holds and 0 otherwise.
    /// </summary>
    public class ComputationDefinition
    {
        public bool configured;
        public ComputationConditionGroup conditionGroup;
        public string variable;

        /// <summary>
        /// Each run of characters other than &amp; and | is one condition, so 'iA&gt;1 &amp;&amp;
        /// iB&lt;2' splits into 'iA&gt;1 ' and ' iB&lt;2'.
        /// </summary>
        private Regex splitConditionsRgx = new Regex(@"([^&|])+");
        private Regex findAndRelationRegex = new Regex(@"(&&)");
        private Regex findOrRelationRegex = new Regex(@"(\|\|)");

        /// <summary>
        /// Unconfigured instance; Compute returns 0 until Configure succeeds.
        /// </summary>
        public ComputationDefinition()
        {
            configured = false;
        }

        public ComputationDefinition(string config)
        {
            Configure(config);
        }

        /// <summary>
        /// Runs the computation and if the conditions are met returns the appropiate variable (eg. number of coins), otherwise returns 0.
        /// </summary>
        public int Compute(Dictionary<string, object> data)
        {
            if (!configured)
            {
                return 0;
            }

            // Without bracketed conditions conditionGroup is normally null, which
            // VerifyConditionGroup counts as met, so the variable is returned.
            if (VerifyConditionGroup(conditionGroup, data))
            {
                return ComputeVariable(variable, data);
            }

            return 0;
        }

        /// <summary>
        /// Verifies a group of grouped conditions to determine if the condition was met.
        /// </summary>
        private bool VerifyConditionGroup(ComputationConditionGroup conditionGroup, Dictionary<string, object> data)
        {
            if (conditionGroup == null)
            {
                return true;
            }

            if (conditionGroup.relation == ComputationConditionGroup.Relation.Single)
            {
                return VerifyCondition(conditionGroup.singleCondition, data);
            }

            else if (conditionGroup.relation == ComputationConditionGroup.Relation.And)
            {
                for (int i = 0; i < conditionGroup.subGroups.Count; i++)
                {
                    if (!VerifyConditionGroup(conditionGroup.subGroups[i], data))
                    {
                        return false;
                    }
                }
                return true;
            }
            else // ComputationConditionGroup.Relation.Or
            {
                for (int i = 0; i < conditionGroup.subGroups.Count; i++)
                {
                    if (VerifyConditionGroup(conditionGroup.subGroups[i], data))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Verifies an individual condition to determine if the condition was met.
        /// </summary>
        private bool VerifyCondition(ComputationCondition condition, Dictionary<string, object> data)
        {
            if (condition == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(condition.leftVariable))
            {
                return false;
            }

            if (condition.leftVariable[0] == 'i' && data.ContainsKey(condition.leftVariable))
            {
                object leftObject = data[condition.leftVariable];
                if (!(leftObject is int))
                {
                    return false;
                }

                int left = (int)leftObject;

                if (string.IsNullOrEmpty(condition.rightVariable))
                {
                    return false;
                }

                if (condition.rightVariable[0] == 'i' && data.ContainsKey(condition.rightVariable))
                {
                    if (!(data[condition.rightVariable] is int))
                    {
                        return false;
                    }

                    int right = (int)data[condition.rightVariable];

                    return VerifyVariables<int>(left, right, condition.condition);
                }
                else
                {
                    int right;
                    if (int.TryParse(condition.rightVariable, out right))
                    {
                        return VerifyVariables<int>(left, right, condition.condition);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else if (condition.leftVariable[0] == 'f' && data.ContainsKey(condition.leftVariable))
            {
                object leftObject = data[condition.leftVariable];
                if (!(leftObject is float))
                {
                    return false;
                }

                float left = (float)leftObject;

                if (string.IsNullOrEmpty(condition.rightVariable))
                {
                    return false;
                }

                if (condition.rightVariable[0] == 'f' && data.ContainsKey(condition.rightVariable))
                {
                    if (!(data[condition.rightVariable] is float))
                    {
                        return false;
                    }

                    float right = (float)data[condition.rightVariable];

                    return VerifyVariables<float>(left, right, condition.condition);
                }
                else
                {
                    float right;
                    // Parsed with the invariant culture, so '2.5' reads the same whatever the
                    // device locale.
                    if (float.TryParse(condition.rightVariable, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out right))
                    {
                        return VerifyVariables<float>(left, right, condition.condition);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else if (condition.leftVariable[0] == 'b' && data.ContainsKey(condition.leftVariable))
            {
                object leftObject = data[condition.leftVariable];
                if (!(leftObject is bool))
                {
                    return false;
                }

                bool left = (bool)leftObject;

                // A bare bool key such as 'bWin' is true exactly when its stored value is true.
                if (string.IsNullOrEmpty(condition.rightVariable))
                {
                    return left;
                }

                if (condition.rightVariable[0] == 'b' && data.ContainsKey(condition.rightVariable))
                {
                    if (!(data[condition.rightVariable] is bool))
                    {
                        return false;
                    }

                    bool right = (bool)data[condition.rightVariable];

                    // Between two bool keys only Equal tests equality; every other operator is
                    // treated as not-equal.
                    if (condition.condition == Achievement.ComputationCondition.CondType.Equal)
                    {
                        return left == right;
                    }
                    else
                    {
                        return (left != right);
                    }
                }
                else
                {
                    // Bool literals are judged by their first letter only, so 'True' and 't' both
                    // mean true; text starting with neither t nor f gives false.
                    if (condition.rightVariable.ToLower().StartsWith("t"))
                    {
                        return left;
                    }
                    else if (condition.rightVariable.ToLower().StartsWith("f"))
                    {
                        return !left;
                    }
                    else
                    {
                        return false;
                    }
                }

            }

            // A left side without a known prefix, or whose key is absent from data, fails.
            return false;
        }

        /// <summary>
        /// Maps the default comparer's sign onto the operator: for 5 against 3 the comparison is
        /// positive, so GraterThen and GraterThenOrEqual hold.
        /// </summary>
        private bool VerifyVariables<T>(T left, T right, Achievement.ComputationCondition.CondType type)
        {
            int comparison = Comparer<T>.Default.Compare(left, right);

            switch (type)
            {
                case Achievement.ComputationCondition.CondType.Equal:
                    return comparison == 0;
                case Achievement.ComputationCondition.CondType.GraterThen:
                    return comparison > 0;
                case Achievement.ComputationCondition.CondType.GraterThenOrEqual:
                    return comparison >= 0;
                case Achievement.ComputationCondition.CondType.LessThan:
                    return comparison < 0;
                case Achievement.ComputationCondition.CondType.LessThanOrEqual:
                    return comparison <= 0;
                case Achievement.ComputationCondition.CondType.NotEqual:
                    return comparison != 0;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Value returned by Compute. An empty variable yields 1, 'i' keys give their int, 'f' keys
        /// their floored float (2.9 gives 2), 'b' keys 1 or 0, and anything else is parsed as an
        /// int literal, with 0 on failure. A prefixed name absent from data also ends in the
        /// literal parse and so yields 0.
        /// </summary>
        private int ComputeVariable(string variable, Dictionary<string, object> data)
        {
            if (string.IsNullOrEmpty(variable))
            {
                return 1;
            }

            if (variable[0] == 'i' && data.ContainsKey(variable))
            {
                object varObject = data[variable];
                if (!(varObject is int))
                {
                    return 0;
                }

                return (int)varObject;
            }
            else if (variable[0] == 'f' && data.ContainsKey(variable))
            {
                object varObject = data[variable];
                if (!(varObject is float))
                {
                    return 0;
                }

                return (int)Mathf.Floor((float)varObject);
            }
            else if (variable[0] == 'b' && data.ContainsKey(variable))
            {
                object varObject = data[variable];
                if (!(varObject is bool))
                {
                    return 0;
                }

                return ((bool)varObject) ? 1 : 0;
            }
            else
            {
                int iValue;
                if (int.TryParse(variable, out iValue))
                {
                    return iValue;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Takes the span from the first '[' to the last ']' as the condition expression and the
        /// text after the last ']' as the variable; without brackets the whole text is the
        /// variable. '[iGoals&gt;=3 &amp;&amp; bWin] iCoins' gives conditions 'iGoals&gt;=3
        /// &amp;&amp; bWin' and variable 'iCoins'. Empty config or an unparsable condition returns
        /// false and leaves configured false.
        /// </summary>
        public bool Configure(string config)
        {
            configured = false;

            if (string.IsNullOrEmpty(config))
            {
                return false;
            }

            Regex rgx = new Regex(@"(\[.*\])");

            Match m = rgx.Match(config);
            if (m.Success)
            {
                String conditionString = m.Value;
                string variableString = config.Substring(config.LastIndexOf(']') + 1);

                if (!BuildConditionPatterns(conditionString.Trim(new char[] { ' ', '[', ']' })))
                {
                    return false;
                }
                variable = variableString.Trim(new char[] { ' ', '\n', '\t', '\r', '_', '-', '[', ']' });
            }
            else
            {
                variable = config.Trim(new char[] { ' ', '\n', '\t', '\r', '_', '-', '[', ']' });
            }
            configured = true;
            return true;
        }

        private bool BuildConditionPatterns(string conditionString)
        {
            conditionGroup = BuildComputationConditionGroup(conditionString);
            return conditionGroup != null;
        }

        /// <summary>
        /// Recursive parser. It first splits the text at top-level parentheses into matchValues,
        /// each entry keeping the &amp;&amp; or || that follows it; a lone parenthesis-free entry
        /// is then split on &amp; and | into conditions. Operators apply strictly left to right
        /// with no precedence: 'a &amp;&amp; b || c' builds Or(And(a,b),c) and 'a || b &amp;&amp;
        /// c' builds And(Or(a,b),c).
        /// </summary>
        private ComputationConditionGroup BuildComputationConditionGroup(string original)
        {
            List<string> matchValues = new List<string>();

            int levels = 0;
            int levelStart = -1;
            int last = -1;

            // levels tracks nesting depth, and only depth-one parentheses mark group boundaries;
            // last is the index just past the previous group's trailing operator.
            for (int i = 0; i < original.Length; i++)
            {
                if (original[i] == '(')
                {
                    levels++;
                    if (levels == 1)
                    {
                        levelStart = i;
                        if (last < 0)
                        {
                            // Text before the first group, such as 'iA>1 &&' in 'iA>1 && (iB<2 ||
                            // iC>3)', becomes an entry of its own.
                            string before = original.Substring(0, levelStart).Trim(new char[] { ' ', '\n', '\r', '\t' });
                            if (before.Length > 0)
                            {
                                matchValues.Add(before);
                            }
                        }
                        else
                        {
                            if (last < i - 1)
                            {
                                string middle = original.Substring(last, levelStart - last).Trim(new char[] { ' ', '\n', '\r', '\t' });
                                if (middle.Length > 0)
                                {
                                    matchValues.Add(middle);
                                }
                            }
                        }
                    }
                }
                if (original[i] == ')')
                {
                    levels--;
                    if (levels == 0)
                    {
                        // After a group closes, skip ahead to the next & or |, then past both
                        // characters of the operator, so the entry includes it.
                        while (i < original.Length && (original[i] != '&' && original[i] != '|'))
                        {
                            i++;
                        }

                        i++;

                        if (i < original.Length)
                        {
                            if (original[i] == '&' || original[i] == '|')
                            {
                                i++;
                            }
                        }

                        last = i;
                        if (i < original.Length)
                        {
                            string group = original.Substring(levelStart, i - levelStart);
                            int close = group.LastIndexOf(')');
                            // The closing ')' is swapped for a space so the outer parentheses can
                            // be trimmed while the operator stays: '(iA>1 || iB>2) &&' becomes
                            // 'iA>1 || iB>2  &&'.
                            matchValues.Add((group.Substring(0, close) + " " + group.Substring(close + 1)).Trim(new char[] { ' ', '\n', '\r', '\t', '(', ')' }));
                        }
                        else
                        {
                            // A group that ends the text has no operator after it.
                            matchValues.Add(original.Substring(levelStart).Trim(new char[] { ' ', '\n', '\r', '\t', '(', ')' }));
                        }
                    }
                }
            }

            // With no group the whole text is one entry; otherwise any text after the last group's
            // operator becomes the final entry.
            if (last < 0)
            {
                string after = original.Trim(new char[] { ' ', '\n', '\r', '\t' });
                if (after.Length > 0)
                {
                    matchValues.Add(after);
                }
            }
            else if (last < original.Length - 1)
            {
                string after = original.Substring(last).Trim(new char[] { ' ', '\n', '\r', '\t' });
                if (after.Length > 0)
                {
                    matchValues.Add(after);
                }
            }

            if (matchValues.Count == 1)
            {
                // A lone entry still holding '(' was wrapped in outer parentheses and is parsed
                // again.
                if (matchValues[0].Contains("("))
                {
                    return BuildComputationConditionGroup(matchValues[0]);
                }
                else
                {
                    original = matchValues[0];

                    MatchCollection matches = splitConditionsRgx.Matches(original);

                    // A single condition becomes a leaf, or is reparsed if it still holds a
                    // parenthesis.
                    if (matches.Count == 1)
                    {
                        if (matches[0].Value.Contains("("))
                        {
                            return BuildComputationConditionGroup(matches[0].Value.Trim(new char[] { ' ', '(', ')' }));
                        }
                        else
                        {
                            return new ComputationConditionGroup()
                            {
                                relation = ComputationConditionGroup.Relation.Single,
                                singleCondition = BuildComputationCondition(matches[0].Value)
                            };
                        }
                    }
                    else
                    {
                        Achievement.ComputationConditionGroup firstGroup = new Achievement.ComputationConditionGroup();
                        List<Achievement.ComputationConditionGroup> currentSubGroup = new List<Achievement.ComputationConditionGroup>();
                        firstGroup.subGroups = currentSubGroup;
                        Achievement.ComputationConditionGroup.Relation lastRelation = ComputationConditionGroup.Relation.Single;

                        for (int i = 0; i < matches.Count; i++)
                        {
                            Achievement.ComputationConditionGroup newGroup = BuildComputationConditionGroup(matches[i].Value);
                            if (i == 0)
                            {
                                // The operator joining conditions 0 and 1 is read from the text
                                // between their two matches.
                                lastRelation = GetRelation(original.Substring(matches[i].Index + matches[i].Length, matches[i + 1].Index - (matches[i].Index + matches[i].Length)));
                                firstGroup.relation = lastRelation;
                                currentSubGroup.Add(newGroup);
                            }
                            else
                            {
                                Achievement.ComputationConditionGroup.Relation relation =
                                    GetRelation(original.Substring(matches[i - 1].Index + matches[i - 1].Length, matches[i].Index - (matches[i - 1].Index + matches[i - 1].Length)));
                                if (relation == lastRelation)
                                {
                                    currentSubGroup.Add(newGroup);
                                }
                                else
                                {
                                    // When the operator changes, the tree built so far becomes the
                                    // first child of a new node with the new operator, and later
                                    // conditions with that operator join this node.
                                    ComputationConditionGroup newSubGroup =
                                        new ComputationConditionGroup();
                                    newSubGroup.subGroups = new List<ComputationConditionGroup>();
                                    newSubGroup.subGroups.Add(firstGroup);
                                    newSubGroup.subGroups.Add(newGroup);
                                    newSubGroup.relation = relation;
                                    lastRelation = relation;
                                    firstGroup = newSubGroup;
                                    currentSubGroup = newSubGroup.subGroups;
                                }
                            }
                        }

                        return firstGroup;
                    }
                }
            }
            else
            {
                Achievement.ComputationConditionGroup firstGroup = new Achievement.ComputationConditionGroup();
                List<Achievement.ComputationConditionGroup> currentSubGroup = new List<Achievement.ComputationConditionGroup>();
                firstGroup.subGroups = currentSubGroup;
                Achievement.ComputationConditionGroup.Relation lastRelation = ComputationConditionGroup.Relation.Single;

                string previousConditions = null;
                for (int i = 0; i < matchValues.Count; i++)
                {
                    string currentConditions = null;
                    string currentRelations = null;

                    // Every entry but the last ends with its operator: scanning backwards finds
                    // the first & or |, then the space before it splits conditions from operator.
                    // 'iA>1 || iB>2  &&' splits into 'iA>1 || iB>2 ' and ' &&'.
                    if (i < matchValues.Count - 1)
                    {
                        bool foundBreak = false;
                        for (int j = matchValues[i].Length - 1; j >= 0; j--)
                        {
                            if (i == matchValues.Count - 1)
                            {
                                currentConditions = matchValues[i];
                            }
                            if (foundBreak)
                            {
                                if (matchValues[i][j] == ' ')
                                {
                                    currentConditions = matchValues[i].Substring(0, j);
                                    currentRelations = matchValues[i].Substring(j);
                                    break;
                                }
                            }
                            else
                            {
                                if (matchValues[i][j] == '&' || matchValues[i][j] == '|')
                                {
                                    foundBreak = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        currentConditions = matchValues[i];
                    }

                    // An entry with no space before its operator is never split and is skipped.
                    if (currentConditions == null)
                    {
                        continue;
                    }

                    ComputationConditionGroup conditionGroup = BuildComputationConditionGroup(currentConditions);

                    if (i == 0)
                    {
                        lastRelation = GetRelation(currentRelations);
                        firstGroup.relation = lastRelation;
                        currentSubGroup.Add(conditionGroup);
                    }
                    else
                    {
                        // previousConditions holds the operator text that ended the previous
                        // entry, which is the operator joining that entry to this one.
                        Achievement.ComputationConditionGroup.Relation relation = GetRelation(previousConditions);
                        if (relation == lastRelation)
                        {
                            currentSubGroup.Add(conditionGroup);
                        }
                        else
                        {
                            ComputationConditionGroup newSubGroup = new ComputationConditionGroup();
                            newSubGroup.subGroups = new List<ComputationConditionGroup>();
                            newSubGroup.subGroups.Add(firstGroup);
                            newSubGroup.subGroups.Add(conditionGroup);
                            newSubGroup.relation = relation;
                            lastRelation = relation;
                            firstGroup = newSubGroup;
                            currentSubGroup = newSubGroup.subGroups;
                        }
                    }

                    if (currentRelations != null)
                    {
                        previousConditions = currentRelations;
                    }
                }

                return firstGroup;
            }
        }

        /// <summary>
        /// Splits at the first comparison operator; the alternation lists two-character operators
        /// first so '&gt;=' is not read as '&gt;', and '=' and '==' both mean Equal. 'iGoals &gt;=
        /// 3' gives left 'iGoals', GraterThenOrEqual, right '3'. Without an operator the text
        /// becomes a bare left side, with rightVariable null and condition left at Equal.
        /// </summary>
        private ComputationCondition BuildComputationCondition(string original)
        {
            Regex gltRgx = new Regex(@"(>=|<=|==|!=|>|<|=)");

            Match m = gltRgx.Match(original);

            Achievement.ComputationCondition condition = new Achievement.ComputationCondition();
            if (!m.Success)
            {
                condition.leftVariable = original;
            }
            else
            {
                switch (m.Value)
                {
                    case ">":
                        condition.condition = Achievement.ComputationCondition.CondType.GraterThen;
                        break;
                    case ">=":
                        condition.condition = Achievement.ComputationCondition.CondType.GraterThenOrEqual;
                        break;
                    case "<":
                        condition.condition = Achievement.ComputationCondition.CondType.LessThan;
                        break;
                    case "<=":
                        condition.condition = Achievement.ComputationCondition.CondType.LessThanOrEqual;
                        break;
                    case "!=":
                        condition.condition = Achievement.ComputationCondition.CondType.NotEqual;
                        break;
                    default:
                        condition.condition = Achievement.ComputationCondition.CondType.Equal;
                        break;
                }

                condition.leftVariable = original.Substring(0, m.Index).Trim();
                condition.rightVariable =
                    original.Substring(m.Index + m.Length).Trim();
            }

            return condition;
        }

        /// <summary>
        /// '&amp;&amp;' is tested first, so text containing both operators counts as And; text with
        /// neither gives Single.
        /// </summary>
        private Achievement.ComputationConditionGroup.Relation GetRelation(string strRelation)
        {
            if (findAndRelationRegex.IsMatch(strRelation))
            {
                return Achievement.ComputationConditionGroup.Relation.And;
            }
            else if (findOrRelationRegex.IsMatch(strRelation))
            {
                return Achievement.ComputationConditionGroup.Relation.Or;
            }
            else
            {
                return Achievement.ComputationConditionGroup.Relation.Single;
            }
        }
    }

    #endregion


    // This class is used to inform all the UIs subscribed to an achievement about a collected reward
    public class OnRewardCollectedEventArgs : EventArgs
    {
        public int amount;
        public bool isHardCurrency;

        public OnRewardCollectedEventArgs(int amount, bool isHardCurrency)
        {
            this.amount = amount;
            this.isHardCurrency = isHardCurrency;
        }

        /// <summary>
        /// Copies the reward's amount and currency type for subscribers.
        /// </summary>
        public OnRewardCollectedEventArgs(AchiReward achiReward)
        {
            this.amount = achiReward.amount;
            this.isHardCurrency = achiReward.isHardCurrency;
        }
    }

    /// <summary>
    /// Possiblle Reward after a given achievement level.
    /// </summary>
    public class AchiReward
    {
        /// <summary>
        /// RewardCollectedResponse adds amount to hard currency when isHardCurrency is set and to
        /// soft currency otherwise.
        /// </summary>
        public int amount;
        public bool isHardCurrency;

        public AchiReward(int amount, bool isHardCurrency)
        {
            this.amount = amount;
            this.isHardCurrency = isHardCurrency;
        }
    }
}
