namespace SoccerAnalytics.EventsData
{
    public class CupEventData
    {
        public int EventId { get; private set; }

        public int AttemptsCount { get; private set; }

        public int CurrentStage { get; private set; }

        public bool StartedForFree { get; private set; }

        public ulong VirtualPurchaseEventId { get; private set; }

        public bool IsFreeKicks { get; private set; }

        public string MatchId { get; private set; }

        public bool Won { get; private set; }

        public SpecialEventCup WonCup { get; private set; }

        public void OnServerUpdate(int eventId, int attemptsCount, int currentStage)
        {
            EventId = eventId;
            AttemptsCount = attemptsCount;
            CurrentStage = currentStage;
        }

        public void OnStart(bool startedForFree, ulong virtualPurchaseEventId)
        {
            StartedForFree = startedForFree;
            VirtualPurchaseEventId = virtualPurchaseEventId;
            WonCup = SpecialEventCup.None;
        }

        public void OnMatchFinished(bool won, bool isFreeKicks, string matchId, SpecialEventCup wonCup)
        {
            Won = won;
            IsFreeKicks = isFreeKicks;
            MatchId = matchId;
            WonCup = wonCup;
        }
    }
}
