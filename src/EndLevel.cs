/*
 * Shows the end-of-match panel. Show fills in names and photos, resets animations and prints the
 * doubled bid, then Win or Lose sets the result text, colour, energy change and sound, and
 * schedules the coin animation a second later by method name through Invoke. Revanch counts
 * rematch requests and, when enough arrive, hides the panel and restarts the match through Game.
 * Hide clears the panel back to its defaults.
 */
using UnityEngine;

public class EndLevel : MonoBehaviour
{
	public static EndLevel Instance;
	public GameObject content;
	public SpriteRenderer photoPlayer1;
	public SpriteRenderer photoPlayer2;
	public TextMesh namePlayer1;
	public TextMesh namePlayer2;
	public TextMesh winText;
	public Color32 winColor;
	public Color32 loseColor;
	public TextMesh Bid;

	public Animator Coins1;
	public Animator Coins2;
	public TextMesh energyCount;
	public Animator WinnerAnim;
	public GameObject Flare;
	public Sprite defSprite;

	public Revanch revanch;
	public int RevanchCount;
	public Animator revanchMessage;
	public void Awake()
	{
		Instance = this;
	}

	public void Show(eType type, bool userLeave = false)
	{
		namePlayer1.text = Users.User1.Name;
		namePlayer2.text = Users.User2.Name;

		// Without a photo the sprite keeps its current one, which Hide sets to defSprite.
		if (Users.User1.Photo != null)
		{
			photoPlayer1.sprite = Users.User1.Photo;
		}

		if (Users.User2.Photo != null)
		{
			photoPlayer2.sprite = Users.User2.Photo;
		}

		content.SetActive(true);

		winText.text = string.Empty;
		WinnerAnim.SetTrigger("idle");
		Coins1.gameObject.SetActive(false);
		Coins2.gameObject.SetActive(false);

		Flare.SetActive(false);
		// The pot is both bids; the literal spaces group digits and Trim drops the leading ones,
		// so a bid of 500 shows "1 000".
		Bid.text = (Session.bidCoins * 2).ToString("# ### ##0").Trim();

		if (type == eType.Win)
		{
			Win(userLeave);
		}
		if (type == eType.Lose)
		{
			Lose();
		}

		// Re-enabled on each Show; Revanch.Update disables it again when the player can't afford
		// the bid.
		revanch.button.isDisable = false;

		// With the opponent gone a rematch can't happen, so the button is hidden.
		if (userLeave)
		{
			revanch.button.gameObject.SetActive(false);
		}
	}

	public void Hide()
	{
		namePlayer1.text = string.Empty;
		namePlayer2.text = string.Empty;
		photoPlayer1.sprite = defSprite;
		photoPlayer2.sprite = defSprite;
		winText.text = string.Empty;
		Coins1.gameObject.SetActive(false);
		Coins1.gameObject.SetActive(false);
		Bid.text = string.Empty;
		content.SetActive(false);
	}

	public void Win(bool userLeave)
	{
		winText.text = Loc.Get("Вы выиграли! :)");

		if (userLeave)
		{
			// Replaces the win text when the opponent left.
			winText.text = Loc.Get("Игрок покинул игру");
		}
		winText.color = winColor;
		Coins1.gameObject.SetActive(true);
		Coins1.SetTrigger("idle");

		energyCount.text = "+" + Session.bidEnergy;

		// Invoked by name, so renaming ShowCoin1 silently breaks the animation.
		Invoke("ShowCoin1", 1f);
		Sound.Instance.PlaySound("Win", 1f, false, false);
	}

	public void Lose()
	{
		winText.text = Loc.Get("Вы проиграли! :(");
		winText.color = loseColor;
		Coins2.gameObject.SetActive(true);
		Coins2.SetTrigger("idle");

		energyCount.text = "-" + Session.bidEnergy;

		Invoke("ShowCoin2", 1f);
		Sound.Instance.PlaySound("Lose", 1f, false, false);
	}


	void ShowCoin1()
	{
		WinnerAnim.SetTrigger("win");

		Coins1.SetTrigger("money");
		Flare.SetActive(true);
		// Flare marks the winner's photo; ShowCoin2 puts it on the opponent's photo instead.
		Flare.transform.position = photoPlayer1.transform.position;
	}

	void ShowCoin2()
	{
		WinnerAnim.SetTrigger("lose");

		Coins2.SetTrigger("money");
		Flare.SetActive(true);
		Flare.transform.position = photoPlayer2.transform.position;
	}

	/// <summary>
	/// Each side's request counts once; online the rematch starts on the second, in the other modes
	/// on the first. A request from player 2 alone shows a waiting message.
	/// </summary>
	public void Revanch(bool isPlayer2 = false)
	{
		// The count persists across calls and is reset only when the rematch starts.
		RevanchCount++;

		if (RevanchCount >= 2 || !Session.IsOnlineMode())
		{
			revanch.button.isDisable = false;
			revanch.isPushed = false;
			RevanchCount = 0;
			// Hide runs before Game.Revanch, so the panel is closed when scores and pieces reset.
			Hide();
			Game.Instance.Revanch();
		}
		else if (isPlayer2)
		{
			revanchMessage.SetTrigger("show");
		}
	}

	public enum eType
	{
		None, Win, Lose
	}

	void Start()
	{
	}

	void Update()
	{

	}
}
