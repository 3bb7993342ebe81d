// Stand-in for the game's Console: the console terminal.
public class Console : Terminal
{
    public static Console instance { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    public static bool IsVisible() => instance && instance.m_chatWindow && instance.m_chatWindow.gameObject.activeInHierarchy;
}
