// Stand-in for the game's UIInputHandler: passes clicks on a UI element to its handlers.
using System;
using UnityEngine;

public class UIInputHandler : MonoBehaviour
{
    public Action<UIInputHandler> m_onMiddleDown;
}
