// Stands in for Photon PUN 2's PhotonView, RpcTarget, [PunRPC], PhotonMessageInfo, IPunObservable and PhotonStream
// (Photon.Pun). An RPC that reaches this client calls the [PunRPC] method of that name, public or private, on the
// components of the view's GameObject.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget
    {
        All,
        Others,
        MasterClient,
        AllBuffered,
        OthersBuffered,
        AllViaServer,
        AllBufferedViaServer,
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    public struct PhotonMessageInfo
    {
        public readonly Player Sender;
        public readonly PhotonView photonView;
        public readonly double SentServerTime;

        internal PhotonMessageInfo(Player sender, double sentServerTime, PhotonView view)
        {
            Sender = sender;
            SentServerTime = sentServerTime;
            photonView = view;
        }
    }

    /// <summary>Only one client is in a room, so nothing is ever serialized to others: the stream is a type only.</summary>
    public class PhotonStream
    {
        internal PhotonStream() { }
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public class PhotonView : MonoBehaviour
    {
        int viewId;
        int ownerActorNr;
        int creatorActorNr;
        internal bool networkInstantiated;

        /// <summary>Scene views get the lowest free ID from 1 when they wake (the editor's job in Unity); network
        /// objects get theirs from PhotonNetwork.Instantiate.</summary>
        public int ViewID
        {
            get => viewId;
            set
            {
                PhotonNetwork.UnregisterView(this);
                viewId = value;
                if (value > 0) PhotonNetwork.RegisterView(this);
            }
        }

        public object[] InstantiationData { get; private set; }
        public int CreatorActorNr => creatorActorNr;
        public int OwnerActorNr => ownerActorNr;

        /// <summary>The creator for a network object; null for a scene object (the room's).</summary>
        public Player Owner => ownerActorNr == 0 ? null : PhotonNetwork.FindPlayer(ownerActorNr);

        /// <summary>The owner while it is active in the room, else the master client.</summary>
        internal int ControllerActorNr
        {
            get
            {
                Room room = PhotonNetwork.CurrentRoom;
                if (room == null) return PhotonNetwork.LocalPlayer.ActorNumber;
                Player owner = room.GetPlayer(ownerActorNr);
                return owner != null && !owner.IsInactive ? ownerActorNr : room.MasterClientId;
            }
        }

        /// <summary>Outside rooms every view is this client's.</summary>
        public bool IsMine => !PhotonNetwork.InRoom || ControllerActorNr == PhotonNetwork.LocalPlayer.ActorNumber;

        /// <summary>
        /// Only this client's copy changes, and nothing checks who may take the view. In PUN, the
        /// transfer is sent to the room and follows the view's OwnershipTransfer option.
        /// </summary>
        public void TransferOwnership(Player newOwner) => ownerActorNr = newOwner != null ? newOwner.ActorNumber : 0;

        public static PhotonView Find(int viewID) => PhotonNetwork.GetView(viewID);

        public void RPC(string methodName, RpcTarget target, params object[] parameters) =>
            PhotonNetwork.RpcToTarget(this, methodName, target, parameters);

        public void RPC(string methodName, Player targetPlayer, params object[] parameters) =>
            PhotonNetwork.RpcToPlayer(this, methodName, targetPlayer, parameters);

        void Awake()
        {
            if (networkInstantiated || PhotonNetwork.instantiating) return;
            ownerActorNr = 0;
            creatorActorNr = 0;
            ViewID = viewId != 0 && PhotonNetwork.IsFreeViewId(viewId, this) ? viewId : PhotonNetwork.SceneViewId();
        }

        void OnDestroy() => PhotonNetwork.UnregisterView(this);

        internal void SetUpInstantiated(int id, int actor, object[] data)
        {
            networkInstantiated = true;
            ownerActorNr = actor;
            creatorActorNr = actor;
            InstantiationData = data;
            ViewID = id;
        }

        // ---------------- RPC execution ----------------
        static readonly Dictionary<(Type, string), MethodInfo[]> rpcMethods = new Dictionary<(Type, string), MethodInfo[]>();

        internal void ExecuteRpc(string methodName, object[] args, Player sender)
        {
            if (this == null) return;
            args = args ?? Array.Empty<object>();
            // SentServerTime is the clock when the call runs on this client. In PUN, it is the
            // time the sender sent the RPC.
            var info = new PhotonMessageInfo(sender, PhotonNetwork.Time, this);
            bool found = false;
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                if (behaviour == null) continue;
                foreach (MethodInfo method in RpcMethods(behaviour.GetType(), methodName))
                {
                    if (!TryBind(method.GetParameters(), args, info, out object[] call)) continue;
                    found = true;
                    // The return value is dropped, so a [PunRPC] method that returns an
                    // IEnumerator does not go on running. PUN starts such a method as a coroutine.
                    try { method.Invoke(behaviour, call); }
                    catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw(); }
                    break;
                }
            }
            // Only the case with no matching method is logged here. PUN also logs an error when
            // more than one component runs the same RPC.
            if (!found)
            {
                string types = string.Join(", ", args.Select(a => a == null ? "null" : a.GetType().Name));
                Debug.LogError($"PhotonView with ID {viewId} has no [PunRPC] method \"{methodName}\" that takes {args.Length} argument(s): {types}");
            }
        }

        static MethodInfo[] RpcMethods(Type type, string name)
        {
            if (rpcMethods.TryGetValue((type, name), out MethodInfo[] cached)) return cached;
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || !m.IsDefined(typeof(PunRPC), true)) continue;
                    if (list.Any(known => known.GetBaseDefinition() == m.GetBaseDefinition())) continue;
                    list.Add(m);
                }
            }
            cached = list.ToArray();
            rpcMethods[(type, name)] = cached;
            return cached;
        }

        /// <summary>The arguments as the method's parameters, converted where needed, with the message info added when
        /// the method's last parameter takes it.</summary>
        static bool TryBind(ParameterInfo[] parameters, object[] args, PhotonMessageInfo info, out object[] call)
        {
            call = null;
            bool takesInfo = parameters.Length == args.Length + 1 && parameters[parameters.Length - 1].ParameterType == typeof(PhotonMessageInfo);
            if (parameters.Length != args.Length && !takesInfo) return false;
            var bound = new object[parameters.Length];
            for (int i = 0; i < args.Length; i++)
                if (!TryConvert(args[i], parameters[i].ParameterType, out bound[i])) return false;
            if (takesInfo) bound[parameters.Length - 1] = info;
            call = bound;
            return true;
        }

        static bool TryConvert(object value, Type type, out object result)
        {
            result = value;
            if (value == null) return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            if (type.IsInstanceOfType(value)) return true;
            try
            {
                if (type.IsEnum) { result = Enum.ToObject(type, value); return true; }
                if (type.IsArray && value is Array source)
                {
                    Type element = type.GetElementType();
                    Array converted = Array.CreateInstance(element, source.Length);
                    for (int i = 0; i < source.Length; i++)
                    {
                        if (!TryConvert(source.GetValue(i), element, out object item)) return false;
                        converted.SetValue(item, i);
                    }
                    result = converted;
                    return true;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(Nullable.GetUnderlyingType(type) ?? type))
                {
                    result = Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException || e is ArgumentException)
            {
            }
            result = null;
            return false;
        }
    }
}
