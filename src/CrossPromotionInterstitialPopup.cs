/*
 * Presents a full-screen cross-promotion popup as an interstitial for the ads manager, plus an
 * optional one-time boot interstitial. ConfigureCrossPromotionAds stores the interstitial and boot
 * locations and registers show, can-show, other-shown and cooldown delegates. The static
 * s_currentLocation links the calls: CanShowCrossPromotionInterstitial or the boot path sets it,
 * and ShowCrossPromotionInterstitial opens the popup at that location and saves the show time the
 * cooldown check reads. While open, the popup mutes music and sound effects and turns banner ads
 * off; Close switches audio back on and restores the banner state.
 */
using System;
using UnityEngine;
using Kanga;
using Core.Analytics;
using Core.Utils;
using Core.Ads;
using Kanga.Market;
using Core.Audio;
using Core.Debugging;

public class CrossPromotionInterstitialPopup : PopupBase
{
    private CrossPromotion m_crossPromotion;
    private string m_analyticsLocation = string.Empty;
    private Action m_closedInterstitialCallback;

    public const string PREFAB_NAME = "Prefabs/PopUps/CrossPromoInterstitial";

    /// <summary>
    /// Set once the boot check gets past the internet and no-ads tests, so the boot interstitial is
    /// tried at most once per run from then on.
    /// </summary>
    static bool s_bootCrossPromoInterstititalRequested = false;

    static string s_interstitialLocation;
    static string s_bootLocation;
    static string s_currentLocation;

    bool m_settingsNotFoundError = false;

    bool m_prevStateOfBannerAds = false;
    protected override void Start()
    {
        base.Start();

        // Recorded before the early-close branch so Close restores the real banner state on that
        // path too.
        m_prevStateOfBannerAds = MonoSingleton<AdsManager>.Instance.AreBannerAdsEnabled();
        // Both the flag and m_crossPromotion come from Init, which must have run before Start.
        if (m_settingsNotFoundError || !m_crossPromotion.HasVideosToShow())
        {
            Close();
        }
        else
        {
            MonoSingleton<AdsManager>.Instance.EnableBannerAds(false);
            // A failed play closes the popup straight away through the same Close path the buttons
            // use.
            m_crossPromotion.PlayAd(null, Close);

            SendEllavioInterstialEvent("ellavio_intersitial_displayed");
        }
    }

    public CrossPromotionInterstitialPopup Init(Action closedCallback, string location, string analitycsLocation)
    {
        m_closedInterstitialCallback = closedCallback;
        m_analyticsLocation = analitycsLocation;
        m_crossPromotion = GetComponent<CrossPromotion>();

        // When the location is refused, the flag makes Start close the popup instead of playing.
        if (MonoSingleton<Kanga.CrossPromotionManager>.Instance.CanShowCrossPromotionAtLocation(location))
        {
            m_crossPromotion.Initialize(location, null);
        }
        else
        {
            Debugger.Error("Video settings for location " + location + " doesn't exist, please add them on GameAdmin");
            m_settingsNotFoundError = true;
        }

        // Close switches both back on.
        MonoSingleton<AudioManager>.Instance.SetMusicEnable(false, false);
        MonoSingleton<AudioManager>.Instance.SetSFXEnable(false, false);

        return this;
    }

    public void PressedAdd()
    {
        GetComponent<CrossPromotion>().PressedAdd();
        Close();
        SendEllavioInterstialEvent("ellavio_intersitial_clicked");
    }

    private void SendEllavioInterstialEvent(string eventName)
    {
        string partnerName = m_crossPromotion.GetCurrentAdAnalyticName();

        var analyticsParams = new System.Collections.Generic.List<Core.Analytics.Dispatcher.Param>();
        analyticsParams.Add(new Core.Analytics.Dispatcher.Param("name", partnerName));
        analyticsParams.Add(new Core.Analytics.Dispatcher.Param("location", m_analyticsLocation));
        Core.Analytics.Dispatcher.SendEvent(eventName, analyticsParams.ToArray());
    }

    protected override void Close()
    {
        // The callback runs first, before banners and audio are restored and the popup closes.
        if (m_closedInterstitialCallback != null)
        {
            m_closedInterstitialCallback();
        }
        
        MonoSingleton<AdsManager>.Instance.EnableBannerAds(m_prevStateOfBannerAds);
        MonoSingleton<AudioManager>.Instance.SetMusicEnable(true, false);
        MonoSingleton<AudioManager>.Instance.SetSFXEnable(true, false);

        base.Close();
    }

    public void PressedX()
    {
        Close();

        SendEllavioInterstialEvent("ellavio_intersitial_closed");
    }

