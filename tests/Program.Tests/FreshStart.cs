using UnityEngine;

// What a new process of the game starts with, for the next boot in this test process (which boots once per test): the
// engine's world empty and the game's statics that a boot leaves behind at their first values.
static class FreshStart
{
    internal static void Reset()
    {
        if (ServerConnection.Instance != null) // the last test's match left unended is no pending match of this one's device
        {
            ServerConnection.Instance.RemovePendingMatch(ServerConnection.PendingMatch.Bot);
            ServerConnection.Instance.RemovePendingMatch(ServerConnection.PendingMatch.Minigame);
        }
        HeadlessLoop.Reset();
        PlayerData.Instance.userData.id = null;
        PlayerData.Instance.loginData = new PlayerData.LoginData(); // not offline
        UIRoot.lastInputTime = -1;
        UIRoot.inputsEnabled = true;
        UIRoot.AvoidChallenges = false;
        GameManager.BotEnabled = false;
        GameManager.isInCareerMode = false;
        GameManager.wasInCareerModeBefore = false;
        UICareer3DPage.FromReward = false;
        TimedBagManager.AreTimedBagsEnabled = true;
        WclManager.MainPageLoaded = false;
        AssetBundleDownloadsManager.ResumeAssetBundles();
        ServerConnection.initSessionStateArrived = ServerConnection.initPlayerDataArrived = false;
        ServerConnection.resumeFromPause = ServerConnection.tokenHasChanged = ServerConnection.retryUpgrade = false;
    }
}
