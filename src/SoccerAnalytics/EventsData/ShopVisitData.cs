/*
 * Tracks one shop visit: where it was entered from, the starting section, how long it lasted, and
 * the in-app and virtual purchase event ids raised during it. OnShopEnter clears the previous
 * visit and starts the clock, the purchase callbacks collect ids without duplicates, and
 * OnShopExit computes the duration from the stamp.
 */
using System.Collections.Generic;

namespace SoccerAnalytics.EventsData
{
    public class ShopVisitData
    {
        private string origin = string.Empty;
        private string sectionEntry = string.Empty;
        private float duration = 0.0f;
        private float entryTimeStamp = 0.0f;

        public string Origin { get { return origin; } }
        public string SectionEntry { get { return sectionEntry; } }
        public float Duration { get { return duration; } }

        private List<ulong> inAppPurchaseEventIds = new List<ulong>();
        private List<ulong> virtualPurchaseEventIds = new List<ulong>();

        /// <summary>
        /// Returns the live list, so a later Clear or purchase callback changes what an earlier
        /// caller holds.
        /// </summary>
        public List<ulong> InAppPurchaseEventIds
        {
            get { return inAppPurchaseEventIds; }
        }
        public List<ulong> VirtualPurchaseEventIds
        {
            get { return virtualPurchaseEventIds; }
        }

        public void Clear()
        {
            origin = string.Empty;
            sectionEntry = string.Empty;
            duration = 0.0f;
            entryTimeStamp = 0.0f;
            inAppPurchaseEventIds.Clear();
            virtualPurchaseEventIds.Clear();
        }

        public void OnShopEnter(string origin, string sectionEntry)
        {
            Clear();
            entryTimeStamp = PluginsUtils.GetNativeRealtimeSinceStartup();
            this.origin = origin;
            this.sectionEntry = sectionEntry;
        }

        /// <summary>
        /// Adds each id only once, with a linear search of the list per call; a repeated id is
        /// ignored.
        /// </summary>
        public void OnInAppPurchaseEventId(ulong eventId)
        {
            if (inAppPurchaseEventIds.Contains(eventId) == false)
            {
                inAppPurchaseEventIds.Add(eventId);
            }
        }

        public void OnVirtualPurchaseEventId(ulong eventId)
        {
            if (virtualPurchaseEventIds.Contains(eventId) == false)
            {
                virtualPurchaseEventIds.Add(eventId);
            }
        }

        public void OnShopExit()
        {
            // Without an earlier OnShopEnter the stamp is 0, so the duration equals the time since
            // startup.
            duration = PluginsUtils.GetNativeRealtimeSinceStartup() - entryTimeStamp;
        }
    }
}
