// The game protocol: Match messages (protobuf-net contracts shared by the client and the server stand-in).
using ProtoBuf;
using System.Collections.Generic;

namespace soccer
{
    [ProtoContract]
    public partial class enter_game_queue_request
    {
        public enum game_type_enum
        {
            BOT = 0,
            MULTIPLAYER = 1
        }

        [ProtoMember(1)]
        public game_type_enum game_type { get; set; }

        [ProtoMember(2)]
        public int tier_id { get; set; }

        [ProtoMember(3)]
        public bool is_rematch { get; set; }

        [ProtoMember(4)]
        public bool is_challenge { get; set; }

        [ProtoMember(5)]
        public bool use_cash_conversion { get; set; }

        [ProtoMember(6)]
        public string opponent_id { get; set; }

        [ProtoMember(7)]
        public int last_career_stage { get; set; }

        [ProtoMember(8)]
        public bool disable_bot_logics { get; set; }

        [ProtoMember(9)]
        public player_customization player_customization { get; set; }

        [ProtoMember(10)]
        public player_customization player_back_writing { get; set; }
    }

    [ProtoContract]
    public partial class enter_game_queue_result
    {
        public enum result_enum
        {
            SUCCESS = 0
        }

        [ProtoMember(1)]
        public result_enum result { get; set; }
    }

    [ProtoContract]
    public partial class game_starting
    {
        [ProtoMember(1)]
        public string match_id { get; set; }

        [ProtoMember(2)]
        public int user_id { get; set; }

        [ProtoMember(3)]
        public string opponent_id { get; set; }

        [ProtoMember(4)]
        public string opponent_display_name { get; set; }

        [ProtoMember(5)]
        public int opponent_level { get; set; }

        [ProtoMember(6)]
        public string opponent_client_version { get; set; }

        [ProtoMember(7)]
        public player_customization opponent_customization { get; set; }

        [ProtoMember(8)]
        public player_customization opponent_back_writing { get; set; }

        [ProtoMember(9)]
        public int position_pattern { get; set; }

        [ProtoMember(10)]
        public int random_seed { get; set; }

        [ProtoMember(11)]
        public List<int> tricks_list { get; set; } = new List<int>();

        [ProtoMember(12)]
        public float match_duration { get; set; }

        [ProtoMember(13)]
        public game_metadata game_metadata { get; set; }
    }

    [ProtoContract]
    public partial class game_metadata
    {
        [ProtoMember(1)]
        public int tier_id { get; set; }

        [ProtoMember(2)]
        public string weather_condition { get; set; }

        [ProtoMember(3)]
        public double fireball_decrease_multiplier { get; set; }

        [ProtoMember(4)]
        public bool eligible_for_leaderboard_winnings { get; set; }
    }

    [ProtoContract]
    public partial class game_started
    {
        [ProtoMember(1)]
        public ulong server_timestamp { get; set; }

        [ProtoMember(2)]
        public string starting_player_id { get; set; }

        [ProtoMember(3)]
        public int turn_timeout { get; set; }

        [ProtoMember(4)]
        public float countdown { get; set; }

        [ProtoMember(5)]
        public double target_window { get; set; }

        [ProtoMember(6)]
        public double opponent_rtt { get; set; }

        [ProtoMember(7)]
        public wall walls { get; set; }
    }

    [ProtoContract]
    public partial class game_ended
    {
        public enum type_enum
        {
            NORMAL = 0,
            FORFAIT = 1,
            opponent_disconnect = 2
        }

        [ProtoMember(1)]
        public type_enum type { get; set; }

        [ProtoMember(2)]
        public timed_bag_info timed_bag_info { get; set; }
    }

    [ProtoContract]
    public partial class timed_bag_info
    {
        [ProtoMember(1)]
        public bool would_have_won_timed_bag { get; set; }

        [ProtoMember(2)]
        public user_timed_bag new_user_timed_bag { get; set; }
    }

