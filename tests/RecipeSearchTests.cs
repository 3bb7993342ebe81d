/*
 * Checks a search box added to the crafting panel. The constructor builds three known recipes, a
 * HUD whose build UI has a "search" TMP_InputField, and an InventoryGui with craft and upgrade
 * tabs and a recipe list. The tests cover where the box sits, how typing filters the list, the
 * clear cross, the reset on hide, focus by the F key and the keys it holds back from the game.
 * They also cover a missing build field and a setting that is off. Dispose hides the panel, clears
 * the static input sets and turns the setting back on before destroying the world.
 */
using System;
using System.Collections;
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class RecipeSearchTests : IDisposable
    {
        private readonly GameObject _world = new("world", typeof(RectTransform));
        private readonly InventoryGui _gui;
        private readonly Hud _hud;

        // A crafting panel for Iron sword, Bronze sword and Iron nails, and the build menu with its search field.
        public RecipeSearchTests()
        {
            Localization.Initialize();
            var db = Child("db").AddComponent<ObjectDB>();
            Player.m_localPlayer = Child("player").AddComponent<Player>();
            foreach (var name in new[] { "Iron sword", "Bronze sword", "Iron nails" })
            {
                var recipe = ScriptableObject.CreateInstance<Recipe>();
                (recipe.m_item = Child(name).AddComponent<ItemDrop>()).m_itemData.m_shared.m_name = name;
                db.m_recipes.Add(recipe);
                Player.m_localPlayer.AddKnownRecipe(recipe);
            }
            _hud = Child("hud").AddComponent<Hud>();
            // This is the build menu's search field; the crafting box is expected to be cloned
            // from it, with its own placeholder and viewport.
            var field = Child("search", _hud.gameObject).AddComponent<TMP_InputField>();
            field.placeholder = Child("placeholder", field.gameObject).AddComponent<TextMeshProUGUI>();
            field.textViewport = (RectTransform)Child("viewport", field.gameObject).transform;
            _hud.m_buildUi = _hud.gameObject.AddComponent<BuildUi>();
            _gui = Child("gui").AddComponent<InventoryGui>();
            _gui.m_tabCraft = Child("craft", _gui.gameObject).AddComponent<Button>();
            _gui.m_tabUpgrade = Child("upgrade", _gui.gameObject).AddComponent<Button>();
            _gui.m_recipeListRoot = (RectTransform)Child("list").transform;
            _gui.m_recipeElementPrefab = Child("row");
        }

        public void Dispose()
        {
            _gui.Hide();
            ZInput.s_down.Clear();
            ZInput.s_held.Clear();
            BelrilorPlugin.Cfg.RecipeSearchEnabled.Value = true;
            Object.Destroy(_world);
        }

        private GameObject Child(string name, GameObject parent = null)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent((parent ?? _world).transform, false);
            return go;
        }

        /// <summary>
        /// The box is found by name under the panel, so it is null when none was made.
        /// </summary>
        private TMP_InputField Box => _gui.transform.Find("belrilor_RecipeSearch")?.GetComponent<TMP_InputField>();

        /// <summary>
        /// The private m_availableRecipes list is read through Traverse and turned into item names,
        /// in list order.
        /// </summary>
        private string[] Rows() => Traverse.Create(_gui).Field<IList>("m_availableRecipes").Value.Cast<object>()
            .Select(p => Traverse.Create(p).Property<Recipe>("Recipe").Value.m_item.name).ToArray();

        [Fact]
        public void TypingNarrowsTheRecipeListAndTheCrossBringsItBack()
        {
            _gui.Show();
            var (box, b, t) = (Box, new Vector3[4], new Vector3[4]);
            ((RectTransform)box.transform).GetWorldCorners(b);
            ((RectTransform)_gui.m_tabUpgrade.transform).GetWorldCorners(t);
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right. The box's left
            // edge must sit 8 units right of the upgrade tab's right edge. Equal sums of top and
            // bottom y mean both share a vertical centre.
            Assert.Equal((t[2].x + 8f, t[2].y + t[3].y), (b[1].x, b[1].y + b[0].y));
            // The clone's own placeholder and viewport: a hint, and text kept clear of the cross.
            float height = ((RectTransform)box.transform).sizeDelta.y;
            // The viewport's right edge is pulled in by the box height plus 2, leaving room for
            // the cross.
            Assert.Equal(("Search...", -(height + 2f)), (((TMP_Text)box.placeholder).text, box.textViewport.offsetMax.x));

            // Matching ignores case and outer spaces and treats "ö" as "o", as the three filters
            // below show.
            box.text = "iron sw";
            Assert.Equal(new[] { "Iron sword" }, Rows());
            box.text = "  IRON  ";
            Assert.Equal(new[] { "Iron sword", "Iron nails" }, Rows());
            box.text = "swörd";
            Assert.Equal(new[] { "Iron sword", "Bronze sword" }, Rows());

            var cross = box.transform.Find("ClearButton").gameObject;
            Assert.True(cross.activeSelf);
            cross.GetComponent<Button>().onClick.Invoke();
            // The cross empties the box, brings back all three rows and hides itself.
            Assert.Equal(("", 3, false), (box.text, Rows().Length, cross.activeSelf));

            box.text = "nails";
            _gui.Hide();
            // Hiding empties the box, while the list still holds the single "nails" row.
            Assert.Equal(("", 1), (box.text, Rows().Length));
        }

        [Fact]
        public void FFocusesTheBoxWhichKeepsTheKeysFromTheGame()
        {
            // A closed console, in case an open one is left over.
            Child("console").AddComponent<Console>();
            // SearchFieldFocused on the build UI is read through Traverse and must follow the
            // box's focus.
            var focused = Traverse.Create(_hud.m_buildUi).Property<bool>("SearchFieldFocused");
            _gui.Show();
            // Holding F for one frame focuses the box.
            ZInput.s_down.Add(KeyCode.F);
            Time.RunFrame(0.02f);
            Assert.Equal((true, true), (Box.isFocused, focused.Value));

            ZInput.s_held.UnionWith(new object[] { KeyCode.E, "Jump", "Mouse1", KeyCode.Mouse0, KeyCode.LeftControl, KeyCode.Backspace, KeyCode.Delete });
            // While the box has focus, E and Jump read as not held, while the mouse buttons,
            // Control, Backspace and Delete still get through.
            Assert.Equal(new[] { false, false, true, true, true, true, true }, new[] { ZInput.GetKey(KeyCode.E), ZInput.GetButton("Jump"),
                ZInput.GetButton("Mouse1"), ZInput.GetKey(KeyCode.Mouse0), ZInput.GetKey(KeyCode.LeftControl), ZInput.GetKey(KeyCode.Backspace), ZInput.GetKey(KeyCode.Delete) });
            Box.DeactivateInputField(false);
            // Right after the box loses focus, E stays blocked and the flag stays set; both clear
            // only after the next frame.
            Assert.Equal((false, true), (ZInput.GetKey(KeyCode.E), focused.Value));
            ZInput.s_down.Clear();
            Time.RunFrame(0.02f);
            Assert.Equal((true, false), (ZInput.GetKey(KeyCode.E), focused.Value));
        }

        [Fact]
        public void NoBoxWithoutTheBuildFieldAndAHiddenOneWhenOff()
        {
            var build = _hud.m_buildUi;
            // Without a build UI there is no field to clone. Two shows log the missing field only
            // once and make no box.
            _hud.m_buildUi = null;
            _gui.Show();
            _gui.Show();
            Assert.Single(PluginFixture.Log, l => l.Contains("build menu search field was not found"));
            Assert.Null(Box);

            _hud.m_buildUi = build;
            _gui.Show();
            // Turning the setting off hides the existing box on the next show.
            BelrilorPlugin.Cfg.RecipeSearchEnabled.Value = false;
            _gui.Show();
            Assert.False(Box.gameObject.activeSelf);
        }
    }
}
