// Stand-in for the Google Mobile Ads Unity plug-in (GoogleMobileAds.Api, v3 API): the ad request
// and its builder, as RewardVideoAdManager and GoogleMobileAdsManager build them. With no ad
// network here, a request carries nothing that anything reads.
namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public class Builder
		{
			public Builder AddTestDevice(string deviceId)
			{
				return this;
			}

			public AdRequest Build()
			{
				return new AdRequest();
			}
		}
	}
}
