// Stand-in for the game's MaterialMan: shader values set per object, kept where the host can read them.
using System.Collections.Generic;
using UnityEngine;

public class MaterialMan
{
    public static MaterialMan instance { get; } = new MaterialMan();

    public readonly Dictionary<(GameObject go, int nameID), Color> m_values = new Dictionary<(GameObject, int), Color>();

    public void SetValue(GameObject go, int nameID, Color value) => m_values[(go, nameID)] = value;

    public void ResetValue(GameObject go, int nameID) => m_values.Remove((go, nameID));
}
