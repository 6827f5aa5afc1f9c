/*
 * One spin result: a type string, an amount, a cat value, importance and bag flags, and a bag
 * reward.
 */
namespace SpinAndWinData
{

    public struct SpinPrize
    {
        public string type;
        public int amount;
        public int cat;
        public bool importantPrize;
        public bool isBag;
        public SpinAndWinBagReward spinAndWinBagReward;
    }
}
