using System.Collections;
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class RecipeSearchTests
    {
        private readonly GameObject _world = new("world", typeof(RectTransform));
        private readonly InventoryGui _gui;
        private readonly Hud _hud;

        // An open crafting panel listing Iron sword, Bronze sword and Iron nails, beside a build menu with its search field.
        public RecipeSearchTests()
        {
            Localization.Initialize();
            var db = Child("db").AddComponent<ObjectDB>();
            Player.m_localPlayer = Child("player").AddComponent<Player>();
            foreach (var (name, prefab) in new[] { ("Iron sword", "SwordIron"), ("Bronze sword", "SwordBronze"), ("Iron nails", "IronNails") })
            {
                var recipe = ScriptableObject.CreateInstance<Recipe>();
                recipe.m_item = Child(prefab).AddComponent<ItemDrop>();
                recipe.m_item.m_itemData.m_shared.m_name = name;
                db.m_recipes.Add(recipe);
                Player.m_localPlayer.AddKnownRecipe(recipe);
            }
            _hud = Child("hud").AddComponent<Hud>();
            Child("search", _hud.gameObject).AddComponent<TMP_InputField>();
            _hud.m_buildUi = _hud.gameObject.AddComponent<BuildUi>();
            _gui = Child("gui").AddComponent<InventoryGui>();
            var panel = Child("panel", _gui.gameObject);
            _gui.m_tabCraft = Child("craft", panel).AddComponent<Button>();
            _gui.m_tabUpgrade = Child("upgrade", panel).AddComponent<Button>();
            _gui.m_recipeListRoot = (RectTransform)Child("list", _gui.gameObject).transform;
            _gui.m_recipeElementPrefab = Child("row", _gui.gameObject);
        }

        private GameObject Child(string name, GameObject parent = null)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent((parent ?? _world).transform, false);
            return go;
        }

        private TMP_InputField Box => _gui.m_tabUpgrade.transform.parent.Find("belrilor_RecipeSearch")?.GetComponent<TMP_InputField>();

        private string[] Rows() => ((IList)AccessTools.Field(typeof(InventoryGui), "m_availableRecipes").GetValue(_gui))
            .Cast<object>().Select(p => Traverse.Create(p).Property<Recipe>("Recipe").Value.m_item.m_itemData.m_shared.m_name).ToArray();

        private void Close()
        {
            _gui.Hide();
            Object.Destroy(_world);
        }

        [Fact]
        public void TypingNarrowsTheRecipeListAndTheCrossBringsItBack()
        {
            try
            {
                _gui.Show();
                var box = Box;
                var (b, t) = (new Vector3[4], new Vector3[4]);
                ((RectTransform)box.transform).GetWorldCorners(b);
                ((RectTransform)_gui.m_tabUpgrade.transform).GetWorldCorners(t);
                Assert.Equal((t[2].x + 8f, t[2].y + t[3].y), (b[1].x, b[1].y + b[0].y));

                box.text = "iron sw";
                Assert.Equal(new[] { "Iron sword" }, Rows());
                box.text = "  IRON  ";
                Assert.Equal(new[] { "Iron sword", "Iron nails" }, Rows());
                box.text = "swörd";
                Assert.Equal(new[] { "Iron sword", "Bronze sword" }, Rows());

                var cross = box.transform.Find("ClearButton").gameObject;
                Assert.True(cross.activeSelf);
                cross.GetComponent<Button>().onClick.Invoke();
                Assert.Equal(("", 3, false), (box.text, Rows().Length, cross.activeSelf));

                box.text = "nails";
                _gui.Hide();
                Assert.Equal(("", 1), (box.text, Rows().Length));
            }
            finally
            {
                Close();
            }
        }

        [Fact]
        public void FFocusesTheBoxWhichKeepsTheKeysFromTheGame()
        {
            var console = Child("console").AddComponent<Console>();
            var focused = Traverse.Create(_hud.m_buildUi).Property<bool>("SearchFieldFocused");
            try
            {
                _gui.Show();
                ZInput.s_down.Add(KeyCode.F);
                // The open console has the keyboard, so F is its letter.
                console.m_chatWindow = (RectTransform)_world.transform;
                Time.RunFrame(0.02f);
                Assert.False(Box.isFocused);
                console.m_chatWindow = null;
                Time.RunFrame(0.02f);
                Assert.True(Box.isFocused);

                ZInput.s_held.UnionWith(new object[] { KeyCode.E, "Jump", "Mouse1", KeyCode.Mouse0, KeyCode.LeftControl, KeyCode.Backspace, KeyCode.Delete });
                bool[] Read() => new[] { ZInput.GetKeyDown(KeyCode.F), ZInput.GetKey(KeyCode.E), ZInput.GetButton("Jump"), focused.Value, ZInput.GetButton("Mouse1"),
                    ZInput.GetKey(KeyCode.Mouse0), ZInput.GetKey(KeyCode.LeftControl), ZInput.GetKey(KeyCode.Backspace), ZInput.GetKey(KeyCode.Delete) };
                Assert.Equal(new[] { false, false, false, true, true, true, true, true, true }, Read());
                Box.DeactivateInputField(false);
                Assert.Equal(new[] { false, false, false, true }, Read().Take(4));
                ZInput.s_down.Clear();
                Time.RunFrame(0.02f);
                Assert.Equal(new[] { true, true, false }, Read().Skip(1).Take(3));
            }
            finally
            {
                ZInput.s_down.Clear();
                ZInput.s_held.Clear();
                Close();
            }
        }

        [Fact]
        public void TheBoxIsHiddenWhenOffAndNotMadeWithoutTheBuildField()
        {
            var cfg = BelrilorPlugin.Cfg;
            var build = _hud.m_buildUi;
            try
            {
                _hud.m_buildUi = null;
                _gui.Show();
                _gui.Show();
                Assert.Single(PluginFixture.Log, l => l.Contains("build menu search field was not found"));
                Assert.Null(Box);

                _hud.m_buildUi = build;
                _gui.Show();
                cfg.RecipeSearchEnabled.Value = false;
                _gui.Show();
                Assert.False(Box.gameObject.activeSelf);
            }
            finally
            {
                cfg.RecipeSearchEnabled.Value = true;
                Close();
            }
        }
    }
}
