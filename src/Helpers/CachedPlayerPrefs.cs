/*
 * Keeps every preference write in the Pending dictionary as a string and hands them to PlayerPrefs
 * only when Flush runs. The typed getters all go through Get, which looks in Pending before
 * PlayerPrefs, so a value set earlier is read back before it is flushed. The typed setters only
 * store text, so nothing reaches disk until Flush.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Galbetro.Helpers
{
    /// <summary>
    /// Holds preference writes in memory; Flush hands them to PlayerPrefs and saves. Reads see the
    /// pending writes first.
    /// </summary>
    public static class CachedPlayerPrefs
    {
        private static readonly Dictionary<string, string> Pending = new Dictionary<string, string>();

        private static string Get(string key, string defaultValue)
        {
            string value;

            // A pending write wins over the saved value, so a Set followed by a Get returns the
            // new value even before Flush.
            if (Pending.TryGetValue(key, out value))
                return value;

            return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : defaultValue;
        }

        public static int GetInt(string key, int defaultValue)
        {
            // Every value is stored as text and parsed back, so a key must be read with a type
            // that can parse what was written: a long beyond the int range read with GetInt makes
            // int.Parse throw.
            return int.Parse(Get(key, defaultValue.ToString()));
        }

        public static void SetInt(string key, int value)
        {
            Pending[key] = value.ToString();
        }

        public static long GetLong(string key, long defaultValue)
        {
            return long.Parse(Get(key, defaultValue.ToString()));
        }

        public static void SetLong(string key, long value)
        {
            Pending[key] = value.ToString();
        }

        public static bool GetBool(string key, bool defaultValue)
        {
            // Stored as 1 or 0; any nonzero stored int reads back as true.
            return GetInt(key, defaultValue ? 1 : 0) != 0;
        }

        public static void SetBool(string key, bool value)
        {
            SetInt(key, value ? 1 : 0);
        }

        public static void Flush()
        {
            foreach (var pair in Pending)
            {
                // Every value goes in with SetString, matching the GetString in Get.
                PlayerPrefs.SetString(pair.Key, pair.Value);
            }

            // Cleared after copying, so a later Flush does not write the same values again.
            Pending.Clear();

            PlayerPrefs.Save();
        }
    }
}
