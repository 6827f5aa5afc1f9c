namespace SoccerAnalytics.EventsData
{
    public class AchievementData
    {
        public string action;
        public string achievementId;
        public int rewardAmount;
        public bool isHardCurrency;
    }
}
