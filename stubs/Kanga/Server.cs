// Stand-in for the game server client (Kanga.Server). It reaches no server and answers from this
// machine: a new version is the first launch of an Application.version other than the one saved
// by the launch before.
using UnityEngine;

namespace Kanga
{
    public class Server
    {
        public class Auth
        {
            public string authGameEditionVersion;
        }

        private static Server s_instance;

        public static Server Instance => s_instance ?? (s_instance = new Server());

        public bool IsNewVersion { get; }
        public Auth AuthDetails { get; }

        private Server()
        {
            string lastVersion = PlayerPrefs.GetString("server_last_version", null);
            IsNewVersion = lastVersion != null && lastVersion != Application.version;
            PlayerPrefs.SetString("server_last_version", Application.version);
            AuthDetails = new Auth { authGameEditionVersion = Application.version };
        }
    }
}
