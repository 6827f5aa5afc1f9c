/*
 * Collects tutorial analytics: wrong shots, whether the user paid to open, the tutorial match
 * result and the current step name. result starts as "none", and each match callback overwrites it
 * with a fixed string. The step checks compare State against fixed step names.
 */
namespace SoccerAnalytics.EventsData
{
    public class TutorialData
    {
        public TutorialData()
        {
            Clear();
        }

        public bool userPaid { get; private set; }

        public int wrongShots { get; private set; }

        public string result { get; private set; }

        public string State { get; set; }

        public void Clear()
        {
            userPaid = false;
            wrongShots = 0;
            result = "none";
            State = string.Empty;
        }

        public void OnWrongShot()
        {
            wrongShots++;
        }

        public void OnUserPayToOpen()
        {
            userPaid = true;
        }

        /// <summary>
        /// The comparison is exact and case-sensitive; an empty or null State matches neither step.
        /// </summary>
        public bool IsShootingRaceTutorialStep()
        {
            return State == "ShootingRaceTutorial";
        }

        public bool IsBagOpenedTutorialStep()
        {
            return State == "OpenTimedBagsTutorial";
        }

        public void OnMatchWin()
        {
            result = "win";
        }

        public void OnMatchLost()
        {
            result = "lost";
        }

        public void OnMatchDisconnected()
        {
            result = "connection_lost";
        }

        public void OnMatchQuit()
        {
            result = "quit";
        }
    }
}
