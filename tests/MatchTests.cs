/*
 * Plays a two-sided puck match built by GameScene: placing the formations, aiming and kicking with
 * the mouse, the touch menu's special shots, the turn timer, training mode, the puck zone in front
 * of a piece, goals, pieces that end in a goal, and the end screen with its rewards. Most tests
 * call Match, which clears PlayerPrefs and starts a scene, then drive it with mouse events,
 * GameScene.Kick, Engine.Run or collision messages sent by hand, and read Session.CurrentPlayer to
 * see whose turn it is. GameScene.Settle stops all motion, which lets a turn pass.
 */
using System;
using UnityEngine;
using Xunit;

public class MatchTests
{
    static GameScene Match(Session.eType type = Session.eType.vs2players, int goals = 3)
    {
        PlayerPrefs.DeleteAll();
        return new GameScene(type, goals).Start();
    }

    /// <summary>
    /// Compares to three decimals, since the positions come out of float arithmetic.
    /// </summary>
    static void AssertAt(float x, float y, Component c)
    {
        Assert.Equal(x, c.transform.localPosition.x, 3);
        Assert.Equal(y, c.transform.localPosition.y, 3);
    }

    [Fact]
    public void StartPutsSidesOnTheirSpotsAndPlayer1First()
    {
        PlayerPrefs.DeleteAll();
        // selectedPosition 2 picks Player 1's formation; the spots asserted below follow from it.
        PlayerPrefs.SetInt("selectedPosition", 2);
        // The third argument is the bid, 500; the screen shows 1000 for it.
        var scene = new GameScene(Session.eType.vs2players, 3, 500);
        Users.User1.Name = "Ann";
        scene.Start();
        Assert.Equal(Player.eType.Player1, Session.CurrentPlayer);
        Assert.Equal("Ann", scene.game.namePlayer1.text);
        Assert.Equal("Player 2", scene.game.namePlayer2.text);
        Assert.Equal("1000", scene.game.bidText.text);
        Assert.Equal("3", scene.game.goalText.text);
        AssertAt(-2.0f, 1.6f, scene.pieces1[2]);
        AssertAt(-2.0f, 0f, scene.pieces1[3]);
        AssertAt(4.5f, -1.2f, scene.pieces2[1]);
        AssertAt(2.0f, 1.0f, scene.pieces2[4]);
        Assert.Equal("Star Blue", scene.game.skin1.sprite.name);
        Assert.Equal("Star Red", scene.game.skin2.sprite.name);
        // The flare is shown on Player 1's piece and hidden on Player 2's, matching who moves
        // first.
        Assert.True(scene.pieces1[0].flare.activeSelf);
        Assert.False(scene.pieces2[0].flare.activeSelf);
    }

    [Fact]
    public void PressAimsAndReleaseKicksAwayFromTheMouse()
    {
        var scene = Match();
        var piece = scene.pieces1[3];
        Vector2 at = piece.transform.position;
        // Press on the piece, then drag one unit left while held; the aim arrow turns to 270
        // degrees and its length is 0.6 times 1/1.4.
        Engine.Mouse(at, true);
        Engine.Step();
        Engine.Mouse(at + new Vector2(-1, 0), true);
        Engine.Run(0.5f);
        Assert.True(piece.pricel.activeSelf);
        Assert.Equal(270, piece.pricel.transform.rotation.eulerAngles.z, 2);
        Assert.Equal(0.6f * (1 / 1.4f), piece.pricel.transform.localScale.y, 3);
        Engine.Mouse(at + new Vector2(-1, 0), false);
        Engine.Step();

        // One unit of drag gives power 3/1.4, about 2.14; the speed is power/3 * 110 scaled again
        // by power/3, 0.714 * 110 * 0.714, about 56.1 along +x, away from the mouse.
        float power = 1 / 1.4f * 3;
        Assert.Equal(power / 3 * 110 * (power / 3), piece.rig.velocity.x, 2);
        Assert.Equal(0, piece.rig.velocity.y, 3);
        Assert.True(Config.isKicked);

        // Hitting another piece flashes at the contact and plays the hit.
        piece.SendMessage("OnCollisionEnter2D", new Collision2D(scene.pieces1[4].GetComponent<Collider2D>(), new Vector2(-1, 0.5f)));
        // The collision message is sent by hand with a contact point; the flare moves there and
        // the hit sound plays loud on the next step.
        Assert.Equal(new Vector3(-1, 0.5f, 0), Flare.Instance.transform.position);
        Assert.Contains("play", Flare.Instance.anim.triggers);
        Engine.Step();
        Assert.Contains(Sound.Instance.playSounds, p => p.nameSound == "Player" && p.aus.volume > 0.5f);

        // A stronger team adds its force.
        scene = Match();
        // This team adds 40 before the second scaling: (78.6 + 40) * 0.714, about 84.7, upward for
        // a downward drag.
        Users.User1.Team = new Team("Star Blue", 1, 1, 3);
        scene.pieces1[3].SetTeam();
        GameScene.Kick(scene.pieces1[3], new Vector2(0, -1));
        Assert.Equal((power / 3 * 110 + 40) * (power / 3), scene.pieces1[3].rig.velocity.y, 2);
    }

