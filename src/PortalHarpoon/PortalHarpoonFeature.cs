/*
 * Lets the harpoon capture and release creatures through three Harmony patches that share no state
 * of their own; everything lives in the weapon's custom data, written and read by CreatureCapsule.
 * A projectile that a player fires from the harpoon calls Capture when it strikes a living,
 * non-boss tameable and the capsule is empty. While the harpoon is loaded, the local player's
 * block input is turned into a raycast from the camera that picks the spot for Release. The
 * tooltip postfix reads the same data through Describe, and every patch does nothing while
 * PortalHarpoonItem.Enabled is false.
 */
using HarmonyLib;
using UnityEngine;

namespace Belrilor.Features.PortalHarpoon
{
    /// <summary>
    /// The harpoon's behaviours, all Harmony patches; there is no recipe, name or icon patch
    /// in here.
    /// <list type="bullet">
    /// <item>Projectile.OnHit: a tameable creature struck with an empty harpoon is pulled into
    /// the weapon.</item>
    /// <item>Player.SetControls: while a creature is loaded the block input (right click) is
    /// diverted to releasing it, aimed at the surface under the crosshair.</item>
    /// <item>ItemData.GetTooltip: a line telling what the harpoon holds.</item>
    /// </list>
    /// Returning false from the OnHit prefix skips the normal hit for that projectile, which is
    /// destroyed instead.
    /// </summary>
    [HarmonyPatch]
    internal static class PortalHarpoonFeature
    {
        private static bool Enabled => PortalHarpoonItem.Enabled;

        // --- capture -------------------------------------------------------------------------

        [HarmonyPatch(typeof(Projectile), "OnHit")]
        [HarmonyPrefix]
        private static bool Projectile_OnHit_Prefix(
            Projectile __instance, Collider collider, Vector3 hitPoint, Character ___m_owner,
            ItemDrop.ItemData ___m_weapon)
        {
            // Only shots that a player fires from the harpoon are intercepted; returning true
            // leaves the game's own hit handling in place.
            if (!Enabled || collider == null
                || !(___m_owner is Player player) || !PortalHarpoonItem.IsPortalHarpoon(___m_weapon))
            {
                return true;
            }

            GameObject hitObject = Projectile.FindHitObject(collider);
            var creature = hitObject != null ? hitObject.GetComponent<Character>() : null;
            var tameable = creature != null ? creature.GetComponent<Tameable>() : null;
            // Players, bosses, dead creatures and anything without a Tameable fall through to a
            // normal hit.
            if (tameable == null || creature.IsPlayer() || creature.IsBoss() || creature.IsDead())
            {
                return true;
            }
            // A loaded harpoon never overwrites its stored creature: the message shows and the hit
            // goes on as usual.
            if (CreatureCapsule.IsLoaded(___m_weapon))
            {
                player.Message(MessageHud.MessageType.Center, "$msg_portalharpoon_full");
                return true;
            }

            // The name is read before Capture, because Capture destroys the creature's game
            // object.
            string name = tameable.GetHoverName();
            // When Capture returns false it has written nothing to the weapon, so the projectile
            // hits normally.
            if (!CreatureCapsule.Capture(___m_weapon, creature))
            {
                return true;
            }
            player.Message(MessageHud.MessageType.Center, $"{name} $msg_portalharpoon_captured");
            __instance.m_hitEffects.Create(hitPoint, Quaternion.identity);
            // The projectile is removed here, and returning false means the original OnHit does
            // not run for it, so the captured creature takes no hit.
            ZNetScene.instance.Destroy(__instance.gameObject);
            return false;
        }

        // --- release -------------------------------------------------------------------------

        [HarmonyPatch(typeof(Player), "SetControls")]
        [HarmonyPrefix]
        private static void Player_SetControls_Prefix(Player __instance, ref bool block, ref bool blockHold)
        {
            // Only the local player's block presses are looked at; block and blockHold are the
            // incoming values, changed before SetControls uses them.
            if (!Enabled || !block || __instance != Player.m_localPlayer)
            {
                return;
            }
            ItemDrop.ItemData weapon = __instance.GetCurrentWeapon();
            if (!PortalHarpoonItem.IsPortalHarpoon(weapon) || !CreatureCapsule.IsLoaded(weapon))
            {
                return;
            }
            // the loaded harpoon releases instead of blocking
            block = false;
            blockHold = false;
            // Blocking stays suppressed while dead, teleporting, attached, in build mode or
            // attacking; only the release itself is skipped in those states.
            if (__instance.IsDead() || __instance.IsTeleporting() || __instance.IsAttached()
                || __instance.InPlaceMode() || __instance.InAttack())
            {
                return;
            }
            TryRelease(__instance, weapon);
        }

        /// <summary>
        /// The release ray ignores every layer not named here.
        /// </summary>
        private static readonly int ReleaseRayMask = LayerMask.GetMask(
            "Default", "static_solid", "Default_small", "piece", "piece_nonsolid", "terrain", "vehicle");

        private static void TryRelease(Player player, ItemDrop.ItemData weapon)
        {
            GameCamera camera = GameCamera.instance;
            // The ray starts at the camera and follows its forward axis for up to 1000 units, so
            // the spot is whatever surface the view is centred on.
            if (camera == null
                || !Physics.Raycast(camera.transform.position, camera.transform.forward, out RaycastHit hit,
                    1000f, ReleaseRayMask))
            {
                player.Message(MessageHud.MessageType.Center, "$msg_portalharpoon_nospot");
                return;
            }

            // Lifted 0.1 above the hit point so the creature is not spawned inside the surface.
            Vector3 position = hit.point + Vector3.up * 0.1f;
            Vector3 away = player.transform.position - position;
            away.y = 0f;
            // The creature faces the player horizontally: player at (5,0,0) and spot at (0,0,0)
            // give away = (5,0,0), so it looks along +x. Below 0.1 horizontal distance
            // (sqrMagnitude 0.01) the player's own rotation is used.
            Quaternion rotation = away.sqrMagnitude > 0.01f
                ? Quaternion.LookRotation(away.normalized)
                : player.transform.rotation;

            // Describe runs first because a successful Release clears the data it reads.
            string summary = CreatureCapsule.Describe(weapon);
            // A null result means nothing spawned and the harpoon still holds its creature;
            // Release logs missing-prefab and restore failures itself.
            if (CreatureCapsule.Release(weapon, position, rotation) != null)
            {
                player.Message(MessageHud.MessageType.Center, $"{summary} $msg_portalharpoon_released");
            }
        }

        // --- tooltip -------------------------------------------------------------------------

        [HarmonyPatch(typeof(ItemDrop.ItemData), "GetTooltip",
            typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool))]
        [HarmonyPostfix]
        private static void ItemData_GetTooltip_Postfix(
            ItemDrop.ItemData item, bool crafting, ref string __result)
        {
            // Crafting tooltips are left unchanged, so the recipe list never shows the held or
            // empty line.
            if (!Enabled || crafting || !PortalHarpoonItem.IsPortalHarpoon(item))
            {
                return;
            }
            string held = CreatureCapsule.Describe(item);
            string line = held != null
                ? $"<color=#7fd67f>{Localization.instance.Localize("$item_portalharpoon_holds")}: {held}</color>"
                : "<color=#9a9a9a>" + Localization.instance.Localize("$item_portalharpoon_empty") + "</color>";
            // Appended after a blank line, below the game's own tooltip text.
            __result += "\n\n" + line;
        }
    }
}
