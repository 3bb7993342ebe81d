/*
 * Turns item labels in chat lines into hoverable links and shows the linked item's tooltip over
 * them. Links arrive for each sender through Add and wait in s_pending. If the sender's line is
 * added afterwards, the AddString prefix rewrites its text. If the line came first, Retrofit
 * rewrites one of the last RetrofitDepth buffer lines. Senders are known because OnNewChatMessage
 * maps a platform user to a peer id, and the AddString postfix records which buffer line each
 * sender produced. Registered items sit in s_links under numeric ids written into the tags, and
 * the Chat.Update postfix resolves those ids every frame to show or hide one shared tooltip.
 */
using System;
using System.Collections.Generic;
using System.Text;
using HarmonyLib;
using Splatform;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Belrilor.Features.ItemLink
{
    /// <summary>Turns the links <see cref="LinkNetwork.Send(string, List{ValueTuple{string, ItemDrop.ItemData}})"/>
    /// delivers alongside a chat line into clickable item links, and shows the linked item's tooltip on hover.</summary>
    [HarmonyPatch]
    internal static class ChatLinks
    {
        /// <summary>
        /// Every link id this class writes starts with this prefix. HoveredItem accepts only ids
        /// that have it, and Retrofit treats a line containing it as already linked.
        /// </summary>
        const string LinkPrefix = "belrilor:";
        const string LinkColor = "#8FD3FF";
        const float PendingSeconds = 15f;
        /// <summary>
        /// This caps the number of registered items. The oldest ids are evicted first, so tags in
        /// older lines stop resolving to an item.
        /// </summary>
        const int MaxLinks = 256;
        /// <summary>
        /// This sets both how many recent lines are attributed to senders and how many lines
        /// Retrofit scans, so every scanned line can be checked against a recorded sender.
        /// </summary>
        const int RetrofitDepth = 10;

        // Only the chat itself links: other terminals' lines are left alone.
        [HarmonyPatch(typeof(Terminal), "AddString", typeof(PlatformUserID), typeof(string), typeof(Talker.Type), typeof(bool))]
        [HarmonyPrefix]
        static void Terminal_AddString_Prefix(Terminal __instance, PlatformUserID user, ref string text, out (long sender, string before) __state)
        {
            // The (0, null) default tells the postfix to do nothing; 0 is never stored as a
            // sender, because the OnNewChatMessage prefix ignores it.
            __state = (0, null);
            if (!ItemLinkFeature.Enabled || !(__instance is Chat) || !s_senders.TryGetValue(user, out long sender)) return;

            List<string> buffer = ChatBuffer(__instance);
            // The last buffer entry is captured before the original method runs, so the postfix
            // can tell by reference whether a new line was appended.
            __state = (sender, buffer != null && buffer.Count > 0 ? buffer[buffer.Count - 1] : null);

            // The sender is still recorded when nothing is pending, so a later Add can retrofit
            // this line.
            if (string.IsNullOrEmpty(text) || s_pending.Count == 0) return;
            PrunePending();
            // Pending entries are tried oldest first. The first one from this sender whose labels
            // all appear in the text wins and is removed, so one set of links decorates one line.
            for (int i = 0; i < s_pending.Count; i++)
            {
                if (s_pending[i].Sender != sender) continue;
                string linked = Decorate(text, s_pending[i]);
                if (linked == null) continue; // not this line's labels
                s_pending.RemoveAt(i);
                text = linked;
                return;
            }
        }

        [HarmonyPatch(typeof(Terminal), "AddString", typeof(PlatformUserID), typeof(string), typeof(Talker.Type), typeof(bool))]
        [HarmonyPostfix]
        static void Terminal_AddString_Postfix(Terminal __instance, (long sender, string before) __state)
        {
            if (__state.sender == 0 || !(__instance is Chat)) return;
            List<string> buffer = ChatBuffer(__instance);
            // If the last entry is still the same reference, no line was appended and nothing is
            // attributed.
            if (buffer == null || buffer.Count == 0 || ReferenceEquals(buffer[buffer.Count - 1], __state.before)) return;

            // The stored string is the exact instance held in the buffer, which SentBy compares by
            // reference.
            s_recentLines.Add((buffer[buffer.Count - 1], __state.sender));
            // Only the newest RetrofitDepth entries are kept, and the oldest is removed first.
            if (s_recentLines.Count > RetrofitDepth) s_recentLines.RemoveAt(0);
        }

        // Maps the platform user a chat line is added for to the sender's peer id.
        [HarmonyPatch(typeof(Chat), "OnNewChatMessage")]
        [HarmonyPrefix]
        static void Chat_OnNewChatMessage_Prefix(long senderID, UserInfo sender)
        {
            // A zero id is ignored so that 0 keeps meaning "untracked" in the AddString state.
            if (sender != null && senderID != 0) s_senders[sender.UserId] = senderID;
        }

        /// <summary>
        /// This handles links that arrive after their line. It scans the newest RetrofitDepth
        /// buffer lines, newest first, and rewrites the first line from the same sender whose
        /// labels all match. It then removes the pending entry and redraws the chat. If nothing
        /// matches, the entry stays pending for the AddString prefix until it expires.
        /// </summary>
        static void Retrofit(Pending pending)
        {
            Chat chat = Chat.instance;
            if (!chat) return;
            List<string> buffer = ChatBuffer(chat);
            if (buffer == null) return;

            int first = Mathf.Max(0, buffer.Count - RetrofitDepth);
            for (int i = buffer.Count - 1; i >= first; i--)
            {
                // Lines that already hold a link are skipped, so no line is decorated twice.
                if (buffer[i].Contains(LinkPrefix) || !SentBy(buffer[i], pending.Sender)) continue;
                string linked = Decorate(buffer[i], pending);
                if (linked == null) continue;
                buffer[i] = linked;
                s_pending.Remove(pending);
                // Editing the buffer in place does not refresh the display, so the chat is redrawn
                // explicitly.
                UpdateChat(chat);
                return;
            }
        }

        static bool SentBy(string line, long sender)
        {
            // Identity, not text, decides the match. Two players posting the same text are told
            // apart, and a line not recorded by the postfix is never attributed.
            foreach ((string recentLine, long lineSender) in s_recentLines)
            {
                if (ReferenceEquals(recentLine, line)) return lineSender == sender;
            }
            return false;
        }

        /// <summary>Rewrites each label of <paramref name="pending"/> into a tag, in order: the links are
        /// emitted in the same order as the labels in the text, so each search starts where the last one ends.</summary>
        static string Decorate(string text, Pending pending)
        {
            // The first pass only locates the labels, and it returns null before building anything
            // if any label is missing. For example, "[Wood] x2 = [Axe]" with labels [Wood] and
            // [Axe] gives index {0, 12}, while from moves 0→6→17.
            int[] index = new int[pending.Links.Count];
            int from = 0;
            for (int i = 0; i < index.Length; i++)
            {
                index[i] = text.IndexOf(pending.Links[i].label, from, StringComparison.Ordinal);
                if (index[i] < 0) return null;
                from = index[i] + pending.Links[i].label.Length;
            }

            // The second pass copies the text between labels and replaces each label with its tag,
            // registering one item id per label; 64 is a rough size estimate per tag.
            var sb = new StringBuilder(text.Length + index.Length * 64);
            from = 0;
            for (int i = 0; i < index.Length; i++)
            {
                (string label, ItemDrop.ItemData item) = pending.Links[i];
                sb.Append(text, from, index[i] - from).Append(Tag(Register(item), label));
                from = index[i] + label.Length;
            }
            return sb.Append(text, from, text.Length - from).ToString();
        }

        /// <summary>
        /// The link id has the form prefix plus number, and HoveredItem parses it back to find the
        /// item.
        /// </summary>
        static string Tag(int id, string label) => $"<link=\"{LinkPrefix}{id}\"><color={LinkColor}>{label}</color></link>";

        static int Register(ItemDrop.ItemData item)
        {
            // Ids keep increasing and are never reused, even after Clear.
            int id = s_nextId++;
            s_links[id] = item;
            // Once there are more than MaxLinks entries, ids are evicted in the order they were
            // registered.
            s_linkOrder.Enqueue(id);
            while (s_linkOrder.Count > MaxLinks) s_links.Remove(s_linkOrder.Dequeue());
            return id;
        }

        static void PrunePending()
        {
            float now = Time.realtimeSinceStartup;
            // Real time is used, so expiry does not depend on the game's time scale.
            s_pending.RemoveAll(p => now - p.ArrivedAt > PendingSeconds);
        }

        // "Hovering" it the way that matters: moused over while the chat is open, not over the world.
        [HarmonyPatch(typeof(Chat), "Update")]
        [HarmonyPostfix]
        static void Chat_Update_Postfix(Chat __instance)
        {
            // This runs every frame, and any miss, including a disabled feature, hides the
            // tooltip.
            ItemDrop.ItemData item = ItemLinkFeature.Enabled ? HoveredItem(__instance) : null;
            if (item == null) { HideTooltip(); return; }
            ShowTooltip(__instance, item);
        }

        static ItemDrop.ItemData HoveredItem(Chat chat)
        {
            // Only a free cursor can hover a link.
            if (ZCursor.LockState != CursorLockMode.None || s_links.Count == 0) return null;
            TextMeshProUGUI output = chat.m_output;
            if (output == null || chat.m_chatWindow == null || !chat.m_chatWindow.gameObject.activeInHierarchy) return null;

            int linkIndex = TMP_TextUtilities.FindIntersectingLink(output, ZInput.pointerPosition, CanvasCamera(output));
            // FindIntersectingLink returns -1 when the pointer is over no link, and the upper
            // bound check guards the array read.
            if (linkIndex < 0 || linkIndex >= output.textInfo.linkInfo.Length) return null;

            string id = output.textInfo.linkInfo[linkIndex].GetLinkID();
            // Ids in another format give no tooltip, and so do evicted ids, through the
            // TryGetValue below.
            if (id == null || !id.StartsWith(LinkPrefix, StringComparison.Ordinal) ||
                !int.TryParse(id.Substring(LinkPrefix.Length), out int n))
            {
                return null;
            }
            return s_links.TryGetValue(n, out ItemDrop.ItemData item) ? item : null;
        }

        // An overlay canvas needs no camera for the hit test; the other render modes use the canvas's own.
        static Camera CanvasCamera(TMP_Text text)
        {
            Canvas canvas = text.canvas;
            return canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
        }

        static void ShowTooltip(Chat chat, ItemDrop.ItemData item)
        {
            // The tooltip is created on first hover. If the prefab or canvas is not available yet,
            // nothing is shown and the next frame tries again.
            if (s_tooltip == null && !CreateTooltip(chat)) return;
            SetText(item.m_shared.m_name, item.GetTooltip());
            if (!s_tooltip.activeSelf) s_tooltip.SetActive(true);
            s_tooltip.transform.SetAsLastSibling(); // above the chat
            // The root follows the pointer, and the body is positioned relative to it.
            s_tooltip.transform.position = ZInput.pointerPosition;
            if (s_tooltip.transform.childCount > 0)
            {
                Transform body = s_tooltip.transform.GetChild(0);
                // Resetting the body to its stored offset before clamping stops clamp shifts from
                // building up from frame to frame.
                body.localPosition = s_tooltipBodyPosition;
                Utils.ClampUIToScreen(body as RectTransform);
            }
        }

        static bool CreateTooltip(Chat chat)
        {
            GameObject prefab = TooltipPrefab();
            Canvas canvas = chat.m_output != null ? chat.m_output.canvas : null;
            if (prefab == null || canvas == null) return false;
            s_tooltip = UnityEngine.Object.Instantiate(prefab, canvas.transform);
            // The body's own offset, restored on every show before it is clamped to the screen.
            if (s_tooltip.transform.childCount > 0) s_tooltipBodyPosition = s_tooltip.transform.GetChild(0).localPosition;
            return true;
        }

        /// <summary>The game's own tooltip frame, taken from the inventory GUI.</summary>
        static GameObject TooltipPrefab()
        {
            // The prefab is cached after the first successful lookup; a null result is looked up
            // again on the next call.
            if (s_tooltipPrefab != null) return s_tooltipPrefab;
            InventoryGui inventory = InventoryGui.instance;
            // Passing true includes inactive children, so the lookup also works while the
            // inventory is closed.
            UITooltip tooltip = inventory != null ? inventory.GetComponentInChildren<UITooltip>(true) : null;
            return s_tooltipPrefab = tooltip != null ? tooltip.m_tooltipPrefab : null;
        }

        static void SetText(string topic, string text)
        {
            // Both text children are optional, and a missing one is skipped.
            Transform body = Utils.FindChild(s_tooltip.transform, "Text");
            if (body != null) body.GetComponent<TMP_Text>().text = Localization.instance.Localize(text);
            Transform title = Utils.FindChild(s_tooltip.transform, "Topic");
            if (title != null) title.GetComponent<TMP_Text>().text = Localization.instance.Localize(topic);
        }

        static void HideTooltip()
        {
            if (s_tooltip != null && s_tooltip.activeSelf) s_tooltip.SetActive(false);
        }

        /// <summary>
        /// This reads Terminal's private line list as a live reference, so writes into it are what
        /// UpdateChat redraws.
        /// </summary>
        static readonly AccessTools.FieldRef<Terminal, List<string>> ChatBuffer =
            AccessTools.FieldRefAccess<Terminal, List<string>>("m_chatBuffer");

        static readonly Action<Terminal> UpdateChat = AccessTools.MethodDelegate<Action<Terminal>>(
            AccessTools.Method(typeof(Terminal), "UpdateChat"));

        /// <summary>
        /// Links waiting for their line, in order of arrival.
        /// </summary>
        static readonly List<Pending> s_pending = new List<Pending>();
        static readonly Dictionary<int, ItemDrop.ItemData> s_links = new Dictionary<int, ItemDrop.ItemData>();
        static readonly Queue<int> s_linkOrder = new Queue<int>();
        /// <summary>
        /// Maps a platform user to a peer id. OnNewChatMessage fills it and the AddString prefix
        /// reads it.
        /// </summary>
        static readonly Dictionary<PlatformUserID, long> s_senders = new Dictionary<PlatformUserID, long>();
        /// <summary>
        /// The most recent buffer lines that were added for a known sender.
        /// </summary>
        static readonly List<(string line, long sender)> s_recentLines = new List<(string, long)>();
        static int s_nextId;

        static GameObject s_tooltip;
        static GameObject s_tooltipPrefab;
        static Vector3 s_tooltipBodyPosition;

        /// <summary>Links received for a chat line that has not been matched yet; dropped after
        /// <see cref="PendingSeconds"/>.</summary>
        sealed class Pending
        {
            public long Sender;
            public List<(string label, ItemDrop.ItemData item)> Links;
            public float ArrivedAt;
        }

        /// <summary>Called when a game starts: links from a previous session are dropped.</summary>
        internal static void Clear()
        {
            // s_nextId is not reset, and the tooltip object is only hidden, not destroyed.
            s_pending.Clear();
            s_links.Clear();
            s_linkOrder.Clear();
            s_senders.Clear();
            s_recentLines.Clear();
            HideTooltip();
        }

        internal static void Add(long sender, List<(string label, ItemDrop.ItemData item)> links)
        {
            // Pruning runs first so expired entries take no part in matching.
            PrunePending();
            var pending = new Pending { Sender = sender, Links = links, ArrivedAt = Time.realtimeSinceStartup };
            s_pending.Add(pending);
            // If the line is already shown, the links are matched here at once; otherwise they
            // wait for the AddString prefix.
            Retrofit(pending);
        }
    }
}
