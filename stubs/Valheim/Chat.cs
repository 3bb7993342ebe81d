// Stand-in for the game's Chat: the chat terminal; lines go out and come in through the routed "ChatMessage" call.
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
        // A chat made with no session has no routed calls to take.
        ZRoutedRpc.instance?.Register<Vector3, Talker.Type, UserInfo, string>("ChatMessage", RPC_ChatMessage);
    }

    private void Update() => m_hideTimer += Time.deltaTime;

    public bool HasFocus() => m_input && m_input.isFocused;

    // A normal line is heard within 15 m of the sender, a shout everywhere.
    public void SendText(Talker.Type type, string text)
    {
        Vector3 pos = Player.m_localPlayer.GetHeadPoint();
        CheckPermissionsAndSendChatMessageRPCsAsync((user, filterText) =>
        {
            ZNetPeer peer = ZNet.instance.GetPeers().Find(p => p.m_uid == user);
            if (type == Talker.Type.Normal && peer != null && Vector3.Distance(peer.m_refPos, pos) > 15f) return;
            GetChatMessageData(text, filterText, out UserInfo userInfo, out string text2);
            ZRoutedRpc.instance.InvokeRoutedRPC(user, "ChatMessage", pos, type, userInfo, text2);
        });
    }

    // The local player and everyone connected may be messaged.
    public static void CheckPermissionsAndSendChatMessageRPCsAsync(Action<long, bool> callback)
    {
        callback(ZNet.instance.GetUID(), false);
        foreach (ZNetPeer peer in ZNet.instance.GetPeers()) callback(peer.m_uid, false);
    }

    public static void GetChatMessageData(string text, bool filterText, out UserInfo userInfo, out string text2)
    {
        userInfo = new UserInfo { UserId = new PlatformUserID(ZNet.instance.GetUID().ToString()) };
        text2 = text;
    }

    private void RPC_ChatMessage(long sender, Vector3 pos, Talker.Type type, UserInfo userInfo, string text) =>
        OnNewChatMessage(null, sender, pos, type, userInfo, text);

    private void OnNewChatMessage(GameObject go, long senderID, Vector3 pos, Talker.Type type, UserInfo sender, string text) =>
        AddString(sender.UserId, text, type, false);
}
