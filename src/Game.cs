/*
 * Runs a match turn by turn. Start gathers the scene's bodies and players, starts the session for
 * the chosen mode and fills in names and skins. Each frame Update checks whether all bodies have
 * stopped after a kick; if so it counts down fouls, teleports players out of the crease or parks
 * them, and otherwise ends the turn, also ending it on timeout and clearing stuck flags. Goal
 * scores, shows the goal and, through Invoke, calls GoalEnd after 5 s and then EndTurnOnGoal after
 * one more second. Turn state lives in Config and Session, and every change a peer must see is
 * sent through Net.AddSystemData.
 */
using System.Collections.Generic;
using System.Linq;

using Sfs2X.Entities.Data;

using UnityEngine;

public class Game : MonoBehaviour
{
	public static Game Instance;

	public List<Rigidbody2D> rigidBodys;
	public List<Player> players;
	/// <summary>
	/// Each teleport target is added here; while it holds entries Update starts no new teleports
	/// and keeps switchTurn true.
	/// </summary>
	public List<Vector2> teleportPositions = new List<Vector2>();

	public Shaiba shaiba;

	public TextMesh namePlayer1;
	public TextMesh namePlayer2;
	public TextMesh levelPlayer1;
	public TextMesh levelPlayer2;
	public SpriteRenderer photoPlayer1;
	public SpriteRenderer photoPlayer2;
	public TextMesh score1;
	public TextMesh score2;

	/// <summary>
	/// The setters refresh the score text, so always assign through Score1 and Score2.
	/// </summary>
	int score1Num;
	public int Score1
	{
		get { return score1Num; }
		set
		{
			score1Num = value;
			score1.text = score1Num.ToString();
		}
	}

	int score2Num;
	public int Score2
	{
		get { return score2Num; }
		set
		{
			score2Num = value;
			score2.text = score2Num.ToString();
		}
	}

	public TextMesh bidText;
	public TextMesh goalText;

	public bool isGoal;
	public GameObject GoalObj;
	public GameObject GoalObj1;
	public GameObject GoalObj2;

	public SpriteRenderer skin1;
	public SpriteRenderer skin2;

	public Transform time1;
	public Transform time2;

	float timeTurn;
	float timeFixedTurn;

	Player.eType currentPlayer;
	Player.eType nextPlayer;

