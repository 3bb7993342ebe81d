// Stand-in for the game's ZNetPeer: a connected peer, reached through its ZRpc.
using UnityEngine;

public class ZNetPeer
{
    public ZRpc m_rpc = new ZRpc();
    public long m_uid;
    public Vector3 m_refPos;
    public ZDOID m_characterID;
}
