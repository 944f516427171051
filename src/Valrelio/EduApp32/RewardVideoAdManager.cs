/*
 * Wraps the Google Mobile Ads rewarded video singleton and turns its events into public flags that
 * other code polls. Awake subscribes the handlers and clears the flags. Load starts a request
 * unless one is already in flight, and the loaded or failed handler ends it. Show plays the ad
 * only when the SDK reports it as loaded. The rewarded and closed handlers set IsRewarded and
 * OnClosed independently, so a close without a reward leaves IsRewarded false.
 */
using System;
using UnityEngine;
using GoogleMobileAds.Api;

namespace Valrelio.EduApp32
{
    public class RewardVideoAdManager : MonoBehaviour
    {
        /// <summary>
        /// Set by Load and cleared by the loaded or failed handler, so overlapping requests are
        /// refused.
        /// </summary>
        public bool IsRequesting = false;
        public bool OnLoaded = false;
        public bool OnFailed = false;
        public bool OnClosed = false;
        /// <summary>
        /// Set only by the rewarded handler and cleared only by ResetFlag, so it stays true until
        /// the next Load.
        /// </summary>
        public bool IsRewarded = false;

        private void Awake()
        {
            // DontDestroyOnLoad acts on the root game object, so the manager and its event
            // subscriptions outlive scene changes.
            DontDestroyOnLoad(this);
            SetUpAdmobReward();
            ResetFlag();
        }  
 
        /// <summary>
        /// Asks the SDK directly instead of reading OnLoaded, so it follows the SDK's state rather
        /// than the last event received.
        /// </summary>
        public bool IsLoaded
        {
            get{
                bool isLoaded = false;
                isLoaded = RewardBasedVideoAd.Instance.IsLoaded ();
                return isLoaded;
            }
        }
 
        /// <summary>
        /// Also clears IsRequesting, so calling it during a request lets the next Load start a
        /// second one.
        /// </summary>
        public void ResetFlag()
        {
            this.IsRequesting = false;
            this.OnLoaded = false;
            this.OnFailed = false;
            this.OnClosed = false;
            this.IsRewarded = false;
        }

        public void Load()
        {
            if (IsRequesting) {
                MyDebug.Log ("すでにRequest中なのでスキップ");
                return;
            }
            // Clears earlier results first, so a stale OnLoaded, OnFailed or reward is not taken
            // as this request's outcome.
            ResetFlag ();
            IsRequesting = true;
            LoadAdmobReward ();
        }
 
        /// <summary>
        /// Does nothing, and sets no flag, when no ad is loaded.
        /// </summary>
        public void Show()
        {
            ShowAdmobReward ();
        }
    
 
        // ####################################
        // Admob Reward
        // ####################################
        private void SetUpAdmobReward()
        {
            // The subscriptions are made once per Awake, and each handler only logs and sets
            // flags.
            RewardBasedVideoAd rewardBasedVideo = RewardBasedVideoAd.Instance;
            
            // Called when an ad request has successfully loaded.
            rewardBasedVideo.OnAdLoaded += this.HandleAdmobRewardBasedVideoLoaded;
            // Called when an ad request failed to load.
            rewardBasedVideo.OnAdFailedToLoad += this.HandleAdmobRewardBasedVideoFailedToLoad;
            // Called when an ad is shown.
            rewardBasedVideo.OnAdOpening += this.HandleAdmobRewardBasedVideoOpened;
            // Called when the ad starts to play.
            rewardBasedVideo.OnAdStarted += this.HandleAdmobRewardBasedVideoStarted;
            // Called when the user should be rewarded for watching a video.
            rewardBasedVideo.OnAdRewarded += this.HandleAdmobRewardBasedVideoRewarded;
            // Called when the ad is closed.
            rewardBasedVideo.OnAdClosed += this.HandleAdmobRewardBasedVideoClosed;
            // Called when the ad click caused the user to leave the application.
            rewardBasedVideo.OnAdLeavingApplication += this.HandleAdmobRewardBasedVideoLeftApplication;
        }

        private void LoadAdmobReward()
        {
            string adUnitId = string.Empty;
            adUnitId = "YOUR_ADMOB_REWARDED_AD_UNIT_ID"; 

            RewardBasedVideoAd rewardBasedVideo = RewardBasedVideoAd.Instance;
            // The request registers one test device; its outcome arrives through OnAdLoaded or
            // OnAdFailedToLoad.
            AdRequest request = new AdRequest.Builder().AddTestDevice ("YOUR_TEST_DEVICE_ID").Build ();
            rewardBasedVideo.LoadAd(request, adUnitId);
        }

        private void ShowAdmobReward()
        {
            if(RewardBasedVideoAd.Instance.IsLoaded())
            {
                RewardBasedVideoAd.Instance.Show ();
            }
        }

        private void HandleAdmobRewardBasedVideoLoaded(object sender, EventArgs args)
        {
            IsRequesting = false;
            MyDebug.Log ("★HandleRewardBasedVideoLoaded event received");
            this.OnLoaded = true;
        }
        
        private void HandleAdmobRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            IsRequesting = false;
            MyDebug.Log("★HandleRewardBasedVideoFailedToLoad event received with message: " + args.Message);
            this.OnFailed = true;
        }
        
        private void HandleAdmobRewardBasedVideoOpened(object sender, EventArgs args)
        {
            MyDebug.Log("★HandleRewardBasedVideoOpened event received");
        }
        
        private void HandleAdmobRewardBasedVideoStarted(object sender, EventArgs args)
        {
            MyDebug.Log("★HandleRewardBasedVideoStarted event received");
        }
        
        public void HandleAdmobRewardBasedVideoClosed(object sender, EventArgs args)
        {
            MyDebug.Log("★HandleRewardBasedVideoClosed event received");
            this.OnClosed = true;
        }
        
        private void HandleAdmobRewardBasedVideoLeftApplication(object sender, EventArgs args)
        {
            MyDebug.Log("★HandleRewardBasedVideoLeftApplication event received");
        }
        
        /// <summary>
        /// The amount and type are only logged; any reward just sets IsRewarded.
        /// </summary>
        private void HandleAdmobRewardBasedVideoRewarded(object sender, Reward args)
        {
            string type = args.Type;
            double amount = args.Amount;
            MyDebug.Log("★HandleRewardBasedVideoRewarded event received for " + amount.ToString() + " " + type);

            IsRewarded = true;
        }

    }
}
