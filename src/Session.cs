/*
 * Holds the static state of one match: mode, stakes, whose turn it is, and whether play has
 * started or ended. The SwitchPlayer overloads change the current player and set the turn timer
 * from that user's timeTurn; in online blitz mode they may also send the new player as a
 * SwitchPlayer system message. The Get methods combine mode, turn and the start and end flags to
 * decide whether input is allowed. Awake records the instance and resets the game.
 */
using UnityEngine;
using Sfs2X.Entities.Data;

public class Session : MonoBehaviour {

    public enum eType { none, blitz, trening, vs2players }


    // group Blitz
    public static Session Instance;
    // конец group Blitz

    // group Session



    public static Player.eType CurrentPlayer;

    public static int bidCoins;
    public static int goals;
    public static int bidEnergy;
    public static int layer;

    /// <summary>
    /// Mode used by all static checks; typeGame only copies it when CreateGame runs.
    /// </summary>
    public static Session.eType InstanceType;

    public Session.eType typeGame;

    public static bool isStartGame;
    public static bool isEndGame;


    public static bool isWinner;
    public static bool isLooser;


    // конец group Session

    public static void SwitchPlayer() {
        // Cycles None to Player1, Player1 to Player2, and Player2 to Player1. Only when Player1
        // hands over in blitz mode is the new player, which is then Player2, sent to the peer;
        // None gets no timer.
        bool isForceNet = false;
        if (IsOnlineMode() && CurrentPlayer == Player.eType.Player1) {
            isForceNet = true;
        }

        if (CurrentPlayer == Player.eType.None) {
            CurrentPlayer = Player.eType.Player1;
        } else if (CurrentPlayer == Player.eType.Player1) {
            CurrentPlayer = Player.eType.Player2;
        } else if (CurrentPlayer == Player.eType.Player2) {
            CurrentPlayer = Player.eType.Player1;
        }

        if (isForceNet == true) {
            SFSObject obj = new SFSObject();
            obj.PutUtfString("CMD", "SwitchPlayer");
            obj.PutUtfString("CurrentPlayer", CurrentPlayer.ToString());
            Net.AddSystemData(obj);
            print("Send SwitchPlayer");
        }

        if (CurrentPlayer == Player.eType.Player1) {
            Game.Instance.SetTime(Users.User1.timeTurn);
        }


        if (CurrentPlayer == Player.eType.Player2) {
            Game.Instance.SetTime(Users.User2.timeTurn);
        }
    }

    public static void SwitchPlayer(Player.eType player) {
        // Sets the player directly. It is sent only in blitz mode when the new player is Player1,
        // so switching to None or Player2 stays local.
        CurrentPlayer = player;
        bool isForceNet = false;
        if (IsOnlineMode() == true && CurrentPlayer == Player.eType.Player1) {
            isForceNet = true;
        }

        if (isForceNet == true) {
            SFSObject obj = new SFSObject();
            obj.PutUtfString("CMD", "SwitchPlayer");
            obj.PutUtfString("CurrentPlayer", CurrentPlayer.ToString());
            Net.AddSystemData(obj);
            print("Send SwitchPlayer type");
        }

        if (CurrentPlayer == Player.eType.Player1) {
            Game.Instance.SetTime(Users.User1.timeTurn);
        }


        if (CurrentPlayer == Player.eType.Player2) {
            Game.Instance.SetTime(Users.User2.timeTurn);
        }

    }

    public static void SwitchPlayer(Player.eType player, Player.eType curPlayer, bool isForceNet) {
        // Sends only when isForceNet is true, curPlayer is Player1 and the mode is blitz. Passing
        // false, as StartGame and received network switches do, keeps the change local.
        CurrentPlayer = player;
        bool isForceNet_ = false;
        if (IsOnlineMode() == true && isForceNet && curPlayer == Player.eType.Player1) {
            isForceNet_ = isForceNet;
        }

        if (isForceNet_ == true) {
            SFSObject obj = new SFSObject();
            obj.PutUtfString("CMD", "SwitchPlayer");
            obj.PutUtfString("CurrentPlayer", CurrentPlayer.ToString());
            Net.AddSystemData(obj);
            print("Send SwitchPlayer isForceNet");
        }

        if (CurrentPlayer == Player.eType.Player1) {
            Game.Instance.SetTime(Users.User1.timeTurn);
        }

        if (CurrentPlayer == Player.eType.Player2) {
            Game.Instance.SetTime(Users.User2.timeTurn);
        }

    }

