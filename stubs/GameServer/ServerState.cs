using soccer;
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public class User
    {
        public string Id;
        public string Token;
        public string FacebookId; // a Facebook user's (null for a guest)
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
        public int CareerLives = ServerState.MaxLives;
        public DateTime NextFreeLife; // while a life is missing: when the next one comes back
        public DateTime EndlessMatchesEnd; // the endless career matches bought: on until then
        public Dictionary<int, int> Owned = new Dictionary<int, int>();
        public Dictionary<int, int> Upgrades = new Dictionary<int, int>();
        public int DailySpins;
        public DateTimeOffset NextFreeSpin;
        public DateTime DailyBonusCollected;
        public TimedBagSlot[] TimedBags = new TimedBagSlot[4];
        public tutorial_status Tutorial = new tutorial_status(); // the state shown last and the states done, as the client sent them
        public int CupEventStage;
        public int CupEventLives;
        public int CupEventAttempts;
        public DateTime EventEnds; // the special event's end for this guest with an event length set
        public bool EventRewarded;
        public bool SeasonEnded; // the leaderboards' season ended with the special event, its results sent
        public HashSet<int> AchievementsCollected = new HashSet<int>(); // the achievement levels whose rewards it collected
        public Dictionary<int, int> DealsBought = new Dictionary<int, int>();
        public List<gift_action> Gifts = new List<gift_action>(); // friends' gifts not yet handed to the user
    }

    public class TimedBagSlot
    {
        public TimedBagKind Kind;
        public DateTimeOffset? Started;
    }

    // What the stand-in keeps: users (guests and Facebook users), sessions, bot matches, queues, friends' challenges and gifts, paid
    // transactions, wallets, timed bags, spins. A Facebook user's friends are the other Facebook users it knows (the stand-in's rule:
    // it has no Facebook friend lists).
    public class ServerState
    {
        private const int DailyBonus = 100;
        private const int BagCoins = 50; // the coins of a shop or wheel bag, for each step of its category
        private static readonly TimeSpan FreeSpinInterval = TimeSpan.FromHours(24);
        private static readonly SpinPrize[] FallbackSpinPrizes =
        {
            new SpinPrize { Type = "coins", Amount = 100 }, new SpinPrize { Type = "coins", Amount = 250 }, new SpinPrize { Type = "cash", Amount = 5 }
        };

        private readonly object gate = new object();
        // How long a player waits alone in a tier's queue before the server gives a bot match.
        public const int BotWait = 3000;
        private readonly Dictionary<ClientSession, Timer> botTimers = new Dictionary<ClientSession, Timer>();
        private readonly Dictionary<string, User> usersByToken = new Dictionary<string, User>();
        private readonly Dictionary<string, User> usersById = new Dictionary<string, User>();
        private readonly Dictionary<string, ClientSession> online = new Dictionary<string, ClientSession>();
        private readonly Dictionary<string, int> botMatchTier = new Dictionary<string, int>();
        private readonly Dictionary<string, ClientSession> waiting = new Dictionary<string, ClientSession>();
        private readonly Dictionary<ClientSession, enter_game_queue_request> queued = new Dictionary<ClientSession, enter_game_queue_request>();
        private readonly Dictionary<(string from, string to), int> challenges = new Dictionary<(string, string), int>(); // sent, not yet answered: their tier
        private readonly HashSet<ulong> paidTransactions = new HashSet<ulong>();
        private readonly Random random = new Random();
        private readonly int configVersion;
        private readonly Catalog catalog;

        // The tutorial state a new guest starts at (0: none, the tutorial left out).
        public int NewGuestTutorialState;
        public int EventId = 1; // the special event on (the client has one at a time): 1 the cup, 2 the weekly competition
        public int EventLength; // seconds from a guest's first login to the special event's UI end, its play's end (0: on until the week's end)
        internal const int MaxLives = 5;
        private static readonly TimeSpan LifeRefill = TimeSpan.FromHours(2); // a career life back (the client's careerRefillLifeTime default)
        private static readonly TimeSpan EndlessMatches = TimeSpan.FromHours(1); // the stand-in's own length of the endless matches bought: none is served

        public ServerState(int configVersion, Catalog catalog)
        {
            this.configVersion = configVersion;
            this.catalog = catalog;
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
                    case req.type_enum.CAREER_SP_ENDED:
                        CareerStageEnded(session, request.career_sp_ended_data);
                        break;
                    case req.type_enum.CAREER_FRIENDS_PROGRESS_REQUEST:
                        FriendsCareerProgress(session);
                        break;
                    case req.type_enum.CAREER_STATUS: // the client's refill timer run out
                    case req.type_enum.CAREER_INFINITE_MATCHES: // the endless matches bought, paid at their validation
                        session.Send(new req { type = req.type_enum.CAREER_STATUS_UPDATED, career_status_update_data = CareerStatus(session.User) });
                        break;
                    case req.type_enum.TUTORIAL_SHOWN:
                        session.User.Tutorial = new tutorial_status { index = request.tutorial_shown_data.state_id, completed_states = request.tutorial_shown_data.completed_states };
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
                        session.Send(new req { type = req.type_enum.GET_LEADERBOARD_RESPONSE, get_leaderboard_response_data = CategoryLeaderboard(session.User, request.leaderboard_category_data) });
                        break;
                    case req.type_enum.FRIENDS_REQUEST:
                        Friends(session);
                        break;
                    case req.type_enum.GIFT_ACTION:
                        Gift(session, request.gift_action_request_data);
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
                    case req.type_enum.LEAVE_GAME_QUEUE: // matchmaking's back: no pairing, no bot match
                        LeaveQueue(session);
                        break;
                    case req.type_enum.start_game:
                        if (session.Match != null && !session.Match.Over)
                            session.Match.Ready(session);
                        break;
                    case req.type_enum.BOT_MATCH_END:
                        BotMatchEnd(session, request.bot_match_end_data);
                        break;
                    case req.type_enum.REQ_VALIDATE_TRANSACTION:
                        ValidateTransaction(session, request.validate_transaction_request_data);
                        break;
                    case req.type_enum.PURCHASE_PRODUCT:
                        PurchaseProduct(session, request.purchase_request_data);
                        break;
                    case req.type_enum.PURCHASE_OTHER:
                        PurchaseOther(session, request.purchase_request_data);
                        break;
                    case req.type_enum.SPIN:
                        Spin(session);
                        break;
                    case req.type_enum.COLLECT_DAILY_BONUS: // the bonus went to the wallet with its trigger at the session's start
                        break;
                    case req.type_enum.REQ_BAG_REQUEST:
                        OpenBag(session, request.bag_request_data);
                        break;
                    case req.type_enum.START_TIMED_BAG_FOR_SLOT:
                        StartTimedBag(session, request.timed_bag_slot_data);
                        break;
                    case req.type_enum.OPEN_TIMED_BAG_FOR_SLOT:
                    case req.type_enum.OPEN_TIMED_BAG_FOR_PRODUCT:
                        OpenTimedBag(session, request.timed_bag_slot_data, request.type == req.type_enum.OPEN_TIMED_BAG_FOR_PRODUCT);
                        break;
                    case req.type_enum.ACHIEVEMENT_REWARD:
                        AchievementReward(session, request.achievement_level_id_data);
                        break;
                    case req.type_enum.REQ_UPGRADE_GUEST:
                        session.Send(new req { type = req.type_enum.UPGRADE_GUEST_RESPONSE, upgrade_guest_response_data = new upgrade_guest_result { result = upgrade_guest_result.result_enum.RESULT_FAIL } });
                        break;
                    case req.type_enum.MARK_CUP_EVENT:
                        session.User.CupEventStage = EventStages().Select(s => s.Id).FirstOrDefault();
                        session.User.CupEventLives = catalog.EventLives.GetValueOrDefault(EventId);
                        session.User.CupEventAttempts++;
                        session.Send(new req { type = req.type_enum.CUP_EVENT_STATUS_UPDATE, cup_event_status_update_data = CupEvent(session.User) });
                        break;
                    case req.type_enum.GET_CUP_EVENT:
                        session.Send(new req { type = req.type_enum.CUP_EVENT_STATUS_UPDATE, cup_event_status_update_data = CupEvent(session.User) });
                        break;
                    case req.type_enum.SEASONAL_LEADERBOARD_CLAIM_REWARD:
                        ClaimEventReward(session);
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
                    case req.type_enum.REPLY_MATCH:
                        ReplyMatch(session, request.match_request_data);
                        break;
                    case req.type_enum.DECLINE_MATCH_REQUEST:
                        DeclineMatch(session, request.decline_match_request_data);
                        break;
                    case req.type_enum.SHOT_TAKEN:
                        if (session.Match != null)
                            session.Match.ShotTaken(session, request);
                        break;
                    case req.type_enum.GOALKEEPER_OUTCOME: // the keeper's dive (or none) at the shot: the attacker's game plays its shot out against it
                        if (session.Match != null)
                            session.Match.Opponent(session).Send(new req { type = req.type_enum.GOALKEEPER_OUTCOME, goalkeeper_outcome_data = request.goalkeeper_outcome_data, rtt_data = request.rtt_data });
                        break;
                    case req.type_enum.SHOT_OUTCOME: // a shooting race's target hit
                        if (session.Match != null && request.shot_outcome_data != null)
                            session.Match.ShotOutcome(session, request.shot_outcome_data, request.rtt_data);
                        break;
                    case req.type_enum.END_TURN:
                        if (session.Match != null && session.Match.TurnEnded(session, request.turn_end_data, request.rtt_data))
                            EndMatch(session.Match);
                        break;
                    case req.type_enum.CHAT_MESSAGE:
                        if (session.LastMatch != null && request.chat_message_data != null)
                            session.LastMatch.Opponent(session).Send(new req { type = req.type_enum.CHAT_MESSAGE_OUTSIDE_GAME, chat_message_notification_data = new chat_message_notification { message_category = request.chat_message_data.message_category, message_type = request.chat_message_data.message_type } });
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
            return realm == create_session.realm_enum.GUEST_REALM;
        }

        // A guest signs in with its token or its device id; a Facebook user with its Facebook token (the Facebook stand-in's "id|name"),
        // the same Facebook id being the same user.
        private void CreateSession(ClientSession session, create_session data)
        {
            string[] facebook = data != null && data.realm == create_session.realm_enum.FACEBOOK && data.authentication_token != null ? data.authentication_token.Split('|', 2) : null;
            if (data == null || (!IsGuestRealm(data.realm) && (facebook == null || facebook.Length < 2 || facebook[0].Length == 0)))
            {
                session.Send(new req { type = req.type_enum.CLIENT_DISCONNECT, disconnect_data = new disconnect { reason = disconnect.reason_enum.LOGIN_PROBLEM } });
                return;
            }
            string token = facebook != null ? "facebook " + facebook[0] : !string.IsNullOrEmpty(data.authentication_token) ? data.authentication_token : data.openuid;
            User user;
            if (string.IsNullOrEmpty(token) || !usersByToken.TryGetValue(token, out user))
            {
                user = new User { Id = Guid.NewGuid().ToString(), Token = string.IsNullOrEmpty(token) ? Guid.NewGuid().ToString() : token };
                user.DisplayName = facebook != null ? facebook[1] : "Guest_" + (usersById.Count + 1);
                user.FacebookId = facebook != null ? facebook[0] : null;
                user.Tutorial.index = NewGuestTutorialState;
                // One who skips the tutorial holds the first timed bag that its won bot match gives (TimedBagsTutorial needs one).
                if (NewGuestTutorialState == 0 && catalog.TimedBags.Count > 0)
                    user.TimedBags[0] = new TimedBagSlot { Kind = catalog.TimedBags[0] };
                foreach (int ball in catalog.StarterBalls)
                    user.Owned[ball] = 1;
                if (data.locale != null && !string.IsNullOrEmpty(data.locale.region_code) && data.locale.region_code.Length >= 2)
                    user.CountryCode = data.locale.region_code.Substring(data.locale.region_code.Length - 2).ToUpperInvariant();
                usersByToken[user.Token] = user;
                usersById[user.Id] = user;
            }
            if (online.TryGetValue(user.Id, out ClientSession previous) && previous != session)
                previous.Send(new req { type = req.type_enum.CLIENT_DISCONNECT, disconnect_data = new disconnect { reason = disconnect.reason_enum.SECONDARY_CONN_KILLS_FIRST } });
            if (session.User != null && session.User != user && online.TryGetValue(session.User.Id, out ClientSession was) && was == session)
                online.Remove(session.User.Id); // the connection's guest signed in as another user
            online[user.Id] = session;
            session.User = user;
            session.ClientVersion = data.client_version;

            // A returning guest's first session of the day: the day's bonus in the wallet, which the client holds back until it is collected.
            bool dailyBonus = !user.FirstLogin && user.DailyBonusCollected < DateTime.UtcNow.Date;
            if (dailyBonus)
            {
                user.DailyBonusCollected = DateTime.UtcNow.Date;
                user.Soft += DailyBonus;
            }
            session_state state = new session_state
            {
                user_id = user.Id,
                server_timestamp = Now(),
                latest_configuration = configVersion,
                is_first_login_ever = user.FirstLogin,
                tutorial_data = user.Tutorial,
                career_status = CareerStatus(user),
                shop_card_data = Deals(user),
                free_coins_bonus = new free_coins_bonus(),
                leaderboard_result_data = SeasonResults(user),
                competition_id = (uint)(DateTime.UtcNow.DayOfYear / 7 + 1) + (user.SeasonEnded ? 1u : 0u),
                seconds_to_competition_end = SecondsToSeasonEnd(user),
                secs_until_next_free_bonus_spin = SecondsToFreeSpin(user),
                daily_bonus_type = session_state.daily_bonus_enum.SOFT_CURRENCY,
                daily_bonus_quantity = dailyBonus ? DailyBonus : 0,
                cup_event_status = CupEvent(user),
                cup_event_visibility = new cup_event_visibility { visible_chapter_id = EventId, secs_to_end_visibility = SecondsToWeekEnd() + 86400 }
            };
            if (catalog.TimedBags.Count > 0)
                state.user_timed_bags.AddRange(TimedBagsState(user));
            state.achievements.AddRange(user.AchievementsCollected.Select(level => level.ToString()));
            foreach (KeyValuePair<int, string> item in user.Equipped)
                state.equipped_items.Add(new customization_info { slot_id = item.Key, equipped_items = item.Value });
            for (int slot = 1; slot <= 3; slot++) // the ball, the striker's and the goalkeeper's slots, which the client fills on a first login
                if (user.FirstLogin && !user.Equipped.ContainsKey(slot))
                    state.equipped_items.Add(new customization_info { slot_id = slot, equipped_items = string.Empty });
            foreach (KeyValuePair<int, string> item in user.BackWriting)
                state.back_writing.Add(new customization_info { slot_id = item.Key, equipped_items = item.Value });
            user.FirstLogin = false;
            SendWallet(session, user, 0, 0); // first: the client takes the session state's prizes off it until they are collected
            session.Send(new req { type = req.type_enum.SESSION_STATE_RESPONSE, session_state_data = state });
            if (dailyBonus)
                session.Send(new req { type = req.type_enum.UPDATE_COLLECT_DAILY_BONUS });
            foreach (int ball in catalog.StarterBalls) // the balls' quantities, each as a ball's product
                if (user.Owned.TryGetValue(ball, out int owned))
                    session.Send(new req { type = req.type_enum.USER_INFO_UPDATE, user_info_update_data = new user_info_update { type = user_info_update.type_enum.pq, product_id = ball, final_amount = owned } });
            // A Facebook user's friends online hear that it is.
            if (user.FacebookId != null)
                foreach (ClientSession friend in online.Values.Where(s => s != session && s.User.FacebookId != null))
                    friend.Send(new req { type = req.type_enum.FRIEND_ONLINE, friend_online_data = new friend_online { user_id = user.Id, display_name = user.DisplayName } });
        }

        // A Facebook user's friends' career progress: each one's furthest stage, the first served stage it has not won (the last when all are).
        private void FriendsCareerProgress(ClientSession session)
        {
            career_friends_progress progress = new career_friends_progress();
            if (session.User.FacebookId != null)
                foreach (User friend in usersById.Values.Where(u => u.FacebookId != null && u != session.User))
                    progress.progress.Add(new friend_progress { user_id = friend.Id, stage = catalog.CareerStages.Select(s => s.Id).Where(id => !friend.CareerStars.ContainsKey(id)).DefaultIfEmpty(catalog.CareerStages.LastOrDefault().Id).First() });
            session.Send(new req { type = req.type_enum.CAREER_FRIENDS_PROGRESS, career_friends_progress_data = progress });
        }

        // A Facebook user's friends, each online or not (a friend can be challenged while online); then the friends' gifts not yet handed on.
        private void Friends(ClientSession session)
        {
            req response = new req { type = req.type_enum.GET_FRIENDS_RESPONSE };
            if (session.User.FacebookId != null)
                foreach (User friend in usersById.Values.Where(u => u.FacebookId != null && u != session.User))
                {
                    bool isOnline = online.ContainsKey(friend.Id);
                    response.get_friend_response_data.Add(new friend_info
                    {
                        user_id = friend.Id, facebook_id = friend.FacebookId, display_name = friend.DisplayName, country_code = friend.CountryCode,
                        level = friend.Level, total_winnings = (long)friend.TotalWinnings, is_online = isOnline, challengeable = isOnline
                    });
                }
            session.Send(response);
            HandGifts(session);
        }

        // Gifts sent to friends (the parties of the game's gift action, by their user ids): each kept for its friend and handed on
        // (GIFT_BROADCAST) while the friend is online, else after its next friends request.
        private void Gift(ClientSession session, gift_action data)
        {
            if (data != null && session.User.FacebookId != null)
                foreach (gifting_exchange_party party in data.to)
                    if (party.user_id != null && usersById.TryGetValue(party.user_id, out User friend) && friend.FacebookId != null && friend != session.User)
                    {
                        friend.Gifts.Add(new gift_action { request_id = data.request_id, from = new gifting_exchange_party { user_id = session.User.Id, display_name = session.User.DisplayName } });
                        if (online.TryGetValue(friend.Id, out ClientSession friendSession))
                            HandGifts(friendSession);
                    }
            session.Send(new req { type = req.type_enum.GIFT_ACTION_RESPONSE, gift_action_response_data = new gift_action_result() });
        }

        // A gift handed on pays its amount (the configuration's giftAmount, which the client reads) into the wallet; the client adds
        // it to its own when the player accepts the gift.
        private void HandGifts(ClientSession session)
        {
            foreach (gift_action gift in session.User.Gifts)
            {
                session.User.Soft += catalog.GiftAmount;
                session.Send(new req { type = req.type_enum.GIFT_BROADCAST, gift_action_request_data = gift });
            }
            session.User.Gifts.Clear();
        }

        // The special event on (the cup, chapter 1, or the weekly competition, chapter 2, of the served configuration), on until the week's end; played from its first stage once entered, the first entry free.
        // Its attempts count from one, so the badge does not open the enter popup by itself over the first session's pages.
        // With an event length, its play (its UI end, which a fixed-length event such as the competition shows) ends that long after the guest's
        // first login, and its session ResultsWait seconds later (the competition's results' wait): then there is no status (the event's end)
        // and its prize is claimed once.
        private const int ResultsWait = 5;
        private cup_event_status_data CupEvent(User user)
        {
            if (EventLength > 0 && user.EventEnds == default(DateTime))
                user.EventEnds = DateTime.UtcNow.AddSeconds(EventLength);
            int left = EventLength > 0 ? (int)Math.Ceiling((user.EventEnds - DateTime.UtcNow).TotalSeconds) : SecondsToWeekEnd();
            if (left + ResultsWait <= 0)
                return null;
            return new cup_event_status_data
            {
                current_chapter_id = EventId, is_playing = CupEventPlaying(user), current_stage_id = user.CupEventStage, max_stage_id = user.CupEventStage, lives = (uint)user.CupEventLives,
                secs_to_coming_soon = -1, secs_to_start = -1, secs_to_end = left, secs_to_end_session = left + ResultsWait, secs_to_ui_end = left, secs_to_last_continue = left + ResultsWait,
                free_ticket_available = user.CupEventAttempts == 0, attempt_count = user.CupEventAttempts + 1, allowed_tier_ids = { 5 } // its matches: on the first free-kick tier
            };
        }

        private List<(int Id, string RewardId)> EventStages()
        {
            return catalog.EventStages.TryGetValue(EventId, out List<(int, string)> stages) ? stages : new List<(int, string)>();
        }

        // Playing the event: entered, a life left and a stage of the served event to play (past its last one, it is completed).
        private bool CupEventPlaying(User user)
        {
            return user.CupEventLives > 0 && EventStages().Any(s => s.Id == user.CupEventStage);
        }

        // An event match's end, told by its stage (the queue's or the bot match end's, as the client sends it; the served event's stage ids
        // are apart from the career's): won, the event's next stage, whose prize (its reward's coins) is paid on reaching it with
        // SPECIAL_EVENT_REWARD, which the client adds to its wallet, or past its last one, the event completed; lost, a life less, the last
        // one ending its play. Its new state goes back. False for a stage that is not the one the player is at.
        private bool CupEventMatchEnded(ClientSession session, int stage, bool won)
        {
            User user = session.User;
            List<(int Id, string RewardId)> stages = EventStages();
            int at = stages.FindIndex(s => s.Id == stage);
            if (at < 0 || stage != user.CupEventStage || !CupEventPlaying(user))
                return false;
            if (!won)
                user.CupEventLives--;
            else if (at + 1 == stages.Count)
                user.CupEventStage = stages.Max(s => s.Id) + 1; // no stage of the event's, which the client reads as completed
            else
            {
                user.CupEventStage = stages[at + 1].Id;
                Product coins = catalog.OfType("type_coins");
                if (catalog.EventPrizes.TryGetValue(stages[at + 1].RewardId, out int prize) && prize > 0 && coins != null)
                {
                    user.Soft += prize;
                    bag_response reward = new bag_response();
                    reward.items_won.Add(new item_won { items_id = coins.ProductId, quantity = prize });
                    session.Send(new req { type = req.type_enum.SPECIAL_EVENT_REWARD, bag_response_data = reward });
                }
            }
            session.Send(new req { type = req.type_enum.CUP_EVENT_STATUS_UPDATE, cup_event_status_update_data = CupEvent(user) });
            return true;
        }

        // The ended competition's prize, once: the configuration's for the player's country rank and its rank among the country's players,
        // to one who contributed (its winnings count for its country); the client adds it to its wallet when the player collects it.
        private void ClaimEventReward(ClientSession session)
        {
            User user = session.User;
            seasonal_leaderboard_result result = new seasonal_leaderboard_result();
            if (CupEvent(user) == null && !user.EventRewarded)
            {
                user.EventRewarded = true;
                leaderboard_country_entry own = Contribution(user);
                leaderboard_country_entry country = CountryLeaderboard().FirstOrDefault(c => c.country_code == user.CountryCode);
                if (own.winnings > 0 && country != null)
                    result.award = Award(user, catalog.CompetitionPrizes.Where(p => p.EventId == EventId && p.CountryRank == country.rank && own.rank <= p.Rank).OrderBy(p => p.Rank).FirstOrDefault());
            }
            session.Send(new req { type = req.type_enum.SPECIAL_EVENT_AWARD_RESPONSE, seasonal_leaderboard_result_data = result });
        }

        // A prize paid into the wallet, as the award the client reads (none: no award).
        private static leaderboard_award Award(User user, RankPrize prize)
        {
            if (prize == null || prize.Amount <= 0)
                return null;
            bool cash = prize.Currency == "cash";
            if (cash)
                user.Hard += prize.Amount;
            else
                user.Soft += prize.Amount;
            leaderboard_award award = new leaderboard_award { amount = prize.Amount };
            if (cash)
                award.type = leaderboard_award.result_type.cash;
            return award;
        }

        // The leaderboards' season ends with the special event (an event length set): the next session brings, once, the player's world
        // rank with the configuration's prize for it (paid into the wallet; the client holds it back until the prize panel's collect) and the ranks.
        private leaderboard_results SeasonResults(User user)
        {
            if (EventLength == 0 || user.EventEnds == default(DateTime) || user.EventEnds > DateTime.UtcNow || user.SeasonEnded)
                return null;
            user.SeasonEnded = true;
            List<leaderboard_entry> ranks = Leaderboard(usersById.Values);
            leaderboard_entry own = ranks.FirstOrDefault(e => e.user_id == user.Id);
            if (own == null)
                return null;
            leaderboard_results results = new leaderboard_results { winnings = user.TotalWinnings };
            results.leaderboards.Add(new leaderboard_result { type = leaderboard_result.result_type.world, rank = own.rank, award = Award(user, catalog.LeaderboardPrizes.Where(p => own.rank <= p.Rank).OrderBy(p => p.Rank).FirstOrDefault()) });
            results.leaderboards.Add(new leaderboard_result { type = leaderboard_result.result_type.result_type_world, rank = own.rank, entries = ranks });
            return results;
        }

        // The season's end: the special event's with an event length (that long after the guest's first login), else and after it the week's.
        private int SecondsToSeasonEnd(User user)
        {
            if (EventLength == 0 || user.SeasonEnded)
                return SecondsToWeekEnd();
            return user.EventEnds == default(DateTime) ? EventLength : Math.Max(0, (int)Math.Ceiling((user.EventEnds - DateTime.UtcNow).TotalSeconds));
        }

        // An achievement level's reward (the configuration's prize), paid once: the client adds it to its wallet with the answer.
        private void AchievementReward(ClientSession session, int level)
        {
            bool success = catalog.AchievementPrizes.TryGetValue(level, out (bool Cash, int Amount) prize) && session.User.AchievementsCollected.Add(level);
            if (success && prize.Cash)
                session.User.Hard += prize.Amount;
            else if (success)
                session.User.Soft += prize.Amount;
            session.Send(new req { type = req.type_enum.ACHIEVEMENT_REWARD_RESPONSE, achievement_reward_response_data = new achievement_reward_result { achievement_level_id = level, success = success } });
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
            // A lost life comes back after LifeRefill; no time left (-1) while no endless matches are on.
            DateTime now = DateTime.UtcNow;
            for (; user.CareerLives < MaxLives && now >= user.NextFreeLife; user.NextFreeLife += LifeRefill)
                user.CareerLives++;
            career_status_data data = new career_status_data
            {
                lives = (uint)user.CareerLives, max_lives = MaxLives,
                secs_to_next_free_life = user.CareerLives < MaxLives ? (int)Math.Ceiling((user.NextFreeLife - now).TotalSeconds) : 0,
                secs_to_infinite_match_end = user.EndlessMatchesEnd > now ? (int)Math.Ceiling((user.EndlessMatchesEnd - now).TotalSeconds) : -1
            };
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

        // The leaderboard of the category the popup asks for (UILeaderboardPopup.LeaderboardCategories: 0 friends, 1 world, 2 country,
        // 3 league), ranked by winnings: friends, the user and, for a Facebook user, the other Facebook users (its friends here), who
        // show unranked (rank 0) before their first game; country, the players of the user's country; league, those of its league.
        private List<leaderboard_entry> CategoryLeaderboard(User user, int category)
        {
            if (category == 2)
                return Leaderboard(usersById.Values.Where(u => u.CountryCode == user.CountryCode));
            if (category == 3)
                return Leaderboard(usersById.Values.Where(u => catalog.LeagueOf(u.Level) == catalog.LeagueOf(user.Level)));
            if (category != 0)
                return Leaderboard(usersById.Values);
            List<User> friends = usersById.Values.Where(u => u == user || user.FacebookId != null && u.FacebookId != null).ToList();
            List<leaderboard_entry> entries = Leaderboard(friends);
            foreach (User unranked in friends.Where(u => u.GamesPlayed == 0))
                entries.Add(new leaderboard_entry { user_id = unranked.Id, facebook_id = unranked.FacebookId ?? string.Empty, display_name = unranked.DisplayName, country_code = unranked.CountryCode, level = unranked.Level, winnings = unranked.TotalWinnings });
            return entries;
        }

        private List<leaderboard_country_entry> CountryLeaderboard()
        {
            List<leaderboard_country_entry> entries = new List<leaderboard_country_entry>();
            uint rank = 1;
            foreach (IGrouping<string, User> country in usersById.Values.GroupBy(u => u.CountryCode).OrderByDescending(g => g.Sum(u => (decimal)u.TotalWinnings)))
                entries.Add(new leaderboard_country_entry { country_code = country.Key, rank = rank++, winnings = (ulong)country.Sum(u => (decimal)u.TotalWinnings) });
            return entries;
        }

        // The player's entry in the competition: its country, its rank among the country's players and its winnings, what it contributed.
        private leaderboard_country_entry Contribution(User user)
        {
            leaderboard_entry own = Leaderboard(usersById.Values.Where(u => u.CountryCode == user.CountryCode)).FirstOrDefault(e => e.user_id == user.Id);
            return new leaderboard_country_entry { country_code = user.CountryCode, rank = own != null ? own.rank : 0, winnings = user.TotalWinnings };
        }

        private void SeasonalLeaderboard(ClientSession session)
        {
            seasonal_leaderboard_response response = new seasonal_leaderboard_response { country_leaderboard = CountryLeaderboard() };
            response.user_leaderboard = Contribution(session.User);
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
                StartBotMatch(session, data);
            }
            else
            {
                session.Send(new req { type = req.type_enum.ENTER_GAME_QUEUE_RESPONSE, enter_game_queue_response_data = new enter_game_queue_result { result = enter_game_queue_result.result_enum.SUCCESS } });
                LeaveQueue(session);
                string key = (data.is_challenge || data.is_rematch) && data.opponent_id != null
                    ? string.Join("|", new[] { session.User.Id, data.opponent_id }.OrderBy(id => id, StringComparer.Ordinal))
                    : "tier " + data.tier_id;
                if (waiting.TryGetValue(key, out ClientSession other) && other.User != session.User)
                {
                    enter_game_queue_request otherRequest = queued[other];
                    LeaveQueue(other);
                    Match match = new Match(other, otherRequest, session, data);
                    Pay(other.User, "coins", Stakes(otherRequest).Fee); // the entry fees, as the clients spend them
                    Pay(session.User, "coins", Stakes(data).Fee);
                    match.RaceDuration = catalog.RaceDurations.TryGetValue(data.tier_id, out int race) ? race : 0;
                    other.Match = other.LastMatch = match;
                    session.Match = session.LastMatch = match;
                    match.Start(random, TimeUp);
                }
                else
                {
                    waiting[key] = session;
                    queued[session] = data;
                    if (data.is_rematch)
                        AskRematch(session, data);
                    if (data.is_challenge || data.is_rematch)
                        return; // a friend's challenge waits for the friend (the client gives up after its own wait), a rematch for the opponent's
                    // Left alone in the queue for a while: a bot match instead.
                    botTimers[session] = new Timer(s =>
                    {
                        lock (gate)
                        {
                            if (!queued.TryGetValue(session, out enter_game_queue_request still) || still != data)
                                return;
                            LeaveQueue(session);
                            StartBotMatch(session, data);
                        }
                    }, null, BotWait, Timeout.Infinite);
                }
            }
        }

        private void StartBotMatch(ClientSession session, enter_game_queue_request data)
        {
            string matchId = Guid.NewGuid().ToString();
            botMatchTier[matchId] = data.tier_id;
            User user = session.User;
            Pay(user, "coins", Stakes(data).Fee); // the entry fee, as the client spends it
            float winRate = user.GamesPlayed > 0 ? (float)user.GamesWon / user.GamesPlayed : 0.5f;
            string difficulty = winRate > 0.75f ? "hard" : winRate < 0.25f ? "easy" : "medium";
            if (user.Tutorial.index > 0 && user.GamesWon == 0)
                difficulty = "very_easy"; // one in the tutorial, until its first win: its free-kick match gives the bag the timed bags tutorial opens
            bot_match_start start = new bot_match_start { match_id = matchId, type = difficulty, weather_condition = "sunny", position_pattern = random.Next(0, 2), motivation = "queue" };
            session.Send(new req { type = req.type_enum.BOT_MATCH_START_RESPONSE, bot_match_start_data = start, stat_data = random.Next(100000, 999999).ToString() });
        }

        // A match's entry fee and prize as the client counts them (UIMatchMakingPage): a career stage's when the player queued from one,
        // else its tier's price and prize less its taxes.
        private (int Fee, int Prize) Stakes(enter_game_queue_request data)
        {
            if (catalog.StageStakes.TryGetValue(data.last_career_stage, out (int Fee, int Prize) stage))
                return stage;
            return (catalog.TierFees.GetValueOrDefault(data.tier_id), catalog.TierPrizes.GetValueOrDefault(data.tier_id));
        }

        // An online match ended, its winner (-1 at a draw) paid as a bot match's: its tier's timed bag in its GAME_ENDED, the prize of
        // its stakes; then both players hear their wallets.
        private void EndAndPay(Match match, int winner, ClientSession leaver)
        {
            int prize = winner >= 0 ? Stakes(match.Requests[winner]).Prize : 0;
            if (winner >= 0)
                match.Bags[winner] = WinTimedBag(match.Players[winner].User, match.Requests[winner].tier_id);
            match.End(leaver);
            if (winner >= 0)
            {
                match.Players[winner].User.Soft += prize;
                match.Players[winner].User.TotalWinnings += (ulong)prize;
            }
            for (int i = 0; i < 2; i++)
                SendWallet(match.Players[i], match.Players[i].User, i == winner ? prize : 0, 0);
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
                if (!match.Over && match.TargetRace && match.ClockEnded())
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
                EndAndPay(match, 1 - match.IndexOf(session), session);
                Record(match.Opponent(session).User, true, 0);
                Record(session.User, false, 0);
                CupEventMatchEnded(match.Opponent(session), match.Requests[1 - match.IndexOf(session)].last_career_stage, true);
                CupEventMatchEnded(session, match.Requests[match.IndexOf(session)].last_career_stage, false);
                CareerMatchEnded(match, match.Opponent(session), true);
                CareerMatchEnded(match, session, false);
            }
            match.Players[0].Match = null;
            match.Players[1].Match = null;
        }

        private void EndMatch(Match match)
        {
            EndAndPay(match, match.Points[0] > match.Points[1] ? 0 : match.Points[1] > match.Points[0] ? 1 : -1, null);
            for (int i = 0; i < 2; i++)
            {
                Record(match.Players[i].User, match.Points[i] > match.Points[1 - i], match.Points[i]);
                CupEventMatchEnded(match.Players[i], match.Requests[i].last_career_stage, match.Points[i] > match.Points[1 - i]);
                CareerMatchEnded(match, match.Players[i], match.Points[i] > match.Points[1 - i]);
                match.Players[i].Match = null;
            }
        }

        // An online match's end for a player who queued from a career stage (ENTER_GAME_QUEUE's last_career_stage): as a career bot match's.
        private void CareerMatchEnded(Match match, ClientSession player, bool won)
        {
            int stage = match.Requests[match.IndexOf(player)].last_career_stage;
            if (catalog.CareerStages.Exists(s => s.Id == stage))
                CareerStageEnded(player, new career_sp_ended { stage_id = stage, player_win = won ? MatchStars(stage, match.Points[1 - match.IndexOf(player)]) : 0 });
        }

        // A career match won: its stars by the goals conceded, as the stage's starsValues rank a free-kick match (GameplayManager.checkStars).
        private int MatchStars(int stage, int conceded)
        {
            int[] most = catalog.CareerStages.Find(s => s.Id == stage).Stars ?? new int[0];
            return most.Length > 2 && conceded <= most[2] ? 3 : most.Length > 1 && conceded <= most[1] ? 2 : 1;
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
            if (data == null || data.match_id == null || !botMatchTier.TryGetValue(data.match_id, out int tier))
                return;
            botMatchTier.Remove(data.match_id);
            User user = session.User;
            bool victory = !data.quit_requested && data.player_wins > 0;
            if (CupEventMatchEnded(session, data.career_stage, victory))
                data.career_stage = -1; // the event's stage, not a career one
            Record(user, victory, data.player_shots);
            int won = 0;
            if (victory)
            {
                won = Math.Max(0, data.pot);
                user.Soft += won;
                user.TotalWinnings += (ulong)won;
            }
            session.Send(new req { type = req.type_enum.BOT_MATCH_REWARD_RESPONSE, bot_match_reward_data = new bot_match_reward { timed_bag_info = victory ? WinTimedBag(user, tier) : null } });
            SendWallet(session, user, won, 0);
            if (data.career_stage > -1) // a career match stage: won, its stars; lost, a life, as a single player stage's end
                CareerStageEnded(session, new career_sp_ended { stage_id = data.career_stage, player_win = victory ? MatchStars(data.career_stage, data.opponent_points) : 0 });
        }

        // A single player career stage's end: the stars won kept at their best, the stage's prize paid at its first win, a lost stage
        // costs a life (none while endless matches are on); the career's new status back.
        private void CareerStageEnded(ClientSession session, career_sp_ended data)
        {
            User user = session.User;
            CareerStatus(user); // the lives come back first
            int stars = user.CareerStars.GetValueOrDefault(data.stage_id);
            if (data.player_win > 0)
            {
                user.CareerStars[data.stage_id] = Math.Max(stars, data.player_win);
                if (stars <= 0 && catalog.StagePrizes.TryGetValue(data.stage_id, out (string Id, int Amount) prize) && (prize.Id == "cash" || prize.Id == "gold"))
                {
                    // As the career reads a prize: "cash" the coins, "gold" the cash (UIPrizeAcquiredPanel, which collects it), named in
                    // the reward as CareerManager names them (HardCurrencyName the coins, SoftCurrencyName the cash: AssignRewardPrize).
                    bool coins = prize.Id == "cash";
                    user.Soft += coins ? prize.Amount : 0;
                    user.Hard += coins ? 0 : prize.Amount;
                    career_reward reward = new career_reward();
                    reward.prize.Add(new user_info_update { type = coins ? user_info_update.type_enum.HardCurrencyName : user_info_update.type_enum.SoftCurrencyName, delta_amount = prize.Amount });
                    session.Send(new req { type = req.type_enum.CAREER_REWARD, career_reward_data = reward });
                    SendWallet(session, user, coins ? prize.Amount : 0, coins ? 0 : prize.Amount);
                }
            }
            else if (user.EndlessMatchesEnd <= DateTime.UtcNow && user.CareerLives > 0)
            {
                if (user.CareerLives == MaxLives)
                    user.NextFreeLife = DateTime.UtcNow + LifeRefill;
                user.CareerLives--;
            }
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
            // A paid in-app product named in the store's receipt: its amount to the wallet, or the career's endless matches on from now
            // (the client, told by the product's update, asks for the career's status).
            Product product = catalog.Products.Values.FirstOrDefault(p => p.Currency == "matrix" && (data.receipt ?? "").Contains("." + p.Id + "\""));
            if (paid && product != null)
            {
                if (product.Type == "type_endless_matches")
                    session.User.EndlessMatchesEnd = DateTime.UtcNow + EndlessMatches;
                else if (product.Type.Contains("cash"))
                    session.User.Hard += product.Amount;
                else
                    session.User.Soft += product.Amount;
                result.purchase_id = product.Id;
                result.product_updates.AddRange(Wallet(session.User));
                if (product.Type == "type_endless_matches")
                    result.product_updates.Add(new user_info_update { type = user_info_update.type_enum.pq, product_id = product.ProductId, delta_amount = product.Amount, final_amount = product.Amount });
            }
            session.Send(new req { type = req.type_enum.VALIDATE_TRANSACTION_RESPONSE, validate_transaction_response_data = result });
        }

        private static bool Pay(User user, string currency, int price)
        {
            if (currency == "coins" && user.Soft >= price)
                user.Soft -= price;
            else if (currency == "cash" && user.Hard >= price)
                user.Hard -= price;
            else
                return false;
            return true;
        }

        private static int Add(Dictionary<int, int> counts, int id, int amount)
        {
            counts[id] = (counts.TryGetValue(id, out int count) ? count : 0) + amount;
            return counts[id];
        }

        private static IEnumerable<user_info_update> Wallet(User user)
        {
            yield return new user_info_update { type = user_info_update.type_enum.cs, final_amount = user.Soft };
            yield return new user_info_update { type = user_info_update.type_enum.ws, final_amount = user.Hard };
        }

        // The shop's deals: a card of each served ball (three at most, deal_common, deal_premium, deal_vip), 5 of its cards each time, 3 times a day at rising prices.
        private static readonly string[] DealNames = { "deal_common", "deal_premium", "deal_vip" };
        private static readonly int[] DealPrices = { 100, 200, 400 };
        private const int DealCards = 5;

        private shop_cards Deals(User user)
        {
            shop_cards deals = new shop_cards { seconds_remaining = (int)(DateTime.UtcNow.Date.AddDays(1) - DateTime.UtcNow).TotalSeconds };
            for (int i = 0; i < Math.Min(DealNames.Length, catalog.Balls.Count); i++)
            {
                shop_card card = new shop_card { id = catalog.Balls[i].Id, quantity = DealCards, max_buyable = DealPrices.Length, remaining = DealPrices.Length - user.DealsBought.GetValueOrDefault(i) };
                card.prizes.AddRange(DealPrices);
                card.currencies.AddRange(DealPrices.Select(price => "coins"));
                deals.cards.Add(card);
            }
            return deals;
        }

        private void BuyDeal(ClientSession session, int deal, purchase_product_result result)
        {
            User user = session.User;
            int bought = user.DealsBought.GetValueOrDefault(deal);
            if (deal < catalog.Balls.Count && bought < DealPrices.Length && Pay(user, "coins", DealPrices[bought]))
            {
                user.DealsBought[deal] = bought + 1;
                int ball = catalog.Balls[deal].QuantityId;
                result.product_updates.Add(new user_info_update { type = user_info_update.type_enum.BALL, product_id = ball, delta_amount = DealCards, final_amount = Add(user.Owned, ball, DealCards) });
                result.product_updates.AddRange(Wallet(user));
            }
            session.Send(new req { type = req.type_enum.PURCHASE_PRODUCT_RESPONSE, purchase_product_response_data = result });
        }

        // Coins and cash products are bought with the other currency at the configuration's price; in-app ones ("matrix") only through the app store.
        private void PurchaseProduct(ClientSession session, purchase_request data)
        {
            if (data == null || data.product_id == null)
                return;
            User user = session.User;
            purchase_product_result result = new purchase_product_result { purchase_id = data.product_id };
            if (Array.IndexOf(DealNames, data.product_id) >= 0)
            {
                BuyDeal(session, Array.IndexOf(DealNames, data.product_id), result);
                return;
            }
            if (catalog.Products.TryGetValue(data.product_id, out Product product) && Pay(user, product.Currency, product.Price))
            {
                if (product.Type.StartsWith("type_coins"))
                    user.Soft += product.Amount;
                else if (product.Type.StartsWith("type_cash"))
                    user.Hard += product.Amount;
                else if (product.Type.StartsWith("type_daily_spin"))
                    user.DailySpins += product.Amount;
                else
                    result.product_updates.Add(new user_info_update { type = product.Type.StartsWith("type_bag") ? user_info_update.type_enum.BAG : user_info_update.type_enum.pq, product_id = product.ProductId, delta_amount = product.Amount, final_amount = Add(user.Owned, product.ProductId, product.Amount) });
                result.product_updates.AddRange(Wallet(user));
            }
            session.Send(new req { type = req.type_enum.PURCHASE_PRODUCT_RESPONSE, purchase_product_response_data = result });
        }

        // A skill or ball upgrade: the next price of the upgrade's price list.
        private void PurchaseOther(ClientSession session, purchase_request data)
        {
            if (data == null || !int.TryParse(data.product_id, out int id))
                return;
            // A skill's upgrade names the skill's cards product (SkillData.QuantityId): the skill's row.
            OtherProduct product = catalog.SkillsByQuantityId.TryGetValue(id, out int skill) ? catalog.OtherProducts.Values.FirstOrDefault(p => p.ProductId == skill) : catalog.OtherProducts.GetValueOrDefault(id);
            if (product == null)
                return;
            User user = session.User;
            bool ball = product.Type == "ball";
            int item = ball && int.TryParse(data.item_id, out int ballId) ? ballId : product.ProductId;
            int done = user.Upgrades.TryGetValue(item, out int upgrades) ? upgrades : 0;
            bool paid = done < product.Prices.Length && done < product.Currencies.Length && Pay(user, product.Currencies[done], product.Prices[done]);
            if (paid)
                user.Upgrades[item] = done + 1;
            purchase_other_result result = new purchase_other_result { purchase_id = item.ToString() };
            result.result = paid ? purchase_other_result.result_enum.success : purchase_other_result.result_enum.result_failure;
            session.Send(new req { type = req.type_enum.PURCHASE_OTHER_RESPONSE, purchase_other_response_data = result });
        }

        private static int SecondsToFreeSpin(User user)
        {
            return Math.Max(0, (int)Math.Ceiling((user.NextFreeSpin - DateTimeOffset.UtcNow).TotalSeconds));
        }

        // The free spin once a day, else a spin owned; the prize drawn from the configuration's wheel of that kind.
        private void Spin(ClientSession session)
        {
            User user = session.User;
            spin_result result = new spin_result();
            bool free = SecondsToFreeSpin(user) == 0;
            if (free)
                user.NextFreeSpin = DateTimeOffset.UtcNow + FreeSpinInterval;
            if (free || user.DailySpins > 0)
            {
                if (!free)
                    user.DailySpins--;
                SpinPrize[] wheel = catalog.SpinPrizes.Where(p => p.Gold == !free).ToArray();
                if (wheel.Length == 0)
                    wheel = FallbackSpinPrizes;
                SpinPrize prize = wheel[random.Next(wheel.Length)];
                result.result = spin_result.result_enum.RESULT_OK;
                result.is_gold = !free;
                if (prize.Type == "cash")
                    result.prize = new user_info_update { type = user_info_update.type_enum.hard_currency, delta_amount = prize.Amount, final_amount = user.Hard += prize.Amount };
                else if (catalog.Products.TryGetValue(prize.Type, out Product bag) && bag.Type.StartsWith("type_bag"))
                    result.prize = new user_info_update { type = user_info_update.type_enum.BAG, product_id = bag.ProductId, delta_amount = prize.Amount, final_amount = Add(user.Owned, bag.ProductId, prize.Amount) };
                else
                    result.prize = new user_info_update { type = user_info_update.type_enum.soft_currency, delta_amount = prize.Amount, final_amount = user.Soft += prize.Amount };
            }
            result.spins_left = user.DailySpins;
            result.secs_until_next_free_bonus_spin = SecondsToFreeSpin(user);
            session.Send(new req { type = req.type_enum.SPIN_RESPONSE, spin_response_data = result });
        }

        private static user_timed_bag TimedBag(User user, int index)
        {
            TimedBagSlot slot = user.TimedBags[index];
            if (slot == null)
                return new user_timed_bag { slot = index + 1, status = user_timed_bag.status_enum.CLOSED };
            int remaining = slot.Started.HasValue ? Math.Max(0, slot.Kind.Time - (int)(DateTimeOffset.UtcNow - slot.Started.Value).TotalSeconds) : slot.Kind.Time;
            user_timed_bag.status_enum state = !slot.Started.HasValue ? user_timed_bag.status_enum.collected : remaining > 0 ? user_timed_bag.status_enum.waiting : user_timed_bag.status_enum.ready;
            return new user_timed_bag { id = slot.Kind.Id, slot = index + 1, status = state, seconds_remaining = remaining, expiration_time = remaining };
        }

        private static IEnumerable<user_timed_bag> TimedBagsState(User user)
        {
            return Enumerable.Range(0, user.TimedBags.Length).Select(i => TimedBag(user, i));
        }

        // A won match gives the timed bag of its tier in the first free slot.
        private timed_bag_info WinTimedBag(User user, int tier)
        {
            TimedBagKind kind = catalog.TimedBags.FirstOrDefault(k => k.TierId == tier);
            if (kind == null)
                return null;
            int index = Array.IndexOf(user.TimedBags, null);
            if (index < 0)
                return new timed_bag_info { would_have_won_timed_bag = true };
            user.TimedBags[index] = new TimedBagSlot { Kind = kind };
            return new timed_bag_info { would_have_won_timed_bag = true, new_user_timed_bag = TimedBag(user, index) };
        }

        // One bag opens at a time: the slot's bag starts its clock if no other one runs.
        private void StartTimedBag(ClientSession session, int slotId)
        {
            User user = session.User;
            start_timed_bag_for_slot_response result = new start_timed_bag_for_slot_response();
            bool opening = user.TimedBags.Any(b => b != null && b.Started.HasValue && TimedBag(user, Array.IndexOf(user.TimedBags, b)).seconds_remaining > 0);
            if (slotId < 1 || slotId > user.TimedBags.Length || user.TimedBags[slotId - 1] == null || user.TimedBags[slotId - 1].Started.HasValue || opening)
                result.result = (start_timed_bag_for_slot_response.result_enum)1;
            else
                user.TimedBags[slotId - 1].Started = DateTimeOffset.UtcNow;
            if (slotId >= 1 && slotId <= user.TimedBags.Length)
                result.user_timed_bags.Add(TimedBag(user, slotId - 1));
            session.Send(new req { type = req.type_enum.START_TIMED_BAG_FOR_SLOT_RESPONSE, start_timed_bag_for_slot_response_field = result });
        }

        // A ready bag opens free; a waiting one (forProduct) for its price per started time step left. Its coins and cash go to the wallet.
        private void OpenTimedBag(ClientSession session, int slotId, bool forProduct)
        {
            User user = session.User;
            bag_response result = new bag_response();
            TimedBagSlot slot = slotId >= 1 && slotId <= user.TimedBags.Length ? user.TimedBags[slotId - 1] : null;
            int price = 0;
            if (slot != null && slot.Started.HasValue)
            {
                int remaining = TimedBag(user, slotId - 1).seconds_remaining;
                price = slot.Kind.TimePerPrice > 0 ? (int)Math.Ceiling(remaining * slot.Kind.PricePerTime / (double)slot.Kind.TimePerPrice) : 0;
                if (remaining == 0 || (forProduct && Pay(user, slot.Kind.PriceType, price)))
                {
                    user.TimedBags[slotId - 1] = null;
                    Product coins = catalog.OfType("type_coins");
                    Product cash = catalog.OfType("type_cash");
                    if (slot.Kind.Coins > 0 && coins != null)
                    {
                        user.Soft += slot.Kind.Coins;
                        result.items_won.Add(new item_won { items_id = coins.ProductId, quantity = slot.Kind.Coins });
                    }
                    if (slot.Kind.Cash > 0 && cash != null)
                    {
                        user.Hard += slot.Kind.Cash;
                        result.items_won.Add(new item_won { items_id = cash.ProductId, quantity = slot.Kind.Cash });
                    }
                    if (slot.Kind.Cards > 0 && catalog.SkillsByQuantityId.Count > 0) // its cards: of the first skill
                        result.items_won.Add(new item_won { items_id = catalog.SkillsByQuantityId.Keys.First(), quantity = slot.Kind.Cards });
                }
            }
            session.Send(new req { type = forProduct ? req.type_enum.OPEN_TIMED_BAG_FOR_PRODUCT_RESPONSE : req.type_enum.OPEN_TIMED_BAG_FOR_SLOT_RESPONSE, open_timed_bag_for_slot_response_field = forProduct ? null : result, open_timed_bag_for_product_response_field = forProduct ? result : null });
            if (forProduct && result.items_won.Count > 0) // its price paid: the wallet as it stands, after the items the client adds
                SendWallet(session, user, slot.Kind.PriceType == "coins" ? -price : 0, slot.Kind.PriceType == "cash" ? -price : 0);
        }

        // A bag of the shop or the wheel that the user owns, opened: one of them less, its coins.
        private void OpenBag(ClientSession session, bag_request data)
        {
            User user = session.User;
            bag_response result = new bag_response();
            Product coins = catalog.OfType("type_coins");
            if (data != null && catalog.Products.TryGetValue("bag_" + data.type, out Product bag) && user.Owned.TryGetValue(bag.ProductId, out int owned) && owned > 0 && coins != null)
            {
                int amount = BagCoins * ((int)data.type + 1);
                user.Soft += amount;
                result.items_won.Add(new item_won { items_id = coins.ProductId, quantity = amount });
                result.products.Add(new user_info_update { type = user_info_update.type_enum.BAG, product_id = bag.ProductId, delta_amount = -1, final_amount = Add(user.Owned, bag.ProductId, -1) });
            }
            session.Send(new req { type = req.type_enum.BAG_RESPONSE, bag_response_data = result });
        }

        private void RequestMatch(ClientSession session, request_match data)
        {
            if (data == null || data.opponent_id == null || !online.TryGetValue(data.opponent_id, out ClientSession opponent))
            {
                session.Send(new req { type = req.type_enum.MATCH_REQUEST_DECLINED, match_request_declined_data = new match_request_declined { opponent_id = data != null ? data.opponent_id : null } });
                return;
            }
            opponent.Send(new req { type = req.type_enum.MATCH_REQUEST, match_request_data = new match_request { opponent_id = session.User.Id, opponent_name = session.User.DisplayName, tier_id = data.tier_id, is_all_in = data.is_all_in } });
            challenges[(session.User.Id, data.opponent_id)] = data.tier_id;
        }

        // A challenge accepted (REPLY_MATCH names the challenger): the challenger hears the answer as the friend's request of the
        // same tier, which its client meets as the answer to its own. The challenger's reply to that closes nothing more; both then
        // queue for each other (ENTER_GAME_QUEUE, is_challenge) and are paired.
        private void ReplyMatch(ClientSession session, match_request data)
        {
            if (data == null || data.opponent_id == null || !challenges.Remove((data.opponent_id, session.User.Id)))
                return;
            if (online.TryGetValue(data.opponent_id, out ClientSession challenger))
                challenger.Send(new req { type = req.type_enum.MATCH_REQUEST, match_request_data = new match_request { opponent_id = session.User.Id, opponent_name = session.User.DisplayName, tier_id = data.tier_id } });
        }

        // A rematch asked from the reward page (ENTER_GAME_QUEUE, is_rematch, naming the last opponent) goes to the opponent while it is
        // online (MATCH_REQUEST, is_rematch), else it is declined at once; the opponent's own ask pairs them in that tier (EnterGameQueue).
        private void AskRematch(ClientSession session, enter_game_queue_request data)
        {
            if (online.TryGetValue(data.opponent_id, out ClientSession opponent))
            {
                opponent.Send(new req { type = req.type_enum.MATCH_REQUEST, match_request_data = new match_request { opponent_id = session.User.Id, opponent_name = session.User.DisplayName, tier_id = data.tier_id, is_rematch = true } });
                return;
            }
            LeaveQueue(session);
            session.Send(new req { type = req.type_enum.MATCH_REQUEST_DECLINED, match_request_declined_data = new match_request_declined { opponent_id = data.opponent_id, is_rematch = true } });
        }

        // The reward page left (its decline names no one): a rematch asked between the player and its last opponent, by either, is off,
        // and the opponent hears it refused (MATCH_REQUEST_DECLINED, is_rematch).
        private void DeclineRematch(ClientSession session)
        {
            if (session.LastMatch == null)
                return;
            User opponent = session.LastMatch.Opponent(session).User;
            string key = string.Join("|", new[] { session.User.Id, opponent.Id }.OrderBy(id => id, StringComparer.Ordinal));
            if (!waiting.TryGetValue(key, out ClientSession asker) || !queued[asker].is_rematch)
                return;
            LeaveQueue(asker);
            if (online.TryGetValue(opponent.Id, out ClientSession other))
                other.Send(new req { type = req.type_enum.MATCH_REQUEST_DECLINED, match_request_declined_data = new match_request_declined { opponent_id = session.User.Id, is_rematch = true } });
        }

        private void DeclineMatch(ClientSession session, decline_match_request data)
        {
            if (data != null && data.opponent_id == null)
                DeclineRematch(session);
            if (data != null && data.opponent_id != null)
                challenges.Remove((data.opponent_id, session.User.Id));
            if (data != null && data.opponent_id != null && online.TryGetValue(data.opponent_id, out ClientSession opponent))
                opponent.Send(new req { type = req.type_enum.MATCH_REQUEST_DECLINED, match_request_declined_data = new match_request_declined { opponent_id = session.User.Id, is_rematch = data.is_rematch } });
        }
    }
}
