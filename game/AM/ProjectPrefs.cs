/*
 * A key-value store with a static PlayerPrefs-style API. Its values are kept as strings in a
 * serialized list, sorted by key, on a ScriptableObject. The instance is loaded lazily from
 * Resources, or created empty in memory when no asset is found. Lookups, inserts and removals all
 * binary-search the list by key. Setters store values with ToString, and typed getters parse them
 * back, returning the default when the key is missing or the value is empty.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace AM
{
    public sealed class ProjectPrefs : ScriptableObject
    {
        #region Types

        /// <summary>
        /// Entries compare by Key only, so a probe built from just a key finds the matching entry
        /// through BinarySearch.
        /// </summary>
        [Serializable]
        private class Entry : IComparable<Entry>
        {
            public string Key = string.Empty;
            public string Value;

            public Entry(string key)
            {
                Key = key;
            }

            public Entry(string key, string value)
            {
                Key = key;
                Value = value;
            }

            public int CompareTo(Entry other)
            {
                return Key.CompareTo(other.Key);
            }
        }

        #endregion

        #region Properties

        private static ProjectPrefs Instance
        {
            get
            {
                // The UnityEngine.Object bool check also treats a destroyed instance as missing,
                // so it gets reloaded.
                if (s_Instance) // Faster check first.
                {
                    return s_Instance;
                }

                s_Instance = CreateInstance();

                return s_Instance;
            }
        }

        #endregion

        #region Public methods

        public static void DeleteAll()
        {
            Instance.Clear();
        }

        public static void DeleteKey(string key)
        {
            Instance.RemoveEntry(key);
        }

        public static bool GetBool(string key)
        {
            return GetBool(key, false);
        }

        public static bool GetBool(string key, bool defaultValue)
        {
            Entry entry = Instance.FindEntry(key);
            if (entry != null && !string.IsNullOrEmpty(entry.Value))
            {
                // bool.Parse throws FormatException if the stored text is not "True" or "False",
                // for example a value written by SetString.
                return bool.Parse(entry.Value);
            }

            return defaultValue;
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0.0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            Entry entry = Instance.FindEntry(key);
            if (entry != null && !string.IsNullOrEmpty(entry.Value))
            {
                // Both this parse and the ToString in SetFloat use the current culture.
                return float.Parse(entry.Value);
            }

            return defaultValue;
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            Entry entry = Instance.FindEntry(key);
            if (entry != null && !string.IsNullOrEmpty(entry.Value))
            {
                return int.Parse(entry.Value);
            }

            return defaultValue;
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            Entry entry = Instance.FindEntry(key);
            // Unlike the typed getters, this returns the stored value even when it is null or
            // empty; the default is used only when the key is missing.
            if (entry != null)
            {
                return entry.Value;
            }

            return defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Instance.FindEntry(key) != null;
        }

        public static void SetBool(string key, bool value)
        {
            Instance.SetEntry(key, value.ToString());
        }

        public static void SetFloat(string key, float value)
        {
            Instance.SetEntry(key, value.ToString());
        }

        public static void SetInt(string key, int value)
        {
            Instance.SetEntry(key, value.ToString());
        }

        public static void SetString(string key, string value)
        {
            Instance.SetEntry(key, value);
        }

        #endregion

        #region Private methods

        private static ProjectPrefs CreateInstance()
        {
            // The Resources path corresponds to the asset at
            // Assets/Resources/AM/ProjectPrefs.asset.
            ProjectPrefs instance = Resources.Load<ProjectPrefs>(ResourcesPath);
            if (instance)
            {
                return instance;
            }

            // With no asset found, an empty in-memory instance is used.
            instance = CreateInstance<ProjectPrefs>();

            return instance;
        }

        private void SetEntry(string key, string value)
        {
            int index = m_Entries.BinarySearch(new Entry(key));
            if (index < 0)
            {
                // A missing key makes BinarySearch return the complement of its insertion index.
                // For example, with keys "a" and "c", setting "b" returns ~1, which becomes index
                // 1, so the list stays sorted.
                index = ~index;
                m_Entries.Insert(index, new Entry(key, value));
            }
            else
            {
                m_Entries[index].Value = value;
            }

            Save();
        }

        private Entry FindEntry(string key)
        {
            // BinarySearch needs the list sorted by key. SetEntry keeps it sorted by inserting
            // only at the index the search returns.
            int index = m_Entries.BinarySearch(new Entry(key));
            if (index < 0)
            {
                return null;
            }

            return m_Entries[index];
        }

        private void RemoveEntry(string key)
        {
            int index = m_Entries.BinarySearch(new Entry(key));
            if (index < 0)
            {
                return;
            }

            m_Entries.RemoveAt(index);
            Save();
        }

        private void Clear()
        {
            m_Entries.Clear();
            Save();
        }

        private void Save()
        {
        }

        #endregion

        #region Fields

        /// <summary>
        /// Serialized, so the sorted entries are kept in the asset.
        /// </summary>
        [SerializeField]
        private List<Entry> m_Entries = new List<Entry>();

        #endregion

        #region Static

        private const string ResourcesPath = "AM/ProjectPrefs";
        private const string AssetsDirectory = "Assets/Resources/AM";
        private const string AssetsPath = AssetsDirectory + "/ProjectPrefs.asset";

        private static ProjectPrefs s_Instance;

        #endregion
    }
}
