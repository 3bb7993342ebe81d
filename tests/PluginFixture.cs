using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Bootstrap;
using Belrilor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Belrilor.Tests
{
    /// <summary>
    /// Loads the plug-in once for the whole run, as BepInEx does: from a plugins folder under a temporary game root,
    /// with a config file that a player has edited by hand before the load.
    /// </summary>
    public sealed class PluginFixture
    {
        public static readonly List<string> Log = new();

        public readonly string Root = Path.Combine(Path.GetTempPath(), "belrilor-" + Guid.NewGuid().ToString("N"));

        public string ConfigPath => Path.Combine(Root, "BepInEx", "config", BelrilorPlugin.PluginGuid + ".cfg");

        public PluginFixture()
        {
            var plugins = Directory.CreateDirectory(Path.Combine(Root, "BepInEx", "plugins")).FullName;
            File.Copy(typeof(BelrilorPlugin).Assembly.Location, Path.Combine(plugins, "Belrilor.dll"));
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);
            File.WriteAllText(ConfigPath,
                "[FasterCrops]\nSpeedMultiplier = 4\n\n[StationStorage]\nCapacityMultiplier = 50\n");
            BepInEx.Logging.Logger.LineLogged += Log.Add;
            Chainloader.Start(Root);
        }
    }

    [CollectionDefinition("plugin")]
    public sealed class PluginCollection : ICollectionFixture<PluginFixture>
    {
    }
}
