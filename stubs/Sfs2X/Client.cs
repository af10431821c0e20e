// Replacement for the SmartFoxServer 2X client API: a TCP connection to the server stand-in
// (stubs/Server), requests, and the events it raises. With ThreadSafeMode, events wait for ProcessEvents.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X
{
    public class SmartFox
    {
        public bool ThreadSafeMode;
        public List<Room> JoinedRooms = new List<Room>();
        public RoomManager RoomManager;
        public User MySelf;

        readonly Dictionary<string, EventListenerDelegate> listeners = new Dictionary<string, EventListenerDelegate>();
        readonly ConcurrentQueue<BaseEvent> queue = new ConcurrentQueue<BaseEvent>();
        TcpClient client;

        public SmartFox() { RoomManager = new RoomManager(this); }

        public void AddEventListener(string eventType, EventListenerDelegate listener)
        {
            listeners.TryGetValue(eventType, out var current);
            listeners[eventType] = current + listener;
        }

        public void RemoveAllEventListeners() => listeners.Clear();

        public void Connect(ConfigData cfg)
        {
            var tcp = new TcpClient();
            client = tcp;
            Task.Run(async () =>
            {
                try
                {
                    await tcp.ConnectAsync(cfg.Host, cfg.Port);
                }
                catch (Exception)
                {
                    Raise(SFSEvent.CONNECTION, "success", false);
                    return;
                }
                Raise(SFSEvent.CONNECTION, "success", true);
                for (SFSObject message; (message = Wire.Read(tcp.GetStream())) != null;) Receive(message);
                // A connection closed by Disconnect raises nothing.
                if (client == tcp) Raise(SFSEvent.CONNECTION_LOST, "reason", "unknown");
            });
        }

        public void Disconnect()
        {
            var tcp = client;
            client = null;
            tcp?.Close();
            JoinedRooms.Clear();
            queue.Clear();
        }

        public void Send(IRequest request)
        {
            var tcp = client;
            if (tcp == null || !tcp.Connected) return;
            try { Wire.Write(tcp.GetStream(), request.Message(this)); } catch (Exception) { }
        }

        public void ProcessEvents()
        {
            while (queue.TryDequeue(out var evt)) Dispatch(evt);
        }

        void Receive(SFSObject m)
        {
            switch (m.GetUtfString("c"))
            {
                case "login":
                    MySelf = new User(m.GetUtfString("user"));
                    Raise(SFSEvent.LOGIN, "user", MySelf, "data", m.GetSFSObject("data"));
                    break;
                case "loginError":
                    Raise(SFSEvent.LOGIN_ERROR, "errorMessage", m.GetUtfString("message"));
                    break;
                case "ext":
                    Raise(SFSEvent.EXTENSION_RESPONSE, "cmd", m.GetUtfString("cmd"), "params", m.GetSFSObject("params"));
                    break;
                case "join":
                    var room = new Room(m.GetInt("id"), m.GetUtfString("room"));
                    lock (JoinedRooms) JoinedRooms.Add(room);
                    Raise(SFSEvent.ROOM_JOIN, "room", room);
                    break;
                case "exit":
                    var user = new User(m.GetUtfString("user"));
                    var left = JoinedRooms.FirstOrDefault(r => r.Name == m.GetUtfString("room"));
                    // Our own exit takes the room off the joined list.
                    if (MySelf != null && user.Name == MySelf.Name && left != null) lock (JoinedRooms) JoinedRooms.Remove(left);
                    Raise(SFSEvent.USER_EXIT_ROOM, "user", user, "room", left);
                    break;
            }
        }

        void Raise(string type, params object[] pairs)
        {
            var evt = new BaseEvent(type);
            for (int i = 0; i < pairs.Length; i += 2) evt.Params[(string)pairs[i]] = pairs[i + 1];
            if (ThreadSafeMode) queue.Enqueue(evt); else Dispatch(evt);
        }

        void Dispatch(BaseEvent evt)
        {
            if (listeners.TryGetValue(evt.Type, out var listener)) listener(evt);
        }
    }

    public class RoomManager
    {
        readonly SmartFox sfs;
        internal RoomManager(SmartFox sfs) { this.sfs = sfs; }
        public List<Room> GetJoinedRooms() => sfs.JoinedRooms.ToList();
    }
}

