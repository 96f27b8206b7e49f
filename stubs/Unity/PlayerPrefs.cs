// Stand-in for Unity's PlayerPrefs: settings kept in memory for the whole process, as they would stay on
// the device between scenes; nothing is written to disk.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0)
        {
            lock (ints) return ints.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            lock (ints) ints[key] = value;
        }

        public static bool HasKey(string key)
        {
            lock (ints) return ints.ContainsKey(key);
        }

        /// <summary>Host part: forgets every setting.</summary>
        public static void DeleteAll()
        {
            lock (ints) ints.Clear();
        }

        /// <summary>Unity writes the settings to disk here; in memory they are already kept.</summary>
        public static void Save() { }
    }
}
