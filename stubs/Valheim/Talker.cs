// Stand-in for the game's Talker: only the kinds of chat line.
public class Talker
{
    public enum Type
    {
        Normal,
        Shout,
    }
}
