/*
 * Checks how the plugin loads, using the shared PluginFixture passed in through the constructor.
 * One test checks the load log line, the patch count, the static initializers and the config file
 * text. Another sets two entries and reads them back from disk through a second ConfigFile. The
 * last test destroys the plugin's GameObject and checks that only its own Harmony patches go. It
 * then loads a fresh instance in its finally block, so later tests in the collection still run
 * against a patched game.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class LoadingTests
    {
        private readonly PluginFixture _fixture;

        public LoadingTests(PluginFixture fixture) => _fixture = fixture;

        [Fact]
        public void LoadsPatchesAndWritesItsConfig()
        {
            Assert.Contains("[Info:belrilor] belrilor 1.5.0 loaded", PluginFixture.Log);
            // Only log lines written before the first line ending in " loaded" are scanned, so
            // warnings logged later cannot fail this check.
            Assert.DoesNotContain(PluginFixture.Log.TakeWhile(l => !l.EndsWith(" loaded")),
                l => l.StartsWith("[Warning") || l.StartsWith("[Error"));

            // Patches are counted only when this plugin's GUID is among their owners, so patches
            // made by any other Harmony id do not change the count of 54.
            var patched = Harmony.GetAllPatchedMethods()
                .Where(m => Harmony.GetPatchInfo(m).Owners.Contains(BelrilorPlugin.PluginGuid)).ToList();
            Assert.Equal(54, patched.Count);
            // Forces every type's static initializer to run; one that throws makes
            // RunClassConstructor throw and fails the test here.
            foreach (var type in typeof(BelrilorPlugin).Assembly.GetTypes())
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }

            var file = File.ReadAllText(_fixture.ConfigPath);
            // Reads every private instance field of ModConfig through reflection and keeps only
            // the ConfigEntryBase values, so each bound entry counts toward the 43.
            var entries = typeof(Configuration.ModConfig).GetFields(System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.NonPublic)
                .Select(p => p.GetValue(BelrilorPlugin.Cfg)).OfType<ConfigEntryBase>().ToList();
            Assert.Equal(43, entries.Count);
            foreach (var entry in entries)
            {
                Assert.Contains($"[{entry.Section}]", file);
                // Only the first line of a multi-line description is matched, because BepInEx
                // writes each following line as its own "## " comment line.
                Assert.Contains($"## {entry.Description.Description.Split('\n')[0]}", file);
                // The leading newline anchors the key at the start of a line, so a key cannot
                // match as the tail of a longer one.
                Assert.Contains($"\n{entry.Key} = ", file);
            }

            // Matches the exact block BepInEx writes for an entry with default 1 and an acceptable
            // range of 0 to 100.
            Assert.Contains("# Default value: 1\n# Acceptable value range: From 0 to 100\nDelay = 1", file);
        }

        [Fact]
        public void ReadsEditedValuesAndRoundTripsThem()
        {
            var cfg = BelrilorPlugin.Cfg;
            Assert.Equal(4f, cfg.FasterCropsSpeedMultiplier.Value);
            Assert.Equal(10, cfg.StationStorageCapacityMultiplier.Value);

            var raised = 0;
            var (oldColor, oldPin) = (cfg.DeathMessagesColor.Value, cfg.ItemFinderPinIcon.Value);
            cfg.DeathMessagesColor.SettingChanged += (_, _) => raised++;
            try
            {
                cfg.DeathMessagesColor.Value = new Color(0.2f, 0.4f, 0.6f, 1f);
                cfg.ItemFinderPinIcon.Value = Minimap.PinType.Icon2;
                // The handler is attached only to the colour entry, so setting the pin icon adds
                // nothing and the count stays at one.
                Assert.Equal(1, raised);

                // A second ConfigFile on the same path reads what was saved to disk. With
                // SaveOnConfigSet off, its Bind calls cannot rewrite the file, and Bind returns
                // the stored value rather than the default passed in.
                var reread = new ConfigFile(_fixture.ConfigPath, false) { SaveOnConfigSet = false };
                var color = reread.Bind("DeathMessages", "Color", Color.white, null).Value;
                // Each channel is rounded to two places, because the colour goes through its text
                // form in the file and may not come back bit-exact.
                Assert.Equal((0.2f, 0.4f, 0.6f), ((float)Math.Round(color.r, 2), (float)Math.Round(color.g, 2),
                    (float)Math.Round(color.b, 2)));
                Assert.Equal(Minimap.PinType.Icon2, reread.Bind("ItemFinder", "PinIcon", Minimap.PinType.Icon0, null).Value);
            }
            finally
            {
                (cfg.DeathMessagesColor.Value, cfg.ItemFinderPinIcon.Value) = (oldColor, oldPin);
            }
        }

        [Fact]
        public void DestroyingThePluginRemovesOnlyItsPatches()
        {
            var target = AccessTools.Method(typeof(Plant), nameof(Plant.GetGrowTime));
            var other = new Harmony("other.plugin");
            other.Patch(target, postfix: new HarmonyMethod(typeof(LoadingTests), nameof(OtherPostfix)));
            try
            {
                // Destroying the plugin's GameObject must take away its own patch on GetGrowTime
                // and leave the postfix owned by "other.plugin" in place.
                UnityEngine.Object.Destroy(Chainloader.PluginInfos[BelrilorPlugin.PluginGuid].Instance.gameObject);
                Assert.Equal(new[] { "other.plugin" }, Harmony.GetPatchInfo(target).Owners);
            }
            finally
            {
                other.UnpatchAll("other.plugin");
                // Load it again, so the tests after this one run against the patched game.
                new GameObject("reloaded").AddComponent(typeof(BelrilorPlugin));
            }

            // The fresh instance created in finally has patched the method again.
            Assert.Contains(BelrilorPlugin.PluginGuid, Harmony.GetPatchInfo(target).Owners);
        }

        private static void OtherPostfix()
        {
        }
    }
}
