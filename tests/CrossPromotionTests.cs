/*
 * Tests the partner promotions: the ambient clip in the settings panel, the partner banner in the
 * banner slot, the partner popup that AdsManager shows in place of a regular interstitial, and the
 * boot promotion. Most tests set the promotion locations through ConfiguredAds, then drive
 * presses, reachability and time. They read the log for clips played, store pages opened and
 * analytics sent. Launch and Boot start new runs on the same saved data, which the boot promotion
 * tests need in order to count runs.
 */
using Core.Ads;
using Core.Events;
using Core.Utils;
using Kanga.Market;
using UnityEngine;
using Xunit;

public class CrossPromotionTests : GameTest
{
    /// <summary>
    /// Every partner popup, boot or regular, opens this prefab, so counting the line counts the
    /// popups shown.
    /// </summary>
    private const string POPUP = "ShowPopup Prefabs/PopUps/CrossPromoInterstitial";

    private static AdsManager ConfiguredAds()
    {
        // Sets the interstitial, boot and banner locations the promotions read, then lets 0.3
        // seconds of frames run before a test shows anything.
        CrossPromotionInterstitialPopup.ConfigureCrossPromotionAds("interstitial", "boot");
        CrossPromotionBanner.ConfigureCrossPromotionBannerAds("banner");
        Wait(0.3);
        return AdsManager.Instance;
    }

    [Fact]
    public void AmbientClipLoopsInTheSettingsPanelAndOpensThePartner()
    {
        SettingsWidget panel = Widget<SettingsWidget>("Widgets/SettingsWidget");
        panel.gameObject.SetActive(true);
        Wait(0.1);
        Assert.True(Logged("CrossPromotion settings playing PartnerRacer"));
        // After five seconds the clip has moved from the first partner to the next, and pressing
        // it opens that partner's store page and logs the click with its name and location.
        Wait(5);
        Assert.True(Logged("CrossPromotion settings playing PartnerPuzzle"));
        Find<CrossPromotionAmbient>().PressedButton();
        Assert.True(Logged("OpenURL https://example.com/store/partner-puzzle"));
        Assert.True(Logged("Analytics ambient_video_clicked name=PartnerPuzzle location=settings"));
    }

    [Fact]
    public void AmbientClipHidesOfflineAndPlaysOnTheNextOpening()
    {
        SettingsWidget panel = Widget<SettingsWidget>("Widgets/SettingsWidget");
        Online(false);
        panel.gameObject.SetActive(true);
        // Offline nothing plays even after six seconds. Turning the clip's object off and on again
        // once reconnected replays it without a failure, and closing and reopening the panel plays
        // it once more.
        Wait(6);
        Assert.False(Logged("CrossPromotion settings playing"));
        Online(true);
        GameObject ambient = Find<CrossPromotionAmbient>().gameObject;
        ambient.SetActive(false);
        ambient.SetActive(true);
        Wait(0.1);
        Assert.True(Logged("CrossPromotion settings playing"));
        Assert.False(Logged("CrossPromotion clip failed"));
        m_log.Clear();
        panel.OnClosePressed();
        Online(true);
        panel.gameObject.SetActive(true);
        Wait(0.1);
        Assert.True(Logged("CrossPromotion settings playing"));
    }

    [Fact]
    public void PartnerBannerPlaysInTheBannerSlotThenIronSourceFollows()
    {
        AdsManager ads = ConfiguredAds();
        ads.EnableBannerAds(true);
        Wait(0.1);
        Assert.True(Logged("CrossPromotion banner playing PartnerPuzzle"));
        // The banner slot shows the partner banner first, and after five seconds that banner is
        // destroyed and the regular SDK banner takes its place.
        Find<CrossPromotionBanner>().PressedButton();
        Assert.True(Logged("OpenURL https://example.com/store/partner-puzzle"));
        Assert.True(Logged("Analytics ellavio_banner_clicked name=PartnerPuzzle"));
        Wait(5);
        Assert.Null(Find<CrossPromotionBanner>());
        Assert.True(Logged("IronSource banner shown"));
    }

    [Fact]
    public void PartnerBannerGoesWhenAdsBecomeUnavailable()
    {
        ConfiguredAds().EnableBannerAds(true);
        Wait(0.1);
        Assert.NotNull(Find<CrossPromotionBanner>());
        // Announcing that ads are unavailable removes the partner banner synchronously, with no
        // wait.
        AdEvents.SendAdsAvailableEvent(false);
        Assert.Null(Find<CrossPromotionBanner>());
    }

