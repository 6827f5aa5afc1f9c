using soccer;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class ServerConnection : MonoBehaviour
{
    public enum AvatarUrlSizeTier
    {
        Default,
        Small,
        Normal,
        Large
    }

    public enum EndGameStatus
    {
        Winner,
        Loser,
        Draw
    }

    public static class State
    {
        public const ClientState STATE_CLOSED = ClientState.Offline;

        public const ClientState STATE_IDLE = ClientState.Offgame;
    }

    public static class STATE
    {
        public const ClientState INIT = ClientState.Connecting;
    }

    public static ServerConnection Instance;

    public static readonly int CLIENT_VERSION_ANDROID = int.Parse(PluginsUtils.GetVersionCode());

    public static int CLIENT_VERSION;

    public const string realmID = "realm_id";

    public const string tokenGuestID = "token_guest_id";

    public const string tokenFBID = "token_fb_id";

    public static bool tokenHasChanged;

    public static bool retryUpgrade;

    public static bool resumeFromPause;

    public static bool initSessionStateArrived;

    public static bool initPlayerDataArrived;

    public static bool disableServerConnectionTimeout;

    private bool readExceptionOccurred;
}
