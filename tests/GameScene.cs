using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The "Game" scene's objects, as the scripts expect them: the match, its screens and, for each side,
/// five pieces on the field, the puck and both goals.
/// </summary>
public class GameScene
{
    public GameObject root;
    public Game game;
    public EndLevel end;
    public Lobby lobby;
    public ChatInGame chat;
    public TouchMenu touchMenu;
    public Shaiba puck;
    public Vorota leftGoal, rightGoal;
    public List<Player> pieces1 = new List<Player>(), pieces2 = new List<Player>();
    public Collider2D border;

    /// <summary>
    /// Parameters come in the order goals then bid, but ConfigSession takes bid before goals; fresh
    /// false reuses the current scene root instead of a new scene.
    /// </summary>
    public GameScene(Session.eType type, int goals = 3, int bid = 100, int energy = 1, int layer = 0, bool fresh = true)
    {
        root = fresh ? Host.NewScene(keepSettings: true) : Host.SceneRoot();
        // global:: is needed because this class has its own Net method, which would otherwise hide
        // the Net type here.
        global::Net.actionData.Clear();
        // Reflection reaches a private static field; if Config renames it, GetField returns null
        // and SetValue throws.
        typeof(Config).GetField("layerMouse", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new List<int>());
        Session.ConfigSession(type, bid, goals, layer, energy);
        Users.User2 = new Users.User("Player 2");
        Users.User1.Team = new Team("Star Blue", 1, 1, 1);

        game = Add<Game>("Game");
        game.namePlayer1 = Text(); game.namePlayer2 = Text(); game.levelPlayer1 = Text(); game.levelPlayer2 = Text();
        game.score1 = Text(); game.score2 = Text(); game.bidText = Text(); game.goalText = Text(); game.debuText = Text();
        game.photoPlayer1 = Add<SpriteRenderer>("Photo1"); game.photoPlayer2 = Add<SpriteRenderer>("Photo2");
        game.skin1 = Add<SpriteRenderer>("Skin1"); game.skin2 = Add<SpriteRenderer>("Skin2");
        game.GoalObj = Obj("GoalText"); game.GoalObj1 = Obj("Goal1"); game.GoalObj2 = Obj("Goal2");
        game.time1 = Obj("Time1").transform; game.time2 = Obj("Time2").transform;
        Add<Session>("Session");
        Add<Net>("Net");
        Add<NetSystemObject>("NetSystem");
        var skins = Add<SkinCache>("Skins");
        skins.NamesDef = new[] { "Star Blue", "Star Red" };
        skins.SkinsDef = new[] { Host.BlankSprite("Star Blue"), Host.BlankSprite("Star Red") };
        var sound = Add<Sound>("Sound");
        foreach (var name in new[] { "Stadion", "Goal", "Whistle", "Move", "Player", "Board", "Win", "Lose", "EndTime" })
            sound.sounds.Add(new Sound.sound { name = name, clip = AudioClip.Create(name, 44100, 1, 44100, false) });
        var flare = Add<Flare>("Flare");
        flare.anim = flare.gameObject.AddComponent<Animator>();

        var parking = Add<ParkingFines>("Parking");
        for (int i = 0; i < 3; i++)
        {
            // Three spots per side, Player1's at x -5, -4, -3 and y 3.2, Player2's mirrored at 5,
            // 4, 3 and y -3.2; the IDs cross, so Player1 spot i sends on "S"+i and listens on
            // "R"+i while Player2 spot i does the reverse.
            parking.parkings.Add(Spot(Player.eType.Player1, -5 + i, 3.2f, "S" + i, "R" + i));
            parking.parkings.Add(Spot(Player.eType.Player2, 5 - i, -3.2f, "R" + i, "S" + i));
        }

        end = Add<EndLevel>("EndLevel");
        end.content = Obj("EndContent");
        end.photoPlayer1 = Add<SpriteRenderer>("EndPhoto1"); end.photoPlayer2 = Add<SpriteRenderer>("EndPhoto2");
        end.namePlayer1 = Text(); end.namePlayer2 = Text(); end.winText = Text(); end.Bid = Text(); end.energyCount = Text();
        end.Coins1 = Add<Animator>("Coins1"); end.Coins2 = Add<Animator>("Coins2");
        end.WinnerAnim = Add<Animator>("Winner"); end.revanchMessage = Add<Animator>("RevanchMessage");
        end.Flare = Obj("EndFlare");
        // Buttons carry a BoxCollider2D of the default 1×1 size centred on their position, so this
        // one answers points within 0.5 on each axis of a spot 8 below its parent.
        end.revanch = Add<Revanch>("Revanch", typeof(Button), typeof(BoxCollider2D));
        end.revanch.transform.localPosition = new Vector3(0, -8, 0);
        end.revanch.button = end.revanch.GetComponent<Button>();

        lobby = Add<Lobby>("Lobby");
        lobby.content = Obj("LobbyContent");
        lobby.roomStatusText = Text(); lobby.Bid = Text(); lobby.EnergyBid = Text();
        lobby.VS = Add<Animator>("VS"); lobby.Coins1 = Add<Animator>("LobbyCoins1"); lobby.Coins2 = Add<Animator>("LobbyCoins2");
        lobby.Energy = Obj("LobbyEnergy");
        lobby.Player1 = Panel(LobbyPlayer.ePlayer.Player1);
        lobby.Player2 = Panel(LobbyPlayer.ePlayer.Player2);

        chat = Add<ChatInGame>("ChatInGame", typeof(Button), typeof(BoxCollider2D));
        chat.transform.localPosition = new Vector3(8, 4, 0);
        chat.content = Obj("ChatContent");
        chat.baloon1 = Add<Animator>("Baloon1"); chat.baloon2 = Add<Animator>("Baloon2");
        chat.textMessage1 = Text(); chat.textMessage2 = Text();
        var phrase = Add<MessageInChat>("Phrase", typeof(Button), typeof(BoxCollider2D));
        // worldPositionStays false keeps the local offset set next, so the phrase sits 1.5 below
        // the chat content wherever the content is.
        phrase.transform.SetParent(chat.content.transform, false);
        phrase.transform.localPosition = new Vector3(0, -1.5f, 0);
        phrase.text = "Начало игры";
        chat.messages.Add(phrase);

        touchMenu = Add<TouchMenu>("TouchMenu");
        touchMenu.layer = 1;
        touchMenu.anim = touchMenu.gameObject.AddComponent<Animator>();
        touchMenu.countText = Text();
        touchMenu.revertObj = Add<CircleCollider2D>("Revert").gameObject;
        touchMenu.forceObj = Add<CircleCollider2D>("Force").gameObject;
        // Both circles, default radius 0.5, are parented with worldPositionStays false, so once
        // the menu is placed at y 20 they sit 0.7 above and below it; moving the menu moves them
        // too, since a child's position is its parent's plus its own.
        touchMenu.revertObj.transform.SetParent(touchMenu.transform, false);
        touchMenu.forceObj.transform.SetParent(touchMenu.transform, false);
        touchMenu.revertObj.transform.localPosition = new Vector3(0, 0.7f, 0);
        touchMenu.forceObj.transform.localPosition = new Vector3(0, -0.7f, 0);
        touchMenu.transform.localPosition = new Vector3(0, 20, 0);

        // Created before the pieces, since Piece stores this puck in each one; the touch menu
        // likewise already exists.
        puck = Add<Shaiba>("Puck", typeof(Rigidbody2D), typeof(CircleCollider2D));
        puck.tag = "Shaiba";
        puck.GetComponent<Rigidbody2D>().drag = 2;
        puck.netObj = Net(puck.gameObject, "Puck", "Puck");
        // Each goal's 1×2 box spans 0.5 either side of x ±7.3 and 1 above and below its centre, so
        // the left goal covers x -7.8 to -6.8.
        leftGoal = Goal("Vorota1", -7.3f, true);
        rightGoal = Goal("Vorota2", 7.3f, false);
        border = Add<BoxCollider2D>("Border");
        border.tag = "Border";
        border.transform.localPosition = new Vector3(0, 30, 0);

        for (int id = 0; id < 5; id++)
        {
            pieces1.Add(Piece(Player.eType.Player1, id));
            pieces2.Add(Piece(Player.eType.Player2, id));
        }
    }

