using UnityEngine;

/// <summary>
/// Saved fails per level and the highest unlocked level, kept across launches.
/// </summary>
public static class SkidzSaveManager
{
    private const string FAILS_KEY = "level_fails_";
    private const string MAX_LEVEL_KEY = "max_level_unlocked";

    public static int GetFailsPerLevel(int level)
    {
        return PlayerPrefs.GetInt(FAILS_KEY + level);
    }

    public static void AddFail(int level)
    {
        PlayerPrefs.SetInt(FAILS_KEY + level, GetFailsPerLevel(level) + 1);
    }

    public static int GetMaxLevelUnlocked()
    {
        return PlayerPrefs.GetInt(MAX_LEVEL_KEY);
    }

    public static void SetMaxLevelUnlocked(int level)
    {
        PlayerPrefs.SetInt(MAX_LEVEL_KEY, level);
    }
}
