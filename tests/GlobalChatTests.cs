/*
 * Checks that on a listen server a normal chat line is routed to every player when global chat is
 * on, and that turning it off or shouting keeps the game's own reach. Send builds the server, two
 * peers at 100 m and 10 m, the local player and the chat output, then sends one line. It reads
 * back what was queued for each peer with Sent, and what the chat shows.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class GlobalChatTests
    {
        // Takes the routed calls queued for a peer, as "target>method".
        internal static List<string> Sent(ZNetPeer peer)
        {
            var calls = new List<string>();
            // Draining the queue means a second call sees only what was queued after the first.
            while (peer.m_rpc.m_sent.TryDequeue(out ZPackage pkg))
            {
                var routed = new ZPackage(pkg.GetArray());
                // Each package is read again from its bytes. Packages whose first string is not
                // RoutedRPC are skipped.
                if (routed.ReadString() != "RoutedRPC") continue;
                routed = routed.ReadPackage();
                // The first long is read past; the second is the one put in front of the method
                // name.
                routed.ReadLong();
                calls.Add($"{routed.ReadLong()}>" + routed.ReadString());
            }
            return calls;
        }

        // A listen server with the local player at the origin, one player 100 m away and one 10 m away.
        private static (List<string> far, List<string> near, string shown) Send(bool enabled, Talker.Type type)
        {
            var go = new GameObject("chat", typeof(ZNet), typeof(Chat), typeof(TextMeshProUGUI), typeof(Player));
            var net = go.GetComponent<ZNet>();
            net.m_isServer = true;
            var far = new ZNetPeer { m_uid = 2, m_refPos = new Vector3(100, 0, 0) };
            var near = new ZNetPeer { m_uid = 3, m_refPos = new Vector3(10, 0, 0) };
            net.m_peers.AddRange(new[] { far, near });
            var chat = go.GetComponent<Chat>();
            chat.m_output = go.GetComponent<TextMeshProUGUI>();
            Player.m_localPlayer = go.GetComponent<Player>();
            BelrilorPlugin.Cfg.GlobalChatEnabled.Value = enabled;
            try
            {
                chat.SendText(type, "hello there");
                return (Sent(far), Sent(near), chat.m_output.text);
            }
            finally
            {
                // Set back to true rather than to a saved value, so other tests start with the
                // feature on.
                BelrilorPlugin.Cfg.GlobalChatEnabled.Value = true;
                Player.m_localPlayer = null;
                Object.Destroy(go);
            }
        }

        [Fact]
        public void NormalLineReachesEveryPlayer()
        {
            var (far, near, shown) = Send(true, Talker.Type.Normal);
            Assert.Single(shown.Split('\n'), l => l.Contains("hello there"));
            Assert.Equal(new[] { "2>ChatMessage" }, far);
            Assert.Equal(new[] { "3>ChatMessage" }, near);
        }

        [Theory]
        [InlineData(false, Talker.Type.Normal, 0)]
        [InlineData(true, Talker.Type.Shout, 1)]
        public void OffOrShoutingIsTheGames(bool enabled, Talker.Type type, int toFar)
        {
            var (far, near, shown) = Send(enabled, type);
            Assert.Single(shown.Split('\n'), l => l.Contains("hello there"));
            // When off, a normal line reaches only the near peer at 10 m. A shout reaches both
            // peers either way.
            Assert.Equal(toFar, far.Count);
            Assert.Single(near);
        }
    }
}
