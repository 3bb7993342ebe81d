// Stand-in for the game's ZDOMan: the world's ZDOs by id.
using System.Collections.Generic;
using UnityEngine;

public class ZDOMan
{
    // Never reused in a run, so a new world's ZDO never meets an old one's values in ZDOExtraData.
    private static uint s_nextUid = 1;

    public static ZDOMan instance { get; private set; }

    // This peer's id; the host sets it when it plays another peer.
    public long m_sessionID = 1;

    private readonly Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();

    public ZDOMan() => instance = this;

    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        var zdo = new ZDO(new ZDOID(m_sessionID, s_nextUid++));
        zdo.SetPosition(position);
        zdo.SetPrefab(prefabHash);
        zdo.SetOwner(m_sessionID);
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id) => m_objectsByID.TryGetValue(id, out ZDO zdo) ? zdo : null;

    public void DestroyZDO(ZDO zdo)
    {
        m_objectsByID.Remove(zdo.m_uid);
        ZDOExtraData.Release(zdo.m_uid);
    }
}
