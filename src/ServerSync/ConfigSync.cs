namespace ServerSync;


using System.Collections.Generic;

using BepInEx.Configuration;

using JetBrains.Annotations;

/// <summary>
///     Keeps a plug-in's config entries and, on a server, the values its clients must use.
/// </summary>
[PublicAPI]
internal class ConfigSync
{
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

    public ConfigSync(string name) => Name = name;

    public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
    {
        var syncedEntry = new SyncedConfigEntry<T>(configEntry);
        _allConfigs.Add(syncedEntry);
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
}