    // Методы Blitz

    public static void SetInstanceType(Session.eType type) {
        InstanceType = type;
    }
    /// <summary>
    /// The layer argument only reaches matchmaking, and only in blitz mode; coins and goals are
    /// stored either way.
    /// </summary>
    public void CreateGame(int layer, int coins, int goals) {
        typeGame = InstanceType;

        Session.goals = goals;

        bidCoins = coins;

        if (InstanceType == eType.blitz) {
            FindRandomGame(layer);
        }
    }

    public static void ConfigSession(Session.eType type, int coins, int goals, int layer, int energy) {
        SetInstanceType(type);

        bidCoins = coins;

        bidEnergy = energy;

        Session.goals = goals;

        Session.layer = layer;
    }

    /// <summary>
    /// Searches with the layer stored by ConfigSession or by a previous FindRandomGame.
    /// </summary>
    public void FindRandomGame() {
        Fox.Instance.RandomGame(layer);
    }

    public void FindRandomGame(int layer) {
        Session.layer = layer;
        Fox.Instance.RandomGame(layer);
    }

    // конец методы Blitz

    // Методы Session

    public static void ResetGame() {
        // Switching to None sends nothing and sets no timer.
        isStartGame = false;
        isEndGame = false;
        SwitchPlayer(Player.eType.None);
    }

    public static void StartGame() {
        ResetGame();
        isStartGame = true;
        isEndGame = false;
    }

    public static void StartGame(Player.eType currentPlayer) {
        ResetGame();
        // Goes through the three-argument overload with false so the first turn is never
        // broadcast.
        SwitchPlayer(currentPlayer, Player.eType.None, false);
        isStartGame = true;
        isEndGame = false;
    }

    public static void EndGame() {
        isEndGame = true;
        SwitchPlayer(Player.eType.None);
    }

    /// <summary>
    /// Input is allowed only between start and end. Training and two-player modes allow it on any
    /// turn, blitz only on Player1's turn, so blitz during Player2's turn gives false. The none
    /// mode always gives false.
    /// </summary>
    public static bool GetTryMove() {
        bool tryMove = false;
        if (isStartGame == true && isEndGame == false) {
            if (InstanceType == eType.vs2players || InstanceType == eType.trening) {
                tryMove = true;
            }
            if (InstanceType == eType.blitz) {
                if (CurrentPlayer == Player.eType.Player1) {
                    tryMove = true;
                }
            }
        }
        return tryMove;
    }
    /// <summary>
    /// Like GetTryMove, except that training also requires Player1's turn.
    /// </summary>
    public static bool GetTryTouch() {
        bool tryMove = false;
        if (isStartGame == true && isEndGame == false) {
            if (InstanceType == eType.trening) {
                if (CurrentPlayer == Player.eType.Player1) {
                    tryMove = true;
                }
            }
            if (InstanceType == eType.vs2players) {
                tryMove = true;
            }
            if (InstanceType == eType.blitz) {
                if (CurrentPlayer == Player.eType.Player1) {
                    tryMove = true;
                }
            }
        }
        return tryMove;
    }

    /// <summary>
    /// Same rules as GetTryMove, but blitz checks the given player instead of the current one.
    /// </summary>
    public static bool GetTryMove(Player.eType curPlayer) {
        bool tryMove = false;
        if (isStartGame == true && isEndGame == false) {
            if (InstanceType == eType.vs2players || InstanceType == eType.trening) {
                tryMove = true;
            }
            if (InstanceType == eType.blitz) {
                if (curPlayer == Player.eType.Player1) {
                    tryMove = true;
                }
            }
        }
        return tryMove;
    }

    // конец метода Session

    public static bool IsOnlineMode() {
        // Only blitz counts as online, so only blitz sends switch messages.
        bool isOnline = false;
        if (InstanceType == eType.blitz) {
            isOnline = true;
        }
        return isOnline;
    }

    #region UnityMethods

    /// <summary>
    /// ResetGame here sets CurrentPlayer to None and both flags to false before any match.
    /// </summary>
    void Awake() {
        Instance = this;
        ResetGame();
    }

    void Start() {

    }

    void Update() {

    }

    #endregion
}
