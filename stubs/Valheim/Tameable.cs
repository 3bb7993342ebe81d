// Stand-in for the game's Tameable: a creature that can be tamed and named.
using UnityEngine;

public class Tameable : MonoBehaviour
{
    public string m_tamedName = "";

    public string GetText() => m_tamedName;

    public string GetHoverName() => m_tamedName.Length > 0 ? m_tamedName : GetComponent<Character>().m_name;
}
