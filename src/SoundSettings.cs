/*
 * Flips the global Config.sound flag on click and shows the matching on or off sprite. Start sets
 * the same sprite from the current flag.
 */
using UnityEngine;

public class SoundSettings : MonoBehaviour {

    public SpriteRenderer spr;
    public Sprite soundON;
    public Sprite soundOFF;

    public void MouseDown()
    {
        Config.sound = !Config.sound;
        if (Config.sound) spr.sprite = soundON;
        if (!Config.sound) spr.sprite = soundOFF;
    }

	void Start () {
        if (Config.sound) spr.sprite = soundON;
        if (!Config.sound) spr.sprite = soundOFF;
	}
}
