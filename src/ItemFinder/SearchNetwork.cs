/*
 * Carries item-finder searches between a client and the server over two routed RPCs. A client
 * calls RequestFromServer with a request id, item hashes, an origin and a result limit. On the
 * server, RPC_Search validates and rate-limits the request, scans containers, sorts them nearest
 * first and answers the sender through Reply. On the client, RPC_Result unpacks the hits and
 * passes them to Finder.OnServerResult under the same request id. Register must run on every peer
 * after ZRoutedRpc exists, and the write order in each sender must match the read order in its
 * handler.
 */
namespace Belrilor.Features.ItemFinder
{
    using System.Collections.Generic;

    using UnityEngine;

    /// <summary>
    ///     Client <-> server search over vanilla RPCs. Every peer registers, because ZRoutedRpc
    ///     routes calls with no target to the server and everyone else ignores them.
    /// </summary>
    internal static class SearchNetwork
    {
        private const string RpcSearch = "ItemFinder_Search";

        private const string RpcResult = "ItemFinder_Result";

        private const float MinSecondsBetweenRequests = 1f;

        /// <summary>
        /// Sent as a single byte, so the member order fixes the wire values Ok=0, Denied=1,
        /// RateLimited=2. Reordering the members changes what peers read.
        /// </summary>
        internal enum Status : byte
        {
            Ok,
            Denied,
            RateLimited,
        }

        /// <summary>
        /// Keyed by sender peer id, and holds the realtime of that peer's last accepted request.
        /// </summary>
        private static readonly Dictionary<long, float> s_lastRequestByPeer = new();

        public static void Register()
        {
            // Registration is skipped silently when there is no routed RPC instance yet, so it has
            // to be called again once one exists or no search messages are handled.
            if (ZRoutedRpc.instance == null)
            {
                return;
            }

            ZRoutedRpc.instance.Register<ZPackage>(RpcSearch, RPC_Search);
            ZRoutedRpc.instance.Register<ZPackage>(RpcResult, RPC_Result);
        }

        /// <summary>
        ///     Asks the server to run the scan and report back under requestId.
        /// </summary>
        public static void RequestFromServer(
            int requestId,
            ICollection<int> itemHashes,
            Vector3 origin,
            int maxResults)
        {
            // Fields are written as request id, hash count, each hash, origin and limit, which is
            // the order RPC_Search reads them.
            ZPackage request = new();
            request.Write(requestId);
            request.Write(itemHashes.Count);
            foreach (int hash in itemHashes)
            {
                request.Write(hash);
            }

            request.Write(origin);
            request.Write(maxResults);

            // No target is given, so the call is routed to the server.
            ZRoutedRpc.instance.InvokeRoutedRPC(RpcSearch, request);
        }

        // Server.

        private static void RPC_Search(long sender, ZPackage pkg)
        {
            // Only the server answers. Other peers register the handler but return here without
            // reading the package.
            if (ZNet.instance == null || !ZNet.instance.IsServer())
            {
                return;
            }

            int requestId = pkg.ReadInt();
            int hashCount = pkg.ReadInt();

            // The hashes become a HashSet here; reject anything insane instead of trusting the wire.
            const int MaxHashesPerSearch = 1000;
            HashSet<int> hashes = new();
            // Every hash is read so the origin and maxResults that follow stay aligned; only the
            // first MaxHashesPerSearch are kept.
            for (int i = 0; i < hashCount; i++)
            {
                int hash = pkg.ReadInt();
                if (i < MaxHashesPerSearch) hashes.Add(hash);
            }

            Vector3 origin = pkg.ReadVector3();
            // Clamped to 1 through 500 whatever the client sent, so a 0 or negative limit still
            // returns at least one hit.
            int maxResults = Mathf.Clamp(pkg.ReadInt(), 1, 500);

            // Denied and RateLimited replies carry a total of 0 and an empty list, but keep the
            // request id so the client can match them.
            if (!ItemFinderFeature.Enabled || !BelrilorPlugin.Cfg.ItemFinderAllowRemoteSearch.Value)
            {
                Reply(sender, requestId, Status.Denied, 0, new List<ContainerHit>());
                return;
            }

            float now = Time.realtimeSinceStartup;
            // The timestamp is updated only for accepted requests. Example: accepted at 10.0 s, a
            // second request at 10.6 s is rate limited (0.6 < 1), and a third at 11.0 s is
            // accepted (1.0 is not < 1).
            if (s_lastRequestByPeer.TryGetValue(sender, out float last) &&
                (now - last) < MinSecondsBetweenRequests)
            {
                Reply(sender, requestId, Status.RateLimited, 0, new List<ContainerHit>());
                return;
            }

            s_lastRequestByPeer[sender] = now;

            List<ContainerHit> hits = ContainerScanner.Scan(hashes, origin);
            // Captured before trimming, so the client learns how many matched in total. Example:
            // 40 hits with maxResults 25 gives a total of 40 and 25 hits sent.
            int totalFound = hits.Count;

            // Ascending squared distance puts the nearest chests first, so the trim below drops
            // the farthest ones.
            hits.Sort((a, b) => a.DistanceSq.CompareTo(b.DistanceSq));
            if (hits.Count > maxResults)
            {
                hits.RemoveRange(maxResults, hits.Count - maxResults);
            }

            Reply(sender, requestId, Status.Ok, totalFound, hits);
        }

        /// <summary>
        /// Layout: request id, status byte, total, hit count, then for each hit its id, position,
        /// prefab hash, item count and hash/stack pairs. RPC_Result reads in exactly this order.
        /// </summary>
        private static void Reply(long target, int requestId, Status status, int total, List<ContainerHit> hits)
        {
            ZPackage pkg = new();
            pkg.Write(requestId);
            pkg.Write((byte)status);
            pkg.Write(total);
            pkg.Write(hits.Count);
            foreach (ContainerHit hit in hits)
            {
                pkg.Write(hit.Id);
                pkg.Write(hit.Pos);
                pkg.Write(hit.PrefabHash);
                pkg.Write(hit.Items.Count);
                foreach (KeyValuePair<int, int> kv in hit.Items)
                {
                    pkg.Write(kv.Key);
                    pkg.Write(kv.Value);
                }
            }

            // Addressed to the requesting peer only.
            ZRoutedRpc.instance.InvokeRoutedRPC(target, RpcResult, pkg);
        }

        // Client.

        private static void RPC_Result(long sender, ZPackage pkg)
        {
            // A truncated or malformed package makes a read, or a negative list capacity, throw
            // inside this block, so it is logged rather than reaching Finder.
            try
            {
                int requestId = pkg.ReadInt();
                Status status = (Status)pkg.ReadByte();
                int totalFound = pkg.ReadInt();
                int count = pkg.ReadInt();
                List<ContainerHit> hits = new(count);
                for (int i = 0; i < count; i++)
                {
                    ContainerHit hit = new()
                    {
                        Id = pkg.ReadZDOID(),
                        Pos = pkg.ReadVector3(),
                        PrefabHash = pkg.ReadInt(),
                    };
                    int itemCount = pkg.ReadInt();
                    for (int j = 0; j < itemCount; j++)
                    {
                        int hash = pkg.ReadInt();
                        int stack = pkg.ReadInt();
                        hit.Items[hash] = stack;
                    }

                    hits.Add(hit);
                }

                // The status is passed on as cast from the byte, together with the server's
                // untrimmed total.
                Finder.OnServerResult(requestId, status, totalFound, hits);
            }
            catch (System.Exception e)
            {
                BelrilorPlugin.Log.LogWarning($"Bad {RpcResult} package from {sender}: {e.Message}");
            }
        }
    }
}
