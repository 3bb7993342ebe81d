// Stand-in for the game's Minimap: its pins; the stand-in has no large map to open.
using System.Collections.Generic;
using UnityEngine;

public class Minimap : MonoBehaviour
{
    public enum PinType
    {
        Icon0,
        /// <summary>
        /// Without Icon1, Icon2 is 1 and Icon3 is 2 here, not 2 and 3.
        /// </summary>
        Icon2,
        Icon3,
    }

    public class PinData
    {
        public Vector3 m_pos;
        public string m_name;
        public PinType m_type;
        public bool m_save;
    }

    public static Minimap instance { get; private set; }

    public readonly List<PinData> m_pins = new List<PinData>();

    private void Awake() => instance = this;

    public static bool IsOpen() => false;

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked)
    {
        var pin = new PinData { m_pos = pos, m_name = name, m_type = type, m_save = save };
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin) => m_pins.Remove(pin);
}
