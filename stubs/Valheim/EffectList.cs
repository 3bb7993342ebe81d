// Stand-in for the game's EffectList: effect prefabs spawned at a spot, such as where a projectile hits.
using UnityEngine;

[System.Serializable]
public class EffectList
{
    public GameObject[] m_effectPrefabs = new GameObject[0];

    public void Create(Vector3 basePos, Quaternion baseRot)
    {
        foreach (GameObject prefab in m_effectPrefabs) Object.Instantiate(prefab, basePos, baseRot);
    }
}
