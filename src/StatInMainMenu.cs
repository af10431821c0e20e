/*
 * The player header in the main menu. Start recalculates experience, scales the bar's X to
 * Stats.GetFloatLevel, and shows the level and name. On the first run it grants 3000 coins once,
 * using the "isFirstRun" key, which is separate from EnergyTab's first-run key. It then requests
 * the player's photo.
 */
using UnityEngine;

public class StatInMainMenu : MonoBehaviour {

    public GameObject expLine;
    public TextMesh level;
    public TextMesh namePlayer;
    public SpriteRenderer playerPhoto;
    public Sprite defPlayerPhoto;

	// Use this for initialization
	void Start () {
        Stats.CalcExp();

        // Only the X scale changes, so the bar fills horizontally while its Y and Z scale are
        // kept.
        expLine.transform.localScale = new Vector3(Stats.GetFloatLevel(), expLine.transform.localScale.y, expLine.transform.localScale.z);
        level.text = Stats.level.ToString();
        namePlayer.text = Users.User1.Name;

        if (Prefs.GetInt("isFirstRun") == 0)
        {
            Stats.coins = Stats.coins + 3000;
            Prefs.SetInt("isFirstRun", 1);
        }

        PhotoCache.OnGetPhoto += OnGetPhoto;
        PhotoCache.GetPhoto(Users.User1.Login);
    }

    void OnDestroy()
    {
        PhotoCache.OnGetPhoto -= OnGetPhoto;
    }

    void OnGetPhoto(PhotoCache.Photo photo)
    {
        if(photo.PlayerLogin == Users.User1.Login)
        {
            // The handler detaches on the first reply for this login. A null photo keeps the
            // default sprite.
            PhotoCache.OnGetPhoto -= OnGetPhoto;

            if (photo.PlayerPhoto != null)
            {
                playerPhoto.sprite = photo.PlayerPhoto;
            }
        }
    }
	
	// Update is called once per frame
	void Update () {
    }
}
