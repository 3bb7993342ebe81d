using HarmonyLib;
using UnityEngine;

namespace Belrilor.Features
{
    /// <summary>
    /// Shortens the delay before the resting effect turns into "Rested" to the configured value
    /// while the toggle is on, and puts the game's own delay back while it is off.
    /// </summary>
    [HarmonyPatch]
    internal static class InstantRested
    {
        // Used when the object database is not loaded yet.
        private const float FallbackVanillaDelay = 20f;

        internal static void Init()
        {
            // Either setting changing re-applies the delay to a rest already in progress.
            BelrilorPlugin.Cfg.InstantRestedEnabled.SettingChanged += (_, __) => ApplyToLocalPlayer();
            BelrilorPlugin.Cfg.InstantRestedDelay.SettingChanged += (_, __) => ApplyToLocalPlayer();
        }

        /// <summary>
        /// Every resting effect gets the delay when it is set up.
        /// </summary>
        [HarmonyPatch(typeof(SE_Cozy), nameof(SE_Cozy.Setup))]
        [HarmonyPostfix]
        private static void SE_Cozy_Setup_Postfix(SE_Cozy __instance)
        {
            Apply(__instance);
        }

        /// <summary>
        /// Covers a local player who is already resting when the setting changes: nothing re-runs
        /// Setup for their current effect.
        /// </summary>
        private static void ApplyToLocalPlayer()
        {
            Player player = Player.m_localPlayer;
            if (player == null)
                return;

            // Only the local player is updated; other players' effects run on their own clients.
            StatusEffect se = player.GetSEMan().GetStatusEffect(SEMan.s_statusEffectResting);
            if (se is SE_Cozy cozy)
                Apply(cozy);
        }

        private static void Apply(SE_Cozy se)
        {
            // Only the resting effect itself gets the short delay.
            if (se.NameHash() != SEMan.s_statusEffectResting)
                return;
            se.m_delay = BelrilorPlugin.Cfg.InstantRestedEnabled.Value
                ? BelrilorPlugin.Cfg.InstantRestedDelay.Value
                : VanillaDelay();
        }

        /// <summary>
        /// The live prefab, not a constant, so the toggle-off state returns to the delay the game
        /// actually uses.
        /// </summary>
        private static float VanillaDelay()
        {
            // Read from the database's resting effect, which this patch never changes because
            // Setup runs on instances.
            if (ObjectDB.instance != null && ObjectDB.instance.GetStatusEffect(SEMan.s_statusEffectResting) is SE_Cozy info)
                return info.m_delay;
            return FallbackVanillaDelay;
        }
    }
}
