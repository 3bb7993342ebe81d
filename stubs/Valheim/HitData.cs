// Stand-in for the game's HitData: one hit on a character, with its kind, damage and attacker.
public class HitData
{
    public enum HitType
    {
        EnemyHit, PlayerHit, Fall, Drowning, Burning, Freezing, Poisoned, Water, Smoke, EdgeOfWorld, Impact, Cart,
        Tree, Self, Structural, Turret, Boat, Stalagtite, Catapult, CinderFire, AshlandOcean, Lava, Immolation, Sinking,
    }

    public HitType m_hitType;
    public float m_damage;
    public Character m_attacker;

    public Character GetAttacker() => m_attacker;
}
