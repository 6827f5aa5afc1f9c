/// <summary>
/// Whether an event notice time is counted from the event's start or from its end.
/// </summary>
public enum EventNoticeTimeAnchor
{
    AfterStart = 0,
    BeforeEnd = 1
}