    public static void ConfigureCrossPromotionAds(string interstititalLocation, string bootLocation)
    {
        s_bootLocation = bootLocation;
        s_interstitialLocation = interstititalLocation;
        AdsManager.Instance.SetCrossPromotionInterstialDelegates(ShowCrossPromotionInterstitial, CanShowCrossPromotionInterstitial, OtherInsterstitialShown, IsCrossPromotionCoolingDown);
    }

    public static void TryShowBootPromotionInterstitial()
    {
        KangaObjects.GameSettings gameSettings = MonoSingleton<Kanga.GameSettingsManager>.Instance.GetGameSettings();

        bool gotInternet = Application.internetReachability != NetworkReachability.NotReachable;
        bool hasPurchasedNoAds = ProductManager.Instance.HasPurchasedNoAds() || AdsManager.Instance.DoesUserHaveFreeAdTime();
        bool noAdsGivesBootAds = gameSettings.crossPromotionSettings.noAdsGivesBootAds;

        // An offline call leaves the flag clear, so a later call in the same run can still try.
        if (!s_bootCrossPromoInterstititalRequested && gotInternet)
        {
            // Players with no-ads or free ad time get the boot ad only when noAdsGivesBootAds
            // allows it.
            if (!hasPurchasedNoAds || noAdsGivesBootAds)
            {
                Kanga.CrossPromotionLocation settings = MonoSingleton<Kanga.CrossPromotionManager>.Instance.GetLocationSettings(s_bootLocation);

                bool canShowBootsBetween = settings != null && settings.CanShow_BootsBetween();
                s_bootCrossPromoInterstititalRequested = true;
                if (canShowBootsBetween)
                {
                    s_currentLocation = s_bootLocation;
                    ShowCrossPromotionInterstitial(null, "boot");
                }
            }
        }
    }

    public static void OtherInsterstitialShown()
    {
        Kanga.CrossPromotionLocation settings = MonoSingleton<Kanga.CrossPromotionManager>.Instance.GetLocationSettings(s_interstitialLocation);
        if (settings != null)
        {
            // Another interstitial being shown counts toward the ads-between counter at the
            // interstitial location.
            settings.IncreaseAdsBetweenCounter();
        }
    }

    public static bool IsCrossPromotionCoolingDown()
    {
        Kanga.CrossPromotionLocation settings = MonoSingleton<Kanga.CrossPromotionManager>.Instance.GetLocationSettings(s_interstitialLocation);

        long millisBetweenInterstitials = settings != null ? settings.GetIntParam("coolDown") : 0;
        long lastShownTimestamp = Core.Utils.SaveDataManager.GetLong("interstitial_shown_timestamp", 0);

        // The coolDown parameter is in milliseconds and is compared here in seconds against the
        // gap since the saved time. Example: coolDown 60000 gives 60 s; shown at 1000 and now 1030
        // leaves 30 < 60, so it is cooling down. Missing settings give 0 s, and a never-saved
        // timestamp of 0 gives a large gap, so both read as not cooling down.
        long timeReqInSecs = millisBetweenInterstitials / 1000;
        long timeFromLastInSecs = Core.Utils.Date.GetEpochTime() - lastShownTimestamp;

        return timeFromLastInSecs < timeReqInSecs;
    }

    public static bool CanShowCrossPromotionInterstitial()
    {
        bool gotInternet = Application.internetReachability != NetworkReachability.NotReachable;
        if (!gotInternet || !AdsManager.Instance.GetAdsEnabled() || ProductManager.Instance.HasPurchasedNoAds() || AdsManager.Instance.DoesUserHaveFreeAdTime())
        {
            return false;
        }
        Kanga.CrossPromotionLocation settings = MonoSingleton<Kanga.CrossPromotionManager>.Instance.GetLocationSettings(s_interstitialLocation);

        bool canShow = settings != null && settings.CanShow() && settings.CanShow_AdsBetween();

        if (canShow)
        {
            // The stored location is what ShowCrossPromotionInterstitial opens next, so this check
            // has to come before that call.
            s_currentLocation = s_interstitialLocation;
        }

        return canShow;
    }

    public static void ShowCrossPromotionInterstitial(Action onFinish, string analitycsLocation)
    {
        CrossPromotionInterstitialPopup.ShowPopup<CrossPromotionInterstitialPopup>(PREFAB_NAME).Init(onFinish, s_currentLocation, analitycsLocation);

        // The time is saved as the popup opens, whether or not the ad then plays, and is what
        // IsCrossPromotionCoolingDown measures from.
        Core.Utils.SaveDataManager.SetLong("interstitial_shown_timestamp", Core.Utils.Date.GetEpochTime());
    }
}
