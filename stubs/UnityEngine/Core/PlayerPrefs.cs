// Stands in for Unity's UnityEngine.PlayerPrefs: kept in playerprefs.json in the data folder, saved on Save and at quit.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity throws this when a value would go past the preference storage limit; nothing in this
    /// stub throws it, since the Set methods only change the in-memory dictionary.
    /// </summary>
    public class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }

    public static class PlayerPrefs
    {
        static readonly object s_Lock = new object();
        static Dictionary<string, object> s_Values;
        static string s_LoadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (s_Values != null && s_LoadedFrom == path) return s_Values;
                s_Values = new Dictionary<string, object>();
                s_LoadedFrom = path;
                try
                {
                    if (File.Exists(path))
                    {
                        var root = JObject.Parse(File.ReadAllText(path));
                        foreach (var p in root.Properties())
                        {
                            if (!(p.Value is JObject o)) continue;
                            string type = (string)o["type"];
                            JToken v = o["value"];
                            switch (type)
                            {
                                case "int": s_Values[p.Name] = v.Value<int>(); break;
                                case "float": s_Values[p.Name] = v.Value<float>(); break;
                                default: s_Values[p.Name] = v.Value<string>() ?? ""; break;
                            }
                        }
                    }
                }
                catch (Exception e) { Console.Error.WriteLine("PlayerPrefs: could not read " + path + ": " + e.Message); }
                return s_Values;
            }
        }

        public static void SetInt(string key, int value) { lock (s_Lock) Values[key] = value; }
        public static void SetFloat(string key, float value) { lock (s_Lock) Values[key] = value; }
        public static void SetString(string key, string value) { lock (s_Lock) Values[key] = value ?? ""; }

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue)
        {
            lock (s_Lock) return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        }
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue)
        {
            lock (s_Lock) return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue)
        {
            lock (s_Lock) return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        }

        public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) Values.Remove(key); }
        public static void DeleteAll() { lock (s_Lock) Values.Clear(); }

        public static void Save()
        {
            lock (s_Lock)
            {
                var root = new JObject();
                foreach (var kv in Values)
                {
                    string type = kv.Value is int ? "int" : kv.Value is float ? "float" : "string";
                    root[kv.Key] = new JObject { ["type"] = type, ["value"] = JToken.FromObject(kv.Value) };
                }
                try
                {
                    string path = FilePath;
                    string tmp = path + ".tmp";
                    File.WriteAllText(tmp, root.ToString(Formatting.Indented));
                    File.Move(tmp, path, true);
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not save: " + e.Message); }
            }
        }

        internal static void ForgetLoaded() { lock (s_Lock) { s_Values = null; s_LoadedFrom = null; } }
    }
}
