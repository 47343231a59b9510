/*
 * Shows rewarded videos, interstitials and banners through the IronSource agent, plus partner
 * cross-promotion ads supplied as delegates. Init sets the default delegates, starts the agent and
 * listens for fetched products. Whether ads are on comes from ProductManager's no-ads purchase.
 * Each show method stores its callback and location in fields and mutes audio through OnAdStarted;
 * the SDK event handlers subscribed in OnEnable restore audio through OnAdFinished, deliver the
 * result and clear the stored callback. Banner loads are limited to one request at a time by a
 * flag and retried with a doubling delay, and free ad-free time is an epoch-millisecond deadline
 * checked when asked.
 */
#define DEBUG
using System.Collections;
using Core.Analytics;
using Core.Audio;
using Core.Debugging;
using Core.Events;
using Core.Utils;
using Kanga.Market;
using UnityEngine;

namespace Core.Ads
{
	/// <summary>
	/// Keeps one pending callback per ad kind, so a second show request of the same kind before the
	/// first ends replaces the earlier callback.
	/// </summary>
	public class AdsManager : MonoSingleton<AdsManager>
	{
		/// <summary>
		/// Per-location gate: returning false makes ShowInterstitial skip every ad and run its
		/// callback at once. While unset (null), no location is blocked.
		/// </summary>
		public delegate bool CanShowIntersitialAtLocation(string location);

		/// <summary>
		/// Init defaults this to DefaultCrossPromotionCall, which returns false, so no partner
		/// interstitial is chosen until a real delegate is registered.
		/// </summary>
		public delegate bool CanShowCrossPromotionInterisital();

		/// <summary>
		/// Invoked right after an IronSource interstitial is asked to show.
		/// </summary>
		public delegate void CrossPromotionInterstitialOtherAdsShown();

		/// <summary>
		/// True blocks the partner interstitial even when the can-show delegate allows it; the Init
		/// default returns false.
		/// </summary>
		public delegate bool IsCrossPromoInterstitialCoolingDown();

		/// <summary>
		/// The given closeCallback must be invoked when the partner ad closes: it clears the active
		/// flag, sends the cross-promotion event and runs the caller's callback.
		/// </summary>
		public delegate void ShowCrossPromotionInterisital(System.Action closeCallback, string location);

		/// <summary>
		/// Checked on each banner load; true picks the partner banner over the IronSource one.
		/// </summary>
		public delegate bool CanShowCrossPromotionBanner();

		/// <summary>
		/// Both callbacks clear the in-flight flag and call LoadBanner again, so each end of a
		/// partner banner starts the next load.
		/// </summary>
		public delegate void ShowCrossPromotionBanner(System.Action finishCallback, System.Action failCallback);

		/// <summary>
		/// Called from DestroyBanner whenever it is set.
		/// </summary>
		public delegate void DestroyCrossPromotionBanner();

		public enum VideoResult
		{
			Failed,
			FailedNoInternet,
			/// <summary>
			/// Reported only when the ad closed without a reward and none arrived within
			/// REWARD_FAILED_WAIT seconds.
			/// </summary>
			Skipped,
			Finished
		}

		/// <summary>
		/// Seconds to wait after a reward ad closes before reporting Skipped, so a reward event
		/// arriving after the close can still count.
		/// </summary>
		private const float REWARD_FAILED_WAIT = 2f;

		/// <summary>
		/// Fixed delay before reloading an interstitial after a load failure, and the starting
		/// banner retry delay restored on each banner load.
		/// </summary>
		private const float AD_RELOAD_WAIT_TIME = 5f;

		/// <summary>
		/// An IronSource show-failure code equal to this maps to VideoResult.FailedNoInternet.
		/// </summary>
		private const int ERROR_CODE_NO_INTERNET = 520;

		private IronSourceBannerSize m_bannerSize = IronSourceBannerSize.BANNER;

		/// <summary>
		/// Holds the enum's default value until SetBannerPosition runs; a change applies to the
		/// next banner load only.
		/// </summary>
		private IronSourceBannerPosition m_bannerPosition;

		/// <summary>
		/// Saved by UnlockScreen and restored by LockScreen. Awake runs LockScreen before any
		/// UnlockScreen, so the field's default value is applied then.
		/// </summary>
		private ScreenOrientation m_lastOrientation;

