/*
 * Polls Stats.coins each frame and compares it with the last value seen. It redraws the total and
 * shows the difference with an "add" or "remove" animation. Because the last value is static, all
 * instances share it and it survives scene loads.
 */
using UnityEngine;

public class CoinsTab : MonoBehaviour {

    public TextMesh coinsText;
    public TextMesh coinsAddRemove;
    public Animator anim;

    public static int coins;

	// Use this for initialization
	void Start () {
        coinsText.text = Stats.coins.ToString("# ### ##0").Trim();
	}
	
	// Update is called once per frame
	void Update () {
	
        if(Stats.coins != coins)
        {
            coinsText.text = Stats.coins.ToString("# ### ##0").Trim();

            if(coins > Stats.coins)
            {
                coinsAddRemove.text = "-" + (coins - Stats.coins).ToString();
                anim.SetTrigger("remove");
            }

            if(coins < Stats.coins) 
            {
                coinsAddRemove.text = "+" + (Stats.coins - coins).ToString();
                anim.SetTrigger("add");
            }

            coins = Stats.coins;
        }
    }
}
