/*
 * Controls the matchmaking lobby screen by following Fox's room status. It updates the status
 * text, and once the room is active it plays the versus and coin animations and reveals the bid
 * after one second. Player2's panel is filled the first time Users.User2 reports an edit. The
 * static instance lets other objects Show or Hide the content.
 */
using UnityEngine;
using System;

public class Lobby : MonoBehaviour {

    public static Lobby instance;

    public LobbyPlayer Player1, Player2;

    public TextMesh roomStatusText;

    public GameObject content;

    public TextMesh Bid;

    public Animator VS, Coins1, Coins2;

    public GameObject Energy;
    public TextMesh EnergyBid;

    void Awake()
    {
        // The instance is set here and the content hidden before any Start runs.
        instance = GetComponent<Lobby>();
        Hide();
    }

    void Start()
    {
        Fox.Instance.OnChangeRoomStatus += ChangeRoomStatus;
        Users.User2.OnEditUser += SetUserInfo2;
    }

    void OnDestroy()
    {
        Fox.Instance.OnChangeRoomStatus -= ChangeRoomStatus;
        Users.User2.OnEditUser -= SetUserInfo2;
    }

    public void Hide()
    {
        hide();
    }

    public void Hide(float time)
    {
        // Invokes hide by its name as a string, so renaming hide silently breaks delayed hiding.
        Invoke("hide", time);
    }

    void hide()
    {
        content.SetActive(false);
        isShow = false;
    }

    /// <summary>
    /// Coins and bid stay hidden here until ChangeRoomStatus sees Active.
    /// </summary>
    public void Show()
    {
        content.SetActive(true);
        isShow = true;
        Coins1.gameObject.SetActive(false);
        Coins2.gameObject.SetActive(false);
        Bid.gameObject.SetActive(false);
    }

    void ChangeRoomStatus(RoomStatus status)
    {
        if (status == RoomStatus.None)
            roomStatusText.text = "...";
        if (status == RoomStatus.FindGame)
            roomStatusText.text = Loc.Get("Поиск игрока");
        if (status == RoomStatus.Connecting)
            roomStatusText.text = Loc.Get("Покдлючение");
        if (status == RoomStatus.Active)
        {
            roomStatusText.text = Loc.Get("Начало игры");
            Coins1.gameObject.SetActive(true);
            Coins2.gameObject.SetActive(true);
            Invoke("ShowBidText", 1f);
            Coins1.SetTrigger("revert");
            Coins2.SetTrigger("revert");
            VS.SetTrigger("find");
        }
        if (status == RoomStatus.Refuse)
            roomStatusText.text = Loc.Get("Друг отказался");
    }

    void ShowBidText()
    {
        Bid.gameObject.SetActive(true);
        // Shows double the bid, e.g. 1500 gives "3 000". Trim strips the leading spaces left by
        // unused digit groups.
        Bid.text = (Session.bidCoins * 2).ToString("# ### ##0").Trim();

        Energy.gameObject.SetActive(true);
        EnergyBid.text = "-" + Session.bidEnergy;
    }

    public bool isShow;

	void Update () {
	    
	}

    void SetUserInfo2()
    {
        Player2.SetInfo(Users.User2.Name, Users.User2.Level, Users.User2.Login);
        // Unsubscribes after the first edit, so later edits never refresh Player2.
        Users.User2.OnEditUser -= SetUserInfo2;
    }
}