    /// <summary>Wakes the scene and steps once, as the loaded scene's first frame.</summary>
    public GameScene Start()
    {
        root.SetActive(true);
        Engine.Step();
        return this;
    }

    public GameObject Obj(string name) => Child(root.transform, name);

    public T Add<T>(string name, params System.Type[] others) where T : Component => Host.Add<T>(root, name, others);

    TextMesh Text() => Add<TextMesh>("Text");

    ParkingFine Spot(Player.eType type, float x, float y, string sent, string recive)
    {
        var spot = Add<ParkingFine>("Spot");
        spot.transform.localPosition = new Vector3(x, y, 0);
        spot.type = type;
        spot.sentID = sent;
        spot.reciveID = recive;
        return spot;
    }

    LobbyPlayer Panel(LobbyPlayer.ePlayer which)
    {
        var panel = Add<LobbyPlayer>("LobbyPlayer", typeof(Animator));
        panel.Player = which;
        panel.namePlayer = Text(); panel.levelPlayer = Text();
        panel.levelObj = panel.levelPlayer.gameObject;
        panel.photoPlayer = Add<SpriteRenderer>("LobbyPhoto");
        return panel;
    }

    Vorota Goal(string tag, float x, bool left)
    {
        var goal = Add<Vorota>(tag, typeof(BoxCollider2D));
        goal.tag = tag;
        goal.transform.localPosition = new Vector3(x, 0, 0);
        goal.GetComponent<BoxCollider2D>().size = new Vector2(1, 2);
        goal.leftVorota = left;
        goal.rightVorota = !left;
        return goal;
    }

