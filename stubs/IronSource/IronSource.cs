// Stand-in for the IronSource ad SDK (IronSource.Agent, IronSourceEvents and their data types).
// It serves no ad network. Online, a load succeeds a frame later, and a shown ad opens, plays for
// AD_SECONDS of engine time, rewards (rewarded video) and closes. Offline, loads and shows fail with
// error code 520. Events arrive through the IronSourceEvents component, as the SDK's do.
using System;
using System.Collections;
using UnityEngine;

public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedVideo";
    public const string INTERSTITIAL = "interstitial";
    public const string BANNER = "banner";
}

public class IronSourceBannerSize
{
    public static readonly IronSourceBannerSize BANNER = new IronSourceBannerSize("BANNER");

    private readonly string m_description;

    private IronSourceBannerSize(string description) { m_description = description; }

    public override string ToString() => m_description;
}

public enum IronSourceBannerPosition { TOP, BOTTOM }

public class IronSourceError
{
    private readonly int m_code;
    private readonly string m_description;

    public IronSourceError(int code, string description)
    {
        m_code = code;
        m_description = description;
    }

    public int getCode() => m_code;
    public string getDescription() => m_description;
    public override string ToString() => m_code + " " + m_description;
}

public class IronSourcePlacement
{
    private readonly string m_name;

    public IronSourcePlacement(string name) { m_name = name; }

    public string getPlacementName() => m_name;
}

public class IronSource
{
    public static readonly IronSource Agent = new IronSource();

    /// <summary>
    /// The app key is ignored here, so any key works in this stub; the SDK uses it to identify the
    /// app.
    /// </summary>
    public void init(string appKey, params string[] adUnits)
    {
        IronSourceEvents.s_interstitialReady = false;
        IronSourceEvents.s_rewardAfterClose = null;
        Debug.Log("IronSource init: " + string.Join(", ", adUnits));
    }

    public void onApplicationPause(bool paused) => Debug.Log("IronSource onApplicationPause(" + paused + ")");

    public bool isRewardedVideoAvailable() => IronSourceEvents.Online;
    /// <summary>
    /// This is always false in this stub, so no placement ever counts as capped, while the SDK
    /// returns true once a placement has reached its cap.
    /// </summary>
    public bool isRewardedVideoPlacementCapped(string placementName) => false;
    public void showRewardedVideo(string placementName) => IronSourceEvents.ShowRewardedVideo(placementName);

    public void loadInterstitial() => IronSourceEvents.LoadInterstitial();
    public bool isInterstitialReady() => IronSourceEvents.s_interstitialReady;
    public void showInterstitial(string placementName) => IronSourceEvents.ShowInterstitial(placementName);

    /// <summary>
    /// No banner is drawn here; the size and position only go to the log.
    /// </summary>
    public void loadBanner(IronSourceBannerSize size, IronSourceBannerPosition position) => IronSourceEvents.LoadBanner(size.ToString(), position);
    public void destroyBanner() => IronSourceEvents.DestroyBanner();

    /// <summary>
    /// For tests: the next rewarded video closes before its reward, which follows rewardDelay
    /// seconds after the close, or never when rewardDelay is negative (the player skipped it).
    /// </summary>
    public void closeNextRewardedVideoEarly(float rewardDelay) => IronSourceEvents.s_rewardAfterClose = rewardDelay;
}

public class IronSourceEvents : MonoBehaviour
{
    public const float AD_SECONDS = 3f;
    private const int NO_INTERNET = 520;

    internal static bool s_interstitialReady;
    internal static float? s_rewardAfterClose;
    private static IronSourceEvents s_host;
    private static bool s_bannerShown;

