/*
 * Builds a randomized but plausible public profile for a bot opponent by filling a new user_data
 * from the bot's own information and the local player's stats. GenerateFakeUserData works out
 * shared inputs (difficulty, who won the last match, the level gap to the player and a base win
 * percentage) and then runs a fixed sequence of private generators, each writing one group of
 * fields. Later generators read fields written by earlier ones, so the order of calls matters.
 * Most values are tied to the real player's numbers, scaled by the level gap, so the bot looks
 * comparable to them. Every call draws from UnityEngine.Random, so the same inputs give different
 * profiles.
 */
using System.Collections.Generic;
using UnityEngine;

namespace soccer
{
    /// <summary>
    /// Used to create user_data_for bot which is then shown to players
    /// </summary>
    public static class BotProfileCreator
    {
        public static bool enableOpponentProfile = true;
        /// <summary>
        /// Returns a new profile for one bot. endGameStatus is read from the local player's side:
        /// any status other than Winner counts as a bot win. The header runs first because game
        /// stats read level, and game stats run before best shot and total winnings because those
        /// read games_played, goals_scored and games_won.
        /// </summary>
        public static user_data GenerateFakeUserData(BotRequiredInformations botInformations, GameManager.GameplayTypes gameplayType, ServerConnection.EndGameStatus endGameStatus, TierData tier)
        {
            PlayerData.UserData myUserData = PlayerData.Instance.userData;
            user_data botFakeUserData = new user_data();

            // Shifted by one so that the lowest enum value still adds to winPerc and to cup
            // probabilities.
            int botDifficulty = (int)botInformations.botDifficulty + 1;
            bool botWon = endGameStatus != ServerConnection.EndGameStatus.Winner;
            bool wasPenaltyKick = gameplayType == GameManager.GameplayTypes.Penaltykick;

            // Common
            float winPerc = UnityEngine.Random.Range(40, 55);
            // The integer Range(40, 55) gives 40–54, and each difficulty step adds 2, e.g. 47 + 2
            // * 3 = 53 percent.
            winPerc += botDifficulty * 2;
            int botLevel = botInformations.botLevel;
            // Positive when the bot outranks the player; it widens or narrows every stat copied
            // from the player.
            int levelGap = botLevel - myUserData.level;

            GenerateFakeUserDataHeader(botInformations, botFakeUserData, botDifficulty);
            GenerateFakeUserBallData(botInformations, botFakeUserData);
            GenerateFakeUserGameStats(botFakeUserData, myUserData, levelGap, winPerc, botWon);
            GenerateFakeUserBestShotData(botInformations.botLastMatchScore, botFakeUserData, botWon, wasPenaltyKick);
            GenerateFakeUserCareerData(botLevel, botFakeUserData);
            GenerateFakeUserAchievmentsData(botLevel, botFakeUserData);
            GenerateFakeUserRankRecord(botLevel, botFakeUserData, myUserData, levelGap);
            GenerateFakeUserTotalWinnings(botLevel, botFakeUserData, myUserData, levelGap, botWon, tier);
            return botFakeUserData;
        }

