// Replacement for BepInEx's Paths: the plugins and config folders under the game root.
namespace BepInEx
{
    public static class Paths
    {
        public static string PluginPath { get; internal set; }

        public static string ConfigPath { get; internal set; }
    }
}
