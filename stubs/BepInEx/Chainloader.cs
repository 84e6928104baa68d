// Plain stand-in for BepInEx's Chainloader: the list of loaded plug-ins by GUID.
using System.Collections.Generic;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}
