/*
 * Checks the text of a crafting requirement row while a plugin registered as "NearbyChests" is
 * loaded. The constructor registers that plugin in Chainloader.PluginInfos before any row is set
 * up. It also gives the player 32 Wood and puts a "res_amount" text under a row whose text starts
 * as "-". Each test calls InventoryGui.SetupRequirement on that row and checks the text it writes.
 */
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using Xunit;

namespace Belrilor.Tests
{
    // The other plug-in the feature looks for; it only has to be loaded.
    [BepInPlugin("NearbyChests", "Nearby Chests", "1.0.0")]
    public sealed class NearbyChestsPlugin : BaseUnityPlugin
    {
    }

    [Collection("plugin")]
    public sealed class NearbyChestCountsTests
    {
        private readonly Player _player = new GameObject("player").AddComponent<Player>();
        private readonly ItemDrop _wood = new GameObject("Wood").AddComponent<ItemDrop>();
        private readonly TMP_Text _amount = new GameObject("res_amount").AddComponent<TextMeshProUGUI>();

        // A row's amount text, and a player carrying 32 Wood.
        public NearbyChestCountsTests()
        {
            // Loaded before the feature first looks, since it looks only once.
            var plugin = new GameObject("NearbyChests").AddComponent<NearbyChestsPlugin>();
            // The entry is written straight into PluginInfos with the plugin's own BepInPlugin
            // attribute as metadata, which is all the feature needs to find it.
            Chainloader.PluginInfos["NearbyChests"] = new PluginInfo
                { Metadata = plugin.GetType().GetCustomAttribute<BepInPlugin>(), Instance = plugin };
            _wood.m_itemData.m_shared.m_name = "Wood";
            _player.GetInventory().AddItem(new ItemDrop.ItemData { m_stack = 32, m_shared = _wood.m_itemData.m_shared });
            _amount.transform.SetParent(new GameObject("row").transform, false);
            _amount.text = "-";
        }

        /// <summary>
        /// The final 5 is passed as a multiplier on the required amount; the expected texts below
        /// depend on it.
        /// </summary>
        private bool Setup(Piece.Requirement req, int quality) =>
            InventoryGui.SetupRequirement(_amount.transform.parent, req, _player, true, quality, 5);

        [Fact]
        public void ARowShowsTheAmountNeededAndTheAmountCarriedOnOneLine()
        {
            Assert.True(Setup(new Piece.Requirement { m_resItem = _wood, m_amount = 3 }, 1));
            // The needed amount is 3 times 5, giving 15. The carried 32 follows in parentheses at
            // 80% size.
            Assert.Equal("15 <size=80%>(32)</size>", _amount.text);
            // NoWrap keeps the two numbers on one line.
            Assert.Equal(TextWrappingModes.NoWrap, _amount.textWrappingMode);
        }

        [Fact]
        public void ARowTheGameLeftUnusedIsUntouched()
        {
            // At quality 2 the requirement uses m_amountPerLevel, which is 0, so SetupRequirement
            // returns false and the row keeps its "-".
            Assert.False(Setup(new Piece.Requirement { m_resItem = _wood, m_amountPerLevel = 0 }, 2));
            Assert.Equal("-", _amount.text);
        }
    }
}
