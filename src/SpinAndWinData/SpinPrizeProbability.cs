/*
 * Two int options, the chance of option1, and a quantity.
 */
namespace SpinAndWinData
{

    public struct SpinPrizeProbability
    {
        public int option1;
        public int option2;
        public int option1Chance;
        public int quantity;
    }
}
