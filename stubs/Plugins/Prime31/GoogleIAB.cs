// Stand-in for Prime31's Google Play billing plug-in. Billing is supported; the inventory comes
// from the store listing beside this file; a purchase is refused as unpaid unless a test's own
// call has paid for it; a consumed purchase is reported consumed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GooglePurchase
{
    public string productId;
    public string orderId;

    public override string ToString()
    {
        return "GooglePurchase " + productId + " " + orderId;
    }
}

public class GoogleSkuInfo
{
    public string productId;
    public string title;
    public string price;

    public override string ToString()
    {
        return "GoogleSkuInfo " + productId + " " + title + " " + price;
    }
}

public static class GoogleIABManager
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string> purchaseFailedEvent;
    public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;

    internal static void BillingSupported()
    {
        if (billingSupportedEvent != null) billingSupportedEvent();
    }

    internal static void InventoryQueried(List<GoogleSkuInfo> skus)
    {
        // The owned purchases handed on are always an empty list, whereas the real store's
        // inventory also lists purchases the user still owns.
        if (skus.Count == 0 && queryInventoryFailedEvent != null) queryInventoryFailedEvent("no such products in the store");
        else if (skus.Count > 0 && queryInventorySucceededEvent != null) queryInventorySucceededEvent(new List<GooglePurchase>(), skus);
    }

    internal static void Purchased(GooglePurchase purchase)
    {
        if (purchase == null && purchaseFailedEvent != null) purchaseFailedEvent("payment was not made");
        else if (purchase != null && purchaseSucceededEvent != null) purchaseSucceededEvent(purchase);
    }

    internal static void Consumed(GooglePurchase purchase)
    {
        if (purchase == null && consumePurchaseFailedEvent != null) consumePurchaseFailedEvent("nothing to consume");
        else if (purchase != null && consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase);
    }
}

public static class GoogleIAB
{
    static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
    static bool paid;

    /// <summary>Only a test calls this: the next purchase is paid for.</summary>
    public static void PayForNextPurchase()
    {
        paid = true;
    }

    /// <summary>
    /// The public key is ignored and billing is always reported supported, whereas Prime31's
    /// plug-in sets billing up with the key and can raise billingNotSupportedEvent.
    /// </summary>
    public static void init(string publicKey)
    {
        owned.Clear();
        paid = false;
        GoogleIABManager.BillingSupported();
    }

    public static void queryInventory(string[] skus)
    {
        GoogleIABManager.InventoryQueried(skus.Where(StoreListing.Products.ContainsKey)
            .Select(id => new GoogleSkuInfo { productId = id, title = StoreListing.Products[id][0], price = StoreListing.Products[id][1] })
            .ToList());
    }

    public static void purchaseProduct(string sku)
    {
        GooglePurchase purchase = null;
        if (paid && StoreListing.Products.ContainsKey(sku))
        {
            purchase = new GooglePurchase { productId = sku, orderId = "order-" + (owned.Count + 1) };
            owned.Add(purchase);
        }
        paid = false;
        GoogleIABManager.Purchased(purchase);
    }

    public static void consumeProduct(string sku)
    {
        var purchase = owned.FirstOrDefault(p => p.productId == sku);
        owned.Remove(purchase);
        GoogleIABManager.Consumed(purchase);
    }
}

namespace Prime31
{
    public static class Utils
    {
        public static void logObject(object obj)
        {
            var list = obj as System.Collections.IEnumerable;
            Debug.Log(list == null ? Convert.ToString(obj) : string.Join(", ", list.Cast<object>()));
        }
    }
}
