// Stand-in for the game's Version: the item save format version.
public static class Version
{
    public enum Item
    {
        Current = 109,
    }
}
