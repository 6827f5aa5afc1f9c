using System.Collections.Generic;

public class career
{
    public static void SendCareerAchievementEvent(string eventName)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("event", eventName);
        data.Add("stars", CareerManager.Instance.GetPlayerStars());
        data.Add("stage", CareerManager.Instance.GetCurrentStageId());
        AchievementsManager.Instance.AchievementEvent<career>(data);
    }
}
