/*
 * Tests chat item links. Middle-clicking an inventory slot or a recipe posts a linked line, and
 * links sent by RPC decorate a sender's matching text. Hovering a link shows the item's tooltip,
 * and a focused chat frees the cursor. The constructor builds a fresh UI and four items under one
 * root, which Dispose destroys. As switches the session id to act as a sender and always puts 1
 * back. Link is the regex prefix of a decorated label, and Visible strips tags so only the text a
 * player sees is compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Belrilor.Features.ItemLink;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Xunit;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class ItemLinkTests : IDisposable
    {
        /// <summary>
        /// The link id is matched as digits because it is given out at run time.
        /// </summary>
        const string Link = "<link=\"belrilor:\\d+\"><color=#8FD3FF>";

        readonly GameObject _root = new("ItemLink");
        readonly ObjectDB _db = new GameObject("DB").AddComponent<ObjectDB>();
        readonly Chat _chat;
        readonly InventoryGui _gui;
        readonly Player _player;
        readonly Recipe _sword = ScriptableObject.CreateInstance<Recipe>();

        public ItemLinkTests()
        {
            Localization.Initialize();
            new GameObject("ZNet").AddComponent<ZNet>();
            foreach (var (name, quality) in new[] { ("Wood", 1), ("Iron", 1), ("Leather scraps", 1), ("Iron sword", 4) })
            {
                var go = Child<Transform>(_root, name).gameObject;
                go.SetActive(false);
                go.AddComponent<ItemDrop>().m_itemData.m_shared = new() { m_name = name, m_description = name + " text", m_maxStackSize = 50, m_maxQuality = quality };
                _db.m_items.Add(go);
            }
            _db.CopyOtherDB(_db);
            _sword.m_item = Prefab("Iron sword");
            // Wood 2 (+1 per level), Iron 20 (+10) and Leather scraps 3 (+3), the amounts the
            // recipe lines below check.
            _sword.m_resources = new[] { Req("Wood", 2, 1), Req("Iron", 20, 10), Req("Leather scraps", 3, 3) };

            var canvas = Child<Canvas>(_root, "Canvas");
            _chat = Child<Chat>(canvas.gameObject, "Chat");
            _chat.m_chatWindow = Child<RectTransform>(_chat.gameObject, "Window");
            _chat.m_output = Child<TextMeshProUGUI>(_chat.m_chatWindow.gameObject, "Output");
            _chat.m_input = Child<TMP_InputField>(_chat.gameObject, "Input");
            _gui = Child<InventoryGui>(_root, "Gui");
            _gui.m_recipeListRoot = Child<RectTransform>(_gui.gameObject, "Recipes");
            _gui.m_recipeElementPrefab = Child<RectTransform>(_gui.gameObject, "Row").gameObject;
            var tip = Child<RectTransform>(_gui.gameObject, "Tip");
            Child<TextMeshProUGUI>(tip.gameObject, "Topic");
            Child<TextMeshProUGUI>(tip.gameObject, "Text");
            Child<UITooltip>(_gui.gameObject, "Tooltip").m_tooltipPrefab = tip.gameObject;
            Player.m_localPlayer = _player = Child<Player>(_root, "Player");
            Child<Game>(_root, "Game");
            Time.RunFrame(0f); // starts the game: the link RPC is registered
        }

        public void Dispose() => UnityEngine.Object.Destroy(_root);

        static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            // Reuses a component the object already has, such as the RectTransform created with
            // it, instead of adding a second one.
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        ItemDrop Prefab(string name) => _db.GetItemPrefab(name).GetComponent<ItemDrop>();

        Piece.Requirement Req(string name, int amount, int perLevel) =>
            new() { m_resItem = Prefab(name), m_amount = amount, m_amountPerLevel = perLevel };

        string Last => _chat.m_output.text.Split('\n').Last();

        static string Visible(string line) => Regex.Replace(line, "<.*?>", "");

        /// <summary>
        /// Invokes the middle-down callback the way a middle click would.
        /// </summary>
        static void Click(UIInputHandler handler) => handler.m_onMiddleDown(handler);

        static void As(long sender, Action action)
        {
            ZDOMan.instance.m_sessionID = sender;
            try { action(); }
            finally { ZDOMan.instance.m_sessionID = 1; }
        }

        void Say(long sender, string text) => As(sender, () => _chat.SendText(Talker.Type.Normal, text));

        static void Send(long sender, ZPackage pkg) =>
            As(sender, () => ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "Belrilor_ItemLink", pkg));

        static ZPackage Pkg(params (string label, string prefab)[] links)
        {
            var pkg = new ZPackage();
            // The two leading ints are followed by each label and its item data.
            pkg.Write(109);
            pkg.Write(links.Length);
            foreach (var (label, prefab) in links)
            {
                pkg.Write(label);
                new ItemDrop.ItemData { m_dropPrefab = new GameObject(prefab) }.Save(pkg);
            }
            return pkg;
        }

        string PostRecipe(ItemDrop.ItemData upgrading)
        {
            // AddRecipeToList is private, so it is called through reflection. The new row is the
            // list's last child.
            AccessTools.Method(typeof(InventoryGui), "AddRecipeToList").Invoke(_gui, new object[] { _player, _sword, upgrading, true });
            var root = _gui.m_recipeListRoot;
            Click(root.GetChild(root.childCount - 1).GetComponent<UIInputHandler>());
            return Last;
        }

        [Fact]
        public void MiddleClickOnASlotPostsTheItem()
        {
            var inventory = new Inventory("Inventory", 2, 1);
            inventory.AddItem(_db.GetItemPrefab("Wood"), 20);
            var grid = Child<InventoryGrid>(_root, "Grid");
            grid.UpdateInventory(inventory, _player, null);
            grid.UpdateInventory(inventory, _player, null);

            Click(grid.transform.GetChild(0).GetComponent<UIInputHandler>());

            // The slot's item becomes a single link labelled with its name and stack, and the line
            // holds nothing else.
            Assert.Matches("^" + Link + "\\[Wood x20\\]</color></link>$", _chat.m_output.text);
        }

        [Fact]
        public void MiddleClickOnARecipePostsItsIngredientsAndResult()
        {
            string line = PostRecipe(null);

            Assert.Equal("[Wood] x2 + [Iron] x20 + [Leather scraps] x3 = [Iron sword lvl 1]", Visible(line));
            // Four links: the three ingredients and the result.
            Assert.Equal(4, Regex.Matches(line, Link + "\\[").Count);
        }

        [Fact]
        public void RecipeUpgradesChooseOneAndMaxQuality()
        {
            // The private link table of ChatLinks, read to check what the result link carries.
            var links = (Dictionary<int, ItemDrop.ItemData>)AccessTools.Field(typeof(ChatLinks), "s_links").GetValue(null);
            string line = PostRecipe(new ItemDrop.ItemData { m_quality = 1, m_variant = 2 });
            // Upgrading from quality 1 uses the per-level amounts: Wood 1, so no count is shown,
            // Iron 10 and Leather scraps 3. The result is shown as lvl 2.
            Assert.Equal("[Wood] + [Iron] x10 + [Leather scraps] x3 = [Iron sword lvl 2]", Visible(line));
            var result = links[int.Parse(Regex.Matches(line, "belrilor:(\\d+)").Last().Groups[1].Value)];
            // The result link carries the next quality and the upgraded item's variant.
            Assert.Equal((2, 2), (result.m_quality, result.m_variant));

            _sword.m_requireOnlyOneIngredient = true;
            _player.AddKnownItem(Prefab("Wood").m_itemData);
            _player.AddKnownItem(Prefab("Leather scraps").m_itemData);
            // With only one ingredient required, the ingredients the player knows are listed,
            // joined by /.
            Assert.Equal("[Wood] x2 / [Leather scraps] x3 = [Iron sword lvl 1]", Visible(PostRecipe(null)));

            string before = Last;
            // An item already at the max quality of 4 posts nothing, so the last line is
            // unchanged.
            Assert.Equal(before, PostRecipe(new ItemDrop.ItemData { m_quality = 4 }));
        }

        [Fact]
        public void LinksArrivingAfterTheirLineDecorateIt()
        {
            // The line arrives first and its links afterwards, and the links still decorate it.
            Say(2, "look: [Iron]");
            Send(2, Pkg(("[Iron]", "Iron")));

            Assert.Matches("^look: " + Link + "\\[Iron\\]</color></link>$", Last);
        }

        [Fact]
        public void ReceivedLinksKeepToTheirSenderTimeAndLimits()
        {
            Send(3, Pkg(("[Wood]", "Wood")));
            Say(2, "[Wood]");
            Send(3, Pkg(("[Wood]", "Wood")));
            Assert.Equal("[Wood]", Last); // another sender's links, before and after the line

            Send(2, Pkg(("[Iron]", "Iron")));
            // 16 s pass between the links and the line, which is too long for them to apply.
            Time.RunFrame(16f);
            Say(2, "[Iron]");
            Assert.Equal("[Iron]", Last); // too late

            var warnings = PluginFixture.Log.Count;
            var bad = new ZPackage();
            bad.Write(109);
            bad.Write(1);
            // A count of 1 with no entry after it is malformed, and the warning names sender 2.
            Send(2, bad);
            Assert.Contains(PluginFixture.Log.Skip(warnings), l => l.StartsWith("[Warning:belrilor] ItemLink: discarded a malformed link from 2"));
            // More than 16 links: the whole package is dropped.
            string many = string.Join(" ", Enumerable.Repeat("[Leather scraps]", 17));
            Send(2, Pkg(Enumerable.Repeat(("[Leather scraps]", "Leather scraps"), 17).ToArray()));
            Say(2, many);
            Assert.Equal(many, Last);

            // An unknown prefab gives no link. The label [Wood<x] still decorates the text [Wood
            // x].
            Send(2, Pkg(("[Nope]", "Nope"), ("[Wood<x]", "Wood")));
            Say(2, "[Nope] and [Wood x]");
            Assert.Matches("^\\[Nope\\] and " + Link + "\\[Wood x\\]</color></link>$", Last);
        }

        [Fact]
        public void HoveringALinkShowsTheItemsTooltip()
        {
            Send(1, Pkg(("[Iron]", "Iron")));
            Say(1, "[Iron]");
            var update = AccessTools.Method(typeof(Chat), "Update");
            Transform Tip() => _chat.m_output.canvas.transform.Find("Tip(Clone)");

            // Hover needs an unlocked cursor. The pointer at y 40 is on the link and at y 0 it is
            // off it.
            ZCursor.LockState = CursorLockMode.None;
            ZInput.pointerPosition = new Vector3(-25, 40, 0); // on the third character of the first line
            update.Invoke(_chat, null);
            Assert.True(Tip().gameObject.activeSelf);
            Assert.Equal(("Iron", "Iron text"), (Tip().Find("Topic").GetComponent<TMP_Text>().text, Tip().Find("Text").GetComponent<TMP_Text>().text));

            ZInput.pointerPosition = new Vector3(-25, 0, 0);
            update.Invoke(_chat, null);
            Assert.False(Tip().gameObject.activeSelf);

            ZInput.pointerPosition = new Vector3(-25, 40, 0);
            // A locked cursor hides the tip even when the pointer is over the link.
            ZCursor.LockState = CursorLockMode.Locked;
            update.Invoke(_chat, null);
            Assert.False(Tip().gameObject.activeSelf);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FocusedChatFreesTheCursorAndKeepsClicks(bool enabled)
        {
            BelrilorPlugin.Cfg.ItemLinkEnabled.Value = enabled;
            ZInput.s_held.Add(KeyCode.Mouse0);
            try
            {
                // With the input focused, UpdateMouseCapture frees and shows the cursor only when
                // the feature is on.
                _chat.m_input.ActivateInputField();
                AccessTools.Method(typeof(GameCamera), "UpdateMouseCapture").Invoke(Child<GameCamera>(_root, "Camera"), null);
                Assert.Equal(enabled, (ZCursor.LockState, ZCursor.Visible) == (CursorLockMode.None, true));

                ZInput.pointerPosition = new Vector3(10, 10, 0);
                // Mouse0 is held. At (10,10) GetKey hides it while the feature is on, and at
                // (500,10) it reads as pressed either way.
                Assert.Equal(!enabled, ZInput.GetKey(KeyCode.Mouse0));
                ZInput.pointerPosition = new Vector3(500, 10, 0);
                Assert.True(ZInput.GetKey(KeyCode.Mouse0));
            }
            finally
            {
                // Set back to true rather than to the prior value.
                BelrilorPlugin.Cfg.ItemLinkEnabled.Value = true;
                ZInput.s_held.Remove(KeyCode.Mouse0);
            }
        }
    }
}
