/*
 * Builds the string table lazily on the first Get and reuses it for every later call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Core.Localisation
{
    /// <summary>
    /// The game's strings, from Resources/Text/Strings: one "key=text" a line.
    /// </summary>
    public static class TextManager
    {
        private static Dictionary<string, string> s_strings;

        public static string Get(string key)
        {
            if (s_strings == null)
            {
                // Each line splits at its first '=' only, so the text may itself contain '='.
                // Lines without one are dropped, and a key repeated in the file makes ToDictionary
                // throw.
                s_strings = Resources.Load<TextAsset>("Text/Strings").text.Split('\n')
                    .Select(l => l.Split('=', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0].Trim(), p => p[1].Trim());
            }
            // An unknown key comes back as itself, so Get("missing") returns "missing".
            return s_strings.TryGetValue(key, out string text) ? text : key;
        }
    }
}
