// Stands in for Photon PUN 2's PhotonNetwork (Photon.Pun): one local client talking to the in-process room service
// (RoomService.cs). Requests change the room service at once; their answers (callbacks, property updates, RPCs via
// the server) wait in a message queue that a hidden DontDestroyOnLoad object dispatches on the next frames, while
// IsMessageQueueRunning is true, to every registered callback target.
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Realtime;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

namespace Photon.Pun
{
    public class ServerSettings
    {
        public AppSettings AppSettings = new AppSettings();
    }

    public static class PhotonNetwork
    {
        // ---------------- settings ----------------
        public static string GameVersion { get; set; }
        public static ServerSettings PhotonServerSettings { get; private set; } = new ServerSettings();
        public static LoadBalancingClient NetworkingClient { get; private set; } = new LoadBalancingClient();
        public static AuthenticationValues AuthValues { get; set; }
        public static bool AutomaticallySyncScene { get; set; }
        public static int SendRate { get; set; } = 30;
        public static int SerializationRate { get; set; } = 10;
        public static float KeepAliveInBackground { get; set; } = 60f;
        public static bool IsMessageQueueRunning { get; set; } = true;

        static IPunPrefabPool prefabPool;
        /// <summary>Where Instantiate gets its objects; null puts back the pool that loads from Resources.</summary>
        public static IPunPrefabPool PrefabPool
        {
            get => prefabPool ?? (prefabPool = new DefaultPool());
            set => prefabPool = value ?? new DefaultPool();
        }

        // ---------------- client state ----------------
        static ClientState state = ClientState.PeerCreated;
        static string lastRoomName;
        static double timeBase = -1;

        public static ClientState NetworkClientState => state;
        public static bool IsConnected => state != ClientState.PeerCreated && state != ClientState.Disconnected;
        public static bool IsConnectedAndReady =>
            state == ClientState.ConnectedToMasterServer || state == ClientState.JoiningLobby ||
            state == ClientState.JoinedLobby || state == ClientState.Joined;
        public static bool InLobby => state == ClientState.JoinedLobby;
        public static bool InRoom => state == ClientState.Joined;
        public static Room CurrentRoom { get; private set; }
        public static Player LocalPlayer { get; private set; } = new Player(-1, true);
        public static string NickName { get => LocalPlayer.NickName; set => LocalPlayer.NickName = value ?? ""; }
        public static bool IsMasterClient => CurrentRoom != null && CurrentRoom.MasterClientId == LocalPlayer.ActorNumber;
        public static Player MasterClient => CurrentRoom?.GetPlayer(CurrentRoom.MasterClientId);
        public static Player[] PlayerList =>
            CurrentRoom == null ? new Player[0] : CurrentRoom.Players.Values.OrderBy(p => p.ActorNumber).ToArray();
        public static string CloudRegion => IsConnected ? PhotonServerSettings.AppSettings.FixedRegion : null;

        /// <summary>The room service's clock: seconds since the first connection, on the stand-in's clock.</summary>
        public static double Time => timeBase < 0 ? 0 : Math.Round(Now - timeBase, 3);
        static double Now => UnityEngine.Time.realtimeSinceStartupAsDouble;

        /// <summary>An answer takes one frame to come back from the in-process service.</summary>
        public static int GetPing() => IsConnected ? Mathf.RoundToInt(UnityEngine.Time.unscaledDeltaTime * 1000f) : 0;

        // ---------------- connection ----------------
        public static bool ConnectUsingSettings()
        {
            if (IsConnected)
            {
                Debug.LogWarning($"ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: {state}");
                return false;
            }
            BeginConnection(ClientState.ConnectingToMasterServer);
            Enqueue(() =>
            {
                if (state != ClientState.ConnectingToMasterServer) return;
                state = ClientState.ConnectedToMasterServer;
                Each(t => t.OnConnectedToMaster());
            });
            return true;
        }

