// Stand-in for the game's Character: a creature or player with a name, level and taming (from its ZDO), health, status effects and its last hit.
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    public string m_name = "";
    public int m_level = 1;
    public bool m_boss;
    public bool m_tamed;
    public float m_health = 100f;

    private static readonly List<Character> s_characters = new List<Character>();

    private HitData m_lastHit;
    private SEMan m_seman;

    private void Awake()
    {
        m_seman = new SEMan(this);
        s_characters.Add(this);
    }

    private void OnDestroy() => s_characters.Remove(this);

    public static List<Character> GetAllCharacters() => s_characters;

    private void Update() => m_seman.Update(Time.deltaTime);

    // Level and taming live in the creature's ZDO, so they travel with it; the fields are the values without one.
    public int GetLevel() => GetZDO()?.GetInt(ZDOVars.s_level, m_level) ?? m_level;

    private ZDO GetZDO() => GetComponent<ZNetView>()?.GetZDO();

    public bool IsPlayer() => this is Player;

    public bool IsBoss() => m_boss;

    public bool IsTamed() => GetZDO()?.GetBool(ZDOVars.s_tamed, m_tamed) ?? m_tamed;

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
