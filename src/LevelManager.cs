using Core.Debugging;
using Core.Utils;
using UnityEngine;

/// <summary>
/// The level being played and its race helper state, kept across launches.
/// </summary>
public class LevelManager : MonoSingleton<LevelManager>
{
    private const string CURRENT_LEVEL_KEY = "current_level";
    private const string HELPER_WATCHED_KEY = "helper_watched_";
    private const string HELPER_ACTIVE_KEY = "helper_active_";

    public int GetCurrentLevelIndex()
    {
        return PlayerPrefs.GetInt(CURRENT_LEVEL_KEY);
    }

    public bool IsVideoForHelperWatched()
    {
        return PlayerPrefs.GetInt(HELPER_WATCHED_KEY + GetCurrentLevelIndex()) == 1;
    }

    public bool IsHelperActive()
    {
        return PlayerPrefs.GetInt(HELPER_ACTIVE_KEY + GetCurrentLevelIndex()) == 1;
    }

    /// <summary>
    /// Only a watched video activates the helper, so any call marks it watched for this level.
    /// </summary>
    public void ActivateHelper(bool active)
    {
        PlayerPrefs.SetInt(HELPER_WATCHED_KEY + GetCurrentLevelIndex(), 1);
        PlayerPrefs.SetInt(HELPER_ACTIVE_KEY + GetCurrentLevelIndex(), active ? 1 : 0);
        Debugger.Log("Race helper " + (active ? "on" : "off"));
    }

    /// <summary>
    /// Completes the current level and moves on to the next, unlocking it.
    /// </summary>
    public void WinRace()
    {
        int next = GetCurrentLevelIndex() + 1;
        Debugger.Log("Level " + GetCurrentLevelIndex() + " completed");
        PlayerPrefs.SetInt(CURRENT_LEVEL_KEY, next);
        SkidzSaveManager.SetMaxLevelUnlocked(System.Math.Max(next, SkidzSaveManager.GetMaxLevelUnlocked()));
    }
}