    [ProtoContract]
    public partial class turn_start
    {
        [ProtoMember(1)]
        public bool swap_roles { get; set; }

        [ProtoMember(2)]
        public int turn_timeout { get; set; }

        [ProtoMember(3)]
        public int player_points { get; set; }

        [ProtoMember(4)]
        public int opponent_points { get; set; }

        [ProtoMember(5)]
        public List<int> player_shots_list { get; set; } = new List<int>();

        [ProtoMember(6)]
        public List<int> opponent_shots_list { get; set; } = new List<int>();

        [ProtoMember(7)]
        public wall walls { get; set; }
    }

    [ProtoContract]
    public partial class wall
    {
        [ProtoMember(1)]
        public float spawn_time { get; set; }

        [ProtoMember(2)]
        public int position { get; set; }

        [ProtoMember(3)]
        public List<int> configuration { get; set; } = new List<int>();

        [ProtoMember(4)]
        public double speed { get; set; }

        [ProtoMember(5)]
        public double displacement { get; set; }
    }

    [ProtoContract]
    public partial class turn_end
    {
        public enum turn_end_type
        {
            NO_SCORE = 0,
            OUT = 1,
            SCORE = 2,
            TIMEOUT = 3
        }

        [ProtoMember(1)]
        public turn_end_type type { get; set; }

        [ProtoMember(2)]
        public int lateralIndex { get; set; }

        [ProtoMember(3)]
        public int distance { get; set; }
    }

    [ProtoContract]
    public partial class turn_timeout
    {
    }

    [ProtoContract]
    public partial class extra_time
    {
    }

    [ProtoContract]
    public partial class time_out
    {
    }

    [ProtoContract]
    public partial class lucky_ball
    {
        [ProtoMember(1)]
        public bool is_player { get; set; }
    }

    [ProtoContract]
    public partial class vector
    {
        [ProtoMember(1)]
        public double x { get; set; }

        [ProtoMember(2)]
        public double y { get; set; }

        [ProtoMember(3)]
        public double z { get; set; }
    }

    [ProtoContract]
    public partial class position
    {
        [ProtoMember(1)]
        public double x { get; set; }

        [ProtoMember(2)]
        public double y { get; set; }
    }

    [ProtoContract]
    public partial class shot_taken
    {
        [ProtoMember(1)]
        public string player_id { get; set; }

        [ProtoMember(2)]
        public int animation_id { get; set; }

        [ProtoMember(3)]
        public vector start { get; set; }

        [ProtoMember(4)]
        public vector target { get; set; }

        [ProtoMember(5)]
        public vector lateral_force { get; set; }

        [ProtoMember(6)]
        public vector final_target { get; set; }

        [ProtoMember(7)]
        public vector myResult { get; set; }

        [ProtoMember(8)]
        public float flyingTime { get; set; }

        [ProtoMember(9)]
        public float exitAngle { get; set; }

        [ProtoMember(10)]
        public float strength { get; set; }

        [ProtoMember(11)]
        public bool directShot { get; set; }

        [ProtoMember(12)]
        public int distance { get; set; }

        [ProtoMember(13)]
        public int position_index { get; set; }

        [ProtoMember(14)]
        public float timestamp { get; set; }

        [ProtoMember(15)]
        public float input_lag { get; set; }

        [ProtoMember(16)]
        public float time_multiplier { get; set; }

        [ProtoMember(17)]
        public int speed { get; set; }

        [ProtoMember(18)]
        public int compute_hit_wall { get; set; }

        [ProtoMember(19)]
        public bool fireball_active { get; set; }

        [ProtoMember(20)]
        public bool luckyball_active { get; set; }

        [ProtoMember(21)]
        public vector input_start_pos { get; set; }

        [ProtoMember(22)]
        public vector input_end_pos { get; set; }

        [ProtoMember(23)]
        public double input_duration { get; set; }

        [ProtoMember(24)]
        public double input_speed { get; set; }

        [ProtoMember(25)]
        public double input_length { get; set; }