		private System.Action<VideoResult> m_userRequestedVideoCallback;

		private System.Action m_interstitialCallback;

		private bool m_wasAudioEnabled;

		/// <summary>
		/// Pairs OnAdStarted with OnAdFinished. Without it, a second OnAdStarted while already
		/// muted would record audio as off, and audio would stay off after the ad.
		/// </summary>
		private bool m_adStarted;

		/// <summary>
		/// Keeps the last shown location, so later interstitial events report that location.
		/// </summary>
		private string m_currentInterstitialLocation;

		private bool m_adsEnabled;

		private bool m_bannerAdsEnabled;

		/// <summary>
		/// The SDK can send the reward and the close in either order; this flag and
		/// m_rewardAdClosed let whichever arrives second settle the result.
		/// </summary>
		private bool m_rewardAdRewarded;

		private bool m_rewardAdClosed;

		private bool m_crossPromotionInterstitialActive;

		private string m_currentAdRewardLocation;

		/// <summary>
		/// Epoch-millisecond deadline of the free ad-free period; zero or less means none.
		/// </summary>
		private long m_freeNoAdsEndTime;

		/// <summary>
		/// Set when a banner is requested and cleared on failure, partner finish, screen dismissal
		/// or destroy. While it is true, LoadBanner returns early, so only one request is in
		/// flight.
		/// </summary>
		private bool m_bannerLoadingOrShowing;

		private bool m_bannerLoaded;

		/// <summary>
		/// Banner retry delay: 5, then 10, 20, 40 seconds after repeated failures, back to 5 on a
		/// successful load.
		/// </summary>
		private float m_adReloadTime = AD_RELOAD_WAIT_TIME;

		/// <summary>
		/// Kept so a new failure stops the pending retry instead of stacking a second one.
		/// </summary>
		private Coroutine m_waitLoadBannerCoroutine;

		private CanShowIntersitialAtLocation m_canShowIntersitialAtLocation;

		private ShowCrossPromotionInterisital m_showCrossPromotionIntersitial;

		private CanShowCrossPromotionInterisital m_canShowCrossPromotionIntersitial;

		private CrossPromotionInterstitialOtherAdsShown m_crossPromotionIntersitialOtherAddShown;

		private IsCrossPromoInterstitialCoolingDown m_isCrossPromotionInterstittialCoolingDown;

		private ShowCrossPromotionBanner m_showCrossPromotionBanner;

		private CanShowCrossPromotionBanner m_canShowCrossPromotionBanner;

		private DestroyCrossPromotionBanner m_destroyCrossPromotionBanner;

		public void SetCanShowIntersitialAtLocationDelegate(CanShowIntersitialAtLocation canShowIntersitialAtLocationDelegate)
		{
			m_canShowIntersitialAtLocation = canShowIntersitialAtLocationDelegate;
		}

		/// <summary>
		/// ShowInterstitial invokes the can-show and cooling-down delegates without null checks, so
		/// both must be non-null; the show delegate is reached only after can-show returns true,
		/// and other-ads-shown is null-checked.
		/// </summary>
		public void SetCrossPromotionInterstialDelegates(ShowCrossPromotionInterisital showCrossPromotionDelegate, CanShowCrossPromotionInterisital canShowCrossPromotionInterstitial, CrossPromotionInterstitialOtherAdsShown otherAdShown, IsCrossPromoInterstitialCoolingDown isCrossPromotionInterstitialCoolingDown)
		{
			m_showCrossPromotionIntersitial = showCrossPromotionDelegate;
			m_canShowCrossPromotionIntersitial = canShowCrossPromotionInterstitial;
			m_crossPromotionIntersitialOtherAddShown = otherAdShown;
			m_isCrossPromotionInterstittialCoolingDown = isCrossPromotionInterstitialCoolingDown;
		}

