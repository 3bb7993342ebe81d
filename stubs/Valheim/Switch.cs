// Stand-in for the game's Switch: an interactable spot of a piece that calls its owner back when used or hovered.
using System;
using UnityEngine;

public class Switch : MonoBehaviour
{
    public Func<Switch, Humanoid, ItemDrop.ItemData, bool> m_onUse;
    public Func<string> m_onHover;

    public bool Interact(Humanoid user, bool hold, bool alt) => m_onUse != null && m_onUse(this, user, null);
}
