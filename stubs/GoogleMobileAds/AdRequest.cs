// Stand-in for GoogleMobileAds.Api.AdRequest (Google Mobile Ads Unity plug-in): an empty ad request and its builder.
namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}
}
