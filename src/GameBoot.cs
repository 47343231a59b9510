using Core.Ads;
using Core.Utils;

/// <summary>
/// The game's start: creates the managers, configures cross promotion, turns banner ads on and
/// tries the boot promotion.
/// </summary>
public class GameBoot : BaseBehaviour
{
    public const string INTERSTITIAL_LOCATION = "interstitial";
    public const string BOOT_LOCATION = "boot";
    public const string BANNER_LOCATION = "banner";

    protected override void Start()
    {
        base.Start();
        _ = MonoSingleton<Kanga.GameSettingsManager>.Instance;
        _ = MonoSingleton<Kanga.CrossPromotionManager>.Instance;
        _ = MonoSingleton<RateAppManager>.Instance;
        CrossPromotionInterstitialPopup.ConfigureCrossPromotionAds(INTERSTITIAL_LOCATION, BOOT_LOCATION);
        CrossPromotionBanner.ConfigureCrossPromotionBannerAds(BANNER_LOCATION);
        AdsManager.Instance.EnableBannerAds(true);
        AdsManager.Instance.LoadInterstitial();
        CrossPromotionInterstitialPopup.TryShowBootPromotionInterstitial();
    }
}
