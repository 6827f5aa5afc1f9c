// Stand-in for the JalneLio in-app purchase library: the app store, which sells nothing unpaid (only a test may mark a purchase paid).
using System;
using System.Collections.Generic;
using Dalvitix_ServicesUtils;
using JalneLio.Utils;
using UnityEngine;

namespace JalneLio.Store
{
	public abstract class StoreImplementation
	{
		internal abstract void LoadProducts(List<string> fullProductIds, List<InAppProduct> catalogue, Action<List<InAppProduct>> done);
		internal abstract void Purchase(string fullProductId, Action<bool, GenericParameters> done);
	}

	public class MitStoreImplementation : StoreImplementation
	{
		static readonly List<string> paidMarks = new List<string>();
		static int receiptCount;

		public static void MarkPaid(string fullProductId)
		{
			paidMarks.Add(fullProductId);
		}

		internal override void LoadProducts(List<string> fullProductIds, List<InAppProduct> catalogue, Action<List<InAppProduct>> done)
		{
			List<InAppProduct> products = new List<InAppProduct>();
			foreach (InAppProduct product in catalogue)
			{
				if (fullProductIds.Contains(product.fullProductId))
				{
					products.Add(product);
				}
			}
			Debug.Log("App store: " + products.Count + " of " + fullProductIds.Count + " products known");
			done(products);
		}

		internal override void Purchase(string fullProductId, Action<bool, GenericParameters> done)
		{
			GenericParameters receipt = new GenericParameters();
			bool paid = paidMarks.Remove(fullProductId);
			if (paid)
			{
				receiptCount++;
				receipt.AddParameter("googlePurchaseData", "{\"productId\":\"" + fullProductId + "\",\"orderId\":\"local." + receiptCount + "\"}");
				receipt.AddParameter("googlePurchaseSignature", "local");
			}
			Debug.Log("App store: purchase of " + fullProductId + (paid ? " paid" : " not paid"));
			done(paid, receipt);
		}
	}
}

namespace JalneLio.Store.Factories
{
	public class Mit_StoreImplementationFactory
	{
		public StoreImplementation CreateImplementation(GameObject owner)
		{
			return new MitStoreImplementation();
		}
	}
}
