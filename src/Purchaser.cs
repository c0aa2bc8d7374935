/*
 * In-app purchases through Unity IAP. InitializePurchasing registers the cash products of the
 * master data (shop goods priced "cash" and packages); BuyProduct starts one purchase and answers
 * it through its callbacks: ok(receipt, payload) or fail(reason, product id).
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

public class Purchaser : Singleton<Purchaser>, IStoreListener
{
	public bool b_Purchasing = false;

	/// <summary>
	/// Stays null until OnInitialized hands over the controller, so GetPriceWithID and BuyProduct
	/// treat the store as not ready until then.
	/// </summary>
	IStoreController storeController;
	/// <summary>
	/// True only while UnityPurchasing.Initialize is pending; OnInitializeFailed clears it, so a
	/// later InitializePurchasing call can try again.
	/// </summary>
	bool initializing = false;

	/// <summary>
	/// Only one purchase is tracked at a time: each BuyProduct that reaches the store overwrites
	/// these four fields.
	/// </summary>
	string buyingId;
	string buyingPayload;
	Action<string, string> onBuySuccess;
	Action<string, string> onBuyFail;

	public void InitializePurchasing()
	{
		if (storeController != null || initializing)
			return;

		// Registers as consumables the product codes of cash-priced sell data and of every
		// package.
		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		foreach (SellData sell in MasterData.instance.sellData.Values)
		{
			if (sell.pricetype == "cash")
				builder.AddProduct(sell.productcode, ProductType.Consumable);
		}
		foreach (PackageData package in MasterData.instance.GetPackageDataList())
		{
			builder.AddProduct(package.pg_code, ProductType.Consumable);
		}

		// Set before Initialize so that a call made while it is pending returns at the guard
		// above.
		initializing = true;
		UnityPurchasing.Initialize(this, builder);
	}

	// The store's price text of a product; empty while the store is not ready.
	public string GetPriceWithID(string productId)
	{
		if (storeController == null)
			return string.Empty;

		Product product = storeController.products.WithID(productId);
		return (product != null && product.metadata != null) ? product.metadata.localizedPriceString : string.Empty;
	}

	public void BuyProduct(string productId, string devPayload, Action<string, string> onSuccess, Action<string, string> onFail)
	{
		Product product = (storeController != null) ? storeController.products.WithID(productId) : null;
		// A failure here reports "PurchasingUnavailable" when the store is not ready, otherwise
		// ProductUnavailable, and never touches the tracked purchase.
		if (product == null || !product.availableToPurchase)
		{
			if (onFail != null)
				onFail((storeController == null) ? "PurchasingUnavailable" : PurchaseFailureReason.ProductUnavailable.ToString(), productId);
			return;
		}

		buyingId = productId;
		buyingPayload = devPayload;
		onBuySuccess = onSuccess;
		onBuyFail = onFail;
		storeController.InitiatePurchase(product, devPayload);
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		initializing = false;
		storeController = controller;
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		initializing = false;
		Debug.LogWarning("purchasing initialize failed : " + error);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		// Only the tracked product answers a callback; any other product is still returned as
		// Complete, so the store finishes it without a callback.
		if (e.purchasedProduct.definition.id == buyingId)
		{
			// The callback and payload are copied out before clearing, so the callback can start a
			// new purchase without its fields being wiped afterwards.
			Action<string, string> onSuccess = onBuySuccess;
			string payload = buyingPayload;
			clearBuying();
			if (onSuccess != null)
				onSuccess(e.purchasedProduct.receipt, payload);
		}
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
	{
		Action<string, string> onFail = onBuyFail;
		clearBuying();
		if (onFail != null)
			onFail(reason.ToString(), (product != null) ? product.definition.id : null);
	}

	void clearBuying()
	{
		buyingId = null;
		buyingPayload = null;
		onBuySuccess = null;
		onBuyFail = null;
	}
}