        [ProtoMember(26)]
        public double lateral_input { get; set; }

        [ProtoMember(27)]
        public vector screen_size { get; set; }

        [ProtoMember(28)]
        public double screen_inches { get; set; }

        [ProtoMember(29)]
        public double adjust_y_val { get; set; }

        [ProtoMember(30)]
        public double screen_to_units { get; set; }

        [ProtoMember(31)]
        public vector last_destination { get; set; }

        [ProtoMember(32)]
        public int game_type { get; set; }

        [ProtoMember(33)]
        public int ball_id { get; set; }

        [ProtoMember(34)]
        public int ball_level { get; set; }

        [ProtoMember(35)]
        public vector auto_aim_offset { get; set; }
    }

    [ProtoContract]
    public partial class shot_outcome
    {
        public enum type_enum
        {
            SHOT_RESOLVED = 0,
            EXTRA_TIME_WINDOW = 1,
            MATCH_ENDED = 2
        }

        [ProtoMember(1)]
        public type_enum type { get; set; }

        [ProtoMember(2)]
        public string scoring_player_id { get; set; }

        [ProtoMember(3)]
        public string winner_id { get; set; }

        [ProtoMember(4)]
        public int target_id { get; set; }

        [ProtoMember(5)]
        public target.type_enum target_type { get; set; }

        [ProtoMember(6)]
        public int total_points { get; set; }

        [ProtoMember(7)]
        public int shot_points { get; set; }

        [ProtoMember(8)]
        public int final_player_points { get; set; }

        [ProtoMember(9)]
        public int final_opponent_points { get; set; }

        [ProtoMember(10)]
        public float fireball_percentage { get; set; }

        [ProtoMember(11)]
        public long extra_time_start { get; set; }
    }

    [ProtoContract]
    public partial class goalkeeper_outcome
    {
        [ProtoMember(1)]
        public int animation_id { get; set; }

        [ProtoMember(2)]
        public int hitbox_id { get; set; }

        [ProtoMember(3)]
        public vector delta_movement { get; set; }

        [ProtoMember(4)]
        public double speed { get; set; }

        [ProtoMember(5)]
        public bool mirrored { get; set; }

        [ProtoMember(6)]
        public vector target { get; set; }

        [ProtoMember(7)]
        public bool ball_saved { get; set; }

        [ProtoMember(8)]
        public double timestamp { get; set; }
    }

    [ProtoContract]
    public partial class target
    {
        public enum class_enum
        {
            Fixed = 1,
            Movable = 2,
            Placeable = 3,
            Ball = Placeable // the tutorial's ball target, placed at its goal position as the client's UpdateState places it
        }

        public enum type_enum
        {
            BallHelp = 0,
            Bullseye = 0, // as Soccer.Targets.TargetType, which Soccer.ConvertTargetType casts them to
            TopLeftAngle = 3,
            TopRightAngle = 4
        }

        [ProtoMember(1)]
        public int id { get; set; }

        [ProtoMember(2)]
        public int grid_idx { get; set; }

        [ProtoMember(3)]
        public class_enum category { get; set; }

        [ProtoMember(4)]
        public type_enum type { get; set; }

        [ProtoMember(5)]
        public position pos { get; set; }

        [ProtoMember(6)]
        public position end_pos { get; set; }

        [ProtoMember(7)]
        public int spawn_time { get; set; }

        [ProtoMember(8)]
        public double speed { get; set; }
    }

    [ProtoContract]
    public partial class referee_request
    {
        [ProtoMember(1)]
        public int animation_id { get; set; }

        [ProtoMember(2)]
        public vector input_start_pos { get; set; }

        [ProtoMember(3)]
        public vector input_end_pos { get; set; }

        [ProtoMember(4)]
        public double input_duration { get; set; }

        [ProtoMember(5)]
        public double input_length { get; set; }

        [ProtoMember(6)]
        public double input_speed { get; set; }

        [ProtoMember(7)]
        public double lateral_input { get; set; }

