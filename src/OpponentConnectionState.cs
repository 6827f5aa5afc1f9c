public enum OpponentConnectionState
{
    Connected,
    Waiting
}
