// Stand-in for the game's Inventory: a grid of items, saved and loaded in the item format ContainerScanner reads.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Inventory
{
    public int m_width;
    public int m_height;
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(string name, int w, int h)
    {
        m_width = w;
        m_height = h;
    }

    public ItemDrop.ItemData AddItem(GameObject prefab, int amount)
    {
        ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = amount;
        return AddItem(item) ? item : null;
    }

    // Into the first free slot, row by row.
    public bool AddItem(ItemDrop.ItemData item)
    {
        // Every item gets a new empty slot in this stub; it is never merged into an existing stack
        // of the same item as the game's inventory does.
        for (int y = 0; y < m_height; y++)
        {
            for (int x = 0; x < m_width; x++)
            {
                if (GetItemAt(x, y) != null) continue;
                item.m_gridPos = new Vector2i(x, y);
                m_inventory.Add(item);
                return true;
            }
        }
        return false;
    }

    // A loaded item takes its prefab's shared data, and its stack is clipped to the item's limit.
    private void AddItem(int prefabHash, int stack, ItemDrop.ItemData item)
    {
        GameObject prefab = ObjectDB.instance.GetItemPrefab(prefabHash);
        if (prefab == null) return;
        item.m_dropPrefab = prefab;
        item.m_shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
        item.m_stack = Mathf.Min(stack, item.m_shared.m_maxStackSize);
        m_inventory.Add(item);
    }

    public void RemoveItem(ItemDrop.ItemData item, int amount)
    {
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
    }

    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    public ItemDrop.ItemData GetItem(string name) => m_inventory.Find(i => i.m_shared.m_name == name);

    public int CountItems(string name) => m_inventory.Where(i => i.m_shared.m_name == name).Sum(i => i.m_stack);

    public void Save(ZPackage pkg)
    {
        pkg.Write((int)Version.Item.Current);
        pkg.Write((ushort)m_inventory.Count);
        foreach (ItemDrop.ItemData item in m_inventory) item.Save(pkg);
    }

    public void Load(ZPackage pkg)
    {
        var version = (Version.Item)pkg.ReadInt();
        int count = pkg.ReadUShort();
        m_inventory.Clear();
        for (int i = 0; i < count; i++)
        {
            var item = new ItemDrop.ItemData();
            int prefabHash = ItemDrop.ItemData.Load(pkg, item, version);
            AddItem(prefabHash, item.m_stack, item);
        }
    }
}
