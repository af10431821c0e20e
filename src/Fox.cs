/*
 * Owns the single SmartFoxServer client and wraps the requests the game sends and the responses it
 * receives. Connect builds a ConfigData and registers the event handlers. Because ThreadSafeMode
 * is on, FixedUpdate pumps the queued events so the handlers run on Unity's main thread. After
 * login a ping loop starts, and each Ping reply schedules the next one. OnExensionResponse
 * dispatches extension responses by command name to Chat, PhotoCache, Prefs and the Action fields
 * that other scripts subscribe to. Several senders check isConnected and isLogin and otherwise
 * send nothing.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using Sfs2X;
using Sfs2X.Util;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Entities;
using Sfs2X.Requests;
using System;

public class Fox:MonoBehaviour
{

    /// <summary>
    /// Backing field for Instance. It is set by Awake, for a Fox placed in a scene or one created
    /// by the getter.
    /// </summary>
    private static Fox Instance_;

    public int port = 9933;
    public int WSPort = 8888;
    public string zone;
    public string server;
    public string login;
    public string password;

    /// <summary>
    /// isLogin is not cleared by a lost connection, so after the automatic reconnect OnConnection
    /// logs in again with the stored login and password; only Disconnect clears it.
    /// </summary>
    public bool isConnected = false;
    public bool isLogin = false;

    public ConfigData cfg;

    public bool isLocalTest;
    public string localServer;

    public SmartFox smartFox;
    public string roomName;
    public string StateFindGame;

    /// <summary>
    /// Each action starts as an empty lambda so it can be invoked without null checks.
    /// </summary>
    public Action<bool> OnConnectionToServer = (bool a) => { };
    /// <summary>
    /// A second argument of true means failure, and the object then carries "Error". With false it
    /// carries Login, Password, Name and NewUser.
    /// </summary>
    public Action<SFSObject, bool> OnActionLogin = (SFSObject a, bool b) => { };
    public Action OnGetPref = () => { };
    public Action<string> OnLeaveRoomUser = (string a) => { };
    public Action<RoomStatus> OnChangeRoomStatus = (RoomStatus a) => { };
    public Action<string> OnUpdateData = (string a) => { };
    public Action<int,int> OnGetUsersCountOnlineLayer = (int a, int b) => { };
    public static Fox Instance
    {
        get
        {
            if (Instance_ == null)
            {
                // AddComponent runs Awake at once, which already assigns Instance_ and makes the
                // object persist across scene loads.
                Instance_ = new GameObject("Fox").AddComponent<Fox>().GetComponent<Fox>();
            }
            return Instance_;
        }
    }

    void Awake()
    {
        if (Instance_ == null)
        {
            Instance_ = this;
        }
        else
        {
            // A second Fox destroys its own object, so only the first one stays.
            DestroyObject(gameObject);
        }

        // The connection object lives across scene loads.
        DontDestroyOnLoad(gameObject);
    }

    void AddListener()
    {
        if (smartFox != null)
        {
            smartFox.AddEventListener(SFSEvent.CONNECTION, OnConnection);
            smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            smartFox.AddEventListener(SFSEvent.LOGIN, OnLogin);
            smartFox.AddEventListener(SFSEvent.LOGIN_ERROR, OnErrorLogin);
            smartFox.AddEventListener(SFSEvent.ROOM_JOIN, OnJoin);
            smartFox.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
            smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExensionResponse);
        }
    }
    void RemoveListener()
    {
        if (smartFox != null)
        {
            smartFox.RemoveAllEventListeners();
        }
    }


    public void Connect()
    {
        // Handlers are removed first and added again below, so each one stays registered once even
        // when Connect runs repeatedly, as it does on reconnect.
        RemoveListener();

        if (smartFox != null)
        {
            smartFox.Disconnect();
        }

        cfg = new ConfigData();
        cfg.Host = server;
        cfg.Port = port;
        cfg.Zone = zone;

        // A local test changes only the host; port and zone stay the same.
        if (isLocalTest)
        {
            cfg.Host = localServer;
        }

        // The client object is reused across reconnects and created only on the first call.
        if (smartFox == null)
            smartFox = new SmartFox();
        // In this mode events wait in a queue until ProcessEvents, which FixedUpdate calls.
        smartFox.ThreadSafeMode = true;
        AddListener();
        smartFox.Connect(cfg);
    }

    public void Disconnect()
    {
        // Clearing isLogin stops OnConnection from logging in again after a later reconnect, and a
        // reconnect still pending from a lost connection is called off.
        CancelInvoke("Connect");
        isConnected = false;
        isLogin = false;
        login = string.Empty;
        password = string.Empty;

        if (smartFox != null)
        {
            smartFox.Disconnect();
        }
        RemoveListener();
    }

    void OnDestroy()
    {
        Disconnect();
    }

    void OnConnection(BaseEvent evt)
    {
        // This local shadows the field, which is updated through this.isConnected below.
        bool isConnected = (bool)evt.Params["success"];
        if (isConnected)
        {
            print("Connected to Server");
            OnConnectionToServer(true);
            this.isConnected = true;
            // Logs in again only after an earlier login had succeeded; a first connect leaves the
            // login to callers of Login or Registration.
            if (isLogin)
            {
                Login(login, password);
            }
        }
        else
        {
            this.isConnected = false;
            OnConnectionToServer(false);
            print("Server is not available");

        }
    }
    void OnConnectionLost(BaseEvent evt)
    {
        isConnected = false;
        OnConnectionToServer(false);
        // Retries 5 seconds later; Disconnect calls off a pending retry.
        Invoke("Connect", 5);
    }

    void OnLogin(BaseEvent evt)
    {
        SFSObject res = (SFSObject)evt.Params["data"];
        // The server's login replaces the locally stored one.
        login = res.GetUtfString("Login");

        isLogin = true;

        bool resNewUser = res.GetBool("NewUser");
        // For a new account the server returns the password and name, which go straight to
        // OnActionLogin. For an existing account the password comes from Prefs, and OnActionLogin
        // fires later, from the GetMyInfo reply.
        if (resNewUser)
        {
            password = res.GetUtfString("Password");

            string resName = res.GetUtfString("Name");

            SFSObject result = new SFSObject();
            result.PutUtfString("Login", login);
            result.PutUtfString("Password", password);
            result.PutUtfString("Name", resName);
            result.PutBool("NewUser", resNewUser);

            OnActionLogin(result, false);
        }
        else
        {
            password = Prefs.GetString("Password");
            GetMyInfo();
        }

        // Starts the ping loop kept alive by the "Ping" branch of OnExensionResponse.
        Ping();
    }

    void OnErrorLogin(BaseEvent evt)
    {
        SFSObject result = new SFSObject();
        // The Error field carries the server's reason.
        result.PutUtfString("Error", (string)evt.Params["errorMessage"]);


        OnActionLogin(result, true);
    }


    public void GetMyInfo()
    {
        if (smartFox != null)
        {
            // The reply is handled by the "GetMyInfo" branch of OnExensionResponse.
            smartFox.Send(new ExtensionRequest("GetMyInfo", new SFSObject()));
        }
    }
    public void Login(string login, string pass)
    {
        var param = new SFSObject();
        param.PutUtfString("evt", "login");
        param.PutUtfString("Password", pass);
        // The password travels in the params, with "evt" set to "login", while the request's own
        // password field is empty. Connect must have run first because cfg and smartFox are used
        // without checks.
        smartFox.Send(new LoginRequest(login, string.Empty, cfg.Zone, param));
    }

    public void Registration(string login, string pass, string name, byte[] photo)
    {
        SFSObject param = new SFSObject();
        param.PutUtfString("Name", name);
        param.PutByteArray("Photo", new ByteArray(photo));
        param.PutUtfString("Password", pass);
        param.PutUtfString("evt", "reg");
        // The password is sent both in the request and in the params, tagged "evt" "reg" along
        // with the photo; the server's answer arrives in OnLogin or OnErrorLogin, as for a login.
        smartFox.Send(new LoginRequest(login, pass, cfg.Zone, param));

    }

    public void Ping()
    {
        if (smartFox != null && isConnected && isLogin)
        {
            SFSObject param = new SFSObject();
            // Time.time is sent as a float.
            param.PutFloat("Time", Time.time);

            smartFox.Send(new ExtensionRequest("Ping", param));
        }
    }

    public void SetRoomStatus(RoomStatus status)
    {
        OnChangeRoomStatus(status);
    }

    void OnJoin(BaseEvent evt)
    {
        Room resRoom = (Room)evt.Params["room"];
        // Both the "Create" and "Found" states lead to the FindGame status.
        if (StateFindGame == "Create")
        {
            SetRoomStatus(RoomStatus.FindGame);
        }
        if (StateFindGame == "Found")
        {
            SetRoomStatus(RoomStatus.FindGame);
        }
        print("Join in Room: " + resRoom.Name);
    }


    public void RandomGame(int layer = 0)
    {
        if (smartFox != null)
        {
            // Leaves the current room and resets the status before asking the server for a game on
            // the given layer. The server answers with "CreatedRoom", which joins that room.
            smartFox.Send(new LeaveRoomRequest());
            SetRoomStatus(RoomStatus.None);
            SFSObject param = new SFSObject();
            param.PutInt("layer", layer);
            smartFox.Send(new ExtensionRequest("FindGame", param));
        }
    }

    public void SendRoomData(string data)
    {
        if (smartFox != null && smartFox.JoinedRooms.Count > 0)
        {

            var ue = new System.Text.UTF8Encoding();
            // The text is encoded as UTF-8 and compressed with CLZF2. The "UpdateRoomData" branch
            // of OnExensionResponse reverses both steps, and only the first joined room receives
            // the data.
            var datBytes = CLZF2.Compress(ue.GetBytes(data));

            SFSObject param = new SFSObject();
            param.PutByteArray("dataBytes", new ByteArray(datBytes));
            smartFox.Send(new ExtensionRequest("UpdateRoomData", param, smartFox.RoomManager.GetJoinedRooms()[0]));
        }
    }

    void OnUserExitRoom(BaseEvent evt)
    {
        User user = (User)evt.Params["user"];
        print("Exit Room: " + user.Name);
        // This client's own exit does not raise OnLeaveRoomUser. Either way LeaveRooms runs, so
        // another player's exit also makes this client leave.
        if (user.Name != login)
        {
            OnLeaveRoomUser(user.Name);
        }

        LeaveRooms();
    }

    public void LeaveRooms()
    {
        if (smartFox != null && smartFox.JoinedRooms.Count > 0)
        {
            smartFox.Send(new LeaveRoomRequest());
        }
    }

    public bool SendPref(SFSObject pref)
    {
        bool isSend = false;

        if (smartFox != null && isConnected && isLogin)
        {
            smartFox.Send(new ExtensionRequest("SetPrefs", pref));
            isSend = true;
        }
        // Returns false when the client is missing, not connected or not logged in, and nothing
        // was sent.
        return isSend;

    }

    public void GetPref()
    {
        if (smartFox != null && isConnected && isLogin)
        {
            smartFox.Send(new ExtensionRequest("GetPrefs", new SFSObject()));
        }
    }


    public void SendMessageToChat(SFSObject Message)
    {

        if (smartFox != null && isConnected && isLogin)
        {
            smartFox.Send(new ExtensionRequest("Chat", Message));
        }
    }

    public void GetPhoto(string Login)
    {
        if (smartFox != null && isConnected && isLogin)
        {
            var param = new SFSObject();
            param.PutUtfString("Login", Login);
            smartFox.Send(new ExtensionRequest("GetPhoto", param));
        }
    }

    public void GetUsersCountOnlineLayer(int layer)
    {
        if (smartFox != null && isConnected && isLogin)
        {
            var param = new SFSObject();
            param.PutInt("Layer", layer);
            smartFox.Send(new ExtensionRequest("GetUsersCountOnlineLayer", param));
        }
    }

    void OnExensionResponse(BaseEvent evt)
    {
        string cmd = (string)evt.Params["cmd"];
        SFSObject param = (SFSObject)evt.Params["params"];

        // Each command name matches at most one of these independent branches.
        if (cmd == "CreatedRoom")
        {
            roomName = param.GetUtfString("RoomName");
            StateFindGame = param.GetUtfString("State");
            // Joining triggers OnJoin, which reads the StateFindGame set here.
            smartFox.Send(new JoinRoomRequest(roomName));
            print("State: " + StateFindGame);
        }

        if (cmd == "ActiveRoom")
        {
            SetRoomStatus(RoomStatus.Connecting);

        }

        if (cmd == "UpdateRoomData")
        {
            var ue = new System.Text.UTF8Encoding();
            var datGet = ue.GetString(CLZF2.Decompress(param.GetByteArray("dataBytes").Bytes));

            OnUpdateData(datGet);
        }

        if (cmd == "GetMyInfo")
        {
            SFSObject result = new SFSObject();
            result.PutUtfString("Login", login);
            result.PutUtfString("Password", password);
            result.PutUtfString("Name",param.GetUtfString("Name"));
            result.PutBool("NewUser", false);
            OnActionLogin(result, false);
        }

        if (cmd == "SetPrefs")
        {
            int id = param.GetInt("id");
            print("Recive Pref id:" + id);
            // The reply carries the id of a stored pref, which is handed to
            // Prefs.Instance.RemovePref.
            Prefs.Instance.RemovePref(id);
        }

        if (cmd == "GetPrefs")
        {   
            // Each key is a pref name, and its object holds "type" and "value". Types other than
            // string, int or float are skipped.
            var keys = param.GetKeys();
            foreach (var key in keys)
            {
                var pr = param.GetSFSObject(key);
                var type = pr.GetUtfString("type");
                if (type == "string")
                {
                    var value = pr.GetUtfString("value");
                    Prefs.SetString(key, value, true);
                }
                if (type == "int")
                {
                    var value = pr.GetInt("value");
                    Prefs.SetInt(key, value, true);
                }
                if (type == "float")
                {
                    float value = pr.GetFloat("value");
                    Prefs.SetFloat(key, value,true);
                }
            }
            // Stats are reloaded only after every pref is written, and then OnGetPref is raised.
            Stats.ReloadStats();
            OnGetPref();

        }

        if (cmd == "Chat")
        {
            Chat.AddMessage(param);
        }

        if (cmd == "GetPhoto")
        {
            // This local shadows the login field and names the photo's owner.
            string login = param.GetUtfString("Login");
            byte[] photo = param.GetByteArray("Photo").Bytes;
            // AddPhoto removes the login from PhotoCache's pending list and raises
            // PhotoCache.OnGetPhoto.
            PhotoCache.AddPhoto(login, Tools.CreateSprite(photo, login));
        }

        if (cmd == "Ping")
        {
           // The next ping goes out one second after each reply, so the interval is one second
           // plus the round trip. The loop stops once Ping's guard fails.
           Invoke("Ping", 1);
        }

        if (cmd == "GetUsersCountOnlineLayer")
        {
            var layer = param.GetInt("Layer");
            var count = param.GetInt("Count");

            OnGetUsersCountOnlineLayer(layer,count);
        }
    }



    void Start()
    {

    }

    void FixedUpdate()
    {
        if (smartFox != null)
        {
            // Queued server events are dispatched here, at the physics rate.
            smartFox.ProcessEvents();
        }
    }

}
