// The game protocol: the client's requests that carry their own data (protobuf-net contracts shared by the client and the server stand-in).
using ProtoBuf;
using System.Collections.Generic;

namespace soccer
{
    public partial class req
    {
        [ProtoMember(81)]
        public purchase_request purchase_request_data { get; set; }

        [ProtoMember(82)]
        public tutorial_shown tutorial_shown_data { get; set; }

        [ProtoMember(83)]
        public career_sp_ended career_sp_ended_data { get; set; }

        [ProtoMember(84)]
        public int timed_bag_slot_data { get; set; }

        [ProtoMember(85)]
        public referee_response referee_response_data { get; set; }

        [ProtoMember(86)]
        public List<target> client_state_data { get; set; } = new List<target>();

        [ProtoMember(87)]
        public List<int> bundle_status_data { get; set; } = new List<int>();

        [ProtoMember(88)]
        public int achievement_level_id_data { get; set; }

        [ProtoMember(89)]
        public int leaderboard_category_data { get; set; } // the leaderboard asked for: UILeaderboardPopup.LeaderboardCategories
    }

    [ProtoContract]
    public partial class purchase_request
    {
        [ProtoMember(1)]
        public string product_id { get; set; }

        [ProtoMember(2)]
        public string item_id { get; set; }

        [ProtoMember(3)]
        public int amount { get; set; }

        [ProtoMember(4)]
        public bool test { get; set; }
    }

    [ProtoContract]
    public partial class tutorial_shown
    {
        [ProtoMember(1)]
        public int state_id { get; set; }

        [ProtoMember(2)]
        public List<int> completed_states { get; set; } = new List<int>();
    }

    [ProtoContract]
    public partial class career_sp_ended
    {
        [ProtoMember(1)]
        public int player_win { get; set; }

        [ProtoMember(2)]
        public int stage_id { get; set; }
    }

    [ProtoContract]
    public partial class referee_response
    {
        [ProtoMember(1)]
        public vector target { get; set; }

        [ProtoMember(2)]
        public bool success { get; set; }
    }
}
