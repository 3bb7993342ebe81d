// Stand-in for the game's ZDOVars: the hashes ZDO values are stored under.
public static class ZDOVars
{
    public static readonly int s_inBed = "inBed".GetStableHashCode();
    public static readonly int s_piece = "piece".GetStableHashCode();
    public static readonly int s_items = "items".GetStableHashCode();
    public static readonly int s_level = "level".GetStableHashCode();
    public static readonly int s_tamed = "tamed".GetStableHashCode();
    public static readonly int s_tamedName = "TamedName".GetStableHashCode();
}
