// Stand-in for the game's ZNet: the session's role, clock and peers, and the connection steps, over in-memory sockets.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public enum ConnectionStatus
    {
        None,
        Connected,
        ErrorVersion,
    }

    public static ZNet instance { get; private set; }

    // The session as the host sets it up; a test switches roles by changing these and ZDOMan.m_sessionID.
    public bool m_isServer;
    public bool m_isDedicated;
    public List<ZNetPeer> m_peers = new List<ZNetPeer>();
    public ZDOID m_characterID;
    public double m_netTime;
    public ConnectionStatus m_connectionStatus;

    private void Awake()
    {
        instance = this;
        new ZDOMan();
        new ZRoutedRpc();
    }

    private void Update() => m_netTime += Time.deltaTime;

    public bool IsServer() => m_isServer;

    public bool IsDedicated() => m_isDedicated;

    public double GetTimeSeconds() => m_netTime;

    public long GetUID() => ZDOMan.instance.m_sessionID;

    public List<ZNetPeer> GetPeers() => m_peers;

    // The local player's character and every peer's.
    public List<ZDO> GetAllCharacterZDOS() =>
        m_peers.Select(p => p.m_characterID).Prepend(m_characterID).Select(ZDOMan.instance.GetZDO).Where(zdo => zdo != null).ToList();

    public void OnNewConnection(ZNetPeer peer)
    {
        m_peers.Add(peer);
        peer.m_rpc.Register<ZPackage>("PeerInfo", RPC_PeerInfo);
        peer.m_rpc.Register<int>("Error", RPC_Error);
        peer.m_rpc.Register<ZPackage>("RoutedRPC", ZRoutedRpc.instance.RPC_RoutedRPC);
        // The client speaks first; the server answers its peer info with its own.
        if (!IsServer()) SendPeerInfo(peer.m_rpc);
    }

    private void SendPeerInfo(ZRpc rpc)
    {
        var pkg = new ZPackage();
        pkg.Write(GetUID());
        rpc.Invoke("PeerInfo", pkg);
    }

    private void RPC_PeerInfo(ZRpc rpc, ZPackage pkg)
    {
        m_peers.Find(p => p.m_rpc == rpc).m_uid = pkg.ReadLong();
        if (IsServer()) SendPeerInfo(rpc);
        else m_connectionStatus = ConnectionStatus.Connected;
    }

    // The server's reason for turning this client away.
    private void RPC_Error(ZRpc rpc, int error)
    {
        m_connectionStatus = (ConnectionStatus)error;
        Disconnect(m_peers.Find(p => p.m_rpc == rpc));
    }

    public void Disconnect(ZNetPeer peer) => m_peers.Remove(peer);
}
