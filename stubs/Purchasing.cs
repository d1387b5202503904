// Stand-in for Unity IAP (namespace UnityEngine.Purchasing), the billing the scripts call. There is
// no store behind it and it answers unpaid: Initialize reports one product per definition, none
// with a receipt; a purchase fails with PurchasingUnavailable; a restore restores nothing. Every
// answer comes on a later frame. Prices come from StandInStore.price / currencyCode. Only a test's
// own call, StandInStore.DeliverPaidPurchase, makes a product paid.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }

	public enum PurchaseProcessingResult { Complete, Pending }

	public enum PurchaseFailureReason { PurchasingUnavailable, SignatureInvalid, UserCancelled }

	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable }

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>();
	}

	public interface IAppleExtensions
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IAppleConfiguration
	{
		bool canMakePayments { get; }
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }

		public ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; private set; }
		public string localizedTitle { get; private set; }
		public string isoCurrencyCode { get; private set; }
		public decimal localizedPrice { get; private set; }

		internal ProductMetadata(string priceString, string title, string currencyCode, decimal localizedPrice)
		{
			localizedPriceString = priceString;
			localizedTitle = title;
			isoCurrencyCode = currencyCode;
			this.localizedPrice = localizedPrice;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get { return true; } }
		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }
		public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }

		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
		}
	}

	public class ProductCollection
	{
		public Product[] all { get; private set; }

		internal ProductCollection(Product[] all)
		{
			this.all = all;
		}

		/// <summary>By the product id, else by the store-specific id, as Unity IAP looks up.</summary>
		public Product WithID(string id)
		{
			return Array.Find(all, p => p.definition.id == id) ?? Array.Find(all, p => p.definition.storeSpecificId == id);
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}
	}

	public class StandardPurchasingModule
	{
		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	public class ConfigurationBuilder
	{
		internal List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> products)
		{
			this.products.AddRange(products);
			return this;
		}

		/// <summary>Only IAppleConfiguration is known; with no store, canMakePayments is false.</summary>
		public T Configure<T>()
		{
			return (T)(object)new StandInApple();
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var products = new List<Product>();
			foreach (var definition in builder.products) {
				string priceString = StandInStore.price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " " + StandInStore.currencyCode;
				products.Add(new Product(definition, new ProductMetadata(priceString, definition.id, StandInStore.currencyCode, StandInStore.price)));
			}
			var controller = new StandInController(new ProductCollection(products.ToArray()));
			StandInStore.listener = listener;
			StandInStore.controller = controller;
			StandInStore.pendingPurchase = null;
			StandInStore.Later(() => listener.OnInitialized(controller, controller));
		}
	}

	/// <summary>The stand-in store's own settings and test call.</summary>
	public static class StandInStore
	{
		/// <summary>The price every product reports, and its ISO currency code.</summary>
		public static decimal price = 0.99m;
		public static string currencyCode = "USD";

		/// <summary>The product whose purchase waits for the store's answer (unpaid, on the next frame); null when none.</summary>
		public static Product pendingPurchase;

		internal static IStoreListener listener;
		internal static IStoreController controller;
		static StandInStoreRunner runner;

		/// <summary>
		/// Test only: the store reports the product (by id or store-specific id) as paid, as a store
		/// would: it gets a receipt {"Store","TransactionID","Payload"} and goes to the listener's
		/// ProcessPurchase, whose answer is returned. A purchase of it still waiting is answered by
		/// this instead of failing. Throws when the store was never initialized or lacks the product.
		/// </summary>
		public static PurchaseProcessingResult DeliverPaidPurchase(string productId, string payload)
		{
			Product product = controller == null ? null : controller.products.WithID(productId);
			if (product == null)
				throw new InvalidOperationException("The stand-in store has no product " + productId);
			if (pendingPurchase == product)
				pendingPurchase = null;
			product.transactionID = "StandIn." + Guid.NewGuid().ToString("N");
			product.receipt = JSON.JsonEncode(new Hashtable { { "Store", "StandIn" }, { "TransactionID", product.transactionID }, { "Payload", payload } });
			return listener.ProcessPurchase(new PurchaseEventArgs(product));
		}

		/// <summary>Runs the action on a later frame, from a hidden object that survives scene loads.</summary>
		internal static void Later(Action action)
		{
			if (runner == null) {
				var go = new GameObject("StandInStore");
				go.hideFlags = HideFlags.HideAndDontSave;
				UnityEngine.Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<StandInStoreRunner>();
			}
			runner.StartCoroutine(NextFrame(action));
		}

		static IEnumerator NextFrame(Action action)
		{
			yield return null;
			action();
		}
	}

	class StandInStoreRunner : MonoBehaviour
	{
	}

	class StandInController : IStoreController, IExtensionProvider
	{
		public ProductCollection products { get; private set; }

		public StandInController(ProductCollection products)
		{
			this.products = products;
		}

		public void InitiatePurchase(Product product)
		{
			StandInStore.pendingPurchase = product;
			StandInStore.Later(() => {
				if (StandInStore.pendingPurchase != product)
					return;
				StandInStore.pendingPurchase = null;
				StandInStore.listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
			});
		}

		/// <summary>Nothing is pending at a store that never charges.</summary>
		public void ConfirmPendingPurchase(Product product)
		{
		}

		/// <summary>Only IAppleExtensions is known.</summary>
		public T GetExtension<T>()
		{
			return (T)(object)new StandInApple();
		}
	}

	class StandInApple : IAppleExtensions, IAppleConfiguration
	{
		public bool canMakePayments { get { return false; } }

		/// <summary>Calls back on a later frame with success, having restored nothing.</summary>
		public void RestoreTransactions(Action<bool> callback)
		{
			StandInStore.Later(() => callback(true));
		}
	}
}
