// Stand-in for the game's Piece: a buildable's name, and Requirement, an ingredient with its amount per quality.
using UnityEngine;

public class Piece : MonoBehaviour
{
    public string m_name;

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_upgraderResource;

        // Crafting takes the base amount; each upgrade to a quality takes the per-level amount for it.
        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }
}
