// Stand-in for the game's Hud: the in-game overlay holding the build menu.
using UnityEngine;

public class Hud : MonoBehaviour
{
    public static Hud instance { get; private set; }

    public BuildUi m_buildUi;

    private void Awake() => instance = this;
}
