/*
 * Static ad events that listeners subscribe to and that are raised through the matching Send
 * methods. The two availability events carry a bool, and the others carry nothing.
 */
using System;

namespace Core.Events
{
    /// <summary>
    /// Ad events: each Send raises its event.
    /// </summary>
    public static class AdEvents
    {
        public static event Action<bool> AdsAvailability;
        public static event Action CrossPromotionAdShown;
        public static event Action<bool> InterstitialAdAvailability;
        public static event Action InterstitialAdShown;
        public static event Action AdShown;
        public static event Action RewardAdShown;

        /// <summary>
        /// The null-conditional call makes a Send with no subscribers do nothing. Subscribers run
        /// synchronously on the caller's thread, in the order they subscribed.
        /// </summary>
        public static void SendAdsAvailableEvent(bool available) => AdsAvailability?.Invoke(available);
        public static void SendCrossPromotionAdShownEvent() => CrossPromotionAdShown?.Invoke();
        public static void SendInterstitialAdAvailabilityEvent(bool available) => InterstitialAdAvailability?.Invoke(available);
        public static void SendInterstitialAdShownEvent() => InterstitialAdShown?.Invoke();
        public static void SendAdShownEvent() => AdShown?.Invoke();
        public static void SendRewardAdShownEvent() => RewardAdShown?.Invoke();
    }
}
