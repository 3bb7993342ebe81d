/*
 * When the local player dies, a postfix reads the private last-hit data and builds one sentence
 * from it. It then sends that sentence through a routed RPC that is registered at game start. In
 * Describe, the hit type picks either a fixed sentence or a random template from the arrays at the
 * bottom. The template is filled with the victim's name and, where there is one, the attacker name
 * from KillerName. Each receiver checks its own setting, replaces angle brackets, caps the length
 * and adds the line to chat in the configured colour.
 */
using HarmonyLib;
using System;
using UnityEngine;

namespace Belrilor.Features
{
    // Announces a player's death with a descriptive line in chat. The dying
    // client sends the already-personalized text to every peer through a
    // routed RPC; a dedicated server only logs it.
    [HarmonyPatch]
    internal static class DeathMessages
    {
        private const string RpcName = "Belrilor_DeathMessage";

        /// <summary>
        /// Field references to private fields, which can be read and written without reflection on
        /// each call.
        /// </summary>
        private static readonly AccessTools.FieldRef<Character, HitData> LastHitRef =
            AccessTools.FieldRefAccess<Character, HitData>("m_lastHit");
        private static readonly AccessTools.FieldRef<Chat, float> HideTimerRef =
            AccessTools.FieldRefAccess<Chat, float>("m_hideTimer");

        [HarmonyPatch(typeof(Game), nameof(Game.Start))]
        [HarmonyPostfix]
        private static void Game_Start_Postfix()
        {
            // Registration needs ZRoutedRpc.instance, so it is skipped when none exists at game
            // start.
            if (ZRoutedRpc.instance != null)
                ZRoutedRpc.instance.Register<string>(RpcName, RPC_DeathMessage);
        }

        [HarmonyPatch(typeof(Player), nameof(Player.OnDeath))]
        [HarmonyPostfix]
        private static void Player_OnDeath_Postfix(Player __instance)
        {
            if (!BelrilorPlugin.Cfg.DeathMessagesEnabled.Value) return;
            // OnDeath calls for other players' characters are ignored, so a death is announced
            // only by the dying player's own client.
            if (__instance != Player.m_localPlayer || ZRoutedRpc.instance == null) return;

            // Any exception is caught and logged, so it does not escape the OnDeath postfix.
            try
            {
                string text = Describe(__instance, LastHitRef(__instance));
                ZRoutedRpc.instance.InvokeRoutedRPC(0L, RpcName, text);
            }
            catch (Exception e)
            {
                BelrilorPlugin.Log.LogWarning($"DeathMessages: could not announce death: {e}");
            }
        }

        // Runs on every peer; `text` was already personalized by whoever died.
        private static void RPC_DeathMessage(long sender, string text)
        {
            // The receiver's own setting decides whether the message is shown, whatever the
            // sender's setting is.
            if (!BelrilorPlugin.Cfg.DeathMessagesEnabled.Value) return;
            if (string.IsNullOrWhiteSpace(text)) return;
            // The text arrives over the network, so it is sanitized again here and then cut to 300
            // characters.
            text = Sanitize(text);
            if (text.Length > 300) text = text.Substring(0, 300);

            // A dedicated server has no Chat; it just logs the announcement.
            if (ZNet.instance != null && ZNet.instance.IsDedicated())
            {
                BelrilorPlugin.Log.LogInfo(text);
                return;
            }

            Chat chat = Chat.instance;
            if (chat == null) return;

            // ToHtmlStringRGBA gives eight hex digits, so the alpha in the setting is kept too.
            string color = ColorUtility.ToHtmlStringRGBA(BelrilorPlugin.Cfg.DeathMessagesColor.Value);
            ((Terminal)chat).AddString($"<color=#{color}>{text}</color>");
            HideTimerRef(chat) = 0f; // keep the chat window up so it can be read
        }

        // ------------------------------------------------------------------