	/// <summary>
	/// Scans a grid over the field in steps of radius / 2 and teleports to the first point farther
	/// than radius from every body; with radius 1.2 the step is 0.6.
	/// </summary>
	public void Teleport(Player player, float radius, bool left, bool right)
	{
		float maxY = 2.5f;
		float minY = -2.5f;

		float minX = -6.8f;
		float maxX = 6.8f;

		if (left)
		{
			// Left scan: columns run from x = -6.8 upward, each from y = -2.5 upward.
			for (float x = minX; x <= maxX; x += radius / 2f)
			{
				for (float y = minY; y <= maxY; y += radius / 2f)
				{
					bool isZone = true;

					foreach (Rigidbody2D rb in rigidBodys)
					{
						// The Vector3 converts to Vector2, so only x and y count in the distance.
						if (Vector2.Distance(rb.transform.localPosition, new Vector3(x, y, player.transform.localPosition.z)) < radius)
						{
							isZone = false;
						}
					}

					if (isZone)
					{
						// break leaves only the y loop, so later columns can also find free
						// points; this flag lets only the first trigger a teleport.
						if (!player.isAnimTeleportCheck)
						{
							player.GetComponent<Animator>().SetTrigger("teleport");
							player.isAnimTeleportCheck = true;

							Vector3 tpos = new Vector3(x, y, player.transform.localPosition.z);
							player.teleportPos = tpos;
							teleportPositions.Add(tpos);

							SFSObject dataO = new SFSObject();
							dataO.PutUtfString("CMD", "Teleport");
							dataO.PutUtfString("ID", player.GetComponent<NetObject>().SendID);
							dataO.PutFloat("Pos_X", tpos.x);
							dataO.PutFloat("Pos_Y", tpos.y);
							Net.AddSystemData(dataO);
						}

						break;
					}
				}
			}
		}

		if (right)
		{
			// Right scan runs columns from x = 6.8 downward, so the first free point is near the
			// right edge.
			for (float x = maxX; x >= minX; x -= radius / 2f)
			{
				for (float y = minY; y <= maxY; y += radius / 2f)
				{
					bool isZone = true;

					foreach (Rigidbody2D rb in rigidBodys)
					{
						if (Vector2.Distance(rb.transform.localPosition, new Vector3(x, y, player.transform.localPosition.z)) < radius)
						{
							isZone = false;
						}
					}

					if (isZone)
					{
						if (!player.isAnimTeleportCheck)
						{
							player.GetComponent<Animator>().SetTrigger("teleport");
							player.isAnimTeleportCheck = true;

							Vector3 tpos = new Vector3(x, y, player.transform.localPosition.z);
							player.teleportPos = tpos;
							teleportPositions.Add(tpos);

							SFSObject dataO = new SFSObject();
							dataO.PutUtfString("CMD", "Teleport");
							dataO.PutUtfString("ID", player.GetComponent<NetObject>().SendID);
							dataO.PutFloat("Pos_X", tpos.x);
							dataO.PutFloat("Pos_Y", tpos.y);
							Net.AddSystemData(dataO);
						}

						break;
					}
				}
			}
		}
	}
	public float timeTurnToResest;
	/// <summary>
	/// timeTurn is the absolute deadline and timeFixedTurn the duration that Update divides by to
	/// size the bars; both bars start empty.
	/// </summary>
	public void SetTime(float time)
	{
		timeTurn = Time.time + time;
		timeFixedTurn = time;

		time1.localScale = new Vector3(0f, time1.localScale.y, time1.localScale.z);
		time2.localScale = new Vector3(0f, time2.localScale.y, time2.localScale.z);
	}

	public void SetTimeToResetTurn()
	{
		// Gives 20 s past the deadline before Update clears a stuck kick or motion flag.
		timeTurnToResest = timeTurn + 20;
	}
	public void SetShaibaToRigidbody()
	{
		shaiba.SetRigidBody();
	}

	public void ClearZone()
	{
		foreach (Player player in players)
		{
			player.zoneShaiba.Clear();
		}
	}

	public void SetSkins()
	{
		skin1.sprite = SkinCache.instance.GetSkin(Users.User1.Team.Name);
		skin2.sprite = SkinCache.instance.GetSkin(Users.User2.Team.Name);
	}

	private void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		// Every Rigidbody2D in the scene, puck included; Update judges motion over all of them.
		rigidBodys = FindObjectsOfType<Rigidbody2D>().ToList();
		players = FindObjectsOfType<Player>().ToList();
		shaiba = FindObjectOfType<Shaiba>();

		namePlayer1.text = Users.User1.Name;
		namePlayer2.text = Users.User2.Name;

		Session.Instance.CreateGame(Session.layer, Session.bidCoins, Session.goals);

		if (Session.InstanceType == Session.eType.blitz)
		{
			Lobby.instance.Show();
		}

		if (Session.InstanceType == Session.eType.vs2players || Session.InstanceType == Session.eType.trening)
		{
			Session.StartGame(Player.eType.Player1);
			Sound.Instance.PlaySound("Stadion", 0.18f, true, false);
		}

		foreach (Player player in players)
		{
			player.SetTeam();
		}

		SetSkins();

		bidText.text = (Session.bidCoins * 2).ToString();
		goalText.text = Session.goals.ToString();

		// Unsubscribed in OnDestroy so the handler doesn't outlive this object.
		Users.User2.OnEditUser += OnUser2EditInfo;

		if (Users.User1.Photo != null)
		{
			photoPlayer1.sprite = Users.User1.Photo;
		}

