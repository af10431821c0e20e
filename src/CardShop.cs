/*
 * A shop card that sells and then selects either a team or a position. Start builds the display: a
 * team's price is recomputed from its stats unless the card is free, and stored purchase and
 * selection flags pick the button label and sprite. Clicks go through two stages. The first click
 * buys the item by deducting coins and saving a "buyTeam_" or "buyPosition_" flag. A later click
 * selects it and saves the choice to Prefs. Update reads the saved selection every frame, so
 * selecting one card makes every other bought card of the same type switch back to "select".
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.Analytics;

public class CardShop : MonoBehaviour
{
    /// <summary>
    /// With None, Start shows the inspector cost and a buy label, and a purchase deducts coins and
    /// sets isBuy but writes no Prefs flag.
    /// </summary>
    public enum eType
    {
        None,
        Team,
        Position,
    }
    public eType type;
    /// <summary>
    /// For Team cards this value is replaced in Start, so the inspector value only matters for the
    /// first affordability check and for None and Position cards.
    /// </summary>
    public int cost;

    [System.Serializable]
    public class team
    {
        public string Name;
        public int Aim = 1;
        public int Time = 1;
        public int Force = 1;

        public GameObject[] aims = null;
        public GameObject[] times = null;
        public GameObject[] forces = null;
        public SpriteRenderer skin;

        /// <summary>
        /// Turns on the first Aim, Time and Force pip objects in order, so each array needs at
        /// least that many elements or indexing throws. The skin sprite is looked up by Name.
        /// </summary>
        public void Config()
        {
            for (int i = 0; i < Aim; i++) {
                aims[i].SetActive(true);
            }

            for (int i = 0; i < Time; i++)
            {
                times[i].SetActive(true);
            }

            for (int i = 0; i < Force; i++)
            {
                forces[i].SetActive(true);
            }

            skin.sprite = SkinCache.instance.GetSkin(Name);
        }
    }
    public team teamConfig;

    [System.Serializable]
    public class position
    {
        public string Name;
        public int ID = 0;
    }
    public position positionConfig;

    public TextMesh NameText;
    public TextMesh CostText;
    public Button button;
    public TextMesh buttonText;

    public bool isFree = false;
    public bool isBuy = false;
    public bool isSelected = false;

    public SpriteRenderer buttonSPR;
    public Sprite NormalButton;
    public Sprite SelectButton;
    public Sprite SelectedButton;

	void Start ()
    {
        // This checks the inspector cost. Team cards check again below, after the price has been
        // recomputed.
        if (Stats.coins < cost)
        {
            button.isDisable = true;
        }

        // The literal spaces group digits in threes, so 12500 becomes "12 500". Trim removes the
        // leading spaces left over for shorter numbers.
        CostText.text = cost.ToString("# ### ##0").Trim();
        buttonText.text = Loc.Get("Купить");

        // A free item counts as already bought, so its first click selects it instead of charging.
        if (isFree)
        {
            CostText.text = Loc.Get("Бесплатно");
            isBuy = true;
        }

        if (type == eType.Team)
        {
            teamConfig.Config();
            NameText.text = teamConfig.Name;
            // The price is rebuilt from the stats. For example, Aim 2, Force 1 and Time 3 give
            // 2000 + 1500 + 1500 = 5000.
            cost = 0;
            
            if(isFree == false)
            {
                cost += teamConfig.Aim * 1000;
                cost += teamConfig.Force * 1500;
                cost += teamConfig.Time * 500;

                if (Stats.coins < cost)
                {
                    button.isDisable = true;
                }

                CostText.text = cost.ToString("# ### ##0").Trim();
            }

            // Ownership is keyed by team name, so two cards with the same Name share one purchase
            // flag.
            if (Prefs.GetInt("buyTeam_" + teamConfig.Name) == 1)
            {
                isBuy = true;
                buttonText.text = Loc.Get("Выбрать");
                buttonSPR.sprite = SelectButton;
            }

            // This runs after the purchase check, so the selected label and sprite override the
            // select state.
            if (Prefs.GetString("selectedTeam") == teamConfig.Name)
            {
                buttonText.text = Loc.Get("Выбрано");
                isSelected = true;
                buttonSPR.sprite = SelectedButton;
            }
        }

        if(type == eType.Position)
        {
            NameText.text = positionConfig.Name;

            if (Prefs.GetInt("buyPosition_" + positionConfig.Name) == 1)
            {
                isBuy = true;
                buttonText.text = Loc.Get("Выбрать");
                buttonSPR.sprite = SelectButton;
            }

            // Selection is matched by ID while ownership is keyed by Name, so both must be unique
            // across position cards.
            if (Prefs.GetInt("selectedPosition") == positionConfig.ID)
            {
                buttonText.text = Loc.Get("Выбрано");
                isSelected = true;
                buttonSPR.sprite = SelectedButton;
            }
        }
	}

    /// <summary>
    /// A click does nothing when the item is unaffordable and not yet bought, or when it is already
    /// selected.
    /// </summary>
    void MouseDown()
    {
        if (!isBuy)
        {
            if (Stats.coins >= cost)
            {
                Stats.coins -= cost;
                isBuy = true;

                if (type == eType.Team)
                {
                    Prefs.SetInt("buyTeam_" + teamConfig.Name, 1);
                    buttonSPR.sprite = SelectButton;

                    string eventName = "Team";

                    Dictionary<string, object> eventParams = new Dictionary<string, object>();
                    eventParams.Add("Name", teamConfig.Name);

                    // Buying and selecting send the same event name with only Name as a parameter.
                    Analytics.CustomEvent(eventName, eventParams);
                }

                if (type == eType.Position)
                {
                    Prefs.SetInt("buyPosition_" + positionConfig.Name, 1);
                    buttonSPR.sprite = SelectButton;

                    string eventName = "Position";

                    Dictionary<string, object> eventParams = new Dictionary<string, object>();
                    eventParams.Add("Name", positionConfig.Name);

                    Analytics.CustomEvent(eventName, eventParams);
                }
            }
        }
        else if(!isSelected)
        {
            if (type == eType.Team)
            {
                isSelected = true;
                // The chosen team's stats are saved alongside its name, and Users.User1.Team is
                // rebuilt from the same values.
                Prefs.SetString("selectedTeam", teamConfig.Name);
                Prefs.SetInt("selectedTeamAim", teamConfig.Aim);
                Prefs.SetInt("selectedTeamTime", teamConfig.Time);
                Prefs.SetInt("selectedTeamForce", teamConfig.Force);
                Users.User1.Team = new Team(teamConfig.Name, teamConfig.Aim, teamConfig.Time, teamConfig.Force);
                buttonSPR.sprite = SelectedButton;

                string eventName = "Team";

                Dictionary<string, object> eventParams = new Dictionary<string, object>();
                eventParams.Add("Name", teamConfig.Name);

                Analytics.CustomEvent(eventName, eventParams);
            }

            if (type == eType.Position)
            {
                isSelected = true;
                Prefs.SetInt("selectedPosition", positionConfig.ID);
                buttonSPR.sprite = SelectedButton;

                string eventName = "Position";

                Dictionary<string, object> eventParams = new Dictionary<string, object>();
                eventParams.Add("Name", positionConfig.Name);

                Analytics.CustomEvent(eventName, eventParams);
            }
        }
    }

    /// <summary>
    /// This polls every frame, and only for bought cards. The selected card hides its button sprite
    /// and disables the button, and every other bought card is re-enabled with the select label.
    /// </summary>
    void Update()
    {
        if(type == eType.Team && isBuy)
        {
            if (Prefs.GetString("selectedTeam") == teamConfig.Name)
            {
                buttonText.text = Loc.Get("Выбрано");
                isSelected = true;
                buttonSPR.sprite = null;
                button.isDisable = true;
            }
            else
            {
                isSelected = false;
                buttonText.text = Loc.Get("Выбрать");
                buttonSPR.sprite = SelectButton;
                button.isDisable = false;
            }
        }

        if (type == eType.Position && isBuy)
        {
            if (Prefs.GetInt("selectedPosition") == positionConfig.ID)
            {
                buttonText.text = Loc.Get("Выбрано");
                isSelected = true;
                buttonSPR.sprite = null;
                button.isDisable = true;
            }
            else
            {
                isSelected = false;
                buttonText.text = Loc.Get("Выбрать");
                buttonSPR.sprite = SelectButton;
                button.isDisable = false;
            }
        }
    }
}
