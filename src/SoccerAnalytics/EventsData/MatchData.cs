/*
 * Accumulates one match's analytics counters, split by the isPlayer flag into shots the player
 * makes and shots the player receives, plus target and wall hits. Gameplay code drives it through
 * the On... callbacks. A move reported by OnKicksSpecialMove stays pending in lastSpecialMove, so
 * the next received shot, and its save if one is counted, can be tallied per move. The move stays
 * pending until a goal, miss, unsaved-shot or counted-save callback clears it. Clear is the only
 * method that zeroes the counters, so it has to run between matches. Totals are read back through
 * the properties or dumped as one report by LogData.
 */
using UnityEngine;
using System.Collections.Generic;
using Soccer;
using Soccer.Player;
using Soccer.Goalkeeper;
namespace SoccerAnalytics.EventsData
{
    public class MatchData
    {
        /// <summary>
        /// Received or saved shots with strength at or above this count as high power; e.g. 0.85
        /// counts, 0.84 does not.
        /// </summary>
        private const float POWER_HI = 0.85f;
        /// <summary>
        /// Strength at or below this counts as low power; anything strictly between 0.2 and 0.85,
        /// e.g. 0.5, raises only the overall total.
        /// </summary>
        private const float POWER_LOW = 0.2f;

        /// <summary>
        /// Outcome stored by either SetEndReason overload and printed by LogData; Clear restores
        /// NormalEnd.
        /// </summary>
        public enum EndReason
        {
            NormalEnd = 0,
            OpponentDisconnected = 1,
            BotEnd = 2,
            Aborted = 3
        };

        private string matchId = string.Empty;
        private string opponentId = string.Empty;
        private GameplayManager.GameType type;
        private int tierId;
        private bool isBotMatch;
        private int totalShots;
        private int totalShots_InsideGoalArea;
        private int targetHits;
        private int targetMisses;
        private int wallHits;

        private int failedShots;

        private int totalReceivedShots;
        private int totalReceivedShots_HiPower;
        private int totalReceivedShots_LowPower;
        private int savedShots;
        private int savedShots_HiPower;
        private int savedShots_LowPower;
        private int missedSaves_TooEarly;
        private int missedSaves_TooLate;
        private int missedSaves_WrongAltitude;
        private int missedSaves_WrongDirection;
        private int goalsScored;
        /// <summary>
        /// Pending special move held as an int cast of specialMoves; -1 means nothing is pending,
        /// and HasValidLastMove lets only values above zero be tallied.
        /// </summary>
        private int lastSpecialMove = -1;
        /// <summary>
        /// Counts of received shots keyed by the move pending when the shot arrived; a move never
        /// seen has no entry and reads as 0 through GetReceivedShotsByMove.
        /// </summary>
        private Dictionary<Soccer.Soccer.specialMoves, int> receivedShotsByMove = new Dictionary<Soccer.Soccer.specialMoves, int>();
        /// <summary>
        /// Same keying for shots the player saved, filled only through OnShotSaved.
        /// </summary>
        private Dictionary<Soccer.Soccer.specialMoves, int> savedShotsByMove = new Dictionary<Soccer.Soccer.specialMoves, int>();
        private string botMotivation = string.Empty;

        /// <summary>
        /// Running total of the player's shot strengths, divided by totalShots in AvgShotPower.
        /// </summary>
        private float sumShotsPower;
        private int triggeredReplays;

        private EndReason endReason;

        /// <summary>
        /// Tests the shot's final target against a box centred on x = 0, with abs(x) up to 3.66
        /// (half of 7.32) and y up to 2.44 and no lower bound on y; e.g. (-3.5, 2.0) is inside,
        /// while (3.7, 1.0) is outside.
        /// </summary>
        private bool ShotIsInsideGoalArea(PlayerShots.ShotData shotData)
        {
            var isInsideWidth = Mathf.Abs(shotData.finalTarget.x) <= 7.32f * 0.5f;
            var isBelowHeight = shotData.finalTarget.y <= 2.44f;
            Log("ShotIsInsideGoalArea - isInsideWidth: " + isInsideWidth + " - isBelowHeight: " + isBelowHeight);
            return isInsideWidth && isBelowHeight;
        }

        public GameplayManager.GameType GameType
        {
            get { return type; }
        }

        /// <summary>
        /// Only positive values count, so the -1 reset marker and any move whose value is 0 are
        /// never tallied.
        /// </summary>
        private bool HasValidLastMove()
        {
            return lastSpecialMove > 0;
        }

        private Soccer.Soccer.specialMoves LastMove()
        {
            return (Soccer.Soccer.specialMoves)lastSpecialMove;
        }

