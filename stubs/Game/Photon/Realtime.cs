// Stand-in for Photon PUN (Photon.Realtime and ExitGames.Client.Photon), written for this
// project: players, the room and the Hashtable, set by whoever drives the game. No networking.

using System.Collections.Generic;
using Photon.Pun;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's hashtable: its indexer answers null for a missing key.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
            set
            {
                base[key] = value;
            }
        }
    }
}

namespace Photon.Realtime
{
    using ExitGames.Client.Photon;

    /// <summary>A player in the room.</summary>
    public class Player
    {
        public Player(int actorNumber, string nickName, string userId)
        {
            ActorNumber = actorNumber;
            NickName = nickName;
            UserId = userId;
        }

        public int ActorNumber { get; }

        public string NickName { get; set; }

        public string UserId { get; }

        public Hashtable CustomProperties { get; } = new Hashtable();

        /// <summary>True when this player is PhotonNetwork.LocalPlayer.</summary>
        public bool IsLocal
        {
            get { return PhotonNetwork.LocalPlayer == this; }
        }

        /// <summary>True when this player is PhotonNetwork.MasterClient.</summary>
        public bool IsMasterClient
        {
            get { return PhotonNetwork.MasterClient == this; }
        }
    }

    /// <summary>The room: its name, properties and players by actor number.</summary>
    public class Room
    {
        public Room(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public Hashtable CustomProperties { get; } = new Hashtable();

        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();

        public Player GetPlayer(int actorNumber)
        {
            Player player;
            return Players.TryGetValue(actorNumber, out player) ? player : null;
        }

        /// <summary>Adds the player, or replaces the one with the same actor number.</summary>
        public void AddPlayer(Player player)
        {
            Players[player.ActorNumber] = player;
        }
    }
}
