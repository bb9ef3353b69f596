// Stand-in for the Google Play billing plug-in: the manager whose static events carry the store's
// answers. Like the device's answers, they arrive on a later frame: queued, then raised from Update.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoogleIABManager : MonoBehaviour
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;

	private static GoogleIABManager s_instance;
	private static readonly Queue<Action> s_pending = new Queue<Action>();

	// Queues an answer for a later frame. A new manager object drops answers left by a destroyed one.
	internal static void Post(Action p_answer)
	{
		if (s_instance == null)
		{
			s_pending.Clear();
			s_instance = new GameObject("GoogleIABManager").AddComponent<GoogleIABManager>();
		}
		s_pending.Enqueue(p_answer);
	}

	internal static void RaiseBillingSupported()
	{
		if (billingSupportedEvent != null)
			billingSupportedEvent();
	}

	internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> p_purchases, List<GoogleSkuInfo> p_skus)
	{
		if (queryInventorySucceededEvent != null)
			queryInventorySucceededEvent(p_purchases, p_skus);
	}

	internal static void RaisePurchaseSucceeded(GooglePurchase p_purchase)
	{
		if (purchaseSucceededEvent != null)
			purchaseSucceededEvent(p_purchase);
	}

	internal static void RaisePurchaseFailed(string p_sku)
	{
		if (purchaseFailedEvent != null)
			purchaseFailedEvent(p_sku);
	}

	void Update()
	{
		while (s_pending.Count > 0)
			s_pending.Dequeue()();
	}
}
