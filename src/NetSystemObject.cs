/*
 * Runs the two-client handshake for an online match and relays the opponent's system messages into
 * the game. After the room reaches Connecting, PreInit is sent each second until a PreInit message
 * arrives. Then Init, carrying a random number and this player's profile, repeats each second
 * until the peer's Init arrives with a different number; that comparison fixes who starts, fills
 * User2 and schedules StartGame five seconds later. Time-stamped gameplay commands are queued as
 * Actions and run by Process from FixedUpdate once the local clock reaches their time, while
 * Revanch and chat act at once.
 */
using Sfs2X.Entities.Data;
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.SceneManagement;

public class NetSystemObject:MonoBehaviour {

    public bool isPreInit;
    public bool isInit;

    /// <summary>
    /// Tiebreak value drawn in Start from -10000 to 9999 (the int Random.Range excludes its max)
    /// and sent in Init.
    /// </summary>
    int randomNumber = 0;

    /// <summary>
    /// Role that takes the first turn, decided by the Init comparison and used by StartGame.
    /// </summary>
    Player.eType startPlayer = Player.eType.None;

    /// <summary>
    /// Pending commands. Process runs each one once its time is reached, then collects it in
    /// removeActions so the list is changed only after the iteration.
    /// </summary>
    public List<Action> actions;
    public List<Action> removeActions;

    public class Action{
        public long time;
        public SFSObject package;
        public bool isDelete;
    }

    public void AddAction(long time, SFSObject package) {
        Action action = new Action();
        action.time = time;
        action.package = package;
        lock (action) {
            actions.Add(action);
        }
    }

    /// <summary>
    /// Sent once at Connecting and then every second by InvokeRepeating, until a PreInit message
    /// cancels it.
    /// </summary>
    void PreInit() {
        SFSObject obj = new SFSObject();
        obj.PutUtfString("CMD", "PreInit");
        Net.AddSystemData(obj);
    }

    /// <summary>
    /// Sends this side's tiebreak number, name, level, login, team stats and the selected position
    /// saved in prefs. It repeats each second until a usable Init reply arrives.
    /// </summary>
    void Init() {
        SFSObject obj = new SFSObject();
        obj.PutUtfString("CMD", "Init");
        obj.PutInt("randomNumber",randomNumber);

        obj.PutUtfString("NamePlayer", Users.User1.Name);
        obj.PutInt("LevelPlayer", Users.User1.Level);
        obj.PutUtfString("Login", Users.User1.Login);

        obj.PutUtfString("TeamName", Users.User1.Team.Name);
        obj.PutInt("TeamAim", Users.User1.Team.Aim);
        obj.PutInt("TeamTime", Users.User1.Team.Time);
        obj.PutInt("TeamForce", Users.User1.Team.Force);

        obj.PutInt("Positions", Prefs.GetInt("selectedPosition"));

        Net.AddSystemData(obj);
    }


