using HarmonyLib;
using UnityEngine;

namespace Belrilor.Features
{
    // Keeps the wind within a configured angle of the heading of the ship the
    // local player is on. Affects this client only.
    [HarmonyPatch(typeof(EnvMan), nameof(EnvMan.SetTargetWind))]
    internal static class FairWinds
    {
        /// <summary>
        /// Distance from the world centre on the XZ plane, used with the edge-of-world width below.
        /// </summary>
        private const float WorldRadius = 10500f;

        [HarmonyPrefix]
        private static void Prefix(EnvMan __instance, ref Vector3 dir)
        {
            if (!BelrilorPlugin.Cfg.FairWindsEnabled.Value) return;
            // Debug wind set by the game is never overridden.
            if (__instance.m_debugWind) return;

            Player player = Player.m_localPlayer;
            if (player == null || player.InInterior()) return;

            // Beyond this radius the game's own edge wind applies, so it is not redirected.
            if (Utils.LengthXZ(player.transform.position) > WorldRadius - __instance.m_edgeOfWorldWidth)
                return; // leave the wind alone near the world edge

            Ship ship = Ship.GetLocalShip();
            if (ship == null) return;

            Vector3 forward = ship.transform.forward;
            forward.y = 0f;
            // A ship facing almost straight up or down has no usable horizontal heading.
            if (forward.sqrMagnitude < 0.0001f) return;
            forward.Normalize();

            float maxAngle = BelrilorPlugin.Cfg.FairWindsMaxWindAngle.Value;
            float angle = Vector3.SignedAngle(forward, dir, Vector3.up);
            if (Mathf.Abs(angle) > maxAngle)
            {
                // Clamps to the nearer edge of the allowed cone, so wind at 120° with a 45° limit
                // becomes 45° on the same side. This builds from the unit forward vector, so the
                // result has length 1 and is not scaled to the original dir.
                dir = Quaternion.AngleAxis(Mathf.Sign(angle) * maxAngle, Vector3.up) * forward;
            }
        }
    }
}