        /// <summary>
        /// Increments the count for move, creating the entry at 1 the first time that move is seen.
        /// </summary>
        static void AddOneShot(Dictionary<Soccer.Soccer.specialMoves, int> shotsByMoveDictionary, Soccer.Soccer.specialMoves move)
        {
            if (!shotsByMoveDictionary.ContainsKey(move))
            {
                shotsByMoveDictionary.Add(move, 1);
            }
            else
            {
                shotsByMoveDictionary[move]++;
            }
        }

        /// <summary>
        /// Because OnMatchMakingEnd fills the id only when it is empty, the id stored here wins if
        /// both run before the next Clear.
        /// </summary>
        public void OnBotMatchStart(string motivation, string matchId)
        {
            botMotivation = motivation;
            this.matchId = matchId;
            Log("OnBotMotivationAvailable: " + motivation);
        }

        /// <summary>
        /// Captures the game type, tier and opponent; isBotMatch tests only the IS_BOT bit of the
        /// flags, so other set bits do not matter. Counters and matchId are left untouched.
        /// </summary>
        public void OnGameStart(GameplayManager.GameType type, TierData tierData, GameplayManager.GameStartFlags gameStartFlags, string opponentId)
        {
            Log("OnGameStart - type: " + type);
            this.type = type;
            tierId = tierData.id;
            isBotMatch = (0 != (gameStartFlags & GameplayManager.GameStartFlags.IS_BOT));
            this.opponentId = opponentId;
        }

        /// <summary>
        /// Resets every field to its pre-match value, including a -1 cast as the game type and tier
        /// -1, and empties both per-move dictionaries in place.
        /// </summary>
        public void Clear()
        {
            matchId = string.Empty;
            opponentId = string.Empty;
            type = (GameplayManager.GameType)(-1);
            tierId = -1;
            isBotMatch = false;
            totalShots = 0;
            totalShots_InsideGoalArea = 0;
            targetHits = 0;
            targetMisses = 0;
            wallHits = 0;
            failedShots = 0;
            totalReceivedShots = 0;
            totalReceivedShots_HiPower = 0;
            totalReceivedShots_LowPower = 0;
            savedShots = 0;
            savedShots_HiPower = 0;
            savedShots_LowPower = 0;
            missedSaves_TooEarly = 0;
            missedSaves_TooLate = 0;
            missedSaves_WrongAltitude = 0;
            missedSaves_WrongDirection = 0;
            goalsScored = 0;
            lastSpecialMove = -1;
            receivedShotsByMove.Clear();
            savedShotsByMove.Clear();
            sumShotsPower = 0.0f;
            triggeredReplays = 0;
            botMotivation = string.Empty;
            endReason = EndReason.NormalEnd;
        }

        /// <summary>
        /// The player's own shots feed totalShots, the strength sum and the inside-goal count. The
        /// opponent's shots are bucketed by power and tallied against the pending move.
        /// </summary>
        public void OnShot(bool isPlayer, PlayerShots.ShotData shotData)
        {
            // In penalty kicks an opponent shot judged very out is dropped entirely: it adds no
            // received total, no power bucket and no move tally.
            if (type == GameplayManager.GameType.PenaltyKicks && GoalkeeperBehaviour.ShotIsVeryOut(shotData, true) && !isPlayer)
            {
                Log("RECEIVED VERY OUT SHOT AS GOALKEEPER!!!");
                return;
            }
            if (isPlayer)
            {
                totalShots++;
                sumShotsPower += (shotData.strength);
                Log("player shot - sum power: " + sumShotsPower);
                if (ShotIsInsideGoalArea(shotData))
                {
                    totalShots_InsideGoalArea++;
                }
            }
            else
            {
                float strength = shotData.strength;
                totalReceivedShots++;
                // The thresholds are inclusive; e.g. strength 0.9 is high power, 0.1 is low power
                // and 0.5 is neither.
                if (strength >= POWER_HI)
                {
                    Log("OPPONENT Shot HI POWER - " + strength);
                    totalReceivedShots_HiPower++;
                }
                else if (strength <= POWER_LOW)
                {
                    Log("OPPONENT Shot LOW POWER - " + strength);
                    totalReceivedShots_LowPower++;
                }
                else
                {
                    Log("OPPONENT Shot normal - " +strength);
                }
                // The pending move is not cleared here; that waits for the outcome callback, so a
                // save of this shot can still be tallied against the same move.
                AddReceivedShotWithMove();
            }
        }

