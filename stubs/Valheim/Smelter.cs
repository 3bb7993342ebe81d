// Stand-in for the game's Smelter (smelter, kiln, windmill, refinery ...): a queue of ore and a fuel store, turned into products over game time.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Smelter : MonoBehaviour
{
    [Serializable]
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    public string m_name = "";
    public string m_addOreTooltip = "";
    public Switch m_addOreSwitch;
    public Switch m_addWoodSwitch;
    public ItemDrop m_fuelItem;
    public int m_maxOre = 10;
    public int m_maxFuel = 10;
    public float m_fuelPerProduct = 1f;
    public float m_secPerProduct = 10f;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    /// <summary>
    /// The queue and fuel live only in these fields; the game's Smelter keeps them in its ZDO,
    /// which is saved and shared.
    /// </summary>
    private readonly List<ItemConversion> m_queue = new List<ItemConversion>();
    private float m_fuel;
    private float m_bakeTimer;
    private double m_lastTime;

    private void Awake()
    {
        // Nothing here schedules UpdateSmelter, so a caller must run it; the game's Awake repeats
        // it on a timer.
        m_lastTime = ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : 0;
        if (m_addOreSwitch != null)
        {
            m_addOreSwitch.m_onUse = OnAddOre;
            m_addOreSwitch.m_onHover = OnHoverAddOre;
        }
        if (m_addWoodSwitch != null)
        {
            m_addWoodSwitch.m_onUse = OnAddFuel;
            m_addWoodSwitch.m_onHover = OnHoverAddFuel;
        }
    }

    private int GetQueueSize() => m_queue.Count;

    private float GetFuel() => m_fuel;

    private ItemConversion GetItemConversion(string itemName) => m_conversion.Find(c => c.m_from.m_itemData.m_shared.m_name == itemName);

    private ItemDrop.ItemData FindCookableItem(Inventory inventory)
    {
        foreach (ItemConversion c in m_conversion)
        {
            ItemDrop.ItemData item = inventory.GetItem(c.m_from.m_itemData.m_shared.m_name);
            if (item != null) return item;
        }
        return null;
    }

    private bool CanUseItems() => GetQueueSize() < m_maxOre || (m_fuelItem != null && GetFuel() < m_maxFuel);

    public bool OnAddOre(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        if (item == null) item = FindCookableItem(user.GetInventory());
        ItemConversion conversion = item != null ? GetItemConversion(item.m_shared.m_name) : null;
        if (conversion == null)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_noprocessableitems");
            return false;
        }
        if (GetQueueSize() >= m_maxOre)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
            return false;
        }
        user.GetInventory().RemoveItem(item, 1);
        m_queue.Add(conversion);
        user.Message(MessageHud.MessageType.Center, "$msg_added " + item.m_shared.m_name);
        return true;
    }

    public bool OnAddFuel(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        string fuel = m_fuelItem.m_itemData.m_shared.m_name;
        if (GetFuel() >= m_maxFuel)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
            return false;
        }
        // The passed item is replaced by the fuel found in the inventory, so a wrong item still
        // adds fuel; the game refuses it.
        item = user.GetInventory().GetItem(fuel);
        if (item == null)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_donthaveany " + fuel);
            return false;
        }
        user.GetInventory().RemoveItem(item, 1);
        m_fuel += 1f;
        user.Message(MessageHud.MessageType.Center, "$msg_added " + fuel);
        return true;
    }

    public string OnHoverAddOre() =>
        Localization.instance.Localize($"{m_name} ({GetQueueSize()}/{m_maxOre})\n[<color=yellow><b>$KEY_Use</b></color>] {m_addOreTooltip}");

    public string OnHoverAddFuel() =>
        Localization.instance.Localize($"{m_name} ({(int)GetFuel()}/{m_maxFuel})\n[<color=yellow><b>$KEY_Use</b></color>] $piece_smelter_add {m_fuelItem.m_itemData.m_shared.m_name}");

    // One queued item becomes its product per m_secPerProduct seconds, burning fuel where the station takes any.
    public void UpdateSmelter()
    {
        double now = ZNet.instance.GetTimeSeconds();
        m_bakeTimer += (float)(now - m_lastTime);
        m_lastTime = now;
        while (m_queue.Count > 0 && m_bakeTimer >= m_secPerProduct && (m_fuelItem == null || m_fuel >= m_fuelPerProduct))
        {
            m_bakeTimer -= m_secPerProduct;
            if (m_fuelItem != null) m_fuel -= m_fuelPerProduct;
            Instantiate(m_queue[0].m_to, transform.position, Quaternion.identity);
            m_queue.RemoveAt(0);
        }
        // An idle smelter banks no time.
        if (m_queue.Count == 0) m_bakeTimer = 0f;
    }
}