        [ProtoMember(8)]
        public vector screen_size { get; set; }

        [ProtoMember(9)]
        public double screen_inches { get; set; }

        [ProtoMember(10)]
        public double adjust_y_val { get; set; }

        [ProtoMember(11)]
        public double screen_to_units { get; set; }

        [ProtoMember(12)]
        public vector last_destination { get; set; }

        [ProtoMember(13)]
        public vector shoot_start_pos { get; set; }

        [ProtoMember(14)]
        public int distance { get; set; }

        [ProtoMember(15)]
        public int position_index { get; set; }

        [ProtoMember(16)]
        public int game_type { get; set; }

        [ProtoMember(17)]
        public int ball_id { get; set; }

        [ProtoMember(18)]
        public int ball_level { get; set; }

        [ProtoMember(19)]
        public vector auto_aim_offset { get; set; }

        [ProtoMember(20)]
        public int skill_curve { get; set; }

        [ProtoMember(21)]
        public int skill_power { get; set; }

        [ProtoMember(22)]
        public int skill_accuracy { get; set; }
    }

    [ProtoContract]
    public partial class referee_request_goalkeeper
    {
        [ProtoMember(1)]
        public vector start_pos { get; set; }

        [ProtoMember(2)]
        public vector end_pos { get; set; }

        [ProtoMember(3)]
        public double duration { get; set; }

        [ProtoMember(4)]
        public double length { get; set; }

        [ProtoMember(5)]
        public vector pt_start { get; set; }

        [ProtoMember(6)]
        public vector pt_end { get; set; }

        [ProtoMember(7)]
        public int gloves_skill { get; set; }

        [ProtoMember(8)]
        public double ball_eta { get; set; }

        [ProtoMember(9)]
        public double time { get; set; }

        [ProtoMember(10)]
        public double extra_time { get; set; }

        [ProtoMember(11)]
        public int opp_power_skill { get; set; }

        [ProtoMember(12)]
        public double last_shot_strength { get; set; }

        [ProtoMember(13)]
        public vector last_shot_final_target { get; set; }

        [ProtoMember(14)]
        public int last_shot_pos_index { get; set; }

        [ProtoMember(15)]
        public int last_shot_trick_index { get; set; }

        [ProtoMember(16)]
        public vector goalkeeper_pos { get; set; }

        [ProtoMember(17)]
        public vector perfect_plunge_target { get; set; }
    }

    [ProtoContract]
    public partial class bot_match_start
    {
        [ProtoMember(1)]
        public string match_id { get; set; }

        [ProtoMember(2)]
        public string type { get; set; }

        [ProtoMember(3)]
        public string weather_condition { get; set; }

        [ProtoMember(4)]
        public int position_pattern { get; set; }

        [ProtoMember(5)]
        public string motivation { get; set; }
    }

    [ProtoContract]
    public partial class bot_match_end
    {
        [ProtoMember(1)]
        public string match_id { get; set; }

        [ProtoMember(2)]
        public int player_wins { get; set; }

        [ProtoMember(3)]
        public int player_points { get; set; }

        [ProtoMember(4)]
        public int opponent_points { get; set; }

        [ProtoMember(5)]
        public int player_points_for_best { get; set; }

        [ProtoMember(6)]
        public int opponent_points_for_best { get; set; }

        [ProtoMember(7)]
        public bool quit_requested { get; set; }

        [ProtoMember(8)]
        public int pot { get; set; }

        [ProtoMember(9)]
        public int player_shots { get; set; }

        [ProtoMember(10)]
        public int career_stage { get; set; }

        [ProtoMember(11)]
        public int tier_id { get; set; }
    }

    [ProtoContract]
    public partial class bot_match_reward
    {
        [ProtoMember(1)]
        public timed_bag_info timed_bag_info { get; set; }
    }

    public enum end_game_status
    {
        none = 0,
        won = 1,
        lost = 2,
        draw = 3
    }
}
