// Stands in for Photon's cloud: the in-process room service. It keeps the rooms by name with their actors, custom
// properties, master client and TTLs, and answers joins and rejoins with Photon's error codes.
using System.Collections.Generic;
using System.Linq;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Realtime
{
    internal static class RoomService
    {
        internal const short JoinFailedFoundActiveJoiner = 32746;
        internal const short JoinFailedWithRejoinerNotFound = 32748;
        internal const short JoinFailedFoundInactiveJoiner = 32749;
        internal const short GameDoesNotExist = 32758;
        internal const short GameClosed = 32764;
        internal const short GameFull = 32765;

        internal sealed class Slot
        {
            public int ActorNumber;
            public string UserId;
            public string NickName;
            public Hashtable Properties;
            public bool Inactive;
            public double InactiveSince;
        }

        internal sealed class ServerRoom
        {
            public string Name;
            public int MaxPlayers;
            public bool IsOpen;
            public bool IsVisible;
            public int PlayerTtl;
            public int EmptyRoomTtl;
            public readonly Hashtable Properties = new Hashtable();
            public readonly SortedDictionary<int, Slot> Slots = new SortedDictionary<int, Slot>();
            public int NextActor = 1;
            public int MasterActor;
            public double EmptySince = -1;

            public bool HasActive => Slots.Values.Any(s => !s.Inactive);
        }

        internal struct JoinResult
        {
            public ServerRoom Room;
            public Slot Slot;
            public short Code;
            public string Message;
        }

        static readonly Dictionary<string, ServerRoom> rooms = new Dictionary<string, ServerRoom>();

        /// <summary>Milliseconds on the stand-in's clock.</summary>
        static double Now => UnityEngine.Time.realtimeSinceStartupAsDouble * 1000.0;

        internal static void Reset() => rooms.Clear();

        /// <summary>Puts each change into the table; a null value removes its key.</summary>
        internal static void Merge(Hashtable target, Hashtable changes)
        {
            foreach (KeyValuePair<object, object> change in (Dictionary<object, object>)changes)
            {
                if (change.Value == null) target.Remove(change.Key);
                else target[change.Key] = change.Value;
            }
        }

        internal static JoinResult JoinOrCreate(string name, RoomOptions options, Player joiner)
        {
            ServerRoom room = Find(name);
            if (room == null)
            {
                options = options ?? new RoomOptions();
                room = new ServerRoom
                {
                    Name = name, MaxPlayers = options.MaxPlayers, IsOpen = options.IsOpen, IsVisible = options.IsVisible,
                    PlayerTtl = options.PlayerTtl, EmptyRoomTtl = options.EmptyRoomTtl,
                };
                rooms[name] = room;
            }
            else
            {
                Slot same = room.Slots.Values.FirstOrDefault(s => s.UserId == joiner.UserId);
                if (same != null && !same.Inactive)
                    return Fail(JoinFailedFoundActiveJoiner, $"Join failed: UserId '{joiner.UserId}' is already active in room '{name}'.");
                if (same != null)
                    return Fail(JoinFailedFoundInactiveJoiner, $"Join failed: UserId '{joiner.UserId}' is inactive in room '{name}'; rejoin instead.");
                if (!room.IsOpen) return Fail(GameClosed, "Game closed");
                if (room.MaxPlayers > 0 && room.Slots.Values.Count(s => !s.Inactive) >= room.MaxPlayers) return Fail(GameFull, "Game full");
            }

            var slot = new Slot
            {
                ActorNumber = room.NextActor++, UserId = joiner.UserId, NickName = joiner.NickName,
                Properties = joiner.CustomProperties.Clone(),
            };
            room.Slots.Add(slot.ActorNumber, slot);
            Activate(room, slot);
            return new JoinResult { Room = room, Slot = slot };
        }

        internal static JoinResult Rejoin(string name, Player joiner)
        {
            ServerRoom room = Find(name);
            if (room == null) return Fail(GameDoesNotExist, "Game does not exist");
            Slot slot = room.Slots.Values.FirstOrDefault(s => s.UserId == joiner.UserId);
            if (slot == null)
                return Fail(JoinFailedWithRejoinerNotFound, $"Rejoin failed: UserId '{joiner.UserId}' not found in room '{name}'.");
            if (!slot.Inactive)
                return Fail(JoinFailedFoundActiveJoiner, $"Rejoin failed: UserId '{joiner.UserId}' is already active in room '{name}'.");
            slot.NickName = joiner.NickName;
            Activate(room, slot);
            return new JoinResult { Room = room, Slot = slot };
        }

        /// <summary>The actor stays as inactive (for a rejoin within PlayerTtl) or goes; the master passes to the
        /// lowest active actor.</summary>
        internal static void Leave(ServerRoom room, int actorNumber, bool becomeInactive)
        {
            if (!room.Slots.TryGetValue(actorNumber, out Slot slot)) return;
            if (becomeInactive && room.PlayerTtl != 0)
            {
                slot.Inactive = true;
                slot.InactiveSince = Now;
            }
            else
            {
                room.Slots.Remove(actorNumber);
            }
            if (room.MasterActor == actorNumber)
                room.MasterActor = room.Slots.Values.Where(s => !s.Inactive).Select(s => s.ActorNumber).FirstOrDefault();
            if (!room.HasActive) room.EmptySince = Now;
        }

        static void Activate(ServerRoom room, Slot slot)
        {
            slot.Inactive = false;
            room.EmptySince = -1;
            if (room.MasterActor == 0) room.MasterActor = slot.ActorNumber;
        }

        static JoinResult Fail(short code, string message) => new JoinResult { Code = code, Message = message };

        /// <summary>Drops the inactive actors whose PlayerTtl ran out (-1 keeps them), and the rooms with no active actor
        /// and no inactive one left once EmptyRoomTtl ran out.</summary>
        static ServerRoom Find(string name)
        {
            // Expired actors and rooms are dropped only here, when a join or rejoin looks up a
            // room, so an actor past its PlayerTtl stays until then. Photon's server drops them as
            // soon as their time runs out.
            double now = Now;
            foreach (ServerRoom room in rooms.Values.ToList())
            {
                foreach (Slot slot in room.Slots.Values.ToList())
                    if (slot.Inactive && room.PlayerTtl >= 0 && now - slot.InactiveSince >= room.PlayerTtl)
                        room.Slots.Remove(slot.ActorNumber);
                if (!room.HasActive && room.Slots.Count == 0 && room.EmptySince >= 0 && now - room.EmptySince >= room.EmptyRoomTtl)
                    rooms.Remove(room.Name);
            }
            return rooms.TryGetValue(name, out ServerRoom found) ? found : null;
        }
    }
}
