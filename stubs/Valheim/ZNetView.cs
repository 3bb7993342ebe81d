// Stand-in for the game's ZNetView: ties an object to its ZDO, a new one or the one prepared in m_initZDO.
using UnityEngine;

public class ZNetView : MonoBehaviour
{
    public static bool m_useInitZDO;
    public static ZDO m_initZDO;

    private ZDO m_zdo;

    private void Awake()
    {
        m_zdo = m_useInitZDO ? m_initZDO : ZDOMan.instance?.CreateNewZDO(transform.position, Utils.GetPrefabName(gameObject).GetStableHashCode());
        if (m_zdo != null && ZNetScene.instance) ZNetScene.instance.m_instances[m_zdo] = this;
    }

    public ZDO GetZDO() => m_zdo;

    public bool IsValid() => m_zdo != null;

    public void ClaimOwnership() => m_zdo.SetOwner(ZDOMan.instance.m_sessionID);
}
