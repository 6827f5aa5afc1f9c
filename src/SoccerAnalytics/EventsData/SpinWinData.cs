/*
 * Holds one spin-and-win outcome: placement, gold or free spin, prize, whether it was skipped, and
 * counts of completed free and gold spins. OnSpinAndWinReceived sets the spin kind and prize, and
 * OnSpinAndWinDone bumps the counter for that kind. OnSpinAndWinDismissed blanks the prize and
 * marks the spin skipped. Clear zeroes the counters too.
 */
namespace SoccerAnalytics.EventsData
{
    public class SpinWinData
    {
        public SpinWinData()
        {
            Clear();
        }

        public int prizeAmount { get; private set; }

        public string prizeType { get; private set; }

        public bool spinSkipped { get; private set; }

        public bool isGoldSpin { get; private set; }

        public string placement { get; private set; }

        public int previousFreeSpin { get; private set; }

        public int previousGoldSpin { get; private set; }

        public void Clear()
        {
            prizeType = string.Empty;
            prizeAmount = 0;
            spinSkipped = false;
            isGoldSpin = false;
            placement = string.Empty;
            previousFreeSpin = 0;
            previousGoldSpin = 0;
        }

        public void SetPlacement(string placement)
        {
            this.placement = placement;
        }

        public void OnSpinAndWinReceived(bool isGoldSpin, string prizeType, int prizeAmount)
        {
            this.isGoldSpin = isGoldSpin;
            this.prizeType = prizeType;
            this.prizeAmount = prizeAmount;
        }

        /// <summary>
        /// Uses the isGoldSpin set by the last OnSpinAndWinReceived; before any, it is false and
        /// the free counter rises.
        /// </summary>
        public void OnSpinAndWinDone()
        {
            if(this.isGoldSpin)
            {
                previousGoldSpin++;
            }
            else
            {
                previousFreeSpin++;
            }
        }

        /// <summary>
        /// Keeps isGoldSpin, the placement and both counters; only the prize is blanked.
        /// </summary>
        public void OnSpinAndWinDismissed()
        {
            prizeType = string.Empty;
            prizeAmount = 0;
            spinSkipped = true;
        }
    }
}
