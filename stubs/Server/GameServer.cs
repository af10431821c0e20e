// Stand-in for the game's SmartFoxServer 2X server: sign-in and registration, the game's extensions
// (GetMyInfo, Ping, SetPrefs, GetPrefs, GetPhoto, Chat, GetUsersCountOnlineLayer, FindGame,
// UpdateRoomData) and match rooms of two, all in memory, on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Sfs2X.Entities.Data;
using Sfs2X.Util;

public class GameServer
{
    class Account
    {
        public string Login, Password, Name;
        public byte[] Photo = new byte[0];
        public Dictionary<string, ISFSObject> Prefs = new Dictionary<string, ISFSObject>();
    }

    class Client
    {
        public NetworkStream Stream;
        public Account Account;
        public GameRoom Room;
        public int SearchLayer = -1;
    }

    class GameRoom
    {
        public int Id, Layer, Reserved;
        public string Name;
        public List<Client> Users = new List<Client>();
    }

    readonly TcpListener listener;
    readonly object sync = new object();
    readonly List<Client> clients = new List<Client>();
    readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
    readonly List<GameRoom> rooms = new List<GameRoom>();
    int counter;

    public GameServer(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
    }

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public void Start()
    {
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = await listener.AcceptTcpClientAsync(); } catch (Exception) { return; }
                var client = new Client { Stream = tcp.GetStream() };
                lock (sync) clients.Add(client);
                _ = Task.Run(() => Serve(client, tcp));
            }
        });
    }

    void Serve(Client client, TcpClient tcp)
    {
        for (SFSObject m; (m = Wire.Read(client.Stream)) != null;)
        {
            lock (sync)
            {
                try { Handle(client, m); }
                catch (Exception e) { Console.WriteLine("Server stand-in: " + e.Message); }
            }
        }
        lock (sync)
        {
            Leave(client);
            clients.Remove(client);
        }
        tcp.Close();
    }

    void Handle(Client client, SFSObject m)
    {
        switch (m.GetUtfString("c"))
        {
            case "login": Login(client, m.GetUtfString("user"), m.GetSFSObject("params")); break;
            case "join": Join(client, m.GetUtfString("room")); break;
            case "leave": Leave(client); break;
            case "ext":
                if (client.Account != null) Extension(client, m.GetUtfString("cmd"), m.GetSFSObject("params"));
                break;
        }
    }

    void Login(Client client, string login, ISFSObject p)
    {
        string password = p.GetUtfString("Password") ?? string.Empty;
        accounts.TryGetValue(login ?? string.Empty, out var account);
        bool newUser = false;
        if (p.GetUtfString("evt") == "reg" && account == null)
        {
            newUser = true;
            account = new Account { Login = login, Password = password, Name = p.GetUtfString("Name") ?? string.Empty };
            if (string.IsNullOrEmpty(login))
            {
                // A guest: the server makes up the login, password and name.
                int n = ++counter;
                account.Login = "guest_" + n;
                account.Password = Guid.NewGuid().ToString("N");
                account.Name = "Guest " + n;
            }
            if (p.GetByteArray("Photo") != null) account.Photo = p.GetByteArray("Photo").Bytes;
            accounts[account.Login] = account;
        }
        else if (account == null || account.Password != password)
        {
            var error = new SFSObject();
            error.PutUtfString("c", "loginError");
            error.PutUtfString("message", "Wrong login or password");
            Wire.Write(client.Stream, error);
            return;
        }
        client.Account = account;
        var data = new SFSObject();
        data.PutUtfString("Login", account.Login);
        data.PutBool("NewUser", newUser);
        if (newUser)
        {
            data.PutUtfString("Password", account.Password);
            data.PutUtfString("Name", account.Name);
        }
        var reply = new SFSObject();
        reply.PutUtfString("c", "login");
        reply.PutUtfString("user", account.Login);
        reply.PutSFSObject("data", data);
        Wire.Write(client.Stream, reply);
    }

    void Extension(Client client, string cmd, ISFSObject p)
    {
        var answer = new SFSObject();
        switch (cmd)
        {
            case "GetMyInfo":
                answer.PutUtfString("Name", client.Account.Name);
                break;
            case "Ping":
                answer.PutFloat("Time", p.GetFloat("Time"));
                break;
            case "SetPrefs":
                var record = new SFSObject();
                string type = p.GetUtfString("type");
                record.PutUtfString("type", type);
                if (type == "int") record.PutInt("value", p.GetInt("value"));
                else if (type == "float") record.PutFloat("value", p.GetFloat("value"));
                else record.PutUtfString("value", p.GetUtfString("value"));
                client.Account.Prefs[p.GetUtfString("key")] = record;
                answer.PutInt("id", p.GetInt("id"));
                break;
            case "GetPrefs":
                foreach (var pref in client.Account.Prefs) answer.PutSFSObject(pref.Key, pref.Value);
                break;
            case "GetPhoto":
                string login = p.GetUtfString("Login");
                answer.PutUtfString("Login", login);
                answer.PutByteArray("Photo", new ByteArray(accounts.TryGetValue(login ?? string.Empty, out var owner) ? owner.Photo : new byte[0]));
                break;
            case "GetUsersCountOnlineLayer":
                int layer = p.GetInt("Layer");
                answer.PutInt("Layer", layer);
                answer.PutInt("Count", clients.Count(c => c.SearchLayer == layer || c.Room?.Layer == layer));
                break;
            case "Chat":
                foreach (var c in clients.Where(c => c.Account != null)) Send(c, "Chat", p);
                return;
            case "FindGame":
                FindGame(client, p.GetInt("layer"));
                return;
            case "UpdateRoomData":
                if (client.Room != null)
                    foreach (var c in client.Room.Users.Where(u => u != client)) Send(c, "UpdateRoomData", p);
                return;
            default:
                return;
        }
        Send(client, cmd, answer);
    }

    /// <summary>The first player of a layer gets a new room to create; the next one is sent to it.</summary>
    void FindGame(Client client, int layer)
    {
        Leave(client);
        var room = rooms.FirstOrDefault(r => r.Layer == layer && r.Reserved < 2);
        string state = "Found";
        if (room == null)
        {
            room = new GameRoom { Id = ++counter, Layer = layer, Name = "Room_" + counter };
            rooms.Add(room);
            state = "Create";
        }
        room.Reserved++;
        client.SearchLayer = layer;
        var answer = new SFSObject();
        answer.PutUtfString("RoomName", room.Name);
        answer.PutUtfString("State", state);
        Send(client, "CreatedRoom", answer);
    }

    void Join(Client client, string name)
    {
        var room = rooms.FirstOrDefault(r => r.Name == name);
        if (room == null || room.Users.Contains(client) || room.Users.Count >= 2) return;
        Leave(client);
        room.Users.Add(client);
        client.Room = room;
        var joined = new SFSObject();
        joined.PutUtfString("c", "join");
        joined.PutUtfString("room", room.Name);
        joined.PutInt("id", room.Id);
        Wire.Write(client.Stream, joined);
        if (room.Users.Count == 2)
            foreach (var c in room.Users) Send(c, "ActiveRoom", new SFSObject());
    }

    /// <summary>Those still in the room and the one who left are told.</summary>
    void Leave(Client client)
    {
        var room = client.Room;
        client.SearchLayer = -1;
        if (room == null) return;
        client.Room = null;
        var exit = new SFSObject();
        exit.PutUtfString("c", "exit");
        exit.PutUtfString("user", client.Account?.Login ?? string.Empty);
        exit.PutUtfString("room", room.Name);
        foreach (var c in room.Users.ToList())
        {
            try { Wire.Write(c.Stream, exit); } catch (Exception) { }
        }
        room.Users.Remove(client);
        // A room that has begun or been left is not offered again.
        room.Reserved = 2;
        if (room.Users.Count == 0) rooms.Remove(room);
    }

    void Send(Client client, string cmd, ISFSObject p)
    {
        var m = new SFSObject();
        m.PutUtfString("c", "ext");
        m.PutUtfString("cmd", cmd);
        m.PutSFSObject("params", p);
        try { Wire.Write(client.Stream, m); } catch (Exception) { }
    }
}
