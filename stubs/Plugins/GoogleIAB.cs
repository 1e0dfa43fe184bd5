// Stand-in for the Prime31 Google In-App Billing plug-in (Android): GoogleIAB, GoogleIABManager and the
// GooglePurchase / GoogleSkuInfo data classes, in the global namespace as Common/AppStoreKit.cs uses them.
// Written from AppStoreKit's calls only. It reaches no store: it answers "not paid" unless a test says otherwise.
// - init raises billingSupportedEvent.
// - queryInventory raises queryInventorySucceededEvent with no purchases and the sku infos its host has listed with
//   GoogleIABTestStore.SetProducts (only those whose productId was asked for; none unless set). The example lists the
//   game's products at each World.Register, doing the store's part as it does the engine's.
// - purchaseProduct raises purchaseSucceededEvent when a test has called GoogleIABTestStore.SetPaid for that
//   product id, and the product is owned from then on; a purchase of an owned product fails with Google Play's
//   response code 7 (item already owned); any other fails with code 3 (billing unavailable).
// Ids are compared exactly, as the store would: the game asks with lower-case ids ("character_dracula").
// init and queryInventory raise their events synchronously, inside the call. A purchase is answered at the next
// frame, as the plug-in answers when the store's purchase screen returns: TitleCtrl marks its purchase in progress
// only after purchaseProduct has returned. Handlers of destroyed engine objects are not called.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GoogleIAB
{
    /// <summary>Google Play's response code for "billing unavailable", given to every unpaid purchase.</summary>
    public const int BillingUnavailableResponse = 3;

    /// <summary>Google Play's response code for "item already owned".</summary>
    public const int ItemAlreadyOwnedResponse = 7;

    private static bool _logging;

    public static void enableLogging(bool shouldEnable)
    {
        _logging = shouldEnable;
    }

    public static void init(string publicKey)
    {
        Log("init");
        GoogleIABManager.RaiseBillingSupported();
    }

    public static void queryInventory(string[] skus)
    {
        var asked = new HashSet<string>(skus ?? new string[0]);
        var skuInfos = new List<GoogleSkuInfo>();
        foreach (GoogleSkuInfo info in GoogleIABTestStore.Products)
        {
            if (asked.Contains(info.productId))
            {
                skuInfos.Add(info);
            }
        }
        Log("queryInventory: " + skuInfos.Count + " of " + asked.Count + " products known");
        GoogleIABManager.RaiseQueryInventorySucceeded(new List<GooglePurchase>(), skuInfos);
    }

    public static void purchaseProduct(string sku)
    {
        bool owned = GoogleIABTestStore.IsOwned(sku);
        bool paid = !owned && GoogleIABTestStore.IsPaid(sku);
        Log("purchaseProduct: " + sku + (owned ? " already owned" : paid ? " paid" : " not paid"));
        if (paid)
        {
            GoogleIABTestStore.Own(sku);
        }
        GoogleIABAnswer.NextFrame(() =>
        {
            if (owned)
            {
                GoogleIABManager.RaisePurchaseFailed("Item already owned (" + sku + ")", ItemAlreadyOwnedResponse);
            }
            else if (paid)
            {
                GoogleIABManager.RaisePurchaseSucceeded(new GooglePurchase(sku));
            }
            else
            {
                GoogleIABManager.RaisePurchaseFailed("Billing unavailable: no store on this machine (" + sku + ")", BillingUnavailableResponse);
            }
        });
    }

    private static void Log(string text)
    {
        if (_logging)
        {
            Debug.Log("GoogleIAB stand-in: " + text);
        }
    }
}

// Delivers a deferred answer at the next frame (a hidden object that survives scene loads; an engine reset drops it
// and its pending answers).
internal class GoogleIABAnswer : MonoBehaviour
{
    private static GoogleIABAnswer _instance;
    private readonly List<Action> _pending = new List<Action>();

    internal static void NextFrame(Action answer)
    {
        if (_instance == null)
        {
            GameObject go = new GameObject("GoogleIABManager");
            UnityEngine.Object.DontDestroyOnLoad(go);
            _instance = go.AddComponent<GoogleIABAnswer>();
        }
        _instance._pending.Add(answer);
    }

    private void Update()
    {
        List<Action> answers = new List<Action>(_pending);
        _pending.Clear();
        foreach (Action answer in answers)
        {
            answer();
        }
    }
}

