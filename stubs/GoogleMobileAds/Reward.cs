// Stand-in for GoogleMobileAds.Api.Reward (Google Mobile Ads Unity plug-in): the event arguments of a watched rewarded video.
using System;

namespace GoogleMobileAds.Api
{
	public class Reward : EventArgs { }
}
