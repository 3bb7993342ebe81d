// Stand-in for the game's MessageHud: the messages shown to the local player, localized, newest last.
using System.Collections.Generic;

public class MessageHud
{
    public enum MessageType
    {
        Center = 2,
    }

    public static readonly MessageHud instance = new MessageHud();

    // What the player saw, for the host to read.
    public readonly List<string> m_messages = new List<string>();

    public void ShowMessage(MessageType type, string text) =>
        m_messages.Add(Localization.instance != null ? Localization.instance.Localize(text) : text);
}
