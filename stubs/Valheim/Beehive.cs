// Stand-in for the game's Beehive: makes one unit of honey per m_secPerUnit seconds of game time, up to m_maxHoney.
using UnityEngine;

public class Beehive : MonoBehaviour
{
    public float m_secPerUnit = 10f;
    public int m_maxHoney = 4;

    private int m_honey;
    private float m_product;
    private double m_lastTime;

    private void Awake() => m_lastTime = ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : 0;

    public int GetHoneyLevel() => m_honey;

    public void UpdateBees()
    {
        double now = ZNet.instance.GetTimeSeconds();
        m_product += (float)(now - m_lastTime);
        m_lastTime = now;
        int units = (int)(m_product / m_secPerUnit);
        m_product -= units * m_secPerUnit;
        m_honey = Mathf.Min(m_maxHoney, m_honey + units);
    }
}