		/// <summary>
		/// LoadBanner invokes the can-show delegate directly, so it must be non-null; show runs
		/// only when it returns true, and destroy is null-checked.
		/// </summary>
		public void SetCrossPromotionBannerDelegates(ShowCrossPromotionBanner showCrossPromoBanner, CanShowCrossPromotionBanner canShowCrossPromoBanner, DestroyCrossPromotionBanner destroyCrossPromoBanner)
		{
			m_showCrossPromotionBanner = showCrossPromoBanner;
			m_canShowCrossPromotionBanner = canShowCrossPromoBanner;
			m_destroyCrossPromotionBanner = destroyCrossPromoBanner;
		}

		/// <summary>
		/// The defaults let ShowInterstitial and LoadBanner call the delegates before a partner
		/// registers; the show delegates left null are never reached while the defaults return
		/// false. The IronSourceEvents component is added to this GameObject before the agent is
		/// initialized with all three ad units.
		/// </summary>
		protected override void Init()
		{
			m_canShowCrossPromotionIntersitial = DefaultCrossPromotionCall;
			m_isCrossPromotionInterstittialCoolingDown = DefaultCrossPromotionCall;
			m_canShowCrossPromotionBanner = DefaultCrossPromotionCall;
			base.gameObject.AddComponent<IronSourceEvents>();
			IronSource.Agent.init("YOUR_IRONSOURCE_APP_KEY", IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.INTERSTITIAL, IronSourceAdUnits.BANNER);
			MarketEvents.ProductsFetched += HandleProductsFetched;
		}

		/// <summary>
		/// Matches both no-argument bool delegate shapes, so one method serves as every default.
		/// </summary>
		private bool DefaultCrossPromotionCall()
		{
			return false;
		}

		/// <summary>
		/// Re-reads the purchase once products are known, then LoadBanner either requests a banner
		/// or destroys it according to the flags.
		/// </summary>
		private void HandleProductsFetched()
		{
			SetAdsEnabled(!MonoSingleton<ProductManager>.Instance.HasPurchasedNoAds());
			LoadBanner();
		}

		/// <summary>
		/// Sets the ads state from the purchase state known at start; no banner is requested here,
		/// only through HandleProductsFetched, EnableBannerAds and the other LoadBanner callers.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			SetAdsEnabled(!MonoSingleton<ProductManager>.Instance.HasPurchasedNoAds());
		}

		/// <summary>
		/// Does nothing when the value is unchanged, so repeated calls do not restart a banner.
		/// Enabling requests a banner, and disabling reaches the destroy branch of LoadBanner.
		/// </summary>
		public void EnableBannerAds(bool enabled)
		{
			Debugger.Log("EnableBannerAds() enabled: " + enabled);
			if (enabled != m_bannerAdsEnabled)
			{
				Debugger.Log("EnableBannerAds() set");
				m_bannerAdsEnabled = enabled;
				LoadBanner();
			}
		}

		public bool AreBannerAdsEnabled()
		{
			return m_bannerAdsEnabled;
		}

		/// <summary>
		/// Every handler added here is removed in OnDisable, so a disabled manager gets no SDK
		/// callbacks.
		/// </summary>
		protected override void OnEnable()
		{
			IronSourceEvents.onInterstitialAdReadyEvent += InterstitialReadyEvent;
			IronSourceEvents.onInterstitialAdLoadFailedEvent += InterstitialLoadFailedEvent;
			IronSourceEvents.onInterstitialAdShowSucceededEvent += InterstitialShowSuccessEvent;
			IronSourceEvents.onInterstitialAdShowFailedEvent += InterstitialShowFailEvent;
			IronSourceEvents.onInterstitialAdClickedEvent += InterstitialAdClickedEvent;
			IronSourceEvents.onInterstitialAdOpenedEvent += InterstitialAdOpenedEvent;
			IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;
			IronSourceEvents.onBannerAdLoadedEvent += BannerAdLoadedEvent;
			IronSourceEvents.onBannerAdLoadFailedEvent += BannerAdLoadFailedEvent;
			IronSourceEvents.onBannerAdClickedEvent += BannerAdClickedEvent;
			IronSourceEvents.onBannerAdScreenPresentedEvent += BannerAdScreenPresentedEvent;
			IronSourceEvents.onBannerAdScreenDismissedEvent += BannerAdScreenDismissedEvent;
			IronSourceEvents.onBannerAdLeftApplicationEvent += BannerAdLeftApplicationEvent;
			IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
			IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
			IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
			IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoStartEvent;
			IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoEndEvent;
			IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
			IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;
		}

