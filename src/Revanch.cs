/*
 * Rematch button: the first press sends a Revanch command and counts locally through EndLevel;
 * Update keeps it disabled when coins or energy are below the bid, or once pressed.
 */
using UnityEngine;

public class Revanch : MonoBehaviour
{
	public Button button;
	public bool isPushed;

	void MouseDown()
	{
		if (!isPushed)
		{
			Sfs2X.Entities.Data.SFSObject dataO = new Sfs2X.Entities.Data.SFSObject();
			dataO.PutUtfString("CMD", "Revanch");
			Net.AddSystemData(dataO);

			isPushed = true;
			EndLevel.Instance.Revanch();
		}
	}

	void Start()
	{
	}

	void Update()
	{
		if(Stats.coins < Session.bidCoins || Stats.energy < Session.bidEnergy || isPushed)
		{
			button.isDisable = true;
		}
	}
}
