// Stand-in for the Google Mobile Ads Unity plug-in (GoogleMobileAds.Api, v3 API): the
// interstitial ad that the game's GoogleMobileAdsManager loads and shows. There is no ad network
// here: a load answers OnAdFailedToLoad (no fill), so it is never loaded and Show does nothing.
using System;

namespace GoogleMobileAds.Api
{
	public class InterstitialAd
	{
		public InterstitialAd(string adUnitId)
		{
		}

		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdClosed;

		public void LoadAd(AdRequest request)
		{
			if (OnAdFailedToLoad != null)
			{
				OnAdFailedToLoad(this, new AdFailedToLoadEventArgs("No fill"));
			}
		}

		public bool IsLoaded()
		{
			return false;
		}

		public void Show()
		{
		}
	}
}
