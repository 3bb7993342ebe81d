// Stand-in for the game's StatusEffect: an effect on a character, named by its asset name, timed from its setup.
using UnityEngine;

public class StatusEffect : ScriptableObject
{
    protected Character m_character;
    protected float m_time;

    public int NameHash() => name.GetStableHashCode();

    public StatusEffect Clone() => (StatusEffect)MemberwiseClone();

    public virtual void Setup(Character character) => m_character = character;

    public virtual void UpdateStatusEffect(float dt) => m_time += dt;
}
