/*
 * Hooks the feature into the game: the console commands are registered after the terminal
 * initializes and the network handlers after the game starts, while Enabled rereads the config on
 * every access.
 */
using HarmonyLib;

namespace Belrilor.Features.ItemFinder
{
    [HarmonyPatch]
    internal static class ItemFinderFeature
    {
        internal static bool Enabled => BelrilorPlugin.Cfg.ItemFinderEnabled.Value;

        [HarmonyPatch(typeof(Terminal), "InitTerminal")]
        [HarmonyPostfix]
        private static void Terminal_InitTerminal_Postfix()
        {
            Commands.Register();
        }

        [HarmonyPatch(typeof(Game), "Start")]
        [HarmonyPostfix]
        private static void Game_Start_Postfix()
        {
            SearchNetwork.Register();
        }
    }
}
