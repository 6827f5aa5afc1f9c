/// <summary>
/// Client state. You always can call state machine able to transit from one state to another.
/// </summary>
public enum ClientState
{
    Offline = -1,       // Offline mode
    Connecting = 0,     // Just going to connect with Gateway
    Logging,            // If logged, go to gateway
    Matching,           // If starts new game, haven't done yet
    Playing,            // Start the game if it's done
    Rematching,         // If restart, back to matching state
    Offgame,            // In a game, do whatever you want
    /// <summary>
    /// Init aliases Connecting, so both equal zero and compare as the same state.
    /// </summary>
    Init = Connecting
}
