// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that takes no payment. Products get
// their price and title from TestStore.Catalog (the store's own listing, filled by the start); a
// product not listed there can't be bought. A purchase fails with PaymentDeclined unless a test
// has set TestStore.NextPurchaseSucceeds, which that purchase uses up. Answers come at once.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public static class TestStore
	{
		public static readonly Dictionary<string, ProductMetadata> Catalog = new Dictionary<string, ProductMetadata>();
		public static bool NextPurchaseSucceeds;
	}

	public enum ProductType { Consumable, NonConsumable, Subscription }

	public enum PurchaseProcessingResult { Complete, Pending }

	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

	public class ProductMetadata
	{
		public readonly string localizedPriceString, localizedTitle;

		public ProductMetadata(string priceString, string title)
		{
			localizedPriceString = priceString;
			localizedTitle = title;
		}
	}

	public class ProductDefinition
	{
		public string id;
		public ProductType type;
	}

	public class Product
	{
		public ProductDefinition definition;
		public ProductMetadata metadata;
		public bool availableToPurchase;
	}

	public class ProductCollection
	{
		internal readonly List<Product> all = new List<Product>();

		public Product WithID(string id)
		{
			return all.Find(p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct;
	}

	/// <summary>
	/// Empty here, so no store extension can be fetched; Unity IAP's IExtensionProvider offers
	/// GetExtension&lt;T&gt;.
	/// </summary>
	public interface IExtensionProvider
	{
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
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
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.Add(new ProductDefinition { id = id, type = type });
			return this;
		}
	}

	public static class UnityPurchasing
	{
		// Products the catalog lists become available; with none available initialisation fails.
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Store store = new Store { listener = listener };
			foreach (ProductDefinition d in builder.products)
			{
				ProductMetadata m;
				bool listed = TestStore.Catalog.TryGetValue(d.id, out m);
				store.products.all.Add(new Product { definition = d, metadata = m ?? new ProductMetadata(null, null), availableToPurchase = listed });
			}
			if (store.products.all.Exists(p => p.availableToPurchase))
				listener.OnInitialized(store, store);
			else
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
		}
	}

	class Store : IStoreController, IExtensionProvider
	{
		internal IStoreListener listener;
		public ProductCollection products { get; } = new ProductCollection();

		public void InitiatePurchase(string productId)
		{
			Product p = products.WithID(productId) ?? new Product { definition = new ProductDefinition { id = productId } };
			if (!p.availableToPurchase)
				listener.OnPurchaseFailed(p, PurchaseFailureReason.ProductUnavailable);
			else if (!TestStore.NextPurchaseSucceeds)
				listener.OnPurchaseFailed(p, PurchaseFailureReason.PaymentDeclined);
			else
			{
				TestStore.NextPurchaseSucceeds = false;
				// The returned Complete or Pending is ignored. Unity IAP keeps a Pending purchase
				// and hands it to ProcessPurchase again until ConfirmPendingPurchase is called;
				// here nothing is kept or redelivered.
				listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = p });
			}
		}

		// Nothing is kept for later delivery, so there is nothing to finish.
		public void ConfirmPendingPurchase(Product product)
		{
		}
	}
}
