/*
 * Sends in-app purchase data to the game server for validation and passes the server's answer to a
 * listener. ValidatePurchase only runs while the server connection is up. It adds a currency code
 * and a numeric price to the caller's parameters, builds a validate_transaction message with a
 * random 64-bit id, and records that id against the product id before sending. When the server
 * replies, OnSoccerServerInappValidationResult matches the reply to its product through that id
 * and removes the entry. It then packs the verdict and extra data into a PurchaseValidationResult
 * for the listener, so SetValidatorListener has to be called before any reply arrives.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JalneLio;
using JalneLio.Utils;
using JalneLio.Validation;
using JalneLio.Validation.Implementations;
using Dalvitix_ServicesUtils;

namespace JalneLio.Validation.Implementations
{
    public class SoccerServerInappValidator : MonoBehaviour, ValidatorImplementation
    {
		
		/// <summary>
		/// Static, so every validator instance draws transaction ids from the same generator.
		/// </summary>
		private static System.Random random = new System.Random();

        /// <summary>
        /// Set only through SetValidatorListener; each non-null server result is passed to it
        /// without a null check.
        /// </summary>
        private ValidatorListener listener = null;

        /// <summary>
        /// Pending requests, keyed by the transaction id sent to the server, holding the product
        /// id; an entry is added when a request is sent and removed when its result arrives.
        /// </summary>
        private Dictionary<ulong, string> validatingTransactions = null;

        //---------------------------------------------------------------

        protected void Awake()
        {
            validatingTransactions = new Dictionary<ulong, string>();
        }

        //---------------------------------------------------------------

        public void SetValidatorListener(ValidatorListener listener)
        {
            this.listener = listener;
        }
		
		//---------------------------------------------------------------
				
		public void ValidatePurchase(string productId, GenericParameters parameters)
        {
            // Without a live connection nothing is sent, nothing is recorded and the listener
            // never hears about this purchase.
            if (ServerConnection.Instance != null && ServerConnection.Instance.IsConnected())
            {							
				// This writes into the caller's parameters object, so the added values stay
				// visible to the caller after the call.
				AddCurrencyCodeAndPriceParameters(productId, parameters);
				
				soccer.validate_transaction validateTransactionMsg = BuildValidateTransactionMessage(parameters);
				
				// Dictionary.Add throws on a duplicate key, so two pending requests must not share
				// a random id.
				validatingTransactions.Add(validateTransactionMsg.transaction_id, productId);

                ServerConnection.Instance.SendEventValidateTransaction(validateTransactionMsg);
            }
        }
		
		/// <summary>
		/// The header is stripped from the product id before SoccerInApps is queried, and the price
		/// is stored under "localizedPrice", which GetLocalizedPriceString reads back as a double.
		/// </summary>
		private static void AddCurrencyCodeAndPriceParameters(string productId, GenericParameters parameters)
		{
			// this is done here to avoid redundances in the project side
			string productIdTag = InAppManager.RemoveProductIdHeader(productId);
			parameters.AddParameter("currencyCode", SoccerInApps.Instance.GetCurrencyCode(productIdTag));
			parameters.AddParameter("localizedPrice", SoccerInApps.Instance.GetLocalizedNumericPrice(productIdTag));
		}

		
		//---------------------------------------------------------------
		
		private soccer.validate_transaction BuildValidateTransactionMessage(GenericParameters parameters)
        {
			// Every request is built in the Google Play format.
			return BuildGoogleValidateTransactionMessage(parameters);
        }
		
		/// <summary>
		/// The App Store form sends the encoded receipt as receipt and the App Store transaction id
		/// as token.
		/// </summary>
		private soccer.validate_transaction BuildIosValidateTransactionMessage(GenericParameters parameters)
		{
			string receipt = (string) parameters.TryGetParamterValue("iosEncodedReceipt", string.Empty);
			string token = (string) parameters.TryGetParamterValue("iosTransactionId", string.Empty);
			
			string currencyCodeString = GetCurrencyCodeString (parameters);
			string localizedPriceString = GetLocalizedPriceString (parameters);
			
			soccer.validate_transaction validateTransactionMsg = new soccer.validate_transaction();
			
			validateTransactionMsg.payment_platform = soccer.validate_transaction.payment_plaform_enum.IOS_APP_STORE;
			
			validateTransactionMsg.transaction_id = GetULongRandom ();
			
			// Optional fields are set only when the parameter was present and non-empty; otherwise
			// the message keeps its defaults.
			if(!string.IsNullOrEmpty(receipt))
			{
				validateTransactionMsg.receipt = receipt;
			}
			
			if(!string.IsNullOrEmpty(token))
			{
				validateTransactionMsg.token = token;
			}
			
			// Currency and price are sent as a pair; if either is missing (for example a price of
			// -1), neither is set.
			if(!string.IsNullOrEmpty(currencyCodeString) && !string.IsNullOrEmpty(localizedPriceString))
			{
				validateTransactionMsg.local_currency = currencyCodeString;
				validateTransactionMsg.local_price = localizedPriceString;
			}
			
			return validateTransactionMsg;
		}
		
		private soccer.validate_transaction BuildGoogleValidateTransactionMessage(GenericParameters parameters)
		{
			// The Google purchase data goes in the receipt field and its signature in the
			// signature field.
			string receipt = (string) parameters.TryGetParamterValue("googlePurchaseData", string.Empty);
			string signature = (string) parameters.TryGetParamterValue("googlePurchaseSignature", string.Empty);
			
			string currencyCodeString = GetCurrencyCodeString (parameters);
			string localizedPriceString = GetLocalizedPriceString (parameters);
			
			soccer.validate_transaction validateTransactionMsg = new soccer.validate_transaction();
			
			validateTransactionMsg.payment_platform = soccer.validate_transaction.payment_plaform_enum.GOOGLE_PLAY;
			
			validateTransactionMsg.transaction_id = GetULongRandom ();
			if(!string.IsNullOrEmpty(receipt))
			{
				validateTransactionMsg.receipt = receipt;
			}
			
			if(!string.IsNullOrEmpty(signature))
			{
				validateTransactionMsg.signature = signature;
			}
			
			if(!string.IsNullOrEmpty(currencyCodeString) && !string.IsNullOrEmpty(localizedPriceString))
			{
				validateTransactionMsg.local_currency = currencyCodeString;
				validateTransactionMsg.local_price = localizedPriceString;
			}

			return validateTransactionMsg;
		}
	
		private string GetCurrencyCodeString(GenericParameters parameters)
		{
			return (string) parameters.TryGetParamterValue("currencyCode", string.Empty);
		}
		
		private string GetLocalizedPriceString(GenericParameters parameters)
		{
			// A missing price falls back to -1.0, and any negative price yields an empty string.
			// Otherwise "F6" gives six decimals in the current culture, so 4.99 becomes "4.990000"
			// (with a comma in cultures that use one).
			double localizedPrice = (double) parameters.TryGetParamterValue("localizedPrice", -1.0);
			if(localizedPrice < 0)
			{
				return string.Empty;
			}
			
			return localizedPrice.ToString("F6");
		}
		
		private static ulong GetULongRandom()
		{
			// Random.Next returns 0 to 2^31-2, so each half carries 31 bits. With bigHalf 1 and
			// smallHalf 5 the result is (1 << 32) | 5 = 4294967301, and bits 31 and 63 are never
			// set.
			ulong bigHalf = (ulong) random.Next();
			ulong smallHalf = (ulong) random.Next();
			
			bigHalf <<= 32;
			
			return bigHalf | smallHalf;
		}
		

		
        //---------------------------------------------------------------

		public void OnSoccerServerInappValidationResult(soccer.validate_transaction_result data)
        {
			// A null result is dropped, so the listener is not called for it.
			if(data == null)
			{
				return;
			}
			
			// OK and OK_ALREADY_OWNED both count as valid, but only OK is marked trackable.
			bool valid = data.result == soccer.validate_transaction_result.result_enum.OK || data.result == soccer.validate_transaction_result.result_enum.OK_ALREADY_OWNED;
			bool isTrackableResult = data.result == soccer.validate_transaction_result.result_enum.OK;
			
            string id = string.Empty;
			if(data != null && !string.IsNullOrEmpty(data.purchase_id))
			{
				id = data.purchase_id;
			}
			
			// With no purchase id from the server, the product id recorded at send time is used;
			// the indexer throws if this transaction id was never recorded.
			if(string.IsNullOrEmpty(id))
			{
				id = validatingTransactions[data.transaction_id];
			}
			
				
			validatingTransactions.Remove (data.transaction_id);
			
			// The analytics event id is forwarded for every result, valid or not.
			SoccerAnalyticsEvents.Instance.OnInAppPurchaseEventId(data.in_app_purchase_event_id);
			
			PurchaseValidationResult validationResult = new PurchaseValidationResult(id, valid);
			
			if(valid)
			{
				// Product updates are copied into a new list and attached only to valid results.
				if(data.product_updates != null)
				{
					validationResult.ExtraParams.AddParameter("validation_product_updates", new List<soccer.user_info_update>(data.product_updates));
				}
			}

			// The server transaction id and the trackable flag are attached to every result.
			validationResult.ExtraParams.AddParameter("validation_server_transactionId", data.transaction_id);
			validationResult.ExtraParams.AddParameter("validation_is_trackable_purchase", isTrackableResult );

			listener.Listener_OnValidationResult (validationResult);
        }

        //---------------------------------------------------------------

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        [System.Diagnostics.Conditional("DALVITIX_DEBUG")]
        private static void Log(string logStr)
        {
        }
    }
}