        private static void GenerateFakeUserDataHeader(BotRequiredInformations botInformations, user_data botFakeUserData, int botDifficulty)
        {
            botFakeUserData.level = botInformations.botLevel;
            botFakeUserData.display_name = botInformations.botName;
            botFakeUserData.user_id = botInformations.botId;

            // Integer Range(1, 100) yields 1–99, so about 70 of 99 draws keep the bot's own
            // country and the rest take a flag sprite's name as the code.
            if (UnityEngine.Random.Range(1, 100) <= 70)
            {
                botFakeUserData.country_code = botInformations.botCountryCode;
            }
            else
            {
                List<Sprite> countryFlags = Manager<UIData>.Get().CountryFlagList;
                int randIdx = UnityEngine.Random.Range(0, countryFlags.Count - 1);
                botFakeUserData.country_code = countryFlags[randIdx].name;
            }

            var specialEvents = Manager<SpecialEventsManager>.Get().GetAllEvents();
            // Each special event the bot is old enough for and that has been shown to users may
            // award a cup.
            foreach (KeyValuePair<int, SpecialEventDescription> cupsData in specialEvents)
            {
                if (cupsData.Value.HasBeenVisibleForUsers() && botInformations.botLevel >= cupsData.Value.minEntryLevel)
                {
                    product_info cupData = new product_info();
                    cupData.id = cupsData.Value.myCupItemId;

                    int newLevel = 0;
                    // Cup quantity is the number of consecutive successful rolls, up to three; the
                    // first failed roll stops the climb, and a failed first roll awards no cup.
                    for (int i = 0; i < 3; i++)
                    {
                        // The tier index is 1–3, so each further cup tier is harder to reach (see
                        // DeterminProbability).
                        int probability = DeterminProbability(botInformations.botLevel, botDifficulty, i + 1);
                        if (UnityEngine.Random.Range(0, 100) <= probability)
                        {
                            ++newLevel;
                        }
                        else
                        {
                            break;
                        }
                    }

                    if (newLevel > 0 && newLevel <= 3)
                    {
                        cupData.quantity = newLevel;
                        botFakeUserData.cups.Add(cupData);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the equipped ball id as text and picks a level from its category and the bot's
        /// level; an unknown ball keeps level 1.
        /// </summary>
        private static void GenerateFakeUserBallData(BotRequiredInformations botInformations, user_data botFakeUserData)
        {
            botFakeUserData.equipped_ball = botInformations.ballId.ToString();

            // Ball level
            int ballLevel = 1;
            BallObj ball = Manager<BallsManager>.Get().GetBall(botInformations.ballId);
            if (ball != null)
            {
                switch (ball.BallData.category)
                {
                    case BallJsonData.BallCategory.common:
                        ballLevel = GenerateStandardBallLevel(botInformations.botLevel);
                        break;
                    case BallJsonData.BallCategory.premium:
                        ballLevel = GeneratePremiumBallLevel(botInformations.botLevel);
                        break;
                    case BallJsonData.BallCategory.vip:
                        ballLevel = GenerateVipBallLevel(botInformations.botLevel);
                        break;
                    default:
                        ballLevel = 1;
                        break;
                }
            }
            botFakeUserData.equipped_ball_level = ballLevel;
        }

        /// <summary>
        /// Derives games, goals, wins and streaks from the player's totals, then corrects them so
        /// the numbers agree with each other and with the match that just ended.
        /// </summary>
        private static void GenerateFakeUserGameStats(user_data botFakeUserData, PlayerData.UserData playerData, int levelGap, float winPerc, bool botWon)
        {
            if (levelGap > 0)
            {
                int playerGamesPlayed = playerData.gamesPlayed;
                // With a gap of 3, Range(8, 10) gives 8 or 9, so 11–12 percent more games: 200
                // player games become 222 or 224.
                int gamesPlayedGapPercentage = UnityEngine.Random.Range(8, 10) + (levelGap);
                botFakeUserData.games_played = (int)(playerGamesPlayed + playerGamesPlayed * (gamesPlayedGapPercentage / 100f));

                gamesPlayedGapPercentage = UnityEngine.Random.Range(8, 15) + (levelGap);
                botFakeUserData.goals_scored = (int)(playerData.goals_scored + playerData.goals_scored * (gamesPlayedGapPercentage / 100f));
            }
            else
            {
                int playerGamesPlayed = playerData.gamesPlayed;
                int gamesPlayedGapPercentage = UnityEngine.Random.Range(-8, -10) + (levelGap);
                botFakeUserData.games_played = (int)(playerGamesPlayed + playerGamesPlayed * (gamesPlayedGapPercentage / 100f));

                gamesPlayedGapPercentage = UnityEngine.Random.Range(-8, -15) + (levelGap);
                botFakeUserData.goals_scored = (int)(playerData.goals_scored + playerData.goals_scored * (gamesPlayedGapPercentage / 100f));
            }

            // Kept at least 1 so games_won and the goals-per-game ratio in the best-shot step have
            // a non-zero base.
            if (botFakeUserData.games_played <= 0)
            {
                botFakeUserData.games_played = 1;
            }

            // At 50 percent and 222 games this gives 111 wins.
            botFakeUserData.games_won = (int)(winPerc * 0.01f * botFakeUserData.games_played);
            if (botWon && botFakeUserData.games_won < 1)
            {
                botFakeUserData.games_won = 1;
            }
            // From level 3 up, the win count is at least the bot's level.
            if (botFakeUserData.level >= 3 && botFakeUserData.games_won < botFakeUserData.level)
            {
                botFakeUserData.games_won = botFakeUserData.level;
            }
            // can't have all games won unless he was the winner of the last match too
            if (botFakeUserData.games_played == botFakeUserData.games_won && !botWon)
            {
                botFakeUserData.games_played = botFakeUserData.games_won + 1;
            }

            if (botWon)
            {
                // Range(0, 8) gives 0–7, so the current streak is 1–8, capped at the number of
                // wins.
                botFakeUserData.win_streak = 1 + UnityEngine.Random.Range(0, 8);
                if (botFakeUserData.win_streak > botFakeUserData.games_won)
                {
                    botFakeUserData.win_streak = botFakeUserData.games_won;
                }
            }
            else
            {
                botFakeUserData.win_streak = 0;
            }

            // The cast truncates before the integer halving: 111 wins give 2 * 111^0.33 ≈ 9.46,
            // plus a player best of 6 is 15.46, cut to 15, halved to 7.
            botFakeUserData.best_win_streak = (int)(2f * UnityEngine.Mathf.Pow((float)botFakeUserData.games_won, 0.33f) + PlayerData.Instance.userData.best_win_streak) / 2;
            // A bot that has won every game has one unbroken streak equal to all its wins.
            if (botFakeUserData.games_won == botFakeUserData.games_played)
            {
                botFakeUserData.win_streak = botFakeUserData.games_won;
                botFakeUserData.best_win_streak = botFakeUserData.games_won;
            }

            // The best streak can't exceed total wins and can't be shorter than the current
            // streak.
            if (botFakeUserData.best_win_streak > botFakeUserData.games_won)
            {
                botFakeUserData.best_win_streak = botFakeUserData.games_won;
            }
            else if (botFakeUserData.best_win_streak < botFakeUserData.win_streak)
            {
                botFakeUserData.best_win_streak = botFakeUserData.win_streak;
            }
            if (botFakeUserData.win_streak != botFakeUserData.best_win_streak)
            {
                // Two separate streaks need more wins than their sum allows, so the best streak is
                // folded into the current one.
                if (botFakeUserData.win_streak + botFakeUserData.best_win_streak > botFakeUserData.games_won)
                {
                    botFakeUserData.best_win_streak = botFakeUserData.win_streak;
                }

                // With exactly one loss, which must be the match just lost, all earlier wins form
                // one run, so the best streak equals games_won.
                if (!botWon && botFakeUserData.best_win_streak > 0 && botFakeUserData.games_won == botFakeUserData.games_played - 1)
                {
                    botFakeUserData.best_win_streak = botFakeUserData.games_won;
                }
            }
			
        }

        /// <summary>
        /// Estimates lifetime winnings from wins times a per-game value that rises with bot level,
        /// then limits it by the player's winnings and rounds down to hundreds.
        /// </summary>
        private static void GenerateFakeUserTotalWinnings(int botLevel, user_data botFakeUserData, PlayerData.UserData playerData, int levelGap, bool botWon, TierData tier)
        {
            const float GAMES_OF_THIS_TIER_PROBABILITY = 35f;
            const float TOTAL_WINNINGS_MAX = 1613f;
            const float SIGMOID_SPREAD = 4f;

            // Near zero well below level 35 and near one well above it: level 35 gives 0.5, level
            // 20 about 0.023.
            float filterValue = GenerateFermiDistributionValue(botLevel, GAMES_OF_THIS_TIER_PROBABILITY, SIGMOID_SPREAD);
            float averageValuePerGame = 1 + (filterValue * TOTAL_WINNINGS_MAX);

            // Round to 1000
            int roundAverageValuePerGame = ((int)averageValuePerGame) * 1000;

            // Total wining generation
            ulong botTotalWinnings = 0;
            if (botWon)
            {
                // A bot that just won also counts the pot of the current tier, twice its entry
                // fee.
                botTotalWinnings = (ulong)(botFakeUserData.games_won * roundAverageValuePerGame + tier.entryFee * 2);
            }
            else //lost
            {
                botTotalWinnings = (ulong)(botFakeUserData.games_won * roundAverageValuePerGame);
            }

            // Usual gap between users existing games and wins - this is just safety limit for bots
            // that is causing penalty to too high chances for winning
            if (levelGap > 0)
            {
                int totalWinningsMaxGapPercentage = UnityEngine.Random.Range(8, 10) + (levelGap);
                // The bot's winnings are capped at the player's total plus a level-gap percentage;
                // below the player's level the percentage is negative, so the cap sits under the
                // player's total.
                ulong totalWinningsGapPercentage = (ulong)(playerData.total_winnings + playerData.total_winnings * (totalWinningsMaxGapPercentage / 100f));
                if (botTotalWinnings > totalWinningsGapPercentage)
                {
                    botTotalWinnings = totalWinningsGapPercentage;
                }
            }
            else
            {
                int totalWinningsMaxGapPercentage = UnityEngine.Random.Range(-8, -10) + (levelGap);
                ulong totalWinningsGapPercentage = (ulong)(playerData.total_winnings + playerData.total_winnings * (totalWinningsMaxGapPercentage / 100f));
                if (botTotalWinnings > totalWinningsGapPercentage)
                {
                    botTotalWinnings = totalWinningsGapPercentage;
                }
            }

            // Limit for the low win amounts (less than 5)
            if (botFakeUserData.games_won <= 5)
            {
                // With five or fewer wins the previous estimate is replaced by two entry fees per
                // win.
                botTotalWinnings = (ulong)(tier.entryFee * 2 * botFakeUserData.games_won);
            }

            // Round to 100
            ulong rest = botTotalWinnings % 100;
            // E.g. 1234567 keeps 1234500.
            botFakeUserData.total_winnings = botTotalWinnings - rest;
        }

        /// <summary>
        /// Picks a best shooting score near the player's, bounded below by the goals-per-game
        /// ratio, and never below the score of the match just played.
        /// </summary>
        private static void GenerateFakeUserBestShotData(int botLastMatchScore, user_data botFakeUserData, bool botWon, bool wasPenaltyKick)
        {
            // Scale to users score
            int botBestShotScore = 50;
            // Unless the player's best starts with "0", it must parse as an integer; it is raised
            // by 0–9 percent, e.g. 40 becomes 40–43.
            if (!PlayerData.Instance.userData.best_result_shooting.StartsWith("0"))
            {
                botBestShotScore = (int)(int.Parse(PlayerData.Instance.userData.best_result_shooting) * (1 + 0.01f * UnityEngine.Random.Range(0, 10)));
            }


            // Generate new one
            int generatedScore = UnityEngine.Random.Range(25, botBestShotScore);
            // Should not be lower than bot's goals/games ratio
            float goalsGamesRatio = (float)botFakeUserData.goals_scored / (float)botFakeUserData.games_played;
            // Relies on games_played being at least 1, which the game-stats step ensures.
            int proposedBestScore = UnityEngine.Mathf.Clamp((int)(goalsGamesRatio * 2.5f), 25, botBestShotScore);

            int bestShotScore = UnityEngine.Mathf.Max(generatedScore, proposedBestScore);
            // No wins, or a single win that is this penalty-kick match, means no recorded best
            // shot yet.
            bestShotScore = (bestShotScore == 0 || (botFakeUserData.games_won == 0) || (botFakeUserData.games_won == 1 && botWon && wasPenaltyKick)) ? 0 : bestShotScore;

            if (bestShotScore >= 75)
            {
                // Scores of 75 or more are pulled down to 71–75.
                bestShotScore = 75 - UnityEngine.Random.Range(0, 5);
            }

            // This can replace the zero from above: with a single game played the best shot is
            // exactly the last match's score.
            if (bestShotScore < botLastMatchScore || botFakeUserData.games_played == 1)
            {
                bestShotScore = botLastMatchScore;
            }

            botFakeUserData.best_shots = bestShotScore.ToString();
        }

        /// <summary>
        /// Below the unlock level the bot stays on stage 1 with no stars; above it the stage
        /// averages one near the player's stage and one scaled from bot level.
        /// </summary>
        private static void GenerateFakeUserCareerData(int botLevel, user_data botFakeUserData)
        {
            int botStageID = 1;
            int botTotalStarsCount = 0;

            CareerManager careerManager = CareerManager.Instance;
            if (botFakeUserData.level >= CareerManager.CAREER_UNLOCK_LEVEL)
            {
				// Player stage 20 with Range(-5, 5) gives 15–24; with level 10 the level-based
				// stage is 25–32, and the average of, say, 20 and 28 is 24.
				int stageBasedOnPlayerData = CareerManager.Instance.GetCurrentStageId() + UnityEngine.Random.Range(-5, 5);
                stageBasedOnPlayerData = UnityEngine.Mathf.Clamp(stageBasedOnPlayerData, 1, careerManager.GetCareerMaxStageID());

                int stageBasedOnBotLevel = (int)((botLevel) * (UnityEngine.Random.Range(2.5f, 3.2f)));
                stageBasedOnBotLevel = UnityEngine.Mathf.Clamp(stageBasedOnBotLevel, 1, careerManager.GetCareerMaxStageID());

                botStageID = (stageBasedOnPlayerData + stageBasedOnBotLevel) / 2;
                botStageID = UnityEngine.Mathf.Clamp(botStageID, 1, careerManager.GetCareerMaxStageID());

                float starsPerStageFactor = UnityEngine.Random.Range(1.5f, 2.5f);
                // Roughly 1.5 to 2.5 stars per stage reached.
                botTotalStarsCount = (int)(botStageID * starsPerStageFactor);
                // Make sure stars are always above chapter gate
                int chapterId = careerManager.GetStageData(botStageID).chapterID;
                int chapterRequiredStars = careerManager.GetChapterData(chapterId).requiredStars;
                // If stars fall short of what the stage's chapter requires, the count is lifted to
                // that requirement plus 1–3 stars per stage index inside the chapter.
                if (chapterRequiredStars > botTotalStarsCount)
                {
                    botTotalStarsCount = chapterRequiredStars;
                    // add additional amount of stars if far from the end
                    int stageIndexOfChapter = careerManager.GetStageData(botStageID).stageIndexOfChapter;
                    botTotalStarsCount += (stageIndexOfChapter * UnityEngine.Random.Range(1, 4));
                }
            }

            botFakeUserData.career_stage = botStageID;
            botFakeUserData.career_stars = botTotalStarsCount;
        }

        /// <summary>
        /// Picks an achievement count from bot level and stores the indices 0 to count - 1 as the
        /// bot's achievements.
        /// </summary>
        private static void GenerateFakeUserAchievmentsData(int botLevel, user_data botFakeUserData)
        {
            int botAchievementCount = 1;
            if (botLevel <= 5)
            {
                botAchievementCount = (int)(botLevel * UnityEngine.Random.Range(2.4f, 3.4f));
            }
            else if (botLevel <= 10)
            {
                // Level 8 gives 22–24 achievements.
                botAchievementCount = (int)(botLevel * UnityEngine.Random.Range(2.8f, 3.0f));
            }
            else if (botLevel <= 15)
            {
                botAchievementCount = (int)(botLevel * UnityEngine.Random.Range(2.2f, 2.8f));
            }
            else
            {
                botAchievementCount = (int)(botLevel * UnityEngine.Random.Range(1.8f, 2.0f));
            }
            // Bounded below by 5 and above by the total achievement count less 5–14, so the bot
            // never appears to hold them all.
            botAchievementCount = UnityEngine.Mathf.Clamp(botAchievementCount, 5, AchievementsManager.Instance.GetTotalAchievementsCount(false) - UnityEngine.Random.Range(5, 15));

            // The lowest levels override the clamp: 0, 1, or 2–3 achievements.
            if (botLevel == 1)
            {
                botAchievementCount = 0;
            }
            else if (botLevel == 2)
            {
                botAchievementCount = 1;
            }
            else if (botLevel == 3)
            {
                botAchievementCount = UnityEngine.Random.Range(2, 4);
            }

            for (int index = 0; index < botAchievementCount; ++index)
            {
                botFakeUserData.achievements_data.Add(index);
            }
        }

        /// <summary>
        /// Gives bots from level 5 up a best country and global rank that shrinks (improves) as
        /// level rises, nudged by the player's own best rank.
        /// </summary>
        private static void GenerateFakeUserRankRecord(int botLevel, user_data botFakeUserData, PlayerData.UserData playerData, int levelGap)
        {
            //---- Country rank
            // Levels below 5 don't have any rank record
            if (botLevel < 5)
            {
                botFakeUserData.best_rank_country = 0;
            }
            else
            {
                int startV = 30000;
                if (botLevel > 60)
                {
                    startV = 300;
                }
                else if (botLevel > 40)
                {
                    startV = 6000;
                }
                // Level 20 gives 100 + 30000 / 20 = 1600; above level 40 and 60 smaller bases keep
                // top bots near the front.
                int positionBasedOnBotLevel = 100 + startV / botLevel;

                if (playerData.best_rank_country > 0)
                {
                    // A player best of 5000 moves the position by up to ±50.
                    positionBasedOnBotLevel += (int)UnityEngine.Random.Range(-playerData.best_rank_country / 100f, playerData.best_rank_country / 100f);
                }

                positionBasedOnBotLevel = UnityEngine.Mathf.Clamp(positionBasedOnBotLevel, 100, 150000);

                // add randomness
                positionBasedOnBotLevel += UnityEngine.Random.Range(5, 50);
                botFakeUserData.best_rank_country = positionBasedOnBotLevel;
            }

            //---- Global rank
            // Levels below 5 don't have any rank record
            if (botLevel < 5)
            {
                botFakeUserData.best_rank_global = 0;
            }
            else
            {
                int startV = 1800000;
                if (botLevel > 60)
                {
                    startV = 18000;
                }
                else if (botLevel > 40)
                {
                    startV = 240000;
                }
                // Level 20 gives 100 + 1800000 / 20 = 90100; level 50 gives 100 + 240000 / 50 =
                // 4900.
                int positionBasedOnBotLevel = 100 + startV / botLevel;

                if (playerData.best_rank_global > 0)
                {
                    // The player's global rank moves the position by up to a thousandth of it
                    // either way.
                    positionBasedOnBotLevel += (int)UnityEngine.Random.Range(-playerData.best_rank_global / 1000f, playerData.best_rank_global / 1000f);
                }

                positionBasedOnBotLevel = UnityEngine.Mathf.Clamp(positionBasedOnBotLevel, 100, 770000);

                // add randomness
                positionBasedOnBotLevel += UnityEngine.Random.Range(5, 100);
                botFakeUserData.best_rank_global = positionBasedOnBotLevel;
            }
        }

        /// <summary>
        /// Logistic step: returns 0.5 at the threshold and approaches 0 below and 1 above; a spread
        /// of zero makes it a hard 0 or 1 step.
        /// </summary>
        private static float GenerateFermiDistributionValue(float value, float thresholdValue, float spread)
        {
            // NOTE: Use this for logistic filter which should be high pass, so all lower values are zero, and filter is above thresholdValue.
            // NOTE: If spread is low, filter is getting closer to sharp filter.
            // In this case, the function is Fermi-Dirac distribution
            if (spread == 0)
            {
                return value >= thresholdValue ? 1 : 0;
            }

            return 1 / (1 + UnityEngine.Mathf.Exp((thresholdValue - value) / spread));
        }

        /// <summary>
        /// Integer Range excludes its upper bound, so these branches give 1–2, 2–3 and 2–4 for bots
        /// above level 15.
        /// </summary>
        private static int GenerateVipBallLevel(int botLevel)
        {
            int ballLevel = 1;
            if (botLevel <= 15)
            {
                ballLevel = 1;
            }
            else if (botLevel <= 20)
            {
                ballLevel = UnityEngine.Random.Range(1, 3);
            }
            else if (botLevel <= 30)
            {
                ballLevel = UnityEngine.Random.Range(2, 4);
            }
            else
            {
                ballLevel = UnityEngine.Random.Range(2, 5);
            }

            return ballLevel;
        }

        /// <summary>
        /// Standard balls level fastest: 1 up to level 2, then 1–2, 2–3, 3–4, 4–5, and always 5
        /// above level 30.
        /// </summary>
        private static int GenerateStandardBallLevel(int botLevel)
        {
            int ballLevel = 1;
            if (botLevel <= 2)
            {
                ballLevel = 1;
            }
            else if (botLevel <= 5)
            {
                ballLevel = UnityEngine.Random.Range(1, 3);
            }
            else if (botLevel <= 10)
            {
                ballLevel = UnityEngine.Random.Range(2, 4);
            }
            else if (botLevel <= 15)
            {
                ballLevel = UnityEngine.Random.Range(3, 5);
            }
            else if (botLevel <= 30)
            {
                ballLevel = UnityEngine.Random.Range(4, 6);
            }
            else
            {
                ballLevel = 5;
            }

            return ballLevel;
        }

        /// <summary>
        /// Premium balls stay fixed at 1 or 2 up to level 10, then 2–3, 3–4, and above level 20
        /// level 5 on 21 of 100 rolls, otherwise 4.
        /// </summary>
        private static int GeneratePremiumBallLevel(int botLevel)
        {
            int ballLevel = 1;

            if (botLevel <= 5)
            {
                ballLevel = 1;
            }
            else if (botLevel <= 10)
            {
                ballLevel = 2;
            }
            else if (botLevel <= 15)
            {
                ballLevel = UnityEngine.Random.Range(2, 4);
            }
            else if (botLevel <= 20)
            {
                ballLevel = UnityEngine.Random.Range(3, 5);
            }
            else
            {
                // Range(0, 100) yields 0–99, so values 0–20 are 21 outcomes.
                if (UnityEngine.Random.Range(0, 100) <= 20)
                {
                    ballLevel = 5;
                }
                else
                {
                    ballLevel = 4;
                }
            }

            return ballLevel;
        }

        // NOTE: Higher the level, higher probability
        private static int DeterminProbability(int botLevel, int botDifficulty, int taskDifficulty)
        {
            int probability = 0;
            const int BASE_VALUE = 40;
            const int BOT_FACTOR = 8;

            // NOTE: Higher level, higher probablity
            probability = (int)(BASE_VALUE * (1f / taskDifficulty) + botLevel / 3f + BOT_FACTOR * botDifficulty);
            // Capped at 80, so even strong bots can fail each tier roll.
            probability = UnityEngine.Mathf.Clamp(probability, 0, 80);
            
            return probability;
        }
    }
}
