using System;

/// <summary>
/// Race events, raised by the race code through one Send method each.
/// </summary>
public static class GameEvents
{
    public static event Action NewGameStarted;
    public static event Action RaceStarted;
    public static event Action CarCrashed;
    public static event Action CarStarted;

    public static void SendNewGameStartedEvent() => NewGameStarted?.Invoke();
    public static void SendRaceStartedEvent() => RaceStarted?.Invoke();
    public static void SendCarStartedEvent() => CarStarted?.Invoke();

    /// <summary>
    /// The fail is saved before the listeners run, so they read the new count.
    /// </summary>
    public static void SendCarCrashedEvent()
    {
        SkidzSaveManager.AddFail(LevelManager.Instance.GetCurrentLevelIndex());
        CarCrashed?.Invoke();
    }
}
