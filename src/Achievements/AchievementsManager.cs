using System;
using System.Collections.Generic;
using UnityEngine;

public class AchievementsManager : MonoBehaviour
{
    public static AchievementsManager Instance = null;

    public static List<string> completedAchiesLevels;
    public static List<string> achiLevelsToCollect;

    public event EventHandler<AchievementEventArgs> OnAchievementLeveledUp;
    public event EventHandler<AchievementEventArgs> OnAchievementRewardCollectRequest;
    public event EventHandler<AchievementEventArgs> OnAchievementRewardCollected;

    private List<Achievement> achievements = new List<Achievement>();

    public class AchievementEventArgs : EventArgs
    {
        public Achievement achievement;
        public int level;

        public AchievementEventArgs(Achievement achievement, int level)
        {
            this.achievement = achievement;
            this.level = level;
        }
    }

    void Awake()
    {
        Instance = this;
    }

    public void Initialize()
    {
        achievements = new List<Achievement>();
        List<Achievement> parsed = ConfigurationManager.Instance.parsedAchiList;
        if (parsed == null)
        {
            return;
        }

        int clientVersion = ServerConnection.CLIENT_VERSION;
        for (int i = 0; i < parsed.Count; i++)
        {
            Achievement achi = parsed[i];
            if (clientVersion < achi.minClientVersion || (achi.maxClientVersion > 0 && clientVersion > achi.maxClientVersion))
            {
                continue;
            }
            achievements.Add(achi);
        }
        achievements.Sort((a, b) => a.UISortingOrder.CompareTo(b.UISortingOrder));
    }

    public void AchiServerSynchReq()
    {
        if (completedAchiesLevels == null)
        {
            return;
        }

        for (int i = 0; i < completedAchiesLevels.Count; i++)
        {
            int levelId;
            if (!int.TryParse(completedAchiesLevels[i], out levelId))
            {
                continue;
            }

            bool toCollect = achiLevelsToCollect != null && achiLevelsToCollect.Contains(completedAchiesLevels[i]);
            for (int j = 0; j < achievements.Count; j++)
            {
                if (Array.IndexOf(achievements[j].LevelIds, levelId) >= 0)
                {
                    achievements[j].SynchCompletionState(levelId, toCollect);
                }
            }
        }

        for (int j = 0; j < achievements.Count; j++)
        {
            achievements[j].SynchGooglePlayAchi();
        }
    }

    public void SetUpAchievementsForOtherUser(List<int> achievementLevelIds)
    {
        for (int j = 0; j < achievements.Count; j++)
        {
            achievements[j].OtherUserCompleted = -1;
            achievements[j].OtherUserCollected = -1;
        }

        if (achievementLevelIds == null)
        {
            return;
        }

        for (int i = 0; i < achievementLevelIds.Count; i++)
        {
            for (int j = 0; j < achievements.Count; j++)
            {
                achievements[j].SynchCompletionState(achievementLevelIds[i], false, true);
            }
        }
    }

    public void AchievementEvent<T>(Dictionary<string, object> data)
    {
        for (int i = 0; i < achievements.Count; i++)
        {
            if (achievements[i].ActionType == typeof(T))
            {
                achievements[i].Compute(data);
            }
        }
    }

    public void AchievementUpdate(int achievementId, int amount)
    {
        for (int i = 0; i < achievements.Count; i++)
        {
            if (achievements[i].ID == achievementId)
            {
                achievements[i].Update(amount);
            }
        }
    }

    public void SendAchievementLevelUpRequest(Achievement achievement, int levelId)
    {
        string level = levelId.ToString();
        if (completedAchiesLevels == null)
        {
            completedAchiesLevels = new List<string>();
        }
        if (achiLevelsToCollect == null)
        {
            achiLevelsToCollect = new List<string>();
        }
        if (!completedAchiesLevels.Contains(level))
        {
            completedAchiesLevels.Add(level);
            achiLevelsToCollect.Add(level);
        }
        achievement.LevelUpResponse(levelId, true);
    }

    public void SendAchievementLevelRewardCollectRequest(Achievement achievement, int levelId)
    {
        if (OnAchievementRewardCollectRequest != null)
        {
            OnAchievementRewardCollectRequest(this, new AchievementEventArgs(achievement, Array.IndexOf(achievement.LevelIds, levelId)));
        }

        if (achiLevelsToCollect != null)
        {
            achiLevelsToCollect.Remove(levelId.ToString());
        }
        achievement.RewardCollectedResponse(levelId, true);
        // the server pays it too and keeps it collected (ACHIEVEMENT_REWARD_RESPONSE)
        ServerConnection.Instance.SendRequest(new soccer.req { type = soccer.req.type_enum.ACHIEVEMENT_REWARD, achievement_reward_request_data = levelId }, false, true);
    }

    public void NotifyAchievementLevelUnlocked(Achievement achievement, int level)
    {
        if (SoccerNotification.NotificationsManager.Instance != null)
        {
            SoccerNotification.NotificationsManager.Instance.EnqueueNotification(new SoccerNotification.AchievementNotifData(achievement));
        }

        if (OnAchievementLeveledUp != null)
        {
            OnAchievementLeveledUp(this, new AchievementEventArgs(achievement, level));
        }
    }

    public void NotifyAchievementRewardCollected(Achievement achievement, int level)
    {
        if (OnAchievementRewardCollected != null)
        {
            OnAchievementRewardCollected(this, new AchievementEventArgs(achievement, level));
        }
    }

    public List<Achievement> GetAchievementsListCopy(bool includeHidden = true)
    {
        List<Achievement> list = new List<Achievement>();
        for (int i = 0; i < achievements.Count; i++)
        {
            if (includeHidden || !achievements[i].hidden)
            {
                list.Add(achievements[i]);
            }
        }
        return list;
    }

    public int GetTotalAchievementsCount(bool includeHidden = true)
    {
        return GetAchievementsListCopy(includeHidden).Count;
    }

    public int GetCompletedAchievementsCount(bool otherUserData = false, bool includeHidden = true)
    {
        List<Achievement> list = GetAchievementsListCopy(includeHidden);
        int count = 0;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].GetIsCompletedUI(otherUserData))
            {
                count++;
            }
        }
        return count;
    }

    public int GetCollectableAchievementsCount(bool includeHidden = true)
    {
        List<Achievement> list = GetAchievementsListCopy(includeHidden);
        int count = 0;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].GetIsCollectable())
            {
                count++;
            }
        }
        return count;
    }
}
