// Stand-in for the game's Plant: a crop that grows for its grow time.
using UnityEngine;

public class Plant : MonoBehaviour
{
    public float m_growTime = 10f;

    public float GetGrowTime() => m_growTime;
}