    /// <summary>
    /// Handles one incoming system message. time is passed on to queued Actions, and sideTime is
    /// the value recorded for clock sync on Init.
    /// </summary>
    void OnSystemMessage(long time, SFSObject pack, long sideTime) {
        string CMD = pack.GetUtfString("CMD");

        // A PreInit reply stops the PreInit repeat and starts the Init repeat, sending the first
        // Init right away.
        if (CMD == "PreInit" ) {
            CancelInvoke("PreInit");
            isPreInit = true;
            Init();
            InvokeRepeating("Init", 1, 1);
            Fox.Instance.SetRoomStatus(RoomStatus.Active);
          
        }
        
        // Only the first Init after PreInit counts. The larger number starts as Player1: local 350
        // against received -20 gives Player1, and -20 against 350 gives Player2. On a tie a new
        // local number is drawn and nothing else happens, so the still-running Init repeat sends
        // it and the comparison is retried on the next reply.
        if (CMD == "Init" && !isInit && isPreInit) {

            int reciveNumber = pack.GetInt("randomNumber");
            if (randomNumber > reciveNumber) {
                startPlayer = Player.eType.Player1;
            }
            
            if (randomNumber < reciveNumber) {
                startPlayer = Player.eType.Player2;
            }

            if (randomNumber == reciveNumber) {
                randomNumber = UnityEngine.Random.Range(-10000, 10000);
            } else {

            CancelInvoke("Init");
            isInit = true;
            
            // The opponent's profile and team become User2.
            string Name = pack.GetUtfString("NamePlayer");
            int Level = pack.GetInt("LevelPlayer");
            string Login = pack.GetUtfString("Login");
            Users.User2.SetInfo(Name, Level, Login);

            string teamName = pack.GetUtfString("TeamName");
            int aim = pack.GetInt("TeamAim");
            int teamTime = pack.GetInt("TeamTime");
            int force = pack.GetInt("TeamForce");
            Users.User2.Team = new Team(teamName, aim, teamTime, force);

            // Applies the opponent's chosen position to every Player of type Player2.
            int position = pack.GetInt("Positions");
                foreach (Player pl in Game.Instance.players) {
                    if (pl.type == Player.eType.Player2) {
                        pl.GetComponent<BluePrint>().SetPosition(position);
                    }
                }

                // Pairs the sender's time with the local millisecond clock at this moment.
                Net.instance.snulltime = sideTime;
                Net.instance.nullTime = Tools.GetMilliSeconds();

            Net.instance.isInit = true;

            Fox.Instance.SetRoomStatus(RoomStatus.Active);

                // Allows five seconds before the lobby hides and the first turn begins.
                Invoke("StartGame", 5);


                foreach (Player pl in Game.Instance.players) {
                    pl.SetTeam();
                }
                Game.Instance.SetSkins();

                PhotoCache.GetPhoto(Login);
            }
        }

        

        // Gameplay commands are queued with their time instead of applied now; Process executes
        // them.
        if (CMD == "Goal")
        {
                AddAction(time, pack);
        }


        if (CMD == "SwitchPlayer") {
            AddAction(time,pack);
        }

        if (CMD == "DeselectPlayers")
        {
            AddAction(time, pack);
        }

        if (CMD == "ShaibaToLerp")
        {
            AddAction(time, pack);
        }

        if (CMD == "ShaibaInZone")
        {   
            AddAction(time, pack);
        }


        // Revanch and MessageInGame bypass the queue and act immediately.
        if (CMD == "Revanch") {
            EndLevel.Instance.Revanch(true);
        }

        if (CMD == "IsFoulCount") {
            AddAction(time, pack);
        }

        if (CMD == "ParkingFine")
        {
            AddAction(time, pack);
        }
        
        if (CMD == "UnParking")
        {
            AddAction(time, pack);
        }


        if (CMD == "Teleport")
        {
            AddAction(time, pack);
        }

        if (CMD == "MessageInGame")
        {
            ChatInGame.Instance.SetMessagePlayer2(pack.GetUtfString("Message"));
        }
    }