        private void AddReceivedShotWithMove()
        {
            if (HasValidLastMove())
            {
                AddOneShot(receivedShotsByMove, LastMove());
            }
        }

        /// <summary>
        /// Counts a save only in penalty kicks with isPlayer true. It buckets the save by the same
        /// thresholds, tallies the pending move and then clears it. Any other call changes nothing,
        /// not even the pending move.
        /// </summary>
        public void OnShotSaved(bool isPlayer, float strength)
        {
            if (isPlayer && type == GameplayManager.GameType.PenaltyKicks)
            {
                Log("Shot Saved - " + strength);
                savedShots++;
                if (strength >= POWER_HI)
                {
                    savedShots_HiPower++;
                }
                else if (strength <= POWER_LOW)
                {
                    savedShots_LowPower++;
                }
                AddSavedShotWithMove();
                OnFreeKicksShotDone();
            }
        }

        private void AddSavedShotWithMove()
        {
            if (HasValidLastMove())
            {
                AddOneShot(savedShotsByMove, LastMove());
            }
        }

        /// <summary>
        /// Clears the pending move so a later shot without a move of its own is not tallied against
        /// the old one. It is called by the goal, miss and unsaved callbacks and by a counted save.
        /// </summary>
        private void OnFreeKicksShotDone()
        {
            Log("---------------------------------------------------------------------------- ON SHOT DONE");
            lastSpecialMove = -1;
        }

        /// <summary>
        /// Counts a goal only for the player in penalty kicks, but clears the pending move whoever
        /// scored.
        /// </summary>
        public void OnGoal(bool isPlayer)
        {
            Log("Goal");
            if (isPlayer && type == GameplayManager.GameType.PenaltyKicks)
            {
                goalsScored++;
            }
            OnFreeKicksShotDone();
        }
        /// <summary>
        /// Target hits and misses are counted only outside penalty kicks.
        /// </summary>
        public void OnTargetMiss()
        {
            if (type != GameplayManager.GameType.PenaltyKicks)
            {
                Log("Target Miss");
                targetMisses++;
            }
        }
        public void OnTargetHit()
        {
            if (type != GameplayManager.GameType.PenaltyKicks)
            {
                Log("Target Hit");
                targetHits++;
            }
        }

        /// <summary>
        /// Changes no counter; its only effect is clearing the pending move.
        /// </summary>
        public void OnShotUnsaved()
        {
            if (type == GameplayManager.GameType.PenaltyKicks)
            {
                Log("Shot Unsaved");
            }
            OnFreeKicksShotDone();
        }

        /// <summary>
        /// Counted in every game type.
        /// </summary>
        public void OnWallHit()
        {
            Log("Wall Hit");
            wallHits++;
        }

