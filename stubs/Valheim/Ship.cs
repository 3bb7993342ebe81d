// Stand-in for the game's Ship: a boat and the players standing on it.
using System.Collections.Generic;
using UnityEngine;

public class Ship : MonoBehaviour
{
    private static readonly List<Ship> s_currentShips = new List<Ship>();

    public List<Player> m_players = new List<Player>();

    private void Awake() => s_currentShips.Add(this);

    private void OnDestroy() => s_currentShips.Remove(this);

    public static Ship GetLocalShip() => s_currentShips.Find(ship => ship.m_players.Contains(Player.m_localPlayer));
}
