// Stand-in for the host mod's RPC router, written for this project: not the mod's code.
// Rule: Inspect reads an incoming RPC the way PUN sends it (key 0 view id, 3 method name, 4 arguments,
// 5 shortcut into the RPC list), passes the local player's own, and hands an RpcCall to every audit that
// owns the method's name; the call is refused when one of them answers false.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ExitGames.Client.Photon;
using PeakSentinel.Detection;
using PeakSentinel.Protection;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Network
{
    using Player = Photon.Realtime.Player;

    public sealed class RpcCall
    {
        public RpcCall(string method, Player sender, PhotonView view, object[] arguments)
        {
            Method = method;
            Sender = sender;
            View = view;
            Arguments = arguments;
        }

        public string Method { get; }
        public Player Sender { get; }
        public PhotonView View { get; }
        public object[] Arguments { get; }

        public object Argument(int index)
        {
            return index >= 0 && index < Arguments.Length ? Arguments[index] : null;
        }

        // The size of a force argument: a vector's length, or a number's absolute value.
        public float MagnitudeAt(int index)
        {
            object value = Argument(index);
            if (value is Vector3 vector) return vector.magnitude;
            return value == null ? 0f : Math.Abs(Convert.ToSingle(value));
        }
    }

    public sealed class RpcRouter
    {
        private readonly Dictionary<string, List<Func<RpcCall, bool>>> _owners = new Dictionary<string, List<Func<RpcCall, bool>>>(StringComparer.Ordinal);
        private readonly HandGuard _hands;
        private readonly InstantiateAudit _spawns;

        public RpcRouter(HandGuard hands, InstantiateAudit spawns)
        {
            _hands = hands;
            _spawns = spawns;
        }

        public void Own(string method, Func<RpcCall, bool> audit)
        {
            if (!_owners.TryGetValue(method, out var audits)) _owners[method] = audits = new List<Func<RpcCall, bool>>();
            audits.Add(audit);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Inspect(Hashtable rpc, Player sender)
        {
            if (sender.IsLocal) return true;
            string method = MethodOf(rpc);
            if (method == null || !_owners.TryGetValue(method, out var audits)) return true;
            var call = new RpcCall(method, sender, rpc[(byte)0] is int id ? PhotonView.Find(id) : null, rpc[(byte)4] as object[]);
            foreach (var audit in audits)
            {
                if (!audit(call)) return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string MethodOf(Hashtable rpc)
        {
            if (rpc[(byte)3] is string named) return named;
            var list = PhotonNetwork.PhotonServerSettings.RpcList;
            return rpc[(byte)5] is byte shortcut && shortcut < list.Count ? list[shortcut] : null;
        }

        // The local player sends an RPC.
        public void NoteOutgoing(string method)
        {
            _hands.NoteOutgoing(method);
        }

        // A client instantiates a networked object.
        public void Instantiated(Player creator, GameObject created)
        {
            _spawns.Inspect(creator, created);
        }
    }
}