        /// <summary>
        /// Builds an end-of-match report and hands it to Log. Besides this object's counters it
        /// reads several singletons: UI scores, server end-game status, skins, career, bot, player
        /// level and skill data. The report therefore shows whatever those hold at call time.
        /// </summary>
        public void LogData(BallObj currentBallStats)
        {
            if (type != GameplayManager.GameType.PenaltyKicks)
            {
                // Short striker summary, built only outside penalty kicks.
                Log("END REASON: " + endReason +
                " -- total: " + totalShots + " - successful: " + targetHits + " - failed: " + targetMisses + " - walls: " + wallHits +
                        " - tier: " + tierId +
                        "\nPLAYER SCORE: " + UIRoot.Instance.IngamePage.PlayerHits +
                        "\nOPPONENT SCORE: " + UIRoot.Instance.IngamePage.OpponentHits
                        );
            }
            // Built in every game type. Per-move lines cover only stop_fake, left_right, rabona
            // and panenka, so counts under other move keys are not printed. Career and bot values
            // are read only when their flag is set; otherwise "-" is printed.
            Log("END REASON: " + endReason +
                "\nGOALKEEPER" +
                "\n - received: " + totalReceivedShots +
                "\n - successful saves: " + savedShots +
                "\n - received hi power: " + totalReceivedShots_HiPower +
                "\n - saved hi power: " + savedShots_HiPower +
                "\n - received low power: " + totalReceivedShots_LowPower +
                "\n - saved low power: " + savedShots_LowPower +
                "\n - too early: " + missedSaves_TooEarly +
                "\n - too late: " + missedSaves_TooLate +
                "\n - wrong altitude: " + missedSaves_WrongAltitude +
                "\n - wrong direction: " + missedSaves_WrongDirection +

                "\n - received move [stop_fake] : " + GetReceivedShotsByMove(Soccer.Soccer.specialMoves.stop_fake) +
                "\n - received move [left_right] : " + GetReceivedShotsByMove(Soccer.Soccer.specialMoves.left_right) +
                "\n - received move [rabona] : " + GetReceivedShotsByMove(Soccer.Soccer.specialMoves.rabona) +
                "\n - received move [panenka] : " + GetReceivedShotsByMove(Soccer.Soccer.specialMoves.panenka) +

                "\n - saved move [stop_fake] : " + GetSavedShotsByMove(Soccer.Soccer.specialMoves.stop_fake) +
                "\n - saved move [left_right] : " + GetSavedShotsByMove(Soccer.Soccer.specialMoves.left_right) +
                "\n - saved move [rabona] : " + GetSavedShotsByMove(Soccer.Soccer.specialMoves.rabona) +
                "\n - saved move [panenka] : " + GetSavedShotsByMove(Soccer.Soccer.specialMoves.panenka) +

                "\n\nSTRIKER" +
                "\n - shots: " + totalShots +
                "\n - shots inside: " + totalShots_InsideGoalArea +
                "\n - successful shots: " + goalsScored +
                "\n - avg shot power: " + AvgShotPower.ToString() +
                "\n\n - triggered replays: " + triggeredReplays +

                "\n\nOPPONENT ID: " + opponentId +
                "\nTIER: " + tierId +
                "\nWON: " +
                ServerConnection.Instance.CurrentEndGameStatus.GetGameWon().ToString() +
                "\nPLAYER SCORE: " + UIRoot.Instance.IngamePage.PlayerHits +
                "\nOPPONENT SCORE: " + UIRoot.Instance.IngamePage.OpponentHits +
                "\nSKIN STRIKER: " + SoccerAnalyticsEvents.Instance.GetEquippedSkin(true) +
                "\nSKIN GOALKEEPER: " + SoccerAnalyticsEvents.Instance.GetEquippedSkin(false) +
                "\n\nCAREER" +
                "\n - is career match: " + GameManager.isInCareerMode +
                "\n - career medals won: " + (GameManager.isInCareerMode ? GameManager.Instance.CurrentCareerStageData.starsWon.ToString() : "-") +
                "\n - career stage: " + (GameManager.isInCareerMode ? GameManager.Instance.CurrentCareerStageData.ID.ToString() : "-") +
                "\n\nBOT DATA" +
                "\n - is bot match: " + (isBotMatch) +
                "\n - bot name: " + (isBotMatch ? FakeServer.Instance.botData.name : "-") +
                "\n - bot difficulty: " + (isBotMatch ? (FakeServer.Instance.botData.difficulty) : "-") +
                "\n - bot reason: " + (isBotMatch ? botMotivation : "-") +
                "\n" + "\nBALL STATS" + "\n - id: " + currentBallStats.ID + "\n - power: " + currentBallStats.SkillPower + "\n - accuracy: " + currentBallStats.SkillAccuracy + "\n - curve: " + currentBallStats.SkillCurve +
      "\n" + "\nPLAYER STATS" + "\n - level: " + PlayerData.Instance.userData.level + "\n - power: " + SkillsManager.Instance.GetSkillByType(SkillTypes.POWER).Level + "\n - accuracy: " + SkillsManager.Instance.GetSkillByType(SkillTypes.ACCURACY).Level + "\n - curve: " + SkillsManager.Instance.GetSkillByType(SkillTypes.CURVE).Level + "\n - goalkeeping: " + SkillsManager.Instance.GetSkillByType(SkillTypes.GLOVES).Level
                );
        }

        public string MatchId
        {
            get { return matchId; }
        }

        public bool IsBotMatch
        {
            get { return isBotMatch; }
        }

        /// <summary>
        /// Mean strength of the player's shots; e.g. shots of 0.6 and 0.9 give 1.5 / 2 = 0.75. With
        /// no shots it returns 0 instead of dividing by zero.
        /// </summary>
        public float AvgShotPower
        {
            get { return totalShots > 0 ? sumShotsPower / totalShots : 0.0f; }
        }

        public EndReason GetEndReason()
        {
            return endReason;
        }

        public string BotMotivation
        {
            get { return botMotivation; }
        }

        public int ShotsReceived
        {
            get { return totalReceivedShots; }
        }

        public int ShotsReceived_HiPower
        {
            get { return totalReceivedShots_HiPower; }
        }

        public int ShotsReceived_LowPower
        {
            get { return totalReceivedShots_LowPower; }
        }

        public int ShotsInsideGoalArea
        {
            get { return totalShots_InsideGoalArea; }
        }

        public int GoalsScored
        {
            get { return goalsScored; }
        }

