// Stand-in for Unity's services (UnityEngine): Application, Screen, Debug, PlayerPrefs, Mathf,
// WWW.EscapeURL and the Animator. URLs are written to the log, not opened; reachability, the data
// folder, the platform and the version can be set by the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

    public enum ScreenOrientation { Portrait, LandscapeLeft, LandscapeRight }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public static class Application
    {
        private static string s_persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RacingGame");

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static string version { get; set; } = "1.0";

        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(s_persistentDataPath); return s_persistentDataPath; }
            set { s_persistentDataPath = value; }
        }

        public static event LogCallback logMessageReceived;

        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);

        internal static void Log(string message, LogType type)
        {
            Console.WriteLine(message);
            // The stack trace is always an empty string here, whereas Unity passes the stack of
            // the logging call.
            logMessageReceived?.Invoke(message, string.Empty, type);
        }
    }

    public static class Screen
    {
        public static ScreenOrientation orientation { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Log(message?.ToString(), LogType.Log);
        public static void LogError(object message) => Application.Log("ERROR " + message, LogType.Error);

        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Application.Log("ASSERT " + message, LogType.Assert);
            }
        }
    }

    /// <summary>Values kept across launches, in a file in the persistent data folder.</summary>
    public static class PlayerPrefs
    {
        private static string s_path;
        private static Dictionary<string, string> s_values;

        private static Dictionary<string, string> Values
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
                if (path != s_path)
                {
                    s_path = path;
                    s_values = File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();
                }
                return s_values;
            }
        }

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string value) ? value : defaultValue;

        /// <summary>
        /// Each set rewrites the whole file at once, while Unity keeps changes in memory until
        /// PlayerPrefs.Save or the application quits.
        /// </summary>
        public static void SetString(string key, string value)
        {
            Values[key] = value;
            File.WriteAllLines(s_path, s_values.Select(p => p.Key + "\t" + p.Value));
        }

        public static int GetInt(string key, int defaultValue = 0) => int.TryParse(GetString(key, null), out int value) ? value : defaultValue;
        public static void SetInt(string key, int value) => SetString(key, value.ToString());
    }

    public static class Mathf
    {
        /// <summary>
        /// System.Math.Clamp throws ArgumentException when min is greater than max, whereas Unity's
        /// Mathf.Clamp does not throw.
        /// </summary>
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    public static class WWW
    {
        /// <summary>Percent-encodes a URL part, with spaces as '+'.</summary>
        public static string EscapeURL(string s) => Uri.EscapeDataString(s).Replace("%20", "+");
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    /// <summary>Plays named states; every clip is a blank one-second placeholder.</summary>
    public class Animator : Behaviour
    {
        private string m_state;
        private float m_normalizedTime;

        public float speed { get; set; } = 1f;

        public void Play(string stateName) => Play(stateName, -1, 0f);

        /// <summary>
        /// The layer is ignored, because the stub keeps a single state for the whole animator.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            m_state = stateName;
            m_normalizedTime = normalizedTime;
            Debug.Log("Animation " + name + ": " + stateName);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo(m_state, m_normalizedTime);

        internal void Tick(double seconds)
        {
            if (enabled && m_state != null)
            {
                m_normalizedTime += (float)seconds * speed;
            }
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly string m_state;

        public AnimatorStateInfo(string state, float normalizedTime)
        {
            m_state = state;
            this.normalizedTime = normalizedTime;
        }

        public float normalizedTime { get; }
        public bool IsName(string name) => m_state == name;
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        private string m_text;

        public string text
        {
            get => m_text;
            set { m_text = value; Debug.Log("Text " + name + ": " + value); }
        }
    }

    public class Button : Component
    {
        public bool interactable { get; set; } = true;
    }
}
