// Stand-in for the game's SE_Cozy: resting, which makes its character Rested after m_delay seconds.
public class SE_Cozy : StatusEffect
{
    public float m_delay = 20f;

    public override void Setup(Character character) => base.Setup(character);

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        if (m_time >= m_delay) m_character.GetSEMan().AddStatusEffect(SEMan.s_statusEffectRested);
    }
}
