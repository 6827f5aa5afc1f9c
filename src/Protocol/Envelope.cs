// The game protocol: Envelope messages (protobuf-net contracts shared by the client and the server stand-in).
using ProtoBuf;
using System.Collections.Generic;

namespace soccer
{
    [ProtoContract]
    public partial class envelope
    {
        public enum compression_type_enum
        {
            NONE = 0,
            ZLIB = 1
        }

        [ProtoMember(1)]
        public compression_type_enum compression_type { get; set; }

        [ProtoMember(2)]
        public req uncompressed_data { get; set; }

        [ProtoMember(3)]
        public byte[] compressed_data { get; set; }

        [ProtoMember(4)]
        public int uncompressed_size { get; set; }
    }

    [ProtoContract]
    public partial class req
    {
        public enum type_enum
        {
            ACHIEVEMENT_REWARD_RESPONSE = 0,
            ADS_REWARD_TOKEN = 1,
            BAG_RESPONSE = 2,
            BOT_MATCH_END = 3,
            BOT_MATCH_ENDED = 4,
            BOT_MATCH_REWARD_RESPONSE = 5,
            BOT_MATCH_START_RESPONSE = 6,
            CAREER_FRIENDS_PROGRESS = 7,
            CAREER_REWARD = 8,
            CAREER_STATUS_UPDATED = 9,
            CHAT_MESSAGE = 10,
            CHAT_MESSAGE_OUTSIDE_GAME = 11,
            CLIENT_DISCONNECT = 12,
            COLLECT_FREE_COINS_RESPONSE = 13,
            CREATE_SESSION = 14,
            CUP_EVENT_STATUS_UPDATE = 15,
            DECLINE_MATCH_REQUEST = 16,
            END_TURN = 17,
            ENTER_GAME_QUEUE = 18,
            ENTER_GAME_QUEUE_RESPONSE = 19,
            EXTRA_TIME = 20,
            FIND_REFEREE_MATCH_RESPONSE = 21,
            FRIENDS_ACTIVITY = 22,
            FRIENDS_REQUEST = 23,
            FRIEND_ONLINE = 24,
            GAME_ABORT = 25,
            GAME_ENDED = 26,
            GAME_STARTED = 27,
            GAME_STARTING = 28,
            GET_CUP_EVENT = 29,
            GET_FRIENDS_RESPONSE = 30,
            GET_LEADERBOARD_INFO = 31,
            GET_LEADERBOARD_RESPONSE = 32,
            GET_SEASONAL_LEADERBOARD_COUNTRY = 33,
            GET_SEASONAL_LEADERBOARD_RESPONSE = 34,
            GET_USER_INFO = 35,
            GIFT_ACTION_RESPONSE = 36,
            GIFT_BROADCAST = 37,
            GOALKEEPER_OUTCOME = 38,
            LUCKY_BALL_EVENT = 39,
            MARK_CUP_EVENT = 40,
            MATCH_REQUEST = 41,
            MATCH_REQUEST_DECLINED = 42,
            NEW_ACHIEVEMENT_RESPONSE = 43,
            OPEN_TIMED_BAG_FOR_PRODUCT_RESPONSE = 44,
            OPEN_TIMED_BAG_FOR_SLOT_RESPONSE = 45,
            OPPONENT_LEAVE = 46,
            PING = 47,
            PING_RESPONSE = 48,
            PROMO_AREA = 49,
            PURCHASE_OTHER_RESPONSE = 50,
            PURCHASE_PRODUCT_RESPONSE = 51,
            REFEREE_GOALKEEPER_REQUEST = 52,
            REFEREE_REQUEST = 53,
            REPLY_MATCH = 54,
            REQUEST_MATCH = 55,
            REQ_BAG_REQUEST = 56,
            REQ_MINIMIZE_GAME = 57,
            REQ_POM_BAG = 58,
            REQ_QUIT_MATCH = 59,
            REQ_SERVER_TIME = 60,
            REQ_UPGRADE_GUEST = 61,
            REQ_VALIDATE_TRANSACTION = 62,
            REWARD_FACEBOOK_REFERRALS_COLLECT = 63,
            SEASONAL_LEADERBOARD_CLAIM_REWARD = 64,
            SEASONAL_LEADERBOARD_COUNTRY_INFO = 65,
            SEASONAL_LEADERBOARD_INFO = 66,
            SEND_EQUIPPED = 67,
            SERVER_MINIMIZED = 68,
            SERVER_POLICY_UPDATED = 69,
            SERVER_TIME_RESPONSE = 70,
            SESSION_STATE_RESPONSE = 71,
            SHOP_CARD_DATA = 72,
            SHOT_OUTCOME = 73,
            SHOT_TAKEN = 74,
            SPECIAL_EVENT_AWARD_RESPONSE = 75,
            SPECIAL_EVENT_REWARD = 76,
            SPIN_RESPONSE = 77,
            START_SHOT_ANIMATION = 78,
            START_TIMED_BAG_FOR_SLOT_RESPONSE = 79,
            TIME_OUT = 80,
            TURN_START = 81,
            TURN_TIMEOUT = 82,
            UPDATE_BACK_WRITING = 83,
            UPDATE_CLIENT_STATE = 84,
            UPDATE_COLLECT_DAILY_BONUS = 85,
            UPDATE_STATE = 86,
            UPGRADE_GUEST_RESPONSE = 87,
            USER_INFO_RESPONSE = 88,
            USER_INFO_UPDATE = 89,
            VALIDATE_TRANSACTION_RESPONSE = 90,
            game_hide = 91,
            start_game = 92,
            LEAVE_GAME_QUEUE = 93,
            SPIN = 94,
            PURCHASE_PRODUCT = 95,
            PURCHASE_OTHER = 96,
            TUTORIAL_SHOWN = 97,
            CAREER_STATUS = 98,
            CAREER_SP_ENDED = 99,
            CAREER_INFINITE_MATCHES = 100,
            CAREER_FRIENDS_PROGRESS_REQUEST = 101,
            UPDATE_USER_INFO = 102,
            START_TIMED_BAG_FOR_SLOT = 103,
            OPEN_TIMED_BAG_FOR_PRODUCT = 104,
            ASK_TIMED_BAG = 105,
            REFEREE_RESPONSE = 106,
            REFEREE_GOALKEEPER_RESPONSE = 107,
            CLIENT_STATE = 108,
            BUNDLE_STATUS = 109,
            COLLECT_DAILY_BONUS = 110,
            OPEN_TIMED_BAG_FOR_SLOT = 111,
            GIFT_ACTION = 112,
            ACHIEVEMENT_REWARD = 113
        }

