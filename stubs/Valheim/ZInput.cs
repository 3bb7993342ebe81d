// Stand-in for the game's ZInput: a plain device the host drives, read through TryGetKeyStateLowLevel and TryGetButtonState.
using System.Collections.Generic;
using UnityEngine;

public class ZInput
{
    // Keys (KeyCode) and buttons (by name) held now, and those that went down this frame; the host sets and clears them.
    public static readonly HashSet<object> s_held = new HashSet<object>();
    public static readonly HashSet<object> s_down = new HashSet<object>();
    public static Vector3 pointerPosition;
    public static bool GamepadActive;

    public static bool GetKey(KeyCode key, bool logWarning = true) => TryGetKeyStateLowLevel(key, false);

    public static bool GetKeyDown(KeyCode key, bool logWarning) => TryGetKeyStateLowLevel(key, true);

    public static bool GetButton(string name) => TryGetButtonState(name, false);

    public static bool GetButtonDown(string name) => TryGetButtonState(name, true);

    public static bool TryGetKeyStateLowLevel(KeyCode keyCode, bool down) => (down ? s_down : s_held).Contains(keyCode);

    public static bool TryGetButtonState(string name, bool down) => (down ? s_down : s_held).Contains(name);
}
