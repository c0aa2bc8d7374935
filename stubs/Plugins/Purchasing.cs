// Stand-in for Unity IAP (UnityEngine.Purchasing): a billing stand-in with no store; every purchase is answered unpaid (cancelled).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum PurchaseFailureReason
	{
		PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
		UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
	}

	// Only tests set this: then purchases are answered paid (ProcessPurchase with a receipt) instead of cancelled.
	public static class UnityPurchasingStandIn
	{
		public static bool Paid = false;
	}

	public interface IPurchasingModule { }
	public interface IStoreExtension { }

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product, string payload);
		void InitiatePurchase(string productId, string payload);
		void InitiatePurchase(Product product);
		void InitiatePurchase(string productId);
		void ConfirmPendingPurchase(Product product);
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance() { return instance; }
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
		public string localizedPriceString { get; internal set; }
		public string localizedTitle { get; internal set; }
		public string localizedDescription { get; internal set; }
		public string isoCurrencyCode { get; internal set; }
		public decimal localizedPrice { get; internal set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public ProductMetadata metadata { get; internal set; }
		public bool availableToPurchase { get { return true; } }
		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }
		public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
	}

	public class ProductCollection
	{
		readonly List<Product> list = new List<Product>();

		internal ProductCollection(IEnumerable<ProductDefinition> defs)
		{
			foreach (ProductDefinition d in defs)
			{
				decimal price = PriceOf(d.id);
				list.Add(new Product {
					definition = d,
					metadata = new ProductMetadata {
						localizedPrice = price,
						localizedPriceString = "$" + price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
						localizedTitle = d.id,
						localizedDescription = d.id,
						isoCurrencyCode = "USD"
					}
				});
			}
		}

		// No store prices: an id ending in a number of cents (99 or more, e.g. "ruby_499") costs that, others $0.99.
		static decimal PriceOf(string id)
		{
			Match m = Regex.Match(id ?? "", @"(\d+)$");
			long cents;
			if (m.Success && long.TryParse(m.Groups[1].Value, out cents) && cents >= 99 && cents < 100000000) return cents / 100m;
			return 0.99m;
		}

		public Product[] all { get { return list.ToArray(); } }
		public HashSet<Product> set { get { return new HashSet<Product>(list); } }
		public Product WithID(string id) { return list.Find(p => p.definition.id == id); }
		public Product WithStoreSpecificID(string id) { return list.Find(p => p.definition.storeSpecificId == id); }
	}

	public class ConfigurationBuilder
	{
		public HashSet<ProductDefinition> products { get; private set; }

		ConfigurationBuilder() { products = new HashSet<ProductDefinition>(); }

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.Add(new ProductDefinition(id, id, type));
			return this;
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
	}

	public static class UnityPurchasing
	{
		// Succeeds on the next frame with the configured products (fails when there are none).
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			StandInDriver.Later(() => {
				if (builder.products.Count == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				else listener.OnInitialized(new StoreController(listener, new ProductCollection(builder.products)), new ExtensionProvider());
			});
		}
	}

	class ExtensionProvider : IExtensionProvider
	{
		public T GetExtension<T>() where T : IStoreExtension { return default(T); }
	}

	class StoreController : IStoreController
	{
		readonly IStoreListener listener;
		readonly HashSet<Product> pending = new HashSet<Product>();
		public ProductCollection products { get; private set; }

		public StoreController(IStoreListener listener, ProductCollection products)
		{
			this.listener = listener;
			this.products = products;
		}

		public void InitiatePurchase(string productId) { InitiatePurchase(products.WithID(productId), ""); }
		public void InitiatePurchase(string productId, string payload) { InitiatePurchase(products.WithID(productId), payload); }
		public void InitiatePurchase(Product product) { InitiatePurchase(product, ""); }

		// Answered on the next frame: unpaid (UserCancelled), or paid when UnityPurchasingStandIn.Paid is set.
		public void InitiatePurchase(Product product, string payload)
		{
			StandInDriver.Later(() => {
				if (product == null || products.WithID(product.definition.id) != product)
					listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
				else if (pending.Contains(product))
					listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
				else if (!UnityPurchasingStandIn.Paid)
					listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
				else
				{
					product.transactionID = Guid.NewGuid().ToString();
					product.receipt = JsonConvert.SerializeObject(new { Store = "StandIn", TransactionID = product.transactionID, Payload = payload ?? "", Paid = true });
					if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending) pending.Add(product);
				}
			});
		}

		public void ConfirmPendingPurchase(Product product) { pending.Remove(product); }
	}
}