    NetObject Net(GameObject go, string send, string recive)
    {
        var net = go.AddComponent<NetObject>();
        net.SendID = send;
        net.ReciveID = recive;
        net.isRigidbody = true;
        net.isInvertTransform = true;
        return net;
    }

    Player Piece(Player.eType type, int id)
    {
        var player = Add<Player>(type + "_" + id, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(Animator));
        player.tag = "Player";
        player.type = type;
        player.GetComponent<Rigidbody2D>().drag = 2;
        player.GetComponent<CircleCollider2D>().radius = 0.4f;
        bool first = type == Player.eType.Player1;
        // Type and id pick the network IDs: Player1 piece 2 sends "A2" and receives "B2" while
        // Player2 piece 2 sends "B2" and receives "A2", pairing each piece with its counterpart.
        Net(player.gameObject, (first ? "A" : "B") + id, (first ? "B" : "A") + id);
        var blueprint = player.gameObject.AddComponent<BluePrint>();
        blueprint.id = id;
        blueprint.player = player;
        blueprint.netObj = player.GetComponent<NetObject>();
        blueprint.positions = new Vector2[4];
        player.shaiba = puck;
        player.touchMenu = touchMenu;
        player.skin = player.gameObject.AddComponent<SpriteRenderer>();
        player.pricel = Child(player, "Sight");
        player.pricel.AddComponent<SpriteRenderer>();
        player.activeCircle = Child(player, "Circle");
        player.flare = Child(player, "Turn");
        player.zoneShaiba = Child(player, "Zone").AddComponent<ZoneShaiba>();
        player.zoneShaiba.player = player.gameObject;
        player.zoneShaiba.anim = player.zoneShaiba.gameObject.AddComponent<Animator>();
        // A straight line from (0,0) to (1,1), so the stub's curve returns its input between 0 and
        // 1 and holds the end values outside: 0.3 gives 0.3, 1.5 gives 1.
        player.curveForce = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        return player;
    }

    static GameObject Child(Component parent, string name)
    {
        var go = new GameObject(name);
        // worldPositionStays false leaves the child's local offset at zero, so it sits on its
        // parent; with true it would stay at the origin instead.
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>Presses on the piece, drags the mouse by offset for half a second and lets go.</summary>
    public static void Kick(Player piece, Vector2 offset)
    {
        Vector2 at = piece.transform.position;
        Engine.Mouse(at, true);
        Engine.Step();
        Engine.Mouse(at + offset, true);
        Engine.Run(0.5f);
        Engine.Mouse(at + offset, false);
        Engine.Step();
    }

    /// <summary>Steps until every body has stopped and the turn has changed hands.</summary>
    public static void Settle(float seconds = 8)
    {
        var before = Session.CurrentPlayer;
        // Runs 0.1 s first, then polls; each further step counts as 0.02 s, so the default 8
        // allows at most 400 steps, and the method returns quietly if the turn never changes.
        Engine.Run(0.1f);
        for (float t = 0; t < seconds && Session.CurrentPlayer == before; t += 0.02f) Engine.Step();
    }

    /// <summary>The teleport animation's two events, as the animator sends them; moved out of a goal, the
    /// piece leaves its trigger.</summary>
    public static void Teleported(Player piece, Vorota from = null)
    {
        // The piece is flagged as teleporting and, if a goal is given, that goal gets
        // OnTriggerExit2D with the piece's collider, as if the piece had left it; a step runs
        // after each event.
        piece.SetIsAnimTeleportTrue();
        from?.SendMessage("OnTriggerExit2D", piece.GetComponent<Collider2D>());
        Engine.Step();
        piece.SetIsAnimTeleportFalse();
        Engine.Step();
    }
}
