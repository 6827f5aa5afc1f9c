// Stand-in for the JalneLio in-app purchase library: the purchase flow, which lets one purchase run at a time.
using UnityEngine;

namespace JalneLio.PurchaseFlow
{
	public abstract class AbstractPurchaseFlow : MonoBehaviour
	{
		public bool PurchaseIsInProgress { get; internal set; }
	}
}

namespace JalneLio.PurchaseFlow.Implementations
{
	public class MultiplayerFlow : AbstractPurchaseFlow
	{
	}
}
