/*
 * Tests the chat line posted when a player dies. The line names the player, the cause and any
 * killer, in one of several phrasings and wrapped in the configured color. Each test builds a
 * session on one object: ZNet with one connected peer, Game, Chat with a text output, and the
 * local Player. It then kills a player with 1000 damage and reads the chat text, the peer's sent
 * queue or the plug-in log. Dispose restores the color, the enabled flag and the local player, and
 * destroys the object.
 */
using System;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Xunit;

namespace Belrilor.Tests
{
    // Each test gets a session with the local player Halvard, another player's character and one connected peer.
    [Collection("plugin")]
    public sealed class DeathMessagesTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the color as it was
        /// before the constructor resets it. Dispose then puts that value back.
        /// </summary>
        private readonly Color _color = BelrilorPlugin.Cfg.DeathMessagesColor.Value;
        private readonly GameObject _go = new("death", typeof(ZNet), typeof(Game), typeof(Chat), typeof(TextMeshProUGUI), typeof(Player));
        private readonly ZNetPeer _peer = new() { m_uid = 2 };
        private readonly Chat _chat;
        private readonly Player _local;

        public DeathMessagesTests()
        {
            BelrilorPlugin.Cfg.DeathMessagesColor.Value = (Color)BelrilorPlugin.Cfg.DeathMessagesColor.DefaultValue;
            // These words make "$enemy_greydwarf" and "$enemy_wolf" read as Greydwarf and Wolf in
            // the expected messages.
            Localization.s_words["enemy_greydwarf"] = "Greydwarf";
            Localization.s_words["enemy_wolf"] = "Wolf";
            Localization.Initialize();
            // A connected peer is needed so that anything broadcast shows up in
            // _peer.m_rpc.m_sent.
            _go.GetComponent<ZNet>().m_peers.Add(_peer);
            _go.GetComponent<Game>().Start();
            _chat = _go.GetComponent<Chat>();
            _chat.m_output = _go.GetComponent<TextMeshProUGUI>();
            Player.m_localPlayer = _local = _go.GetComponent<Player>();
            _local.m_playerName = "Halvard";
        }

        public void Dispose()
        {
            BelrilorPlugin.Cfg.DeathMessagesColor.Value = _color;
            BelrilorPlugin.Cfg.DeathMessagesEnabled.Value = true;
            Player.m_localPlayer = null;
            UnityEngine.Object.Destroy(_go);
        }

        /// <summary>
        /// A null tamedName makes a wild creature. An empty one makes a tamed creature without a
        /// name, and any other value makes a named tamed creature.
        /// </summary>
        private static Character Creature(string name, int level, string tamedName = null)
        {
            var c = new GameObject(name, typeof(Character), typeof(Tameable)).GetComponent<Character>();
            (c.m_name, c.m_level, c.m_tamed) = (name, level, tamedName != null);
            c.GetComponent<Tameable>().m_tamedName = tamedName ?? "";
            return c;
        }

        private static void Kill(Player p, HitData.HitType type, Character attacker = null) =>
            p.Damage(new HitData { m_hitType = type, m_damage = 1000f, m_attacker = attacker });

        /// <summary>
        /// A level-3 Greydwarf is reported as "a 2-star Greydwarf", in the default color #C4000AFF.
        /// The hide timer, set to 7 beforehand, is reset to 0 by the announcement.
        /// </summary>
        [Fact]
        public void KilledPlayerIsAnnouncedInChat()
        {
            AccessTools.FieldRefAccess<Chat, float>(_chat, "m_hideTimer") = 7f;
            Kill(_local, HitData.HitType.EnemyHit, Creature("$enemy_greydwarf", 3));
            Assert.Matches("^<color=#C4000AFF>Halvard('s corpse run was sponsored by| was (slain|murdered|cut down|mauled|" +
                "removed from this world) by| tried to run from) a 2-star Greydwarf\\.</color>$", _chat.m_output.text);
            Assert.Equal(0f, AccessTools.FieldRefAccess<Chat, float>(_chat, "m_hideTimer"));
        }

        /// <summary>
        /// Row 1 is a fall death: the "&lt;" in the name comes out as a space, right after the
        /// color tag. Row 2 names the tamed Wolf as "Bo the Wolf", and row 3 as "a tamed Wolf"
        /// because the name is empty.
        /// </summary>
        [Theory]
        [InlineData("Hal<vard", null, ">Hal vard (fell to their death|didn't bounce|invented gravity|thought they could fly)\\.<")]
        [InlineData("Halvard", "Bo", " Bo the Wolf\\.<")]
        [InlineData("Halvard", "", " a tamed Wolf\\.<")]
        public void NamesTheCauseAndTheKiller(string name, string tamedName, string expected)
        {
            _local.m_playerName = name;
            if (tamedName == null) Kill(_local, HitData.HitType.Fall);
            else Kill(_local, HitData.HitType.EnemyHit, Creature("$enemy_wolf", 1, tamedName));
            Assert.Matches(expected, _chat.m_output.text);
        }

        /// <summary>
        /// A fall death of another player, parented under the session object, sends nothing to the
        /// peer.
        /// </summary>
        [Fact]
        public void ShowsNothingWhereItShouldNot()
        {
            var other = new GameObject("other", typeof(Player)).GetComponent<Player>();
            other.transform.SetParent(_go.transform, false);
            Kill(other, HitData.HitType.Fall);
            Assert.Empty(_peer.m_rpc.m_sent);

            // On a dedicated server, the death goes to the log, starting with the player's name,
            // and the chat text stays empty.
            ZNet.instance.m_isDedicated = true;
            int logged = PluginFixture.Log.Count;
            Kill(_local, HitData.HitType.Fall);
            Assert.StartsWith("[Info:belrilor] Halvard ", PluginFixture.Log[logged]);
            Assert.Equal("", _chat.m_output.text);

            ZNet.instance.m_isDedicated = false;
            BelrilorPlugin.Cfg.DeathMessagesEnabled.Value = false;
            // The player died in the step above, so health is restored to let this kill count as a
            // new death while the feature is off.
            _local.m_health = 100f;
            Kill(_local, HitData.HitType.Fall);
            Assert.Equal("", _chat.m_output.text);
        }
    }
}
