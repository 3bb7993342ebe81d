/*
 * Checks that dropped items get a Floating component while the feature is on and lose it when it
 * is toggled off. Drop builds an item with a collider, a ZNetView whose ZDO is marked as a piece
 * or not, and any extra components. Cached reads the item's private m_floating through Harmony's
 * Traverse, so the tests can see what the item keeps.
 */
using System;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class FloatingDropsTests
    {
        // A dropped item at height y with a collider, a ZDO marked as a piece or not, and the given components.
        private static ItemDrop Drop(float y, bool piece = false, params Type[] more)
        {
            // Creates the ZDOMan singleton once, because the ZNetView below needs a ZDO to mark.
            if (ZDOMan.instance == null) new ZDOMan();
            var go = new GameObject("Wood", more);
            go.transform.position = new Vector3(0f, y, 0f);
            go.AddComponent<ZNetView>().GetZDO().Set(ZDOVars.s_piece, piece);
            go.AddComponent<Collider>();
            var item = go.AddComponent<ItemDrop>();
            // The drop prefab gets the same extra components as the item itself.
            item.m_itemData.m_dropPrefab = new GameObject("Wood", more);
            return item;
        }

        private static Floating Cached(ItemDrop item) => Traverse.Create(item).Field("m_floating").GetValue<Floating>();

        [Fact]
        public void DroppedItemGetsAFloating()
        {
            ItemDrop item = Drop(50f, more: typeof(Rigidbody));
            Assert.NotNull(item.GetComponent<Floating>());
            // The added component must also be the one cached in m_floating.
            Assert.Same(item.GetComponent<Floating>(), Cached(item));
        }

        [Fact]
        public void TogglingReachesLoadedItemsAndRemovesOnlyOwnFloatings()
        {
            bool enabled = BelrilorPlugin.Cfg.FloatingDropsEnabled.Value;
            BelrilorPlugin.Cfg.FloatingDropsEnabled.Value = false;
            try
            {
                ItemDrop sunk = Drop(10f, more: typeof(Rigidbody));
                ItemDrop piece = Drop(10f, true, typeof(Rigidbody));
                ItemDrop loose = Drop(10f);
                ItemDrop log = Drop(10f, more: new[] { typeof(Rigidbody), typeof(Floating) });
                // The items were made while the feature was off, so turning it on must reach items
                // already loaded. Only the item with a rigidbody that is not a piece gets a
                // Floating.
                BelrilorPlugin.Cfg.FloatingDropsEnabled.Value = true;
                Floating floating = sunk.GetComponent<Floating>();
                // That Floating is expected to report itself in liquid, at level 30, for an item
                // at height 10.
                Assert.Equal((1, 30f), (floating.m_inLiquid, floating.m_liquidLevel));
                Assert.Null(piece.GetComponent<Floating>());
                Assert.Null(loose.GetComponent<Floating>());

                BelrilorPlugin.Cfg.FloatingDropsEnabled.Value = false;
                // Turning the feature off removes the Floating it added and clears the cache. log
                // came with its own Floating and keeps it.
                Assert.Null(sunk.GetComponent<Floating>());
                Assert.Null(Cached(sunk));
                Assert.NotNull(log.GetComponent<Floating>());
            }
            finally
            {
                BelrilorPlugin.Cfg.FloatingDropsEnabled.Value = enabled;
            }
        }
    }
}