        /// <summary>Goes straight back into the last room after a disconnect; false when there is none or the client
        /// is not disconnected.</summary>
        public static bool ReconnectAndRejoin()
        {
            if (state != ClientState.Disconnected || string.IsNullOrEmpty(lastRoomName)) return false;
            string roomName = lastRoomName;
            BeginConnection(ClientState.ConnectingToGameServer);
            Enqueue(() =>
            {
                if (state != ClientState.ConnectingToGameServer) return;
                FinishJoin(RoomService.Rejoin(roomName, LocalPlayer), true);
            });
            return true;
        }

        static void BeginConnection(ClientState connecting)
        {
            if (AuthValues == null) AuthValues = new AuthenticationValues();
            if (string.IsNullOrEmpty(AuthValues.UserId)) AuthValues.UserId = Guid.NewGuid().ToString();
            LocalPlayer.UserId = AuthValues.UserId;
            if (timeBase < 0) timeBase = Now;
            state = connecting;
        }

        public static void Disconnect()
        {
            if (!IsConnected || state == ClientState.Disconnecting) return;
            if (state == ClientState.Joined) RoomService.Leave(CurrentRoom.Server, LocalPlayer.ActorNumber, true);
            state = ClientState.Disconnecting;
            Enqueue(() =>
            {
                if (state != ClientState.Disconnecting) return;
                ForgetRoom();
                state = ClientState.Disconnected;
                Each(t => t.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
            });
        }

        // ---------------- lobby and rooms ----------------
        public static bool JoinLobby()
        {
            if (state != ClientState.ConnectedToMasterServer && state != ClientState.JoinedLobby)
            {
                Debug.LogError($"JoinLobby() failed. The client can join a lobby only on the master server. Current state: {state}");
                return false;
            }
            state = ClientState.JoiningLobby;
            Enqueue(() =>
            {
                if (state != ClientState.JoiningLobby) return;
                state = ClientState.JoinedLobby;
                Each(t => t.OnJoinedLobby());
            });
            return true;
        }

        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
        {
            if (!CanMatchmake("JoinOrCreateRoom", roomName)) return false;
            state = ClientState.Joining;
            Enqueue(() =>
            {
                if (state != ClientState.Joining) return;
                // typedLobby and expectedUsers are dropped here, while PUN sends them to the
                // server, which lists the room in that lobby and holds slots for the expected
                // users.
                FinishJoin(RoomService.JoinOrCreate(roomName, roomOptions, LocalPlayer), false);
            });
            return true;
        }

        public static bool RejoinRoom(string roomName)
        {
            if (!CanMatchmake("RejoinRoom", roomName)) return false;
            state = ClientState.Joining;
            Enqueue(() =>
            {
                if (state != ClientState.Joining) return;
                FinishJoin(RoomService.Rejoin(roomName, LocalPlayer), false);
            });
            return true;
        }

        static bool CanMatchmake(string operation, string roomName)
        {
            if (state != ClientState.ConnectedToMasterServer && state != ClientState.JoinedLobby)
            {
                Debug.LogError($"{operation} failed. The client must be on the master server. Current state: {state}");
                return false;
            }
            if (string.IsNullOrEmpty(roomName))
            {
                Debug.LogError($"{operation} failed. A room name is required.");
                return false;
            }
            return true;
        }

        static void FinishJoin(RoomService.JoinResult result, bool reconnecting)
        {
            if (result.Room == null)
            {
                state = ClientState.ConnectedToMasterServer;
                Each(t => t.OnJoinRoomFailed(result.Code, result.Message));
                if (reconnecting) Each(t => t.OnConnectedToMaster());
                return;
            }

            var room = new Room(result.Room);
            foreach (RoomService.Slot slot in result.Room.Slots.Values)
            {
                Player player = slot == result.Slot ? LocalPlayer : new Player(slot.ActorNumber, false);
                player.ActorNumber = slot.ActorNumber;
                player.UserId = slot.UserId;
                player.NickName = slot.NickName ?? "";
                player.inactive = slot.Inactive;
                player.CustomProperties = slot.Properties.Clone();
                player.RoomReference = room;
                room.Players[slot.ActorNumber] = player;
            }
            CurrentRoom = room;
            lastRoomName = room.Name;
            state = ClientState.Joined;
            Each(t => t.OnJoinedRoom());
        }

        /// <summary>The player stays in the room as inactive when becomeInactive and the room's PlayerTtl allow it.
        /// OnLeftRoom comes on the next frame, then OnConnectedToMaster once back on the master server.</summary>
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (state != ClientState.Joined)
            {
                Debug.LogWarning($"PhotonNetwork.LeaveRoom() has no effect: the client is not in a room. State: {state}");
                return false;
            }
            RoomService.Leave(CurrentRoom.Server, LocalPlayer.ActorNumber, becomeInactive);
            lastRoomName = null;
            state = ClientState.Leaving;
            Enqueue(() =>
            {
                if (state != ClientState.Leaving) return;
                ForgetRoom();
                state = ClientState.ConnectingToMasterServer;
                Each(t => t.OnLeftRoom());
                Enqueue(() =>
                {
                    if (state != ClientState.ConnectingToMasterServer) return;
                    state = ClientState.ConnectedToMasterServer;
                    Each(t => t.OnConnectedToMaster());
                });
            });
            return true;
        }