		protected override void OnDisable()
		{
			IronSourceEvents.onInterstitialAdReadyEvent -= InterstitialReadyEvent;
			IronSourceEvents.onInterstitialAdLoadFailedEvent -= InterstitialLoadFailedEvent;
			IronSourceEvents.onInterstitialAdShowSucceededEvent -= InterstitialShowSuccessEvent;
			IronSourceEvents.onInterstitialAdShowFailedEvent -= InterstitialShowFailEvent;
			IronSourceEvents.onInterstitialAdClickedEvent -= InterstitialAdClickedEvent;
			IronSourceEvents.onInterstitialAdOpenedEvent -= InterstitialAdOpenedEvent;
			IronSourceEvents.onInterstitialAdClosedEvent -= InterstitialAdClosedEvent;
			IronSourceEvents.onBannerAdLoadedEvent -= BannerAdLoadedEvent;
			IronSourceEvents.onBannerAdLoadFailedEvent -= BannerAdLoadFailedEvent;
			IronSourceEvents.onBannerAdClickedEvent -= BannerAdClickedEvent;
			IronSourceEvents.onBannerAdScreenPresentedEvent -= BannerAdScreenPresentedEvent;
			IronSourceEvents.onBannerAdScreenDismissedEvent -= BannerAdScreenDismissedEvent;
			IronSourceEvents.onBannerAdLeftApplicationEvent -= BannerAdLeftApplicationEvent;
			IronSourceEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
			IronSourceEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
			IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= RewardedVideoAvailabilityChangedEvent;
			IronSourceEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
			IronSourceEvents.onRewardedVideoAdStartedEvent -= RewardedVideoStartEvent;
			IronSourceEvents.onRewardedVideoAdEndedEvent -= RewardedVideoEndEvent;
			IronSourceEvents.onRewardedVideoAdShowFailedEvent -= RewardedVideoAdShowFailedEvent;
		}

		protected override void Awake()
		{
			base.Awake();
			LockScreen();
		}

		public bool IsCrossPromotionInterstitialActive()
		{
			return m_crossPromotionInterstitialActive;
		}

		/// <summary>
		/// Skips the request when an ad is already ready, so a ready interstitial is not reloaded.
		/// </summary>
		public void LoadInterstitial()
		{
			Debugger.Log("LoadInterstitial()");
			if (!IronSource.Agent.isInterstitialReady())
			{
				Debugger.Log("LoadInterstitial() performing");
				IronSource.Agent.loadInterstitial();
			}
		}

		public bool IsInterstitialReady()
		{
			return IronSource.Agent.isInterstitialReady();
		}

		/// <summary>
		/// Wrapped into the close callback handed to the partner interstitial.
		/// </summary>
		private void CrossPromotionFinished(System.Action onFinish)
		{
			m_crossPromotionInterstitialActive = false;
			AdEvents.SendCrossPromotionAdShownEvent();
			if (onFinish != null)
			{
				onFinish();
			}
		}

		/// <summary>
		/// The capping check runs only for a non-empty location; an empty one falls through to
		/// plain availability after the assert.
		/// </summary>
		public bool CanShowUserRequestedAd(string location)
		{
			Debugger.Assert(!string.IsNullOrEmpty(location), "CanShowUserRequestedAd() - no location passed in, this is required");
			if (!string.IsNullOrEmpty(location) && IronSource.Agent.isRewardedVideoPlacementCapped(location))
			{
				return false;
			}
			return IronSource.Agent.isRewardedVideoAvailable();
		}

		/// <summary>
		/// Does not check m_adsEnabled, so rewarded ads still show after a no-ads purchase. When
		/// none can show, the callback runs at once: FailedNoInternet if the device reports no
		/// reachability, otherwise Failed. The flags are reset before showing so a previous ad's
		/// result cannot carry over.
		/// </summary>
		public void ShowUserRequestedAd(System.Action<VideoResult> onFinish, string location)
		{
			if (!CanShowUserRequestedAd(location))
			{
				onFinish(Application.internetReachability == NetworkReachability.NotReachable ? VideoResult.FailedNoInternet : VideoResult.Failed);
				return;
			}
			m_userRequestedVideoCallback = onFinish;
			m_currentAdRewardLocation = location;
			m_rewardAdRewarded = false;
			m_rewardAdClosed = false;
			OnAdStarted();
			IronSource.Agent.showRewardedVideo(location);
		}

