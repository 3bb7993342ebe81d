/*
 * Turns an item query into a container search and hands the result to Presenter. When running as
 * server, it scans the world data at once. A client sends a request and keeps one pending record,
 * settled by whichever comes first, the server reply or a timeout; a timeout falls back to a scan
 * of locally loaded chests. Request ids and the single pending slot make replies to an older or
 * cancelled search be ignored.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Belrilor.Features.ItemFinder
{
    internal static class Finder
    {
        /// <summary>
        /// State of the one outstanding server request, kept so that the reply or the timeout can
        /// present results to the same terminal with the same items, origin and limit.
        /// </summary>
        private sealed class Pending
        {
            public int Id;
            public Terminal Context;
            public List<ItemMatch> Items;
            public Vector3 Origin;
            public int Max;
            public HashSet<int> Wanted;
            public Coroutine Timeout;
        }

        private static Pending s_pending;
        /// <summary>
        /// Starts at 1 and grows with each client request, so a reply carrying an older id no
        /// longer matches s_pending.
        /// </summary>
        private static int s_nextId = 1;

        public static void Search(Terminal ctx, string query, int max)
        {
            if (ZNet.instance == null || ZDOMan.instance == null)
            {
                ctx.AddString("ItemFinder: you need to be in a world.");
                return;
            }

            var items = ItemLookup.Resolve(query, out bool exact);
            if (items.Count == 0)
            {
                ctx.AddString("ItemFinder: no item matches '" + query + "'.");
                return;
            }
            // More than 30 partial matches are refused, while exact matches are searched whatever
            // their count.
            if (!exact && items.Count > 30)
            {
                ctx.AddString($"ItemFinder: '{query}' matches {items.Count} items - be more specific. First 30: " +
                              string.Join(", ", items.Take(30).Select(i => i.PrefabName)));
                return;
            }
            if (!exact)
            {
                ctx.AddString($"ItemFinder: no exact match for '{query}', searching {items.Count} item(s): " +
                              string.Join(", ", items.Select(i => i.DisplayName)));
            }

            var wanted = new HashSet<int>(items.Select(i => i.Hash));
            // Without a local player, distances and headings are measured from the world origin.
            var origin = Player.m_localPlayer != null ? Player.m_localPlayer.transform.position : Vector3.zero;
            // Any earlier client request is dropped here, even before a server-side scan, so its
            // reply or timeout finds nothing to settle.
            CancelPending();

            if (ZNet.instance.IsServer())
            {
                var hits = ContainerScanner.Scan(wanted, origin);
                Presenter.Show(ctx, items, hits, hits.Count, max, origin, wholeWorld: true);
                return;
            }

            var pending = new Pending
            {
                Id = s_nextId++, Context = ctx, Items = items, Origin = origin, Max = max, Wanted = wanted,
            };
            s_pending = pending;
            SearchNetwork.RequestFromServer(pending.Id, wanted, origin, max);
            // The request and the timeout share the same Pending object, and whichever clears
            // s_pending first decides the outcome.
            pending.Timeout = BelrilorPlugin.Instance.StartCoroutine(TimeoutRoutine(pending));
        }

        private static IEnumerator TimeoutRoutine(Pending pending)
        {
            yield return new WaitForSecondsRealtime(BelrilorPlugin.Cfg.ItemFinderServerTimeout.Value);
            // A reply has already handled this request, or a newer search has replaced it.
            if (s_pending != pending) yield break;
            s_pending = null;
            LocalFallback(pending, "the server did not answer (is ItemFinder installed on it?)");
        }

        internal static void OnServerResult(int requestId, SearchNetwork.Status status,
                                            int total, List<ContainerHit> hits)
        {
            var pending = s_pending;
            if (pending == null || pending.Id != requestId) return;
            s_pending = null;
            if (pending.Timeout != null) BelrilorPlugin.Instance.StopCoroutine(pending.Timeout);

            switch (status)
            {
                case SearchNetwork.Status.Ok:
                    foreach (var hit in hits)
                    {
                        // Distances are recomputed against the origin saved at request time before
                        // Presenter sorts by them.
                        hit.DistanceSq = ContainerScanner.HorizontalDistanceSq(hit.Pos, pending.Origin);
                    }
                    Presenter.Show(pending.Context, pending.Items, hits, total, pending.Max, pending.Origin, true);
                    break;
                case SearchNetwork.Status.RateLimited:
                    Output(pending.Context, "ItemFinder: the server is rate-limiting searches, try again in a second.");
                    break;
                // Any status other than Ok and RateLimited falls back to a local scan.
                default:
                    LocalFallback(pending, "the server does not allow remote searches");
                    break;
            }
        }

        private static void LocalFallback(Pending pending, string reason)
        {
            Output(pending.Context, "ItemFinder: " + reason + " - only chests loaded near you were scanned.");
            var hits = ContainerScanner.Scan(pending.Wanted, pending.Origin);
            // wholeWorld set to false makes an empty result read 'no loaded chest' rather than 'no
            // chest in the world'.
            Presenter.Show(pending.Context, pending.Items, hits, hits.Count, pending.Max, pending.Origin, false);
        }

        private static void CancelPending()
        {
            if (s_pending?.Timeout != null) BelrilorPlugin.Instance.StopCoroutine(s_pending.Timeout);
            s_pending = null;
        }

        internal static void Output(Terminal ctx, string text)
        {
            // Falls back to the game console when no terminal is given, and every message is also
            // written to the log.
            if (ctx != null) ctx.AddString(text);
            else if (Console.instance != null) Console.instance.AddString(text);
            BelrilorPlugin.Log.LogInfo(text);
        }
    }
}