    [Fact]
    public void ReleaseInsideTheDeadZoneIsNoShot()
    {
        var scene = Match();
        // A drag of 0.3 units falls inside the dead zone: no velocity, no kicked flag, and the
        // arrow stays hidden.
        GameScene.Kick(scene.pieces1[3], new Vector2(-0.3f, 0));
        Assert.Equal(Vector2.zero, scene.pieces1[3].rig.velocity);
        Assert.False(Config.isKicked);
        Assert.False(scene.pieces1[3].pricel.activeSelf);
    }

    [Fact]
    public void TouchMenuGivesReverseAndMegaShots()
    {
        var scene = Match();
        var piece = scene.pieces1[3];
        // A click with no drag opens the touch menu at the piece, turns layer 0 off while it is
        // open, and shows 3 uses left.
        Host.Click(piece.transform.position);
        Assert.Equal("show", scene.touchMenu.anim.triggers[0]);
        AssertAt(piece.transform.position.x, piece.transform.position.y, scene.touchMenu);
        Assert.False(Config.GetActiveLayer(0));
        Assert.Equal("3", scene.touchMenu.countText.text);

        // Choosing reverse turns layer 0 back on; the next kick goes toward the drag, -56.1 on x,
        // and the flag clears after that one kick.
        Host.Click(scene.touchMenu.revertObj.transform.position);
        Assert.True(piece.isRevertShot);
        Assert.True(Config.GetActiveLayer(0));
        GameScene.Kick(piece, new Vector2(-1, 0));
        float power = 1 / 1.4f * 3;
        Assert.Equal(-power / 3 * 110 * (power / 3), piece.rig.velocity.x, 2);
        Assert.False(piece.isRevertShot);

        // Settling passes the turn to Player 2, whose piece takes the mega shot: 50 is added
        // before scaling, (78.6 + 50) * 0.714, about 91.8.
        GameScene.Settle();
        Assert.Equal(Player.eType.Player2, Session.CurrentPlayer);
        var other = scene.pieces2[3];
        Host.Click(other.transform.position);
        Host.Click(scene.touchMenu.forceObj.transform.position);
        Assert.True(other.isMegaShot);
        GameScene.Kick(other, new Vector2(0, -1));
        Assert.Equal((power / 3 * 110 + 50) * (power / 3), other.rig.velocity.y, 2);
        // After these shots the first count still reads 3 and the second 2.
        Assert.Equal(3, scene.touchMenu.count1);
        Assert.Equal(2, scene.touchMenu.count2);
    }

    [Fact]
    public void TurnPassesAtTimeOutOrOnceEverythingStops()
    {
        var scene = Match();
        // A turn lasts ten seconds: after 4 s the bar is at 1 - 4/10 = 0.6, and by 10.1 s the turn
        // has passed with Player 2's bar full.
        Engine.Run(4);
        Assert.Equal(0.6f, scene.game.time1.localScale.x, 1);
        Engine.Run(6.1f);
        Assert.Equal(Player.eType.Player2, Session.CurrentPlayer);
        Assert.Equal(1, scene.game.time2.localScale.x, 1);

        GameScene.Kick(scene.pieces2[0], new Vector2(1, 0));
        // While the kicked piece still moves the turn is held; Settle stops it and hands the turn
        // back.
        Engine.Run(0.5f);
        Assert.Equal(Player.eType.Player2, Session.CurrentPlayer);
        GameScene.Settle();
        Assert.Equal(Player.eType.Player1, Session.CurrentPlayer);
        Assert.Equal(Vector2.zero, scene.pieces2[0].rig.velocity);
        Assert.False(Config.isKicked);
    }

