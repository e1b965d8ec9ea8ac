// Stand-in for the Android native plug-in and its billing part. The toast is printed. The store
// answers unpaid: init succeeds and lists the "fullgame" product, no purchase is owned, and a
// purchase answers not purchased. Only a test's own call (AddPurchase) may record a purchase.
using System;
using System.Collections.Generic;

public static class AndroidNative
{
	public static void ShowToastNotification(string text, int duration)
	{
		Console.WriteLine("toast: " + text);
	}

	public static bool allowStereo()
	{
		return true;
	}
}

public class CEvent
{
	public object data;
}

public class BillingResult
{
	public bool isSuccess;
}

public class Singletone<T> where T : new()
{
	private static T _instance;

	public static T instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new T();
			}
			return _instance;
		}
	}
}

public class AndroidInAppPurchaseManager : Singletone<AndroidInAppPurchaseManager>
{
	private readonly Dictionary<string, List<Action<CEvent>>> listeners = new Dictionary<string, List<Action<CEvent>>>();
	internal readonly List<GoogleProductTemplate> products = new List<GoogleProductTemplate>();
	internal readonly List<GooglePurchaseTemplate> purchases = new List<GooglePurchaseTemplate>();

	public void addEventListener(string eventName, Action<CEvent> handler)
	{
		if (!listeners.ContainsKey(eventName))
		{
			listeners[eventName] = new List<Action<CEvent>>();
		}
		listeners[eventName].Add(handler);
	}

	public void removeEventListener(string eventName, Action<CEvent> handler)
	{
		if (listeners.ContainsKey(eventName))
		{
			listeners[eventName].Remove(handler);
		}
	}

	internal void Clear()
	{
		listeners.Clear();
		purchases.Clear();
	}

	internal void dispatch(string eventName, object data)
	{
		if (!listeners.ContainsKey(eventName))
		{
			return;
		}
		CEvent e = new CEvent { data = data };
		foreach (Action<CEvent> handler in listeners[eventName].ToArray())
		{
			handler(e);
		}
	}
}

public static class AndroidBillingManager
{
	public static bool isInited { get; private set; }

	private static AndroidInAppPurchaseManager Store { get { return AndroidInAppPurchaseManager.instance; } }

	public static void init()
	{
		isInited = true;
		Store.products.Clear();
		Store.products.Add(new GoogleProductTemplate { SKU = "fullgame", title = "Full game" });
		Store.dispatch("on_retrieve_products_finished", new BillingResult { isSuccess = true });
	}

	public static bool IsProductPurchased(string sku)
	{
		return Store.purchases.Exists(p => p.SKU == sku);
	}

	public static void purchase(string sku)
	{
		Console.WriteLine("store: " + sku + " not purchased");
		Store.dispatch("on_product_purchased", new BillingResult { isSuccess = false });
	}

	/// <summary>For tests only: records a purchase, as a paid store would.</summary>
	internal static void AddPurchase(string sku)
	{
		Store.purchases.Add(new GooglePurchaseTemplate { SKU = sku });
	}

	/// <summary>For tests only: the store as a new install finds it.</summary>
	internal static void Reset()
	{
		isInited = false;
		Store.Clear();
	}
}
