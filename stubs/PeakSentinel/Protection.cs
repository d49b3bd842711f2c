// Stand-in for the host mod's protections, written for this project: not the mod's code.
using System;
using System.Runtime.CompilerServices;
using PeakSentinel.Network;
using PeakSentinel.Reporting;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Protection
{
    using Player = Photon.Realtime.Player;

    // Rule: a call from another player that puts an item into the local player's hands (OnPickupAccepted,
    // SyncInventoryRPC on a view the local player owns) is refused and reported, unless its sender is
    // trusted or the local player asked for a pickup (sent RequestPickup) in the last 2 seconds.
    public sealed class HandGuard
    {
        private const float RequestSeconds = 2f;
        private readonly Report _report;
        private float _requested = float.NegativeInfinity;

        public HandGuard(Report report)
        {
            _report = report;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void NoteOutgoing(string method)
        {
            if (method == "RequestPickup") _requested = Time.time;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Inspect(RpcCall call)
        {
            if (call.View == null || !call.View.IsMine || _report.Trust.IsTrusted(call.Sender)) return true;
            if (call.Method == "OnPickupAccepted" && Time.time - _requested <= RequestSeconds) return true;
            _report.Add(call.Sender, Kind.Blocked, Category.Items, "forced an item pickup on " + PhotonNetwork.LocalPlayer.NickName, "refused");
            return false;
        }
    }

    // Rule: harm to another player is reported through the report's Refuse; the call may go on unless it
    // is blocked. A trusted culprit is let through unreported.
    public sealed class VictimGuard
    {
        private readonly Report _report;

        public VictimGuard(Report report)
        {
            _report = report;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Refuse(Player culprit, RpcCall call, Category category, string tag, string action, bool block, Character victim, Action repair)
        {
            if (_report.Trust.IsTrusted(culprit)) return true;
            _report.Refuse(culprit, category, tag, action, block, repair);
            return !block;
        }
    }
}
