// Stands in for Photon Realtime (Photon.Realtime): players, rooms, room options, the client states and settings
// that the game reads. The room itself lives in the in-process room service (RoomService.cs).
using System.Collections.Generic;
using Photon.Pun;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Realtime
{
    public enum ClientState
    {
        PeerCreated,
        ConnectingToMasterServer,
        ConnectedToMasterServer,
        JoiningLobby,
        JoinedLobby,
        Joining,
        Joined,
        Leaving,
        ConnectingToGameServer,
        Disconnecting,
        Disconnected,
    }

    public enum DisconnectCause
    {
        None,
        DisconnectByClientLogic,
        InvalidAuthentication,
        CustomAuthenticationFailed,
        InvalidRegion,
        MaxCcuReached,
    }

    public class AuthenticationValues
    {
        public string UserId { get; set; }

        public AuthenticationValues() { }
        public AuthenticationValues(string userId) { UserId = userId; }

        public override string ToString() => "AuthenticationValues UserId: " + UserId;
    }

    public class AppSettings
    {
        public string AppIdRealtime;
        public string FixedRegion;
    }

    public class LoadBalancingPeer
    {
        public int DisconnectTimeout { get; set; } = 10000;
    }

    public class LoadBalancingClient
    {
        public LoadBalancingPeer LoadBalancingPeer { get; } = new LoadBalancingPeer();
        public string UserId => PhotonNetwork.AuthValues?.UserId;
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
    }

    public class RoomOptions
    {
        public int MaxPlayers;
        public bool IsVisible = true;
        public bool IsOpen = true;
        public bool PublishUserId;
        public int PlayerTtl;
        public int EmptyRoomTtl;
    }

    /// <summary>A player in the current room, or the local player outside rooms (actor number -1).</summary>
    public class Player
    {
        internal Room RoomReference;
        internal bool inactive;

        public int ActorNumber { get; internal set; }
        public string NickName { get; internal set; } = "";
        public string UserId { get; internal set; }
        public bool IsLocal { get; }
        public bool IsInactive => inactive;
        public bool IsMasterClient => RoomReference != null && RoomReference.MasterClientId == ActorNumber;
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();

        internal Player(int actorNumber, bool isLocal)
        {
            ActorNumber = actorNumber;
            IsLocal = isLocal;
        }

        /// <summary>In a room the change goes to the room service and comes back merged, with
        /// OnPlayerPropertiesUpdate, on a later frame. Outside rooms the local player keeps it at once.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null) return false;
            if (RoomReference == null)
            {
                if (!IsLocal) return false;
                RoomService.Merge(CustomProperties, propertiesToSet);
                return true;
            }
            return PhotonNetwork.SendPlayerProperties(this, propertiesToSet);
        }

        public override string ToString() => $"#{ActorNumber:00} '{NickName}'";
    }

    /// <summary>The client's view of the room it is in. The setters of IsOpen, IsVisible and the TTLs
    /// reach the room service at once; custom properties come back through the message queue.</summary>
    public class Room
    {
        internal readonly RoomService.ServerRoom Server;
        internal int MasterClientId;

        public string Name => Server.Name;
        public int MaxPlayers => Server.MaxPlayers;
        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public int PlayerCount => Players.Count;
        public Hashtable CustomProperties { get; } = new Hashtable();

        public bool IsOpen { get => Server.IsOpen; set => Server.IsOpen = value; }
        public bool IsVisible { get => Server.IsVisible; set => Server.IsVisible = value; }
        public int PlayerTtl { get => Server.PlayerTtl; set => Server.PlayerTtl = value; }
        public int EmptyRoomTtl { get => Server.EmptyRoomTtl; set => Server.EmptyRoomTtl = value; }

        internal Room(RoomService.ServerRoom server)
        {
            Server = server;
            MasterClientId = server.MasterActor;
            RoomService.Merge(CustomProperties, server.Properties);
        }

        internal Player GetPlayer(int actorNumber) => Players.TryGetValue(actorNumber, out Player p) ? p : null;

        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null) return false;
            return PhotonNetwork.SendRoomProperties(this, propertiesToSet);
        }

        public override string ToString() => $"Room: '{Name}' {PlayerCount}/{MaxPlayers} open: {IsOpen}";
    }
}
