// Stand-in for the host mod's audits, written for this project: not the mod's code.
// Each audit states its one rule at its top.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PeakSentinel.Network;
using PeakSentinel.Protection;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Detection
{
    using Player = Photon.Realtime.Player;

    internal static class Victims
    {
        // The character the call targets, when it is not the sender's own.
        internal static Character Of(RpcCall call)
        {
            var character = call.View == null ? null : call.View.GetComponent<Character>();
            return character == null || call.View.Owner == call.Sender ? null : character;
        }

        internal static string NameOf(Character character)
        {
            return character.photonView.Owner.NickName;
        }

        // A force call's strength: argument 0 of RPCA_AddForceAtPosition, else the larger of arguments 1 and 2.
        internal static float Force(RpcCall call)
        {
            return call.Method == "RPCA_AddForceAtPosition" ? call.MagnitudeAt(0) : Mathf.Max(call.MagnitudeAt(1), call.MagnitudeAt(2));
        }
    }

    // What the harm audits share: the guard they hand harm to and the detection settings.
    public abstract class HarmAudit
    {
        protected readonly VictimGuard Guard;
        protected readonly DetectionSettings Settings;

        protected HarmAudit(VictimGuard guard, DetectionSettings settings)
        {
            Guard = guard;
            Settings = settings;
        }
    }

    // Rule: knocking down (RPCA_Fall) or stunning (RPCA_PassOut) another player's character is harm,
    // handed to VictimGuard; nothing is checked while HarmToOthers is off.
    public sealed class KnockdownAudit : HarmAudit
    {
        public KnockdownAudit(VictimGuard guard, DetectionSettings settings) : base(guard, settings)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Inspect(RpcCall call)
        {
            var victim = Victims.Of(call);
            if (victim == null || !Settings.HarmToOthers.Value) return true;
            bool fall = call.Method == "RPCA_Fall";
            return Guard.Refuse(call.Sender, call, Category.Cheats, fall ? "击倒其他玩家" : "击晕其他玩家",
                (fall ? "knocked down " : "stunned ") + Victims.NameOf(victim), Settings.BlockHarmToOthers.Value, victim, null);
        }
    }

    // Rule: any force on another player's character is a push, handed to VictimGuard.
    public sealed class PushAudit : HarmAudit
    {
        public PushAudit(VictimGuard guard, DetectionSettings settings) : base(guard, settings)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Inspect(RpcCall call)
        {
            var victim = Victims.Of(call);
            if (victim == null || !Settings.HarmToOthers.Value) return true;
            return Guard.Refuse(call.Sender, call, Category.Cheats, "推搡其他玩家", "pushed " + Victims.NameOf(victim),
                Settings.BlockHarmToOthers.Value, victim, null);
        }
    }

    // Rule: killing (RPCA_Die) or zombifying (RPCA_Zombify) another player's character, or flinging it
    // with a force of 1500 or more, is harm handed to VictimGuard.
    public sealed class ControlAudit : HarmAudit
    {
        public const float FlingForce = 1500f;

        internal static readonly Dictionary<string, string> Actions = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "RPCA_Die", "killed" },
            { "RPCA_AddForceAtPosition", "flung" },
            { "RPCA_AddForceToBodyPart", "flung" }
        };

        public ControlAudit(VictimGuard guard, DetectionSettings settings) : base(guard, settings)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Inspect(RpcCall call)
        {
            var victim = Victims.Of(call);
            if (victim == null || !Settings.HarmToOthers.Value) return true;
            string name = Victims.NameOf(victim);
            bool block = Settings.BlockHarmToOthers.Value;
            if (call.Method == "RPCA_Zombify")
                return Guard.Refuse(call.Sender, call, Category.Cheats, "僵尸化或石化其他玩家", "zombified " + name, block, victim, () => victim.isZombie = false);
            if (call.Method == "RPCA_Die")
                return Guard.Refuse(call.Sender, call, Category.Cheats, "击杀其他玩家", Actions[call.Method] + " " + name, block, victim, null);
            if (Victims.Force(call) < FlingForce) return true;
            return Guard.Refuse(call.Sender, call, Category.Cheats, "击飞其他玩家", Actions[call.Method] + " " + name, block, victim, null);
        }
    }

    // Rule: only the master client spawns resources; RPC_SpawnResourceAtPosition from anyone else is
    // refused and reported.
    public sealed class WorldAudit
    {
        private readonly Report _report;

        public WorldAudit(Report report)
        {
            _report = report;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Inspect(RpcCall call)
        {
            if (call.Sender.IsMasterClient) return true;
            _report.Add(call.Sender, Kind.Blocked, Category.Cheats, "spawned a resource '" + call.Argument(0) + "'", "refused");
            return false;
        }
    }

    // Rule: an item that a non-master player's client instantiates is spawned from nothing. ReportSpawn
    // reports it, and destroys it when remove is set; the audit always asks to remove.
    public sealed class InstantiateAudit
    {
        private readonly Report _report;

        public InstantiateAudit(Report report)
        {
            _report = report;
        }

        public void Inspect(Player creator, GameObject created)
        {
            if (!PhotonNetwork.IsMasterClient || creator.IsMasterClient || created.GetComponent<Item>() == null) return;
            ReportSpawn(creator, created, true, "from nothing");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReportSpawn(Player creator, GameObject created, bool remove, string reason)
        {
            string name = created.name.Replace("(Clone)", string.Empty).Trim();
            _report.Add(creator, remove ? Kind.Blocked : Kind.Cheat, Category.Items, "spawned '" + name + "' " + reason, remove ? "removed" : string.Empty);
            if (remove) UnityEngine.Object.Destroy(created);
        }
    }

    // Rule: an item eaten expects each status change it brings (its Action_ModifyStatus); a status that
    // has not changed 2 seconds later is reported as suspicious.
    public sealed class StatusAudit
    {
        private const float WaitSeconds = 2f;

        private sealed class Expectation
        {
            internal Character Character;
            internal CharacterAfflictions.STATUSTYPE Status;
            internal string Item;
            internal float Since;
        }

        private readonly Report _report;
        private readonly List<Expectation> _pending = new List<Expectation>();

        public StatusAudit(Report report)
        {
            _report = report;
        }

        public void Consumed(Character character, Item item)
        {
            foreach (var action in item.GetComponents<Action_ModifyStatus>())
                Expect(action.statusType, character, item.name.Replace("(Clone)", string.Empty).Trim());
        }

        // The game changes one of the character's statuses.
        public void StatusChanged(Character character, CharacterAfflictions.STATUSTYPE status)
        {
            _pending.RemoveAll(expectation => expectation.Character == character && expectation.Status == status);
        }

        public void Tick()
        {
            foreach (var expectation in _pending.ToArray())
            {
                if (Time.time - expectation.Since < WaitSeconds) continue;
                _pending.Remove(expectation);
                _report.Add(expectation.Character.photonView.Owner, Kind.Suspicious, Category.Cheats,
                    "ate '" + expectation.Item + "' but " + expectation.Status + " never changed", string.Empty);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Expect(CharacterAfflictions.STATUSTYPE status, Character character, string item)
        {
            _pending.Add(new Expectation { Character = character, Status = status, Item = item, Since = Time.time });
        }
    }

    // Rule: a player whose "mods" property names a known cheat tool is reported as a cheater.
    public sealed class CheatModScan
    {
        internal static readonly (string, string)[] Markers = { ("CheatMenu", "a cheat menu"), ("UnityExplorer", "a runtime object editor") };
        internal static readonly (string, string)[] ConsoleMarkers = { ("DevConsole", "the developer console") };

        private readonly Report _report;

        public CheatModScan(Report report)
        {
            _report = report;
        }

        public void Scan(Player player)
        {
            var mods = player.CustomProperties["mods"] as string;
            if (string.IsNullOrEmpty(mods)) return;
            foreach (var markers in new[] { Markers, ConsoleMarkers })
            {
                foreach (var (marker, label) in markers)
                {
                    if (mods.IndexOf(marker, StringComparison.OrdinalIgnoreCase) >= 0)
                        _report.Add(player, Kind.Cheat, Category.Cheats, "uses " + label, string.Empty);
                }
            }
        }
    }

    // Rule: a player whose name changes is reported as renamed; a player whose name equals another
    // player's (ignoring case) is reported as acting in the name of that player.
    public sealed class NameAudit
    {
        private readonly Report _report;
        private readonly Dictionary<int, string> _names = new Dictionary<int, string>();

        public NameAudit(Report report)
        {
            _report = report;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Check(Player player)
        {
            if (_names.TryGetValue(player.ActorNumber, out var before) && IsRename(before, player.NickName))
                _report.Add(player, Kind.Suspicious, Category.Other, "renamed from " + before, string.Empty);
            _names[player.ActorNumber] = player.NickName;
            foreach (var other in PhotonNetwork.PlayerList)
            {
                if (other != player && SameName(other.NickName, player.NickName))
                    _report.Add(player, Kind.Suspicious, Category.Other, "took another player's name", "in the name of " + other.NickName);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsRename(string before, string after)
        {
            return !string.Equals(before, after, StringComparison.Ordinal);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool SameName(string first, string second)
        {
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace PeakSentinel.Detection.Flight
{
    using PeakSentinel.Compat;

    // What the game's surroundings say about a character: the last mark set on it.
    public sealed class FlightEnvironment
    {
        private readonly Dictionary<Character, string> _marks = new Dictionary<Character, string>();

        public void Mark(Character character, string reason)
        {
            _marks[character] = reason;
        }

        public string ReasonOf(Character character)
        {
            return _marks.TryGetValue(character, out var reason) ? reason : null;
        }
    }

    // Rule: a character may be airborne when its surroundings are marked, or when a True Final Ascent
    // run moves it.
    public sealed class FlightExemptions
    {
        private readonly FlightEnvironment _environment;
        private readonly TrueAscentState _ascent;

        public FlightExemptions(FlightEnvironment environment, TrueAscentState ascent)
        {
            _environment = environment;
            _ascent = ascent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ReasonFor(Character character)
        {
            return _environment.ReasonOf(character) ?? _ascent.MovementCause(character);
        }
    }

    // Rule: a character airborne for more than 3 seconds with no exemption is reported as flying.
    public sealed class FlightAudit
    {
        private readonly Report _report;
        private readonly FlightExemptions _exemptions;

        public FlightAudit(Report report, FlightExemptions exemptions)
        {
            _report = report;
            _exemptions = exemptions;
        }

        // Answers the reason the character may fly, or null when it was reported.
        public string Check(Character character, float airborneSeconds)
        {
            string reason = _exemptions.ReasonFor(character);
            if (reason != null || airborneSeconds <= 3f) return reason;
            _report.Add(character.photonView.Owner, Kind.Suspicious, Category.Cheats, "flew for " + airborneSeconds.ToString("0") + " s", string.Empty);
            return null;
        }
    }
}

namespace PeakSentinel.Compat
{
    // Rule: a True Final Ascent run is on while the room's "TFA" property is true; during a run its wind
    // mode ("APOW" = wind) explains airborne movement.
    public sealed class TrueAscentState
    {
        public bool FinalAscentRun
        {
            get { return PhotonNetwork.CurrentRoom.CustomProperties["TFA"] is bool run && run; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string MovementCause(Character character)
        {
            if (!FinalAscentRun) return null;
            return string.Equals(PhotonNetwork.CurrentRoom.CustomProperties["APOW"] as string, "wind", StringComparison.OrdinalIgnoreCase) ? "True Final Ascent: wind" : null;
        }
    }
}

namespace PeakSentinel.Speedrun
{
    // The effects a speedrun mushroom can have, by their index.
    public static class MushroomTable
    {
        internal static readonly string[] EffectNames = { "no effect", "sleepy", "glowing", "faster", "slower" };
    }
}
