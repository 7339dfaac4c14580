// Stand-in for the WinRT Windows.ApplicationModel.LimitedAccessFeatures: Windows unlocks a limited
// access feature only for a token it issued to the app's publisher. No token is issued here, so
// every unlock request is refused.
namespace Windows.ApplicationModel
{
    public enum LimitedAccessFeatureStatus
    {
        Unavailable,
        Available,
        AvailableWithoutToken,
        Unknown
    }

    public sealed class LimitedAccessFeatureRequestResult
    {
        internal LimitedAccessFeatureRequestResult(LimitedAccessFeatureStatus status)
        {
            Status = status;
        }

        public LimitedAccessFeatureStatus Status { get; }
    }

    public static class LimitedAccessFeatures
    {
        public static LimitedAccessFeatureRequestResult TryUnlockFeature(string featureId, string token, string attestation)
        {
            return new LimitedAccessFeatureRequestResult(LimitedAccessFeatureStatus.Unavailable);
        }
    }
}
