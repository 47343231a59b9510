/*
 * Controls a skip-level button offered in exchange for a rewarded video, listening to new-game,
 * race-start and crash events from Awake until OnDestroy. Each new game or crash re-checks whether
 * to show the button, and a race start slides a visible one out. New games and race starts use the
 * top animations, while crashes use the B variants. Pressing the button requests a video, and only
 * a finished video wins the race and removes the button.
 */
using Core.Utils;
using Core.Debugging;
using UnityEngine.UI;
using Core.Ads;
using Kanga.Market;
using UnityEngine;
using Core.Localisation;

/// <summary>
/// Skip Level Ad Controller.
/// </summary>
public class SkipLevelButton : BaseBehaviour
{
    #region Private Member Variables

    private const string ANIM_SLIDEIN = "SlideIn";
    private const string ANIM_SLIDEOUT = "SlideOut";
    private const string ANIM_HIDDEN = "Hidden";

    private const string ANIM_SLIDEINB = "SlideInB";
    private const string ANIM_SLIDEOUTB = "SlideOutB";

    private const string AD_LOCATION = "SkipLevel";

    #endregion Private Member Variables

    #region Public Member Variables

    #endregion Public Member Variables

    [SerializeField]
    private GameObject m_showRaceLineButton;

    private Button m_button;
    private UI.UIAnimator m_uiAnimator;

    private bool m_visible = false;

    #region Lifecycle

    protected override void Awake()
    {
        base.Awake();

        m_uiAnimator = GetComponent<UI.UIAnimator>();
        m_button = GetComponentInChildren<Button>();

        GameEvents.NewGameStarted += HandleNewGameStarted;
        GameEvents.RaceStarted += HandleRaceStarted;
        GameEvents.CarCrashed += HandleCarCrashed;

        // Initially try show the button.
        HandleNewGameStarted();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        GameEvents.NewGameStarted -= HandleNewGameStarted;
        GameEvents.RaceStarted -= HandleRaceStarted;
        GameEvents.CarCrashed -= HandleCarCrashed;
    }

    #endregion

    #region Private Methods
    /// <summary>
    /// Does nothing when the button is not visible, so a hidden button never plays a slide-out.
    /// </summary>
    private void TryRemoveButton(bool topPosition = true)
    {
        if (m_visible)
        {
            m_button.interactable = false;
            m_uiAnimator.PlayAnimation(topPosition ? ANIM_SLIDEOUT : ANIM_SLIDEOUTB);
            m_visible = false;
        }
    }

    private void TryShowButton(bool topPosition = true)
    {
        bool connected = Application.internetReachability != NetworkReachability.NotReachable;

        bool canShowAd = AdsManager.Instance.CanShowUserRequestedAd(AD_LOCATION);

        int levelIndex = LevelManager.Instance.GetCurrentLevelIndex();
        int levelFails = SkidzSaveManager.GetFailsPerLevel(levelIndex);
        int maxUnlockedLevelIndex = SkidzSaveManager.GetMaxLevelUnlocked();

        SkidzServerObjects.SkidzGameSettings settings = SkidzGameSettingsManager.Instance.GetGameSettings();

        // All four conditions must hold. Example: if level 5 is the highest unlocked, replaying
        // level 3 keeps the button hidden however many fails there are.
        if (connected && levelIndex >= maxUnlockedLevelIndex && levelFails >= settings.numberFailsBeforeSkip && canShowAd)
        {
            m_button.interactable = true;
            m_uiAnimator.PlayAnimation(topPosition ? ANIM_SLIDEIN : ANIM_SLIDEINB);
            m_visible = true;
        }
        else
        {
            // Hidden is played even if the button was showing, with no slide-out.
            m_uiAnimator.PlayAnimation(ANIM_HIDDEN);
            m_visible = false;
        }
    }

    private void HandleRaceStarted()
    {
        TryRemoveButton();
    }

    private void HandleNewGameStarted()
    {
        TryShowButton();
    }

    private void HandleCarCrashed()
    {
        // A crash re-checks with the B animations, so the button can appear in its lower position
        // after a crash.
        TryShowButton(false);
    }

    #endregion

    #region Public Methods


    public void OnPressedButton()
    {
        AdsManager.Instance.ShowUserRequestedAd(HandleVideoResult, AD_LOCATION);
    }


    private void SkipLevel()
    {
        if (m_showRaceLineButton != null)
        {
            m_showRaceLineButton.SetActive(false);
        }

        // Sets the analytics flag and wins the race. The button then slides out with the top
        // animation, whichever position it was shown in.
        GameScreen.SetAnalyticsSkipLevelUsed(true);
        LevelManager.Instance.WinRace();
        m_button.interactable = false;
        m_uiAnimator.PlayAnimation(ANIM_SLIDEOUT);
        m_visible = false;
    }

    #endregion

    private void HandleVideoResult(AdsManager.VideoResult result)
    {
        switch (result)
        {
            case AdsManager.VideoResult.Finished:
                SkipLevel();
                break;
            // Any result other than Finished leaves the level unskipped. A no-internet failure
            // also shows the popup.
            case AdsManager.VideoResult.Failed:
                break;
            case AdsManager.VideoResult.FailedNoInternet:
                PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
                break;
            default:
                Debugger.Log("ShowUserRequestedAd " + result.ToString());
                break;
        }
    }
}
