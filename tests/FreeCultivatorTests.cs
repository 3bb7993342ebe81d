/*
 * Checks that placing with a listed tool costs no stamina and that only the cultivator also keeps
 * its durability. Place gives a zero-stamina local player the named tool and holds Attack for one
 * UpdatePlacement call. It reports whether a new hud message appeared, which counts as a refusal,
 * along with the stamina and durability left.
 */
using UnityEngine;
using Xunit;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class FreeCultivatorTests
    {
        // Places once with no stamina: (refused, stamina left, tool durability left).
        private static (bool, float, float) Place(string tool)
        {
            var player = Player.m_localPlayer = new GameObject("builder").AddComponent<Player>();
            player.m_stamina = 0f;
            player.RightItem = new ItemDrop.ItemData { m_dropPrefab = new GameObject(tool) };
            player.RightItem.m_shared.m_buildPieces = new PieceTable();
            int shown = MessageHud.instance.m_messages.Count;
            // Attack is held only for this call and removed in finally, so later tests do not see
            // it pressed.
            ZInput.s_down.Add("Attack");
            try
            {
                player.UpdatePlacement(true, 0.02f);
            }
            finally
            {
                ZInput.s_down.Remove("Attack");
                Object.Destroy(player.gameObject);
            }
            return (MessageHud.instance.m_messages.Count > shown, player.m_stamina, player.RightItem.m_durability);
        }

        [Fact]
        public void CultivatorPlacesWithoutStaminaAndKeepsItsDurability() =>
            Assert.Equal((false, 0f, 100f), Place("Cultivator"));

        [Fact]
        public void ListedToolsCostNoStaminaOnlyTheCultivatorNoDurability()
        {
            string tools = BelrilorPlugin.Cfg.FreeCultivatorTools.Value;
            // The entries differ from the tool names in spacing and case, so the list must be
            // trimmed and compared without case.
            BelrilorPlugin.Cfg.FreeCultivatorTools.Value = "  cultivator ,Hoe";
            try
            {
                Assert.Equal((false, 0f, 100f), Place("Cultivator"));
                // Hoe is listed, so it places with no stamina but still loses one durability.
                // Hammer is not listed, so it is refused.
                Assert.Equal((false, 0f, 99f), Place("Hoe"));
                Assert.Equal((true, 0f, 100f), Place("Hammer"));
            }
            finally
            {
                BelrilorPlugin.Cfg.FreeCultivatorTools.Value = tools;
            }
        }
    }
}