    /// <summary>
    /// The clicked, banner screen-presented, screen-dismissed and left-application events, and the
    /// rewarded availability change, are never raised in this stub, while the SDK raises them on
    /// user taps and when availability changes.
    /// </summary>
    public static event Action onInterstitialAdReadyEvent;
    public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent;
    public static event Action onInterstitialAdShowSucceededEvent;
    public static event Action<IronSourceError> onInterstitialAdShowFailedEvent;
    public static event Action onInterstitialAdClickedEvent;
    public static event Action onInterstitialAdOpenedEvent;
    public static event Action onInterstitialAdClosedEvent;
    public static event Action onBannerAdLoadedEvent;
    public static event Action<IronSourceError> onBannerAdLoadFailedEvent;
    public static event Action onBannerAdClickedEvent;
    public static event Action onBannerAdScreenPresentedEvent;
    public static event Action onBannerAdScreenDismissedEvent;
    public static event Action onBannerAdLeftApplicationEvent;
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static event Action onRewardedVideoAdStartedEvent;
    public static event Action onRewardedVideoAdEndedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;

    internal static bool Online => Application.internetReachability != NetworkReachability.NotReachable;

    private static IronSourceError NoInternet => new IronSourceError(NO_INTERNET, "No internet connection");

    private void Awake()
    {
        s_host = this;
    }

    private static void Later(float seconds, Action action)
    {
        if (s_host != null)
        {
            s_host.StartCoroutine(Run(seconds, action));
        }
    }

    private static IEnumerator Run(float seconds, Action action)
    {
        yield return seconds > 0 ? new WaitForSeconds(seconds) : null;
        action();
    }

    internal static void LoadInterstitial() => Later(0, () =>
    {
        s_interstitialReady = Online;
        if (Online)
        {
            onInterstitialAdReadyEvent?.Invoke();
        }
        else
        {
            onInterstitialAdLoadFailedEvent?.Invoke(NoInternet);
        }
    });

    internal static void ShowInterstitial(string placementName) => Later(0, () =>
    {
        if (!Online || !s_interstitialReady)
        {
            onInterstitialAdShowFailedEvent?.Invoke(NoInternet);
            return;
        }
        s_interstitialReady = false;
        Debug.Log("IronSource interstitial playing: " + placementName);
        onInterstitialAdOpenedEvent?.Invoke();
        onInterstitialAdShowSucceededEvent?.Invoke();
        Later(AD_SECONDS, () => onInterstitialAdClosedEvent?.Invoke());
    });

    internal static void ShowRewardedVideo(string placementName) => Later(0, () =>
    {
        if (!Online)
        {
            onRewardedVideoAdShowFailedEvent?.Invoke(NoInternet);
            return;
        }
        Debug.Log("IronSource rewarded video playing: " + placementName);
        onRewardedVideoAdOpenedEvent?.Invoke();
        onRewardedVideoAdStartedEvent?.Invoke();
        float? rewardAfterClose = s_rewardAfterClose;
        s_rewardAfterClose = null;
        Later(AD_SECONDS, () =>
        {
            onRewardedVideoAdEndedEvent?.Invoke();
            if (rewardAfterClose == null)
            {
                onRewardedVideoAdRewardedEvent?.Invoke(new IronSourcePlacement(placementName));
            }
            onRewardedVideoAdClosedEvent?.Invoke();
            if (rewardAfterClose >= 0)
            {
                Later(rewardAfterClose.Value, () => onRewardedVideoAdRewardedEvent?.Invoke(new IronSourcePlacement(placementName)));
            }
        });
    });

    internal static void LoadBanner(string size, IronSourceBannerPosition position) => Later(0, () =>
    {
        if (!Online)
        {
            onBannerAdLoadFailedEvent?.Invoke(NoInternet);
            return;
        }
        s_bannerShown = true;
        Debug.Log("IronSource banner shown at " + position + ", size " + size);
        onBannerAdLoadedEvent?.Invoke();
    });

    internal static void DestroyBanner()
    {
        if (s_bannerShown)
        {
            s_bannerShown = false;
            Debug.Log("IronSource banner removed");
        }
    }
}
