// Stand-in for the JalneLio in-app purchase library: the manager that loads products, runs purchases through the store and the game's validator.
using System.Collections.Generic;
using Dalvitix_ServicesUtils;
using JalneLio.PurchaseFlow;
using JalneLio.Store;
using JalneLio.Utils;
using JalneLio.Validation;
using UnityEngine;

namespace JalneLio
{
	public abstract class InAppManager : MonoBehaviour, ValidatorListener
	{
		protected static InAppManager instance;

		StoreImplementation store;
		AbstractPurchaseFlow purchaseFlow;
		ValidatorImplementation validator;
		readonly Dictionary<string, InAppProduct> products = new Dictionary<string, InAppProduct>();
		InAppPurchase currentPurchase;

		public static InAppManager Instance
		{
			get { return instance; }
		}

		protected bool LoadProductsCallIsInProgress { get; private set; }

		protected abstract string ProductIdHeader { get; }
		protected abstract StoreImplementation SetupStore();
		protected abstract AbstractPurchaseFlow SetupPurchaseFlow();
		protected abstract ValidatorImplementation SetupValidator();
		protected abstract List<InAppProduct> GetTestProducts();
		protected abstract void OnProductsLoaded();
		protected abstract void OnProductsLoadingError();
		protected abstract void OnPurchaseBegan(InAppPurchase purchase);
		protected abstract void OnPurchaseResult(InAppPurchase purchase);
		protected abstract void TrackPurchase(InAppPurchase purchase);
		protected abstract void OnNativeRestoreResult(bool success);

		protected void Awake()
		{
			instance = this;
			store = SetupStore();
			purchaseFlow = SetupPurchaseFlow();
			validator = SetupValidator();
			if (validator != null)
			{
				validator.SetValidatorListener(this);
			}
		}

		public static InAppProduct CreateTestProduct(string productId, string priceString, string currencyCode, double numericPrice)
		{
			string header = instance != null ? instance.ProductIdHeader : string.Empty;
			return new InAppProduct(header + productId, priceString, currencyCode, numericPrice);
		}

		public static string RemoveProductIdHeader(string fullProductId)
		{
			if (string.IsNullOrEmpty(fullProductId) || instance == null)
			{
				return fullProductId;
			}
			string header = instance.ProductIdHeader;
			return fullProductId.StartsWith(header) ? fullProductId.Substring(header.Length) : fullProductId;
		}

		public static string GetCurrencySymbol(string priceString)
		{
			if (string.IsNullOrEmpty(priceString))
			{
				return string.Empty;
			}
			string trimmed = priceString.Trim();
			int start = 0;
			while (start < trimmed.Length && !char.IsDigit(trimmed[start]))
			{
				start++;
			}
			if (start > 0)
			{
				return trimmed.Substring(0, start).Trim();
			}
			int end = trimmed.Length;
			while (end > 0 && !char.IsDigit(trimmed[end - 1]))
			{
				end--;
			}
			return trimmed.Substring(end).Trim();
		}

		public static bool CurrencySymbolComesBeforePrice(string priceString)
		{
			return !string.IsNullOrEmpty(priceString) && !char.IsDigit(priceString.Trim()[0]);
		}

		InAppProduct GetProduct(string productId)
		{
			InAppProduct product;
			products.TryGetValue(RemoveProductIdHeader(productId), out product);
			return product;
		}

		public bool IsProductAvailable(string productId)
		{
			return GetProduct(productId) != null;
		}

		public string GetPriceString(string productId)
		{
			InAppProduct product = GetProduct(productId);
			return product != null ? product.priceString : string.Empty;
		}

		public double GetLocalizedNumericPrice(string productId)
		{
			InAppProduct product = GetProduct(productId);
			return product != null ? product.numericPrice : -1.0;
		}

		public string GetCurrencyCode(string productId)
		{
			InAppProduct product = GetProduct(productId);
			return product != null ? product.currencyCode : string.Empty;
		}

		protected void LoadProducts(List<string> productIds, List<string> subscriptionProductIds)
		{
			LoadProductsCallIsInProgress = true;
			List<string> fullProductIds = new List<string>();
			foreach (string productId in productIds)
			{
				fullProductIds.Add(ProductIdHeader + productId);
			}
			foreach (string productId in subscriptionProductIds)
			{
				fullProductIds.Add(ProductIdHeader + productId);
			}
			store.LoadProducts(fullProductIds, GetTestProducts(), OnStoreProductsLoaded);
		}

		void OnStoreProductsLoaded(List<InAppProduct> loaded)
		{
			LoadProductsCallIsInProgress = false;
			if (loaded == null)
			{
				OnProductsLoadingError();
				return;
			}
			products.Clear();
			foreach (InAppProduct product in loaded)
			{
				products[RemoveProductIdHeader(product.fullProductId)] = product;
			}
			OnProductsLoaded();
		}

		public void PurchaseProduct(string productId)
		{
			if (purchaseFlow.PurchaseIsInProgress)
			{
				Debug.Log("In-app purchase of " + productId + " refused: another purchase is in progress");
				return;
			}
			purchaseFlow.PurchaseIsInProgress = true;
			currentPurchase = new InAppPurchase(ProductIdHeader + RemoveProductIdHeader(productId), false, false);
			OnPurchaseBegan(currentPurchase);
			if (!IsProductAvailable(productId))
			{
				FinishPurchase(InAppPurchase.Result.FAILED);
				return;
			}
			store.Purchase(currentPurchase.fullProductId, OnStorePurchaseDone);
		}

		void OnStorePurchaseDone(bool paid, GenericParameters receipt)
		{
			if (!paid)
			{
				FinishPurchase(InAppPurchase.Result.ABORTED);
				return;
			}
			receipt.CopyTo(currentPurchase.extraParameters);
			currentPurchase.payload = (string)receipt.TryGetParamterValue("googlePurchaseData", string.Empty);
			if (validator == null)
			{
				FinishPurchase(InAppPurchase.Result.FAILED);
				return;
			}
			validator.ValidatePurchase(currentPurchase.fullProductId, receipt);
		}

		void ValidatorListener.Listener_OnValidationResult(PurchaseValidationResult result)
		{
			if (currentPurchase == null || RemoveProductIdHeader(result.productId) != RemoveProductIdHeader(currentPurchase.fullProductId))
			{
				Debug.LogWarning("In-app validation result for " + result.productId + " matches no purchase in progress");
				return;
			}
			currentPurchase.validationIsSuccessful = result.isValid;
			result.ExtraParams.CopyTo(currentPurchase.extraParameters);
			FinishPurchase(InAppPurchase.Result.SUCCESS_PROCESSED);
		}

		void FinishPurchase(InAppPurchase.Result result)
		{
			InAppPurchase purchase = currentPurchase;
			currentPurchase = null;
			purchaseFlow.PurchaseIsInProgress = false;
			purchase.result = result;
			Debug.Log("In-app purchase of " + purchase.fullProductId + ": " + result + (purchase.validationIsSuccessful ? ", validated" : string.Empty));
			if (result == InAppPurchase.Result.SUCCESS_PROCESSED)
			{
				TrackPurchase(purchase);
			}
			OnPurchaseResult(purchase);
		}
	}
}
