/*
 * Wraps a BepInEx config entry for synchronization. While LocalBaseValue is null, AssignLocalValue
 * writes straight into the live entry. Once LocalBaseValue holds a value, a new local value
 * replaces only that stored value and leaves the live entry as it is.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using JetBrains.Annotations;

namespace ServerSync;

[PublicAPI]
internal abstract class OwnConfigEntryBase
{
	public object LocalBaseValue;
    public abstract ConfigEntryBase BaseConfig { get; }
    
    public bool SynchronizedConfig = true;
}

[PublicAPI]
    internal class SyncedConfigEntry<T> : OwnConfigEntryBase
    {
        public readonly ConfigEntry<T> SourceConfig;
        
        public override ConfigEntryBase BaseConfig => SourceConfig;

        public SyncedConfigEntry(ConfigEntry<T> sourceConfig) => SourceConfig = sourceConfig;

        public T Value
        {
            get => SourceConfig.Value;
            set => SourceConfig.Value = value;
        }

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
