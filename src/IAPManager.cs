/*
 * Sells three coin packs through Unity IAP. Buy records a pending purchase and starts it in the
 * store. The store's answer moves the purchase into succeededPurchases or failedPurchases, which
 * the purchased menu reads. ProcessPurchase returns Pending, so the store keeps each success open
 * until DoDeliver credits the coins, records the purchase and confirms it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Sells the three coin packs through the store. A purchase waits in pendingPurchases until the
/// store answers, then moves to succeededPurchases or failedPurchases for the purchased menu. A
/// success is delivered, the pack's coins and the purchase record, when the player continues.
/// </summary>
public class IAPManager : MonoBehaviour, IStoreListener
{
	/// <summary>
	/// Each product id pairs with the coin count of the same number.
	/// </summary>
	public string productId1;
	public string productId2;
	public string productId3;
	public int coins1;
	public int coins2;
	public int coins3;

	/// <summary>
	/// Purchases move from pending to succeeded or failed.
	/// </summary>
	public List<PurchaseDef> pendingPurchases = new List<PurchaseDef>();
	public List<PurchaseDef> succeededPurchases = new List<PurchaseDef>();
	public List<PurchaseDef> failedPurchases = new List<PurchaseDef>();

	/// <summary>
	/// Stays null until OnInitialized; while it is null, buying fails at once and prices are
	/// unknown.
	/// </summary>
	private IStoreController store;

	public void InitializePurchasing()
	{
		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		builder.AddProduct(productId1, ProductType.Consumable);
		builder.AddProduct(productId2, ProductType.Consumable);
		builder.AddProduct(productId3, ProductType.Consumable);
		UnityPurchasing.Initialize(this, builder);
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		store = controller;
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		SLog.e("IAPManager::OnInitializeFailed - purchasing not available: " + error);
	}

	public int GetCoins(string productId)
	{
		// An id that matches none of the three packs gives 0 coins.
		if (productId == productId1)
			return coins1;
		if (productId == productId2)
			return coins2;
		return productId == productId3 ? coins3 : 0;
	}

	public int GetCoins1() { return coins1; }
	public int GetCoins2() { return coins2; }
	public int GetCoins3() { return coins3; }

	/// <summary>
	/// The store's localized price, or null while the store doesn't know the product.
	/// </summary>
	private string GetPriceString(string productId)
	{
		// Returns null when no product with this id is known.
		Product product = store == null ? null : store.products.WithID(productId);
		return product == null ? null : product.metadata.localizedPriceString;
	}

	public string GetPriceString1() { return GetPriceString(productId1); }
	public string GetPriceString2() { return GetPriceString(productId2); }
	public string GetPriceString3() { return GetPriceString(productId3); }

	public string GetProductName(string productId)
	{
		Product product = store == null ? null : store.products.WithID(productId);
		// Without a store title the name falls back to the coin count, e.g. coins2 = 500 gives
		// "500 coins".
		return product == null || product.metadata.localizedTitle == null ? GetCoins(productId) + " coins" : product.metadata.localizedTitle;
	}

	public void Buy1() { Buy(productId1); }
	public void Buy2() { Buy(productId2); }
	public void Buy3() { Buy(productId3); }

	private void Buy(string productId)
	{
		// The purchase is recorded as pending first, so even the immediate failure below finds and
		// moves it.
		pendingPurchases.Add(new PurchaseDef { productId = productId });
		if (store == null)
			OnPurchaseFailed(new Product { definition = new ProductDefinition { id = productId } }, PurchaseFailureReason.PurchasingUnavailable);
		else
			store.InitiatePurchase(productId);
	}

	// The purchase stays pending in the store until it is delivered (DoDeliver).
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		// Only the product id is matched, so one of two pending buys of the same pack is taken.
		succeededPurchases.Add(TakePending(e.purchasedProduct.definition.id));
		return PurchaseProcessingResult.Pending;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
	{
		SLog.e("IAPManager::OnPurchaseFailed - purchase of " + product.definition.id + " failed: " + reason);
		PurchaseDef purchase = TakePending(product.definition.id);
		purchase.failureReason = reason;
		failedPurchases.Add(purchase);
	}

	private PurchaseDef TakePending(string productId)
	{
		// The first pending purchase with this id is taken; when none exists, a fresh record is
		// made so the store's answer is still listed.
		PurchaseDef purchase = pendingPurchases.Find(p => p.productId == productId) ?? new PurchaseDef { productId = productId };
		pendingPurchases.Remove(purchase);
		return purchase;
	}

	public void DoDeliver(PurchaseDef purchase)
	{
		// The pack's coins are added on top of the account's current coins.
		Dir.acco.Coins = Dir.acco.SafeCoins + GetCoins(purchase.productId);
		Dir.acco.AddPurchase(purchase.productId);
		succeededPurchases.Remove(purchase);
		// Confirming lets the store close the transaction it has held since ProcessPurchase
		// returned Pending.
		store.ConfirmPendingPurchase(store.products.WithID(purchase.productId));
		// The changed account is handed to Dir.am after confirmation.
		Dir.am.OnAccountUpdated(Dir.acco);
	}
}
