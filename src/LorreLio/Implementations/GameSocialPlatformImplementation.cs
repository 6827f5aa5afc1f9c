/*
 * Declares what a platform game-services backend must offer: setup via Init, sign-in, achievement
 * reveal, unlock and progress, and leaderboard score reporting, plus showing the achievements and
 * leaderboards UIs. Results come back through callbacks. Operations use Action<bool>, and a shown
 * UI reports its dismissal with a plain Action.
 */
namespace LorreLio.Implementations
{
    public interface GameSocialPlatformImplementation
    {
        bool IsLoggedIn { get;}

        void Init(bool enableGooglePlayGames, bool enableSavedGames);

        void LogIn(System.Action<bool> callback);

        void OnApplicationResumed();
        
        void ShowAchievementsUI(System.Action onDismissedCallback);

        void RevealAchievement(string achievementId, System.Action<bool> callback);

        void UnlockAchievement(string achievementId, System.Action<bool> callback);

        void ProgressAchievement(string achievementId, float value, System.Action<bool> callback);
        
        void ShowLeaderboardsUI(System.Action onDismissedCallback);

        void ReportScore(string leaderboardId, long score, System.Action<bool> callback);
    }
}
