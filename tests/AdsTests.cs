/*
 * Tests AdsManager's rewarded videos, interstitials and banner by moving simulated time with Wait
 * and network reachability with Online. It checks the callbacks collected in m_results, the audio
 * state and the log lines the ad side writes. Each test gets the manager through Ads, which lets
 * its first frames run before any request. GameTest starts every test as a fresh launch, so no ad
 * state carries over between tests.
 */
using System.Collections.Generic;
using Core.Ads;
using Core.Audio;
using Kanga.Market;
using UnityEngine;
using Xunit;
using static Core.Ads.AdsManager.VideoResult;

public class AdsTests : GameTest
{
    /// <summary>
    /// Every VideoResult the manager reports lands here, because m_results.Add is passed as the
    /// callback, so a test can assert both the order and the count of results, for example exactly
    /// one Finished.
    /// </summary>
    private readonly List<AdsManager.VideoResult> m_results = new List<AdsManager.VideoResult>();

    private static AdsManager Ads()
    {
        AdsManager ads = AdsManager.Instance;
        // Reaching Instance here and waiting 0.3 seconds lets the manager's startup frames run
        // before a test asks it for anything.
        Wait(0.3);
        return ads;
    }

    [Fact]
    public void RewardedVideoPlaysMutedAndFinishes()
    {
        Ads().ShowUserRequestedAd(m_results.Add, "SkipLevel");
        // One second into the video it is still playing, so audio is off and no result has been
        // reported yet.
        Wait(1);
        Assert.False(AudioManager.Instance.AudioEnabled);
        Assert.Empty(m_results);
        // Waiting the whole ad length after that runs the video to its end, which reports Finished
        // exactly once and turns audio back on.
        Wait(IronSourceEvents.AD_SECONDS);
        Assert.Equal(new[] { Finished }, m_results);
        Assert.True(AudioManager.Instance.AudioEnabled);
    }

    [Fact]
    public void RewardedVideoClosedEarlyIsSkippedUnlessTheRewardFollows()
    {
        AdsManager ads = Ads();
        // With -1 the next video closes early and no reward follows, so the result is still empty
        // at AD_SECONDS + 1.5 and is Skipped one second later.
        IronSource.Agent.closeNextRewardedVideoEarly(-1);
        ads.ShowUserRequestedAd(m_results.Add, "SkipLevel");
        Wait(IronSourceEvents.AD_SECONDS + 1.5);
        Assert.Empty(m_results);
        Wait(1);
        Assert.Equal(new[] { Skipped }, m_results);

        m_results.Clear();
        // With 1 the video closes early but the reward follows, so the same request ends as
        // Finished instead of Skipped.
        IronSource.Agent.closeNextRewardedVideoEarly(1);
        ads.ShowUserRequestedAd(m_results.Add, "SkipLevel");
        Wait(IronSourceEvents.AD_SECONDS + 5);
        Assert.Equal(new[] { Finished }, m_results);
    }

    [Fact]
    public void RewardedVideoFailsOffline()
    {
        AdsManager ads = Ads();
        Online(false);
        ads.ShowUserRequestedAd(m_results.Add, "SkipLevel");
        // Offline the request fails at once, with no wait, as FailedNoInternet.
        Assert.Equal(new[] { FailedNoInternet }, m_results);

        // Going offline after the request fails the show itself, and the sound comes back.
        Online(true);
        ads.ShowUserRequestedAd(m_results.Add, "SkipLevel");
        Online(false);
        Wait(0.2);
        Assert.Equal(new[] { FailedNoInternet, FailedNoInternet }, m_results);
        Assert.True(AudioManager.Instance.AudioEnabled);
    }

