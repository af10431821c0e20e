/*
 * Disconnects GooglePlayConnection only when the passed provider id equals "Google".
 */
using UnityEngine;

public class GoogleLogout : MonoBehaviour
{
	public static readonly string providerID = "Google";

	private void Logout(string providerID)
	{
		if (GoogleLogout.providerID == providerID)
		{
			SA_Singleton<GooglePlayConnection>.Instance.Disconnect();
		}
	}
}
