/*
 * Logs out of SPFacebook only when the passed provider id equals "Facebook".
 */
using UnityEngine;

public class FacebookLogout : MonoBehaviour
{
	public static readonly string providerID = "Facebook";

	private void Logout(string providerID)
	{
		if (FacebookLogout.providerID == providerID)
		{
			SA_Singleton<SPFacebook>.Instance.Logout();
		}
	}
}
