// Stand-in for the JalneLio in-app purchase library: the validation interfaces that a game's validator implements.
using Dalvitix_ServicesUtils;

namespace JalneLio.Validation
{
	public interface ValidatorImplementation
	{
		void SetValidatorListener(ValidatorListener listener);
		void ValidatePurchase(string productId, GenericParameters parameters);
	}

	public interface ValidatorListener
	{
		void Listener_OnValidationResult(PurchaseValidationResult result);
	}

	public class PurchaseValidationResult
	{
		public readonly string productId;
		public readonly bool isValid;
		public readonly GenericParameters ExtraParams = new GenericParameters();

		public PurchaseValidationResult(string productId, bool isValid)
		{
			this.productId = productId;
			this.isValid = isValid;
		}
	}
}
