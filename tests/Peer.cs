using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using UnityEngine;

/// <summary>
/// The opponent of an online match: a second client of the server stand-in that signs in, finds the
/// game and speaks the game's own messages (lists of Net.ActionData, as Net sends them).
/// </summary>
public class Peer : IDisposable
{
    public readonly SmartFox sfs = new SmartFox();
    public string login;
    public List<Net.ActionData> received = new List<Net.ActionData>();
    public bool roomLeft;
    static readonly XmlSerializer xml = new XmlSerializer(typeof(List<Net.ActionData>));

    public Peer(int layer)
    {
        sfs.AddEventListener(SFSEvent.CONNECTION, e => Login());
        sfs.AddEventListener(SFSEvent.LOGIN, e =>
        {
            login = ((SFSObject)e.Params["data"]).GetUtfString("Login");
            var p = new SFSObject();
            p.PutInt("layer", layer);
            sfs.Send(new ExtensionRequest("FindGame", p));
        });
        sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, e => roomLeft = true);
        sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, e =>
        {
            var p = (SFSObject)e.Params["params"];
            switch ((string)e.Params["cmd"])
            {
                case "CreatedRoom": sfs.Send(new JoinRoomRequest(p.GetUtfString("RoomName"))); break;
                case "UpdateRoomData":
                    var text = Encoding.UTF8.GetString(CLZF2.Decompress(p.GetByteArray("dataBytes").Bytes));
                    lock (received) received.AddRange((List<Net.ActionData>)xml.Deserialize(new StringReader(text)));
                    break;
            }
        });
        sfs.Connect(new ConfigData { Host = "127.0.0.1", Port = TestServer.Port, Zone = "TableFootball" });
    }

    void Login()
    {
        var p = new SFSObject();
        p.PutUtfString("evt", "reg");
        p.PutUtfString("Password", "");
        sfs.Send(new LoginRequest("", "", "TableFootball", p));
    }

    /// <summary>A command as the game packs it; pairs of key and value (string, int, float or bool).</summary>
    public static SFSObject Cmd(string cmd, params object[] pairs)
    {
        var o = new SFSObject();
        o.PutUtfString("CMD", cmd);
        for (int i = 0; i < pairs.Length; i += 2)
        {
            var key = (string)pairs[i];
            switch (pairs[i + 1])
            {
                case string s: o.PutUtfString(key, s); break;
                case int n: o.PutInt(key, n); break;
                case float f: o.PutFloat(key, f); break;
                case bool b: o.PutBool(key, b); break;
            }
        }
        return o;
    }

    /// <summary>Sends system commands, or one object's commands when id is given.</summary>
    public void Send(string id, params SFSObject[] commands)
    {
        var list = commands.Select(c => new Net.ActionData { id = id ?? "", isSystem = id == null, time = Tools.GetMilliSeconds(), data = c.ToJson() }).ToList();
        var writer = new StringWriter();
        xml.Serialize(writer, list);
        var p = new SFSObject();
        p.PutByteArray("dataBytes", new ByteArray(CLZF2.Compress(Encoding.UTF8.GetBytes(writer.ToString()))));
        sfs.Send(new ExtensionRequest("UpdateRoomData", p, sfs.JoinedRooms.Last()));
    }

    /// <summary>The commands of that name received so far.</summary>
    public List<SFSObject> Got(string cmd)
    {
        lock (received)
            return received.Select(a => SFSObject.NewFromJsonData(a.data)).Where(o => o.GetUtfString("CMD") == cmd).ToList();
    }

    public void Dispose() => sfs.Disconnect();

    /// <summary>Steps the game in step with the real clock until the condition holds.</summary>
    public static void Live(Func<bool> until, float seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!until())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException();
            Engine.Step();
            Thread.Sleep(20);
        }
    }

    public static void Live(float seconds)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        Live(() => DateTime.UtcNow > end, seconds + 5);
    }

    static int layer = 100;

    /// <summary>Signs in as a guest, opens an online match and lets a peer find it. With answer, the peer
    /// answers the handshake with its number and the game starts.</summary>
    public static (GameScene, Peer) Match(bool answer = true, int peerNumber = -20000, int goals = 3)
    {
        Host.SignInAsGuest();
        PlayerPrefs.SetInt("coins", 1000);
        PlayerPrefs.SetInt("energy", 5);
        var scene = new GameScene(Session.eType.blitz, goals, 100, 1, ++layer, fresh: false).Start();
        Live(() => scene.lobby.roomStatusText.text == "Поиск игрока");
        var peer = new Peer(layer);
        Live(() => peer.Got("PreInit").Count > 0);
        if (answer)
        {
            peer.Handshake(peerNumber);
            Live(() => Session.isStartGame, 8);
        }
        return (scene, peer);
    }

    public void Handshake(int number)
    {
        Send(null, Cmd("PreInit"));
        Send(null, Cmd("Init", "randomNumber", number, "NamePlayer", "Rival", "LevelPlayer", 4, "Login", login,
            "TeamName", "Star Red", "TeamAim", 2, "TeamTime", 3, "TeamForce", 4, "Positions", 1));
    }
}
