// Stand-in for the BepInEx plugin loader: the plugin base class, its attribute and settings kept in
// memory (the loader would keep them in a file). The host adds the plugin as a component.
using System;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
        }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; } = new ConfigFile();
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            new ConfigEntry<T> { Value = defaultValue };
    }

    // Read live: a change takes effect on the next frame.
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}