		Config.isKicked = false;
		Config.isMotion = false;
		Config.isResetFouls = false;
	}

	void OnDestroy()
	{
		Users.User2.OnEditUser -= OnUser2EditInfo;
	}

	void OnUser2EditInfo()
	{
		namePlayer2.text = Users.User2.Name;

		if (Users.User2.Photo != null)
		{
			photoPlayer2.sprite = Users.User2.Photo;
		}
	}

	public bool isMotionConfig;
	public bool iskickedConfig;
	public bool isFindVelConfig;
	public Player.eType isPlayerCurrent;

	public bool isPlayerInVorota;

	public bool isDebug;
	public TextMesh debuText; 

	void Update()
	{
		bool isBodyMoving = false;

		// Slow drift is zeroed: (0.05, 0.08) becomes zero and counts as stopped, while (0.05, 0.2)
		// is kept and counts as moving.
		foreach (Rigidbody2D rb in rigidBodys)
		{
			if (Mathf.Abs(rb.velocity.x) < 0.1f)
			{
				if (Mathf.Abs(rb.velocity.y) < 0.1f)
				{
					rb.velocity = Vector2.zero;
				}
			}

			if (Mathf.Abs(rb.velocity.x) > 0f || Mathf.Abs(rb.velocity.y) > 0f)
			{
				isBodyMoving = true;
				// Latched here; only turn resets and the timed clear at the end of Update set it
				// false.
				Config.isMotion = true;
			}
		}

		isMotionConfig = Config.isMotion;
		iskickedConfig = Config.isKicked;
		isFindVelConfig = isBodyMoving;
		isPlayerCurrent = Session.CurrentPlayer;

		if (isDebug)
		{
			debuText.text = "isMotion: " + isMotionConfig + " | isKicked: " + iskickedConfig + " | findVel: " + isFindVelConfig + " | CurretnPlayer: " +isPlayerCurrent;
		}

		bool switchTurn = false;

		// A turn has ended when motion happened, a kick happened, every body is still and the
		// local side holds the move.
		if (Config.isMotion && !isBodyMoving && Config.isKicked && Session.GetTryMove())
		{
			if (!isGoal)
			{
				// These conditions hold over several frames until the turn switches, so
				// isResetFouls makes fouls count down once per turn.
				if (!Config.isResetFouls)
				{
					Config.isResetFouls = true;
					foreach (Player player in players)
					{
						// Parking sets isFoul to 3, so the player is freed after three such turn
						// ends; isUnParking marks it for release.
						if (player.isFoul > 0 && !player.isAnimTeleportCheck)
						{
							player.isFoul--;

							if (player.isFoul == 0)
							{
								player.isUnParking = true;
							}

							SFSObject dataO = new SFSObject();
							dataO.PutUtfString("CMD", "IsFoulCount");
							dataO.PutUtfString("ID", player.GetComponent<NetObject>().SendID);
							dataO.PutInt("isFoul", player.isFoul);
							Net.AddSystemData(dataO);
						}
					}
				}

				foreach (Player player in players)
				{
					// Only one release per frame can teleport, since Teleport adds to
					// teleportPositions; Player1 searches from the left, Player2 from the right.
					if (teleportPositions.Count == 0 && player.isUnParking && player.isFoul == 0 && !player.isAnimTeleportCheck)
					{
						switchTurn = true;

						if (player.type == Player.eType.Player1)
						{
							ParkingFines.Instance.UnParking(player);
							Teleport(player, 1.2f, true, false);
							player.isUnParking = false;
						}

						if (player.type == Player.eType.Player2)
						{
							ParkingFines.Instance.UnParking(player);
							Teleport(player, 1.2f, false, true);
							player.isUnParking = false;
						}
					}
				}

				switchTurn = teleportPositions.Count > 0 || switchTurn;

				foreach (Player player in players)
				{
					if (player.inVorota || player.isAnimTeleport)
					{
						switchTurn = true;
						if (teleportPositions.Count == 0 && !player.isAnimTeleportCheck)
						{
							// && binds tighter than ||: a player in its own goal (Player1 left,
							// Player2 right) is teleported out, and one in the opponent's goal is
							// parked for three turns.
							if (player.type == Player.eType.Player1 && player.leftVorota || player.type == Player.eType.Player2 && player.rightVorota)
							{
								Teleport(player, 1.2f, player.leftVorota, player.rightVorota);
							}
							else if (player.type == Player.eType.Player1 && player.rightVorota || player.type == Player.eType.Player2 && player.leftVorota)
							{
								if (!player.isAnimTeleportCheck)
								{
									ParkingFines.Instance.Parking(player);
									player.isFoul = 3;
									switchTurn = true;
								}
							}
						}
					}
				}
			}
		}

		// The normal turn end; a pending teleport or parking sets switchTurn and holds the turn.
		if (Config.isMotion && !isBodyMoving && Config.isKicked && Session.GetTryMove() && !isGoal && !switchTurn)
		{
			print("End Turn");
			SwitchPlayer();
		}

		//-----------Timer--------------
		if (timeTurn >= Time.time && !Config.isKicked)
		{
			// Fraction of the turn left: 12 s remaining of 30 gives a bar at 0.4 width.
			float f = (timeTurn - Time.time) / (timeFixedTurn);

			if (f < 0f)
			{
				f = 0f;
			}

			if (f > 1f)
			{
				f = 1f;
			}

			if (Session.CurrentPlayer == Player.eType.Player1)
			{
				time1.localScale = new Vector3(f, time1.localScale.y, time1.localScale.z);
			}

			if (Session.CurrentPlayer == Player.eType.Player2)
			{
				time2.localScale = new Vector3(f, time2.localScale.y, time2.localScale.z);
			}
		}

		// Timeout: no kick and no motion before the deadline passes.
		if (!Config.isKicked && Session.GetTryMove() && !isGoal && !switchTurn && !Config.isMotion && Time.time > timeTurn)
		{
			print("End Turn Exit Time");
			SwitchPlayer();
		}

		// Clears a kick flag that stayed set without motion once timeTurnToResest passes.
		if (Config.isKicked && Session.GetTryMove() && !isGoal && !switchTurn && !Config.isMotion && !isBodyMoving && Time.time > timeTurnToResest)
		{
			Config.isKicked = false;
		}

		// Likewise clears a motion flag left set without a kick.
		if (!Config.isKicked && Session.GetTryMove() && !isGoal && !switchTurn && Config.isMotion && !isBodyMoving && Time.time > timeTurnToResest)
		{
			Config.isMotion = false;
		}
	}

	public void SwitchPlayer()
	{
		// Order matters: flags and velocities reset, the puck's body restored and selections
		// cleared before the puck zones are checked.
		Config.ResetTurnParams();
		SetShaibaToRigidbody();

		foreach (Player player in players)
		{
			player.Deselect();
		}

		SFSObject dataO = new SFSObject();
		dataO.PutUtfString("CMD", "DeselectPlayers");
		Net.AddSystemData(dataO);

		foreach (Player player in players)
		{
			// Every piece of the waiting side with the puck in its zone gets it; the turn switches
			// once, after all of them.
			if (player.type != Session.CurrentPlayer && player.zoneShaiba.IsShaibaInZone())
			{
				player.isShaibaInZone = true;
				player.zoneShaiba.Show();
				dataO = new SFSObject();
				dataO.PutUtfString("CMD", "ShaibaInZone");
				dataO.PutUtfString("ID", player.GetComponent<NetObject>().SendID);
				Net.AddSystemData(dataO);
			}
		}

		Session.SwitchPlayer();
	}

	public void Goal(bool player1, bool player2)
	{
		// isGoal blocks every turn-ending branch in Update until EndTurnOnGoal clears it.
		isGoal = true;

		if (player1)
		{
			Score1++;
		}

		if (player2)
		{
			Score2++;
		}

		currentPlayer = Session.CurrentPlayer;

		// Only the side holding the move sends the goal, picks the next player and updates stats;
		// the side that conceded moves next.
		if (Session.GetTryMove())
		{
			if (Session.IsOnlineMode())
			{
				SFSObject dataO = new SFSObject();
				dataO.PutUtfString("CMD", "Goal");
				dataO.PutBool("player1", player1);
				dataO.PutBool("player2", player2);
				Net.AddSystemData(dataO);
			}

			if (player2)
			{
				nextPlayer = Player.eType.Player1;
				Stats.AddExp(1);
			}

			if (player1)
			{
				nextPlayer = Player.eType.Player2;
				Stats.countGoals++;
				Stats.AddExp(3);
			}

			print("NextPlayer Goal: " + nextPlayer);
			// None holds all moves until EndTurnOnGoal hands the turn on.
			Session.CurrentPlayer = Player.eType.None;
		}

		Sound.Instance.PlaySound("Goal", 0.7f, false, false);
		// showGoal runs at 1 s and GoalEnd at 5 s; GoalEnd schedules EndTurnOnGoal a second later.
		Invoke("GoalEnd", 5f);
		Invoke("showGoal", 1f);

		if (player1)
		{
			GoalObj2.SetActive(true);
		}

		if (player2)
		{
			GoalObj1.SetActive(true);
		}
	}

	void showGoal()
	{
		GoalObj.SetActive(true);
	}

	public void GoalEnd()
	{
		foreach (Rigidbody2D rb in rigidBodys)
		{
			rb.velocity = Vector2.zero;

			// Only bodies carrying a BluePrint slide home; the others just stop.
			if (rb.GetComponent<BluePrint>() != null )
			{
				rb.GetComponent<BluePrint>().SetToBluePrintPosition();
			}
		}

		foreach (Player player in players)
		{
			// Fouls are cleared on both sides and the counts sent so the peer matches.
			player.isFoul = 0;
			ParkingFines.Instance.UnParking(player);

			SFSObject dataO = new SFSObject();
			dataO.PutUtfString("CMD", "IsFoulCount");
			dataO.PutUtfString("ID", player.GetComponent<NetObject>().SendID);
			dataO.PutInt("isFoul", player.isFoul);
			Net.AddSystemData(dataO);
		}

		GoalObj.SetActive(false);
		GoalObj1.SetActive(false);
		GoalObj2.SetActive(false);

		if (Score2 >= Session.goals)
		{
			SetLose();
		}

		if (Score1 >= Session.goals)
		{
			SetWin();
		}

		// Once Session.isEndGame is set no side gets the turn; otherwise play resumes a second
		// later.
		if (!Session.isEndGame)
		{
			Invoke("EndTurnOnGoal", 1f);
		}
		else
		{
			Session.SwitchPlayer(Player.eType.None);
		}
	}

	void EndTurnOnGoal()
	{
		print("End Turn On Goal");
		isGoal = false;
		Config.isMotion = false;
		Config.isKicked = false;

		Sound.Instance.PlaySound("Whistle", 0.5f, false, false);

		// Only the side that held the move when the goal fell performs the switch, so the two
		// peers don't both switch.
		if (Session.GetTryMove(currentPlayer))
		{
			Session.SwitchPlayer(nextPlayer, currentPlayer, true);

			foreach (Player player in players)
			{
				player.Deselect();
			}
		}
	}

	/// <summary>
	/// Resets scores and pieces, then reuses EndTurnOnGoal, which hands the first move on using
	/// currentPlayer and nextPlayer from the last goal.
	/// </summary>
	public void Revanch()
	{
		Score1 = 0;
		Score2 = 0;

		foreach (Rigidbody2D rb in rigidBodys)
		{
			rb.velocity = Vector2.zero;

			if (rb.GetComponent<BluePrint>() != null)
			{
				rb.GetComponent<BluePrint>().SetToBluePrintPosition();
			}
		}

		Session.isEndGame = false;
		EndTurnOnGoal();
	}

	public void SetWin(bool userLeave = false)
	{
		print("Вы выиграли");
		Session.EndGame();
		EndLevel.Instance.Show(EndLevel.eType.Win, userLeave);

		Stats.countGames++;
		Stats.countWins++;
		Stats.AddExp(10);
		// A win adds the single bid to coins; SetLose takes off the bid in coins and in energy.
		Stats.coins += Session.bidCoins;
	}

	public void SetLose(bool userLeave = false)
	{
		print("Вы проиграли");
		Session.EndGame();
		Stats.countGames++;
		Stats.AddExp(5);
		Stats.energy -= Session.bidEnergy;
		Stats.coins -= Session.bidCoins;
		EndLevel.Instance.Show(EndLevel.eType.Lose, userLeave);
	}

}