        [ProtoMember(1)]
        public type_enum type { get; set; }

        [ProtoMember(2)]
        public string stat_data { get; set; }

        [ProtoMember(3)]
        public float rtt_data { get; set; }

        [ProtoMember(4)]
        public ulong server_timestamp { get; set; }

        [ProtoMember(5)]
        public ping ping_data { get; set; }

        [ProtoMember(6)]
        public ping pang_data { get; set; }

        [ProtoMember(7)]
        public create_session create_session_data { get; set; }

        [ProtoMember(8)]
        public session_state session_state_data { get; set; }

        [ProtoMember(9)]
        public upgrade_guest upgrade_guest_request_data { get; set; }

        [ProtoMember(10)]
        public upgrade_guest_result upgrade_guest_response_data { get; set; }

        [ProtoMember(11)]
        public minimize_game minimize_game_data { get; set; }

        [ProtoMember(12)]
        public disconnect disconnect_data { get; set; }

        [ProtoMember(13)]
        public configuration_changed configuration_changed_data { get; set; }

        [ProtoMember(14)]
        public string user_info_request_data { get; set; }

        [ProtoMember(15)]
        public user_data user_info_response_data { get; set; }

        [ProtoMember(16)]
        public user_info_update user_info_update_data { get; set; }

        [ProtoMember(17)]
        public int equipped_items_slot { get; set; }

        [ProtoMember(18)]
        public string equipped_items_data { get; set; }

        [ProtoMember(19)]
        public string new_items_data { get; set; }

        [ProtoMember(20)]
        public string add_friend_data { get; set; }

        [ProtoMember(21)]
        public int set_accept_challenges_data { get; set; }

        [ProtoMember(22)]
        public enter_game_queue_request enter_game_queue_request_data { get; set; }

        [ProtoMember(23)]
        public enter_game_queue_result enter_game_queue_response_data { get; set; }

        [ProtoMember(24)]
        public game_starting game_starting_data { get; set; }

        [ProtoMember(25)]
        public game_started game_started_data { get; set; }

        [ProtoMember(26)]
        public shot_taken shot_taken_data { get; set; }

        [ProtoMember(27)]
        public shot_outcome shot_outcome_data { get; set; }

        [ProtoMember(28)]
        public goalkeeper_outcome goalkeeper_outcome_data { get; set; }

        [ProtoMember(29)]
        public turn_start turn_start_data { get; set; }

        [ProtoMember(30)]
        public turn_end turn_end_data { get; set; }

        [ProtoMember(31)]
        public turn_timeout turn_timeout_data { get; set; }

        [ProtoMember(32)]
        public extra_time extra_time_data { get; set; }

        [ProtoMember(33)]
        public time_out time_out_data { get; set; }

        [ProtoMember(34)]
        public game_ended game_ended_data { get; set; }

        [ProtoMember(35)]
        public lucky_ball lucky_ball_data { get; set; }

