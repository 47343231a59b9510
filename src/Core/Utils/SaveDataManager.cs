/*
 * Stores longs in PlayerPrefs as decimal strings.
 */
using UnityEngine;

namespace Core.Utils
{
    /// <summary>
    /// Values kept across launches.
    /// </summary>
    public static class SaveDataManager
    {
        public static long GetLong(string key, long defaultValue)
        {
            // A missing key reads as an empty string, which fails to parse, so the default is
            // returned. Any text that does not parse also returns the default.
            return long.TryParse(PlayerPrefs.GetString(key), out long value) ? value : defaultValue;
        }

        public static void SetLong(string key, long value)
        {
            PlayerPrefs.SetString(key, value.ToString());
        }
    }
}
