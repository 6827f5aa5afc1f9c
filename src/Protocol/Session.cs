// The game protocol: Session messages (protobuf-net contracts shared by the client and the server stand-in).
using ProtoBuf;
using System.Collections.Generic;

namespace soccer
{
    [ProtoContract]
    public partial class create_session
    {
        public enum realm_enum
        {
            GUEST_REALM = 0,
            FACEBOOK = 1,
            FB = FACEBOOK,
            Facebook = FACEBOOK,
            GOOGLE = 4,
            GUEST = GUEST_REALM,
            Guest = GUEST_REALM,
            MC = 7,
            MC_EMAIL = 8,
            MC_GANG = 9,
            PRODUCTION = 10,
            REAL = 11,
            deviceid = GUEST_REALM,
            facebook = FACEBOOK,
            realm_facebook = FACEBOOK
        }

        [ProtoMember(1)]
        public realm_enum realm { get; set; }

        [ProtoMember(2)]
        public string username { get; set; }

        [ProtoMember(3)]
        public string password { get; set; }

        [ProtoMember(4)]
        public string authentication_token { get; set; }

        [ProtoMember(5)]
        public string push_notification_token { get; set; }

        [ProtoMember(6)]
        public int client_version { get; set; }

        [ProtoMember(7)]
        public int device_platform { get; set; }

        [ProtoMember(8)]
        public string device_name { get; set; }

        [ProtoMember(9)]
        public string openuid { get; set; }

        [ProtoMember(10)]
        public string iad { get; set; }

        [ProtoMember(11)]
        public locale_info locale { get; set; }

        [ProtoMember(12)]
        public login_context context { get; set; }
    }

    [ProtoContract]
    public partial class locale_info
    {
        [ProtoMember(1)]
        public string language_code { get; set; }

        [ProtoMember(2)]
        public string region_code { get; set; }
    }

    [ProtoContract]
    public partial class login_context
    {
        public enum type_entry
        {
            NOTIFICATION = 0,
            NORMAL = 1
        }

        public enum notification_type
        {
            MARKETING = 0,
            SOCIAL = 1
        }

        [ProtoMember(1)]
        public type_entry entry { get; set; }

        [ProtoMember(2)]
        public notification_type type { get; set; }

        [ProtoMember(3)]
        public string entry_point { get; set; }
    }

    [ProtoContract]
    public partial class session_state
    {
        public enum daily_bonus_enum
        {
            SOFT_CURRENCY = 0,
            HARD_CURRENCY = 1
        }

        [ProtoMember(1)]
        public string user_id { get; set; }

        [ProtoMember(2)]
        public ulong server_timestamp { get; set; }

        [ProtoMember(3)]
        public int latest_configuration { get; set; }

        [ProtoMember(4)]
        public bool is_first_login_ever { get; set; }

        [ProtoMember(5)]
        public bool is_paying_customer { get; set; }

        [ProtoMember(6)]
        public bool is_client_update_available { get; set; }

        [ProtoMember(7)]
        public string server_props { get; set; }

        [ProtoMember(8)]
        public List<setting> settings { get; set; } = new List<setting>();

        [ProtoMember(9)]
        public List<customization_info> equipped_items { get; set; } = new List<customization_info>();

        [ProtoMember(10)]
        public List<customization_info> back_writing { get; set; } = new List<customization_info>();

        [ProtoMember(11)]
        public free_coins_bonus free_coins_bonus { get; set; }

        [ProtoMember(12)]
        public int daily_bonus_quantity { get; set; }

        [ProtoMember(13)]
        public daily_bonus_enum daily_bonus_type { get; set; }

        [ProtoMember(14)]
        public int secs_until_next_free_bonus_spin { get; set; }

        [ProtoMember(15)]
        public user_info_update facebook_bonus { get; set; }

        [ProtoMember(16)]
        public user_info_update upgrade_bonus { get; set; }

        [ProtoMember(17)]
        public List<referral_reward_info> facebook_referral_rewards { get; set; } = new List<referral_reward_info>();

        [ProtoMember(18)]
        public List<string> achievements { get; set; } = new List<string>();

        [ProtoMember(19)]
        public List<string> achievements_to_collect { get; set; } = new List<string>();

        [ProtoMember(20)]
        public List<abtest_registration> user_abtests { get; set; } = new List<abtest_registration>();

        [ProtoMember(21)]
        public List<user_timed_bag> user_timed_bags { get; set; } = new List<user_timed_bag>();

        [ProtoMember(22)]
        public shop_cards shop_card_data { get; set; }

        [ProtoMember(23)]
        public career_status_data career_status { get; set; }

        [ProtoMember(24)]
        public tutorial_status tutorial_data { get; set; }

        [ProtoMember(25)]
        public cup_event_status_data cup_event_status { get; set; }

        [ProtoMember(26)]
        public cup_event_visibility cup_event_visibility { get; set; }

        [ProtoMember(27)]
        public uint competition_id { get; set; }

        [ProtoMember(28)]
        public int current_league { get; set; }

        [ProtoMember(29)]
        public int seconds_to_competition_end { get; set; }

        [ProtoMember(30)]
        public leaderboard_results leaderboard_result_data { get; set; }

