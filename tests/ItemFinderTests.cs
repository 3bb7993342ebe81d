/*
 * Tests the finditem and findchest console commands. They cover local search of loaded chests with
 * map pins and a pulsing glow, and matching by token, by localized name and by partial name. They
 * also cover reading every container save format and searching from a client through routed RPCs.
 * World builds a whole small game for each test. Run types a console line and returns only what it
 * adds. Pass lets one process play both roles: it flips the server flag, the session id and the
 * peer uid before handing over the queued packages, and Ask chains both directions. Dispose clears
 * the presenter so pins and glow do not carry over.
 */
using System;
using System.Linq;
using Belrilor.Features.ItemFinder;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class ItemFinderTests : IDisposable
    {
        /// <summary>
        /// Chests are built with this prefab name, so the scan and the ZNetScene lookup both find
        /// them.
        /// </summary>
        private const string Prefab = "piece_chest_blackmetal";
        private const string Found = "ItemFinder: 2 chest(s) contain Wood";
        /// <summary>
        /// Expected line for the chest 10 m east: distance, compass direction and position with its
        /// height.
        /// </summary>
        private const string Near = "\n  1. Black metal chest: Wood x5 - 10m E - (10, 0, h 0)";
        /// <summary>
        /// The far chest sits at y 5000, is reported as inside a dungeon and is 30 m south, so only
        /// x and z count toward distance.
        /// </summary>
        private const string Far = "\n  2. Black metal chest: Wood x3 - 30m S - (0, -30, inside a dungeon)";
        private static readonly Vector3 FarPos = new(0, 5000, -30);

        private ZNet _net;
        private Console _console;
        private GameObject _player, _near;

        public void Dispose()
        {
            Presenter.Clear();
            Object.Destroy(_player);
        }

        [Fact]
        public void FindsChestsNearestFirstWithPinsAndGlow()
        {
            World();
            var cfg = BelrilorPlugin.Cfg;

            Assert.Equal(Found + Near + Far, Run("finditem Wood"));
            var icon = cfg.ItemFinderPinIcon.Value;
            // One pin per chest, at its position, labelled with the item and count, using the
            // configured icon and not saved.
            Assert.Equal(new[] { (new Vector3(10, 0, 0), "Wood x5", icon, false), (FarPos, "Wood x3", icon, false) },
                Minimap.instance.m_pins.Select(p => (p.m_pos, p.m_name, p.m_type, p.m_save)));
            // The glow is expected to be the configured color scaled by 0.6 + 0.4 sin(5t), a pulse
            // between 0.2 and 1.0. It is computed in the same frame as the search.
            float pulse = 0.6f + 0.4f * Mathf.Sin(Time.realtimeSinceStartup * 5f);
            Assert.Equal(cfg.ItemFinderHighlightColor.Value * pulse, Glow());
            // Runs one-second frames until past the highlight duration, after which the glow is
            // gone.
            for (float t = 0; t <= cfg.ItemFinderHighlightDuration.Value; t++) Time.RunFrame(1f);
            Assert.Null(Glow());

            // A count argument keeps only the nearest chests and says so in the header.
            Assert.Equal(Found + " (showing the 1 nearest)" + Near, Run("finditem Wood 1"));
            Assert.Equal(Found + Near + Far, Run("findchest Wood"));
        }

        [Fact]
        public void FindsByTokenLocalizedAndPartialNameAndRefusesTheRest()
        {
            World();
            var cfg = BelrilorPlugin.Cfg;

            // $item_wood is the token behind Wood, so it finds the same chests.
            Assert.Equal(Found + Near + Far, Run("finditem $item_wood"));
            const string Fine = "ItemFinder: 1 chest(s) contain Fine wood\n";
            Assert.StartsWith(Fine, Run("finditem fine wood"));
            // A fragment with no exact match falls back to the items whose names contain it, and
            // the output names them.
            Assert.StartsWith("ItemFinder: no exact match for 'inewoo', searching 1 item(s): Fine wood\n" + Fine, Run("finditem inewoo"));
            string broad = Run("finditem gem");
            // The 32 Gem items are too many, so only 30 are listed. They are in string order, so
            // Gem10 follows Gem1.
            Assert.StartsWith("ItemFinder: 'gem' matches 32 items - be more specific. First 30: Gem0, Gem1, Gem10,", broad);
            Assert.Equal(30, broad.Split(": ").Last().Split(", ").Length);
            // NoIcon is an item without an icon, and the command treats it as no match.
            Assert.Equal("ItemFinder: no item matches 'NoIcon'.", Run("finditem NoIcon"));
            // With no argument the command prints its usage.
            Assert.StartsWith("finditem <item> [count]  - list every chest", Run("finditem"));

            // The glow from this test's earlier searches is still on until clear removes it.
            Assert.NotNull(Glow());
            Assert.Equal("ItemFinder: cleared.", Run("finditem clear"));
            Assert.Empty(Minimap.instance.m_pins);
            Assert.Null(Glow());

            cfg.ItemFinderEnabled.Value = false;
            try
            {
                Assert.StartsWith("ItemFinder is disabled", Run("findchest Wood"));
            }
            finally
            {
                cfg.ItemFinderEnabled.Value = true;
            }
            // Without a ZNet the command refuses to search.
            Object.Destroy(_net.gameObject);
            Assert.Equal("ItemFinder: you need to be in a world.", Run("finditem Wood"));
        }

        [Fact]
        public void ReadsEverySaveFormatAndCountsACorruptOneUnreadable()
        {
            World();
            // A package in the layout written item by item below, stored as bytes on a third chest
            // 40 m east.
            var legacy = new ZPackage();
            legacy.Write(106);
            legacy.Write(2);
            foreach (var (name, stack) in new[] { ("Stone", 2), ("Wood", 7) })
            {
                // name, stack, durability, grid position, equipped; quality, variant, crafter; custom data, world level, picked up
                legacy.Write(name); legacy.Write(stack); legacy.Write(100f); legacy.Write(new Vector2i()); legacy.Write(false);
                legacy.Write(1); legacy.Write(0); legacy.Write(0L); legacy.Write("");
                legacy.Write(0); legacy.Write(0); legacy.Write(false);
            }
            Zdo().Set(ZDOVars.s_items, legacy.GetArray());
            // Two more chests hold a string that is not base64 and a one-byte array under the same
            // key. Both must be counted as unreadable without stopping the scan.
            Zdo().Set(ZDOVars.s_items, "not base64!");
            Zdo().Set(ZDOVars.s_items, new byte[] { 1 });

            Assert.Equal("ItemFinder: 3 chest(s) contain Wood" + Near + Far + "\n  3. Black metal chest: Wood x7 - 40m E - (40, 0, h 0)", Run("finditem Wood"));
            // Five containers were scanned: the two from World, the legacy one and the two
            // unreadable ones.
            Assert.Equal("[Debug:belrilor] Scanned 5 container(s), 3 match, 2 unreadable", PluginFixture.Log.Last(l => l.Contains("Scanned")));
        }

        [Fact]
        public void AsAClientTheServerSearchesAndAnswers()
        {
            // The console shows the answer only after the request has passed to the server role
            // and the reply has passed back.
            var peer = World(client: true);

            // The reply holds no distances: the 10 m is the client's own measure.
            Assert.Equal(Found + " (showing the 1 nearest)" + Near, Ask(peer, "finditem Wood 1"));
        }

        [Fact]
        public void AsAClientIsThrottledFallsBackIgnoresLateAnswersAndSendsLongSearches()
        {
            var peer = World(client: true);
            var cfg = BelrilorPlugin.Cfg;
            const string Local = " - only chests loaded near you were scanned.\n" + Found + Near;

            // The first search is allowed. An immediate second one falls inside the server's
            // window and is refused.
            Ask(peer, "finditem Wood");
            Assert.StartsWith("ItemFinder: the server is rate-limiting", Ask(peer, "finditem Wood"));

            // With remote search off, the client falls back to its own loaded chests, as the Local
            // text notes.
            cfg.ItemFinderAllowRemoteSearch.Value = false;
            try
            {
                Assert.StartsWith("ItemFinder: the server does not allow remote searches" + Local, Ask(peer, "finditem Wood"));
            }
            finally
            {
                cfg.ItemFinderAllowRemoteSearch.Value = true;
            }

            // Waits out the throttle window, then starts a search whose packages are not passed,
            // so no answer arrives.
            Time.RunFrame(2f);
            Run("finditem Wood");
            int before = _console.m_output.text.Length;
            // Past the timeout the client prints the no-answer message followed by its local
            // result.
            for (float t = 0; t <= cfg.ItemFinderServerTimeout.Value; t++) Time.RunFrame(1f);
            Assert.StartsWith("ItemFinder: the server did not answer (is ItemFinder installed on it?)" + Local, Since(before));
            // Passing the stale request and its answer now adds nothing to the console, so the
            // late answer is ignored.
            Assert.Equal("", Pass(peer, toServer: true) + Pass(peer, toServer: false));

            // Past the cap of 1000 hashes, the origin (by the far chest) and the count still arrive.
            Time.RunFrame(2f);
            var search = new ZPackage();
            // The 7 is expected back as the first int of the reply.
            search.Write(7);
            search.Write(1001);
            for (int i = 0; i < 1001; i++) search.Write(i == 0 ? "Wood".GetStableHashCode() : i);
            search.Write(new Vector3(0, 0, -25));
            search.Write(1);
            ZRoutedRpc.instance.InvokeRoutedRPC("ItemFinder_Search", search);
            ZPackage reply = null;
            // Registered before the passes, so the reply package is captured.
            ZRoutedRpc.instance.Register<ZPackage>("ItemFinder_Result", (_, pkg) => reply = pkg);
            Pass(peer, toServer: true);
            Pass(peer, toServer: false);
            // The reply starts with the echoed 7, Ok, 2 and 1. After the ZDOID comes the far
            // chest's position, the one nearest the origin at z -25.
            Assert.Equal((7, (byte)SearchNetwork.Status.Ok, 2, 1), (reply.ReadInt(), reply.ReadByte(), reply.ReadInt(), reply.ReadInt()));
            reply.ReadZDOID();
            Assert.Equal(FarPos, reply.ReadVector3());
        }

        // 36 items (one without an icon), a chest 10 m east (a byte array), one 30 m south in a dungeon (a string), the player
        // at the origin; as a client, this process (session 1) has the server (session 2) as its peer.
        private ZNetPeer World(bool client = false)
        {
            // Display texts that the expected output lines use.
            foreach (var (word, text) in new[] { ("item_wood", "Wood"), ("item_finewood", "Fine wood"), ("piece_chestblackmetal", "Black metal chest") })
                Localization.s_words[word] = text;
            Localization.Initialize();
            _net = new GameObject("ZNet").AddComponent<ZNet>();
            _net.m_isServer = true;
            var db = new GameObject("db");
            // The DB stays inactive while items, the chest prefab and the ZNetScene are added, so
            // all of them are present when its components awake.
            db.SetActive(false);
            var objectDB = db.AddComponent<ObjectDB>();
            foreach (var name in new[] { "Wood", "FineWood", "Stone", "NoIcon" }.Concat(Enumerable.Range(0, 32).Select(i => "Gem" + i)))
            {
                var item = new GameObject(name);
                item.transform.SetParent(db.transform, false);
                var shared = item.AddComponent<ItemDrop>().m_itemData.m_shared;
                shared.m_name = "$item_" + name.ToLower();
                // NoIcon alone gets no icon array.
                if (name != "NoIcon") shared.m_icons = new Sprite[1];
                objectDB.m_items.Add(item);
            }
            var prefab = new GameObject(Prefab);
            prefab.transform.SetParent(db.transform, false);
            prefab.AddComponent<Piece>().m_name = "$piece_chestblackmetal";
            db.AddComponent<ZNetScene>().m_prefabs.Add(prefab);
            db.SetActive(true);
            new GameObject("Game").AddComponent<Game>().Start();
            new GameObject("Minimap").AddComponent<Minimap>();
            var console = new GameObject("Console", typeof(RectTransform), typeof(TextMeshProUGUI));
            _console = console.AddComponent<Console>();
            _console.m_output = console.GetComponent<TextMeshProUGUI>();
            _player = new GameObject("Player");
            Player.m_localPlayer = _player.AddComponent<Player>();
            _near = Chest(new Vector3(10, 0, 0), false, ("Wood", 5), ("FineWood", 2));
            Chest(FarPos, true, ("Wood", 3), ("Stone", 2));
            // A server-only world has no peer to return.
            if (!client) return null;

            var peer = new ZNetPeer();
            // The peer joins as a new connection, and whatever the server queued for it is handed
            // to the client role.
            _net.OnNewConnection(peer);
            Pass(peer, toServer: false);
            // The server's throttle window for this client has passed.
            Time.RunFrame(2f);
            return peer;
        }

        private static GameObject Chest(Vector3 pos, bool asString, params (string item, int amount)[] items)
        {
            var go = new GameObject(Prefab);
            go.transform.position = pos;
            go.AddComponent<ZNetView>();
            var container = go.AddComponent<Container>();
            foreach (var (item, amount) in items) container.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(item), amount);
            // The flag gives the far chest a string save and the near chest a byte save.
            container.Save(asString);
            return go;
        }

        /// <summary>
        /// Each call makes a new ZDO 40 m east with the chest prefab's hash, so each Set lands on a
        /// separate chest.
        /// </summary>
        private static ZDO Zdo() => ZDOMan.instance.CreateNewZDO(new Vector3(40, 0, 0), Prefab.GetStableHashCode());

        /// <summary>
        /// The emission color MaterialMan holds for the near chest, or null when none is set.
        /// </summary>
        private Color? Glow() => MaterialMan.instance.m_values.TryGetValue((_near, ShaderProps._EmissionColor), out Color c) ? c : null;

        private string Run(string line)
        {
            int before = _console.m_output.text.Length;
            _console.TryRunCommand(line);
            return Since(before);
        }

        /// <summary>
        /// Output is appended to one text, so a length taken beforehand marks where the new part
        /// starts.
        /// </summary>
        private string Since(int before) => _console.m_output.text.Substring(before).TrimStart('\n');

        // Runs a line as the client and passes its request to the server and the answer back.
        private string Ask(ZNetPeer peer, string line) => Run(line) + Pass(peer, toServer: true) + Pass(peer, toServer: false);

        // Hands what one role sent to the other role, which this process then plays; returns what the console then shows.
        private string Pass(ZNetPeer peer, bool toServer)
        {
            int before = _console.m_output.text.Length;
            // Copies and then clears the queue, so packages sent during handling wait for the next
            // pass instead of this one.
            var sent = peer.m_rpc.m_sent.ToList();
            peer.m_rpc.m_sent.Clear();
            ZNet.instance.m_isServer = toServer;
            // Session 2 while playing the server and 1 as the client; the peer's uid is set to the
            // other side.
            ZDOMan.instance.m_sessionID = toServer ? 2 : 1;
            peer.m_uid = toServer ? 1 : 2;
            foreach (var pkg in sent) peer.m_rpc.HandlePackage(pkg);
            return Since(before);
        }
    }
}
