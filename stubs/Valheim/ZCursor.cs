// Stand-in for the game's ZCursor: the cursor's lock state and visibility.
using UnityEngine;

public class ZCursor
{
    public static CursorLockMode LockState { get; set; }
    public static bool Visible { get; set; }

    public static void Show() => Visible = true;
}
