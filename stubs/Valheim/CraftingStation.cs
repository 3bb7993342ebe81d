// Stand-in for the game's CraftingStation: a workbench or forge; using it opens the crafting panel there.
using UnityEngine;

public class CraftingStation : MonoBehaviour
{
    public bool m_canRepair = true;
    public bool m_upgrader;

    public bool Interact(Humanoid user, bool repeat, bool alt)
    {
        if (repeat || user == null || user != Player.m_localPlayer) return false;
        Player.m_localPlayer.SetCraftingStation(this);
        InventoryGui.instance.Show();
        return true;
    }
}
