// Stand-in for the game's InventoryGrid: the slots showing an inventory, rebuilt when its size changes.
using System.Collections.Generic;
using UnityEngine;

public class InventoryGrid : MonoBehaviour
{
    private Inventory m_inventory;
    private int m_width;
    private int m_height;
    private readonly List<InventoryElement> m_elements = new List<InventoryElement>();

    public Inventory GetInventory() => m_inventory;

    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        UpdateGui(player, dragItem);
    }

    // One element a slot, row by row, each with its own input handler.
    private void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        // This stub stops here unless the size changed and never fills slots, unlike the game,
        // which also redraws each slot's icon and amount every call.
        if (m_inventory.m_width == m_width && m_inventory.m_height == m_height) return;
        foreach (InventoryElement element in m_elements) Destroy(element.gameObject);
        m_elements.Clear();
        m_width = m_inventory.m_width;
        m_height = m_inventory.m_height;
        for (int i = 0; i < m_width * m_height; i++)
        {
            var go = new GameObject("Element", typeof(RectTransform), typeof(InventoryElement), typeof(UIInputHandler));
            go.transform.SetParent(transform, false);
            m_elements.Add(go.GetComponent<InventoryElement>());
        }
    }

    private Vector2i GetButtonPos(GameObject go)
    {
        int index = m_elements.FindIndex(e => e.gameObject == go);
        return index < 0 ? new Vector2i(-1, -1) : new Vector2i(index % m_width, index / m_width);
    }
}
