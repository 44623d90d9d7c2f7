// Stand-in for BepInEx, the plugin loader, which no registry serves: only the members that the plugin
// names. The host fills Chainloader.PluginInfos and adds the plugin to a GameObject, as the chainloader does.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BepInEx
{
    public class BaseUnityPlugin : MonoBehaviour
    {
        protected Logging.ManualLogSource Logger { get; } = new();
    }

    public class PluginInfo { }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInProcess(string ProcessName) : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency(string DependencyGUID, BepInDependency.DependencyFlags Flags) : Attribute
    {
        public enum DependencyFlags { SoftDependency = 2 }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>The loaded plugins, by GUID.</summary>
        public static readonly Dictionary<string, PluginInfo> PluginInfos = new();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource { }
}
