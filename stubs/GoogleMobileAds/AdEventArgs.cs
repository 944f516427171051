// Stand-in for the Google Mobile Ads Unity plug-in (GoogleMobileAds.Api): the event arguments of
// its ad events (a failed load's message, a rewarded video's reward) and the custom native
// ad event that src's GoogleMobileAds/Common/AdLoader.cs names.
using System;

namespace GoogleMobileAds.Api
{
	public class AdFailedToLoadEventArgs : EventArgs
	{
		public AdFailedToLoadEventArgs(string message)
		{
			Message = message;
		}

		public string Message { get; private set; }
	}

	public class Reward : EventArgs
	{
		public Reward(string type, double amount)
		{
			Type = type;
			Amount = amount;
		}

		public string Type { get; private set; }

		public double Amount { get; private set; }
	}

	public class CustomNativeEventArgs : EventArgs
	{
	}
}
