// The game protocol: Competition messages (protobuf-net contracts shared by the client and the server stand-in).
using ProtoBuf;
using System.Collections.Generic;

namespace soccer
{
    [ProtoContract]
    public partial class leaderboard_entry
    {
        [ProtoMember(1)]
        public string user_id { get; set; }

        [ProtoMember(2)]
        public string facebook_id { get; set; }

        [ProtoMember(3)]
        public string display_name { get; set; }

        [ProtoMember(4)]
        public string country_code { get; set; }

        [ProtoMember(5)]
        public int level { get; set; }

        [ProtoMember(6)]
        public uint rank { get; set; }

        [ProtoMember(7)]
        public ulong winnings { get; set; }
    }

    [ProtoContract]
    public partial class leaderboard_result
    {
        public enum result_type
        {
            FRIENDS = 0,
            WORLD = 1,
            country = 2,
            friends = 3,
            league = 4,
            result_type_friends = 5,
            result_type_full = 6,
            result_type_league = 7,
            result_type_world = 8,
            world = 9
        }

        [ProtoMember(1)]
        public result_type type { get; set; }

        [ProtoMember(2)]
        public uint rank { get; set; }

        [ProtoMember(3)]
        public uint league { get; set; }

        [ProtoMember(4)]
        public string country { get; set; }

        [ProtoMember(5)]
        public leaderboard_award award { get; set; }

        [ProtoMember(6)]
        public List<leaderboard_entry> entries { get; set; } = new List<leaderboard_entry>();
    }

    [ProtoContract]
    public partial class leaderboard_results
    {
        [ProtoMember(1)]
        public List<leaderboard_result> leaderboards { get; set; } = new List<leaderboard_result>();

        [ProtoMember(2)]
        public ulong winnings { get; set; }
    }

    [ProtoContract]
    public partial class leaderboard_award
    {
        // The hard currency's award, under the three names the client reads it by (the session state's, the prize panel's, the
        // competition's end page's); 0, the soft currency's.
        public enum result_type
        {
            CASH = 1,
            DELTA_AMOUNT_HARD = 1,
            cash = 1
        }

        [ProtoMember(1)]
        public result_type type { get; set; }

        [ProtoMember(2)]
        public int amount { get; set; }
    }

    [ProtoContract]
    public partial class leaderboard_country_entry
    {
        [ProtoMember(1)]
        public string country_code { get; set; }

        [ProtoMember(2)]
        public uint rank { get; set; }

        [ProtoMember(3)]
        public ulong winnings { get; set; }
    }

    [ProtoContract]
    public partial class seasonal_leaderboard_response
    {
        [ProtoMember(1)]
        public List<leaderboard_country_entry> country_leaderboard { get; set; } = new List<leaderboard_country_entry>();

        [ProtoMember(2)]
        public leaderboard_country_entry user_leaderboard { get; set; }
    }

    [ProtoContract]
    public partial class seasonal_leaderboard_result
    {
        [ProtoMember(1)]
        public leaderboard_award award { get; set; }
    }

    [ProtoContract]
    public partial class seasonal_leaderboard_country_result
    {
        [ProtoMember(1)]
        public string country_code { get; set; }

        [ProtoMember(2)]
        public List<leaderboard_entry> top_contributors { get; set; } = new List<leaderboard_entry>();
    }

    [ProtoContract]
    public partial class seasonal_leaderboard_registration
    {
        [ProtoMember(1)]
        public string seasonal_leaderboard_id { get; set; }
    }

    [ProtoContract]
    public partial class career_status_data
    {
        [ProtoMember(1)]
        public uint lives { get; set; }

        [ProtoMember(2)]
        public uint max_lives { get; set; }

        [ProtoMember(3)]
        public int secs_to_next_free_life { get; set; }

        [ProtoMember(4)]
        public int secs_to_infinite_match_end { get; set; }

        [ProtoMember(5)]
        public List<career_stage> stages { get; set; } = new List<career_stage>();
    }

    [ProtoContract]
    public partial class career_stage
    {
        [ProtoMember(1)]
        public int id { get; set; }

        [ProtoMember(2)]
        public int status { get; set; }
    }

    [ProtoContract]
    public partial class career_reward
    {
        [ProtoMember(1)]
        public List<user_info_update> prize { get; set; } = new List<user_info_update>();
    }

    [ProtoContract]
    public partial class career_friends_progress
    {
        [ProtoMember(1)]
        public List<friend_progress> progress { get; set; } = new List<friend_progress>();
    }

    [ProtoContract]
    public partial class cup_event_status_data
    {
        [ProtoMember(1)]
        public int current_chapter_id { get; set; }

        [ProtoMember(2)]
        public bool is_playing { get; set; }

        [ProtoMember(3)]
        public int current_stage_id { get; set; }

        [ProtoMember(4)]
        public uint lives { get; set; }

        [ProtoMember(5)]
        public long secs_to_coming_soon { get; set; }

        [ProtoMember(6)]
        public long secs_to_start { get; set; }

        [ProtoMember(7)]
        public long secs_to_end { get; set; }

        [ProtoMember(8)]
        public long secs_to_end_session { get; set; }

        [ProtoMember(9)]
        public long secs_to_ui_end { get; set; }

        [ProtoMember(10)]
        public long secs_to_last_continue { get; set; }

        [ProtoMember(11)]
        public bool free_ticket_available { get; set; }

        [ProtoMember(12)]
        public List<int> allowed_tier_ids { get; set; } = new List<int>();

        [ProtoMember(13)]
        public int custom_fee { get; set; }

        [ProtoMember(14)]
        public int custom_prize { get; set; }

        [ProtoMember(15)]
        public int max_stage_id { get; set; }

        [ProtoMember(16)]
        public int previous_stage_id { get; set; }

        [ProtoMember(17)]
        public int attempt_count { get; set; }

        [ProtoMember(18)]
        public List<int> winnings_count { get; set; } = new List<int>();

        [ProtoMember(19)]
        public int start_level { get; set; }
    }

    [ProtoContract]
    public partial class cup_event_visibility
    {
        [ProtoMember(1)]
        public int visible_chapter_id { get; set; }

        [ProtoMember(2)]
        public long secs_to_end_visibility { get; set; }
    }
}
