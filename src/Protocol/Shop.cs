// The game protocol: Shop messages (protobuf-net contracts shared by the client and the server stand-in).
using ProtoBuf;
using System.Collections.Generic;

namespace soccer
{
    [ProtoContract]
    public partial class purchase_product_result
    {
        [ProtoMember(1)]
        public string purchase_id { get; set; }

        [ProtoMember(2)]
        public List<user_info_update> product_updates { get; set; } = new List<user_info_update>();
    }

    [ProtoContract]
    public partial class purchase_other_result
    {
        public enum result_enum
        {
            result_success = 0,
            success = result_success,
            result_failure = 1
        }

        [ProtoMember(1)]
        public string purchase_id { get; set; }

        [ProtoMember(2)]
        public result_enum result { get; set; }
    }

    [ProtoContract]
    public partial class validate_transaction
    {
        public enum payment_plaform_enum
        {
            GOOGLE_PLAY = 0,
            IOS_APP_STORE = 1
        }

        [ProtoMember(1)]
        public ulong transaction_id { get; set; }

        [ProtoMember(2)]
        public payment_plaform_enum payment_platform { get; set; }

        [ProtoMember(3)]
        public string receipt { get; set; }

        [ProtoMember(4)]
        public string token { get; set; }

        [ProtoMember(5)]
        public string signature { get; set; }

        [ProtoMember(6)]
        public string local_currency { get; set; }

        [ProtoMember(7)]
        public string local_price { get; set; }
    }

    [ProtoContract]
    public partial class validate_transaction_result
    {
        public enum result_enum
        {
            INVALID = 0,
            OK = 1,
            OK_ALREADY_OWNED = 2
        }

        [ProtoMember(1)]
        public result_enum result { get; set; }

        [ProtoMember(2)]
        public ulong transaction_id { get; set; }

        [ProtoMember(3)]
        public string purchase_id { get; set; }

        [ProtoMember(4)]
        public string in_app_purchase_event_id { get; set; }

        [ProtoMember(5)]
        public List<user_info_update> product_updates { get; set; } = new List<user_info_update>();
    }

    [ProtoContract]
    public partial class bag_request
    {
        public enum bag_type
        {
            common = 0,
            premium = 1,
            vip = 2,
        }

        public enum page_type
        {
            shop = 0,
            spin_and_win = 1,
        }

        [ProtoMember(1)]
        public bag_type type { get; set; }

        [ProtoMember(2)]
        public page_type page { get; set; }
    }

    [ProtoContract]
    public partial class bag_response
    {
        [ProtoMember(1)]
        public List<item_won> items_won { get; set; } = new List<item_won>();

        [ProtoMember(2)]
        public List<user_info_update> products { get; set; } = new List<user_info_update>();
    }

    [ProtoContract]
    public partial class item_won
    {
        [ProtoMember(1)]
        public int items_id { get; set; }

        [ProtoMember(2)]
        public int quantity { get; set; }
    }

    [ProtoContract]
    public partial class spin_result
    {
        public enum result_enum
        {
            RESULT_FAIL = 0,
            RESULT_OK = 1
        }

        [ProtoMember(1)]
        public result_enum result { get; set; }

        [ProtoMember(2)]
        public bool is_gold { get; set; }

        [ProtoMember(3)]
        public user_info_update prize { get; set; }

        [ProtoMember(4)]
        public List<item_won> items_won { get; set; } = new List<item_won>();

        [ProtoMember(5)]
        public int timed_bag_id { get; set; }

        [ProtoMember(6)]
        public int spins_left { get; set; }

        [ProtoMember(7)]
        public int secs_until_next_free_bonus_spin { get; set; }
    }

    [ProtoContract]
    public partial class shop_cards
    {
        [ProtoMember(1)]
        public int seconds_remaining { get; set; }

        [ProtoMember(2)]
        public List<shop_card> cards { get; set; } = new List<shop_card>();
    }

    [ProtoContract]
    public partial class shop_card
    {
        [ProtoMember(1)]
        public int id { get; set; }

        [ProtoMember(2)]
        public int quantity { get; set; }

        [ProtoMember(3)]
        public int remaining { get; set; }

        [ProtoMember(4)]
        public int max_buyable { get; set; }

        [ProtoMember(5)]
        public List<int> prizes { get; set; } = new List<int>();

        [ProtoMember(6)]
        public List<string> currencies { get; set; } = new List<string>();
    }

    [ProtoContract]
    public partial class user_timed_bag
    {
        // An empty slot, or a bag's state by the name of the client's TimedBag.TimedBagState (TimedBagManager.Initialize parses it).
        public enum status_enum
        {
            CLOSED = 0,
            collected = 1,
            waiting = 2,
            ready = 3
        }

        [ProtoMember(1)]
        public int id { get; set; }

        [ProtoMember(2)]
        public int slot { get; set; }

        [ProtoMember(3)]
        public status_enum status { get; set; }

        [ProtoMember(4)]
        public int seconds_remaining { get; set; }

        [ProtoMember(5)]
        public int expiration_time { get; set; }
    }

    [ProtoContract]
    public partial class start_timed_bag_for_slot_response
    {
        public enum result_enum
        {
            SUCCESS = 0
        }

        [ProtoMember(1)]
        public result_enum result { get; set; }

        [ProtoMember(2)]
        public List<user_timed_bag> user_timed_bags { get; set; } = new List<user_timed_bag>();
    }

    [ProtoContract]
    public partial class new_achievement_result
    {
    }

    [ProtoContract]
    public partial class achievement_reward_result
    {
        [ProtoMember(1)]
        public int achievement_level_id { get; set; }

        [ProtoMember(2)]
        public bool success { get; set; }
    }
}