        static void ForgetRoom()
        {
            CurrentRoom = null;
            LocalPlayer.RoomReference = null;
            LocalPlayer.ActorNumber = -1;
        }

        public static bool SetMasterClient(Player masterClientPlayer)
        {
            Room room = CurrentRoom;
            if (!InRoom || masterClientPlayer == null || masterClientPlayer.RoomReference != room || masterClientPlayer.IsInactive)
                return false;
            if (room.Server.MasterActor == masterClientPlayer.ActorNumber) return true;
            room.Server.MasterActor = masterClientPlayer.ActorNumber;
            Enqueue(() =>
            {
                if (CurrentRoom != room) return;
                room.MasterClientId = masterClientPlayer.ActorNumber;
                Each(t => t.OnMasterClientSwitched(masterClientPlayer));
            });
            return true;
        }

        internal static bool SendRoomProperties(Room room, Hashtable propertiesToSet)
        {
            if (!InRoom || room != CurrentRoom) return false;
            Hashtable changes = propertiesToSet.Clone();
            RoomService.Merge(room.Server.Properties, changes);
            Enqueue(() =>
            {
                if (CurrentRoom != room) return;
                RoomService.Merge(room.CustomProperties, changes);
                Each(t => t.OnRoomPropertiesUpdate(changes));
            });
            return true;
        }

        internal static bool SendPlayerProperties(Player player, Hashtable propertiesToSet)
        {
            Room room = player.RoomReference;
            if (!InRoom || room != CurrentRoom || !room.Server.Slots.TryGetValue(player.ActorNumber, out RoomService.Slot slot))
                return false;
            Hashtable changes = propertiesToSet.Clone();
            RoomService.Merge(slot.Properties, changes);
            Enqueue(() =>
            {
                if (CurrentRoom != room) return;
                RoomService.Merge(player.CustomProperties, changes);
                Each(t => t.OnPlayerPropertiesUpdate(player, changes));
            });
            return true;
        }

        // ---------------- network objects ----------------
        static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        static readonly Dictionary<int, int> lastSubId = new Dictionary<int, int>();
        internal static bool instantiating;

