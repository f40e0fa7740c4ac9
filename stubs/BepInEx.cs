// Stand-in for the BepInEx plug-in loader: only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public string GUID;

        /// <summary>
        /// Name and version are dropped in this stub, unlike BepInEx, which keeps them in the
        /// plug-in's metadata.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) => GUID = guid;
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin p = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile("BepInEx/config/" + p.GUID + ".cfg");
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value;
    }

    public class ConfigFile
    {
        private string path;

        public ConfigFile(string path) => this.path = path;

        // Reads "key = value" under [section], or writes it there with its description.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Each call rereads the file and returns a new entry, unlike BepInEx, which loads it
            // once and reuses an entry bound before.
            ConfigEntry<T> entry = new ConfigEntry<T> { Value = defaultValue };
            List<string> lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
            int end = lines.IndexOf("[" + section + "]") + 1;
            if (end == 0)
            {
                lines.Add("[" + section + "]");
                end = lines.Count;
            }
            for (; end < lines.Count && !lines[end].StartsWith("["); end++)
            {
                if (lines[end].Split('=')[0].Trim() == key)
                {
                    string text = lines[end].Split('=').Last().Trim();
                    try
                    {
                        entry.Value = (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
                    }
                    catch
                    {
                        // A value that does not parse keeps the default.
                    }
                    return entry;
                }
            }
            lines.InsertRange(end, new[] { "# " + description, key + " = " + Convert.ToString(defaultValue, CultureInfo.InvariantCulture) });
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
            return entry;
        }
    }
}
