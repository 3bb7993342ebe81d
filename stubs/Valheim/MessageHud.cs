// Stand-in for the game's MessageHud: only where a message is shown.
public class MessageHud
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2,
    }
}
