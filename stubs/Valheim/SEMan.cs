// Stand-in for the game's SEMan: a character's running status effects, updated each frame.
using System.Collections.Generic;

public class SEMan
{
    public static readonly int s_statusEffectResting = "Resting".GetStableHashCode();
    public static readonly int s_statusEffectRested = "Rested".GetStableHashCode();

    private readonly Character m_character;
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character) => m_character = character;

    // A copy of ObjectDB's effect, set up on this character; one of each at a time.
    public StatusEffect AddStatusEffect(int nameHash)
    {
        StatusEffect se = GetStatusEffect(nameHash);
        if (se != null) return se;
        se = ObjectDB.instance.GetStatusEffect(nameHash)?.Clone();
        if (se == null) return null;
        m_statusEffects.Add(se);
        se.Setup(m_character);
        return se;
    }

    public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.Find(se => se.NameHash() == nameHash);

    public void Update(float dt)
    {
        foreach (StatusEffect se in m_statusEffects.ToArray()) se.UpdateStatusEffect(dt);
    }
}
