using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Belrilor.Features;

// Lets the night skip happen once a configured number of players are in
// bed, instead of once all of them are.
[HarmonyPatch(typeof(Game), nameof(Game.UpdateSleeping))]
internal static class SleepWithFewer
{
    // Keeps a new skip from starting right after the last one ends.
    private const double SleepCooldownSeconds = 10.0;

    private static readonly AccessTools.FieldRef<Game, bool> SleepingRef =
        AccessTools.FieldRefAccess<Game, bool>("m_sleeping");
    private static readonly AccessTools.FieldRef<Game, double> LastSleepTimeRef =
        AccessTools.FieldRefAccess<Game, double>("m_lastSleepTime");

    private static readonly List<long> s_sleepers = new();

    [HarmonyPrefix]
    private static bool Prefix(Game __instance)
    {
        if (!BelrilorPlugin.Cfg.SleepWithFewerEnabled.Value)
            return true;

        // Clients never decide sleep; the server handles it and sends the RPCs.
        if (!ZNet.instance.IsServer())
            return false;

        ref bool sleeping = ref SleepingRef(__instance);
        ref double lastSleepTime = ref LastSleepTimeRef(__instance);

        if (sleeping)
        {
            // Sleep ends once the time skip and any cinematic are over.
            if (!EnvMan.instance.IsTimeSkipping() && !CinematicsManager.IsPlaying())
            {
                // The cooldown runs from the end of the skip, not its start.
                lastSleepTime = ZNet.instance.GetTimeSeconds();
                sleeping = false;
                // Address 0 routes to everyone.
                ZRoutedRpc.instance.InvokeRoutedRPC(0L, "SleepStop");
            }
            return false;
        }

        // A skip starts only in the afternoon or at night, with no skip under way, after the
        // cooldown and with enough sleepers.
        if (EnvMan.instance.IsTimeSkipping() || (!EnvMan.IsAfternoon() && !EnvMan.IsNight()) ||
            ZNet.instance.GetTimeSeconds() - lastSleepTime < SleepCooldownSeconds ||
            !EnoughPlayersInBed())
            return false;

        EnvMan.instance.SkipToMorning();
        sleeping = true;

        // Only players in bed get SleepStart.
        foreach (long sleeper in s_sleepers)
            ZRoutedRpc.instance.InvokeRoutedRPC(sleeper, "SleepStart");

        return false;
    }

    private static bool EnoughPlayersInBed()
    {
        // Refilled each check, so it holds only players in bed this tick.
        s_sleepers.Clear();

        List<ZDO> characters = ZNet.instance.GetAllCharacterZDOS();
        // No players means nothing to skip, even if the required count were zero.
        if (characters.Count == 0)
            return false;

        foreach (ZDO character in characters)
        {
            if (character.GetBool(ZDOVars.s_inBed, false))
                s_sleepers.Add(character.GetOwner());
        }

        // At least one sleeper, and never more than there are players.
        int required = Mathf.Clamp(BelrilorPlugin.Cfg.SleepWithFewerRequiredSleepers.Value, 1, characters.Count);

        return s_sleepers.Count >= required;
    }
}
