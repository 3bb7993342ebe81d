// Stand-in for the game's StringExtensionMethods: a string hash that stays the same between runs (FNV-1a here), unlike string.GetHashCode.
public static class StringExtensionMethods
{
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }
}
