namespace ServerSync;


using System.Collections.Generic;
using System.Linq;

using BepInEx.Configuration;
using BepInEx.Logging;

using HarmonyLib;

using JetBrains.Annotations;

/// <summary>
///     Keeps a plug-in's config entries and, on a server, the values its clients must use.
/// </summary>
[PublicAPI]
internal class ConfigSync
{
    // By name: a plug-in that is loaded again replaces its earlier sync instead of sending twice.
    private static readonly Dictionary<string, ConfigSync> Syncs = new();

    private static readonly ManualLogSource Log = Logger.CreateLogSource("ServerSync");

    public readonly string Name;

    public string? DisplayName;

    public string? CurrentVersion;

    public string? MinimumRequiredVersion;

    /// <summary>
    /// On a server: turn away clients that do not have the plug-in.
    /// </summary>
    public bool ModRequired;

    private readonly List<OwnConfigEntryBase> _allConfigs = new();

    private OwnConfigEntryBase? _lockedConfig;

    // The version each peer sent when its connection started; none from a peer without the plug-in.
    private readonly Dictionary<ZRpc, string> _peerVersions = new();

    // On a client: the server's values, kept while its lock is off so they apply when it goes on.
    private readonly Dictionary<OwnConfigEntryBase, string> _serverValues = new();

    public ConfigSync(string name)
    {
        Name = name;
        Syncs[name] = this;
    }

    private string VersionRpc => Name + " VersionCheck";

    private string ConfigRpc => Name + " ConfigSync";

    public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
    {
        var syncedEntry = new SyncedConfigEntry<T>(configEntry);
        _allConfigs.Add(syncedEntry);
        // A server passes a change on at once, so no client keeps playing with the old value.
        configEntry.SettingChanged += (_, _) =>
        {
            if (ZNet.instance != null && ZNet.instance.IsServer())
            {
                SendConfig(ZNet.instance.GetPeers(), new[] { syncedEntry });
            }
            // On a client, an edit other than the server's own push is stored by AssignLocalValue while
            // the server's value is in force.
            else if (syncedEntry.LocalBaseValue != null && configEntry.GetSerializedValue() != _serverValues[syncedEntry])
            {
                syncedEntry.AssignLocalValue(configEntry.Value);
                configEntry.SetSerializedValue(_serverValues[syncedEntry]);
            }
        };
        return syncedEntry;
    }

