/*
 * Holds one container found by a search: its id, position, prefab hash and squared distance, plus
 * a map of integer keys to counts that TotalCount adds up.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Belrilor.Features.ItemFinder
{
    /// <summary>A domain model carrying no engine behaviour.</summary>
    internal sealed class ContainerHit
    {
        public ZDOID Id;
        public Vector3 Pos;
        public int PrefabHash;
        public float DistanceSq;
        public Dictionary<int, int> Items = new Dictionary<int, int>();

        public int TotalCount
        {
            get
            {
                int total = 0;
                // Every value in Items is summed again on each read, and an empty map gives 0.
                foreach (KeyValuePair<int, int> kv in Items) total += kv.Value;
                return total;
            }
        }
    }
}
