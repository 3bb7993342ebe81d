// Stand-in for the game's Fermenter: holds one brew, ready m_fermentationDuration seconds of game time after it was filled.
using UnityEngine;

public class Fermenter : MonoBehaviour
{
    public enum Status { Empty, Fermenting, Ready }

    public float m_fermentationDuration = 2400f;
    // What it holds ("" when empty) and the game time it was filled at.
    public string m_content = "";
    public double m_startTime;

    public Status GetStatus()
    {
        if (m_content.Length == 0) return Status.Empty;
        return ZNet.instance.GetTimeSeconds() - m_startTime >= m_fermentationDuration ? Status.Ready : Status.Fermenting;
    }
}
