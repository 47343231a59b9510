using Core.Utils;

namespace SkidzServerObjects
{
    /// <summary>
    /// Race settings that the game server sends.
    /// </summary>
    public class SkidzGameSettings
    {
        public int numberFailsBeforeRaceHelper = 3;
        public int numberFailsBeforeSkip = 5;
        public float oneLastChanceButtonTime = 5f;
    }
}

/// <summary>
/// Holds the race settings, with working defaults.
/// </summary>
public class SkidzGameSettingsManager : MonoSingleton<SkidzGameSettingsManager>
{
    private readonly SkidzServerObjects.SkidzGameSettings m_settings = new SkidzServerObjects.SkidzGameSettings();

    public SkidzServerObjects.SkidzGameSettings GetGameSettings()
    {
        return m_settings;
    }
}
