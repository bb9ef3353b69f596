// Stand-in for the Google Play billing plug-in: a purchase as the store reads it.
public class GooglePurchase
{
	public string productId { get; private set; }

	public GooglePurchase(string p_productId)
	{
		productId = p_productId;
	}
}