		/// <summary>
		/// Shows a partner interstitial when the cross-promotion rules allow one, else a ready
		/// IronSource interstitial. onFinish runs when it closes, or at once when none shows.
		/// </summary>
		public void ShowInterstitial(System.Action onFinish, string location)
		{
			// For example, after a no-ads purchase, during free time or at a blocked location, the
			// callback runs at once and nothing is loaded.
			if (!m_adsEnabled || DoesUserHaveFreeAdTime() || (m_canShowIntersitialAtLocation != null && !m_canShowIntersitialAtLocation(location)))
			{
				onFinish?.Invoke();
			}
			else if (m_canShowCrossPromotionIntersitial() && !m_isCrossPromotionInterstittialCoolingDown())
			{
				// Set before the partner call, so IsCrossPromotionInterstitialActive reports true
				// for the whole partner ad.
				m_crossPromotionInterstitialActive = true;
				m_showCrossPromotionIntersitial(() => CrossPromotionFinished(onFinish), location);
			}
			else if (IronSource.Agent.isInterstitialReady())
			{
				// Stored before the show so the close, show-fail or load-fail handler can run and
				// clear it.
				m_interstitialCallback = onFinish;
				m_currentInterstitialLocation = location;
				OnAdStarted();
				IronSource.Agent.showInterstitial(location);
				m_crossPromotionIntersitialOtherAddShown?.Invoke();
			}
			else
			{
				// Nothing is ready: the caller continues at once, and a load is requested for the
				// next time.
				onFinish?.Invoke();
				LoadInterstitial();
			}
		}

		private void OnApplicationPause(bool isPaused)
		{
			Debugger.Log("OnApplicationPause(" + isPaused + ")");
			IronSource.Agent.onApplicationPause(isPaused);
		}

		public bool GetAdsEnabled()
		{
			return m_adsEnabled;
		}

		/// <summary>
		/// Broadcasts the state on every call, even when unchanged. Disabling destroys the banner;
		/// enabling requests no banner, so callers such as HandleProductsFetched follow with
		/// LoadBanner.
		/// </summary>
		private void SetAdsEnabled(bool enabled)
		{
			Debugger.Log("SetAdsEnabled() enabled: " + enabled);
			m_adsEnabled = enabled;
			AdEvents.SendAdsAvailableEvent(m_adsEnabled);
			if (!m_adsEnabled)
			{
				Debugger.Log("SetAdsEnabled() destroyBanner");
				DestroyBanner();
			}
		}

		public void OnPurchasedNoAds()
		{
			SetAdsEnabled(enabled: false);
		}

		public void OnAdStarted()
		{
			if (m_adStarted)
			{
				Debugger.Log("OnAdStarted() called multiple times");
				return;
			}
			m_adStarted = true;
			// Captures the state before muting so OnAdFinished can restore it exactly.
			m_wasAudioEnabled = MonoSingleton<AudioManager>.Instance.AudioEnabled;
			MonoSingleton<AudioManager>.Instance.SetAudioEnable(enabled: false, force: false);
		}

		public void OnAdFinished()
		{
			if (!m_adStarted)
			{
				Debugger.Log("OnAdFinished() called multiple times");
				return;
			}
			m_adStarted = false;
			MonoSingleton<AudioManager>.Instance.SetAudioEnable(m_wasAudioEnabled, force: false);
			MonoSingleton<AudioManager>.Instance.UnpauseChannel(1, 0f);
		}

		/// <summary>
		/// Must be called before LockScreen to save the orientation that LockScreen later restores.
		/// </summary>
		public void UnlockScreen()
		{
			m_lastOrientation = Screen.orientation;
			Screen.autorotateToLandscapeRight = true;
			Screen.autorotateToLandscapeLeft = true;
		}

		public void LockScreen()
		{
			Screen.autorotateToLandscapeRight = false;
			Screen.autorotateToLandscapeLeft = false;
			Screen.orientation = m_lastOrientation;
		}