        private static string Describe(Player victim, HitData hit)
        {
            string who = Sanitize(victim.GetPlayerName());
            // Without a recorded hit, the death is reported as unknown.
            if (hit == null) return Pick(Unknown, who);

            Character attacker = hit.GetAttacker();
            // killer stays null when the hit has no attacker; several cases below then fall back
            // to a sentence without one.
            string killer = attacker != null ? KillerName(attacker) : null;

            // Cases with a template array go through Pick; the rest return a fixed sentence.
            // Burning and Poisoned name the attacker when there is one. EnemyHit, PlayerHit and
            // any unlisted type use Unknown when there is none.
            switch (hit.m_hitType)
            {
                case HitData.HitType.EnemyHit:
                case HitData.HitType.PlayerHit:
                    return killer != null ? Pick(SlainBy, who, killer) : Pick(Unknown, who);
                case HitData.HitType.Fall:
                    return Pick(Fall, who);
                case HitData.HitType.Drowning:
                    return Pick(Drowning, who);
                case HitData.HitType.Burning:
                    return killer != null ? Pick(SlainBy, who, killer) : Pick(Burning, who);
                case HitData.HitType.Freezing:
                    return Pick(Freezing, who);
                case HitData.HitType.Poisoned:
                    return killer != null ? Pick(PoisonedBy, who, killer) : Pick(Poisoned, who);
                case HitData.HitType.Water:
                    return who + " was swept away by the water.";
                case HitData.HitType.Smoke:
                    return who + " was suffocated by smoke.";
                case HitData.HitType.EdgeOfWorld:
                    return who + " fell off the edge of the world.";
                case HitData.HitType.Impact:
                    return who + " was crushed.";
                case HitData.HitType.Cart:
                    return who + " was run over by a cart.";
                case HitData.HitType.Tree:
                    return who + " was crushed by a falling tree.";
                case HitData.HitType.Self:
                    return Pick(Self, who);
                case HitData.HitType.Structural:
                    return who + " was buried under a collapsing building.";
                case HitData.HitType.Turret:
                    return who + " was shot by a ballista.";
                case HitData.HitType.Boat:
                    return who + " was hit by a boat.";
                case HitData.HitType.Stalagtite:
                    return who + " was impaled by a falling stalactite.";
                case HitData.HitType.Catapult:
                    return who + " was flattened by a catapult.";
                case HitData.HitType.CinderFire:
                    return who + " was burned to ash by cinders.";
                case HitData.HitType.AshlandOcean:
                    return who + " was boiled alive.";
                case HitData.HitType.Lava:
                    return who + " tried to swim in lava.";
                case HitData.HitType.Immolation:
                    return who + " was incinerated.";
                case HitData.HitType.Sinking:
                    return who + " was crushed by a drawbridge.";
                default:
                    return killer != null ? Pick(SlainBy, who, killer) : Pick(Unknown, who);
            }
        }

        private static string KillerName(Character attacker)
        {
            // Other players are named plainly, with no article.
            if (attacker is Player player)
                return Sanitize(player.GetPlayerName());

            string name = Sanitize(Localization.instance.Localize(attacker.m_name));
            if (attacker.IsBoss()) return name; // boss names are proper nouns
            // For example, a tame with a custom name gives "Rex the Wolf", and one without a name
            // gives "a tamed Wolf".
            if (attacker.IsTamed())
            {
                var tame = attacker.GetComponent<Tameable>();
                string tamedName = tame != null ? Sanitize(tame.GetText()).Trim() : "";
                return tamedName.Length > 0 ? tamedName + " the " + name : "a tamed " + name;
            }

            // For example, level 3 gives "a 2-star Troll", and level 1 gives "a Troll".
            int stars = attacker.GetLevel() - 1; // base level is 1
            return stars > 0 ? $"a {stars}-star {name}" : Article(name) + " " + name;
        }

        private static string Article(string noun)
        {
            // Decides by the first letter only: "Elk" gets "an", "Boar" gets "a", and an empty
            // noun gets "a".
            return noun.Length > 0 && "aeiouAEIOU".IndexOf(noun[0]) >= 0 ? "an" : "a";
        }

        private static readonly System.Random s_random = new System.Random();

        private static string Pick(string[] templates, params object[] args)
        {
            // Picks a template at random. args fill {0} with the victim and {1} with the killer,
            // and templates without {1} ignore the extra argument. Each array below has at least
            // one entry, which the indexing needs.
            return string.Format(templates[s_random.Next(templates.Length)], args);
        }

        // Attacker names end up inside rich-text markup.
        private static string Sanitize(string text)
        {
            // Angle brackets become spaces instead of being removed, and null becomes an empty
            // string.
            return (text ?? "").Replace('<', ' ').Replace('>', ' ');
        }

        // ------------------------------------------------------------------

        private static readonly string[] SlainBy =
        {
            "{0} was slain by {1}.",
            "{0} was murdered by {1}.",
            "{0} was cut down by {1}.",
            "{0} was mauled by {1}.",
            "{0} was removed from this world by {1}.",
            "{0} tried to run from {1}.",
            "{0}'s corpse run was sponsored by {1}.",
        };

        private static readonly string[] Fall =
        {
            "{0} fell to their death.",
            "{0} didn't bounce.",
            "{0} invented gravity.",
            "{0} thought they could fly.",
        };

        private static readonly string[] Drowning =
        {
            "{0} drowned.",
            "{0} forgot to breathe.",
            "{0} was swallowed by the sea.",
        };

        private static readonly string[] Burning =
        {
            "{0} was burned to death.",
            "{0} went up in flames.",
        };

        private static readonly string[] Freezing =
        {
            "{0} froze to death.",
            "{0} should have brought a cloak.",
        };

        /// <summary>
        /// {1} already carries its article or star count from KillerName, so the templates add
        /// none.
        /// </summary>
        private static readonly string[] PoisonedBy =
        {
            "{0} was poisoned to death by {1}.",
            "{0} couldn't shake off {1}'s poison.",
        };

        private static readonly string[] Poisoned =
        {
            "{0} was poisoned to death.",
        };

        private static readonly string[] Self =
        {
            "{0} took the easy way out.",
            "{0} gave up.",
        };

        /// <summary>
        /// Used when there is no hit, or when the hit type names an attacker but none is known.
        /// </summary>
        private static readonly string[] Unknown =
        {
            "{0} died.",
            "{0} died mysteriously.",
        };
    }
}
