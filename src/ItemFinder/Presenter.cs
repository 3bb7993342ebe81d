/*
 * Shows one search result at a time. It sorts hits nearest first, trims them to the limit, and
 * writes a header plus one line per container. It can also add unsaved map pins and start a
 * coroutine that pulses the emission color of the matching chests. Each Show first calls Clear,
 * which removes the pins, stops the coroutine and resets every object the coroutine tinted.
 * Container names are resolved once per prefab hash and cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Belrilor.Features.ItemFinder
{
    internal static class Presenter
    {
        private static readonly List<Minimap.PinData> s_pins = new List<Minimap.PinData>();
        /// <summary>
        /// Maps each prefab hash to a printable container name, kept for the session, fallback
        /// names included.
        /// </summary>
        private static readonly Dictionary<int, string> s_containerNames = new Dictionary<int, string>();

        private static Coroutine s_highlight;
        /// <summary>
        /// Every object tinted by the highlight, keyed by instance id so that each object is
        /// recorded once and can be reset later.
        /// </summary>
        private static readonly Dictionary<int, GameObject> s_highlighted = new Dictionary<int, GameObject>();

        public static void Show(Terminal ctx, List<ItemMatch> items, List<ContainerHit> hits,
                                int total, int max, Vector3 origin, bool wholeWorld)
        {
            Clear();

            hits.Sort((a, b) => a.DistanceSq.CompareTo(b.DistanceSq));
            // total keeps the count from before trimming, so the header can add 'showing the N
            // nearest'.
            if (hits.Count > max) hits.RemoveRange(max, hits.Count - max);

            string wanted = string.Join(", ", items.Select(i => i.DisplayName));
            if (hits.Count == 0)
            {
                Finder.Output(ctx, "ItemFinder: no " + (wholeWorld ? "chest in the world" : "loaded chest") +
                                   " contains " + wanted + ".");
                return;
            }

            var sb = new System.Text.StringBuilder();
            sb.Append($"ItemFinder: {total} chest(s) contain {wanted}");
            if (total > hits.Count) sb.Append($" (showing the {hits.Count} nearest)");
            Finder.Output(ctx, sb.ToString());

            int n = 0;
            foreach (var hit in hits)
            {
                n++;
                var contents = string.Join(", ", hit.Items.Select(kv =>
                    $"{ItemLookup.ByHash(kv.Key)?.DisplayName ?? kv.Key.ToString()} x{kv.Value}"));
                float dist = Mathf.Sqrt(hit.DistanceSq);
                string where = ContainerScanner.IsInDungeon(hit.Pos)
                    ? $"({hit.Pos.x:0}, {hit.Pos.z:0}, inside a dungeon)"
                    : $"({hit.Pos.x:0}, {hit.Pos.z:0}, h {hit.Pos.y:0})";
                string line = $"{n,3}. {ContainerName(hit.PrefabHash)}: {contents} - {dist:0}m {Heading(origin, hit.Pos)} - {where}";
                Finder.Output(ctx, line);

                if (BelrilorPlugin.Cfg.ItemFinderAddMapPins.Value && Minimap.instance != null)
                {
                    // A container holding one wanted item is labelled with its contents; one
                    // holding several shows a total instead.
                    string tag = hit.Items.Count == 1 ? contents : $"{hit.TotalCount} items";
                    var pin = Minimap.instance.AddPin(hit.Pos, BelrilorPlugin.Cfg.ItemFinderPinIcon.Value, tag,
                                                      save: false, isChecked: false);
                    if (pin != null) s_pins.Add(pin);
                }
            }

            if (BelrilorPlugin.Cfg.ItemFinderHighlightChests.Value)
            {
                var ids = hits.Select(h => h.Id).ToList();
                s_highlight = BelrilorPlugin.Instance.StartCoroutine(HighlightRoutine(ids));
            }
        }

        public static void Clear()
        {
            if (Minimap.instance != null)
            {
                foreach (var pin in s_pins) Minimap.instance.RemovePin(pin);
            }
            s_pins.Clear();

            if (s_highlight != null)
            {
                BelrilorPlugin.Instance.StopCoroutine(s_highlight);
                s_highlight = null;
            }
            ResetHighlights();
        }

        private static IEnumerator HighlightRoutine(List<ZDOID> ids)
        {
            // Real time drives both the deadline and the ticks, so the highlight ends on schedule
            // even when the game's time scale changes.
            float end = Time.realtimeSinceStartup + BelrilorPlugin.Cfg.ItemFinderHighlightDuration.Value;
            Color baseColor = BelrilorPlugin.Cfg.ItemFinderHighlightColor.Value;
            try
            {
                while (Time.realtimeSinceStartup < end)
                {
                    var znet = ZNetScene.instance;
                    var materialMan = MaterialMan.instance;
                    // If the scene or the material manager is gone, the routine stops and its
                    // finally block resets what was tinted.
                    if (znet == null || materialMan == null) yield break;

                    // pulse swings between 0.2 and 1.0, one full cycle about every 1.26 seconds.
                    float pulse = 0.6f + 0.4f * Mathf.Sin(Time.realtimeSinceStartup * 5f);
                    Color value = baseColor * pulse;
                    foreach (var id in ids)
                    {
                        // An instance that is not found is skipped on this tick and looked up
                        // again on the next.
                        var go = znet.FindInstance(id);
                        if (go == null) continue;
                        s_highlighted[go.GetInstanceID()] = go;
                        materialMan.SetValue(go, ShaderProps._EmissionColor, value);
                    }
                    yield return new WaitForSecondsRealtime(0.1f);
                }
            }
            finally
            {
                s_highlight = null;
                ResetHighlights();
            }
        }

        private static void ResetHighlights()
        {
            var materialMan = MaterialMan.instance;
            foreach (var go in s_highlighted.Values)
            {
                // Destroyed objects compare equal to null in Unity and are skipped.
                if (go != null && materialMan != null) materialMan.ResetValue(go, ShaderProps._EmissionColor);
            }
            s_highlighted.Clear();
        }

        private static string ContainerName(int prefabHash)
        {
            if (s_containerNames.TryGetValue(prefabHash, out string cached)) return cached;
            string name = null;
            var prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefabHash) : null;
            if (prefab != null)
            {
                var cont = prefab.GetComponent<Container>();
                var piece = prefab.GetComponent<Piece>();
                // The piece name is preferred, then the container name, then the prefab name.
                string raw = piece != null && !string.IsNullOrEmpty(piece.m_name) ? piece.m_name
                           : cont != null ? cont.m_name : prefab.name;
                name = Localization.instance.Localize(raw);
                // A blank result or the generic 'Container' is replaced by the prefab name.
                if (string.IsNullOrWhiteSpace(name) || name == "Container") name = prefab.name;
            }
            name = name ?? $"#{prefabHash}";
            s_containerNames[prefabHash] = name;
            return name;
        }

        private static string Heading(Vector3 from, Vector3 to)
        {
            float dx = to.x - from.x, dz = to.z - from.z;
            // Closer than 2 m horizontally (4 is 2 squared), the direction is reported as 'here'.
            if (dx * dx + dz * dz < 4f) return "here";
            // Atan2(dx, dz) measures from +z toward +x, so +z is N and +x is E; for dx = dz = 10
            // it gives 45, index 1, NE.
            float deg = Mathf.Atan2(dx, dz) * Mathf.Rad2Deg;
            if (deg < 0) deg += 360f;
            string[] dirs = { "N", "NE", "E", "SE", "S", "SW", "W", "NW" };
            // The modulo folds angles that round up to 8, such as 350 degrees, back to N.
            return dirs[Mathf.RoundToInt(deg / 45f) % 8];
        }
    }
}
