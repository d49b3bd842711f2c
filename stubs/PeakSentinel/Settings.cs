// Stand-in for the host mod's settings, written for this project: not the mod's code.
using System.Runtime.CompilerServices;
using BepInEx.Configuration;

namespace PeakSentinel.Settings
{
    public sealed class SentinelSettings
    {
        public SentinelSettings(ConfigFile config)
        {
            Detection = new DetectionSettings(config);
            Protection = new ProtectionSettings(config);
        }

        public DetectionSettings Detection { get; }
        public ProtectionSettings Protection { get; }
    }

    public sealed class DetectionSettings
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DetectionSettings(ConfigFile config)
        {
            HarmToOthers = config.Bind("Detection", "HarmToOthers", true, "Detect kills, pushes and curses that players cast on other players.");
            BlockHarmToOthers = config.Bind("Detection", "BlockHarmToOthers", true, "Refuse the harmful actions detected on other players.");
        }

        public ConfigEntry<bool> HarmToOthers { get; }
        public ConfigEntry<bool> BlockHarmToOthers { get; }
    }

    public sealed class ProtectionSettings
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProtectionSettings(ConfigFile config)
        {
            BlockCheatSpawns = config.Bind("Protection", "BlockCheatSpawns", true, "Block items that other players spawn from nothing.");
        }

        public ConfigEntry<bool> BlockCheatSpawns { get; }
    }
}
