// Stand-in for the game's Projectile: a thrown or shot weapon that hits what its collider meets.
using UnityEngine;

public class Projectile : MonoBehaviour
{
    public EffectList m_hitEffects = new EffectList();

    private Character m_owner;
    private ItemDrop.ItemData m_weapon;

    public void Setup(Character owner, ItemDrop.ItemData item)
    {
        m_owner = owner;
        m_weapon = item;
    }

    public static GameObject FindHitObject(Collider collider) => collider.gameObject;

    private void OnHit(Collider collider, Vector3 hitPoint)
    {
        m_hitEffects.Create(hitPoint, Quaternion.identity);
        ZNetScene.instance.Destroy(gameObject);
    }
}
