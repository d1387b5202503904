/*
 * Connects the store's in-app products to Unity IAP and sends every purchase, restore and stored
 * Google Play receipt to a server receipt check on AccountManager. Init turns the catalogue in
 * bookStore.data.inApps into product definitions for the current platform and starts
 * UnityPurchasing. The store's callbacks (OnInitialized, OnInitializeFailed, ProcessPurchase,
 * OnPurchaseFailed) drive everything after that. Purchase and RestorePurchases keep the caller's
 * callbacks in fields, and ProcessPurchase holds a transaction as pending until the server
 * answers, then confirms it. The processing flag and the processing screen cover one purchase at a
 * time and are reset in ProcessingDone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace BookStore
{
	public class Billing : MonoBehaviour, IStoreListener
	{
		/// <summary>
		/// Set in Awake to the instance that woke last.
		/// </summary>
		public static Billing instance;
		public global::BookStore.Single.SingleStore bookStore;

		/// <summary>
		/// Product id whose metadata GetPrice reads; it must match an inApp.id given to Init, since
		/// products are registered under that id.
		/// </summary>
		[SerializeField] string nonConsumableInAppId;

		private IStoreController controller;
		private IExtensionProvider m_StoreExtensionProvider;

		/// <summary>
		/// Callbacks kept between Purchase or RestorePurchases and the store's answer;
		/// ProcessPurchase holds a transaction for a server check only while onPurchaseSuccess is
		/// set.
		/// </summary>
		private Action onPurchaseSuccess;
		private Action onPurchaseFail;
		private Action onPurchaseCancel;

		/// <summary>
		/// initialized and initializing stop Init from running twice; OnInitialized sets the first,
		/// and OnInitializeFailed clears the second so Init can be called again.
		/// </summary>
		private bool initialized;
		private bool initializing;
		/// <summary>
		/// True from the start of a Purchase until ProcessingDone; while it is set, Purchase fails
		/// at once and GetProduct returns null.
		/// </summary>
		private bool processing;
		/// <summary>
		/// While an Apple restore runs, receipts go to the server with a price of 0.
		/// </summary>
		private bool restoringPurchases;

		/// <summary>
		/// Number of Google Play receipt checks in RefreshGooglePlayPurchases still waiting for an
		/// answer.
		/// </summary>
		private int _counterReceipts;

		#region MonoBehaviour

		private void Awake ()
		{
			instance = this;
		}

		#endregion

		#region Public Methods

		public void Init()
		{
			if (initialized || initializing) {
				return;
			}

			initializing = true;

			if (bookStore.data.inApps == null) {
				return;
			}

			// Each product is registered with inApp.id as its id plus the platform's store id; on
			// platforms other than Android and iPhone the store id is inApp.id itself.
			var products    = new List<ProductDefinition>();
			var productsIds = new HashSet<string>(); 
			foreach (var pair in bookStore.data.inApps) {
				var inApp = pair.Value;
				var id    = inApp.id;

				Debug.Log ("Init inapp with id :"+id);

				switch (Application.platform) {
				case RuntimePlatform.Android:
					id = inApp.googleplayId;
					break;
				
				case RuntimePlatform.IPhonePlayer:
					id = inApp.iosId;
					break;
				}

				// Entries with no store id on this platform are skipped, and a later catalogue
				// entry that shares a store id is dropped.
				if (!string.IsNullOrEmpty(id) && !productsIds.Contains(id)) {
					productsIds.Add(id);
					
					// Example: "consumable" maps to Consumable, "subscription" to Subscription,
					// and any other value, null included, to NonConsumable.
					var type = (inApp.type == "consumable") ?
						ProductType.Consumable :
						(inApp.type == "subscription") ? ProductType.Subscription : ProductType.NonConsumable;

					products.Add(new ProductDefinition(inApp.id, id, type));
				}
			}

			if (products.Count > 0) {
				var module  = StandardPurchasingModule.Instance();
				var builder = ConfigurationBuilder.Instance(module);

				builder.AddProducts(products);
				
				// UnityPurchasing answers later through OnInitialized or OnInitializeFailed;
				// initializing stays true until then.
				UnityPurchasing.Initialize(this, builder);
			}
			else {
				this.initializing = false;
			}
		}

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			this.controller = controller;
			m_StoreExtensionProvider = extensions;

			initializing = false;
			initialized = true;

			// When the current book is already purchased, stored Google Play receipts are not
			// re-checked at startup.
			if (bookStore.currentBook.IsPurchased)
				return;

			if(Application.platform == RuntimePlatform.Android) {
				RefreshGooglePlayPurchases();
			}
		}

		public string GetPrice() {
			if (initialized) {
				ProductMetadata md = controller.products.WithID(nonConsumableInAppId).metadata;

				// Rouble prices are built from the numeric price followed by the ₽ sign instead of
				// the store's formatted string.
				if (md.isoCurrencyCode.Equals("RUB")) {
					return md.localizedPrice.ToString() + " ₽";
				} else {
					return md.localizedPriceString;
				}
			}

			// Empty until the store has initialized.
			return String.Empty;
		}
		#endregion

		#region Google Play store

		void RefreshGooglePlayPurchases() {
			if (Application.platform != RuntimePlatform.Android) {
				return;
			}

			var products = controller.products.all;
			// Reset before the loop; each receipt found adds one and each check's callback
			// subtracts one, so GetAllData runs once, after the last answer.
			_counterReceipts = 0;

			for(var i = 0; i < products.Length; i++) {
				var p = products[i];
				if (p != null && p.hasReceipt) {
					_counterReceipts++;
					// The receipt is a JSON wrapper, and its Payload field is what the server
					// checks.
					var wrapper = (Hashtable)JSON.JsonDecode(p.receipt);
					var x = p;

					string isoCode = x != null ? x.metadata.isoCurrencyCode : "NULL";
					// During a restore the price is sent as 0.
					Decimal price = !restoringPurchases && x != null ? x.metadata.localizedPrice : 0;
					GoogleCheckReceipt(wrapper["Payload"] as string, products[i].definition.id, isoCode, price);
				}
			}
		}

		/// <summary>
		/// On Android, each return to the foreground re-checks stored receipts once the store is
		/// ready.
		/// </summary>
		void OnApplicationPause(bool paused)
		{
			if (!paused && Application.platform == RuntimePlatform.Android && IsInitialized()) {
				RefreshGooglePlayPurchases();
			}
		}

		void GoogleCheckReceipt(string payload, string id, string currency, decimal price) {
			AccountManager.instance.CheckReceipt(payload, id, currency, price, delegate(bool isSuccess, bool isChecked, int receiptId) {
				if (isSuccess)
				{
					// Only a successful check marks the product purchased; a failure leaves the
					// stored flag as it is.
					bookStore.data.SetIsPurchased(id, true);
				}
				_counterReceipts--;
				if(_counterReceipts == 0) {
					// Reached after the last pending check, whatever its result; the outcome of
					// GetAllData is ignored.
					AccountManager.instance.GetAllData(delegate(bool success) {
					});
				}
			}, false);
		}
		#endregion

		#region Purchasing

		public void OnInitializeFailed (InitializationFailureReason error)
		{
			// Clearing this lets a later Init retry, since initialized stays false.
			initializing = false;
		}

		/// <summary>
		/// Cancellation runs the cancel callback and any other reason runs the fail callback; both
		/// then end processing and hide the processing screen.
		/// </summary>
		public void OnPurchaseFailed(Product i, PurchaseFailureReason p) {
			if (p == PurchaseFailureReason.UserCancelled) {
				if (onPurchaseCancel != null) {
					onPurchaseCancel();
				}
			} else {
				if(onPurchaseFail != null) {
					onPurchaseFail();
				}
			}
			
			ProcessingDone();
		}

		/// <summary>
		/// Builds a fresh configuration builder only to read Apple's canMakePayments flag.
		/// </summary>
		bool CanMakePayments()
		{
			var module  = StandardPurchasingModule.Instance();
			var builder = ConfigurationBuilder.Instance(module);

			var canMakePayments = builder.Configure<IAppleConfiguration>().canMakePayments;
			return canMakePayments;
		}

		/// <summary>
		/// Returning Pending keeps the transaction open in Unity IAP until ConfirmPendingPurchase
		/// runs after the server check. When no purchase or restore has set onPurchaseSuccess, the
		/// transaction is completed at once with no check.
		/// </summary>
		public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs e) {
			UserPreferences.instance.metricEvents.IAPLog(e.purchasedProduct.definition.id, "ProcessingResult");

			if (onPurchaseSuccess != null) {
				ProcessPurchasedProduct (e.purchasedProduct);
				return PurchaseProcessingResult.Pending;
			}
			ProcessingDone();
			return PurchaseProcessingResult.Complete;
		}

		void ProcessPurchasedProduct(Product product) {
			NDebug.Log(product.metadata.localizedTitle, product.receipt, product.transactionID);

			// The Payload from the receipt JSON goes to AccountManager.CheckReceipt. In the
			// callback, isChecked separates a rejected receipt (SignatureInvalid) from a check
			// that could not be done (PurchasingUnavailable).
			var wrapper = (Hashtable)JSON.JsonDecode(product.receipt);

			UserPreferences.instance.metricEvents.IAPLog(product.definition.id, "ProcessPurchasedProductBegin");

			string isoCurrencyCode = product.metadata.isoCurrencyCode;
			decimal localizedPrice = restoringPurchases ? 0 : product.metadata.localizedPrice;
			string productid = product.definition.id;

			AccountManager.instance.CheckReceipt(wrapper["Payload"] as string, productid, isoCurrencyCode, localizedPrice, delegate(bool isSuccess, bool isChecked, int receiptId) {
				if(isSuccess) {
					UserPreferences.instance.metricEvents.IAPLog(product.definition.id, "ProcessPurchasedProductSuccess");

					if (onPurchaseSuccess != null) {
						onPurchaseSuccess ();
					}

					// The success callback runs before the product is marked purchased in data.
					this.bookStore.data.SetIsPurchased(productid, true);

					ProcessingDone();
				} else {
					UserPreferences.instance.metricEvents.IAPLog(product.definition.id, "ProcessPurchasedProductFailure");

					if(isChecked) {
						OnPurchaseFailed(product, PurchaseFailureReason.SignatureInvalid);
					} else {
						OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
					}
				}
				
				// Runs after either branch, so the pending transaction is confirmed whatever the
				// check decided.
				controller.ConfirmPendingPurchase(product);
			}, true);
		}

		private Product GetProduct(string purchasableId)
		{
			// Returns null before initialization and while a purchase is in progress.
			if (!initialized || processing) {
				return null;
			}

			var product = controller.products.WithID (purchasableId);
			return product;
		}

		public string CurrentBookPrice(string purchasableId) {
			var product = GetProduct (purchasableId);
			return product.metadata.localizedPriceString;
		}

		public void Purchase(string purchasableId, Action onSuccess, Action onFail, Action onCancel)
		{
			// In the editor every purchase succeeds at once without touching the store.
			if (Application.isEditor) {
				onSuccess ();
				return;
			}
			if (!initialized || processing) {
				if (onFail != null) {
					onFail ();
				}
				return;
			}

			UserPreferences.instance.metricEvents.IAPLog(purchasableId, "beginPurchase");

			var product = GetProduct (purchasableId);

			if (product != null && product.availableToPurchase) {
				processing = true;
				bookStore.processingScreen.Show();

				// On Android, a product that already holds a receipt is sent for a server check
				// instead of starting a new purchase.
				if (product.hasReceipt) {
					NDebug.Log("Purchase: " + product.metadata.localizedTitle , product.receipt, product.transactionID);
					if(Application.platform == RuntimePlatform.Android) {
						ProcessPurchasedProduct(product);
						return;
					}
				}
				
				// The callbacks are stored before InitiatePurchase because the store answers
				// through ProcessPurchase or OnPurchaseFailed.
				onPurchaseSuccess = onSuccess;
				onPurchaseFail = onFail;
				onPurchaseCancel = onCancel;
				controller.InitiatePurchase(product);
			} else {
				NDebug.Log("fail!!!");
				if (onFail != null) {
					onFail();
				}
				UserPreferences.instance.metricEvents.IAPLog(purchasableId, "beginPurchaseFail");
			}
		}

		public void RestorePurchases(Action onComplete, Action onSuccess)
		{
			if (!IsInitialized())
			{
				if (onComplete != null) {
					onComplete ();
				}
				return;
			}

			// Restore runs only on Apple platforms. Restored transactions come back through
			// ProcessPurchase, which finds onSuccess in onPurchaseSuccess and sends each one for a
			// server check with a price of 0.
			if (Application.platform == RuntimePlatform.IPhonePlayer ||
				Application.platform == RuntimePlatform.OSXPlayer)
			{
				var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
				onPurchaseSuccess = onSuccess;
				restoringPurchases = true;
				apple.RestoreTransactions((result) =>
				{
					// onComplete runs when the restore finishes, whatever its result.
					restoringPurchases = false;
					if (onComplete != null) {
						onComplete ();
					}
				});
			}
			else {
				if (onComplete != null) {
					onComplete ();
				}
			}
		}
		#endregion

		#region Helpers

		/// <summary>
		/// Ends a purchase: drops the success and fail callbacks, clears processing and hides the
		/// processing screen.
		/// </summary>
		private void ProcessingDone() {
			this.onPurchaseSuccess = null;
			this.onPurchaseFail = null;
			processing = false;
			bookStore.processingScreen.Hide(0.25f);
		}

		/// <summary>
		/// Tests the objects received in OnInitialized rather than the initialized flag.
		/// </summary>
		private bool IsInitialized ()
		{
			return controller != null && m_StoreExtensionProvider != null;
		}
		#endregion
	}
}
