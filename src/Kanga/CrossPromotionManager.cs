using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core.Utils;
using Kanga.Utils;
using UnityEngine;

namespace Kanga
{
    /// <summary>
    /// The cross-promotion locations and partners, from Resources/Data/CrossPromotion (what the game
    /// server sends). Counts the boots that the locations' rules read.
    /// </summary>
    public class CrossPromotionManager : MonoSingleton<CrossPromotionManager>
    {
        internal const string BOOTS_KEY = "crosspromo_boots";

        private Dictionary<string, CrossPromotionLocation> m_locations;

        protected override void Init()
        {
            PlayerPrefs.SetInt(BOOTS_KEY, PlayerPrefs.GetInt(BOOTS_KEY) + 1);
            Hashtable data = (Hashtable)JSON.JsonDecode(Resources.Load<TextAsset>("Data/CrossPromotion").text);
            Hashtable partners = (Hashtable)data["partners"];
            m_locations = ((Hashtable)data["locations"]).Cast<DictionaryEntry>()
                .ToDictionary(e => (string)e.Key, e => new CrossPromotionLocation((string)e.Key, (Hashtable)e.Value, partners));
        }

        /// <summary>
        /// Null for a location that the data does not hold.
        /// </summary>
        public CrossPromotionLocation GetLocationSettings(string location)
        {
            return location != null && m_locations.TryGetValue(location, out CrossPromotionLocation settings) ? settings : null;
        }

        public bool CanShowCrossPromotionAtLocation(string location)
        {
            CrossPromotionLocation settings = GetLocationSettings(location);
            return settings != null && settings.CanShow();
        }
    }
}
