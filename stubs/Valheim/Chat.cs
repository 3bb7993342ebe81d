// Stand-in for the game's Chat: the chat terminal; a line is sent through the routed "ChatMessage" call and shown where it arrives.
using System;
using Splatform;
using TMPro;
using UnityEngine;

public class Chat : Terminal
{
    public static Chat instance { get; private set; }

    public TMP_InputField m_input;

    private float m_hideTimer;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
        ZRoutedRpc.instance?.Register<Vector3, int, UserInfo, string>("ChatMessage", RPC_ChatMessage);
    }

    private void Update() => m_hideTimer += Time.deltaTime;

    public bool HasFocus() => m_input && m_input.isFocused;

    // Sent to everybody here; the game limits a normal line to players nearby.
    public void SendText(Talker.Type type, string text)
    {
        GetChatMessageData(text, false, out UserInfo userInfo, out string text2);
        ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "ChatMessage", Player.m_localPlayer.GetHeadPoint(), type, userInfo, text2);
    }

    // The local player and everyone connected may be messaged.
    public static void CheckPermissionsAndSendChatMessageRPCsAsync(Action<long, bool> callback)
    {
        callback(ZNet.instance.GetUID(), false);
        foreach (ZNetPeer peer in ZNet.instance.GetPeers()) callback(peer.m_uid, false);
    }

    public static void GetChatMessageData(string text, bool filterText, out UserInfo userInfo, out string text2)
    {
        userInfo = new UserInfo { Name = Player.m_localPlayer.GetPlayerName(), UserId = new PlatformUserID(ZNet.instance.GetUID().ToString()) };
        text2 = text;
    }

    private void RPC_ChatMessage(long sender, Vector3 position, int type, UserInfo userInfo, string text) =>
        OnNewChatMessage(null, sender, position, (Talker.Type)type, userInfo, text);

    private void OnNewChatMessage(GameObject go, long senderID, Vector3 pos, Talker.Type type, UserInfo sender, string text) =>
        AddString(sender.UserId, text, type, false);
}
