/*
 * Controls a slide-in button for the racing-line helper, listening to new-game and race-start
 * events from Awake until OnDestroy. On a new game, if the helper video has been watched, the
 * button shows as an on/off toggle. If not, it shows as a watch-video offer, but only when the
 * player is online, has failed the current level enough times and an ad can be shown; otherwise it
 * is hidden. A race start slides a visible button out. A finished video turns the helper on and
 * switches the button to its toggle form.
 */
using Core.Utils;
using Core.Debugging;
using UnityEngine.UI;
using Core.Ads;
using Kanga.Market;
using UnityEngine;
using Core.Audio;
using Core.Analytics;
using Core.Localisation;

/// <summary>
/// Show track helper ad controller
/// </summary>
public class ShowTrackHelperButton : BaseBehaviour
{
    #region Private Member Variables

    private const string ANIM_RACINGLINESLIDEIN = "RacingLineSlideIn";
    private const string ANIM_RACINGLINESLIDEOUT = "RacingLineSlideOut";
    private const string ANIM_HIDDEN = "Hidden";

    private const string ANIM_RACELINESWITCHONTOOFF = "RaceLineSwitchOnToOff";
    private const string ANIM_RACELINESWITCHONSTATE = "RaceLineSwitchOnState";
    private const string ANIM_RACELINESWITCHOFFTOON = "RaceLineSwitchOffToOn";
    private const string ANIM_RACELINESWITCHOFFSTATE = "RaceLineSwitchOffState";

    private const string AD_LOCATION = "ShowTrackHelperButton";

    #endregion Private Member Variables

    #region Public Member Variables

    #endregion Public Member Variables

    [SerializeField]
    private GameObject m_watchForVideo;
    [SerializeField]
    private UI.UIAnimator m_toggle;

    private Button m_button;
    private UI.UIAnimator m_uiAnimator;

    /// <summary>
    /// Set by Show and cleared when the button hides, so HandleRaceStarted only slides out a button
    /// that is actually showing.
    /// </summary>
    private bool m_visible = false;

    #region Lifecycle

    protected override void Awake()
    {
        base.Awake();

        m_uiAnimator = GetComponent<UI.UIAnimator>();
        m_button = GetComponentInChildren<Button>();

        GameEvents.NewGameStarted += HandleNewGameStarted;
        GameEvents.RaceStarted += HandleRaceStarted;

        // Initially try show the button.
        HandleNewGameStarted();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        GameEvents.NewGameStarted -= HandleNewGameStarted;
        GameEvents.RaceStarted -= HandleRaceStarted;
    }

    #endregion

    #region Private Methods
    private void HandleRaceStarted()
    {
        if (m_visible)
        {
            m_button.interactable = false;
            m_uiAnimator.PlayAnimation(ANIM_RACINGLINESLIDEOUT);
            m_visible = false;
        }
    }

    private void HandleNewGameStarted()
    {
        if (LevelManager.Instance.IsVideoForHelperWatched())
        {
            Show();
            SetupAsToggle();

            bool isActive = LevelManager.Instance.IsHelperActive();
            // SetupActivatedHelper plays the steady On or Off state rather than a transition, so
            // the toggle appears already set.
            SetupActivatedHelper(isActive);
        }
        else
        {
            bool connected = Application.internetReachability != NetworkReachability.NotReachable;
            bool canShowButton = AdsManager.Instance.CanShowUserRequestedAd(AD_LOCATION);

            SkidzServerObjects.SkidzGameSettings settings = SkidzGameSettingsManager.Instance.GetGameSettings();
            int levelIndex = LevelManager.Instance.GetCurrentLevelIndex();

            int levelFails = SkidzSaveManager.GetFailsPerLevel(levelIndex);

            // Example: with numberFailsBeforeRaceHelper at 3, two fails on this level keep the
            // button hidden, and the third fail shows the video offer.
            if (connected && levelFails >= settings.numberFailsBeforeRaceHelper && canShowButton)
            {
                SetupAsVideo();
                Show();
            }
            else
            {
                // Hidden is played instead of the slide-out, so the button leaves without an out
                // animation.
                m_uiAnimator.PlayAnimation(ANIM_HIDDEN);
                m_visible = false;
            }
        }

    }

    private void SetupAsVideo()
    {
        m_toggle.gameObject.SetActive(false);
        m_watchForVideo.SetActive(true);
    }

    private void SetupAsToggle()
    {
        m_toggle.gameObject.SetActive(true);
        m_watchForVideo.SetActive(false);
    }

    private void SetupActivatedHelper(bool active)
    {
        if (active)
        {
            m_toggle.PlayAnimation(ANIM_RACELINESWITCHONSTATE);
        }
        else
        {
            m_toggle.PlayAnimation(ANIM_RACELINESWITCHOFFSTATE);
        }
    }

    private void Show()
    {
        m_button.interactable = true;
        m_uiAnimator.PlayAnimation(ANIM_RACINGLINESLIDEIN);
        m_visible = true;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Asks for the video until it is watched; after that, each press switches the helper.
    /// </summary>
    public void OnPressedButton()
    {
        if (LevelManager.Instance.IsVideoForHelperWatched())
        {
            bool active = !LevelManager.Instance.IsHelperActive();
            LevelManager.Instance.ActivateHelper(active);
            // The animation follows the new value, so turning the helper on plays OffToOn.
            m_toggle.PlayAnimation(active ? ANIM_RACELINESWITCHOFFTOON : ANIM_RACELINESWITCHONTOOFF);
        }
        else
        {
            AdsManager.Instance.ShowUserRequestedAd(HandleVideoResult, AD_LOCATION);
        }
    }

    #endregion

    private void HandleVideoResult(AdsManager.VideoResult result)
    {
        switch (result)
        {
            case AdsManager.VideoResult.Finished:
                // The button is already visible here, so only the child swap and the On state are
                // needed and Show is not called again.
                LevelManager.Instance.ActivateHelper(true);
                SetupAsToggle();
                SetupActivatedHelper(true);
                break;
            case AdsManager.VideoResult.Failed:
                // A failed video changes nothing, so the watch-video offer stays in place for
                // another try.
                break;
            case AdsManager.VideoResult.FailedNoInternet:
                PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
                break;
            default:
                // Any other result is only logged.
                Debugger.Log("ShowUserRequestedAd " + result.ToString());
                break;
        }
    }
}
