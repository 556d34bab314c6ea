// Stand-in for GoogleMobileAds.Api.InterstitialAd (Google Mobile Ads Unity plug-in, pre-v6 API): always loaded; Show fires opening then closed.
using System;

namespace GoogleMobileAds.Api
{
	public class InterstitialAd
	{
		public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad { add { } remove { } }

		public InterstitialAd(string adUnitId) { }

		public void LoadAd(AdRequest request) { OnAdLoaded?.Invoke(this, EventArgs.Empty); }

		public bool IsLoaded() { return true; }

		public void Show()
		{
			OnAdOpening?.Invoke(this, EventArgs.Empty);
			OnAdClosed?.Invoke(this, EventArgs.Empty);
		}

		public void Destroy() { }
	}
}
