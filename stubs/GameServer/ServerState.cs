using soccer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public class User
    {
        public string Id;
        public string Token;
        public string DisplayName;
        public string CountryCode = "US";
        public int Level = 1;
        public int Soft = 500;
        public int Hard = 10;
        public int GamesPlayed;
        public int GamesWon;
        public int GoalsScored;
        public int WinStreak;
        public int BestWinStreak;
        public ulong TotalWinnings;
        public bool FirstLogin = true;
        public Dictionary<int, string> Equipped = new Dictionary<int, string>();
        public Dictionary<int, string> BackWriting = new Dictionary<int, string>();
        public Dictionary<int, int> CareerStars = new Dictionary<int, int>();
    }

    // What the stand-in keeps: users (guests), sessions, bot matches, queues, paid transactions.
    public class ServerState
    {
        private readonly object gate = new object();
        private readonly Dictionary<string, User> usersByToken = new Dictionary<string, User>();
        private readonly Dictionary<string, User> usersById = new Dictionary<string, User>();
        private readonly Dictionary<string, ClientSession> online = new Dictionary<string, ClientSession>();
        private readonly Dictionary<string, int> botMatchTier = new Dictionary<string, int>();
        private readonly Dictionary<string, ClientSession> waiting = new Dictionary<string, ClientSession>();
        private readonly Dictionary<ClientSession, enter_game_queue_request> queued = new Dictionary<ClientSession, enter_game_queue_request>();
        private readonly HashSet<ulong> paidTransactions = new HashSet<ulong>();
        private readonly Random random = new Random();
        private readonly int configVersion;

        public ServerState(int configVersion)
        {
            this.configVersion = configVersion;
        }

        public void MarkPaid(ulong transactionId)
        {
            lock (gate)
                paidTransactions.Add(transactionId);
        }

        public void Disconnected(ClientSession session)
        {
            lock (gate)
            {
                LeaveQueue(session);
                QuitMatch(session);
                if (session.User != null && online.TryGetValue(session.User.Id, out ClientSession current) && current == session)
                    online.Remove(session.User.Id);
            }
        }

        public void Handle(ClientSession session, req request)
        {
            Console.WriteLine("<- " + request.type + (session.User != null ? " from " + session.User.Id : string.Empty));
            lock (gate)
            {
                if (session.User == null && request.type != req.type_enum.CREATE_SESSION)
                    return;
                switch (request.type)
                {
                    case req.type_enum.CREATE_SESSION:
                        CreateSession(session, request.create_session_data);
                        break;
                    case req.type_enum.PING:
                        session.Send(new req { type = req.type_enum.PING_RESPONSE, pang_data = request.ping_data, rtt_data = request.ping_data != null ? request.ping_data.player_rtt : 0f });
                        break;
                    case req.type_enum.REQ_SERVER_TIME:
                        session.Send(new req { type = req.type_enum.SERVER_TIME_RESPONSE, server_timestamp = Now() });
                        break;
                    case req.type_enum.GET_USER_INFO:
                        UserInfo(session, request.user_info_request_data);
                        break;
                    case req.type_enum.GET_LEADERBOARD_INFO:
                        session.Send(new req { type = req.type_enum.GET_LEADERBOARD_RESPONSE, get_leaderboard_response_data = Leaderboard(usersById.Values) });
                        break;
                    case req.type_enum.FRIENDS_REQUEST:
                        session.Send(new req { type = req.type_enum.GET_FRIENDS_RESPONSE });
                        break;
                    case req.type_enum.SEND_EQUIPPED:
                        session.User.Equipped[request.equipped_items_slot] = request.equipped_items_data;
                        break;
                    case req.type_enum.UPDATE_BACK_WRITING:
                        session.User.BackWriting[request.equipped_items_slot] = request.equipped_items_data;
                        break;
                    case req.type_enum.ENTER_GAME_QUEUE:
                        EnterGameQueue(session, request.enter_game_queue_request_data);
                        break;
                    case req.type_enum.BOT_MATCH_END:
                        BotMatchEnd(session, request.bot_match_end_data);
                        break;
                    case req.type_enum.REQ_VALIDATE_TRANSACTION:
                        ValidateTransaction(session, request.validate_transaction_request_data);
                        break;
                    case req.type_enum.REQ_UPGRADE_GUEST:
                        session.Send(new req { type = req.type_enum.UPGRADE_GUEST_RESPONSE, upgrade_guest_response_data = new upgrade_guest_result { result = upgrade_guest_result.result_enum.RESULT_FAIL } });
                        break;
                    case req.type_enum.SEASONAL_LEADERBOARD_INFO:
                        SeasonalLeaderboard(session);
                        break;
                    case req.type_enum.SEASONAL_LEADERBOARD_COUNTRY_INFO:
                        TopContributors(session, request.seasonal_leaderboard_country_code);
                        break;
                    case req.type_enum.REQUEST_MATCH:
                        RequestMatch(session, request.request_match_data);
                        break;
                    case req.type_enum.DECLINE_MATCH_REQUEST:
                        DeclineMatch(session, request.decline_match_request_data);
                        break;
                    case req.type_enum.SHOT_TAKEN:
                        if (session.Match != null)
                            session.Match.ShotTaken(session, request);
                        break;
                    case req.type_enum.END_TURN:
                        if (session.Match != null && session.Match.TurnEnded(session, request.turn_end_data, request.rtt_data))
                            EndMatch(session.Match);
                        break;
                    case req.type_enum.CHAT_MESSAGE:
                        if (session.Match != null && request.chat_message_data != null)
                            session.Match.Opponent(session).Send(new req { type = req.type_enum.CHAT_MESSAGE_OUTSIDE_GAME, chat_message_notification_data = new chat_message_notification { message_category = request.chat_message_data.message_category, message_type = request.chat_message_data.message_type } });
                        break;
                    case req.type_enum.REQ_MINIMIZE_GAME:
                        if (session.Match != null && request.minimize_game_data != null)
                            session.Match.Opponent(session).Send(new req { type = req.type_enum.SERVER_MINIMIZED, minimize_game_data = new minimize_game { pause = request.minimize_game_data.pause } });
                        break;
                    case req.type_enum.REQ_QUIT_MATCH:
                    case req.type_enum.GAME_ABORT:
                        LeaveQueue(session);
                        QuitMatch(session);
                        break;
                    default:
                        break;
                }
            }
        }

        public static ulong Now()
        {
            return (ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        private static bool IsGuestRealm(create_session.realm_enum realm)
        {
            return realm == create_session.realm_enum.GUEST_REALM || realm == create_session.realm_enum.GUEST
                || realm == create_session.realm_enum.Guest || realm == create_session.realm_enum.deviceid;
        }

        private void CreateSession(ClientSession session, create_session data)
        {
            if (data == null || !IsGuestRealm(data.realm))
            {
                session.Send(new req { type = req.type_enum.CLIENT_DISCONNECT, disconnect_data = new disconnect { reason = disconnect.reason_enum.LOGIN_PROBLEM } });
                return;
            }
            string token = !string.IsNullOrEmpty(data.authentication_token) ? data.authentication_token : data.openuid;
            User user;
            if (string.IsNullOrEmpty(token) || !usersByToken.TryGetValue(token, out user))
            {
                user = new User { Id = Guid.NewGuid().ToString(), Token = string.IsNullOrEmpty(token) ? Guid.NewGuid().ToString() : token };
                user.DisplayName = "Guest" + (usersById.Count + 1);
                if (data.locale != null && !string.IsNullOrEmpty(data.locale.region_code) && data.locale.region_code.Length >= 2)
                    user.CountryCode = data.locale.region_code.Substring(data.locale.region_code.Length - 2).ToUpperInvariant();
                usersByToken[user.Token] = user;
                usersById[user.Id] = user;
            }
            if (online.TryGetValue(user.Id, out ClientSession previous) && previous != session)
                previous.Send(new req { type = req.type_enum.CLIENT_DISCONNECT, disconnect_data = new disconnect { reason = disconnect.reason_enum.SECONDARY_CONN_KILLS_FIRST } });
            online[user.Id] = session;
            session.User = user;
            session.ClientVersion = data.client_version;

            session_state state = new session_state
            {
                user_id = user.Id,
                server_timestamp = Now(),
                latest_configuration = configVersion,
                is_first_login_ever = user.FirstLogin,
                tutorial_data = new tutorial_status(),
                career_status = CareerStatus(user),
                shop_card_data = new shop_cards(),
                free_coins_bonus = new free_coins_bonus(),
                competition_id = (uint)(DateTime.UtcNow.DayOfYear / 7 + 1),
                seconds_to_competition_end = SecondsToWeekEnd()
            };
            foreach (KeyValuePair<int, string> item in user.Equipped)
                state.equipped_items.Add(new customization_info { slot_id = item.Key, equipped_items = item.Value });
            foreach (KeyValuePair<int, string> item in user.BackWriting)
                state.back_writing.Add(new customization_info { slot_id = item.Key, equipped_items = item.Value });
            user.FirstLogin = false;
            session.Send(new req { type = req.type_enum.SESSION_STATE_RESPONSE, session_state_data = state });
            SendWallet(session, user, 0, 0);
        }

        private static int SecondsToWeekEnd()
        {
            DateTime now = DateTime.UtcNow;
            int days = ((int)DayOfWeek.Monday - (int)now.DayOfWeek + 7) % 7;
            DateTime end = now.Date.AddDays(days == 0 ? 7 : days);
            return (int)(end - now).TotalSeconds;
        }

        private static void SendWallet(ClientSession session, User user, int softDelta, int hardDelta)
        {
            session.Send(new req { type = req.type_enum.USER_INFO_UPDATE, user_info_update_data = new user_info_update { type = user_info_update.type_enum.soft_currency, delta_amount = softDelta, final_amount = user.Soft } });
            session.Send(new req { type = req.type_enum.USER_INFO_UPDATE, user_info_update_data = new user_info_update { type = user_info_update.type_enum.hard_currency, delta_amount = hardDelta, final_amount = user.Hard } });
        }

        private static career_status_data CareerStatus(User user)
        {
            career_status_data data = new career_status_data { lives = 5, max_lives = 5 };
            foreach (KeyValuePair<int, int> stage in user.CareerStars.OrderBy(s => s.Key))
                data.stages.Add(new career_stage { id = stage.Key, status = stage.Value });
            return data;
        }

        private static user_data UserData(User user)
        {
            user_data data = new user_data
            {
                user_id = user.Id,
                display_name = user.DisplayName,
                country_code = user.CountryCode,
                level = user.Level,
                total_winnings = user.TotalWinnings,
                games_played = user.GamesPlayed,
                games_won = user.GamesWon,
                goals_scored = user.GoalsScored,
                win_streak = user.WinStreak,
                best_win_streak = user.BestWinStreak,
                best_shots = string.Empty,
                career_stage = user.CareerStars.Count > 0 ? user.CareerStars.Keys.Max() : 0,
                career_stars = user.CareerStars.Values.Sum(),
            };
            foreach (KeyValuePair<int, string> item in user.Equipped)
                data.equipped_items.Add(new customization_info { slot_id = item.Key, equipped_items = item.Value });
            return data;
        }

        private void UserInfo(ClientSession session, string userId)
        {
            req response = new req { type = req.type_enum.USER_INFO_RESPONSE, user_info_request_data = userId };
            if (userId != null && usersById.TryGetValue(userId, out User user))
                response.user_info_response_data = UserData(user);
            session.Send(response);
        }

        private static List<leaderboard_entry> Leaderboard(IEnumerable<User> users)
        {
            List<leaderboard_entry> entries = new List<leaderboard_entry>();
            uint rank = 1;
            foreach (User user in users.Where(u => u.GamesPlayed > 0).OrderByDescending(u => u.TotalWinnings))
                entries.Add(new leaderboard_entry { user_id = user.Id, facebook_id = string.Empty, display_name = user.DisplayName, country_code = user.CountryCode, level = user.Level, rank = rank++, winnings = user.TotalWinnings });
            return entries;
        }

        private List<leaderboard_country_entry> CountryLeaderboard()
        {
            List<leaderboard_country_entry> entries = new List<leaderboard_country_entry>();
            uint rank = 1;
            foreach (IGrouping<string, User> country in usersById.Values.Where(u => u.GamesPlayed > 0).GroupBy(u => u.CountryCode).OrderByDescending(g => g.Sum(u => (decimal)u.TotalWinnings)))
                entries.Add(new leaderboard_country_entry { country_code = country.Key, rank = rank++, winnings = (ulong)country.Sum(u => (decimal)u.TotalWinnings) });
            return entries;
        }

        private void SeasonalLeaderboard(ClientSession session)
        {
            seasonal_leaderboard_response response = new seasonal_leaderboard_response { country_leaderboard = CountryLeaderboard() };
            response.user_leaderboard = response.country_leaderboard.FirstOrDefault(c => c.country_code == session.User.CountryCode);
            session.Send(new req { type = req.type_enum.GET_SEASONAL_LEADERBOARD_RESPONSE, seasonal_leaderboard_response_data = response });
        }

        private void TopContributors(ClientSession session, string countryCode)
        {
            seasonal_leaderboard_country_result result = new seasonal_leaderboard_country_result { country_code = countryCode };
            result.top_contributors = Leaderboard(usersById.Values.Where(u => u.CountryCode == countryCode));
            session.Send(new req { type = req.type_enum.GET_SEASONAL_LEADERBOARD_COUNTRY, seasonal_leaderboard_country_response_data = result });
        }

        private void EnterGameQueue(ClientSession session, enter_game_queue_request data)
        {
            if (data == null)
                return;
            if (data.game_type == enter_game_queue_request.game_type_enum.BOT)
            {
                string matchId = Guid.NewGuid().ToString();
                botMatchTier[matchId] = data.tier_id;
                User user = session.User;
                float winRate = user.GamesPlayed > 0 ? (float)user.GamesWon / user.GamesPlayed : 0.5f;
                string difficulty = winRate > 0.75f ? "hard" : winRate < 0.25f ? "easy" : "medium";
                bot_match_start start = new bot_match_start { match_id = matchId, type = difficulty, weather_condition = "sunny", position_pattern = random.Next(0, 2), motivation = "queue" };
                session.Send(new req { type = req.type_enum.BOT_MATCH_START_RESPONSE, bot_match_start_data = start, stat_data = random.Next(100000, 999999).ToString() });
            }
            else
            {
                session.Send(new req { type = req.type_enum.ENTER_GAME_QUEUE_RESPONSE, enter_game_queue_response_data = new enter_game_queue_result { result = enter_game_queue_result.result_enum.SUCCESS } });
                LeaveQueue(session);
                string key = data.is_challenge && data.opponent_id != null
                    ? string.Join("|", new[] { session.User.Id, data.opponent_id }.OrderBy(id => id, StringComparer.Ordinal))
                    : "tier " + data.tier_id;
                if (waiting.TryGetValue(key, out ClientSession other) && other.User != session.User)
                {
                    enter_game_queue_request otherRequest = queued[other];
                    LeaveQueue(other);
                    Match match = new Match(other, otherRequest, session, data);
                    other.Match = match;
                    session.Match = match;
                    match.Start(random, TimeUp);
                }
                else
                {
                    waiting[key] = session;
                    queued[session] = data;
                }
            }
        }

        private void LeaveQueue(ClientSession session)
        {
            if (!queued.Remove(session))
                return;
            foreach (KeyValuePair<string, ClientSession> entry in waiting.Where(w => w.Value == session).ToList())
                waiting.Remove(entry.Key);
        }

        private void TimeUp(Match match)
        {
            lock (gate)
            {
                if (!match.Over && match.TargetRace)
                    EndMatch(match);
            }
        }

        private void QuitMatch(ClientSession session)
        {
            Match match = session.Match;
            if (match == null)
                return;
            if (!match.Over)
            {
                match.End(session);
                Record(match.Opponent(session).User, true, 0);
                Record(session.User, false, 0);
            }
            match.Players[0].Match = null;
            match.Players[1].Match = null;
        }

        private void EndMatch(Match match)
        {
            match.End(null);
            for (int i = 0; i < 2; i++)
            {
                Record(match.Players[i].User, match.Points[i] > match.Points[1 - i], match.Points[i]);
                match.Players[i].Match = null;
            }
        }

        private static void Record(User user, bool won, int goals)
        {
            user.GamesPlayed++;
            user.GoalsScored += goals;
            if (won)
            {
                user.GamesWon++;
                user.WinStreak++;
                user.BestWinStreak = Math.Max(user.BestWinStreak, user.WinStreak);
            }
            else
            {
                user.WinStreak = 0;
            }
            user.Level = 1 + user.GamesWon / 5;
        }

        private void BotMatchEnd(ClientSession session, bot_match_end data)
        {
            if (data == null || data.match_id == null || !botMatchTier.Remove(data.match_id))
                return;
            User user = session.User;
            bool victory = !data.quit_requested && data.player_wins > 0;
            Record(user, victory, data.player_shots);
            int won = 0;
            if (victory)
            {
                won = Math.Max(0, data.pot);
                user.Soft += won;
                user.TotalWinnings += (ulong)won;
                if (data.career_stage > -1)
                    user.CareerStars[data.career_stage] = Math.Max(user.CareerStars.TryGetValue(data.career_stage, out int stars) ? stars : 0, 1);
            }
            session.Send(new req { type = req.type_enum.BOT_MATCH_REWARD_RESPONSE, bot_match_reward_data = new bot_match_reward() });
            SendWallet(session, user, won, 0);
            if (data.career_stage > -1)
                session.Send(new req { type = req.type_enum.CAREER_STATUS_UPDATED, career_status_update_data = CareerStatus(user) });
        }

        private void ValidateTransaction(ClientSession session, validate_transaction data)
        {
            if (data == null)
                return;
            bool paid = paidTransactions.Contains(data.transaction_id);
            validate_transaction_result result = new validate_transaction_result
            {
                result = paid ? validate_transaction_result.result_enum.OK : validate_transaction_result.result_enum.INVALID,
                transaction_id = data.transaction_id,
                purchase_id = string.Empty,
                in_app_purchase_event_id = Guid.NewGuid().ToString()
            };
            session.Send(new req { type = req.type_enum.VALIDATE_TRANSACTION_RESPONSE, validate_transaction_response_data = result });
        }

        private void RequestMatch(ClientSession session, request_match data)
        {
            if (data == null || data.opponent_id == null || !online.TryGetValue(data.opponent_id, out ClientSession opponent))
            {
                session.Send(new req { type = req.type_enum.MATCH_REQUEST_DECLINED, match_request_declined_data = new match_request_declined { opponent_id = data != null ? data.opponent_id : null } });
                return;
            }
            opponent.Send(new req { type = req.type_enum.MATCH_REQUEST, match_request_data = new match_request { opponent_id = session.User.Id, opponent_name = session.User.DisplayName, tier_id = data.tier_id, is_all_in = data.is_all_in } });
        }

        private void DeclineMatch(ClientSession session, decline_match_request data)
        {
            if (data != null && data.opponent_id != null && online.TryGetValue(data.opponent_id, out ClientSession opponent))
                opponent.Send(new req { type = req.type_enum.MATCH_REQUEST_DECLINED, match_request_declined_data = new match_request_declined { opponent_id = session.User.Id, is_rematch = data.is_rematch } });
        }
    }
}