        [ProtoMember(36)]
        public referee_request referee_request_data { get; set; }

        [ProtoMember(37)]
        public referee_request_goalkeeper referee_request_goalkeeper_data { get; set; }

        [ProtoMember(38)]
        public bot_match_start bot_match_start_data { get; set; }

        [ProtoMember(39)]
        public bot_match_end bot_match_end_data { get; set; }

        [ProtoMember(40)]
        public bot_match_reward bot_match_reward_data { get; set; }

        [ProtoMember(41)]
        public career_status_data career_status_update_data { get; set; }

        [ProtoMember(42)]
        public career_reward career_reward_data { get; set; }

        [ProtoMember(43)]
        public career_friends_progress career_friends_progress_data { get; set; }

        [ProtoMember(44)]
        public List<leaderboard_entry> get_leaderboard_response_data { get; set; } = new List<leaderboard_entry>();

        [ProtoMember(45)]
        public List<friend_info> get_friend_response_data { get; set; } = new List<friend_info>();

        [ProtoMember(46)]
        public friend_online friend_online_data { get; set; }

        [ProtoMember(47)]
        public friends_activity friends_activity_data { get; set; }

        [ProtoMember(48)]
        public request_match request_match_data { get; set; }

        [ProtoMember(49)]
        public match_request match_request_data { get; set; }

        [ProtoMember(50)]
        public decline_match_request decline_match_request_data { get; set; }

        [ProtoMember(51)]
        public match_request_declined match_request_declined_data { get; set; }

        [ProtoMember(52)]
        public chat_message chat_message_data { get; set; }

        [ProtoMember(53)]
        public chat_message_notification chat_message_notification_data { get; set; }

        [ProtoMember(54)]
        public gift_action gift_action_request_data { get; set; }

        [ProtoMember(55)]
        public gift_action_result gift_action_response_data { get; set; }

        [ProtoMember(56)]
        public List<string> reward_facebook_referrals_data { get; set; } = new List<string>();

        [ProtoMember(57)]
        public free_coins_bonus collect_free_coins_response_data { get; set; }

        [ProtoMember(58)]
        public bag_request bag_request_data { get; set; }

        [ProtoMember(59)]
        public bag_response bag_response_data { get; set; }

        [ProtoMember(60)]
        public string pom_id { get; set; }

        [ProtoMember(61)]
        public List<int> pom_products_list { get; set; } = new List<int>();

        [ProtoMember(62)]
        public spin_result spin_response_data { get; set; }

        [ProtoMember(63)]
        public purchase_product_result purchase_product_response_data { get; set; }

        [ProtoMember(64)]
        public purchase_other_result purchase_other_response_data { get; set; }

        [ProtoMember(65)]
        public validate_transaction validate_transaction_request_data { get; set; }

        [ProtoMember(66)]
        public validate_transaction_result validate_transaction_response_data { get; set; }

        [ProtoMember(67)]
        public start_timed_bag_for_slot_response start_timed_bag_for_slot_response_field { get; set; }

        [ProtoMember(68)]
        public bag_response open_timed_bag_for_slot_response_field { get; set; }

        [ProtoMember(69)]
        public bag_response open_timed_bag_for_product_response_field { get; set; }

        [ProtoMember(70)]
        public shop_cards shop_card_data { get; set; }

        [ProtoMember(71)]
        public string ads_reward_token_data { get; set; }

        [ProtoMember(72)]
        public new_achievement_result new_achievement_response_data { get; set; }

        [ProtoMember(73)]
        public achievement_reward_result achievement_reward_response_data { get; set; }

        [ProtoMember(74)]
        public List<target> update_state_data { get; set; } = new List<target>(); // the server's targets of a shooting race (TargetsManager.UpdateState)

        [ProtoMember(75)]
        public List<target> update_client_state_data { get; set; } = new List<target>(); // the master client's targets (TargetsManager.UpdateClientState)

        [ProtoMember(76)]
        public cup_event_status_data cup_event_status_update_data { get; set; }

        [ProtoMember(77)]
        public string seasonal_leaderboard_country_code { get; set; }

        [ProtoMember(78)]
        public seasonal_leaderboard_response seasonal_leaderboard_response_data { get; set; }

        [ProtoMember(79)]
        public seasonal_leaderboard_country_result seasonal_leaderboard_country_response_data { get; set; }

        [ProtoMember(80)]
        public seasonal_leaderboard_result seasonal_leaderboard_result_data { get; set; }
    }

    [ProtoContract]
    public partial class ping
    {
        [ProtoMember(1)]
        public int id { get; set; }

        [ProtoMember(2)]
        public float player_rtt { get; set; }

        [ProtoMember(3)]
        public double timestamp { get; set; }
    }
}
