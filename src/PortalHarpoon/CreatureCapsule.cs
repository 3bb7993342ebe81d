using UnityEngine;

namespace Belrilor.Features.PortalHarpoon
{
    /// <summary>
    /// The thing a loaded harpoon carries: one tameable creature, stored as the full ZDO of its
    /// world object. Stars, taming, name and all the other hidden values round-trip exactly.
    /// The ZDO data lives in the weapon's custom data, which is saved with the player, so storing
    /// a creature in the harpoon survives a logout.
    /// </summary>
    internal static class CreatureCapsule
    {
        private const string KeyPrefab = "belrilor.portalharpoon.prefab";
        private const string KeyData = "belrilor.portalharpoon.zdo";
        private const string KeyName = "belrilor.portalharpoon.name";
        private const string KeyLevel = "belrilor.portalharpoon.level";

        internal static bool IsLoaded(ItemDrop.ItemData item)
        {
            return item != null && item.m_customData.ContainsKey(KeyData);
        }

        /// <summary>"Lox ★★★", or null when the capsule is empty.</summary>
        internal static string Describe(ItemDrop.ItemData item)
        {
            if (!IsLoaded(item))
            {
                return null;
            }
            item.m_customData.TryGetValue(KeyName, out string name);
            item.m_customData.TryGetValue(KeyLevel, out string levelText);
            // An absent or non-numeric level parses as 0, so no stars are shown; level 3 gives two
            // stars, since stars start above level 1.
            int.TryParse(levelText, out int level);
            // A capture with no recorded name still describes as "?" rather than failing on null.
            var sb = new System.Text.StringBuilder(Localization.instance.Localize(name ?? "?"));
            for (int i = 1; i < level; i++)
            {
                sb.Append(" ★");
            }
            return sb.ToString();
        }

        // --- capture -------------------------------------------------------------------------

        internal static bool Capture(ItemDrop.ItemData item, Character creature)
        {
            ZNetView netView = creature.GetComponent<ZNetView>();
            if (netView == null || !netView.IsValid())
            {
                return false;
            }
            ZDO zdo = netView.GetZDO();
            var package = new ZPackage();
            // The whole ZDO is serialized before the object is destroyed, because destroying it
            // discards the data this string is the only copy of.
            zdo.Serialize(package);

            var tameable = creature.GetComponent<Tameable>();
            // The prefab name is kept separately because the serialized ZDO alone cannot be
            // instantiated without knowing which prefab to spawn.
            item.m_customData[KeyPrefab] = Utils.GetPrefabName(creature.gameObject);
            item.m_customData[KeyData] = package.GetBase64();
            item.m_customData[KeyName] = tameable != null ? tameable.GetHoverName() : creature.m_name;
            item.m_customData[KeyLevel] = creature.GetLevel().ToString();

            // take ownership so the creature can be removed from here
            netView.ClaimOwnership();
            // Destroy runs only after the custom data is written, so a creature never vanishes
            // without being stored.
            ZNetScene.instance.Destroy(creature.gameObject);
            return true;
        }

        // --- release -------------------------------------------------------------------------

        /// <summary>Instantiates the stored creature at <paramref name="position"/>; the harpoon
        /// is emptied when this returns a result.</summary>
        internal static GameObject Release(ItemDrop.ItemData item, Vector3 position, Quaternion rotation)
        {
            if (!IsLoaded(item))
            {
                return null;
            }

            item.m_customData.TryGetValue(KeyPrefab, out string prefabName);
            // An empty or unknown prefab name leaves the harpoon loaded, so the creature is not
            // lost and the release can be tried again.
            GameObject prefab = string.IsNullOrEmpty(prefabName)
                ? null
                : ZNetScene.instance.GetPrefab(prefabName);
            if (prefab == null)
            {
                BelrilorPlugin.Log.LogWarning(
                    $"PortalHarpoon: stored creature prefab '{prefabName}' does not exist");
                return null;
            }

            // The same ZDO carries stars, taming, name, stamina and everything else. A new ZDOID
            // in the current sector makes the spawn a normal world object.
            ZDO zdo = null;
            GameObject instance;
            try
            {
                // A failed deserialize returns before the harpoon is cleared, keeping the stored
                // creature; the new ZDO is destroyed, or it would spawn as a default creature.
                zdo = ZDOMan.instance.CreateNewZDO(position, prefabName.GetStableHashCode());
                zdo.Deserialize(new ZPackage(item.m_customData[KeyData]));
            }
            catch (System.Exception e)
            {
                if (zdo != null) ZDOMan.instance.DestroyZDO(zdo);
                BelrilorPlugin.Log.LogError($"PortalHarpoon: could not restore stored creature: {e}");
                return null;
            }
            // Position and rotation are set after Deserialize, which would otherwise overwrite
            // them with the capture-time values.
            zdo.SetPosition(position);
            zdo.SetRotation(rotation);
            // bump the revision so the restored data is sent on
            zdo.DataRevision++;

            // Instantiate makes the new ZNetView adopt this prepared ZDO instead of creating an
            // empty one; the flags are static and must be reset in finally, or the next unrelated
            // spawn would reuse this ZDO.
            ZNetView.m_useInitZDO = true;
            ZNetView.m_initZDO = zdo;
            try
            {
                instance = UnityEngine.Object.Instantiate(prefab, position, rotation);
            }
            finally
            {
                ZNetView.m_initZDO = null;
                ZNetView.m_useInitZDO = false;
            }

            // Cleared only after a successful spawn, so any earlier failure keeps the creature in
            // the harpoon.
            Clear(item);
            return instance;
        }

        internal static void Clear(ItemDrop.ItemData item)
        {
            item.m_customData.Remove(KeyPrefab);
            item.m_customData.Remove(KeyData);
            item.m_customData.Remove(KeyName);
            item.m_customData.Remove(KeyLevel);
        }
    }
}
