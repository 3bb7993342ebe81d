// Stand-in for the game's Floating: keeps an object on the surface of the liquid it is in; the sea here is flat at 30.
using UnityEngine;

public class Floating : MonoBehaviour
{
    // How many liquid volumes it is in, and the surface level it was last told.
    public int m_inLiquid;
    public float m_liquidLevel = -10000f;

    public static float GetLiquidLevel(Vector3 p, float waveFactor, LiquidType type) => 30f;

    public void Increment(LiquidType type) => m_inLiquid++;

    public void SetLiquidLevel(float level, LiquidType type, Component surface) => m_liquidLevel = level;
}