        [ProtoMember(31)]
        public seasonal_leaderboard_registration seasonal_leaderboard_registration_data { get; set; }

        [ProtoMember(32)]
        public seasonal_leaderboard_result seasonal_leaderboard_result_data { get; set; }
    }

    [ProtoContract]
    public partial class setting
    {
        public enum setting_enum
        {
            RECEIVE_FRIENDS_ONLINE_STATUS = 0,
            SEND_ONLINE_STATUS = 1
        }

        [ProtoMember(1)]
        public setting_enum name { get; set; }

        [ProtoMember(2)]
        public setting_value value { get; set; }
    }

    [ProtoContract]
    public partial class setting_value
    {
        [ProtoMember(1)]
        public bool bool_value { get; set; }
    }

    [ProtoContract]
    public partial class tutorial_status
    {
        [ProtoMember(1)]
        public int index { get; set; }

        [ProtoMember(2)]
        public List<int> completed_states { get; set; } = new List<int>();
    }

    [ProtoContract]
    public partial class abtest_registration
    {
        [ProtoMember(1)]
        public string test_id { get; set; }

        [ProtoMember(2)]
        public string test_group { get; set; }
    }

    [ProtoContract]
    public partial class free_coins_bonus
    {
        [ProtoMember(1)]
        public int secs_until_next_bonus { get; set; }
    }

    [ProtoContract]
    public partial class configuration_changed
    {
        [ProtoMember(1)]
        public int new_configuration_version { get; set; }
    }

    [ProtoContract]
    public partial class minimize_game
    {
        [ProtoMember(1)]
        public bool pause { get; set; }
    }

    [ProtoContract]
    public partial class disconnect
    {
        public enum reason_enum
        {
            NONE = 0,
            LOGIN_PROBLEM = 1,
            SECONDARY_CONN_KILLS_FIRST = 2,
            TIMEOUT = 3,
            USER_BANNED = 4,
            upgrade_client_request = 5,
            why_am_i_here = 6
        }

        [ProtoMember(1)]
        public reason_enum reason { get; set; }
    }

    [ProtoContract]
    public partial class upgrade_guest
    {
        [ProtoMember(1)]
        public string facebook_token { get; set; }
    }

    [ProtoContract]
    public partial class upgrade_guest_result
    {
        public enum result_enum
        {
            RESULT_FAIL = 0,
            RESULT_OK = 1
        }

        [ProtoMember(1)]
        public result_enum result { get; set; }
    }

    [ProtoContract]
    public partial class user_data
    {
        [ProtoMember(1)]
        public string user_id { get; set; }

        [ProtoMember(2)]
        public string display_name { get; set; }

        [ProtoMember(3)]
        public string country_code { get; set; }

        [ProtoMember(4)]
        public int level { get; set; }

        [ProtoMember(5)]
        public ulong total_winnings { get; set; }

        [ProtoMember(6)]
        public int games_played { get; set; }

        [ProtoMember(7)]
        public int games_won { get; set; }

        [ProtoMember(8)]
        public int goals_scored { get; set; }

        [ProtoMember(9)]
        public int win_streak { get; set; }

        [ProtoMember(10)]
        public int best_win_streak { get; set; }

        [ProtoMember(11)]
        public string best_shots { get; set; }

        [ProtoMember(12)]
        public int career_stage { get; set; }

        [ProtoMember(13)]
        public int career_stars { get; set; }

        [ProtoMember(14)]
        public int best_rank_global { get; set; }

        [ProtoMember(15)]
        public int best_rank_country { get; set; }

        [ProtoMember(16)]
        public string equipped_ball { get; set; }

        [ProtoMember(17)]
        public int equipped_ball_level { get; set; }

        [ProtoMember(18)]
        public List<customization_info> equipped_items { get; set; } = new List<customization_info>();

        [ProtoMember(19)]
        public List<product_info> cups { get; set; } = new List<product_info>();

        [ProtoMember(20)]
        public List<int> achievements_data { get; set; } = new List<int>();
    }

    [ProtoContract]
    public partial class user_info_update
    {
        public enum type_enum
        {
            BAG = 0,
            BALL = 1,
            HardCurrencyName = 2,
            InventoryName = 3,
            PRODUCT = 4,
            SoftCurrencyName = 5,
            TIMED_BAG = 6,
            cs = 7,
            hard_currency = 8,
            portal_item = 9,
            pq = 10,
            soft_currency = 11,
            ws = 12
        }

        [ProtoMember(1)]
        public type_enum type { get; set; }

        [ProtoMember(2)]
        public int product_id { get; set; }

        [ProtoMember(3)]
        public int delta_amount { get; set; }

        [ProtoMember(4)]
        public int final_amount { get; set; }
    }

    [ProtoContract]
    public partial class customization_info
    {
        [ProtoMember(1)]
        public int slot_id { get; set; }

        [ProtoMember(2)]
        public string equipped_items { get; set; }
    }

    [ProtoContract]
    public partial class player_customization
    {
        [ProtoMember(1)]
        public List<customization_info> equipped_items { get; set; } = new List<customization_info>();
    }

    [ProtoContract]
    public partial class product_info
    {
        [ProtoMember(1)]
        public int id { get; set; }

        [ProtoMember(2)]
        public int quantity { get; set; }
    }
}
