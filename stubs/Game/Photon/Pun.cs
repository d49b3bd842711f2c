// Stand-in for Photon PUN (Photon.Pun), written for this project: PhotonNetwork's state and
// PhotonView, set by whoever drives the game. No networking.

using System.Collections.Generic;
using System.Linq;

namespace Photon.Pun
{
    using Photon.Realtime;
    using Player = Photon.Realtime.Player;

    /// <summary>PUN's settings; only the list of RPC names, never null.</summary>
    public class ServerSettings
    {
        /// <summary>RPC method names by shortcut (the index).</summary>
        public List<string> RpcList { get; } = new List<string>();
    }

    /// <summary>The network state, as whoever drives the game sets it.</summary>
    public static class PhotonNetwork
    {
        public static Player LocalPlayer { get; set; }

        public static Player MasterClient { get; set; }

        public static Room CurrentRoom { get; set; }

        public static bool IsMasterClient
        {
            get { return LocalPlayer != null && ReferenceEquals(LocalPlayer, MasterClient); }
        }

        public static bool InRoom
        {
            get { return CurrentRoom != null; }
        }

        /// <summary>The room's players by actor number; empty outside a room.</summary>
        public static Player[] PlayerList
        {
            get
            {
                return CurrentRoom == null
                    ? new Player[0]
                    : CurrentRoom.Players.Values.OrderBy(player => player.ActorNumber).ToArray();
            }
        }

        /// <summary>The local player's name (null without a local player).</summary>
        public static string NickName
        {
            get { return LocalPlayer == null ? null : LocalPlayer.NickName; }
            set
            {
                if (LocalPlayer != null)
                {
                    LocalPlayer.NickName = value;
                }
            }
        }

        public static ServerSettings PhotonServerSettings { get; } = new ServerSettings();
    }

    /// <summary>A networked object's view: its id (registered for Find) and its owner.</summary>
    public class PhotonView : UnityEngine.MonoBehaviour
    {
        private static readonly Dictionary<int, PhotonView> Views = new Dictionary<int, PhotonView>();

        private int _viewId;

        /// <summary>Setting a non-zero id registers the view under it; 0 unregisters it.</summary>
        public int ViewID
        {
            get { return _viewId; }
            set
            {
                lock (Views)
                {
                    PhotonView registered;
                    if (_viewId != 0 && Views.TryGetValue(_viewId, out registered) && ReferenceEquals(registered, this))
                    {
                        Views.Remove(_viewId);
                    }
                    _viewId = value;
                    if (value != 0)
                    {
                        Views[value] = this;
                    }
                }
            }
        }

        public Player Owner { get; set; }

        public int OwnerActorNr
        {
            get { return Owner == null ? 0 : Owner.ActorNumber; }
        }

        /// <summary>True when the owner is PhotonNetwork.LocalPlayer.</summary>
        public bool IsMine
        {
            get { return Owner != null && ReferenceEquals(Owner, PhotonNetwork.LocalPlayer); }
        }

        /// <summary>The view with that id; null when there is none or its object was destroyed.</summary>
        public static PhotonView Find(int viewId)
        {
            lock (Views)
            {
                PhotonView view;
                if (!Views.TryGetValue(viewId, out view))
                {
                    return null;
                }
                // A destroyed Unity object compares equal to null.
                if (view == null)
                {
                    Views.Remove(viewId);
                    return null;
                }
                return view;
            }
        }
    }
}