		/// <summary>
		/// Requests a banner only when ads and banners are on and no free time is running. An
		/// existing IronSource banner is destroyed before the new request, and the flag is set
		/// after either request, so an IronSource banner keeps later calls out until it is
		/// destroyed, fails or its screen is dismissed.
		/// </summary>
		private void LoadBanner()
		{
			Debugger.Log("LoadBanner() m_adsEnabled: " + m_adsEnabled);
			Debugger.Log("LoadBanner() m_bannerAdsEnabled: " + m_bannerAdsEnabled);
			if (m_adsEnabled && m_bannerAdsEnabled && !DoesUserHaveFreeAdTime())
			{
				Debugger.Log("LoadBanner() m_bannerLoadingOrShowing: " + m_bannerLoadingOrShowing);
				if (m_bannerLoadingOrShowing)
				{
					return;
				}
				Debugger.Log("LoadBanner() m_bannerLoaded: " + m_bannerLoaded);
				if (m_bannerLoaded)
				{
					DestroyBanner();
				}
				bool canShowCrossPromotionBanner = m_canShowCrossPromotionBanner();
				Debugger.Log("LoadBanner() m_canShowCrossPromotionBanner: " + canShowCrossPromotionBanner);
				if (canShowCrossPromotionBanner)
				{
					Debugger.Log("Cross Promo Banner Loading");
					m_showCrossPromotionBanner(BannerDisplayedSuccess, FailedLoadCrossPromoBanner);
				}
				else
				{
					Debugger.Log("IronSource Banner Loading at position: " + m_bannerPosition.ToString());
					IronSource.Agent.loadBanner(m_bannerSize, m_bannerPosition);
				}
				m_bannerLoadingOrShowing = true;
			}
			else
			{
				DestroyBanner();
			}
		}

		public void SetBannerPosition(IronSourceBannerPosition pos)
		{
			m_bannerPosition = pos;
		}

		/// <summary>
		/// Clears both banner kinds and both flags so the next LoadBanner starts from nothing.
		/// </summary>
		private void DestroyBanner()
		{
			Debugger.Log("DestroyBanner()");
			IronSource.Agent.destroyBanner();
			m_bannerLoaded = false;
			if (m_destroyCrossPromotionBanner != null)
			{
				m_destroyCrossPromotionBanner();
			}
			m_bannerLoadingOrShowing = false;
		}

		/// <summary>
		/// Used for partner finish and IronSource screen dismissal; clearing the flag first lets
		/// LoadBanner pass its in-flight check and request a fresh banner.
		/// </summary>
		private void BannerDisplayedSuccess()
		{
			m_bannerLoadingOrShowing = false;
			Debugger.Log("Banner displayed sucess");
			LoadBanner();
		}

		private void FailedLoadCrossPromoBanner()
		{
			m_bannerLoadingOrShowing = false;
			Debugger.Log("Fail Load Cross Promo Banner");
			LoadBanner();
		}

		private void FailedLoadBanner()
		{
			m_bannerLoadingOrShowing = false;
			Debugger.Log("Fail Load Banner");
			if (m_waitLoadBannerCoroutine != null)
			{
				StopCoroutine(m_waitLoadBannerCoroutine);
			}
			m_waitLoadBannerCoroutine = StartCoroutine(WaitLoadBanner());
		}

		/// <summary>
		/// Fixed five-second wait with no backoff, unlike banners.
		/// </summary>
		private IEnumerator WaitLoadInterstitial()
		{
			yield return new WaitForSeconds(AD_RELOAD_WAIT_TIME);
			LoadInterstitial();
		}

		/// <summary>
		/// Doubles only after waiting, so the first retry waits 5 seconds and the next 10;
		/// BannerAdLoadedEvent restores 5.
		/// </summary>
		private IEnumerator WaitLoadBanner()
		{
			Debugger.Log("Wait Load Banner() - m_adReloadTime: " + m_adReloadTime);
			yield return new WaitForSeconds(m_adReloadTime);
			m_adReloadTime *= 2f;
			LoadBanner();
		}

