// Stand-in for the JalneLio in-app purchase library: a store product and a purchase.
using Dalvitix_ServicesUtils;

namespace JalneLio.Utils
{
	public class InAppProduct
	{
		public readonly string fullProductId;
		public readonly string priceString;
		public readonly string currencyCode;
		public readonly double numericPrice;

		public InAppProduct(string fullProductId, string priceString, string currencyCode, double numericPrice)
		{
			this.fullProductId = fullProductId;
			this.priceString = priceString;
			this.currencyCode = currencyCode;
			this.numericPrice = numericPrice;
		}
	}

	public class InAppPurchase
	{
		public enum Result
		{
			PENDING,
			SUCCESS_PROCESSED,
			SUCCESS_PROCESSED_NATIVE_RESTORED,
			ABORTED,
			FAILED,
			TIMEOUT
		}

		public readonly string fullProductId;
		public Result result = Result.PENDING;
		public bool validationIsSuccessful;
		public string payload = string.Empty;
		public readonly GenericParameters extraParameters = new GenericParameters();
		readonly bool fake;
		readonly bool nativeRestore;

		public InAppPurchase(string fullProductId, bool fake, bool nativeRestore)
		{
			this.fullProductId = fullProductId;
			this.fake = fake;
			this.nativeRestore = nativeRestore;
		}

		public bool IsNativeRestore
		{
			get { return nativeRestore; }
		}

		public bool IsFakePurchase()
		{
			return fake;
		}
	}
}
