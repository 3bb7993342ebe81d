// Stand-in for the game's ItemDrop: an item lying in the world, and ItemData, an item anywhere, with its save format.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public static List<ItemDrop> s_instances = new List<ItemDrop>();

    public ItemData m_itemData = new ItemData();

    private Floating m_floating;

    public void Awake()
    {
        s_instances.Add(this);
        m_floating = GetComponent<Floating>();
        if (ObjectDB.instance) m_itemData.m_dropPrefab = ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(gameObject));
    }

    [Serializable]
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public long m_crafterID;
        public string m_crafterName = "";
        public Vector2i m_gridPos;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        public ItemData Clone()
        {
            var copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public float GetMaxDurability() => m_shared.m_maxDurability + (m_quality - 1) * m_shared.m_durabilityPerLevel;

        public string GetTooltip() => GetTooltip(this, m_quality, false, m_worldLevel, m_stack, false);

        /// <summary>
        /// Only the shared description is returned, while the game's tooltip also lists the item's
        /// stats, quality and durability.
        /// </summary>
        private static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride, bool useStackOverride) =>
            item.m_shared.m_description;

        // From the prefab hash on, the format Inventory.Save writes for each item (Version.Item.Current).
        public void Save(ZPackage pkg)
        {
            pkg.Write(m_dropPrefab ? m_dropPrefab.name.GetStableHashCode() : 0);
            pkg.Write(m_stack);
            pkg.Write(m_durability);
            pkg.Write(m_gridPos);
            pkg.Write(m_quality);
            pkg.Write(m_variant);
            pkg.Write(m_crafterID);
            pkg.Write(m_crafterName);
            pkg.Write(m_customData.Count);
            foreach (KeyValuePair<string, string> data in m_customData)
            {
                pkg.Write(data.Key);
                pkg.Write(data.Value);
            }
            pkg.Write(m_worldLevel);
        }

        public static (int prefabHash, ItemData item) Load(ZPackage pkg, Version.Item version)
        {
            var item = new ItemData();
            return (Load(pkg, item, version), item);
        }

        // Returns the prefab hash, 0 for an item saved without a prefab.
        public static int Load(ZPackage pkg, ItemData item, Version.Item version)
        {
            // The version is never consulted and every field is always read, while the game's
            // loader reads only the fields that the given version saved.
            int prefabHash = pkg.ReadInt();
            item.m_stack = pkg.ReadInt();
            item.m_durability = pkg.ReadSingle();
            item.m_gridPos = pkg.ReadVector2i();
            item.m_quality = pkg.ReadInt();
            item.m_variant = pkg.ReadInt();
            item.m_crafterID = pkg.ReadLong();
            item.m_crafterName = pkg.ReadString();
            item.m_customData = new Dictionary<string, string>();
            for (int n = pkg.ReadInt(); n > 0; n--) item.m_customData[pkg.ReadString()] = pkg.ReadString();
            item.m_worldLevel = pkg.ReadInt();
            return prefabHash;
        }

        public enum ItemType
        {
            None,
            Consumable,
        }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public Sprite[] m_icons = new Sprite[0];
            public ItemType m_itemType;
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public PieceTable m_buildPieces;
        }
    }
}
