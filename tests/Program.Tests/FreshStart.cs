using System;
using System.IO;
using UnityEngine;

// What a new process of the game starts with, for the next boot in this test process (which boots once per test): the
// engine's world empty, player data of its own (or the same player's, for its next start), and the game's statics that a
// boot leaves behind at their first values.
static class FreshStart
{
    static string dataPath;

    internal static void Reset(bool samePlayer = false)
    {
        HeadlessLoop.Reset();
        if (!samePlayer)
        {
            if (dataPath != null && Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
            Application.persistentDataPath = dataPath = Path.Combine(Path.GetTempPath(), "Program-test-" + Guid.NewGuid().ToString("N"));
        }
        PlayerData.Instance.userData.id = null;
        UIRoot.lastInputTime = -1;
        UIRoot.inputsEnabled = true;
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
