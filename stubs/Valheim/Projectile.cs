// Stand-in for the game's Projectile: a thrown or shot weapon that hits what its collider meets.
using UnityEngine;

public class Projectile : MonoBehaviour
{
    public EffectList m_hitEffects = new EffectList();
    public float m_damage = 10f;

    private Character m_owner;
    private ItemDrop.ItemData m_weapon;

    public void Setup(Character owner, ItemDrop.ItemData item)
    {
        m_owner = owner;
        m_weapon = item;
    }

    public static GameObject FindHitObject(Collider collider) => collider.gameObject;

    // The normal hit: the character struck takes the damage, the effects play and the projectile is gone.
    private void OnHit(Collider collider, Vector3 hitPoint)
    {
        Character target = FindHitObject(collider).GetComponent<Character>();
        if (target != null) target.Damage(new HitData { m_damage = m_damage, m_attacker = m_owner });
        m_hitEffects.Create(hitPoint, Quaternion.identity);
        ZNetScene.instance.Destroy(gameObject);
    }
}
