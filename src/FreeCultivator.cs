using System.Collections.Generic;
using HarmonyLib;

namespace Belrilor.Features
{
    /// <summary>
    /// Placing with one of the configured tools in hand costs no stamina, and the cultivator loses
    /// no durability when it is used.
    /// </summary>
    [HarmonyPatch]
    internal static class FreeCultivator
    {
        private static readonly HashSet<string> s_tools = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        private static bool s_freeToolInUse;

        private static string s_toolsSource;

        private static bool IsFreeTool(ItemDrop.ItemData item)
        {
            if (item == null || !BelrilorPlugin.Cfg.FreeCultivatorEnabled.Value)
                return false;

            // Reuse the set while the setting has not changed, because this runs on every
            // UpdatePlacement and a set built per frame would be needless garbage.
            string value = BelrilorPlugin.Cfg.FreeCultivatorTools.Value ?? "";
            // A reference or value change of the setting string rebuilds the set; an empty setting
            // leaves the set empty, so no tool is free.
            if (value != s_toolsSource)
            {
                s_tools.Clear();
                foreach (string name in value.Split(','))
                {
                    string trimmed = name.Trim();
                    if (trimmed.Length > 0)
                        s_tools.Add(trimmed);
                }
                s_toolsSource = value;
            }

            // Tool names are matched against the drop prefab's name, ignoring case.
            return item.m_dropPrefab != null && s_tools.Contains(item.m_dropPrefab.name);
        }

        [HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacement))]
        [HarmonyPrefix]
        private static void UpdatePlacement_Prefix(Player __instance)
        {
            // The flag is set only for the span of UpdatePlacement, so stamina checks elsewhere
            // are unaffected.
            s_freeToolInUse = IsFreeTool(__instance.RightItem);
        }

        [HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacement))]
        [HarmonyPostfix]
        private static void UpdatePlacement_Postfix()
        {
            s_freeToolInUse = false;
        }

        [HarmonyPatch(typeof(Player), nameof(Player.GetBuildStamina))]
        [HarmonyPostfix]
        private static void GetBuildStamina_Postfix(ref float __result)
        {
            if (s_freeToolInUse)
                __result = 0f;
        }

        [HarmonyPatch(typeof(Player), nameof(Player.GetPlaceDurability))]
        [HarmonyPostfix]
        private static void GetPlaceDurability_Postfix(ItemDrop.ItemData tool, ref float __result)
        {
            // Durability is waived only for the prefab named exactly Cultivator, whatever the tool
            // list holds.
            if (BelrilorPlugin.Cfg.FreeCultivatorEnabled.Value && tool?.m_dropPrefab != null && tool.m_dropPrefab.name == "Cultivator")
                __result = 0f;
        }

        /// <summary>
        /// While a free tool is placing, every stamina check passes.
        /// </summary>
        [HarmonyPatch(typeof(Player), nameof(Player.HaveStamina))]
        [HarmonyPrefix]
        private static bool HaveStamina_Prefix(ref bool __result)
        {
            if (!s_freeToolInUse)
                return true;
            __result = true;
            // Skips the original check entirely while a free tool places.
            return false;
        }
    }
}
