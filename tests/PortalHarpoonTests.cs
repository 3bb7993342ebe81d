/*
 * Tests the Portal Harpoon feature. One test checks what the item adds to ObjectDB: a tinted icon,
 * a workbench recipe, a ZNetScene prefab and a localized name, none of which appear when the
 * setting is off. The others throw the harpoon at creatures and release them with a block: a tamed
 * wolf is stored, then released where the camera looks, and wrong targets or failed releases leave
 * things as they were. Helpers keep prefabs inactive until their components are in place, build a
 * world around the local player, and reach the private Projectile.OnHit and Player.SetControls
 * through reflection. Dispose destroys the local player and camera.
 */
using System;
using System.Linq;
using Belrilor.Features.PortalHarpoon;
using HarmonyLib;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class PortalHarpoonTests : IDisposable
    {
        /// <summary>
        /// These are the spear's icon pixels. The harpoon icon is expected to scale r and b by 0.35
        /// and g by 0.70 and keep alpha, so (1, 0.5, 0.2, 1) becomes (0.35, 0.35, 0.07, 1).
        /// </summary>
        private static readonly Color[] Pixels = { new(1f, 0.5f, 0.2f, 1f), new(0.4f, 0.8f, 1f, 0f) };

        [Fact]
        public void ObjectDBAddsTheItem()
        {
            ObjectDB db = Db();
            GameObject harpoon = db.GetItemPrefab("PortalHarpoon");
            // Lookup by the name's stable hash must give the same prefab as lookup by name.
            Assert.Same(harpoon, db.GetItemPrefab("PortalHarpoon".GetStableHashCode()));
            Localization.Initialize();
            var shared = harpoon.GetComponent<ItemDrop>().m_itemData.m_shared;
            Assert.Equal("Portal Harpoon", Localization.instance.Localize(shared.m_name));
            var spear = db.GetItemPrefab("SpearChitin").GetComponent<ItemDrop>().m_itemData.m_shared;
            // The spear keeps its own name and icon pixels; only the harpoon's icon is tinted.
            Assert.Equal("$item_SpearChitin", spear.m_name);
            Assert.Equal(Pixels, spear.m_icons[0].texture.GetPixels());
            Assert.Equal(Pixels.Select(p => new Color(p.r * 0.35f, p.g * 0.70f, p.b * 0.35f, p.a)),
                shared.m_icons[0].texture.GetPixels());

            // The harpoon recipe is expected after the bench recipe Db adds, so it is the last
            // one.
            Recipe recipe = db.m_recipes.Last();
            Assert.Equal((harpoon, "piece_workbench"), (recipe.m_item.gameObject, recipe.m_craftingStation.name));
            // Each requirement is compared as item name, amount and amount per level.
            Assert.Equal(new[] { ("SpearChitin", 1, 0), ("GreydwarfEye", 20, 10), ("SurtlingCore", 5, 2) },
                recipe.m_resources.Select(r => (r.m_resItem.name, r.m_amount, r.m_amountPerLevel)));
            Assert.Same(harpoon, Scene().GetPrefab("PortalHarpoon"));

            var copy = new GameObject("copy").AddComponent<ObjectDB>();
            // A DB filled by CopyOtherDB has the same item and recipe counts, harpoon included.
            copy.CopyOtherDB(db);
            Assert.Equal((db.m_items.Count, db.m_recipes.Count), (copy.m_items.Count, copy.m_recipes.Count));

            // With the feature off, a fresh DB gets no harpoon and keeps only the bench recipe,
            // and the key is left untranslated; finally turns the setting back on.
            BelrilorPlugin.Cfg.PortalHarpoonEnabled.Value = false;
            try
            {
                ObjectDB off = Db();
                Localization.Initialize();
                Assert.True(off.GetItemPrefab("PortalHarpoon") == null && off.m_recipes.Count == 1 && Scene().GetPrefab("PortalHarpoon") == null);
                Assert.Equal("$item_portalharpoon", Localization.instance.Localize("$item_portalharpoon"));
            }
            finally
            {
                BelrilorPlugin.Cfg.PortalHarpoonEnabled.Value = true;
            }
        }

        [Fact]
        public void HarpoonStoresTheCreatureItHits()
        {
            Player player = World();
            Character wolf = Wolf();
            // Unity's overloaded == reports destroyed objects as null, so this checks that both
            // the projectile and the hit wolf are gone.
            Assert.True(Throw(player, wolf) == null && wolf == null);
            Assert.Equal("Bo stored in the harpoon", Shown);
            // A level-3 creature shows two stars after its name.
            Assert.Contains("Holds: Bo ★ ★", player.RightItem.GetTooltip());
        }

        [Fact]
        public void BlockReleasesTheCreatureWhereTheCameraLooks()
        {
            Player player = World();
            Throw(player, Wolf());
            // With a creature inside, blocking releases it and the player ends up not blocking.
            Block(player);
            Assert.False(player.IsBlocking());
            Character wolf = Character.GetAllCharacters().Last();
            Assert.Equal("Wolf", Utils.GetPrefabName(wolf.gameObject));
            // The camera sits at height 10 and looks 45° down, so its ray meets height 0 at z =
            // 10. The wolf is expected 0.1 above that point, facing back along -z. Both distances
            // are summed into one tolerance.
            Assert.True(Vector3.Distance(new Vector3(0f, 0.1f, 10f), wolf.transform.position)
                + Vector3.Distance(new Vector3(0f, 0f, -1f), wolf.transform.forward) < 1e-4f);
            // Level, tamed state and name come back from the stored data.
            Assert.Equal((3, true, "Bo"), (wolf.GetLevel(), wolf.IsTamed(), wolf.GetComponent<Tameable>().GetHoverName()));
            Assert.False(CreatureCapsule.IsLoaded(player.RightItem));
            Assert.Equal("Bo ★ ★ released", Shown);
        }

        [Fact]
        public void OnlyALivingTameableCreatureFitsAnEmptyHarpoon()
        {
            Player player = World();
            var item = player.RightItem;
            Character boss = Wolf(), dead = Wolf();
            boss.m_boss = true;
            dead.m_health = 0f;
            var other = new GameObject("other").AddComponent<Player>();
            var deer = new GameObject("Deer").AddComponent<Character>();
            // The other player, the boss, the dead wolf and the deer without Tameable are all
            // refused. Each still takes the hit and ends at 90 health, while the dead one stays at
            // 0.
            foreach (Character target in new[] { other, boss, dead, deer })
            {
                // OnHit is handed the target's collider, so every target needs one.
                target.gameObject.AddComponent<Collider>();
                Assert.True(Throw(player, target) == null);
                Assert.Equal(target == dead ? 0f : 90f, target.m_health);
            }
            Assert.Contains("Empty.", item.GetTooltip());
            // The static GetTooltip overload, found by reflection, still returns the bare
            // description, while the instance call above adds the "Empty." line.
            Assert.Equal(item.m_shared.m_description, AccessTools.GetDeclaredMethods(typeof(ItemDrop.ItemData))
                .Single(m => m.Name == "GetTooltip" && m.IsStatic).Invoke(null, new object[] { item, 1, true, 0f, 1, false }));

            Throw(player, Wolf());
            Character second = Wolf();
            Throw(player, second);
            // A loaded harpoon refuses a second wolf, which shows the message and takes the normal
            // hit.
            Assert.Equal(("The harpoon already holds a creature", 90f), (Shown, second.m_health));
        }

        [Fact]
        public void AFailedReleaseKeepsTheCreature()
        {
            Player player = World();
            Throw(player, Wolf());
            var item = player.RightItem;
            var other = new GameObject("other").AddComponent<Player>();
            // Another player holds the same loaded item, so its later block shows that only the
            // local player releases.
            other.RightItem = item;
            int count = Character.GetAllCharacters().Count;
            // Each state stops the release while it is on: dead, teleporting, attached, an item
            // with build pieces, and attacking. Each is switched on for one block and off again.
            foreach (Action<bool> state in new Action<bool>[]
            {
                on => player.m_health = on ? 0f : 100f, on => player.m_teleporting = on, on => player.m_attached = on,
                on => item.m_shared.m_buildPieces = on ? new PieceTable() : null, on => player.m_inAttack = on,
            })
            {
                state(true);
                Block(player);
                state(false);
            }
            Block(other);
            Assert.True(other.IsBlocking());

            // Looking 45° upward gives no point to release at.
            GameCamera.instance.transform.rotation = Look(1f);
            Block(player);
            Assert.Equal("Nowhere to release the creature there", Shown);

            GameCamera.instance.transform.rotation = Look(-1f);
            string data = item.m_customData["belrilor.portalharpoon.zdo"];
            // The stored creature data is swapped for a value that cannot be restored, so the
            // release must fail and log an error.
            item.m_customData["belrilor.portalharpoon.zdo"] = "AAAA";
            Block(player);
            Assert.Contains(PluginFixture.Log, l => l.StartsWith("[Error:belrilor] PortalHarpoon: could not restore stored creature"));
            // The ZDO made for the spawn that failed is gone; the next one follows it.
            ZDOID next = ZDOMan.instance.CreateNewZDO(Vector3.zero, 0).m_uid;
            // The ZDOID record's with-expression builds the id just before the new one.
            Assert.Null(ZDOMan.instance.GetZDO(next with { ID = next.ID - 1 }));
            item.m_customData["belrilor.portalharpoon.zdo"] = data;
            // A new scene with no prefabs replaces the one holding the wolf prefab, so the
            // restored data names a prefab that no longer exists.
            Scene();
            Block(player);
            Assert.Contains("[Warning:belrilor] PortalHarpoon: stored creature prefab 'Wolf' does not exist", PluginFixture.Log);
            // After both failures the item is still loaded and no character has been added.
            Assert.True(CreatureCapsule.IsLoaded(item));
            Assert.Equal(count, Character.GetAllCharacters().Count);
        }

        public void Dispose()
        {
            // Unity's bool conversion skips a missing or destroyed player or camera.
            foreach (Component c in new Component[] { Player.m_localPlayer, GameCamera.instance })
                if (c) Object.Destroy(c.gameObject);
            Player.m_localPlayer = null;
        }

        // Under an inactive holder it wakes only when copied.
        private static GameObject Hidden(string name, GameObject holder = null)
        {
            var go = new GameObject(name);
            // Without a holder the object is inactive itself; Db and Scene activate it once its
            // components are added.
            go.SetActive(holder != null);
            go.transform.SetParent(holder?.transform, false);
            return go;
        }

        private static ObjectDB Db()
        {
            GameObject holder = Hidden("prefabs"), go = Hidden("db");
            var db = go.AddComponent<ObjectDB>();
            foreach (string name in new[] { "SpearChitin", "GreydwarfEye", "SurtlingCore" })
            {
                GameObject item = Hidden(name, holder);
                item.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = "$item_" + name;
                db.m_items.Add(item);
            }
            var icon = new Texture2D(2, 1, TextureFormat.RGBA32, false);
            icon.SetPixels(Pixels);
            db.m_items[0].GetComponent<ItemDrop>().m_itemData.m_shared.m_icons = new[] { Sprite.Create(icon, new Rect(0, 0, 2, 1), Vector2.zero, 100f) };
            var bench = ScriptableObject.CreateInstance<Recipe>();
            bench.m_item = db.m_items[1].GetComponent<ItemDrop>();
            bench.m_craftingStation = Hidden("piece_workbench", holder).AddComponent<CraftingStation>();
            db.m_recipes.Add(bench);
            // Activating last lets the ObjectDB wake with its items and recipes already filled in.
            go.SetActive(true);
            return db;
        }

        private static ZNetScene Scene(params GameObject[] prefabs)
        {
            GameObject go = Hidden("scene");
            var scene = go.AddComponent<ZNetScene>();
            scene.m_prefabs.AddRange(prefabs);
            // The scene likewise wakes with its prefab list already filled.
            go.SetActive(true);
            return scene;
        }

        // A local player with an empty harpoon, a camera looking at the ground ahead, a wolf prefab.
        private static Player World()
        {
            new ZDOMan();
            GameObject wolf = Hidden("Wolf", Hidden("prefabs"));
            wolf.AddComponent<ZNetView>();
            wolf.AddComponent<Character>();
            wolf.AddComponent<Tameable>();
            wolf.AddComponent<Collider>();
            Scene(wolf);
            Localization.Initialize();
            Transform camera = new GameObject("camera").AddComponent<GameCamera>().transform;
            camera.position = new Vector3(0f, 10f, 0f);
            camera.rotation = Look(-1f);
            Player.m_localPlayer = new GameObject("player").AddComponent<Player>();
            // The harpoon is told apart by its item name alone.
            Player.m_localPlayer.RightItem = new ItemDrop.ItemData { m_shared = { m_name = PortalHarpoonItem.ItemName } };
            return Player.m_localPlayer;
        }

        // A tamed level-3 wolf named Bo.
        private static Character Wolf()
        {
            // The inactive prefab wakes in the copy, whose ZNetView carries the ZDO that takes
            // level, tamed state and name.
            GameObject wolf = Object.Instantiate(ZNetScene.instance.GetPrefab("Wolf"), Vector3.zero, Quaternion.identity);
            ZDO zdo = wolf.GetComponent<ZNetView>().GetZDO();
            zdo.Set(ZDOVars.s_level, 3);
            zdo.Set(ZDOVars.s_tamed, true);
            zdo.Set(ZDOVars.s_tamedName, "Bo");
            return wolf.GetComponent<Character>();
        }

        private static Projectile Throw(Player owner, Character target)
        {
            var projectile = new GameObject("projectile").AddComponent<Projectile>();
            // Setup with the right-hand item makes the projectile carry the harpoon the feature
            // reads.
            projectile.Setup(owner, owner.RightItem);
            AccessTools.Method(typeof(Projectile), "OnHit").Invoke(projectile,
                new object[] { target.GetComponent<Collider>(), target.transform.position });
            return projectile;
        }

        /// <summary>
        /// With y = -1 the camera looks 45° down; with y = 1 it looks 45° up.
        /// </summary>
        private static Quaternion Look(float y) => Quaternion.LookRotation(new Vector3(0f, y, 1f));

        private static string Shown => MessageHud.instance.m_messages.Last();

        /// <summary>
        /// Blocking goes through the private SetControls method, called by reflection with both
        /// flags true.
        /// </summary>
        private static void Block(Player player) =>
            AccessTools.Method(typeof(Player), "SetControls").Invoke(player, new object[] { true, true });
    }
}
