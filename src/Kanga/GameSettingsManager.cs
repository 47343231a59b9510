/*
 * Defines the settings object tree with its default values, and a singleton that owns one instance
 * of it. GetGameSettings hands back that same instance every time, so all callers share the same
 * values. In Start, which Unity runs after Awake, the manager raises GameSettingsUpdated to tell
 * listeners the settings can be read.
 */
using System;
using Core.Utils;

namespace KangaObjects
{
    /// <summary>
    /// Game settings that the game server sends, with working defaults.
    /// </summary>
    public class GameSettings
    {
        public class CrossPromotionSettings
        {
            public bool noAdsGivesBootAds = false;
        }

        public class RatingsSettings
        {
            public int ratingSessionsSinceUpdate = 3;
            public int ratingsessionsSinceNotNow = 3;
            public int ratingTimesHighScoreBeaten = 2;
            public int ratingChallenges = 2;
            public int ratingReviewThreshold = 3;
        }

        public class Links
        {
            public string appstoreAndroidURL = "https://example.com/store/android/racing-game";
            public string appstoreIOSURL = "https://example.com/store/ios/racing-game";
            public string appstoreURL = "https://example.com/store/racing-game";
        }

        public CrossPromotionSettings crossPromotionSettings = new CrossPromotionSettings();
        public RatingsSettings ratingsSettings = new RatingsSettings();
        public Links links = new Links();
    }
}

namespace Kanga
{
    public static class KangaEvents
    {
        public static event Action GameSettingsUpdated;

        public static void SendGameSettingsUpdated() => GameSettingsUpdated?.Invoke();
    }

    /// <summary>
    /// Holds the game settings; GameSettingsUpdated is raised once they are in, a frame after start.
    /// </summary>
    public class GameSettingsManager : MonoSingleton<GameSettingsManager>
    {
        /// <summary>
        /// Readonly and created together with the manager, so the settings are never null. They
        /// hold the class defaults until some caller changes their fields.
        /// </summary>
        private readonly KangaObjects.GameSettings m_settings = new KangaObjects.GameSettings();

        protected override void Start()
        {
            base.Start();
            // Raised once per manager, because Unity calls Start once per component. A listener
            // that subscribes after this point misses it.
            KangaEvents.SendGameSettingsUpdated();
        }

        public KangaObjects.GameSettings GetGameSettings()
        {
            return m_settings;
        }
    }
}
