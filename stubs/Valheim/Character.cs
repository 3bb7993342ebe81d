// Stand-in for the game's Character: a creature or player with a name, level, health, status effects and its last hit.
using UnityEngine;

public class Character : MonoBehaviour
{
    public string m_name = "";
    public int m_level = 1;
    public bool m_boss;
    public bool m_tamed;
    public float m_health = 100f;

    private HitData m_lastHit;
    private SEMan m_seman;

    private void Awake() => m_seman = new SEMan(this);

    private void Update() => m_seman.Update(Time.deltaTime);

    public int GetLevel() => m_level;

    public bool IsPlayer() => this is Player;

    public bool IsBoss() => m_boss;

    public bool IsTamed() => m_tamed;

    public bool IsDead() => m_health <= 0f;

    public SEMan GetSEMan() => m_seman;

    // Interiors (dungeons) are placed high above the world.
    public bool InInterior() => transform.position.y > 3000f;

    public Vector3 GetHeadPoint() => transform.position + Vector3.up * 1.8f;

    public void Damage(HitData hit)
    {
        if (IsDead()) return;
        m_lastHit = hit;
        m_health -= hit.m_damage;
        if (IsDead()) OnDeath();
    }

    public virtual void OnDeath() { }
}
