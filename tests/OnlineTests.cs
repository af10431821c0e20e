/*
 * Plays full online matches against a scripted Peer on the other side of the server. Peer.Match
 * builds a game scene and a connected peer. The test then sends commands with Peer.Send and runs
 * frames with Peer.Live until a condition holds or a time passes, and reads what the peer got with
 * Got. With answer: false, the peer leaves the handshake to the test.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public class OnlineTests
{
    [Fact]
    public void LobbySearchesConnectsAndStartsWithThePot()
    {
        var (scene, peer) = Peer.Match(answer: false);
        using (peer)
        {
            Assert.Equal("Подключение", scene.lobby.roomStatusText.text);
            Assert.True(scene.lobby.content.activeSelf);
            // The peer's PreInit moves the lobby from connecting to game start, after which the
            // pot is shown.
            peer.Send(null, Peer.Cmd("PreInit"));
            Peer.Live(() => scene.lobby.roomStatusText.text == "Начало игры");
            Peer.Live(1.2f);
            Assert.Equal("200", scene.lobby.Bid.text);
            Assert.Equal("-1", scene.lobby.EnergyBid.text);
            // The peer sends its handshake with a low number, then its player info reaches the
            // second slot.
            peer.Handshake(-20000);
            Peer.Live(() => scene.lobby.Player2.namePlayer.text == "Rival");
            Assert.Equal("4", scene.lobby.Player2.levelPlayer.text);
        }
    }

    [Fact]
    public void HandshakeRepeatsUntilAnsweredAndTakesThePeer()
    {
        var (scene, peer) = Peer.Match(answer: false);
        using (peer)
        {
            // Unanswered PreInit is sent again, so two copies show that it repeats.
            Peer.Live(() => peer.Got("PreInit").Count >= 2);
            var handshake = scene.root.GetComponentsInChildren<NetSystemObject>()[0];
            // The private random number is read to build first a tie and then a higher number.
            var number = typeof(NetSystemObject).GetField("randomNumber", BindingFlags.NonPublic | BindingFlags.Instance);
            int ours = (int)number.GetValue(handshake);

            // A tie draws again and the handshake waits.
            peer.Handshake(ours);
            Peer.Live(() => peer.Got("Init").Count >= 2);
            Assert.False(handshake.isInit);
            int preInits = peer.Got("PreInit").Count;
            ours = (int)number.GetValue(handshake);
            // A number one higher than ours completes the handshake. The match then starts with
            // Player2 to move.
            peer.Handshake(ours + 1);
            Peer.Live(() => handshake.isInit);
            Peer.Live(1.2f);
            // After init, PreInit is no longer repeated.
            Assert.Equal(preInits, peer.Got("PreInit").Count);
            var init = peer.Got("Init")[0];
            Assert.Equal(Users.User1.Login, init.GetUtfString("Login"));
            Assert.Equal(("Rival", 4, peer.login), (Users.User2.Name, Users.User2.Level, Users.User2.Login));
            Assert.Equal((2, 3, 4), (Users.User2.Team.Aim, Users.User2.Team.Time, Users.User2.Team.Force));
            Assert.Equal("Star Red", scene.game.skin2.sprite.name);
            Assert.Equal(2.0f, scene.pieces2[4].transform.localPosition.x, 3);
            Assert.Equal(4.5f, scene.pieces2[3].transform.localPosition.x, 3);
            Assert.False(Session.isStartGame);
            Peer.Live(() => Session.isStartGame, 6);
            Assert.Equal(Player.eType.Player2, Session.CurrentPlayer);
            Assert.False(scene.lobby.content.activeSelf);
        }
    }

    [Fact]
    public void KicksGoToThePeerAndItsMovesComeMirrored()
    {
        var (scene, peer) = Peer.Match();
        using (peer)
        {
            Assert.Equal(Player.eType.Player1, Session.CurrentPlayer);
            GameScene.Kick(scene.pieces1[3], new Vector2(-1, 0));
            Peer.Live(() => peer.Got("Force").Count > 0, 3);
            var force = peer.Got("Force")[0];
            // The expected force is (power/3)² × 110 with power = 3/1.4 ≈ 2.143, which gives about
            // 56.12. It is positive although the kick pointed to −x, because the peer sees the
            // field mirrored.
            float power = 1 / 1.4f * 3;
            Assert.Equal(power / 3 * 110 * (power / 3), force.GetFloat("x"), 3);
            Assert.Contains(peer.received, a => a.id == "A3" && a.data.Contains("Force"));
            Assert.NotEmpty(peer.Got("UpdateTransform"));

            // A1 at (3, 1) from the peer lands on pieces2[1] at (−3, −1): both axes are flipped.
            peer.Send("A1", Peer.Cmd("UpdateTransform", "isRigidbody", false, "Pos_X", 3f, "Pos_Y", 1f));
            Peer.Live(() => scene.pieces2[1].transform.localPosition.x == -3f, 4);
            Assert.Equal(-1f, scene.pieces2[1].transform.localPosition.y);
            peer.Send("A2", Peer.Cmd("Force", "x", 10f, "y", 0f));
            Peer.Live(() => scene.pieces2[2].rig.velocity.x != 0, 4);
            Assert.True(scene.pieces2[2].rig.velocity.x < 0);
        }
    }

    [Fact]
    public void TurnsAndGoalsCrossTheNetwork()
    {
        var (scene, peer) = Peer.Match(goals: 2);
        using (peer)
        {
            GameScene.Kick(scene.pieces1[0], new Vector2(0, 1));
            Peer.Live(() => Session.CurrentPlayer == Player.eType.Player2);
            // Our kick ends the turn, and the switch is announced to the peer.
            Peer.Live(() => peer.Got("SwitchPlayer").Exists(c => c.GetUtfString("CurrentPlayer") == "Player2"), 3);

            peer.Send(null, Peer.Cmd("SwitchPlayer", "CurrentPlayer", "Player2"));
            Peer.Live(() => Session.CurrentPlayer == Player.eType.Player1, 4);

            // Our own goal is sent to the peer with player1 set.
            scene.puck.SendMessage("OnTriggerEnter2D", scene.rightGoal.GetComponent<Collider2D>());
            Peer.Live(() => peer.Got("Goal").Count > 0, 3);
            Assert.True(peer.Got("Goal")[0].GetBool("player1"));

            // The peer's player1 is the opponent here, so its goals raise Score2. Two of them end
            // the 2-goal match at 1 to 2, a loss.
            peer.Send(null, Peer.Cmd("Goal", "player1", true, "player2", false));
            Peer.Live(() => scene.game.Score2 == 1, 4);
            Peer.Live(6.5f);
            peer.Send(null, Peer.Cmd("Goal", "player1", true, "player2", false));
            Peer.Live(() => Session.isEndGame, 8);
            Assert.Equal((1, 2), (scene.game.Score1, scene.game.Score2));
            Assert.Equal("Вы проиграли! :(", scene.end.winText.text);
        }
    }

    [Fact]
    public void FoulsReachTheMatchingPiece()
    {
        var (scene, peer) = Peer.Match();
        using (peer)
        {
            var piece = scene.pieces2[2];
            // Foul count, parking fine and unparking from the peer each reach the piece with the
            // same ID. The Teleport position is mirrored from (−3, 1) to (3, −1).
            peer.Send(null, Peer.Cmd("IsFoulCount", "ID", "A2", "isFoul", 2));
            Peer.Live(() => piece.isFoul == 2, 4);
            peer.Send(null, Peer.Cmd("ParkingFine", "ID", "A2", "ParkinID", "S1"));
            Peer.Live(() => piece.isFoul == 3, 4);
            Assert.Equal(new Vector3(4, -3.2f, 0), piece.teleportPos);
            GameScene.Teleported(piece);
            peer.Send(null, Peer.Cmd("UnParking", "ID", "A2"));
            Peer.Live(() => piece.isFoul == 0, 4);
            Assert.DoesNotContain(ParkingFines.Instance.parkings, p => p.player == piece);
            peer.Send(null, Peer.Cmd("Teleport", "ID", "A2", "Pos_X", -3f, "Pos_Y", 1f));
            Peer.Live(() => piece.isAnimTeleportCheck, 4);
            Assert.Equal(new Vector3(3, -1, 0), piece.teleportPos);
        }
    }

    [Fact]
    public void PhrasesShowInBothBalloonsInEachLanguage()
    {
        var (scene, peer) = Peer.Match();
        using (peer)
        {
            // Our balloon shows the English phrase, while the Russian phrase is what goes over the
            // wire. An incoming Russian phrase is shown in English.
            Loc.DefaultLanguage = SystemLanguage.English;
            Host.Click(scene.chat.transform.position);
            Assert.True(scene.chat.content.activeSelf);
            Host.Click(scene.chat.messages[0].transform.position);
            Assert.Equal("Start of the game", scene.chat.textMessage1.text);
            Assert.False(scene.chat.content.activeSelf);
            Peer.Live(() => peer.Got("MessageInGame").Count > 0, 3);
            Assert.Equal("Начало игры", peer.Got("MessageInGame")[0].GetUtfString("Message"));

            peer.Send(null, Peer.Cmd("MessageInGame", "Message", "Поиск игрока"));
            Peer.Live(() => scene.chat.textMessage2.text == "Searching for a player", 4);
            Assert.Contains("show", scene.chat.baloon2.triggers);
        }
    }

    [Fact]
    public void PeerLeavingWinsWithoutRematch()
    {
        var (scene, peer) = Peer.Match();
        // The peer drops at once, so this side wins with 1100 coins and no rematch button.
        peer.Dispose();
        Peer.Live(() => Session.isEndGame, 5);
        Assert.Equal("Игрок покинул игру", scene.end.winText.text);
        Assert.False(scene.end.revanch.gameObject.activeSelf);
        Assert.Equal(1100, Stats.coins);
    }

    [Fact]
    public void LeavingLosesAndThePeerSeesTheExit()
    {
        var (scene, peer) = Peer.Match();
        using (peer)
        {
            var leave = Host.Add<LeaveGame>(scene.root, "Leave", typeof(Button), typeof(BoxCollider2D));
            leave.transform.localPosition = new Vector3(-8, 4, 0);
            Engine.Step();
            Host.Click(leave.transform.position);
            Assert.Equal("Вы проиграли! :(", scene.end.winText.text);
            // Leaving counts as a loss, leaving 900 coins, and the room is left on both sides.
            Assert.Equal(900, Stats.coins);
            Peer.Live(() => peer.roomLeft && Fox.Instance.smartFox.JoinedRooms.Count == 0, 3);
        }
    }

    [Fact]
    public void RematchStartsWhenBothAsk()
    {
        // One goal ends the match. Once the peer has asked, our click restarts at once: the score
        // is reset, the end screen is hidden, and our own request is still sent.
        var (scene, peer) = Peer.Match(goals: 1);
        using (peer)
        {
            scene.puck.SendMessage("OnTriggerEnter2D", scene.rightGoal.GetComponent<Collider2D>());
            Peer.Live(() => Session.isEndGame, 8);
            peer.Send(null, Peer.Cmd("Revanch"));
            Peer.Live(() => scene.end.revanchMessage.triggers.Contains("show"), 4);
            Host.Click(scene.end.revanch.transform.position);
            Assert.False(scene.end.revanch.isPushed);
            Assert.Equal(0, scene.game.Score1);
            Assert.False(Session.isEndGame);
            Assert.False(scene.end.content.activeSelf);
            Peer.Live(() => peer.Got("Revanch").Count > 0, 3);
            Peer.Live(() => Session.CurrentPlayer != Player.eType.None, 3);
        }
    }
}
