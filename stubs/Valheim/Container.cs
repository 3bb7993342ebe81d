// Stand-in for the game's Container: a chest's name; its items live in its ZDO under ZDOVars.s_items.
using UnityEngine;

public class Container : MonoBehaviour
{
    public string m_name = "Container";
}