        public int ShotsDone
        {
            get { return totalShots; }
        }

        public int SavedShots
        {
            get { return savedShots; }
        }

        public int SavedShotsHiPower
        {
            get { return savedShots_HiPower; }
        }

        public int SavedShotsLowPower
        {
            get { return savedShots_LowPower; }
        }

        public int MissedSaves_TooEarly
        {
            get { return missedSaves_TooEarly; }
        }

        public int MissedSaves_TooLate
        {
            get { return missedSaves_TooLate; }
        }

        public int MissedSaves_WrongAlitude
        {
            get { return missedSaves_WrongAltitude; }
        }

        public int MissedSaves_WrongDirection
        {
            get { return missedSaves_WrongDirection; }
        }

        public int TriggeredReplays
        {
            get { return triggeredReplays; }
        }

        public int WallHits
        {
            get { return wallHits; }
        }

        public int TargetHits
        {
            get { return targetHits; }
        }

        public int TargetMisses
        {
            get { return targetMisses; }
        }

        /// <summary>
        /// Returns 0 for a move not tallied since the last Clear.
        /// </summary>
        public int GetReceivedShotsByMove(Soccer.Soccer.specialMoves move)
        {
            if (receivedShotsByMove.ContainsKey(move))
            {
                return receivedShotsByMove[move];
            }
            else
            {
                return 0;
            }
        }

        public int GetSavedShotsByMove(Soccer.Soccer.specialMoves move)
        {
            if (savedShotsByMove.ContainsKey(move))
            {
                return savedShotsByMove[move];
            }
            else
            {
                return 0;
            }
        }

        private static void Log(string logStr)
        {
        }

        /// <summary>
        /// The missed-save counters are raised only by their own callbacks, in any game type, and
        /// never touch the pending move.
        /// </summary>
        public void OnTooEarly()
        {
            missedSaves_TooEarly++;
        }

        public void OnTooLate()
        {
            missedSaves_TooLate++;
        }

        /// <summary>
        /// Remembers a move for the next received shot; none and strong_shot are ignored and leave
        /// any earlier pending move in place.
        /// </summary>
        public void OnKicksSpecialMove(Soccer.Soccer.specialMoves specialMove)
        {
            if (specialMove == Soccer.Soccer.specialMoves.none || specialMove == Soccer.Soccer.specialMoves.strong_shot) return;
            lastSpecialMove = (int)specialMove;
        }

        /// <summary>
        /// Unlike OnGoal, this counts the player's goal in any game type; the pending move is
        /// cleared either way.
        /// </summary>
        public void OnKicksGoal(bool isPlayer, float strength)
        {
            Log("OnKicksGoal");
            if (isPlayer)
            {
                goalsScored++;
            }
            OnFreeKicksShotDone();
        }

        /// <summary>
        /// Its only effect is clearing the pending move.
        /// </summary>
        public void OnKicksMiss(bool isPlayer, PlayerShots.ShotData shotData)
        {
            OnFreeKicksShotDone();
        }

        public void OnReplay()
        {
            triggeredReplays++;
        }

        public void OnKicksWrongDirection()
        {
            missedSaves_WrongDirection++;
        }

        /// <summary>
        /// Too high and too low both feed the single wrong-altitude counter.
        /// </summary>
        public void OnKicksTooHigh()
        {
            missedSaves_WrongAltitude++;
        }

        public void OnKicksTooLow()
        {
            missedSaves_WrongAltitude++;
        }

        /// <summary>
        /// Maps the server's end type: opponent_disconnect becomes OpponentDisconnected, and every
        /// other value becomes NormalEnd.
        /// </summary>
        public void SetEndReason(soccer.game_ended.type_enum endType)
        {
            endReason = EndReason.NormalEnd;
            if (endType == soccer.game_ended.type_enum.opponent_disconnect)
            {
                endReason = EndReason.OpponentDisconnected;
            }
        }

        public void SetEndReason(EndReason reason)
        {
            endReason = reason;
        }

        /// <summary>
        /// Fills the id only when none is set, so an id stored earlier by OnBotMatchStart is kept.
        /// </summary>
        public void OnMatchMakingEnd(string matchId)
        {
            if(string.IsNullOrEmpty(this.matchId))
            {
                this.matchId = matchId;
            }
        }

        /// <summary>
        /// True for every type other than PenaltyKicks and Targets, which includes the -1 type that
        /// Clear leaves behind.
        /// </summary>
        public bool IsSpecialMatch()
        {
            return (type != GameplayManager.GameType.PenaltyKicks && type != GameplayManager.GameType.Targets);
        }
    }
}
