/*
 * Registers the finditem console command and its findchest alias on one shared handler, which
 * checks the feature switch, prints usage, handles clear, or splits the arguments into an item
 * query and an optional result cap before passing them to Finder.Search.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Belrilor.Features.ItemFinder
{
    internal static class Commands
    {
        private const string Usage =
            "finditem <item> [count]  - list every chest in the world containing <item> (nearest first)\n" +
            "finditem clear           - remove map pins and highlights\n" +
            "<item> can be a prefab id (Wood), a token ($item_wood) or the in-game name (Fine wood); partial names work too.";

        public static void Register()
        {
            new Terminal.ConsoleCommand(
                "finditem", "finditem <item> [count] | finditem clear - find chests containing an item",
                Run, false, true, false, false, false, false, ItemLookup.PrefabNames, false, false, false);
            // Same handler and options under a second name, so both commands behave identically.
            new Terminal.ConsoleCommand("findchest", "alias of finditem", Run,
                false, true, false, false, false, false, ItemLookup.PrefabNames, false, false, false);
        }

        private static void Run(Terminal.ConsoleEventArgs args)
        {
            if (!ItemFinderFeature.Enabled)
            {
                args.Context.AddString("ItemFinder is disabled in the belrilor config (ItemFinder.Enabled).");
                return;
            }

            // args[1] is the first word after the command, so at least two entries are needed
            // before it is read below.
            if (args.Length < 2 || string.IsNullOrWhiteSpace(args.ArgsAll))
            {
                args.Context.AddString(Usage);
                return;
            }

            if (args[1].Equals("clear", System.StringComparison.OrdinalIgnoreCase))
            {
                Presenter.Clear();
                args.Context.AddString("ItemFinder: cleared.");
                return;
            }

            // a trailing number is the max result count, anywhere else it is part of the name
            var tokens = new List<string>(args.Args.Skip(1));
            int max = BelrilorPlugin.Cfg.ItemFinderMaxResults.Value;
            // Only the last token counts as the cap, and only when another token remains:
            // 'finditem fine wood 5' searches 'fine wood' with at most 5 results, while 'finditem
            // 5' searches for '5'. The cap is clamped to 1..500, so 0 becomes 1.
            if (tokens.Count > 1 && int.TryParse(tokens[tokens.Count - 1], out int n))
            {
                max = Mathf.Clamp(n, 1, 500);
                tokens.RemoveAt(tokens.Count - 1);
            }

            Finder.Search(args.Context, string.Join(" ", tokens), max);
        }
    }
}