    [Fact]
    public void TrainingGivesTheSecondSideNoInput()
    {
        // In training the second side's turn still comes after the timeout, but kicks for it do
        // nothing, and after its own ten seconds the turn returns to Player 1.
        var scene = Match(Session.eType.trening);
        Engine.Run(10.1f);
        Assert.Equal(Player.eType.Player2, Session.CurrentPlayer);
        GameScene.Kick(scene.pieces2[3], new Vector2(1, 0));
        Assert.Equal(Vector2.zero, scene.pieces2[3].rig.velocity);
        Engine.Run(10);
        Assert.Equal(Player.eType.Player1, Session.CurrentPlayer);
    }

    [Fact]
    public void PuckInAWaitingPiecesZoneGivesItThePuck()
    {
        var scene = Match();
        var piece = scene.pieces2[3];
        var zone = piece.zoneShaiba;
        var puck = scene.puck.GetComponent<Collider2D>();
        // The puck sits 0.6 units left of the piece; the zone must also see the piece's own
        // collider before it reports the puck.
        scene.puck.transform.localPosition = piece.transform.localPosition + new Vector3(-0.6f, 0, 0);
        zone.SendMessage("OnTriggerStay2D", piece.GetComponent<Collider2D>());
        zone.SendMessage("OnTriggerStay2D", puck);
        Assert.True(zone.IsShaibaInZone());

        // A border, a goal or another piece near the centre spoils the zone.
        zone.SendMessage("OnTriggerStay2D", scene.border);
        Assert.False(zone.IsShaibaInZone());
        zone.SendMessage("OnTriggerExit2D", scene.border);
        zone.SendMessage("OnTriggerStay2D", scene.pieces2[4].GetComponent<Collider2D>());
        // Another piece of the same side one unit above the centre also spoils the zone.
        scene.pieces2[4].transform.localPosition = piece.transform.localPosition + new Vector3(0, 1, 0);
        Assert.False(zone.IsShaibaInZone());
        zone.SendMessage("OnTriggerExit2D", scene.pieces2[4].GetComponent<Collider2D>());

        // When Player 1's time runs out the turn passes with the puck still in the zone, so the
        // piece is marked and the zone shows.
        Engine.Run(10.1f);
        Assert.Equal(Player.eType.Player2, Session.CurrentPlayer);
        Assert.True(piece.isShaibaInZone);
        Assert.Contains("Show", zone.anim.triggers);

        // The piece holds the puck ahead of it while aiming, and shoots at full power.
        Vector2 at = piece.transform.position;
        Engine.Mouse(at, true);
        Engine.Step();
        Engine.Mouse(at + new Vector2(-0.5f, 0), true);
        Engine.Run(0.3f);
        // Dragging half a unit left holds the puck 0.8 units to the right of the piece, away from
        // the mouse.
        Assert.Equal(at.x + 0.8f, scene.puck.transform.position.x, 3);
        Engine.Mouse(at + new Vector2(-0.5f, 0), false);
        Engine.Step();
        // 110 is the base speed with no power/3 scaling, even with this short drag.
        Assert.Equal(110, piece.rig.velocity.x, 2);

        // Player 2's time runs out with the puck in a zone of each side: only Player 1's piece takes it.
        scene = Match();
        // Waits out Player 1's turn first, so the next timeout is Player 2's.
        Engine.Run(10.1f);
        puck = scene.puck.GetComponent<Collider2D>();
        scene.pieces1[3].zoneShaiba.SendMessage("OnTriggerStay2D", puck);
        scene.pieces2[3].zoneShaiba.SendMessage("OnTriggerStay2D", puck);
        Engine.Run(10.1f);
        Assert.Equal(Player.eType.Player1, Session.CurrentPlayer);
        Assert.True(scene.pieces1[3].isShaibaInZone);
        Assert.False(scene.pieces2[3].isShaibaInZone);
    }

