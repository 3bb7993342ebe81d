/*
 * Plugin entry point. Awake publishes the instance, logger and settings through static properties
 * that the feature classes read, patches every Harmony-annotated class in this assembly, then runs
 * the Init methods of three features. OnDestroy removes the patches registered under the plugin
 * id.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using Belrilor.Configuration;
using Belrilor.Features;
using HarmonyLib;
using ServerSync;
using System.Reflection;

namespace Belrilor
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public sealed class BelrilorPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.jalnelia.belrilor";
        public const string PluginName = "belrilor";
        public const string PluginVersion = "1.5.0";

        internal static BelrilorPlugin Instance { get; private set; }
        internal static ManualLogSource Log { get; private set; }
        internal static ModConfig Cfg { get; private set; }

        private Harmony _harmony;

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            // Server should push to clients.
            var sync = new ConfigSync(PluginGuid)
            {
                DisplayName = PluginName,
                CurrentVersion = PluginVersion,
                MinimumRequiredVersion = PluginVersion,
                ModRequired = false
            };

            // Cfg must be set before the Init calls below, because they subscribe to its entries.
            Cfg = new ModConfig(Config, sync);

            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll(Assembly.GetExecutingAssembly());

            InstantRested.Init();
            FloatingDrops.Init();
            BiggerStacks.Init();
            Log.LogInfo($"{PluginName} {PluginVersion} loaded");
        }

        private void OnDestroy()
        {
            // _harmony is null if Awake threw before creating it.
            _harmony?.UnpatchSelf();
        }
    }
}
