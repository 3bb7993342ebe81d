using HarmonyLib;

namespace Belrilor.Features;

[HarmonyPatch]
internal static class RequireMod
{
    // Runs first so the flag is set before the connection is handled.
    [HarmonyPatch(typeof(ZNet), nameof(ZNet.OnNewConnection))]
    [HarmonyPrefix]
    [HarmonyPriority(Priority.First)]
    private static void Prefix(ZNet __instance)
    {
        // Only a server requires the add-on; on a client the flag is always false.
        BelrilorPlugin.Cfg.Sync.ModRequired =
            BelrilorPlugin.Cfg.RequireMod.Value && __instance.IsServer();
    }
}
