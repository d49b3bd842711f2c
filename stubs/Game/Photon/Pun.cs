// Stand-in for Photon PUN (Photon.Pun), written for this project: PhotonNetwork's state and
// PhotonView, set by whoever drives the game. No networking.

using System.Collections.Generic;
using System.Linq;

namespace Photon.Pun
{
    using Photon.Realtime;
    using Player = Photon.Realtime.Player;

    /// <summary>PUN's settings; only the list of RPC names.</summary>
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
            get { return LocalPlayer == MasterClient; }
        }

        /// <summary>The room's players, in the order they joined.</summary>
        public static Player[] PlayerList
        {
            get { return CurrentRoom.Players.Values.ToArray(); }
        }

        public static ServerSettings PhotonServerSettings { get; } = new ServerSettings();
    }

    /// <summary>A networked object's view: its id (registered for Find) and its owner.</summary>
    public class PhotonView : UnityEngine.MonoBehaviour
    {
        private static readonly Dictionary<int, PhotonView> Views = new Dictionary<int, PhotonView>();

        private int _viewId;

        /// <summary>Setting the id registers the view under it.</summary>
        public int ViewID
        {
            get { return _viewId; }
            set
            {
                _viewId = value;
                Views[value] = this;
            }
        }

        public Player Owner { get; set; }

        /// <summary>True when the owner is PhotonNetwork.LocalPlayer.</summary>
        public bool IsMine
        {
            get { return Owner == PhotonNetwork.LocalPlayer; }
        }

        /// <summary>The view with that id; null when there is none or its object was destroyed.</summary>
        public static PhotonView Find(int viewId)
        {
            PhotonView view;
            Views.TryGetValue(viewId, out view);
            // A destroyed Unity object compares equal to null.
            return view == null ? null : view;
        }
    }
}