    [Fact]
    public void InterstitialIsThePartnerPopupWithSoundAndBannersOff()
    {
        AdsManager ads = ConfiguredAds();
        ads.EnableBannerAds(true);
        int closed = 0;
        // With promotions set, a regular interstitial request opens the partner popup instead,
        // muting music and disabling banners while it is open. Closing it with X runs the callback
        // once, destroys the popup and restores both.
        ads.ShowInterstitial(() => closed++, "level_end");
        Assert.True(ads.IsCrossPromotionInterstitialActive());
        Wait(0.1);
        Assert.True(Logged("CrossPromotion interstitial playing PartnerRacer"));
        Assert.True(Logged("Audio music off"));
        Assert.False(ads.AreBannerAdsEnabled());

        Find<CrossPromotionInterstitialPopup>().PressedX();
        Assert.Equal(1, closed);
        Assert.Null(Find<CrossPromotionInterstitialPopup>());
        Assert.False(ads.IsCrossPromotionInterstitialActive());
        Assert.True(ads.AreBannerAdsEnabled());
        Assert.True(Logged("Audio music on"));
        Assert.True(Logged("Analytics ellavio_intersitial_closed name=PartnerRacer location=level_end"));
    }

    [Fact]
    public void PartnerPopupClosesOnceOnAClickOrAFailedClip()
    {
        ConfiguredAds();
        Assert.True(CrossPromotionInterstitialPopup.CanShowCrossPromotionInterstitial());
        int closed = 0;
        CrossPromotionInterstitialPopup.ShowCrossPromotionInterstitial(() => closed++, "level_end");
        Wait(0.1);
        Find<CrossPromotionInterstitialPopup>().PressedAdd();
        Assert.Equal(1, closed);
        Assert.True(Logged("OpenURL https://example.com/store/partner-racer"));

        // Offline the popup's clip fails, and the popup closes itself within 0.3 seconds, runs the
        // callback once and turns sound effects back on, once for each popup closed.
        Online(false);
        CrossPromotionInterstitialPopup.ShowCrossPromotionInterstitial(() => closed++, "level_end");
        Wait(0.3);
        Assert.Equal(2, closed);
        Assert.Null(Find<CrossPromotionInterstitialPopup>());
        Assert.Equal(2, Count("Audio sfx on"));
    }

    [Fact]
    public void PartnerPopupWithoutLocationSettingsClosesAndLeavesBannersOn()
    {
        // With the location set to nowhere the popup closes itself without showing and banners
        // stay enabled.
        CrossPromotionInterstitialPopup.ConfigureCrossPromotionAds("nowhere", "boot");
        AdsManager.Instance.EnableBannerAds(true);
        Assert.False(CrossPromotionInterstitialPopup.IsCrossPromotionCoolingDown());
        int closed = 0;
        CrossPromotionInterstitialPopup.ShowCrossPromotionInterstitial(() => closed++, "level_end");
        Wait(0.1);
        Assert.Equal(1, closed);
        Assert.Null(Find<CrossPromotionInterstitialPopup>());
        Assert.True(AdsManager.Instance.AreBannerAdsEnabled());
    }

    [Fact]
    public void OtherInterstitialsCountTowardAdsBetweenAndTheCoolDownHoldsThePartner()
    {
        AdsManager ads = ConfiguredAds();
        ads.ShowInterstitial(null, "level_end");
        Find<CrossPromotionInterstitialPopup>().PressedX();
        // After the first partner popup, three regular interstitials in a row play through the
        // SDK, and the cool-down keeps the popup count at one.
        for (int shown = 1; shown <= 3; shown++)
        {
            ads.LoadInterstitial();
            Wait(0.2);
            ads.ShowInterstitial(null, "level_end");
            Wait(IronSourceEvents.AD_SECONDS + 0.2);
            Assert.Equal(shown, Count("IronSource interstitial playing"));
        }
        Assert.Equal(1, Count(POPUP));

        // Moving the saved show time 61 seconds back is enough to end the cool-down, so the next
        // request opens the popup again.
        SaveDataManager.SetLong("interstitial_shown_timestamp", Date.GetEpochTime() - 61);
        ads.ShowInterstitial(null, "level_end");
        Assert.Equal(2, Count(POPUP));
    }

    [Fact]
    public void BootPromotionShowsOncePerRunWhenBootsBetweenAllow()
    {
        Boot();
        Assert.True(Logged("CrossPromotion boot playing PartnerRunner"));
        Find<CrossPromotionInterstitialPopup>().PressedX();
        // A second try in the same run adds no popup.
        CrossPromotionInterstitialPopup.TryShowBootPromotionInterstitial();
        Assert.Equal(1, Count(POPUP));

        // The next run shows none and the run after shows it again, so the boot promotion appears
        // on alternate launches in this setup.
        Launch();
        Boot();
        Assert.Equal(0, Count(POPUP));
        Launch();
        Boot();
        Assert.Equal(1, Count(POPUP));
    }

    [Fact]
    public void BootPromotionWaitsForTheInternetAndSkipsAdFreePlayers()
    {
        // Booting offline skips the promotion, and a late try after a no-ads purchase adds none
        // either. The next launch still boots and shows it.
        Online(false);
        Boot();
        Online(true);
        ProductManager.Instance.MarkNoAdsOwned();
        CrossPromotionInterstitialPopup.TryShowBootPromotionInterstitial();
        Assert.Equal(0, Count(POPUP));

        Launch();
        Boot();
        Assert.Equal(1, Count(POPUP));
    }
}
