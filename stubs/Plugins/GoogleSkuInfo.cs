// Stand-in for the Google Play billing plug-in: product details (the store reads none).
public class GoogleSkuInfo
{
}
