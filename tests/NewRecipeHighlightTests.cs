/*
 * Checks the "belrilor_new" mark on crafting rows for recipes the player has just learned. The
 * constructor builds an ObjectDB with Sword, Club and Sword recipes, a local player and an
 * InventoryGui whose row prefab has a Button and a "selected" Image child. All of it sits under
 * one world object that Dispose destroys. Rows are read from the recipe list root. Unseen recipes
 * are stored in the player's custom data under Key and removed as the player clicks a row or moves
 * with the gamepad.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class NewRecipeHighlightTests : IDisposable
    {
        /// <summary>
        /// The value holds the names of recipes not yet seen; after the sword row is clicked it is
        /// exactly "Club".
        /// </summary>
        private const string Key = "belrilor.unseen_recipes";
        private readonly GameObject _world = new("world");
        private readonly Player _player;
        private readonly InventoryGui _gui;
        // Two recipes for the sword, with the club's between them.
        private readonly Recipe[] _recipes;

        public NewRecipeHighlightTests()
        {
            var db = Child("db").AddComponent<ObjectDB>();
            _player = Player.m_localPlayer = Child("player").AddComponent<Player>();
            // Recipes 0 and 2 share the item name "Sword", so learning one makes both show up as
            // known.
            _recipes = new[] { "Sword", "Club", "Sword" }.Select(name =>
            {
                var recipe = ScriptableObject.CreateInstance<Recipe>();
                (recipe.m_item = Child(name).AddComponent<ItemDrop>()).m_itemData.m_shared.m_name = name;
                db.m_recipes.Add(recipe);
                return recipe;
            }).ToArray();
            _gui = Child("gui").AddComponent<InventoryGui>();
            _gui.m_recipeListRoot = (RectTransform)Child("list").transform;
            _gui.m_recipeElementPrefab = Child("row");
            _gui.m_recipeElementPrefab.AddComponent<Button>();
            Child("selected").AddComponent<Image>().transform.SetParent(_gui.m_recipeElementPrefab.transform, false);
        }

        public void Dispose()
        {
            // ZInput.s_down is static, so a press added by one test would otherwise still be down
            // in the next.
            ZInput.s_down.Clear();
            Object.Destroy(_world);
        }

        private GameObject Child(string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(_world.transform, false);
            return go;
        }

        private Transform Row(int i) => _gui.m_recipeListRoot.GetChild(i);

        /// <summary>
        /// A row with no mark and a row whose mark is inactive both count as unmarked.
        /// </summary>
        private bool Marked(int i) => Row(i).Find("belrilor_new") is Transform mark && mark.gameObject.activeSelf;

        [Fact]
        public void ALearnedRecipeIsMarkedUntilThePlayerClicksIt()
        {
            _player.AddKnownRecipe(_recipes[0]);
            _player.AddKnownRecipe(_recipes[1]);
            _gui.Show();
            // Three rows are marked although only two recipes were added, because the second Sword
            // recipe is known through the shared item name.
            Assert.Equal((true, true, true), (Marked(0), Marked(1), Marked(2)));
            Assert.Equal(BelrilorPlugin.Cfg.NewRecipeHighlightColor.Value, Row(0).Find("belrilor_new").GetComponent<Image>().color);

            Row(0).GetComponent<Button>().onClick.Invoke();
            // Clicking row 0 clears both Sword rows, leaving Club as the only unseen name.
            Assert.Equal((false, true, false), (Marked(0), Marked(1), Marked(2)));
            Assert.Equal("Club", _player.m_customData[Key]);
        }

        [Fact]
        public void TheGamepadClearsTheMarkAndAKnownRecipeIsNeverMarked()
        {
            _player.AddKnownRecipe(_recipes[1]);
            _gui.Show();
            // A stick press during one frame clears the only mark, and the key is removed from
            // custom data once nothing is left unseen.
            ZInput.s_down.Add("JoyLStickDown");
            Time.RunFrame(0.02f);
            Assert.False(Marked(0));
            Assert.False(_player.m_customData.ContainsKey(Key));

            // Adding a recipe the player already knows must not mark it again.
            _player.AddKnownRecipe(_recipes[1]);
            _gui.Show();
            Assert.False(Marked(0));
            Assert.False(_player.m_customData.ContainsKey(Key));
        }
    }
}
