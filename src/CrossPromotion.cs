using System;
using System.Collections;
using System.Collections.Generic;
using Core.Debugging;
using Core.Utils;
using UnityEngine;

/// <summary>
/// Plays the partner clips of one cross-promotion location, the partners taking turns. The clips
/// stream from the partners, so offline a clip fails.
/// </summary>
public class CrossPromotion : BaseBehaviour
{
    /// <summary>
    /// Something the game shows along with the clip; nothing in the game hands any over.
    /// </summary>
    public class VisualDependency
    {
    }

    private Kanga.CrossPromotionLocation m_location;
    private Kanga.CrossPromotionLocation.Partner m_currentPartner;
    private Coroutine m_playing;

    public void Initialize(string location, List<VisualDependency> dependencies)
    {
        m_location = MonoSingleton<Kanga.CrossPromotionManager>.Instance.GetLocationSettings(location);
    }

    public bool HasVideosToShow()
    {
        return m_location != null && m_location.CanShow();
    }

    /// <summary>
    /// onPlayed runs when the clip has played (never while looping), onFail when none can play.
    /// </summary>
    public void PlayAd(Action onPlayed, Action onFail, bool loop = false)
    {
        StopPlaying();
        m_playing = StartCoroutine(Play(onPlayed, onFail, loop));
    }

    private IEnumerator Play(Action onPlayed, Action onFail, bool loop)
    {
        if (!HasVideosToShow() || Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return null;
            Debugger.Log("CrossPromotion clip failed");
            m_playing = null;
            onFail?.Invoke();
            yield break;
        }
        m_location.RegisterShown();
        do
        {
            m_currentPartner = m_location.NextPartner();
            Debugger.Log("CrossPromotion " + m_location.Name + " playing " + m_currentPartner.name);
            yield return new WaitForSeconds(m_currentPartner.clipSeconds);
        }
        while (loop);
        m_playing = null;
        onPlayed?.Invoke();
    }

    /// <summary>
    /// Opens the store page of the partner shown.
    /// </summary>
    public void PressedAdd()
    {
        if (m_currentPartner != null)
        {
            Application.OpenURL(m_currentPartner.url);
        }
    }

    public string GetCurrentAdAnalyticName()
    {
        return m_currentPartner != null ? m_currentPartner.name : string.Empty;
    }

    public void Hide()
    {
        StopPlaying();
        Debugger.Log("CrossPromotion hidden");
    }

    private void StopPlaying()
    {
        if (m_playing != null)
        {
            StopCoroutine(m_playing);
            m_playing = null;
        }
    }
}

public static class CrossPromotionLocations
{
    public const string SETTINGS = "settings";
}
