using System;
using UnityEngine;
using GoogleMobileAds.Api;

namespace Valrelio.EduApp32
{
	/// <summary>
	/// The interstitial shown behind the Game scene's loading screen. Created once by the title
	/// (Resources "GoogleMobileAdsManager") and kept across scenes; the Game scene's UIScript
	/// finds it by name. Every outcome is reported to "GameUI" (UIScript.AdmobInterstitial*),
	/// which closes its loading screen on a failure or when the ad is closed.
	/// </summary>
	public class GoogleMobileAdsManager : MonoBehaviour
	{
		const string interstitialAdUnitId = "YOUR_ADMOB_INTERSTITIAL_AD_UNIT_ID";

		InterstitialAd interstitial;

		void Awake()
		{
			DontDestroyOnLoad(gameObject);
			RequestInterstitial();
		}

		/// <summary>
		/// Shows the interstitial loaded in advance; without one, the failure is reported at once
		/// and a new one is requested for next time.
		/// </summary>
		public void ShowInterstitial()
		{
			if (interstitial != null && interstitial.IsLoaded())
			{
				interstitial.Show();
			}
			else
			{
				SendToGameUI("AdmobInterstitialFailed");
				RequestInterstitial();
			}
		}

		void RequestInterstitial()
		{
			interstitial = new InterstitialAd(interstitialAdUnitId);
			interstitial.OnAdFailedToLoad += HandleInterstitialFailedToLoad;
			interstitial.OnAdOpening += HandleInterstitialOpening;
			interstitial.OnAdClosed += HandleInterstitialClosed;
			interstitial.LoadAd(new AdRequest.Builder().Build());
		}

		void HandleInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs args)
		{
			MyDebug.Log("GoogleMobileAdsManager|interstitial failed to load: " + args.Message);
		}

		void HandleInterstitialOpening(object sender, EventArgs args)
		{
			SendToGameUI("AdmobInterstitialOpened");
		}

		void HandleInterstitialClosed(object sender, EventArgs args)
		{
			SendToGameUI("AdmobInterstitialClosed");
			RequestInterstitial();
		}

		void SendToGameUI(string message)
		{
			GameObject gameUI = GameObject.Find("GameUI");
			if (gameUI != null)
			{
				gameUI.SendMessage(message, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
