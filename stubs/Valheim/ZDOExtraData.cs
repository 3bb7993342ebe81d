// Stand-in for the game's ZDOExtraData: the ZDOs' strings and byte arrays, one map per type keyed by ZDOID, as the game keeps them.
using System.Collections.Generic;

public static class ZDOExtraData
{
    public enum Type
    {
        String,
    }

    private static readonly Dictionary<ZDOID, BinarySearchDictionary<int, string>> s_strings = new Dictionary<ZDOID, BinarySearchDictionary<int, string>>();
    private static readonly Dictionary<ZDOID, BinarySearchDictionary<int, byte[]>> s_byteArrays = new Dictionary<ZDOID, BinarySearchDictionary<int, byte[]>>();

    // Only strings are asked for.
    public static IEnumerable<ZDOID> GetAllZDOIDsWithHash(Type type, int hash) => ZDOHelper.GetAllZDOIDsWithHash(s_strings, hash);

    // A new ZDO's own maps, which it then reads and writes.
    internal static BinarySearchDictionary<int, string> NewStrings(ZDOID id) => s_strings[id] = new BinarySearchDictionary<int, string>();

    internal static BinarySearchDictionary<int, byte[]> NewByteArrays(ZDOID id) => s_byteArrays[id] = new BinarySearchDictionary<int, byte[]>();

    internal static void Release(ZDOID id)
    {
        s_strings.Remove(id);
        s_byteArrays.Remove(id);
    }
}
