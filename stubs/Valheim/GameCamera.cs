// Stand-in for the game's GameCamera: the player's view; each frame it captures the mouse.
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance { get; private set; }

    private void Awake() => instance = this;

    private void Update() => UpdateMouseCapture();

    private void UpdateMouseCapture()
    {
        ZCursor.LockState = CursorLockMode.Locked;
        ZCursor.Visible = false;
    }
}
