// Stand-in for GoogleMobileAds.Api.MobileAds (Google Mobile Ads Unity plug-in, pre-v6 API): initialisation does nothing.
namespace GoogleMobileAds.Api
{
	public class MobileAds
	{
		public static void Initialize(string appId) { }
	}
}
