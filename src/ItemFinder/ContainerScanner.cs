/*
 * Walks every world object that stores an inventory under the items key, first those held as byte
 * arrays, then those held as encoded strings, and decodes each one. It returns one hit per
 * container that holds at least one wanted item hash, with summed counts and the horizontal
 * distance to a reference point. The byte-array entries come from a private game dictionary
 * reached by reflection and cached. The version number at the head of each package selects the
 * item reader; a package that throws is counted as unreadable and skipped, and the scan goes on.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Belrilor.Features.ItemFinder
{
    /// <summary>
    /// Reads the persisted ZDOs of the loaded world - where every container keeps its inventory.
    /// </summary>
    internal static class ContainerScanner
    {
        /// <summary>
        /// Version thresholds compared against the number at the start of an inventory package;
        /// each marks the first version whose items carry one more field, which ParseLegacy must
        /// read to stay aligned.
        /// </summary>
        private const int VersionQuality = 101;
        private const int VersionVariant = 102;
        private const int VersionCrafter = 103;
        private const int VersionCustomData = 104;
        private const int VersionWorldLevel = 105;
        private const int VersionPickedUp = 106;
        private const int VersionExtraFlag = 107;
        /// <summary>
        /// From this version on, the item count is a ushort and each item is decoded by
        /// ItemDrop.ItemData.Load instead of ParseLegacy.
        /// </summary>
        private const int VersionVarIntCount = 108;
        private const int VersionExtraFlagRestored = 109;

        private static Dictionary<ZDOID, BinarySearchDictionary<int, byte[]>> s_byteArrays;

        /// <summary>
        /// The field is looked up by reflection on the first call and then kept. When the lookup
        /// fails, it logs and returns null, and the next call tries again because the field is
        /// still null.
        /// </summary>
        private static Dictionary<ZDOID, BinarySearchDictionary<int, byte[]>> ByteArrays()
        {
            if (s_byteArrays == null)
            {
                s_byteArrays = AccessTools.Field(typeof(ZDOExtraData), "s_byteArrays")
                    ?.GetValue(null) as Dictionary<ZDOID, BinarySearchDictionary<int, byte[]>>;
                if (s_byteArrays == null)
                {
                    BelrilorPlugin.Log.LogError("Could not access ZDOExtraData.s_byteArrays - the game's ZDO layout changed.");
                }
            }
            return s_byteArrays;
        }

        public static List<ContainerHit> Scan(HashSet<int> wantedItemHashes, Vector3 origin)
        {
            var hits = new List<ContainerHit>();
            var zdoMan = ZDOMan.instance;
            if (zdoMan == null || wantedItemHashes == null || wantedItemHashes.Count == 0) return hits;

            // one scratch ItemData is reused for every item read
            var scratch = new ItemDrop.ItemData();
            int scanned = 0, unreadable = 0;

            // Byte-array inventories (the common case for player and prefab containers).
            var byteArrays = ByteArrays();
            if (byteArrays != null)
            {
                foreach (ZDOID id in ZDOHelper.GetAllZDOIDsWithHash(byteArrays, ZDOVars.s_items))
                {
                    var zdo = zdoMan.GetZDO(id);
                    if (zdo == null) continue;
                    var buffer = zdo.GetByteArray(ZDOVars.s_items, null);
                    if (buffer == null || buffer.Length == 0) continue;
                    scanned++;
                    // TryParse appends to hits itself; its false result only feeds the unreadable
                    // count in the debug log.
                    if (!TryParse(new ZPackage(buffer), zdo, wantedItemHashes, scratch, origin, hits))
                    {
                        unreadable++;
                    }
                }
            }

            // String-encoded inventories; one that cannot be decoded counts as unreadable.
            foreach (ZDOID id in ZDOExtraData.GetAllZDOIDsWithHash(ZDOExtraData.Type.String, ZDOVars.s_items))
            {
                var zdo = zdoMan.GetZDO(id);
                if (zdo == null) continue;
                var encoded = zdo.GetString(ZDOVars.s_items);
                if (string.IsNullOrEmpty(encoded)) continue;
                scanned++;

                ZPackage pkg;
                // A malformed string makes the package constructor throw FormatException, which
                // counts the container as unreadable and skips it.
                try { pkg = new ZPackage(encoded); }
                catch (FormatException) { unreadable++; continue; }

                if (!TryParse(pkg, zdo, wantedItemHashes, scratch, origin, hits))
                {
                    unreadable++;
                }
            }

            BelrilorPlugin.Log.LogDebug($"Scanned {scanned} container(s), {hits.Count} match, {unreadable} unreadable");
            return hits;
        }

        private static bool TryParse(ZPackage pkg, ZDO zdo, HashSet<int> wanted, ItemDrop.ItemData scratch,
                                     Vector3 origin, List<ContainerHit> hits)
        {
            // Stays null until a wanted item is seen, so a container with no match adds no hit.
            Dictionary<int, int> found = null;
            try
            {
                if (pkg.Size() == 0) return true;                  // an empty inventory is still valid
                var version = (Version.Item)pkg.ReadInt();
                if ((int)version >= VersionVarIntCount)
                {
                    var count = pkg.ReadUShort();
                    for (int j = 0; j < count; j++)
                    {
                        int hash = ItemDrop.ItemData.Load(pkg, scratch, version);
                        if (hash != 0 && wanted.Contains(hash)) Add(ref found, hash, scratch.m_stack);
                    }
                }
                else
                {
                    ParseLegacy(pkg, version, wanted, ref found);
                }
            }
            catch (Exception ex)
            {
                // Any failed or out-of-range read lands here, and items already tallied in found
                // are dropped along with the container.
                BelrilorPlugin.Log.LogDebug($"Unreadable inventory on ZDO {zdo.m_uid}: {ex.GetType().Name}: {ex.Message}");
                return false;
            }

            if (found != null)
            {
                var pos = zdo.GetPosition();
                // The distance ignores height, so chests above or below the origin rank by map
                // distance.
                hits.Add(new ContainerHit
                {
                    Id = zdo.m_uid, Pos = pos, PrefabHash = zdo.GetPrefab(),
                    Items = found, DistanceSq = HorizontalDistanceSq(pos, origin),
                });
            }
            return true;
        }

        /// <summary>
        /// Reads inventories saved in the older item formats.
        /// </summary>
        private static void ParseLegacy(ZPackage pkg, Version.Item version, HashSet<int> wanted,
                                        ref Dictionary<int, int> found)
        {
            int count = pkg.ReadInt();
            // Every field of every item is read in order even when it is unused, because skipping
            // one would misalign all following reads; an empty item name is skipped only after its
            // fields are consumed.
            for (int j = 0; j < count; j++)
            {
                var itemName = pkg.ReadString();
                int stack = pkg.ReadInt();
                pkg.ReadSingle();                                   // durability
                pkg.ReadVector2i();                                 // grid position
                pkg.ReadBool();                                     // equipped
                if ((int)version >= VersionQuality) pkg.ReadInt();
                if ((int)version >= VersionVariant) pkg.ReadInt();
                if ((int)version >= VersionCrafter) { pkg.ReadLong(); pkg.ReadString(); }
                if ((int)version >= VersionCustomData)
                {
                    for (int k = pkg.ReadInt(); k > 0; k--)        // custom data key/value pairs
                    {
                        pkg.ReadString();
                        pkg.ReadString();
                    }
                }
                if ((int)version >= VersionWorldLevel) pkg.ReadInt();
                if ((int)version >= VersionPickedUp) pkg.ReadBool();
                // The extra bool is present at version 107 and from 109 on, but not at 108.
                if ((int)version == VersionExtraFlag || (int)version >= VersionExtraFlagRestored) pkg.ReadBool();

                if (itemName.Length <= 0) continue;

                // Legacy items store the prefab name, and its stable hash is the same key
                // ItemLookup builds from prefab names, so it is tested against wanted directly.
                int hash = itemName.GetStableHashCode();
                if (wanted.Contains(hash)) Add(ref found, hash, stack);
            }
        }

        /// <summary>
        /// Squared distance in the x/z plane; for a at (3, 100, 4) and b at the origin it returns
        /// 25, the height being ignored.
        /// </summary>
        public static float HorizontalDistanceSq(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dz = a.z - b.z;
            return dx * dx + dz * dz;
        }

        /// <summary>
        /// Positions above 4000 on the y axis count as inside a dungeon, and Presenter then prints
        /// no height for them.
        /// </summary>
        public static bool IsInDungeon(Vector3 pos)
        {
            return pos.y > 4000f;
        }

        private static void Add(ref Dictionary<int, int> found, int hash, int stack)
        {
            if (found == null) found = new Dictionary<int, int>();
            found.TryGetValue(hash, out int cur);
            // A stack of zero or less still counts as one, so stacks of 0 and 20 of the same item
            // total 21.
            found[hash] = cur + Mathf.Max(stack, 1);
        }
    }
}
