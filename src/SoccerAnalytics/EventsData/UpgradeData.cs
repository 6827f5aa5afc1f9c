/*
 * Describes the last upgrade purchase: the item id, "stat" or "ball" as its type, the cost and
 * whether hard currency paid it. Each upgrade call overwrites all four fields.
 */
namespace SoccerAnalytics.EventsData
{
    public class UpgradeData
    {
        public UpgradeData()
        {
            Clear();
        }

        public int id { get; private set; }

        public string type { get; private set; }

        public int amount { get; private set; }

        public bool isHardCurrency { get; private set; }

        public void Clear()
        {
            id = 0;
            type = string.Empty;
            amount = 0;
            isHardCurrency = false;
        }

        public void OnUpgradeStat(int id, bool isHardCurrency, int upgradeCost)
        {
            type = "stat";
            this.id = id;
            amount = upgradeCost;
            this.isHardCurrency = isHardCurrency;
        }

        public void OnUpgradeBall(int id, bool isHardCurrency, int upgradeCost)
        {
            type = "ball";
            this.id = id;
            amount = upgradeCost;
            this.isHardCurrency = isHardCurrency;
        }
    }
}