    /// <summary>
    /// Runs every due, not yet deleted Action in list order; due means the local millisecond clock
    /// has reached its time. Executed actions are flagged and removed after the loop, because
    /// removing from a List during foreach throws.
    /// </summary>
    public void Process() {
        if (actions != null) {
            foreach (Action action in actions)
            {
                if (Tools.GetMilliSeconds() >= action.time && !action.isDelete)
                {
                    SFSObject pack = action.package;

                    string CMD = pack.GetUtfString("CMD");

                    if (CMD == "Goal")
                    {   
                        bool player1 = pack.GetBool("player1");
                        bool player2 = pack.GetBool("player2");
                       
                        Game.Instance.Goal(player2, player1);
                    }

                    if (CMD == "DeselectPlayers")
                    {
                        foreach (Player p in Game.Instance.players)
                        {
                            p.Deselect();
                        }
                    }

                    if (CMD == "ShaibaToLerp")
                    {
                        Game.Instance.shaiba.SetLerp();
                    }

                    // Roles are mirrored between clients: a received Player1 makes Player2 current
                    // here and vice versa, and None stays None. Passing isForceNet as false keeps
                    // this switch from being sent back.
                    if (CMD == "SwitchPlayer")
                    {
                        string currentPlayer = pack.GetUtfString("CurrentPlayer");
                        if (currentPlayer == Player.eType.Player1.ToString())
                        {
                            Session.SwitchPlayer(Player.eType.Player2, Player.eType.None, false);
                        }

                        if (currentPlayer == Player.eType.Player2.ToString())
                        {
                            Session.SwitchPlayer(Player.eType.Player1, Player.eType.None, false);
                        }

                        if (currentPlayer == Player.eType.None.ToString())
                        {
                            Session.SwitchPlayer(Player.eType.None, Player.eType.None, false);
                        }

                        Config.ResetTurnParams();

                        Game.Instance.SetShaibaToRigidbody();

                        print("Recive Switch Player: " + currentPlayer);
                    }

                    // Commands with an ID apply to the Player whose NetObject.ReciveID matches it;
                    // if none matches, the command has no effect.
                    if (CMD == "ShaibaInZone")
                    {
                        foreach (Player p in Game.Instance.players)
                        {
                            string ID = pack.GetUtfString("ID");
                            if (p.GetComponent<NetObject>().ReciveID == ID)
                            {
                                p.isShaibaInZone = true;
                                p.zoneShaiba.Show();
                            }
                        }
                    }

                    if (CMD == "IsFoulCount")
                    {
                        foreach (Player p in Game.Instance.players)
                        {
                            string ID = pack.GetUtfString("ID");
                            if (p.GetComponent<NetObject>().ReciveID == ID)
                            {
                                p.isFoul = pack.GetInt("isFoul");
                            }
                        }
                    }

                    // A parking fine sets isFoul to 3 and hands the parking ID to ParkingFines;
                    // UnParking resets isFoul to 0.
                    if (CMD == "ParkingFine")
                    {
                        foreach (Player p in Game.Instance.players)
                        {
                            string ID = pack.GetUtfString("ID");
                            if (p.GetComponent<NetObject>().ReciveID == ID)
                            {
                                p.isFoul = 3;
                                string pID = pack.GetUtfString("ParkinID");
                                ParkingFines.Instance.Parking(p, pID);
                            }
                        }
                    }

                    if (CMD == "UnParking")
                    {
                        foreach (Player p in Game.Instance.players)
                        {
                            string ID = pack.GetUtfString("ID");
                            if (p.GetComponent<NetObject>().ReciveID == ID)
                            {
                                p.isFoul = 0;
                                ParkingFines.Instance.UnParking(p);
                            }
                        }
                    }


                    if (CMD == "Teleport")
                    {
                        foreach (Player p in Game.Instance.players)
                        {
                            string ID = pack.GetUtfString("ID");
                            if (p.GetComponent<NetObject>().ReciveID == ID)
                            {
                                float X = pack.GetFloat("Pos_X");
                                float Y = pack.GetFloat("Pos_Y");
                                Vector3 pos = new Vector3(X, Y);
                                // For inverted transforms the point is negated, e.g. (2, -1)
                                // becomes (-2, 1), and z stays 0. The point is only stored in
                                // teleportPos while the teleport trigger fires; the player is not
                                // moved directly here.
                                if (p.GetComponent<NetObject>().isInvertTransform)
                                {
                                    pos = pos * -1;
                                }
                                p.isAnimTeleportCheck = true;
                                p.GetComponent<Animator>().SetTrigger("teleport");
                                p.teleportPos = pos;
                            }
                        }
                    }
                

                    action.isDelete = true;
                    removeActions.Add(action);
                }
            }
        }
        if (removeActions.Count > 0) {
            foreach (Action action in removeActions)
            {
                actions.Remove(action);
            }
            removeActions.Clear();
        }
        
    }



    /// <summary>
    /// Invoked five seconds after a valid Init: hides the lobby, gives the first turn to
    /// startPlayer through Session, and starts the Stadion loop and the EndTime sound.
    /// </summary>
    void StartGame() {
        Lobby.instance.Hide();
        Session.SwitchPlayer(startPlayer);
        Session.StartGame(Session.CurrentPlayer);
        Sound.Instance.PlaySound("Stadion", 0.1f, true);
        Sound.Instance.PlaySound("EndTime", 0.5f, false);
    }

    void CloseLobby() {
        Lobby.instance.Hide();
    }

    /// <summary>
    /// Connecting starts the PreInit repeat; other statuses are ignored.
    /// </summary>
    void ChangeRoomStatus(RoomStatus status) {
        if (status == RoomStatus.Connecting) {
            PreInit();
            InvokeRepeating("PreInit", 1f, 1f);
        }
        
    }

    #region UnityMethods

    /// <summary>
    /// The lists are created here, before Start subscribes to messages, so messages arriving after
    /// subscription find them ready.
    /// </summary>
    void Awake() {
        actions = new List<Action>();
        removeActions = new List<Action>();
    }

    void Start() {
        Net.instance.OnSystemMessage += OnSystemMessage;
        Fox.Instance.OnChangeRoomStatus += ChangeRoomStatus;

        randomNumber = UnityEngine.Random.Range(-10000, 10000);

    }

    /// <summary>
    /// Unsubscribes so the singletons keep no reference to a destroyed object.
    /// </summary>
    void OnDestroy() {
        Net.instance.OnSystemMessage -= OnSystemMessage;
        Fox.Instance.OnChangeRoomStatus -= ChangeRoomStatus;
    }

    /// <summary>
    /// Queued actions are checked on the physics step.
    /// </summary>
    void FixedUpdate() {
        Process();
    }


    #endregion

}