    /// <summary>
    /// The entry whose value, on the server, decides whether clients must take the server's values.
    /// </summary>
    public SyncedConfigEntry<T> AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig)
    {
        var lockingEntry = _allConfigs.Find(e => e.BaseConfig == lockingConfig) as SyncedConfigEntry<T>
            ?? AddConfigEntry(lockingConfig);
        _lockedConfig = lockingEntry;
        return lockingEntry;
    }

    // The lock's state leads, so a client knows whether the values that follow are in force.
    private void SendConfig(IEnumerable<ZNetPeer> peers, IEnumerable<OwnConfigEntryBase> entries)
    {
        List<OwnConfigEntryBase> sent = entries.Where(e => e.SynchronizedConfig || e == _lockedConfig).ToList();
        if (sent.Count == 0)
        {
            return;
        }

        var pkg = new ZPackage();
        pkg.Write(_lockedConfig?.BaseConfig.BoxedValue is true);
        pkg.Write(sent.Count);
        foreach (OwnConfigEntryBase entry in sent)
        {
            pkg.Write(entry.BaseConfig.Section);
            pkg.Write(entry.BaseConfig.Key);
            pkg.Write(entry.BaseConfig.GetSerializedValue());
        }

        foreach (ZNetPeer peer in peers)
        {
            peer.m_rpc.Invoke(ConfigRpc, pkg);
        }
    }

    private void ReceiveConfig(ZPackage pkg)
    {
        bool locked = pkg.ReadBool();
        for (int count = pkg.ReadInt(); count > 0; count--)
        {
            string section = pkg.ReadString(), key = pkg.ReadString(), value = pkg.ReadString();
            // A server with a newer plug-in may send entries this client does not have.
            OwnConfigEntryBase? entry = _allConfigs.Find(e => e.BaseConfig.Section == section && e.BaseConfig.Key == key);
            if (entry != null)
            {
                _serverValues[entry] = value;
            }
        }

        ApplyServerValues(locked);
    }

    // LocalBaseValue is set before the server's value goes in and cleared before the local one comes
    // back, so whoever reacts to the change sees which value is in force.
    private void ApplyServerValues(bool locked)
    {
        foreach (OwnConfigEntryBase entry in _allConfigs)
        {
            if (locked && entry.SynchronizedConfig && _serverValues.TryGetValue(entry, out string value))
            {
                entry.LocalBaseValue ??= entry.BaseConfig.BoxedValue;
                entry.BaseConfig.SetSerializedValue(value);
            }
            else if (entry.LocalBaseValue is { } localValue)
            {
                entry.LocalBaseValue = null;
                entry.BaseConfig.BoxedValue = localValue;
            }
        }
    }

    private bool Accepts(ZRpc rpc)
    {
        if (!_peerVersions.TryGetValue(rpc, out string version))
        {
            if (ModRequired)
            {
                Log.LogWarning($"Turned away a client without {DisplayName}");
            }

            return !ModRequired;
        }

        if (MinimumRequiredVersion != null && new System.Version(version) < new System.Version(MinimumRequiredVersion))
        {
            Log.LogWarning($"Turned away a client with {DisplayName} {version}, older than {MinimumRequiredVersion}");
            return false;
        }

        return true;
    }

    [HarmonyPatch(typeof(ZNet))]
    private static class ConnectionPatches
    {
        // Ahead of the game's own step, so a client's version goes out before its peer info.
        [HarmonyPrefix]
        [HarmonyPatch(nameof(ZNet.OnNewConnection))]
        private static void SendVersion(ZNetPeer peer)
        {
            foreach (ConfigSync sync in Syncs.Values)
            {
                peer.m_rpc.Register<string>(sync.VersionRpc, (rpc, version) => sync._peerVersions[rpc] = version);
                // Only a client takes the values; a server keeps its own.
                if (!ZNet.instance.IsServer())
                {
                    peer.m_rpc.Register<ZPackage>(sync.ConfigRpc, (_, pkg) => sync.ReceiveConfig(pkg));
                }
                peer.m_rpc.Invoke(sync.VersionRpc, sync.CurrentVersion);
            }
        }

        // The server judges a client by the version it sent before its peer info. One turned away
        // gets the game's own incompatible-version error in place of the server's peer info.
        [HarmonyPrefix]
        [HarmonyPatch("RPC_PeerInfo")]
        private static bool CheckVersion(ZNet __instance, ZRpc rpc)
        {
            if (!__instance.IsServer())
            {
                return true;
            }

            ZNetPeer peer = __instance.GetPeers().Find(p => p.m_rpc == rpc);
            if (!Syncs.Values.All(sync => sync.Accepts(rpc)))
            {
                rpc.Invoke("Error", (int)ZNet.ConnectionStatus.ErrorVersion);
                __instance.Disconnect(peer);
                return false;
            }

            foreach (ConfigSync sync in Syncs.Values)
            {
                sync.SendConfig(new[] { peer }, sync._allConfigs);
            }

            return true;
        }

        // A client that leaves its server goes back to its own values.
        [HarmonyPostfix]
        [HarmonyPatch(nameof(ZNet.Disconnect))]
        private static void ForgetPeer(ZNet __instance, ZNetPeer peer)
        {
            foreach (ConfigSync sync in Syncs.Values)
            {
                sync._peerVersions.Remove(peer.m_rpc);
                if (!__instance.IsServer())
                {
                    sync._serverValues.Clear();
                    sync.ApplyServerValues(false);
                }
            }
        }
    }
}
