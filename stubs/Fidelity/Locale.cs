// Stand-in for Fidelity's localization: Locale.GetString looks a key up in the strings table that ships
// with the code (Localization/strings.tsv beside the program: key<TAB>text per line); an unknown key
// is returned as it is. LocalizedText shows such a string in the TMP text on its GameObject.
using System;
using System.Collections.Generic;
using System.IO;

namespace Fidelity.Localization
{
    public class Locale
    {
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public Locale()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Localization", "strings.tsv");
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0) strings[line.Substring(0, tab)] = line.Substring(tab + 1);
            }
        }

        public string GetString(string key) => strings.TryGetValue(key, out string text) ? text : key;
    }
}

namespace Fidelity.Localization
{
    using Fidelity.Singleton;
    using TMPro;
    using UnityEngine;

    /// <summary>Shows a localized string in the TMP text on its GameObject.</summary>
    public class LocalizedText : MonoBehaviour
    {
        public void ShowString(string key)
        {
            GetComponent<TMP_Text>().text = Singleton<Locale>.Instance.GetString(key);
        }
    }
}