    [Fact]
    public void GoalScoresReturnsPiecesAndConcedingSideMovesNext()
    {
        var scene = Match();
        var piece = scene.pieces1[3];
        piece.transform.localPosition = new Vector3(3, 2, 0);
        int exp = Stats.totalExp, goals = Stats.countGoals;
        // The puck entering the right goal scores for Player 1: 3 experience, one goal counted,
        // the turn taken from both sides and the goal banner on.
        scene.puck.SendMessage("OnTriggerEnter2D", scene.rightGoal.GetComponent<Collider2D>());
        Assert.Equal("1", scene.game.score1.text);
        Assert.Equal(0, scene.game.Score2);
        Assert.Equal(exp + 3, Stats.totalExp);
        Assert.Equal(goals + 1, Stats.countGoals);
        Assert.Equal(Player.eType.None, Session.CurrentPlayer);
        Assert.True(scene.game.GoalObj2.activeSelf);

        // A second trigger while the goal plays out counts nothing.
        scene.puck.SendMessage("OnTriggerEnter2D", scene.leftGoal.GetComponent<Collider2D>());
        Assert.Equal(0, scene.game.Score2);

        // After 5.6 s the pieces are back on their start spots and the banner is off; a second
        // later the side that conceded, Player 2, moves.
        Engine.Run(5.6f);
        AssertAt(-2.0f, 1.0f, piece);
        Assert.False(scene.game.GoalObj2.activeSelf);
        Engine.Run(1);
        Assert.Equal(Player.eType.Player2, Session.CurrentPlayer);

        // The same for the left goal: Player 2 scores and Player 1 moves 6.1 s later.
        scene.puck.SendMessage("OnTriggerEnter2D", scene.leftGoal.GetComponent<Collider2D>());
        Assert.Equal("1", scene.game.score2.text);
        Engine.Run(6.1f);
        Assert.Equal(Player.eType.Player1, Session.CurrentPlayer);
    }

    [Fact]
    public void PieceInTheOtherGoalIsParkedForThreeTurns()
    {
        var scene = Match();
        var piece = scene.pieces1[4];
        var collider = piece.GetComponent<Collider2D>();
        // The piece is kicked so it is mid-move, then put inside the right goal and stopped before
        // the trigger fires.
        GameScene.Kick(piece, new Vector2(-1, 0));
        Engine.Step();
        piece.transform.localPosition = new Vector3(7.3f, 0, 0);
        piece.rig.velocity = Vector2.zero;
        scene.rightGoal.SendMessage("OnTriggerEnter2D", collider);
        Engine.Run(0.1f);
        // In the other side's goal the piece is parked for three turns, the teleport animation
        // starts, and the turn is held until Teleported and Settle.
        Assert.Equal(3, piece.isFoul);
        Assert.Contains("teleport", piece.GetComponent<Animator>().triggers);
        Assert.Equal(Player.eType.Player1, Session.CurrentPlayer);
        GameScene.Teleported(piece, scene.rightGoal);
        // Teleported with the goal puts the piece at the parking spot (-5, 3.2).
        AssertAt(-5, 3.2f, piece);
        GameScene.Settle();
        Assert.Equal(Player.eType.Player2, Session.CurrentPlayer);

        // A parked piece takes no input.
        Engine.Run(10);
        // Ten seconds bring Player 1's turn back, yet the parked piece still ignores a kick.
        GameScene.Kick(piece, new Vector2(-1, 0));
        Assert.Equal(Vector2.zero, piece.rig.velocity);

        foreach (var turn in new[] { scene.pieces1[0], scene.pieces2[0], scene.pieces1[1] })
        {
            // Waits out the other side's turn when the listed piece is not the one to move; the
            // three kicks count isFoul down from 3 to 0.
            if (Session.CurrentPlayer != turn.type) Engine.Run(14);
            GameScene.Kick(turn, new Vector2(0, 1));
            GameScene.Settle();
        }
        Assert.Equal(0, piece.isFoul);
        // Teleported without a goal brings it back onto Player 1's half, at x < 0 and y at most
        // 2.5.
        GameScene.Teleported(piece);
        Assert.True(piece.transform.localPosition.x < 0);
        Assert.True(piece.transform.localPosition.y <= 2.5f);
    }

    [Fact]
    public void PieceInItsOwnGoalIsTeleportedToAFreeSpot()
    {
        var scene = Match();
        var piece = scene.pieces1[0];
        var collider = piece.GetComponent<Collider2D>();
        GameScene.Kick(piece, new Vector2(1, 0));
        Engine.Step();
        piece.transform.localPosition = new Vector3(-7.3f, 0, 0);
        piece.rig.velocity = Vector2.zero;
        scene.leftGoal.SendMessage("OnTriggerEnter2D", collider);
        Engine.Run(0.1f);
        // In its own goal the piece is not parked: one teleport spot is queued and Teleported uses
        // it up.
        Assert.Single(scene.game.teleportPositions);
        Assert.Equal(0, piece.isFoul);
        GameScene.Teleported(piece, scene.leftGoal);
        Assert.Empty(scene.game.teleportPositions);
        Vector2 spot = piece.transform.position;
        // The spot lies within ±6.8 on x and at least 1.2 from every other body.
        Assert.InRange(spot.x, -6.8f, 6.8f);
        foreach (var rb in scene.game.rigidBodys)
            if (rb.gameObject != piece.gameObject) Assert.True(Vector2.Distance(rb.transform.position, spot) >= 1.2f);
        GameScene.Settle();
        Assert.Equal(Player.eType.Player2, Session.CurrentPlayer);
    }

