// Stand-in for GoogleMobileAds.Api.RewardBasedVideoAd (Google Mobile Ads Unity plug-in, pre-v6 API): always loaded; Show plays a watched video: opening, rewarded, closed.
using System;

namespace GoogleMobileAds.Api
{
	public class RewardBasedVideoAd
	{
		public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

		public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad { add { } remove { } }
		public event EventHandler<Reward> OnAdRewarded;

		// Host/test-facing: how many videos were shown.
		public int TimesShown { get; private set; }

		public void LoadAd(AdRequest request, string adUnitId) { OnAdLoaded?.Invoke(this, EventArgs.Empty); }

		public bool IsLoaded() { return true; }

		public void Show()
		{
			TimesShown++;
			OnAdOpening?.Invoke(this, EventArgs.Empty);
			OnAdRewarded?.Invoke(this, new Reward());
			OnAdClosed?.Invoke(this, EventArgs.Empty);
		}
	}
}
