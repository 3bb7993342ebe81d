// Stand-in for the game's UITooltip: the tooltip a UI element shows, built from its prefab.
using UnityEngine;

public class UITooltip : MonoBehaviour
{
    public GameObject m_tooltipPrefab;
}
