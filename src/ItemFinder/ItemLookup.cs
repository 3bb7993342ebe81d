/*
 * Builds a cached list of item prefabs that have icons, each holding its prefab name, shared name
 * token, localized name and the stable hash of the prefab name, and resolves user text against it.
 * Resolve prefers exact matches on any of the three names and otherwise returns sorted partial
 * matches. ByHash and PrefabNames serve the result display and the command registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Belrilor.Features.ItemFinder
{
    internal sealed class ItemMatch
    {
        /// <summary>
        /// Stable hash of the prefab name, the same key that ContainerScanner compares inventory
        /// items against.
        /// </summary>
        public int Hash;
        public string PrefabName;
        public string SharedName;
        public string LocalizedName;

        public string DisplayName => !string.IsNullOrEmpty(LocalizedName) ? LocalizedName : PrefabName;
    }

    internal static class ItemLookup
    {
        private static int s_cacheItemCount = -1;

        private static List<ItemMatch> s_cache;

        private static List<ItemMatch> AllItems()
        {
            var db = ObjectDB.instance;
            if (db == null) return new List<ItemMatch>();
            // Rebuild the cache whenever the number of items changed.
            if (s_cache != null && s_cacheItemCount == db.m_items.Count) return s_cache;

            var list = new List<ItemMatch>(db.m_items.Count);
            foreach (var go in db.m_items)
            {
                if (go == null) continue;
                var drop = go.GetComponent<ItemDrop>();
                if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null) continue;
                var icons = drop.m_itemData.m_shared.m_icons;
                // Items without icons are left out of every lookup.
                if (icons == null || icons.Length == 0) continue;

                var sharedName = drop.m_itemData.m_shared.m_name ?? "";
                // An empty shared name makes the localized name fall back to the prefab name, so
                // both DisplayName and the matching have text to use.
                list.Add(new ItemMatch
                {
                    Hash = go.name.GetStableHashCode(),
                    PrefabName = go.name,
                    SharedName = sharedName,
                    LocalizedName = sharedName.Length > 0 ? Localization.instance.Localize(sharedName) : go.name,
                });
            }
            s_cache = list;
            s_cacheItemCount = db.m_items.Count;
            return list;
        }

        /// <summary>Exact matches on prefab name, token or display name win; otherwise a partial display-name / token / prefab-name match.</summary>
        public static List<ItemMatch> Resolve(string query, out bool exact)
        {
            exact = false;
            string q = (query ?? "").Trim();
            if (q.Length == 0) return new List<ItemMatch>();

            var items = AllItems();
            var cmp = StringComparison.OrdinalIgnoreCase;

            var ex = items.Where(i => string.Equals(i.PrefabName, q, cmp)
                                   || string.Equals(i.SharedName, q, cmp)
                                   || string.Equals(i.LocalizedName, q, cmp)).ToList();
            // If anything matches exactly, all exact matches are returned and partial matching is
            // skipped.
            if (ex.Count > 0) { exact = true; return ex; }

            // Shared names are tokens such as $item_wood, so the substring test on them drops a
            // leading $ from the query: '$item_wo' and 'item_wo' both find it.
            string qNoDollar = q.StartsWith("$") ? q.Substring(1) : q;
            return items
                .Where(i => i.PrefabName.IndexOf(q, cmp) >= 0
                         || i.LocalizedName.IndexOf(q, cmp) >= 0
                         || i.SharedName.IndexOf(qNoDollar, cmp) >= 0)
                .OrderBy(i => i.PrefabName, System.StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        public static ItemMatch ByHash(int hash)
        {
            // Linear search that returns null for a hash not in the cache; Presenter then prints
            // the number instead.
            return AllItems().FirstOrDefault(i => i.Hash == hash);
        }

        public static List<string> PrefabNames()
        {
            return AllItems().Select(i => i.PrefabName)
                             .OrderBy(n => n, System.StringComparer.OrdinalIgnoreCase)
                             .ToList();
        }
    }
}
