// Replacement for BepInEx's Chainloader: loads the plug-in assemblies and puts each plug-in on its own GameObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        public static void Start(string gameRoot)
        {
            Paths.PluginPath = Path.Combine(gameRoot, "BepInEx", "plugins");
            Paths.ConfigPath = Path.Combine(gameRoot, "BepInEx", "config");
            Directory.CreateDirectory(Paths.PluginPath);
            var log = new ManualLogSource("BepInEx");

            foreach (string file in Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories))
            {
                foreach (Type type in Load(file).GetTypes().Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(BaseUnityPlugin)) && t.IsDefined(typeof(BepInPlugin))))
                {
                    BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
                    // One failing plug-in must not stop the others, as in BepInEx.
                    try
                    {
                        var plugin = (BaseUnityPlugin)new GameObject(metadata.GUID).AddComponent(type);
                        PluginInfos[metadata.GUID] = new PluginInfo { Metadata = metadata, Instance = plugin };
                    }
                    catch (Exception e)
                    {
                        log.LogError($"Error loading [{metadata.Name} {metadata.Version}]: {e}");
                    }
                }
            }
        }

        // A host that references the plug-in may have loaded it already; a second copy would have its own statics.
        private static Assembly Load(string file)
        {
            string name = AssemblyName.GetAssemblyName(file).Name;
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.LoadFrom(file);
        }
    }
}
