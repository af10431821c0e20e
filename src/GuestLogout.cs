/*
 * Matches the "Guest" provider id; a match makes no provider call.
 */
using UnityEngine;

public class GuestLogout : MonoBehaviour
{
	public static readonly string providerID = "Guest";

	private void Logout(string providerID)
	{
		if (GuestLogout.providerID == providerID)
		{
		}
	}
}
