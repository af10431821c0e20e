/*
 * An entry button for one game mode. Start fills any assigned labels, showing the prize as twice
 * the bid. The button is enabled only when the player has at least bid coins and energy energy,
 * and Update repeats this check every frame. In online mode it asks Fox for the player count on
 * its layer and shows "-" until the reply arrives. A click passes the settings to Session, logs an
 * "Open Game" event, and loads the "Game" scene.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.SceneManagement;
using UnityEngine.Analytics;

using Sfs2X;
using Sfs2X.Requests;
using Sfs2X.Logging;
using Sfs2X.Entities.Data;
using Sfs2X.Core;


public class OpenGame : MonoBehaviour {

    public Session.eType typeGame;
    public int bid = 0;
    public int goals = 0;
    public int energy = 0;
    public int layer = 0;

    public TextMesh prizeText;
    public TextMesh goalsText;
    public TextMesh entryText;
    public TextMesh energyText;
    public TextMesh onlineText;
    
    public Button button;

    /// <summary>
    /// Игра из онлайна?
    /// </summary>
    public bool isOnlineMode = false;

	void Start () {
        if(prizeText != null)
        {
            // For example, a bid of 500 shows a prize of "1 000".
            prizeText.text = Loc.Get("Приз: ") + (bid * 2).ToString("# ### ##0").Trim();
        }

        if(goalsText != null)
        {
            goalsText.text = goals.ToString();
        }

        if (entryText != null)
        {
            entryText.text = bid.ToString("# ### ##0").Trim();
        }

        if(energyText != null)
        {
            energyText.text = energy.ToString();
        }

        // Disables the button when either coins or energy are short, as Update does.
        if(Stats.coins < bid || Stats.energy < energy)
        {
            button.isDisable = true;
        }
        else
        {
            button.isDisable = false;
        }

        if(isOnlineMode)
        {
            Fox.Instance.OnGetUsersCountOnlineLayer += OnGetUsersCountOnlineLayer;
            Fox.Instance.GetUsersCountOnlineLayer(layer);
            // The placeholder stays until a reply for this layer arrives.
            onlineText.text = Loc.Get("Играют: ") + "-";
        }
	}
    
    void OnGetUsersCountOnlineLayer(int layer, int count)
    {
        // Several cards can share this callback, so only a reply for this card's own layer is
        // used, and the handler detaches after it.
        if(isOnlineMode == true && this.layer == layer)
        {
            onlineText.text = Loc.Get("Играют: ") + count.ToString("# ### ##0").Trim();
            Fox.Instance.OnGetUsersCountOnlineLayer -= OnGetUsersCountOnlineLayer;
        }
    }

    void OnDestroy()
    {
        if (isOnlineMode)
        {
            // This covers the case where no reply arrived. Removing a handler that is not attached
            // is a no-op for C# delegates.
            Fox.Instance.OnGetUsersCountOnlineLayer -= OnGetUsersCountOnlineLayer;
        }
    }

    void MouseDown()
    {
        // No coins or energy are deducted here; the values are only passed to Session.
        Session.ConfigSession(typeGame, bid, goals, layer, energy);

        string eventName = "Open Game";

        Dictionary<string, object> eventParams = new Dictionary<string, object>();
        eventParams.Add("Type", typeGame.ToString());
        eventParams.Add("Prize", bid);

        Analytics.CustomEvent(eventName, eventParams);

        SceneManager.LoadScene("Game");
    }
	
	// Update is called once per frame
	void Update () {

        if (Stats.coins < bid || Stats.energy < energy)
        {
            button.isDisable = true;
        }
        else if (Stats.coins >= bid && Stats.energy >= energy)
        {
            button.isDisable = false;
        }
    }
}
