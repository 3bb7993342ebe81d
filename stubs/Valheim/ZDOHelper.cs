// Stand-in for the game's ZDOHelper: finds the ZDOs that hold a value under a hash.
using System.Collections.Generic;
using System.Linq;

public static class ZDOHelper
{
    public static IEnumerable<ZDOID> GetAllZDOIDsWithHash<TType>(Dictionary<ZDOID, BinarySearchDictionary<int, TType>> container, int hash) =>
        container.Where(kv => kv.Value.ContainsKey(hash)).Select(kv => kv.Key).ToList();
}