        /// <summary>Gets the object from PrefabPool and gives each of its PhotonViews (one is added if it has none) the
        /// next ViewID of the local actor (actor * 1000 + 1, + 2, ...), the local player as owner and the data.</summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!InRoom)
            {
                Debug.LogError($"Failed to Instantiate prefab: {prefabName}. Client should be in a room. Current state: {state}");
                return null;
            }
            GameObject go;
            int actor = LocalPlayer.ActorNumber;
            instantiating = true;
            try
            {
                go = PrefabPool.Instantiate(prefabName, position, rotation);
                if (go == null) return null;
                PhotonView[] found = go.GetComponentsInChildren<PhotonView>(true);
                if (found.Length == 0) found = new[] { go.AddComponent<PhotonView>() };
                // The group argument is not passed on, while PUN sets it as each view's interest
                // group.
                foreach (PhotonView view in found) view.SetUpInstantiated(AllocateViewId(actor), actor, data);
            }
            finally
            {
                instantiating = false;
            }
            if (!go.activeSelf) go.SetActive(true);
            return go;
        }

        public static void Destroy(GameObject targetGo)
        {
            if (targetGo == null) return;
            PhotonView view = targetGo.GetComponent<PhotonView>();
            if (view == null)
            {
                Debug.LogError($"Failed to 'network-remove' GameObject because it has no PhotonView: {targetGo.name}");
                return;
            }
            foreach (PhotonView v in targetGo.GetComponentsInChildren<PhotonView>(true)) UnregisterView(v);
            // No check is made that the local player owns the view or is the master client, which
            // PUN requires before it network-removes an object.
            if (view.networkInstantiated) PrefabPool.Destroy(targetGo);
            else Object.Destroy(targetGo);
        }

        static int AllocateViewId(int actor)
        {
            lastSubId.TryGetValue(actor, out int sub);
            for (int i = 0; i < 999; i++)
            {
                sub = sub % 999 + 1;
                int id = actor * 1000 + sub;
                if (!views.ContainsKey(id))
                {
                    lastSubId[actor] = sub;
                    return id;
                }
            }
            throw new InvalidOperationException($"AllocateViewID() failed. The actor {actor} has no free ViewID left.");
        }

        /// <summary>A scene object's ViewID, as the editor would give it: the lowest free one from 1.</summary>
        internal static int SceneViewId()
        {
            int id = 1;
            while (views.ContainsKey(id)) id++;
            return id;
        }

        internal static bool IsFreeViewId(int id, PhotonView view) => !views.TryGetValue(id, out PhotonView v) || v == view || v == null;

        internal static void RegisterView(PhotonView view) => views[view.ViewID] = view;

        internal static void UnregisterView(PhotonView view)
        {
            if (views.TryGetValue(view.ViewID, out PhotonView v) && ReferenceEquals(v, view)) views.Remove(view.ViewID);
        }

        internal static PhotonView GetView(int viewId) => views.TryGetValue(viewId, out PhotonView v) && v != null ? v : null;

        internal static Player FindPlayer(int actorNumber) =>
            CurrentRoom?.GetPlayer(actorNumber) ?? (actorNumber == LocalPlayer.ActorNumber ? LocalPlayer : null);

        // ---------------- RPCs ----------------
        /// <summary>Only this client is in the room: All, AllBuffered and MasterClient (as master) run here at once,
        /// AllViaServer comes back through the queue, Others and OthersBuffered reach nobody. Outside rooms the calls
        /// that include this client run here.</summary>
        internal static void RpcToTarget(PhotonView view, string methodName, RpcTarget target, object[] args)
        {
            switch (target)
            {
                case RpcTarget.All:
                // AllBuffered is not stored, so a player who joins later never gets it, while in
                // PUN the server buffers such RPCs and replays them to later joiners.
                case RpcTarget.AllBuffered:
                    view.ExecuteRpc(methodName, args, LocalPlayer);
                    break;
                case RpcTarget.MasterClient:
                    if (IsMasterClient) view.ExecuteRpc(methodName, args, LocalPlayer);
                    break;
                case RpcTarget.AllViaServer:
                case RpcTarget.AllBufferedViaServer:
                    if (!InRoom)
                    {
                        view.ExecuteRpc(methodName, args, LocalPlayer);
                        break;
                    }
                    Room room = CurrentRoom;
                    Enqueue(() =>
                    {
                        if (CurrentRoom == room && view != null) view.ExecuteRpc(methodName, args, LocalPlayer);
                    });
                    break;
            }
        }

