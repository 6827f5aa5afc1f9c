/*
 * Records the contents of an opened sports bag as a category, a placement and a list of items,
 * each with an id, quantity and type. OnOpened turns each bag product into an item id. Skill and
 * ball quantity products resolve to the id of the skill or ball found for them, and any other
 * product keeps its own id. Items pile up across calls until Clear replaces the list.
 */
using System.Collections.Generic;

namespace SoccerAnalytics.EventsData
{
    public class SportBagData
    {
        public class SportBagItem
        {
            public SportBagItem(int itemId, int quantity, string type)
            {
                this.itemId = itemId;
                this.quantity = quantity;
                this.type = type;
            }
            public int itemId { get; private set; }

            public int quantity { get; private set; }

            public string type { get; private set; }

            /// <summary>
            /// E.g. quantity 3 and id 12 give "3 12 " followed by the type text.
            /// </summary>
            public override string ToString()
            {
                return quantity + " " + itemId + " " + type;
            }
        }

        public SportBagData()
        {
            Clear();
        }

        public string category { get; set; }

        public string placement { get; set; }

        public List<SportBagItem> items { get; private set; }

        /// <summary>
        /// Builds a new list of ids in insertion order; duplicates are kept.
        /// </summary>
        public List<int> GetItemIds()
        {
            List<int> itemIds = new List<int>();
            foreach(SportBagItem itemData in items)
            {
                itemIds.Add(itemData.itemId);
            }
            return itemIds;
        }

        /// <summary>
        /// Assigns a fresh list rather than emptying the old one, so a list obtained earlier
        /// through items keeps its contents.
        /// </summary>
        public void Clear()
        {
            category = string.Empty;
            placement = string.Empty;
            items = new List<SportBagItem>();
        }

        /// <summary>
        /// Appends without clearing, so a second bag opened before Clear adds to the first bag's
        /// items.
        /// </summary>
        public void OnOpened(string bagCategory, List<BagsProduct> bagList)
        {
            category = bagCategory;
            foreach (BagsProduct bagData in bagList)
            {
                int itemId;
                if (PlayerData.ProductIsSkillQuantity(bagData.id))
                {
                    itemId = SkillsManager.Instance.GetSkillByQuantityId(bagData.id).ID;
                }
                else if (PlayerData.ProductIsBallQuantity(bagData.id))
                {
                    itemId = Manager<BallsManager>.Get().GetBallByQuantityId(bagData.id).ID;
                }
                else
                {
                    itemId = bagData.id;
                }
                int quantity = bagData.quantity;
                string type = bagData.type.ToString();
                AddSportBagItem(itemId, quantity, type);
            }
        }

        public void AddSportBagItem(int itemId, int quantity, string type)
        {
            items.Add(new SportBagItem(itemId, quantity, type));
        }
    }
}
