/*
 * Guest provider with no external account: registration sends empty credentials, and login reuses
 * the Login and Password saved in Prefs.
 */
using UnityEngine;

public class GuestLogin : AdapterLogin
{
	private void GetRegistration()
	{
		isReady = true;
		info.login = string.Empty;
		info.namePlayer = string.Empty;
		info.password = string.Empty;
		info.photo = new byte[0];
		info.providerID = providerID;
		// Each method raises its event only when Type matches the path that dispatched it.
		if (Type == eType.Registation)
		{
			OnRegistered(info);
		}
	}

	private void GetLogin()
	{
		isReady = true;
		info.login = Prefs.GetString("Login");
		info.namePlayer = string.Empty;
		info.password = Prefs.GetString("Password");
		info.photo = new byte[0];
		info.providerID = providerID;
		if (Type == eType.Login)
		{
			OnLogin(info);
		}
	}
}
