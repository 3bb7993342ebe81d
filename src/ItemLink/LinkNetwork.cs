using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Belrilor.Features.ItemLink
{
    /// <summary>
    /// Ships linked items to every player over a routed RPC, next to the chat line whose labels they belong to.
    /// </summary>
    internal static class LinkNetwork
    {
        const string RpcLink = "Belrilor_ItemLink";
        const int MaxLabelLength = 120;
        const int MaxLinksPerMessage = 16;
        /// <summary>
        /// Written first in every package. The receiver reads it as the item save version passed to
        /// ItemData.Load.
        /// </summary>
        const int ProtocolVersion = 109;

        public static void Register()
        {
            if (ZRoutedRpc.instance == null) return;
            ZRoutedRpc.instance.Register<ZPackage>(RpcLink, RPC_Link);
        }

        /// <summary>
        /// Posts <paramref name="item"/> in chat as a clickable link.
        /// </summary>
        public static void Send(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return;
            string label = Label(item, true);
            // A single item's label includes its stack, for example "[Wood x20]".
            Send(label, new List<(string label, ItemDrop.ItemData item)> { (label, item) });
        }

        /// <summary>
        /// Posts <paramref name="text"/> in chat and sends the linked items to everyone, so that every label
        /// turns into a link to its item.
        ///
        /// <paramref name="links"/> must be in the order the labels appear in <paramref name="text"/>.
        /// </summary>
        public static void Send(string text, List<(string label, ItemDrop.ItemData item)> links)
        {
            if (Chat.instance == null || ZRoutedRpc.instance == null || string.IsNullOrEmpty(text) || links == null) return;

            // Anything without a drop prefab cannot be rebuilt on the other end, so it is left out.
            var rebuildable = links.FindAll(l => l.item?.m_dropPrefab != null);
            // The drop prefab's hash is what the receiver uses to rebuild an item, so items
            // without one cannot be sent.
            if (rebuildable.Count != links.Count)
            {
                BelrilorPlugin.Log.LogWarning(
                    $"ItemLink: {links.Count - rebuildable.Count} item(s) in '{text}' have no drop prefab, cannot link them.");
            }
            if (rebuildable.Count == 0) return;

            var pkg = new ZPackage();
            pkg.Write(ProtocolVersion);
            pkg.Write(rebuildable.Count);
            foreach ((string label, ItemDrop.ItemData item) in rebuildable)
            {
                pkg.Write(label);
                item.Save(pkg);
            }

            // The items are sent before the chat line. Either order works on the receiving side:
            // the AddString prefix and Retrofit each cover one case.
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, RpcLink, pkg);
            Chat.instance.SendText(Talker.Type.Normal, text); // the visible line the links attach to
        }

        /// <summary>How an item is written out: its name, its level when it has levels, and its count when asked.</summary>
        internal static string Label(ItemDrop.ItemData item, bool withStack)
        {
            string name = Localization.instance.Localize(item.m_shared.m_name);
            // "lvl" is shown only for items that can have more than one quality.
            if (item.m_shared.m_maxQuality > 1) name += $" lvl {item.m_quality}";
            if (withStack && item.m_stack > 1) name += $" x{item.m_stack}";
            return $"[{name}]";
        }

        /// <summary>Receiving side: rebuilds each linked item and hands the links to the chat.</summary>
        static void RPC_Link(long sender, ZPackage pkg)
        {
            if (!ItemLinkFeature.Enabled || Chat.instance == null || ObjectDB.instance == null || pkg == null) return;
            try
            {
                var version = (Version.Item)pkg.ReadInt();
                int count = pkg.ReadInt();
                // An empty or oversized count drops the whole message before anything is read for
                // it.
                if (count <= 0 || count > MaxLinksPerMessage) return;

                var links = new List<(string label, ItemDrop.ItemData item)>(count);
                for (int i = 0; i < count; i++)
                {
                    string label = Sanitize(pkg.ReadString(), MaxLabelLength);
                    var (prefabHash, item) = ItemDrop.ItemData.Load(pkg, version);
                    // Entries with a blank label or an unknown prefab are dropped, and the rest of
                    // the message is still kept.
                    ItemDrop.ItemData clone = label.Length > 0 ? Rebuild(prefabHash, item) : null;
                    if (clone != null) links.Add((label, clone));
                }
                if (links.Count > 0) ChatLinks.Add(sender, links);
            }
            catch (Exception ex)
            {
                BelrilorPlugin.Log.LogWarning($"ItemLink: discarded a malformed link from {sender}: {ex.Message}");
            }
        }

        /// <summary>
        /// A fresh copy of the item from the local prefab, carrying the sender's stack, quality, variant, durability
        /// and crafter; null when the prefab is not known here.
        /// </summary>
        static ItemDrop.ItemData Rebuild(int prefabHash, ItemDrop.ItemData saved)
        {
            GameObject prefab = ObjectDB.instance.GetItemPrefab(prefabHash);
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null) return null;

            ItemDrop.ItemData clone = drop.m_itemData.Clone();
            clone.m_dropPrefab = prefab;
            // Values from the sender are clamped to this client's limits: a stack of 0 becomes 1,
            // and quality 9 with a max of 4 becomes 4.
            clone.m_stack = Mathf.Clamp(saved.m_stack, 1, Mathf.Max(1, clone.m_shared.m_maxStackSize));
            clone.m_quality = Mathf.Clamp(saved.m_quality, 1, Mathf.Max(1, clone.m_shared.m_maxQuality));
            clone.m_variant = saved.m_variant;
            clone.m_durability = saved.m_durability;
            clone.m_crafterID = saved.m_crafterID;
            clone.m_crafterName = Sanitize(saved.m_crafterName, 64);
            clone.m_customData = saved.m_customData;
            clone.m_worldLevel = saved.m_worldLevel;
            return clone;
        }

        /// <summary>
        /// The label is drawn into the chat feed, and from there into every player's UI: a '&lt;' would open a tag.
        /// </summary>
        static string Sanitize(string text, int maxLength)
        {
            if (string.IsNullOrEmpty(text)) return "";
            // The text is cut to maxLength characters, and each '<', '>' or control character
            // becomes a space, so the length stays the same.
            var sb = new StringBuilder(Mathf.Min(text.Length, maxLength));
            foreach (char c in text)
            {
                if (sb.Length >= maxLength) break;
                sb.Append(c == '<' || c == '>' || char.IsControl(c) ? ' ' : c);
            }
            return sb.ToString();
        }
    }
}
