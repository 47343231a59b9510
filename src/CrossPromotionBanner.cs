/*
 * Shows a one-shot cross-promotion banner for the ads manager, which receives show, can-show and
 * destroy delegates from ConfigureCrossPromotionBannerAds. Showing replaces any current banner
 * with a fresh prefab instance under the screen canvas and hands it the played and failed
 * callbacks; its Start then either plays the ad or fails at once. Either outcome runs the matching
 * callback and destroys the banner, which is also torn down when ads become unavailable. The
 * location and current banner are static, so at most one banner is tracked.
 */
using Core.Analytics;
using Core.Ads;
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Core.Events;
using Core.Utils;
using Kanga.Market;

public class CrossPromotionBanner : BaseBehaviour
{
    public const string PREFAB_NAME = "Prefabs/Widgets/CrossPromotionBanner";

    private CrossPromotion m_crossPromotion;

    static string s_bannerLocation;
    Action m_playedCallback;
    Action m_failCallback;

    static GameObject s_banner;

    protected override void Awake()
    {
        base.Awake();

        // Each instance subscribes here and unsubscribes in OnDestroy, so a destroyed banner
        // leaves no handler behind.
        AdEvents.AdsAvailability += HandleAdsAvailability;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        AdEvents.AdsAvailability -= HandleAdsAvailability;
    }

    public void Init(Action callback, Action failCallback)
    {
        m_playedCallback = callback;
        m_failCallback = failCallback;
    }

    protected override void Start()
    {
        base.Start();
        // Runs after Init, which ShowCrossPromotionBanner calls right after instantiating, so the
        // callbacks are in place before the ad can finish or fail.
        if (MonoSingleton<Kanga.CrossPromotionManager>.Instance.CanShowCrossPromotionAtLocation(s_bannerLocation))
        {
            m_crossPromotion = GetComponent<CrossPromotion>();
            m_crossPromotion.Initialize(s_bannerLocation, null);
            m_crossPromotion.PlayAd(PlayedCallback, FailCallback, false);
        }
        else
        {
            FailCallback();
        }
    }

    private void HandleAdsAvailability( bool available )
    {
        if (!available)
        {
            BannerDestroy();
        }
    }

    /// <summary>
    /// Both stored callbacks are invoked without a null check, so Init must receive non-null
    /// actions.
    /// </summary>
    private void PlayedCallback()
    {
        m_playedCallback();
        Destroy(gameObject);
    }

    private void FailCallback()
    {
        m_failCallback();
        Destroy(gameObject);
    }

    public void PressedButton()
    {
        m_crossPromotion.PressedAdd();

        string partnerName = m_crossPromotion.GetCurrentAdAnalyticName();

        List<Core.Analytics.Dispatcher.Param> analyticsParams = new List<Core.Analytics.Dispatcher.Param>();
        analyticsParams.Add(new Core.Analytics.Dispatcher.Param("name", partnerName));

        Core.Analytics.Dispatcher.SendEvent("ellavio_banner_clicked", analyticsParams.ToArray());
    }

    public static void ConfigureCrossPromotionBannerAds(string bannerLocation)
    {
        s_bannerLocation = bannerLocation;
        AdsManager.Instance.SetCrossPromotionBannerDelegates(ShowCrossPromotionBanner, CanShowCrossPromotionBanner, BannerDestroy);
    }

    public static void BannerDestroy()
    {
        // After the banner destroys itself s_banner still holds it, but Unity's overloaded
        // equality reports a destroyed object as null, so this skips it.
        if (s_banner != null)
        {
            GameObject.Destroy(s_banner);
            s_banner = null;
        }
    }

    
    public static bool CanShowCrossPromotionBanner()
    {
        bool gotInternet = Application.internetReachability != NetworkReachability.NotReachable;
        if (!gotInternet || ProductManager.Instance.HasPurchasedNoAds() || AdsManager.Instance.DoesUserHaveFreeAdTime())
        {
            return false;
        }
        Kanga.CrossPromotionLocation settings = MonoSingleton<Kanga.CrossPromotionManager>.Instance.GetLocationSettings(s_bannerLocation);

        // A refused show with existing settings still advances the ads-between counter, so each
        // refused query counts as one ad slot passed; the earlier offline and no-ads return leaves
        // the counter unchanged.
        bool canShow = settings != null && settings.CanShow() && settings.CanShow_AdsBetween();
        if (!canShow && settings != null)
        {
            settings.IncreaseAdsBetweenCounter();
        }

        return canShow;
    }

    public static void ShowCrossPromotionBanner(Action callback, Action failCallback)
    {
        BannerDestroy();

        GameObject prefab = Resources.Load(PREFAB_NAME) as GameObject;
        s_banner = GameObject.Instantiate(prefab, ScreenManager.Instance.GetCanvas().transform);

        s_banner.GetComponent<CrossPromotionBanner>().Init(callback, failCallback);
    }
}
