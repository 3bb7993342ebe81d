/*
 * Lets a smelter take a batch of ore or fuel in one Shift+Use and scales its ore and fuel
 * capacity. The add prefixes call the game's own single-add methods in a loop, up to
 * ShiftAddAmount times or until the station is full. _batching makes those nested calls, which
 * pass through the same prefixes, run the original unbatched. A transpiler replaces reads of the
 * capacity fields in the add methods and CanUseItems with scaled values. The hover methods instead
 * get the fields raised temporarily and restored afterwards, and their text gains a Shift hint.
 * Switch.Interact patches record held repeats, which refuse batching.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace Belrilor.Features;

// Shift+Use adds several ores or fuel units to a smelter at once, and the
// smelter's capacity can be raised by a multiplier.
[HarmonyPatch]
internal static class StationStorage
{
    /// <summary>
    /// Both the maximum batch size and the number shown in the hover hint.
    /// </summary>
    private const int ShiftAddAmount = 10;

    /// <summary>
    /// Located by the transpiler, which replaces loads of these fields.
    /// </summary>
    private static readonly FieldInfo MaxOreField = AccessTools.Field(typeof(Smelter), nameof(Smelter.m_maxOre));
    private static readonly FieldInfo MaxFuelField = AccessTools.Field(typeof(Smelter), nameof(Smelter.m_maxFuel));

    /// <summary>
    /// These delegates call the patched methods, so OnAddOre and OnAddFuel re-enter this class's
    /// prefixes.
    /// </summary>
    private static readonly Func<Smelter, int> GetQueueSize =
        AccessTools.MethodDelegate<Func<Smelter, int>>(AccessTools.Method(typeof(Smelter), "GetQueueSize"));
    private static readonly Func<Smelter, float> GetFuel =
        AccessTools.MethodDelegate<Func<Smelter, float>>(AccessTools.Method(typeof(Smelter), "GetFuel"));
    private static readonly Func<Smelter, Inventory, ItemDrop.ItemData> FindCookableItem =
        AccessTools.MethodDelegate<Func<Smelter, Inventory, ItemDrop.ItemData>>(AccessTools.Method(typeof(Smelter), "FindCookableItem"));
    private static readonly Func<Smelter, Switch, Humanoid, ItemDrop.ItemData, bool> OnAddOre =
        AccessTools.MethodDelegate<Func<Smelter, Switch, Humanoid, ItemDrop.ItemData, bool>>(AccessTools.Method(typeof(Smelter), "OnAddOre"));
    private static readonly Func<Smelter, Switch, Humanoid, ItemDrop.ItemData, bool> OnAddFuel =
        AccessTools.MethodDelegate<Func<Smelter, Switch, Humanoid, ItemDrop.ItemData, bool>>(AccessTools.Method(typeof(Smelter), "OnAddFuel"));

    /// <summary>
    /// True only inside a batch loop, and reset in finally, so nested adds see a batch size of one.
    /// </summary>
    private static bool _batching;
    /// <summary>
    /// Set from Interact's hold argument and cleared by the finalizer even when Interact throws.
    /// </summary>
    private static bool _holdRepeat;

    // The capacity is only scaled while the feature is on.
    private static int CapacityMultiplier() =>
        BelrilorPlugin.Cfg.StationStorageEnabled.Value
            ? Math.Max(1, BelrilorPlugin.Cfg.StationStorageCapacityMultiplier.Value)
            : 1;

    /// <summary>
    /// With m_maxOre at 10 and a multiplier of 3, the result is 30; a multiplier of zero or less
    /// counts as 1.
    /// </summary>
    private static int MaxOre(Smelter smelter) => smelter.m_maxOre * CapacityMultiplier();

    private static int MaxFuel(Smelter smelter) => smelter.m_maxFuel * CapacityMultiplier();

    // Shift held by the local player adds a batch; the single adds made inside
    // a batch count as one each.
    private static int BatchSize(Humanoid user) =>
        !_batching &&
        BelrilorPlugin.Cfg.StationStorageEnabled.Value &&
        user != null && user == Player.m_localPlayer &&
        (ZInput.GetKey(KeyCode.LeftShift, true) || ZInput.GetKey(KeyCode.RightShift, true))
            ? ShiftAddAmount
            : 1;

    [HarmonyPatch(typeof(Switch), nameof(Switch.Interact))]
    [HarmonyPrefix]
    private static void Switch_Interact_Prefix(bool hold) => _holdRepeat = hold;

    [HarmonyPatch(typeof(Switch), nameof(Switch.Interact))]
    [HarmonyFinalizer]
    private static void Switch_Interact_Finalizer() => _holdRepeat = false;

    [HarmonyPatch(typeof(Smelter), nameof(Smelter.OnAddOre))]
    [HarmonyPrefix]
    private static bool Smelter_OnAddOre_Prefix(Smelter __instance, Switch sw, Humanoid user, ItemDrop.ItemData item, ref bool __result)
    {
        // Single adds, other users and nested calls go straight to the original method.
        int batch = BatchSize(user);
        if (batch <= 1)
            return true;

        // Holding Use repeats the interaction, so a held add would queue
        // ludicrous amounts.
        if (_holdRepeat)
        {
            __result = false;
            return false;
        }

        Inventory inventory = user.GetInventory();
        // Counts free slots against the scaled capacity. At 20 slots with 17 queued, a Shift add
        // puts in at most 3.
        int free = MaxOre(__instance) - GetQueueSize(__instance);
        // When the station is full, the original method runs and handles it.
        if (free <= 0)
            return true;

        // An emptied stack is looked up again for the next piece.
        ItemDrop.ItemData current = item ?? FindCookableItem(__instance, inventory);
        int added = 0;
        string name = null;
        _batching = true;
        try
        {
            while (added < batch && added < free)
            {
                // Refills by the given item's name, or falls back to the station's next cookable
                // item when none was given.
                if (current == null || !inventory.ContainsItem(current))
                    current = item != null ? inventory.GetItem(item.m_shared.m_name) : FindCookableItem(__instance, inventory);

                // Nothing left to add after the first piece.
                if (added > 0 && current == null)
                    break;

                // The name is read before the add, since that call can use up the stack.
                string itemName = current?.m_shared.m_name;
                // On the first pass current may still be null; the original is called with it
                // anyway, so its own handling decides the result.
                if (!OnAddOre(__instance, sw, user, current))
                    break;

                name = itemName;
                added++;
            }
        }
        finally
        {
            _batching = false;
        }

        // The summary message is shown only when more than one piece went in.
        if (added > 1 && name != null)
            user.Message(MessageHud.MessageType.Center, $"$msg_added {name} x{added}");

        // Reports success if at least one piece was added.
        __result = added > 0;
        return false;
    }

    [HarmonyPatch(typeof(Smelter), nameof(Smelter.OnAddFuel))]
    [HarmonyPrefix]
    private static bool Smelter_OnAddFuel_Prefix(Smelter __instance, Switch sw, Humanoid user, ItemDrop.ItemData item, ref bool __result)
    {
        int batch = BatchSize(user);
        if (batch <= 1)
            return true;

        if (_holdRepeat)
        {
            __result = false;
            return false;
        }

        // Fuel is fractional, so the free count is rounded down; at a capacity of 20 and fuel of
        // 17.5, at most 2 units are added.
        int free = Mathf.FloorToInt(MaxFuel(__instance) - GetFuel(__instance));
        if (free <= 0)
            return true;

        int added = 0;
        _batching = true;
        try
        {
            // The same item is passed each time, and the loop stops at the batch size, the free
            // space, or the first failed add.
            while (added < batch && added < free && OnAddFuel(__instance, sw, user, item))
                added++;
        }
        finally
        {
            _batching = false;
        }

        if (added > 1)
            user.Message(MessageHud.MessageType.Center, $"$msg_added {__instance.m_fuelItem.m_itemData.m_shared.m_name} x{added}");

        __result = added > 0;
        return false;
    }

    // Adds the Shift hint to the hover text.
    [HarmonyPatch(typeof(Smelter), nameof(Smelter.OnHoverAddOre))]
    [HarmonyPostfix]
    [HarmonyPriority(Priority.Last)]
    private static void Smelter_OnHoverAddOre_Postfix(Smelter __instance, ref string __result) =>
        AppendHint(ref __result, __instance.m_addOreTooltip);

    /// <summary>
    /// The fuel action text is assembled to match the line produced by the game's fuel hover.
    /// </summary>
    [HarmonyPatch(typeof(Smelter), nameof(Smelter.OnHoverAddFuel))]
    [HarmonyPostfix]
    [HarmonyPriority(Priority.Last)]
    private static void Smelter_OnHoverAddFuel_Postfix(Smelter __instance, ref string __result) =>
        AppendHint(ref __result, "$piece_smelter_add " + __instance.m_fuelItem.m_itemData.m_shared.m_name);

    /// <summary>
    /// Inserts the hint directly after the hover line containing the localized action, or appends
    /// it at the end when no such line is found.
    /// </summary>
    private static void AppendHint(ref string text, string action)
    {
        // No hint while a gamepad is in use.
        if (!BelrilorPlugin.Cfg.StationStorageEnabled.Value || ZInput.GamepadActive || Localization.instance == null)
            return;

        string localizedAction = Localization.instance.Localize(action);
        string hint = Localization.instance.Localize($"[<b><color=yellow>$button_lshift</color> + <color=yellow>$KEY_Use</color></b>] {localizedAction} (x{ShiftAddAmount})");

        // An empty action can't be matched, so the hint is appended.
        int at = string.IsNullOrEmpty(localizedAction) ? -1 : text.IndexOf(localizedAction, StringComparison.Ordinal);
        if (at < 0)
        {
            text += "\n" + hint;
            return;
        }

        int end = text.IndexOf('\n', at);
        // Inserting before the newline keeps the lines that follow intact.
        text = end < 0 ? text + "\n" + hint : text.Insert(end, "\n" + hint);
    }

    [HarmonyPatch]
    private static class ScaledCapacity
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(Smelter), nameof(Smelter.OnAddOre));
            yield return AccessTools.Method(typeof(Smelter), nameof(Smelter.OnAddFuel));
            yield return AccessTools.Method(typeof(Smelter), "CanUseItems");
        }

        /// <summary>
        /// Each load of m_maxOre or m_maxFuel becomes a call that takes the Smelter already on the
        /// stack, so the stack stays balanced. Labels move with the call, so branches still land
        /// correctly.
        /// </summary>
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            foreach (CodeInstruction instruction in instructions)
            {
                if (instruction.LoadsField(MaxOreField))
                    yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(StationStorage), nameof(MaxOre))).MoveLabelsFrom(instruction);
                else if (instruction.LoadsField(MaxFuelField))
                    yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(StationStorage), nameof(MaxFuel))).MoveLabelsFrom(instruction);
                else
                    yield return instruction;
            }
        }
    }

    // Raises the capacity while the hover text is built, and restores it after.
    [HarmonyPatch]
    private static class ScaledHover
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(Smelter), nameof(Smelter.OnHoverAddOre));
            yield return AccessTools.Method(typeof(Smelter), nameof(Smelter.OnHoverAddFuel));
        }

        /// <summary>
        /// Runs before other prefixes on the hover methods, so they see the scaled capacity.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        private static void Prefix(Smelter __instance, out int[] __state)
        {
            // Saves the unscaled values for the finalizer.
            __state = new[] { __instance.m_maxOre, __instance.m_maxFuel };

            __instance.m_maxOre = MaxOre(__instance);
            __instance.m_maxFuel = MaxFuel(__instance);
        }

        private static void Finalizer(Smelter __instance, int[] __state)
        {
            // Without saved values there is nothing to restore.
            if (__state == null)
                return;

            // Restored even if the hover method throws; a field left scaled would be multiplied
            // again on the next MaxOre or MaxFuel call.
            __instance.m_maxOre = __state[0];
            __instance.m_maxFuel = __state[1];
        }
    }
}