    [Fact]
    public void ReachingTheGoalsWinsWithRewards()
    {
        PlayerPrefs.DeleteAll();
        // Sets the starting coins, energy and experience, then reloads Stats so they take effect.
        PlayerPrefs.SetInt("coins", 1000);
        PlayerPrefs.SetInt("energy", 5);
        PlayerPrefs.SetInt("totalExp", 45);
        Stats.ReloadStats();
        int levelUp = -1;
        Action<int> onLevel = level => levelUp = level;
        Stats.OnLevelUp += onLevel;
        // A match to one goal ends with the first goal; the end screen is up after 5.1 s.
        var scene = new GameScene(Session.eType.vs2players, 1).Start();
        scene.puck.SendMessage("OnTriggerEnter2D", scene.rightGoal.GetComponent<Collider2D>());
        Engine.Run(5.1f);
        Stats.OnLevelUp -= onLevel;
        Assert.True(scene.end.content.activeSelf);
        Assert.Equal("Вы выиграли! :)", scene.end.winText.text);
        Assert.Equal("200", scene.end.Bid.text);
        Assert.Equal("+1", scene.end.energyCount.text);
        // Coins go from 1000 to 1100, energy shows +1 and stays 5, experience goes from 45 to 58,
        // the 3 for the goal included, and one game and one win are counted; the level reaches 1.
        Assert.Equal((1100, 5, 58, 1, 1), (Stats.coins, Stats.energy, Stats.totalExp, Stats.countGames, Stats.countWins));
        Assert.Equal(1, levelUp);
        Assert.Equal(Player.eType.None, Session.CurrentPlayer);
        Assert.True(Session.isEndGame);
        Engine.Run(1.1f);
        // The coin animation is triggered a second later.
        Assert.Contains("money", scene.end.Coins1.triggers);

        // On one device one request starts the rematch.
        Host.Click(scene.end.revanch.transform.position);
        Assert.False(scene.end.content.activeSelf);
        Assert.False(Session.isEndGame);
    }

    [Fact]
    public void ConcedingTheGoalsOrLeavingLoses()
    {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("coins", 1000);
        PlayerPrefs.SetInt("energy", 5);
        var scene = new GameScene(Session.eType.vs2players, 1).Start();
        // Conceding leaves Stats at 900 coins, 4 energy and 6 experience, with one game and no
        // win.
        scene.puck.SendMessage("OnTriggerEnter2D", scene.leftGoal.GetComponent<Collider2D>());
        Engine.Run(5.1f);
        Assert.Equal("Вы проиграли! :(", scene.end.winText.text);
        Assert.Equal("-1", scene.end.energyCount.text);
        Assert.Equal((900, 4, 6, 1, 0), (Stats.coins, Stats.energy, Stats.totalExp, Stats.countGames, Stats.countWins));

        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("coins", 1000);
        PlayerPrefs.SetInt("energy", 5);
        scene = new GameScene(Session.eType.vs2players, 3);
        // LeaveGame is added before Start so it is part of the scene as built; DestroyWin points
        // at the scene's Menu object.
        var leave = scene.Add<LeaveGame>("Leave", typeof(Button), typeof(BoxCollider2D));
        leave.transform.localPosition = new Vector3(-8, 4, 0);
        leave.DestroyWin = scene.Obj("Menu");
        scene.Start();
        Host.Click(leave.transform.position);
        Assert.Equal("Вы проиграли! :(", scene.end.winText.text);
        // Leaving counts as a loss with the same coin and energy cost.
        Assert.Equal((900, 4, 1), (Stats.coins, Stats.energy, Stats.countGames));
        // The Menu object is destroyed, which Unity's equality reports as null, and after leaving
        // the rematch button is hidden.
        Assert.True(leave.DestroyWin == null);
        Assert.False(scene.end.revanch.gameObject.activeSelf);
    }
}
