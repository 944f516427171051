/*
 * Declares enums for a native ad type and a user's gender.
 */
using GoogleMobileAds.Common;

namespace GoogleMobileAds.Api
{
    public enum NativeAdType
    {
        CustomTemplate,
    };

    public enum Gender
    {
        Unknown,
        Male,
        Female
    };
}
