using System.Collections;
using System.Collections.Generic;
using Core.Utils;
using UnityEngine;

namespace Kanga
{
    /// <summary>
    /// One cross-promotion location: its partners and the rules for when it may show. Each rule
    /// compares a count since the location last showed (boots, seconds, other ads), kept across
    /// launches, with its int param. A location that never showed passes them all.
    /// </summary>
    public class CrossPromotionLocation
    {
        public class Partner
        {
            public string name;
            public string url;
            public int clipSeconds;
        }

        private readonly string m_name;
        private readonly Hashtable m_params;
        private readonly List<Partner> m_partners = new List<Partner>();
        private int m_nextPartner;

        public CrossPromotionLocation(string name, Hashtable parameters, Hashtable partners)
        {
            m_name = name;
            m_params = parameters;
            foreach (string partnerName in (ArrayList)parameters["partners"])
            {
                Hashtable partner = (Hashtable)partners[partnerName];
                m_partners.Add(new Partner { name = partnerName, url = (string)partner["url"], clipSeconds = (int)partner["clipSeconds"] });
            }
        }

        public string Name => m_name;

        private bool Shown => PlayerPrefs.GetInt(Key("boot")) > 0;

        private string Key(string count) => "crosspromo_" + m_name + "_" + count;

        /// <summary>
        /// Missing params read as 0.
        /// </summary>
        public int GetIntParam(string name)
        {
            return m_params[name] is int value ? value : 0;
        }

        public bool CanShow()
        {
            return GetIntParam("enabled") != 0 && m_partners.Count > 0;
        }

        public bool CanShow_BootsBetween()
        {
            return !Shown || PlayerPrefs.GetInt(CrossPromotionManager.BOOTS_KEY) - PlayerPrefs.GetInt(Key("boot")) >= GetIntParam("bootsBetween");
        }

        public bool CanShow_TimeBefore()
        {
            return !Shown || Date.GetEpochTime() - SaveDataManager.GetLong(Key("time"), 0) >= GetIntParam("timeBefore");
        }

        public bool CanShow_AdsBetween()
        {
            return !Shown || PlayerPrefs.GetInt(Key("ads")) >= GetIntParam("adsBetween");
        }

        public void IncreaseAdsBetweenCounter()
        {
            PlayerPrefs.SetInt(Key("ads"), PlayerPrefs.GetInt(Key("ads")) + 1);
        }

        /// <summary>
        /// Starts every count again from this show.
        /// </summary>
        public void RegisterShown()
        {
            PlayerPrefs.SetInt(Key("boot"), PlayerPrefs.GetInt(CrossPromotionManager.BOOTS_KEY));
            SaveDataManager.SetLong(Key("time"), Date.GetEpochTime());
            PlayerPrefs.SetInt(Key("ads"), 0);
        }

        /// <summary>
        /// The partners take turns.
        /// </summary>
        public Partner NextPartner()
        {
            return m_partners[m_nextPartner++ % m_partners.Count];
        }
    }
}
