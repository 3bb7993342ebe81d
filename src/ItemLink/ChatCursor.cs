using HarmonyLib;
using UnityEngine;

namespace Belrilor.Features.ItemLink
{
    /// <summary>
    /// While the chat input is focused:
    /// (a) free the cursor after GameCamera.UpdateMouseCapture has run, so it stays unlocked
    ///     and visible.
    /// (b) while the pointer is over the chat panel, the left mouse button reads as not pressed,
    ///     so clicking in the chat does not also attack.
    /// </summary>
    [HarmonyPatch]
    internal static class ChatCursor
    {
        private static bool Enabled => BelrilorPlugin.Cfg.ItemLinkEnabled.Value;

        private static bool ChatFocused =>
            Chat.instance != null && Chat.instance.HasFocus();

        [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
        [HarmonyPostfix]
        private static void GameCamera_UpdateMouseCapture_Postfix()
        {
            if (!Enabled || !ChatFocused)
            {
                return;
            }
            // This runs after the camera's own capture, which would otherwise lock and hide the
            // cursor again every frame.
            ZCursor.LockState = CursorLockMode.None;
            ZCursor.Show();
        }

        [HarmonyPatch(typeof(ZInput), "TryGetKeyStateLowLevel")]
        [HarmonyPrefix]
        private static bool ZInput_TryGetKeyStateLowLevel_Prefix(KeyCode keyCode, ref bool __result)
        {
            // Only the left button over the chat panel is suppressed; clicks elsewhere still reach
            // the game while chat is focused.
            if (!Enabled || keyCode != KeyCode.Mouse0 || !ChatFocused || !PointerOverChat())
            {
                return true;
            }
            // "not pressed" as seen by anything asking on its own
            __result = false;
            // Returning false skips the real key lookup, so every caller sees the button released.
            return false;
        }

        private static bool PointerOverChat()
        {
            Chat chat = Chat.instance;
            RectTransform panel = chat != null ? chat.m_chatWindow : null;
            if (panel == null || !panel.gameObject.activeInHierarchy)
            {
                return false;
            }
            Canvas canvas = panel.GetComponentInParent<Canvas>();
            // Overlay canvases map screen points directly and need a null camera; other modes need
            // the canvas camera.
            Camera camera = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay
                ? canvas.worldCamera
                : null;
            return RectTransformUtility.RectangleContainsScreenPoint(panel, ZInput.pointerPosition, camera);
        }
    }
}