    [Fact]
    public void InterstitialShowsWhenReadyElseFinishesAtOnce()
    {
        AdsManager ads = Ads();
        int finished = 0;
        // Right after startup no interstitial is ready, so the callback runs immediately, and 0.2
        // seconds later one is ready.
        ads.ShowInterstitial(() => finished++, "level_end");
        Assert.Equal(1, finished);
        Wait(0.2);
        Assert.True(ads.IsInterstitialReady());

        ads.ShowInterstitial(() => finished++, "level_end");
        Wait(1);
        Assert.Equal(1, finished);
        Assert.False(AudioManager.Instance.AudioEnabled);
        Wait(IronSourceEvents.AD_SECONDS);
        Assert.Equal(2, finished);
        Assert.True(AudioManager.Instance.AudioEnabled);
        Assert.True(Logged("Analytics ad_interstitial_closed location=level_end"));

        // Going offline while a loaded interstitial is showing ends it, and the callback still
        // runs and audio comes back.
        ads.LoadInterstitial();
        Wait(0.2);
        ads.ShowInterstitial(() => finished++, "level_end");
        Online(false);
        Wait(0.2);
        Assert.Equal(3, finished);
        Assert.True(AudioManager.Instance.AudioEnabled);
        Online(true);

        // After the no-ads purchase the callback runs at once, so over the whole test the SDK
        // plays exactly one interstitial.
        ads.OnPurchasedNoAds();
        Wait(0.2);
        ads.ShowInterstitial(() => finished++, "level_end");
        Assert.Equal(4, finished);
        Assert.Equal(1, Count("IronSource interstitial playing"));
    }

    [Fact]
    public void BannerLoadsAndGoesWithTheNoAdsPurchase()
    {
        AdsManager ads = Ads();
        ads.EnableBannerAds(true);
        Wait(0.2);
        Assert.True(Logged("IronSource banner shown"));
        ProductManager.Instance.MarkNoAdsOwned();
        ads.OnPurchasedNoAds();
        Assert.True(Logged("IronSource banner removed"));
        Assert.False(ads.GetAdsEnabled());
    }

    [Fact]
    public void BannerArrivingAfterBannersWereTurnedOffIsRemoved()
    {
        AdsManager ads = Ads();
        ads.EnableBannerAds(true);
        ads.EnableBannerAds(false);
        // Clearing the log after both calls leaves only what the pending load does: the banner
        // shows, its loaded event arrives, and because banners are now off it is removed.
        m_log.Clear();
        Wait(0.2);
        Assert.Equal(new[] { "IronSource banner shown at TOP, size BANNER", "BannerAdLoadedEvent", "IronSource banner removed" }, m_log);
    }

    [Fact]
    public void FailedBannerLoadsRetryAfterDoublingWaits()
    {
        AdsManager ads = Ads();
        Online(false);
        ads.EnableBannerAds(true);
        // Waits of 5, 10 and 20 seconds plus one spare second cover the first load and three
        // retries, four failures in all, and the next wait is logged as 40.
        Wait(5 + 10 + 20 + 1);
        Assert.Equal(4, Count("BannerAdLoadFailedEvent"));
        Assert.Equal(1, Count("m_adReloadTime: 40"));
        Online(true);
        Wait(40);
        Assert.True(Logged("IronSource banner shown"));
    }

    [Fact]
    public void FreeAdTimeRemovesTheBannerUntilItRunsOut()
    {
        AdsManager ads = Ads();
        ads.EnableBannerAds(true);
        Wait(0.2);
        ads.GiveFreeNoAdsTime(60000);
        Assert.True(Logged("IronSource banner removed"));
        Assert.True(ads.DoesUserHaveFreeAdTime());
        int shown = Count("IronSource banner shown");

        // An end time one millisecond in the past expires the free time: none is reported, the
        // remaining time reads 0, and the banner shows again within 0.2 seconds.
        ads.SetFreeNoAdsTime(Core.Utils.Date.GetEpochTimeMills() - 1);
        Assert.False(ads.DoesUserHaveFreeAdTime());
        Assert.Equal(0, ads.GetFreeNoAdsTime());
        Wait(0.2);
        Assert.Equal(shown + 1, Count("IronSource banner shown"));
    }

    [Fact]
    public void ScreenLockRestoresOrientationAndPauseReachesTheSdk()
    {
        AdsManager ads = Ads();
        // LockScreen returns to LandscapeLeft, the orientation held at UnlockScreen, even though
        // the screen was turned to LandscapeRight in between.
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        ads.UnlockScreen();
        Assert.True(Screen.autorotateToLandscapeRight);
        Screen.orientation = ScreenOrientation.LandscapeRight;
        ads.LockScreen();
        Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
        Assert.False(Screen.autorotateToLandscapeLeft);

        Engine.Pause(true);
        Assert.True(Logged("IronSource onApplicationPause(True)"));
    }
}
