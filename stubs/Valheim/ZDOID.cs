// Stand-in for the game's ZDOID: a networked object's id, its creator's session and a running number.
public record struct ZDOID(long UserID, uint ID)
{
    public override string ToString() => $"{UserID}:{ID}";
}
