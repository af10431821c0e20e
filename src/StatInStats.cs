/*
 * Fills the statistics screen from Stats and Users.User1. It shows the name, photo, goals and
 * games, a win line with a percentage and a skill label, the experience bar, the level, and the
 * current and required experience.
 */
using UnityEngine;

public class StatInStats : MonoBehaviour {

    public SpriteRenderer userPhoto;
    public TextMesh NamePlayer;
    public TextMesh LevelPlayer;
    public TextMesh Goals;
    public TextMesh Wins;
    public TextMesh Games;
    public TextMesh EXP;
    public Transform expLine;

	// Use this for initialization
	void Start () {
        if (Users.User1.Photo != null)
        {
            userPhoto.sprite = Users.User1.Photo;
        }

        NamePlayer.text = Users.User1.Name;
        Goals.text = Stats.countGoals.ToString("# ### ##0").Trim();
        Games.text = Stats.countGames.ToString("# ### ##0").Trim();


        // This avoids dividing by zero. With zero wins, only the count is shown, without a
        // percentage or label.
        if (Stats.countGames == 0 || Stats.countWins == 0)
        {
            Wins.text = Stats.countWins.ToString("# ### ##0").Trim();
        }
        else
        {
            // Integer division floors the percentage. For example, 7 wins in 9 games gives 77.
            int winProc = Stats.countWins * 100 / Stats.countGames;
            string posValue = string.Empty;
            
            // The later checks overwrite earlier ones, so the highest threshold passed wins. A
            // value of 77 lands in the tier above 70.
            if(winProc <= 60) { posValue = Loc.Get("Новичок"); }
            if(winProc > 60) { posValue = Loc.Get("Опытный"); }
            if(winProc > 70) { posValue = Loc.Get("Сильный"); }
            if(winProc > 80) { posValue = Loc.Get("Профи"); }
            if(winProc > 95) { posValue = Loc.Get("Несокрушимый"); }

            Wins.text = Stats.countWins.ToString("# ### ##0").Trim() + " (" + winProc + "%) " + posValue;
        }

        expLine.localScale = new Vector3(Stats.GetFloatLevel(), expLine.localScale.y, expLine.localScale.z);
        LevelPlayer.text = Stats.level.ToString();
        // The current experience within the level and the experience the level needs are both
        // derived from totalExp.
        EXP.text = Stats.GetCurrentExpFromExp(Stats.totalExp) + " / " + Stats.GetLevelExpFromTotalExp(Stats.totalExp);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
