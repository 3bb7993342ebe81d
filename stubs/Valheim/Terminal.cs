// Stand-in for the game's Terminal: a text window with its lines and its console commands (the base of Chat and Console).
using System.Collections.Generic;
using Splatform;
using TMPro;
using UnityEngine;

public class Terminal : MonoBehaviour
{
    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public delegate List<string> ConsoleOptionsFetcher();

    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();

    public RectTransform m_chatWindow;
    // What the window shows: the host reads it here.
    public TextMeshProUGUI m_output;

    private List<string> m_chatBuffer = new List<string>();

    protected virtual void Awake() => InitTerminal();

    // The game registers its own commands here; the stand-in has none of its own.
    private void InitTerminal()
    {
    }

    public void AddString(string text)
    {
        m_chatBuffer.Add(text);
        UpdateChat();
    }

    // A line someone wrote; the game also names the sender and colours the line by its type.
    protected void AddString(PlatformUserID user, string text, Talker.Type type, bool timestamp)
    {
        m_chatBuffer.Add(text);
        UpdateChat();
    }

    private void UpdateChat()
    {
        if (m_output) m_output.text = string.Join("\n", m_chatBuffer);
    }

    // Runs a typed line: its first word names the command.
    public void TryRunCommand(string text)
    {
        if (commands.TryGetValue(text.Split(' ')[0], out ConsoleCommand command)) command.m_action(new ConsoleEventArgs(text, this));
    }

    public class ConsoleCommand
    {
        public readonly ConsoleEvent m_action;

        // The game's commands register themselves when made.
        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat, bool isNetwork,
            bool onlyServer, bool isSecret, bool allowInDevBuild, bool remoteCommand, ConsoleOptionsFetcher optionsFetcher,
            bool alwaysRefreshTabOptions, bool onlyAdmin, bool hidden)
        {
            m_action = action;
            commands[command] = this;
        }
    }

    public class ConsoleEventArgs
    {
        public readonly Terminal Context;
        public readonly string[] Args;
        public readonly string ArgsAll;

        public ConsoleEventArgs(string line, Terminal context)
        {
            Context = context;
            Args = line.Split(' ');
            int space = line.IndexOf(' ');
            ArgsAll = space < 0 ? "" : line.Substring(space + 1);
        }

        public int Length => Args.Length;

        public string this[int index] => Args[index];
    }
}
