// The game protocol: Social messages (protobuf-net contracts shared by the client and the server stand-in).
using ProtoBuf;
using System.Collections.Generic;

namespace soccer
{
    [ProtoContract]
    public partial class friend_info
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
        public long total_winnings { get; set; }

        [ProtoMember(7)]
        public bool is_online { get; set; }

        [ProtoMember(8)]
        public bool challengeable { get; set; }
    }

    [ProtoContract]
    public partial class friend_online
    {
        [ProtoMember(1)]
        public string user_id { get; set; }

        [ProtoMember(2)]
        public string display_name { get; set; }
    }

    [ProtoContract]
    public partial class friends_activity
    {
        [ProtoMember(1)]
        public List<friend_online> friend_online_activity_data { get; set; } = new List<friend_online>();
    }

    [ProtoContract]
    public partial class friend_progress
    {
        [ProtoMember(1)]
        public string user_id { get; set; }

        [ProtoMember(2)]
        public int stage { get; set; }
    }

    [ProtoContract]
    public partial class request_match
    {
        [ProtoMember(1)]
        public string opponent_id { get; set; }

        [ProtoMember(2)]
        public int tier_id { get; set; }

        [ProtoMember(3)]
        public bool is_all_in { get; set; }
    }

    [ProtoContract]
    public partial class match_request
    {
        [ProtoMember(1)]
        public string opponent_id { get; set; }

        [ProtoMember(2)]
        public string opponent_name { get; set; }

        [ProtoMember(3)]
        public int tier_id { get; set; }

        [ProtoMember(4)]
        public bool is_rematch { get; set; }

        [ProtoMember(5)]
        public bool is_all_in { get; set; }
    }

    [ProtoContract]
    public partial class decline_match_request
    {
        [ProtoMember(1)]
        public string opponent_id { get; set; }

        [ProtoMember(2)]
        public bool is_rematch { get; set; }
    }

    [ProtoContract]
    public partial class match_request_declined
    {
        [ProtoMember(1)]
        public string opponent_id { get; set; }

        [ProtoMember(2)]
        public bool is_rematch { get; set; }
    }

    [ProtoContract]
    public partial class chat_message
    {
        [ProtoMember(1)]
        public string user_id_to { get; set; }

        [ProtoMember(2)]
        public int message_category { get; set; }

        [ProtoMember(3)]
        public int message_type { get; set; }
    }

    [ProtoContract]
    public partial class chat_message_notification
    {
        [ProtoMember(1)]
        public int message_category { get; set; }

        [ProtoMember(2)]
        public int message_type { get; set; }
    }

    [ProtoContract]
    public partial class gifting_exchange_party
    {
        [ProtoMember(1)]
        public string user_id { get; set; }

        [ProtoMember(2)]
        public string display_name { get; set; }
    }

    // A gift sent (GIFT_ACTION: the Facebook request that carries it and the friends it goes to), or received (GIFT_BROADCAST: the request and who sent it).
    [ProtoContract]
    public partial class gift_action
    {
        [ProtoMember(1)]
        public string request_id { get; set; }

        [ProtoMember(2)]
        public List<gifting_exchange_party> to { get; set; } = new List<gifting_exchange_party>();

        [ProtoMember(3)]
        public gifting_exchange_party from { get; set; }
    }

    [ProtoContract]
    public partial class gift_action_result
    {
    }

    [ProtoContract]
    public partial class referral_reward_info
    {
        [ProtoMember(1)]
        public int coins { get; set; }
    }
}