		/// <summary>
		/// If a new ShowUserRequestedAd ran during the wait, it reset m_rewardAdClosed, so this
		/// wait then reports nothing.
		/// </summary>
		private IEnumerator WaitRewardAdSkipped()
		{
			yield return new WaitForSeconds(REWARD_FAILED_WAIT);
			if (m_rewardAdClosed && m_userRequestedVideoCallback != null)
			{
				m_userRequestedVideoCallback(VideoResult.Skipped);
				m_userRequestedVideoCallback = null;
				m_rewardAdRewarded = false;
				m_rewardAdClosed = false;
				Dispatcher.SendEvent("ad_reward_skipped", "location", m_currentAdRewardLocation);
			}
		}

		/// <summary>
		/// Extends a running period, otherwise starts from now. Example: now 1000, end 1500, add
		/// 600 gives 2100; with end 500 already past it gives 1600. LoadBanner then destroys the
		/// banner because free time is running.
		/// </summary>
		public void GiveFreeNoAdsTime(long timeToAdd)
		{
			if (Date.GetEpochTimeMills() <= m_freeNoAdsEndTime)
			{
				m_freeNoAdsEndTime += timeToAdd;
			}
			else
			{
				m_freeNoAdsEndTime = timeToAdd + Date.GetEpochTimeMills();
			}
			LoadBanner();
		}

		/// <summary>
		/// Leaves the banner as it is; the next DoesUserHaveFreeAdTime call judges the new value.
		/// </summary>
		public void SetFreeNoAdsTime(long time)
		{
			m_freeNoAdsEndTime = time;
		}

		public long GetFreeNoAdsTime()
		{
			return m_freeNoAdsEndTime;
		}

		/// <summary>
		/// On expiry it resets the deadline to 0 and calls LoadBanner to bring the banner back.
		/// LoadBanner calls this method again, but with the field at 0 it returns false at once, so
		/// there is no loop.
		/// </summary>
		public bool DoesUserHaveFreeAdTime()
		{
			if (m_freeNoAdsEndTime <= 0)
			{
				return false;
			}
			if (Date.GetEpochTimeMills() <= m_freeNoAdsEndTime)
			{
				return true;
			}
			m_freeNoAdsEndTime = 0L;
			LoadBanner();
			return false;
		}

		private void InterstitialReadyEvent()
		{
			AdEvents.SendInterstitialAdAvailabilityEvent(available: true);
			Debugger.Log("Interstitial - READY");
		}

		/// <summary>
		/// Releases a waiting caller and retries after AD_RELOAD_WAIT_TIME seconds.
		/// </summary>
		private void InterstitialLoadFailedEvent(IronSourceError error)
		{
			if (m_interstitialCallback != null)
			{
				m_interstitialCallback();
				m_interstitialCallback = null;
			}
			StartCoroutine(WaitLoadInterstitial());
			Debugger.Log("Interstitial - load fail " + error.getDescription());
		}

		private void InterstitialShowSuccessEvent()
		{
			Debugger.Log("Interstitial - show success");
			Dispatcher.SendEvent("ad_interstitial_displayed", "location", m_currentInterstitialLocation);
		}

		private void InterstitialShowFailEvent(IronSourceError error)
		{
			// ShowInterstitial muted the audio before the show that failed.
			OnAdFinished();
			if (m_interstitialCallback != null)
			{
				m_interstitialCallback();
				m_interstitialCallback = null;
			}
			LoadInterstitial();
			Debugger.Log("Interstitial - show fail " + error.getDescription());
			Dispatcher.SendEvent("ad_interstitial_show_failed", "location", m_currentInterstitialLocation);
		}

		private void InterstitialAdClickedEvent()
		{
			Debugger.Log("Interstitial - clicked m_currentInterstitialLocation: " + m_currentInterstitialLocation);
			Dispatcher.SendEvent("ad_interstitial_clicked", "location", m_currentInterstitialLocation);
		}

		private void InterstitialAdOpenedEvent()
		{
		}

		/// <summary>
		/// Audio is restored before the callback runs, so the caller resumes with sound; the next
		/// interstitial is then preloaded.
		/// </summary>
		private void InterstitialAdClosedEvent()
		{
			OnAdFinished();
			if (m_interstitialCallback != null)
			{
				m_interstitialCallback();
				m_interstitialCallback = null;
			}
			Debugger.Log("Interstitial - closed");
			Dispatcher.SendEvent("ad_interstitial_closed", "location", m_currentInterstitialLocation);
			AdEvents.SendInterstitialAdShownEvent();
			AdEvents.SendAdShownEvent();
			LoadInterstitial();
		}

