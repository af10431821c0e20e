/*
 * Holds match-wide static state that the game code shares: turn flags, a sound setting persisted
 * in Prefs and mirrored to AudioListener.volume, and a list of registered mouse layers used to
 * decide which layer receives input.
 */
using System.Collections.Generic;

using UnityEngine;

public static class Config
{
	public static bool isOnline;
	public static bool isLogged;

	public static bool isMotion;
	public static bool isKicked;
	public static bool isResetFouls;

	static bool sound_;
	public static bool sound
	{
		get
		{
			// Re-reads the pref on every access; a stored value other than 0 or 1 leaves sound_
			// and the volume as they were.
			if (Prefs.GetInt("sound") == 1)
			{
				sound_ = true;
				AudioListener.volume = 1;
			}

			if (Prefs.GetInt("sound") == 0)
			{
				sound_ = false;
				AudioListener.volume = 0;
			}
			return sound_;
		}
		set
		{

			if (value == false)
			{
				Prefs.SetInt("sound", 0);
				AudioListener.volume = 0;
			}

			if (value == true)
			{
				Prefs.SetInt("sound", 1);
				AudioListener.volume = 1;
			}
			sound_ = value;
		}
	}

	public static bool isMouseTry = true;

	/// <summary>
	/// Needs Game.Instance set, since it stops every body in its list.
	/// </summary>
	public static void ResetTurnParams()
	{
		isMotion = false;
		isKicked = false;
		isResetFouls = false;

		foreach (Rigidbody2D rb in Game.Instance.rigidBodys)
		{
			rb.velocity = Vector2.zero;
		}
	}

	static List<int> layerMouse = new List<int>();
	public static void RegisterLayer(int numLayer)
	{
		layerMouse.Add(numLayer);
	}

	public static void UnRegisterLayer(int numLayer)
	{
		// Removes a single occurrence, so a layer registered twice stays registered after one
		// call.
		layerMouse.Remove(numLayer);
	}

	/// <summary>
	/// A layer is active when no registered layer is higher; with {2, 5} registered, 5 and 7 are
	/// active and 3 is not, and with nothing registered every layer is.
	/// </summary>
	public static bool GetActiveLayer(int numLayer)
	{
		bool isActive = true;
		foreach (int layer in layerMouse)
		{
			if (layer > numLayer)
			{
				isActive = false;
			}
		}

		return isActive;
	}
}