public class GoogleIABManager
{
    // billingNotSupportedEvent and queryInventoryFailedEvent are never raised by the stand-in.
#pragma warning disable CS0067
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
#pragma warning restore CS0067
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string, int> purchaseFailedEvent;

    internal static void RaiseBillingSupported()
    {
        foreach (Action handler in LiveHandlers(billingSupportedEvent))
        {
            handler();
        }
    }

    internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        foreach (Action<List<GooglePurchase>, List<GoogleSkuInfo>> handler in LiveHandlers(queryInventorySucceededEvent))
        {
            handler(purchases, skus);
        }
    }

    internal static void RaisePurchaseSucceeded(GooglePurchase purchase)
    {
        foreach (Action<GooglePurchase> handler in LiveHandlers(purchaseSucceededEvent))
        {
            handler(purchase);
        }
    }

    internal static void RaisePurchaseFailed(string message, int responseCode)
    {
        foreach (Action<string, int> handler in LiveHandlers(purchaseFailedEvent))
        {
            handler(message, responseCode);
        }
    }

    // The handlers to call (the Facebook stand-in uses it too): those of destroyed engine objects are skipped (AppStoreKit never unsubscribes, so a
    // host that resets the engine would otherwise reach the game objects of earlier runs).
    internal static List<Delegate> LiveHandlers(Delegate eventValue)
    {
        var live = new List<Delegate>();
        if (eventValue != null)
        {
            foreach (Delegate handler in eventValue.GetInvocationList())
            {
                var owner = handler.Target as UnityEngine.Object;
                if ((object)owner == null || owner != null)
                {
                    live.Add(handler);
                }
            }
        }
        return live;
    }
}

public class GooglePurchase
{
    public GooglePurchase(string productId)
    {
        this.productId = productId;
    }

    public string productId { get; set; }

    public override string ToString()
    {
        return "GooglePurchase " + productId;
    }
}

public class GoogleSkuInfo
{
    public GoogleSkuInfo(string productId, string price, string priceCurrencyCode)
    {
        this.productId = productId;
        this.price = price;
        this.priceCurrencyCode = priceCurrencyCode;
    }

    /// <summary>
    /// From the store's fields "productId", "price" and "price_currency_code".
    /// </summary>
    public GoogleSkuInfo(Dictionary<string, object> fields)
    {
        productId = Field(fields, "productId");
        price = Field(fields, "price");
        priceCurrencyCode = Field(fields, "price_currency_code");
    }

    public string productId { get; set; }
    public string price { get; set; }
    public string priceCurrencyCode { get; set; }

    public override string ToString()
    {
        return "GoogleSkuInfo " + productId + " " + price + " " + priceCurrencyCode;
    }

    private static string Field(Dictionary<string, object> fields, string key)
    {
        object value;
        return fields != null && fields.TryGetValue(key, out value) && value != null ? value.ToString() : null;
    }
}

/// <summary>
/// Settings of the billing stand-in (not part of the plug-in): the listing, which the example sets, and the paid
/// products, which only a test's own call sets.
/// </summary>
public static class GoogleIABTestStore
{
    private static readonly List<GoogleSkuInfo> _products = new List<GoogleSkuInfo>();
    private static readonly HashSet<string> _paid = new HashSet<string>();
    private static readonly HashSet<string> _owned = new HashSet<string>();

    internal static IEnumerable<GoogleSkuInfo> Products
    {
        get { return _products; }
    }

    /// <summary>The products queryInventory reports (replaces the earlier set). Use the store's lower-case ids.</summary>
    public static void SetProducts(params GoogleSkuInfo[] skus)
    {
        _products.Clear();
        _products.AddRange(skus);
    }

    /// <summary>A later purchaseProduct of this store id succeeds.</summary>
    public static void SetPaid(string productId)
    {
        _paid.Add(productId);
    }

    /// <summary>No products, nothing paid or owned.</summary>
    public static void Clear()
    {
        _products.Clear();
        _paid.Clear();
        _owned.Clear();
    }

    internal static void Own(string productId)
    {
        _owned.Add(productId);
    }

    internal static bool IsOwned(string productId)
    {
        return productId != null && _owned.Contains(productId);
    }

    internal static bool IsPaid(string productId)
    {
        return productId != null && _paid.Contains(productId);
    }
}
