/*
 * Plays an entry animation on the start box at each new game. On a tap it plays the race-start
 * sound and the tapped animation, then raises the car-started event. The new-game subscription is
 * made in Awake and removed in OnDestroy.
 */
using UnityEngine;
using Core.Utils;
using Core.Ads;
using Core.Audio;
using UnityEngine.UI;

public class TapToStart : BaseBehaviour
{
    #region Private Member Variables
    private const string ANIM_BOXIN = "BoxIn";
    private const string ANIM_TAPPED = "Tapped";
    #endregion Private Member Variables

    #region Public Member Variables
    #endregion Public Member Variables

    private UI.UIAnimator m_animator;

    #region Lifecycle
    protected override void Awake()
    {
        base.Awake();
        m_animator = GetComponent<UI.UIAnimator>();
        GameEvents.NewGameStarted += HandleNewGameStarted;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameEvents.NewGameStarted -= HandleNewGameStarted;
    }
    #endregion

    #region Private Methods
    private void HandleNewGameStarted()
    {
        m_animator.PlayAnimation(ANIM_BOXIN);
    }
    #endregion

    #region Public Methods

    public void OnStartPressed()
    {
        AudioManager.Instance.PlayOneShot(AudioClips.RACE_START, 2, 1.0f);

        m_animator.PlayAnimation(ANIM_TAPPED);
        GameEvents.SendCarStartedEvent();
    }
    #endregion
}
