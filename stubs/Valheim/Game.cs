// Stand-in for the game's Game: the session; it starts the world and skips the night once every player is in bed.
using UnityEngine;

/// <summary>
/// Server side, skips to morning once every character ZDO is in bed; Start is empty in this stub,
/// unlike the game's.
/// </summary>
public class Game : MonoBehaviour
{
    public static int m_worldLevel;

    private bool m_sleeping;
    private double m_lastSleepTime;

    public void Start() { }

    public void UpdateSleeping()
    {
        if (!ZNet.instance.IsServer()) return;
        if (m_sleeping)
        {
            if (EnvMan.instance.IsTimeSkipping()) return;
            m_lastSleepTime = ZNet.instance.GetTimeSeconds();
            m_sleeping = false;
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "SleepStop");
        }
        else if (!EnvMan.instance.IsTimeSkipping() && (EnvMan.IsAfternoon() || EnvMan.IsNight()) &&
                 ZNet.instance.GetTimeSeconds() - m_lastSleepTime > 10.0 && EverybodyIsTryingToSleep())
        {
            EnvMan.instance.SkipToMorning();
            m_sleeping = true;
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "SleepStart");
        }
    }

    private static bool EverybodyIsTryingToSleep()
    {
        var characters = ZNet.instance.GetAllCharacterZDOS();
        return characters.Count > 0 && characters.TrueForAll(zdo => zdo.GetBool(ZDOVars.s_inBed, false));
    }
}