        internal static void RpcToPlayer(PhotonView view, string methodName, Player targetPlayer, object[] args)
        {
            if (targetPlayer == null)
            {
                Debug.LogError($"RPC \"{methodName}\" not sent: the target player is null.");
                return;
            }
            // An RPC to any other player is dropped, while PUN sends it to that player's client.
            if (targetPlayer.IsLocal) view.ExecuteRpc(methodName, args, LocalPlayer);
        }

        // ---------------- callback targets ----------------
        static readonly List<object> callbackTargets = new List<object>();

        public static void AddCallbackTarget(object target)
        {
            if (target != null && !callbackTargets.Contains(target)) callbackTargets.Add(target);
        }

        public static void RemoveCallbackTarget(object target) => callbackTargets.Remove(target);

        static void Each(Action<MonoBehaviourPunCallbacks> callback)
        {
            foreach (object target in callbackTargets.ToArray())
            {
                // Only MonoBehaviourPunCallbacks targets are called, while PUN also calls any
                // other registered object through the callback interfaces it implements, such as
                // IConnectionCallbacks or IInRoomCallbacks.
                if (!callbackTargets.Contains(target) || !(target is MonoBehaviourPunCallbacks mb) || mb == null) continue;
                try { callback(mb); }
                catch (Exception e) { Debug.LogException(e, mb); }
            }
        }

        // ---------------- message queue ----------------
        struct Pending
        {
            public int Frame;
            public Action Run;
        }

        static readonly Queue<Pending> queue = new Queue<Pending>();
        static PhotonHandler handler;

        static void Enqueue(Action run)
        {
            queue.Enqueue(new Pending { Frame = UnityEngine.Time.frameCount, Run = run });
            if (handler == null)
            {
                var go = new GameObject("PhotonMono");
                Object.DontDestroyOnLoad(go);
                handler = go.AddComponent<PhotonHandler>();
            }
        }

        /// <summary>Runs, in order, what was queued on earlier frames, while the queue runs.</summary>
        internal static void Dispatch()
        {
            int frame = UnityEngine.Time.frameCount;
            while (IsMessageQueueRunning && queue.Count > 0 && queue.Peek().Frame < frame)
            {
                Pending next = queue.Dequeue();
                try { next.Run(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>The handler goes only when the host resets the engine (tests): the client and the room service
        /// start over like a new process.</summary>
        internal static void HandlerDestroyed(PhotonHandler destroyed)
        {
            if (!ReferenceEquals(handler, destroyed)) return;
            handler = null;
            queue.Clear();
            callbackTargets.Clear();
            views.Clear();
            lastSubId.Clear();
            RoomService.Reset();
            state = ClientState.PeerCreated;
            CurrentRoom = null;
            LocalPlayer = new Player(-1, true);
            lastRoomName = null;
            timeBase = -1;
            AuthValues = null;
            GameVersion = null;
            PhotonServerSettings = new ServerSettings();
            NetworkingClient = new LoadBalancingClient();
            AutomaticallySyncScene = false;
            SendRate = 30;
            SerializationRate = 10;
            KeepAliveInBackground = 60f;
            IsMessageQueueRunning = true;
            prefabPool = null;
        }
    }

    /// <summary>Hidden object that pumps the message queue each frame (Update runs whatever Time.timeScale is).</summary>
    internal sealed class PhotonHandler : MonoBehaviour
    {
        void Update() => PhotonNetwork.Dispatch();
        void OnDestroy() => PhotonNetwork.HandlerDestroyed(this);
    }
}
