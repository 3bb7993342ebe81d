using HarmonyLib;

namespace Belrilor.Features
{
    /// <summary>
    /// Routes normal chat to every player in the server instead of only those nearby. The local
    /// send is replaced by the same "ChatMessage" RPC that vanilla uses, addressed to each player
    /// the permission check lets through, so a relayed message renders exactly as real chat.
    /// </summary>
    [HarmonyPatch(typeof(Chat), nameof(Chat.SendText))]
    internal static class GlobalChat
    {
        [HarmonyPrefix]
        private static bool Prefix(Talker.Type type, string text)
        {
            // Shout, whisper and other types, and chat before the local player exists, go through
            // vanilla unchanged.
            if (!BelrilorPlugin.Cfg.GlobalChatEnabled.Value || type != Talker.Type.Normal || Player.m_localPlayer == null)
                return true;

            // The callback runs once per permitted recipient, with that user's text filtering
            // choice.
            Chat.CheckPermissionsAndSendChatMessageRPCsAsync(delegate(long user, bool filterText)
            {
                Chat.GetChatMessageData(text, filterText, out UserInfo userInfo, out string messageText);
                // The head point still travels with the message, as vanilla's chat RPC carries it.
                ZRoutedRpc.instance.InvokeRoutedRPC(user, "ChatMessage", new object[]
                {
                    Player.m_localPlayer.GetHeadPoint(),
                    Talker.Type.Normal,
                    userInfo,
                    messageText
                });
            });
            // Skips vanilla's local send so the message is not delivered twice.
            return false;
        }
    }
}
