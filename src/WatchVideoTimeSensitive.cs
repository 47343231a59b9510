using System;
using UnityEngine;
using Core.Utils;
using Core.Ads;
using UnityEngine.UI;
using Core.Debugging;

/// <summary>
/// Watch video time sensitive.
/// </summary>
public class WatchVideoTimeSensitive : BaseBehaviour
{
    #region Private Member Variables
    private const string ANIM_STARTSTATE = "StartState";
    private const string ANIM_DEFAULTSTATE = "DefaultState";
    private const string ANIM_COUNTDOWN = "Countdown";
    private const string ANIM_TIMESENSITIVEBUTTONENTRY = "TimeSensitiveButtonEntry";
    #endregion Private Member Variables

    [SerializeField]
    private UI.UIAnimator m_anim;

    private Action m_finishedCallback;
    private Action m_timerButtonFinishedCallback;
    private string m_adLocation;

    private bool m_buttonPressed;

    /// <summary>
    /// Set Ad callback which is opened once the video has been watched.
    /// </summary>
    /// <param name="finishedCallback">the method to call</param>
    /// <param name="adLocation">the ad location</param>
    public void SetAdCallback(Action finishedCallback, string adLocation)
    {
        m_finishedCallback = finishedCallback;
        m_adLocation = adLocation;
    }

    /// <summary>
    /// Set Animation callback which opens when the timer has finished.
    /// </summary>
    /// <param name="timerButtonFinishedCallback">the method to call</param>
    public void SetAnimCallback(Action timerButtonFinishedCallback)
    {
        m_timerButtonFinishedCallback = timerButtonFinishedCallback;
    }

    #region Lifecycle
    /// <summary>
    /// Each enable restarts the countdown and clears the pressed flag, allowing one press per
    /// showing.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        StartAnimation();
        m_buttonPressed = false;
    }
    #endregion

    #region Private Methods

    private void StartAnimation()
    {
        // The countdown runs only if SetAnimCallback was called before the object was enabled.
        if (m_timerButtonFinishedCallback != null)
        {
            // When the countdown completes, the animator calls the timer callback.
            m_anim.PlayAnimation(ANIM_COUNTDOWN, m_timerButtonFinishedCallback, 0f);
            SkidzServerObjects.SkidzGameSettings settings = SkidzGameSettingsManager.Instance.GetGameSettings();

            // The time is clamped to at least 1, so speed never exceeds 1 and never divides by
            // zero. Example: 5 gives speed 0.2, five times slower, while 0 or a negative value
            // gives speed 1.
            float animSpeed = 1 / Mathf.Clamp(settings.oneLastChanceButtonTime, 1, float.MaxValue);
            m_anim.SetAnimatorSpeed(animSpeed);
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Raises the add reward pressed event.
    /// </summary>
    public void OnAddRewardPressed()
    {
        if (!m_buttonPressed)
        {
            // The flag is set before the checks, so an offline press or an unavailable ad still
            // uses up the single press until the next enable.
            m_buttonPressed = true;

            if (m_finishedCallback != null)
            {
                bool connected = Application.internetReachability != NetworkReachability.NotReachable;
                if (!connected)
                {
                    PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
                    return;
                }

                if (AdsManager.Instance.CanShowUserRequestedAd(m_adLocation))
                {
                    AdsManager.Instance.ShowUserRequestedAd(result =>
                    {
                        // Only a watched video gives the reward. Any other result ends the chance,
                        // as the countdown stopped below would have.
                        if (result == AdsManager.VideoResult.Finished)
                        {
                            m_finishedCallback ();
                        }
                        else if (m_timerButtonFinishedCallback != null)
                        {
                            m_timerButtonFinishedCallback();
                        }
                    }, m_adLocation);

                    // The countdown animation stops once the ad has been requested.
                    m_anim.StopAnimator();
                }
            }
        }
    }
    #endregion
}
