// Stand-in for the game's Chat: the chat terminal; sending and receiving lines are left plain here.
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
    }

    private void Update() => m_hideTimer += Time.deltaTime;

    public bool HasFocus() => m_input && m_input.isFocused;

    public void SendText(Talker.Type type, string text)
    {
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

    private void OnNewChatMessage(GameObject go, long senderID, Vector3 pos, Talker.Type type, UserInfo sender, string text) =>
        AddString(sender.UserId, text, type, false);
}
