/*
 * Wraps a BepInEx config entry for ServerSync, holding a sync flag and a slot for a locally kept
 * value. The typed subclass reads and writes the entry's live Value directly.
 */
namespace ServerSync;


using BepInEx.Configuration;

using JetBrains.Annotations;

/// <summary>
///     Contains any type of synced configuration data.
/// </summary>
[PublicAPI]
internal abstract class OwnConfigEntryBase
{
    public object? LocalBaseValue;

    public abstract ConfigEntryBase BaseConfig { get; }

    public bool SynchronizedConfig = true;
}

/// <summary>
///     Contains a typed config sync instance.
/// </summary>
[PublicAPI]
internal class SyncedConfigEntry<T> : OwnConfigEntryBase
{
    public readonly ConfigEntry<T> SourceConfig;

    public SyncedConfigEntry(ConfigEntry<T> sourceConfig) => SourceConfig = sourceConfig;

    public override ConfigEntryBase BaseConfig => SourceConfig;

    public T Value
    {
        get => SourceConfig.Value;
        set => SourceConfig.Value = value;
    }

    /// <summary>
    /// When LocalBaseValue is null, the live entry is written. Otherwise only the stored local
    /// value is replaced and the live Value is left as it is.
    /// </summary>
    public void AssignLocalValue(T value)
    {
        if (LocalBaseValue == null)
        {
            Value = value;
        }
        else
        {
            LocalBaseValue = value;
        }
    }
}
