// Stand-in for the game's Tameable: a creature that can be tamed and named; the name lives in its ZDO.
using UnityEngine;

public class Tameable : MonoBehaviour
{
    public string m_tamedName = "";

    // m_tamedName is the name of a creature without a ZDO.
    public string GetText() => GetComponent<ZNetView>()?.GetZDO()?.GetString(ZDOVars.s_tamedName, m_tamedName) ?? m_tamedName;

    public string GetHoverName() => GetText().Length > 0 ? GetText() : GetComponent<Character>().m_name;
}
