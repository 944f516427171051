// Stand-in for the Google Mobile Ads Unity plug-in (GoogleMobileAds.Api, v3 API): the rewarded
// video, a process-wide singleton. There is no ad network here: every load answers
// OnAdFailedToLoad (no fill), so nothing is ever shown or rewarded. Only a test's own call to
// TestFill makes the next load succeed; Show then opens, plays, rewards and closes that ad.
// EngineHost.Reset (a fresh start of the app) drops the singleton, its listeners and its state.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public class RewardBasedVideoAd
	{
		static RewardBasedVideoAd instance;

		static RewardBasedVideoAd()
		{
			EngineHost.ResetHooks += () => instance = null;
		}

		/// <summary>
		/// Set only by TestFill: the reward of the ad the next load will get.
		/// </summary>
		Reward testFill;
		Reward loadedAd;

		public static RewardBasedVideoAd Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new RewardBasedVideoAd();
				}
				return instance;
			}
		}

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdStarted;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<Reward> OnAdRewarded;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		/// <summary>
		/// Tests only: the next LoadAd gets an ad that rewards (type, amount) when shown.
		/// </summary>
		public static void TestFill(string rewardType, double amount)
		{
			Instance.testFill = new Reward(rewardType, amount);
		}

		public void LoadAd(AdRequest request, string adUnitId)
		{
			if (testFill != null)
			{
				loadedAd = testFill;
				testFill = null;
				if (OnAdLoaded != null)
				{
					OnAdLoaded(this, EventArgs.Empty);
				}
				return;
			}
			if (OnAdFailedToLoad != null)
			{
				OnAdFailedToLoad(this, new AdFailedToLoadEventArgs("No fill"));
			}
		}

		public bool IsLoaded()
		{
			return loadedAd != null;
		}

		/// <summary>
		/// Plays the loaded ad to its end: opening, started, rewarded, closed. Does nothing when
		/// no ad is loaded.
		/// </summary>
		public void Show()
		{
			Reward reward = loadedAd;
			if (reward == null)
			{
				return;
			}
			loadedAd = null;
			if (OnAdOpening != null)
			{
				OnAdOpening(this, EventArgs.Empty);
			}
			if (OnAdStarted != null)
			{
				OnAdStarted(this, EventArgs.Empty);
			}
			if (OnAdRewarded != null)
			{
				OnAdRewarded(this, reward);
			}
			if (OnAdClosed != null)
			{
				OnAdClosed(this, EventArgs.Empty);
			}
		}
	}
}
