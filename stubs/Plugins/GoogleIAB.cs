// Stand-in for the Google Play billing plug-in: the calls the store makes. Billing is supported, nothing
// is owned and every purchase fails (unpaid), unless a test's own call marked a product owned.
// The answers come as GoogleIABManager events on a later frame.
using System.Collections.Generic;

public static class GoogleIAB
{
	private static readonly List<string> s_ownedForTest = new List<string>();

	public static void init(string p_publicKey)
	{
		GoogleIABManager.Post(GoogleIABManager.RaiseBillingSupported);
	}

	public static void queryInventory(string[] p_skus)
	{
		List<GooglePurchase> purchases = new List<GooglePurchase>();
		foreach (string sku in p_skus)
		{
			if (s_ownedForTest.Contains(sku))
				purchases.Add(new GooglePurchase(sku));
		}
		GoogleIABManager.Post(() => GoogleIABManager.RaiseQueryInventorySucceeded(purchases, new List<GoogleSkuInfo>()));
	}

	public static void purchaseProduct(string p_sku)
	{
		if (s_ownedForTest.Contains(p_sku))
			GoogleIABManager.Post(() => GoogleIABManager.RaisePurchaseSucceeded(new GooglePurchase(p_sku)));
		else
			GoogleIABManager.Post(() => GoogleIABManager.RaisePurchaseFailed(p_sku));
	}

	// For tests only: from now on purchaseProduct of this sku succeeds and queryInventory lists it.
	public static void MarkOwnedForTest(string p_sku)
	{
		s_ownedForTest.Add(p_sku);
	}

	// For tests only: drops every mark, so that nothing stays owned for the next test.
	public static void ClearOwnedForTest()
	{
		s_ownedForTest.Clear();
	}
}
