// Stand-in for the engine's input enums: KeyCode (the engine's values) and CursorLockMode.
namespace UnityEngine
{
    public enum KeyCode
    {
        Backspace = 8,
        E = 101, F,
        Delete = 127,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public enum CursorLockMode { None, Locked }
}
