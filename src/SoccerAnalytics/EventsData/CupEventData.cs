namespace SoccerAnalytics.EventsData
{
    public class CupEventData
    {
        public int EventId { get; set; }
        public int AttemptsCount { get; set; }
        public bool StartedForFree { get; set; }
        public long VirtualPurchaseEventId { get; set; }
        public bool IsFreeKicks { get; set; }
        public string MatchId { get; set; }
        public int CurrentStage { get; set; }
        public bool Won { get; set; }
        public SpecialEventCup WonCup { get; set; }
    }
}
