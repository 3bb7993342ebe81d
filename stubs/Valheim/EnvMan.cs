// Stand-in for the game's EnvMan: the day on the game clock, the night skip and the wind.
using UnityEngine;

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance { get; private set; }

    public float m_dayLengthSec = 1200f;
    public bool m_debugWind;
    public float m_edgeOfWorldWidth = 500f;

    private bool m_skipTime;
    private double m_skipTarget;
    private Vector3 m_windDir = Vector3.forward;

    private void Awake() => instance = this;

    // A skip takes one frame: the clock jumps to the morning.
    private void Update()
    {
        if (!m_skipTime) return;
        ZNet.instance.m_netTime = m_skipTarget;
        m_skipTime = false;
    }

    // 0 at midnight, 0.5 at noon.
    private float GetDayFraction() => (float)(ZNet.instance.GetTimeSeconds() % m_dayLengthSec / m_dayLengthSec);

    public static bool IsNight()
    {
        float f = instance.GetDayFraction();
        return f < 0.25f || f >= 0.75f;
    }

    public static bool IsAfternoon()
    {
        float f = instance.GetDayFraction();
        return f >= 0.5f && f < 0.75f;
    }

    public bool IsTimeSkipping() => m_skipTime;

    public void SkipToMorning()
    {
        double now = ZNet.instance.GetTimeSeconds();
        m_skipTarget = now - now % m_dayLengthSec + m_dayLengthSec * (GetDayFraction() < 0.25f ? 0.25 : 1.25);
        m_skipTime = true;
    }

    public void SetTargetWind(Vector3 dir, float intensity) => m_windDir = dir;

    public Vector3 GetWindDir() => m_windDir;
}