namespace Sfs2X.Core
{
    public delegate void EventListenerDelegate(BaseEvent evt);

    public class BaseEvent
    {
        public string Type;
        public Dictionary<string, object> Params = new Dictionary<string, object>();
        public BaseEvent(string type) { Type = type; }
    }

    public static class SFSEvent
    {
        public const string CONNECTION = "connection";
        public const string CONNECTION_LOST = "connectionLost";
        public const string LOGIN = "login";
        public const string LOGIN_ERROR = "loginError";
        public const string ROOM_JOIN = "roomJoin";
        public const string USER_EXIT_ROOM = "userExitRoom";
        public const string EXTENSION_RESPONSE = "extensionResponse";
    }
}

namespace Sfs2X.Entities
{
    public class Room
    {
        public int Id;
        public string Name;
        public Room(int id, string name) { Id = id; Name = name; }
    }

    public class User
    {
        public string Name;
        public User(string name) { Name = name; }
    }
}

namespace Sfs2X.Requests
{
    public interface IRequest
    {
        SFSObject Message(SmartFox sfs);
    }

    public class LoginRequest : IRequest
    {
        readonly string userName, password, zoneName;
        readonly ISFSObject parameters;
        public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters)
        {
            this.userName = userName; this.password = password; this.zoneName = zoneName; this.parameters = parameters;
        }

        public SFSObject Message(SmartFox sfs)
        {
            var m = new SFSObject();
            m.PutUtfString("c", "login");
            m.PutUtfString("user", userName ?? string.Empty);
            m.PutUtfString("pass", password ?? string.Empty);
            m.PutUtfString("zone", zoneName ?? string.Empty);
            m.PutSFSObject("params", parameters ?? new SFSObject());
            return m;
        }
    }

    public class ExtensionRequest : IRequest
    {
        readonly string extCmd;
        readonly ISFSObject parameters;
        readonly Entities.Room room;
        public ExtensionRequest(string extCmd, ISFSObject parameters, Entities.Room room = null)
        {
            this.extCmd = extCmd; this.parameters = parameters; this.room = room;
        }

        public SFSObject Message(SmartFox sfs)
        {
            var m = new SFSObject();
            m.PutUtfString("c", "ext");
            m.PutUtfString("cmd", extCmd);
            m.PutSFSObject("params", parameters ?? new SFSObject());
            if (room != null) m.PutUtfString("room", room.Name);
            return m;
        }
    }

    public class JoinRoomRequest : IRequest
    {
        readonly string roomName;
        public JoinRoomRequest(string roomName) { this.roomName = roomName; }

        public SFSObject Message(SmartFox sfs)
        {
            var m = new SFSObject();
            m.PutUtfString("c", "join");
            m.PutUtfString("room", roomName);
            return m;
        }
    }

    /// <summary>Leaves the room last joined.</summary>
    public class LeaveRoomRequest : IRequest
    {
        public SFSObject Message(SmartFox sfs)
        {
            var m = new SFSObject();
            m.PutUtfString("c", "leave");
            var room = sfs.JoinedRooms.LastOrDefault();
            if (room != null) m.PutUtfString("room", room.Name);
            return m;
        }
    }
}

namespace Sfs2X.Logging
{
    // Nothing of it is used; the namespace is enough for the game's using.
    internal static class Logger { }
}

namespace Sfs2X.Extensions
{
    // Nothing of it is used; the namespace is enough for the game's using.
    internal static class Extensions { }
}
