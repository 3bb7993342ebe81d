using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Belrilor.Features
{
    /// <summary>
    /// Gives world-dropped items a Floating component, so they settle on the water instead of
    /// sinking to the seabed. The component is added when an item wakes, and to every loaded item
    /// whenever the toggle changes; turning the toggle off removes only the components added here.
    /// </summary>
    [HarmonyPatch]
    internal static class FloatingDrops
    {
        private static readonly AccessTools.FieldRef<ItemDrop, Floating> CachedFloating =
            AccessTools.FieldRefAccess<ItemDrop, Floating>("m_floating");

        // Every loaded ItemDrop. Reaching it through this is what lets the toggle reach the items
        // already out in the world without searching the scene for them.
        private static readonly FieldInfo LoadedItems = AccessTools.Field(typeof(ItemDrop), nameof(ItemDrop.s_instances));

        internal static void Init()
        {
            // Subscribed once at startup; each change re-applies to every loaded item, adding or
            // removing components.
            BelrilorPlugin.Cfg.FloatingDropsEnabled.SettingChanged += (_, __) => ApplyToLoadedItems();
        }

        [HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.Awake))]
        [HarmonyPostfix]
        private static void ItemDrop_Awake_Postfix(ItemDrop __instance)
        {
            // A freshly woken item has not touched water yet, so it gets no liquid level seeding.
            Apply(__instance, seedLiquidLevel: false);
        }

        /// <summary>
        /// Brings every item that is already loaded on this client in line with the setting.
        /// </summary>
        private static void ApplyToLoadedItems()
        {
            // Reflection returns null if the field is absent or of another type, and the method
            // then does nothing.
            List<ItemDrop> items = LoadedItems.GetValue(null) as List<ItemDrop>;
            if (items == null)
                return;
            for (int i = 0; i < items.Count; i++)
                Apply(items[i], seedLiquidLevel: true);
        }

        private static void Apply(ItemDrop item, bool seedLiquidLevel)
        {
            if (item == null)
                return;

            Floating existing = item.GetComponent<Floating>();
            // A Floating already on the prefab is never counted as ours, so turning the toggle off
            // leaves it alone.
            bool added = existing != null && AddedByUs(item);

            if (!BelrilorPlugin.Cfg.FloatingDropsEnabled.Value)
            {
                // Only take back what we gave out: an item whose prefab carries its own Floating
                // keeps it.
                if (added)
                {
                    UnityEngine.Object.Destroy(existing);
                    // The item's cached reference is cleared too, so it does not keep pointing at
                    // a destroyed component.
                    CachedFloating(item) = null;
                }
                return;
            }

            // An existing Floating is never doubled, and items that cannot float are skipped.
            if (existing != null || !CanFloat(item))
                return;

            Floating floating = item.gameObject.AddComponent<Floating>();
            // Filling the cached field lets the item's own code use the new component.
            CachedFloating(item) = floating;

            // An item that is already lying in the water when the component is added is told so
            // straight away.
            if (seedLiquidLevel)
                SeedLiquidLevel(floating, item.transform.position);
        }

        /// <summary>
        /// A Floating counts as ours when the item's drop prefab does not carry one of its own.
        /// </summary>
        private static bool AddedByUs(ItemDrop item)
        {
            GameObject drop = item.m_itemData.m_dropPrefab;
            // An item without a drop prefab is never treated as ours, so its Floating is never
            // removed here.
            return drop != null && drop.GetComponent<Floating>() == null;
        }

        /// <summary>
        /// Only valid networked items that are not pieces, and that have a Rigidbody and a collider,
        /// get a Floating.
        /// </summary>
        private static bool CanFloat(ItemDrop item)
        {
            ZNetView nview = item.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid())
                return false;
            // Items flagged as pieces in their ZDO are left to sink.
            if (nview.GetZDO().GetBool(ZDOVars.s_piece, false))
                return false;
            return item.GetComponent<Rigidbody>() != null && item.GetComponentInChildren<Collider>() != null;
        }

        /// <summary>
        /// Hands the new component the water level at the item when the item lies below it.
        /// </summary>
        private static void SeedLiquidLevel(Floating floating, Vector3 position)
        {
            float surface = Floating.GetLiquidLevel(position, 1f, LiquidType.Water);
            // Nothing is done when the item is at or above the surface.
            if (surface <= position.y)
                return;
            // Marking the item as in water before setting the level lets it float at once instead
            // of waiting for a trigger.
            floating.Increment(LiquidType.Water);
            floating.SetLiquidLevel(surface, LiquidType.Water, null);
        }
    }
}
