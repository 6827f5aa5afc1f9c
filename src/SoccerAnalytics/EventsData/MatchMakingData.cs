/*
 * Records one matchmaking attempt: the free-kicks flag, tier, placement, result, match id and how
 * long the search took. duration first holds the clock reading taken by OnMatchMakingStart or
 * OnMatchMakingRematch, and OnMatchMakingEnd turns it into elapsed time, so a start call has to
 * come first. A rematch keeps the earlier free-kicks flag and tier but clears the id and the
 * result.
 */
namespace SoccerAnalytics.EventsData
{
    public class MatchMakingData
    {
        public MatchMakingData()
        {
            Clear();
        }

        public bool isFreeKicks { get; private set; }

        public bool isRematch { get; private set; }

        public float duration { get; private set; }

        public int tierId { get; private set; }

        public string matchId { get; private set; }

        public string placement { get; private set; }

        public string result { get; private set; }

        public void Clear()
        {
            isFreeKicks = false;
            isRematch = false;
            duration = 0;
            tierId = 0;
            matchId = string.Empty;
            result = string.Empty;
            placement = string.Empty;
        }

        public void OnBotMatchStart(string matchId)
        {
            this.matchId = matchId;
        }

        public void OnMatchMakingStart(bool isFreeKicks,int tierId, string placement)
        {
            // Stores the start time, which OnMatchMakingEnd later subtracts.
            duration = TimeManager.Instance.MasterSource.TotalTime;
            this.isFreeKicks = isFreeKicks;
            this.tierId = tierId;
            isRematch = false;
            this.placement = placement;
        }

        public void OnMatchMakingRematch(string placement)
        {
            duration = TimeManager.Instance.MasterSource.TotalTime;
            isRematch = true;
            matchId = string.Empty;
            result = string.Empty;
            this.placement = placement;

        }

        /// <summary>
        /// Replaces the stored start time with elapsed time; e.g. a start at 120.5 and an end at
        /// 135.0 give 14.5. The id is filled only when empty, so a bot match id from
        /// OnBotMatchStart is kept.
        /// </summary>
        public void OnMatchMakingEnd(string result,string matchId)
        {
            duration = TimeManager.Instance.MasterSource.TotalTime - duration;
            this.result = result;
            if (string.IsNullOrEmpty(this.matchId))
            {
                this.matchId = matchId;
            }
        }
    }
}
