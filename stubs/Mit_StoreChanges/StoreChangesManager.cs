// Stand-in for the Mit store-changes library: keeps the store's product replacements (from active promos) and tells its listeners when they change.
using System.Collections.Generic;
using UnityEngine;

namespace Mit_StoreChanges
{
	public abstract class StoreChangesManager : MonoBehaviour
	{
		public interface StoreChangesListener
		{
			void OnStoreChangesRefresh();
		}

		readonly List<StoreChangesListener> listeners = new List<StoreChangesListener>();
		readonly Dictionary<string, string> replacementByProduct = new Dictionary<string, string>();
		readonly Dictionary<string, string> causeByProduct = new Dictionary<string, string>();

		protected abstract Dictionary<string, Dictionary<string, string>> GetActiveReplacementsByCause();

		public void AddListener(StoreChangesListener listener)
		{
			if (!listeners.Contains(listener))
			{
				listeners.Add(listener);
			}
		}

		public void RemoveListener(StoreChangesListener listener)
		{
			listeners.Remove(listener);
		}

		public string GetReplacementForProduct(string productId)
		{
			string replacement;
			return productId != null && replacementByProduct.TryGetValue(productId, out replacement) ? replacement : string.Empty;
		}

		public string GetReplacementCause(string productId)
		{
			string cause;
			return productId != null && causeByProduct.TryGetValue(productId, out cause) ? cause : string.Empty;
		}

		public void RefreshReplacements()
		{
			replacementByProduct.Clear();
			causeByProduct.Clear();
			Dictionary<string, Dictionary<string, string>> replacementsByCause = GetActiveReplacementsByCause();
			if (replacementsByCause != null)
			{
				foreach (KeyValuePair<string, Dictionary<string, string>> cause in replacementsByCause)
				{
					foreach (KeyValuePair<string, string> replacement in cause.Value)
					{
						replacementByProduct[replacement.Key] = replacement.Value;
						causeByProduct[replacement.Key] = cause.Key;
					}
				}
			}
			foreach (StoreChangesListener listener in new List<StoreChangesListener>(listeners))
			{
				listener.OnStoreChangesRefresh();
			}
		}
	}
}
