/*
 * Keeps three on/off switches for all audio, for music and for sound effects, and reads them from
 * PlayerPrefs when the singleton initialises. Every setter goes through Switch, which logs the
 * change and writes it to storage only when forced, so an unforced change lasts only until the
 * next launch.
 */
using Core.Debugging;
using Core.Utils;
using UnityEngine;

namespace Core.Audio
{
    /// <summary>
    /// Master, music and sound switches. A change with force is the player's own choice and is kept
    /// across launches; one without is a passing change (an ad, a popup) and is not saved.
    /// </summary>
    public class AudioManager : MonoSingleton<AudioManager>
    {
        private const string AUDIO_KEY = "audio_enabled";
        private const string MUSIC_KEY = "music_enabled";
        private const string SFX_KEY = "sfx_enabled";

        private bool m_musicEnabled;
        private bool m_sfxEnabled;

        public bool AudioEnabled { get; private set; }

        protected override void Init()
        {
            // Stored as 1 for on and 0 for off. A missing key reads as the default 1, so a first
            // launch starts with everything on.
            AudioEnabled = PlayerPrefs.GetInt(AUDIO_KEY, 1) == 1;
            m_musicEnabled = PlayerPrefs.GetInt(MUSIC_KEY, 1) == 1;
            m_sfxEnabled = PlayerPrefs.GetInt(SFX_KEY, 1) == 1;
        }

        public void SetAudioEnable(bool enabled, bool force)
        {
            AudioEnabled = Switch("audio", AUDIO_KEY, enabled, force);
        }

        public void SetMusicEnable(bool enabled, bool force)
        {
            m_musicEnabled = Switch("music", MUSIC_KEY, enabled, force);
        }

        public void SetSFXEnable(bool enabled, bool force)
        {
            m_sfxEnabled = Switch("sfx", SFX_KEY, enabled, force);
        }

        private bool Switch(string what, string key, bool enabled, bool force)
        {
            Debugger.Log("Audio " + what + (enabled ? " on" : " off") + (force ? " (kept)" : ""));
            if (force)
            {
                // Only forced changes are saved. For example, SetMusicEnable(false, false) turns
                // music off for this run, and the next Init reads back whatever was last saved
                // with force.
                PlayerPrefs.SetInt(key, enabled ? 1 : 0);
            }
            return enabled;
        }

        public void UnpauseChannel(int channel, float fadeTime)
        {
            Debugger.Log("Audio channel " + channel + " unpaused");
        }

        public void PlayOneShot(string clip, int channel = 0, float volume = 1f)
        {
            // Both the master switch and the effects switch must be on. Otherwise the call does
            // nothing, not even log.
            if (AudioEnabled && m_sfxEnabled)
            {
                Debugger.Log("Audio play " + clip + " on channel " + channel);
            }
        }
    }

    /// <summary>
    /// Names of the sound clips.
    /// </summary>
    public static class AudioClips
    {
        public const string BUTTON_POSITIVE = "buttonPositive";
        public const string BUTTON_BACK = "buttonBack";
        public const string RACE_START = "raceStart";
    }
}
