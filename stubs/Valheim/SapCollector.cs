// Stand-in for the game's SapCollector: taps one unit of sap per m_secPerUnit seconds of game time, up to m_maxLevel.
using UnityEngine;

public class SapCollector : MonoBehaviour
{
    public float m_secPerUnit = 10f;
    public int m_maxLevel = 10;

    private int m_level;
    private float m_product;
    private double m_lastTime;

    private void Awake() => m_lastTime = ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : 0;

    public int GetLevel() => m_level;

    public void UpdateTick()
    {
        double now = ZNet.instance.GetTimeSeconds();
        m_product += (float)(now - m_lastTime);
        m_lastTime = now;
        int units = (int)(m_product / m_secPerUnit);
        m_product -= units * m_secPerUnit;
        m_level = Mathf.Min(m_maxLevel, m_level + units);
    }
}
