/*
 * Declares the client interfaces behind ad loading: IAdLoaderClient starts a load from an
 * AdRequest and reports either a failure or a loaded custom native template through its events,
 * and ICustomNativeTemplateClient reads that ad's template id, text and image assets by key, and
 * reports clicks and impressions.
 */
using System;
using System.Collections.Generic;

using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    public interface IAdLoaderClient
    {
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        event EventHandler<CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;

        void LoadAd(AdRequest request);
    }

    public interface ICustomNativeTemplateClient
    {
        string GetTemplateId();
        byte[] GetImageByteArray(string key);
        List<string> GetAvailableAssetNames();
        string GetText(string key);
        void PerformClick(string assetName);
        void RecordImpression();
    }
}
