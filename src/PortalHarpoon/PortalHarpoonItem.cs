/*
 * Builds the harpoon item at runtime and keeps it registered wherever the game's item databases
 * are set up. The first ObjectDB that already holds items makes a renamed, icon-tinted copy of the
 * prefab named by SourcePrefab plus a recipe for it; both are cached in static fields and added
 * again to each later ObjectDB, including copied ones. The ZNetScene prefix hands the cached
 * prefab to the network scene before it indexes prefabs by name, and the localization hooks add
 * the English strings from Words. Every hook is skipped while the PortalHarpoonEnabled setting is
 * off.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Belrilor.Features.PortalHarpoon
{
    /// <summary>
    /// The item itself: a copy of the Abyssal Harpoon prefab with its own name, description and
    /// a tinted icon, registered through the ObjectDB hooks together with its recipe.
    /// </summary>
    [HarmonyPatch]
    internal static class PortalHarpoonItem
    {
        /// <summary>
        /// GameObject name of the copy, the name ObjectDB and ZNetScene look it up by.
        /// </summary>
        internal const string PrefabName = "PortalHarpoon";
        /// <summary>
        /// IsPortalHarpoon matches on this shared name, so it is also how the item is recognised.
        /// </summary>
        internal const string ItemName = "$item_portalharpoon";
        private const string SourcePrefab = "SpearChitin";
        private const string WorkbenchPrefab = "piece_workbench";
        /// <summary>
        /// Multiplies each icon channel: a white pixel (1,1,1) becomes (0.35,0.70,0.35).
        /// </summary>
        private static readonly Color IconTint = new Color(0.35f, 0.70f, 0.35f);

        /// <summary>
        /// English text for every key the item, tooltip and messages use; the same set is added for
        /// whichever language is set up.
        /// </summary>
        private static readonly Dictionary<string, string> Words = new Dictionary<string, string>
        {
            ["item_portalharpoon"] = "Portal Harpoon",
            ["item_portalharpoon_description"] =
                "An Abyssal Harpoon threaded with surtling fire and greydwarf sight. A tameable " +
                "creature it strikes is pulled inside; right click to set it down somewhere else. " +
                "Stars, taming and name survive the trip.",
            ["item_portalharpoon_holds"] = "Holds",
            ["item_portalharpoon_empty"] = "Empty. Hit a tameable creature to store it.",
            ["msg_portalharpoon_captured"] = "stored in the harpoon",
            ["msg_portalharpoon_released"] = "released",
            ["msg_portalharpoon_full"] = "The harpoon already holds a creature",
            ["msg_portalharpoon_nospot"] = "Nowhere to release the creature there",
        };

        /// <summary>
        /// Process-wide cache: created once and reused for every ObjectDB and ZNetScene instance
        /// that follows.
        /// </summary>
        private static GameObject s_holder;
        private static GameObject s_prefab;
        private static Recipe s_recipe;

        /// <summary>
        /// Both are non-public members reached through reflection and invoked later.
        /// </summary>
        private static readonly MethodInfo UpdateRegisters =
            AccessTools.Method(typeof(ObjectDB), "UpdateRegisters");
        private static readonly MethodInfo AddWord =
            AccessTools.Method(typeof(Localization), "AddWord");

        internal static bool Enabled => BelrilorPlugin.Cfg.PortalHarpoonEnabled.Value;

        internal static bool IsPortalHarpoon(ItemDrop.ItemData item)
        {
            // Any item whose shared name equals ItemName counts, wherever it was created.
            return item != null && item.m_shared != null && item.m_shared.m_name == ItemName;
        }

        // --- registration --------------------------------------------------------------------

        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        [HarmonyPostfix]
        private static void ObjectDB_Awake_Postfix(ObjectDB __instance)
        {
            if (Enabled)
            {
                Register(__instance);
            }
        }

        /// <summary>
        /// A database filled by copying would otherwise lack the item and its recipe.
        /// </summary>
        [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
        [HarmonyPostfix]
        private static void ObjectDB_CopyOtherDB_Postfix(ObjectDB __instance)
        {
            // a database copied from another one needs the item as well
            if (Enabled)
            {
                Register(__instance);
            }
        }

        /// <summary>
        /// Adds the prefab only when an ObjectDB has already built it; the Contains check keeps
        /// repeated scene loads from adding it twice.
        /// </summary>
        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        [HarmonyPrefix]
        private static void ZNetScene_Awake_Prefix(ZNetScene __instance)
        {
            // ZNetScene.Awake builds m_namedPrefabs from m_prefabs, so this is the last point
            // where the prefab can be added for networking and spawning to resolve it by name
            if (!Enabled || s_prefab == null || __instance.m_prefabs.Contains(s_prefab))
            {
                return;
            }
            __instance.m_prefabs.Add(s_prefab);
        }

        /// <summary>
        /// Each language setup gets the strings again.
        /// </summary>
        [HarmonyPatch(typeof(Localization), "SetupLanguage")]
        [HarmonyPostfix]
        private static void Localization_SetupLanguage_Postfix(Localization __instance)
        {
            if (Enabled)
            {
                AddWords(__instance);
            }
        }

        /// <summary>
        /// Can run any number of times on the same database: each add is guarded by Contains, and
        /// prefab and recipe are built only once.
        /// </summary>
        private static void Register(ObjectDB db)
        {
            // An empty item list means the source prefab cannot be found yet; a later call does
            // the work.
            if (db.m_items.Count == 0)
            {
                return; // before the vanilla items are in the database
            }

            // If the source prefab is missing, s_prefab stays null and the next ObjectDB tries
            // again.
            if (s_prefab == null && !CreatePrefab(db))
            {
                return;
            }

            bool added = false;
            if (!db.m_items.Contains(s_prefab))
            {
                db.m_items.Add(s_prefab);
                added = true;
            }
            // When ingredients are missing s_recipe stays null and later calls retry; the item is
            // still added but cannot be crafted.
            if (s_recipe == null)
            {
                s_recipe = CreateRecipe(db);
            }
            if (s_recipe != null && !db.m_recipes.Contains(s_recipe))
            {
                db.m_recipes.Add(s_recipe);
            }
            // Lookups are rebuilt only when the item list changed; a newly added recipe alone does
            // not trigger it.
            if (added)
            {
                UpdateRegisters.Invoke(db, null); // rebuild the item lookups
            }
            // Words are added here too, because the current language may have been set up before
            // the item existed.
            if (Localization.instance != null)
            {
                AddWords(Localization.instance);
            }
        }

        // --- item construction ---------------------------------------------------------------

        private static bool CreatePrefab(ObjectDB db)
        {
            GameObject source = db.GetItemPrefab(SourcePrefab);
            if (source == null)
            {
                BelrilorPlugin.Log.LogWarning(
                    $"PortalHarpoon: item prefab '{SourcePrefab}' not found, item not added");
                return false;
            }

            // the copy lives under an inactive holder, so it never wakes up in the world itself
            s_holder = new GameObject("belrilor_prefabs");
            s_holder.SetActive(false);
            // Keeps the holder, and the prefab under it, across scene loads so the cached s_prefab
            // stays valid for later databases.
            Object.DontDestroyOnLoad(s_holder);

            s_prefab = Object.Instantiate(source, s_holder.transform);
            // Replaces the "(Clone)" suffix Unity's Instantiate adds, so lookups by PrefabName
            // find it.
            s_prefab.name = PrefabName;

            // Only name, description and icons change; every other stat comes from the source
            // prefab.
            ItemDrop.ItemData.SharedData shared = s_prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = ItemName;
            shared.m_description = "$item_portalharpoon_description";

            // Each slot starts as the original icon, which stays when TintSprite returns null or
            // throws.
            var icons = new Sprite[shared.m_icons.Length];
            for (int i = 0; i < icons.Length; i++)
            {
                icons[i] = shared.m_icons[i];
                try
                {
                    icons[i] = TintSprite(shared.m_icons[i], IconTint) ?? shared.m_icons[i];
                }
                catch (System.Exception e)
                {
                    BelrilorPlugin.Log.LogWarning($"PortalHarpoon: could not tint icon, using the Abyssal Harpoon one: {e.Message}");
                }
            }
            shared.m_icons = icons;
            return true;
        }

        private static Recipe CreateRecipe(ObjectDB db)
        {
            // The source item is also the first ingredient and is consumed by crafting.
            ItemDrop harpoon = GetItem(db, SourcePrefab);
            ItemDrop eye = GetItem(db, "GreydwarfEye");
            ItemDrop core = GetItem(db, "SurtlingCore");
            if (harpoon == null || eye == null || core == null)
            {
                BelrilorPlugin.Log.LogWarning("PortalHarpoon: recipe ingredients missing, item cannot be crafted");
                return null;
            }

            // Prefers the workbench; if no recipe uses one, the harpoon's own station is taken,
            // and it may stay null.
            CraftingStation station = FindStation(db, WorkbenchPrefab);
            if (station == null)
            {
                // fall back to the station that crafts the harpoon
                station = db.GetRecipe(harpoon.m_itemData)?.m_craftingStation;
            }

            // At quality 1 the cost is 1 source item, 20 GreydwarfEye and 5 SurtlingCore; the
            // per-level amounts apply to upgrades, and the same station repairs it.
            var recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_PortalHarpoon";
            recipe.m_item = s_prefab.GetComponent<ItemDrop>();
            recipe.m_amount = 1;
            recipe.m_enabled = true;
            recipe.m_craftingStation = station;
            recipe.m_repairStation = station;
            recipe.m_minStationLevel = 1;
            recipe.m_resources = new Piece.Requirement[]
            {
                new Piece.Requirement { m_resItem = harpoon, m_amount = 1, m_amountPerLevel = 0 },
                new Piece.Requirement { m_resItem = eye, m_amount = 20, m_amountPerLevel = 10 },
                new Piece.Requirement { m_resItem = core, m_amount = 5, m_amountPerLevel = 2 },
            };
            return recipe;
        }

        private static ItemDrop GetItem(ObjectDB db, string prefabName)
        {
            GameObject prefab = db.GetItemPrefab(prefabName);
            return prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        }

        private static CraftingStation FindStation(ObjectDB db, string prefabName)
        {
            // Returns the first station, in recipe order, whose GameObject name matches exactly.
            foreach (Recipe recipe in db.m_recipes)
            {
                CraftingStation station = recipe.m_craftingStation;
                if (station != null && station.name == prefabName)
                {
                    return station;
                }
            }
            return null;
        }

        private static void AddWords(Localization localization)
        {
            foreach (KeyValuePair<string, string> kv in Words)
            {
                // One reflective AddWord call per entry, key then text.
                AddWord.Invoke(localization, new object[] { kv.Key, kv.Value });
            }
        }

        // --- icon ------------------------------------------------------------------------------

        private static Sprite TintSprite(Sprite sprite, Color tint)
        {
            // Without a graphics device (batch mode or a dedicated server) no tinting is possible,
            // so null keeps the original icon.
            if (sprite == null || sprite.texture == null || SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
            {
                return null;
            }

            Texture2D source = sprite.texture;
            Rect rect = sprite.textureRect;
            int width = Mathf.RoundToInt(rect.width);
            int height = Mathf.RoundToInt(rect.height);
            if (width <= 0 || height <= 0)
            {
                return null;
            }

            RenderTexture previous = RenderTexture.active;
            // Sized to the whole texture because the sprite rect is in the texture's coordinates;
            // Blit copies on the GPU, so the source need not be readable.
            RenderTexture temp = RenderTexture.GetTemporary(
                source.width, source.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            Texture2D scratch;
            try
            {
                Graphics.Blit(source, temp);
                RenderTexture.active = temp;
                scratch = new Texture2D(width, height, TextureFormat.RGBA32, false);
                // Copies only the sprite's rect into scratch at its origin: a 64x64 sprite at
                // (128,0) in a 512x512 atlas yields a 64x64 texture.
                scratch.ReadPixels(new Rect(rect.x, rect.y, width, height), 0, 0);
            }
            finally
            {
                // Restoring the previous active target and releasing the temporary in finally
                // holds even when the blit or read throws.
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(temp);
            }

            Color[] pixels = scratch.GetPixels();
            for (int i = 0; i < pixels.Length; i++)
            {
                Color p = pixels[i];
                // Alpha is kept, so transparent parts stay transparent: (1,1,1,0.8) becomes
                // (0.35,0.70,0.35,0.8).
                pixels[i] = new Color(p.r * tint.r, p.g * tint.g, p.b * tint.b, p.a);
            }
            scratch.SetPixels(pixels);
            // Apply uploads the changed pixels to the GPU; without it the sprite would show the
            // untinted copy.
            scratch.Apply();
            scratch.name = source.name + "_portal";

            // Covers the whole scratch texture with a centred pivot and the source's
            // pixelsPerUnit, so the icon keeps its size.
            var result = Sprite.Create(scratch, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), sprite.pixelsPerUnit);
            result.name = sprite.name + "_portal";
            return result;
        }
    }
}
