/*
 * Connects Google Play billing events to the game, subscribing to every GoogleIABManager event
 * while enabled and unsubscribing when disabled. When billing is supported, it queries the
 * inventory for every known SKU id. A successful query registers the returned SKU details and
 * initialises the coin shop. A successful purchase credits the product and then consumes it, so
 * the same item can be bought again. Failures and the remaining events are only logged.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;



public class MyGoogleIABEventListener : MonoBehaviour
{
	void OnEnable()
	{
		// Listen to all events
		GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
	}
	
	
	/// <summary>
	/// Detaching here stops the static events from calling into a disabled or destroyed listener.
	/// </summary>
	void OnDisable()
	{
		// Remove all event handlers
		GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
	}



	void billingSupportedEvent()
	{
		Debug.Log("billingSupportedEvent");

		// The SKU ids are copied into an array because queryInventory takes a string array.
		string[] skus = new string[ServiceController.skusValues.Keys.Count];
		ServiceController.skusValues.Keys.CopyTo(skus, 0);

		foreach (string productId in skus)
		{
			print(@"Trying to check " + productId);
		}

		GoogleIAB.queryInventory( skus );

	    // AddCoinsView checks this flag together with GoogleSkuInfos before it opens the shop.
	    ServiceController.instance.billingSupported = true;
	}


	void billingNotSupportedEvent( string error )
	{
		Debug.Log( "billingNotSupportedEvent: " + error );
        ServiceController.instance.billingSupported = false;
	}


	void queryInventorySucceededEvent( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus )
	{
		Debug.Log( string.Format( "queryInventorySucceededEvent. total purchases: {0}, total skus: {1}", purchases.Count, skus.Count ) );
		Prime31.Utils.logObject( purchases );
		Prime31.Utils.logObject( skus );

	    // Each SKU is stored under its product id; the coin shop stays unavailable outside the
	    // editor while this collection is empty.
	    skus.ForEach(s => ServiceController.instance.GoogleSkuInfos.Add(s.productId, s));

		AddCoinsController.instance.Init();
	}


	void queryInventoryFailedEvent( string error )
	{
		Debug.Log( "queryInventoryFailedEvent: " + error );
	}


	void purchaseCompleteAwaitingVerificationEvent( string purchaseData, string signature )
	{
		Debug.Log( "purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature );
	}


	void purchaseSucceededEvent( GooglePurchase purchase )
	{
		Debug.Log( "purchaseSucceededEvent: " + purchase.productId );
		// The product is credited before it is consumed; the consume result is only logged.
		ServiceController.instance.ApplyInAppProduct(purchase.productId);
		GoogleIAB.consumeProduct(purchase.productId);
	}


	void purchaseFailedEvent( string error )
	{
		Debug.Log( "purchaseFailedEvent: " + error );
	}


	void consumePurchaseSucceededEvent( GooglePurchase purchase )
	{
		Debug.Log("consumePurchaseSucceededEvent: " + purchase);
	}


	void consumePurchaseFailedEvent( string error )
	{
		Debug.Log( "consumePurchaseFailedEvent: " + error );
	}

}
