// Stand-in for the game's ZRoutedRpc: calls addressed to a peer id, run here when meant for this peer and passed on through the peers' ZRpc otherwise.
using System;
using System.Collections.Generic;

public class ZRoutedRpc
{
    public const long Everybody = 0L;

    public static ZRoutedRpc instance { get; private set; }

    private readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();

    public ZRoutedRpc() => instance = this;

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = f;

    public void Register<T, U, V, B>(string name, Action<long, T, U, V, B> f) => m_functions[name] = f;

    // Without a target the call goes to the server: this peer on the server, the one peer a client has otherwise.
    public void InvokeRoutedRPC(string methodName, params object[] parameters)
    {
        ZNet net = ZNet.instance;
        InvokeRoutedRPC(net.IsServer() || net.m_peers.Count == 0 ? net.GetUID() : net.m_peers[0].m_uid, methodName, parameters);
    }

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        var pkg = new ZPackage();
        pkg.Write(ZNet.instance.GetUID());
        pkg.Write(targetPeerID);
        pkg.Write(methodName);
        ZRpc.Serialize(pkg, parameters);
        Route(new ZPackage(pkg.GetArray()), null);
    }

    internal void RPC_RoutedRPC(ZRpc rpc, ZPackage pkg) => Route(pkg, rpc);

    // A client passes on everything not meant for it to the server; the server passes a call on to its target, or to everybody else.
    private void Route(ZPackage pkg, ZRpc from)
    {
        ZNet net = ZNet.instance;
        long own = net.GetUID();
        long sender = pkg.ReadLong();
        long target = pkg.ReadLong();
        foreach (ZNetPeer peer in net.GetPeers())
        {
            if (target != own && peer.m_rpc != from && (target == Everybody || target == peer.m_uid || !net.IsServer()))
                peer.m_rpc.Invoke("RoutedRPC", pkg);
        }
        if ((target == own || target == Everybody) && m_functions.TryGetValue(pkg.ReadString(), out Delegate f))
            ZRpc.Call(f, sender, pkg);
    }
}
