// Stand-in for the game's CookingStation: slots whose items cook over game time, done after the cook time and burnt after twice that.
using System;
using System.Collections.Generic;
using UnityEngine;

public class CookingStation : MonoBehaviour
{
    [Serializable]
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public float m_cookTime = 10f;
    }

    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    public ItemDrop m_overCookedItem;
    // Each slot's item (null when empty) and the seconds it has cooked.
    public ItemDrop[] m_slots = new ItemDrop[1];
    public float[] m_slotTimes = new float[1];

    private double m_lastTime;

    private void Awake() => m_lastTime = ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : 0;

    public void UpdateCooking()
    {
        double now = ZNet.instance.GetTimeSeconds();
        float dt = (float)(now - m_lastTime);
        m_lastTime = now;
        for (int i = 0; i < m_slots.Length; i++)
        {
            ItemDrop item = m_slots[i];
            ItemConversion conv = item == null ? null : m_conversion.Find(c => c.m_from == item || c.m_to == item);
            if (conv == null) continue;
            float t = m_slotTimes[i] += dt;
            if (t > conv.m_cookTime * 2f) m_slots[i] = m_overCookedItem;
            else if (t > conv.m_cookTime) m_slots[i] = conv.m_to;
        }
    }
}