		/// <summary>
		/// Resets the banner retry delay. If banners were turned off while the request was in
		/// flight, the new banner is destroyed at once.
		/// </summary>
		private void BannerAdLoadedEvent()
		{
			Debugger.Log("BannerAdLoadedEvent");
			m_bannerLoaded = true;
			m_adReloadTime = AD_RELOAD_WAIT_TIME;
			if (!m_bannerAdsEnabled)
			{
				IronSource.Agent.destroyBanner();
				m_bannerLoaded = false;
			}
		}

		/// <summary>
		/// Retries through FailedLoadBanner with the current backoff delay.
		/// </summary>
		private void BannerAdLoadFailedEvent(IronSourceError error)
		{
			Debugger.Log("BannerAdLoadFailedEvent " + error);
			FailedLoadBanner();
		}

		private void BannerAdClickedEvent()
		{
			Debugger.Log("BannerAdClickedEvent");
			Dispatcher.SendEvent("ad_banner_clicked");
		}

		private void BannerAdScreenPresentedEvent()
		{
			Debugger.Log("BannerAdScreenPresentedEvent");
		}

		private void BannerAdScreenDismissedEvent()
		{
			Debugger.Log("BannerAdScreenDismissedEvent");
			BannerDisplayedSuccess();
		}

		private void BannerAdLeftApplicationEvent()
		{
			Debugger.Log("BannerAdLeftApplicationEvent");
		}

		private void RewardedVideoAdOpenedEvent()
		{
		}

		/// <summary>
		/// If the reward already arrived, Finished is sent now; otherwise the close is marked and
		/// WaitRewardAdSkipped settles the result after REWARD_FAILED_WAIT seconds.
		/// </summary>
		private void RewardedVideoAdClosedEvent()
		{
			Debugger.Log("Rewarded - close event");
			OnAdFinished();
			Dispatcher.SendEvent("ad_reward_closed", "location", m_currentAdRewardLocation);
			if (m_userRequestedVideoCallback != null)
			{
				if (m_rewardAdRewarded)
				{
					m_userRequestedVideoCallback(VideoResult.Finished);
					m_userRequestedVideoCallback = null;
					m_rewardAdRewarded = false;
				}
				else
				{
					m_rewardAdClosed = true;
					StartCoroutine(WaitRewardAdSkipped());
				}
			}
			AdEvents.SendRewardAdShownEvent();
			AdEvents.SendAdShownEvent();
		}

		private void RewardedVideoStartEvent()
		{
			Debugger.Log("Video start");
		}

		private void RewardedVideoEndEvent()
		{
			Debugger.Log("Video end");
		}

		/// <summary>
		/// In the usual order, where the reward comes before the close, only the flag is set here
		/// and RewardedVideoAdClosedEvent sends Finished.
		/// </summary>
		private void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
		{
			Debugger.Log("Rewarded - rewarded event");
			m_rewardAdRewarded = true;
			// A reward after the close still counts as watched, and WaitRewardAdSkipped then finds no
			// callback left to send Skipped to.
			if (m_rewardAdClosed && m_userRequestedVideoCallback != null)
			{
				m_userRequestedVideoCallback(VideoResult.Finished);
				m_userRequestedVideoCallback = null;
				m_rewardAdRewarded = false;
				m_rewardAdClosed = false;
			}
		}

		/// <summary>
		/// Audio is restored and any waiting caller gets FailedNoInternet or Failed, depending on
		/// the SDK error code.
		/// </summary>
		private void RewardedVideoAdShowFailedEvent(IronSourceError error)
		{
			Debugger.Log("Rewarded - show fail " + error.getDescription());
			OnAdFinished();
			if (m_userRequestedVideoCallback != null)
			{
				m_userRequestedVideoCallback(error.getCode() == ERROR_CODE_NO_INTERNET ? VideoResult.FailedNoInternet : VideoResult.Failed);
				m_userRequestedVideoCallback = null;
			}
		}

		private void RewardedVideoAvailabilityChangedEvent(bool available)
		{
		}
	}
}
