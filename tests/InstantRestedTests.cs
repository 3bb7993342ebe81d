/*
 * Checks that resting grants Rested after about one second instead of the game's delay. It also
 * checks that toggling the feature rewrites the delay on a Resting effect that is already applied.
 * The ObjectDB is filled before activation, so both status effects are present when it awakes.
 */
using UnityEngine;
using Xunit;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class InstantRestedTests
    {
        [Fact]
        public void RestingGivesRestedAfterTheDelayAndTheToggleReachesIt()
        {
            var dbObject = new GameObject("db");
            dbObject.SetActive(false);
            var db = dbObject.AddComponent<ObjectDB>();
            var resting = ScriptableObject.CreateInstance<SE_Cozy>();
            resting.name = "Resting";
            var rested = ScriptableObject.CreateInstance<StatusEffect>();
            rested.name = "Rested";
            db.m_StatusEffects.AddRange(new StatusEffect[] { resting, rested });
            dbObject.SetActive(true);
            var player = Player.m_localPlayer = new GameObject("rester").AddComponent<Player>();
            bool enabled = BelrilorPlugin.Cfg.InstantRestedEnabled.Value;
            try
            {
                var cozy = (SE_Cozy)player.GetSEMan().AddStatusEffect(SEMan.s_statusEffectResting);
                // Two frames of 0.6 s straddle the 1 s delay: there is no Rested at 0.6 s, and
                // Rested is there at 1.2 s.
                Time.RunFrame(0.6f);
                Assert.Null(player.GetSEMan().GetStatusEffect(SEMan.s_statusEffectRested));
                Time.RunFrame(0.6f);
                Assert.NotNull(player.GetSEMan().GetStatusEffect(SEMan.s_statusEffectRested));

                // Off sets the live effect back to the game's 20 s, and on turns it back to 1 s,
                // so the toggle acts on effects already running.
                BelrilorPlugin.Cfg.InstantRestedEnabled.Value = false;
                Assert.Equal(20f, cozy.m_delay);
                BelrilorPlugin.Cfg.InstantRestedEnabled.Value = true;
                Assert.Equal(1f, cozy.m_delay);
            }
            finally
            {
                BelrilorPlugin.Cfg.InstantRestedEnabled.Value = enabled;
                Object.Destroy(player.gameObject);
            }
        }
    }
}
