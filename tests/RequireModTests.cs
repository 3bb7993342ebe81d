/*
 * Checks, through the Connect, Play and Pass helpers imported from ConfigSyncTests, which clients
 * the plug-in's server accepts. Each table row sets RequireMod, connects a client of a given
 * plug-in version, runs the exchange and compares the connection status and both peer-list checks.
 * The log must then hold one warning for each kind of rejection.
 */
using Xunit;
using static Belrilor.Tests.ConfigSyncTests;

namespace Belrilor.Tests
{
    [Collection("plugin")]
    public sealed class RequireModTests
    {
        [Fact]
        public void ServerTurnsAwayClientsWithoutThePlugInOrTooOld()
        {
            try
            {
                // A null version is a client without the plug-in, rejected only when RequireMod is
                // on; the last row shows that a client older than 1.5.0 is rejected even with
                // RequireMod off.
                foreach (var (required, version, status) in new (bool, string, ZNet.ConnectionStatus)[]
                {
                    (true, null, ZNet.ConnectionStatus.ErrorVersion), (true, "1.5.0", ZNet.ConnectionStatus.Connected),
                    (false, null, ZNet.ConnectionStatus.Connected), (false, "1.5.0", ZNet.ConnectionStatus.Connected),
                    (false, "1.4.9", ZNet.ConnectionStatus.ErrorVersion),
                })
                {
                    BelrilorPlugin.Cfg.RequireMod.Value = required;
                    var (server, client) = Connect(version);
                    var turnedAway = status == ZNet.ConnectionStatus.ErrorVersion;
                    Assert.Equal(!turnedAway, ZNet.instance.m_peers.Contains(server));
                    Play(false);
                    Pass(server, client);
                    Assert.Equal((status, !turnedAway), (ZNet.instance.m_connectionStatus, ZNet.instance.m_peers.Contains(client)));
                }

                Assert.Contains("[Warning:ServerSync] Turned away a client without belrilor", PluginFixture.Log);
                Assert.Contains("[Warning:ServerSync] Turned away a client with belrilor 1.4.9, older than 1.5.0", PluginFixture.Log);
            }
            finally
            {
                // Put back to false so later tests in the shared plugin collection start with the
                // requirement off.
                BelrilorPlugin.Cfg.RequireMod.Value = false;
            }
        }
    }
}
