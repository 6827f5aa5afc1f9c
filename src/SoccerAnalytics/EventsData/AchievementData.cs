namespace SoccerAnalytics.EventsData
{
    public class AchievementData
    {
        public AchievementData(string action, string achievementId, int rewardAmount, bool isHardCurrency)
        {
            this.action = action;
            this.achievementId = achievementId;
            this.rewardAmount = rewardAmount;
            this.isHardCurrency = isHardCurrency;
        }

        public string action { get; private set; }

        public string achievementId { get; private set; }

        public int rewardAmount { get; private set; }

        public bool isHardCurrency { get; private set; }
    }
}
