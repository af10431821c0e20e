/*
 * Facebook provider for AdapterLogin. GetRegistration walks the SPFacebook chain of init, then
 * auth, then user data, subscribing one callback per step, and a successful chain ends in
 * LoadInfo. LoadInfo builds info from the Facebook user id and first name. It then raises OnLogin
 * at once or, for registration, downloads the large profile picture in LoadPhoto before raising
 * OnRegistered. GetPictureUrl is a separate synchronous helper.
 */
using System;
using System.Collections;
using System.Net;
using UnityEngine;

public class FacebookLogin : AdapterLogin
{
	/// <summary>
	/// Set by LoadInfo; later GetRegistration calls then read the SDK's current user data again
	/// instead of repeating init, auth and data requests.
	/// </summary>
	private bool preReady;

	private void GetRegistration()
	{
		info.providerID = providerID;
		if (!SA_Singleton<SPFacebook>.Instance.IsInited)
		{
			// Removing before adding keeps at most one subscription of this handler, so repeated
			// calls don't fire it twice.
			SPFacebook.OnInitCompleteAction -= onInitComplete;
			SPFacebook.OnInitCompleteAction += onInitComplete;
			SA_Singleton<SPFacebook>.Instance.Init();
		}
		else if (preReady)
		{
			LoadInfo();
		}
		else if (!SA_Singleton<SPFacebook>.Instance.IsLoggedIn)
		{
			SPFacebook.OnAuthCompleteAction -= Login;
			SPFacebook.OnAuthCompleteAction += Login;
			SA_Singleton<SPFacebook>.Instance.Login();
		}
		else if (SA_Singleton<SPFacebook>.Instance.IsLoggedIn)
		{
			SPFacebook.OnUserDataRequestCompleteAction -= SPFacebook_OnUserDataRequestCompleteAction;
			SPFacebook.OnUserDataRequestCompleteAction += SPFacebook_OnUserDataRequestCompleteAction;
			SA_Singleton<SPFacebook>.Instance.LoadUserData();
		}
	}

	private void SPFacebook_OnUserDataRequestCompleteAction(FB_Result result)
	{
		// Only a successful user-data result continues to LoadInfo.
		if (result.IsSucceeded)
		{
			LoadInfo();
		}
	}

	/// <summary>
	/// Login and registration share the same chain; Type, set by AdapterLogin before dispatch,
	/// decides what LoadInfo does at the end.
	/// </summary>
	private void GetLogin()
	{
		GetRegistration();
	}

	/// <summary>
	/// These are static SPFacebook events, so the handlers must be removed here or they keep
	/// referencing the destroyed component.
	/// </summary>
	private void OnDestroy()
	{
		SPFacebook.OnInitCompleteAction -= onInitComplete;
		SPFacebook.OnAuthCompleteAction -= Login;
		SPFacebook.OnUserDataRequestCompleteAction -= SPFacebook_OnUserDataRequestCompleteAction;
	}

	private void onInitComplete()
	{
		if (!SA_Singleton<SPFacebook>.Instance.IsLoggedIn)
		{
			SPFacebook.OnAuthCompleteAction -= Login;
			SPFacebook.OnAuthCompleteAction += Login;
			SA_Singleton<SPFacebook>.Instance.Login();
			return;
		}
		SPFacebook.OnUserDataRequestCompleteAction -= SPFacebook_OnUserDataRequestCompleteAction;
		SPFacebook.OnUserDataRequestCompleteAction += SPFacebook_OnUserDataRequestCompleteAction;
		SA_Singleton<SPFacebook>.Instance.LoadUserData();
	}

	private void Login(FB_LoginResult result)
	{
		// Auth callback: success requests user data, failure raises OnError.
		if (result.IsSucceeded)
		{
			SPFacebook.OnUserDataRequestCompleteAction -= SPFacebook_OnUserDataRequestCompleteAction;
			SPFacebook.OnUserDataRequestCompleteAction += SPFacebook_OnUserDataRequestCompleteAction;
			SA_Singleton<SPFacebook>.Instance.LoadUserData();
		}
		else
		{
			OnError();
		}
	}

	private void LoadInfo()
	{
		preReady = true;
		// Login is the Facebook user id with a prefix, e.g. id 123 gives "fbID_123". The password
		// is Tools.CalculateMD5Hash of that login plus a fixed suffix, so one account always
		// yields the same credentials.
		info.login = "fbID_" + SA_Singleton<SPFacebook>.Instance.UserId;
		info.namePlayer = SA_Singleton<SPFacebook>.Instance.userInfo.FirstName;
		info.password = Tools.CalculateMD5Hash(info.login + "PASSWORD_SALT_PLACEHOLDER");
		// Registration waits for the photo coroutine, which raises OnRegistered; login raises
		// OnLogin immediately without a photo.
		if (Type == eType.Registation)
		{
			StartCoroutine(LoadPhoto(SA_Singleton<SPFacebook>.Instance.userInfo.GetProfileUrl(FB_ProfileImageSize.large)));
		}
		if (Type == eType.Login)
		{
			OnLogin(info);
		}
	}

	public IEnumerator LoadPhoto(string url)
	{
		WWW www = new WWW(url);
		yield return www;
		// isReady is set as soon as the download finishes, whether it succeeded or not.
		isReady = true;
		if (string.IsNullOrEmpty(www.error))
		{
			info.photo = new byte[0];
			// photo stays empty unless the PNG encode gives more than two bytes, then becomes a
			// 128-size square PNG from Tools.TextureToSquare; both branches raise OnRegistered, so
			// registration continues without a picture.
			if (www.texture.EncodeToPNG().Length > 2)
			{
				info.photo = Tools.TextureToSquare(www.texture.EncodeToPNG(), 128).EncodeToPNG();
			}
			OnRegistered(info);
		}
		else
		{
			info.photo = new byte[0];
			OnRegistered(info);
		}
	}

	/// <summary>
	/// Synchronously requests the Graph picture endpoint and returns the response URI, which is the
	/// final address after redirects; any exception is logged and yields an empty string, and the
	/// response is closed in finally.
	/// </summary>
	public static string GetPictureUrl(string faceBookId)
	{
		WebResponse webResponse = null;
		string result = string.Empty;
		try
		{
			WebRequest webRequest = WebRequest.Create(string.Format("https://graph.facebook.com/{0}/picture", faceBookId));
			webResponse = webRequest.GetResponse();
			result = webResponse.ResponseUri.ToString();
		}
		catch (Exception ex)
		{
			Debug.LogError("Eroor GetPictureUrl: " + faceBookId + "\n" + ex.Message);
		}
		finally
		{
			if (webResponse != null)
			{
				webResponse.Close();
			}
		}
		return result;
	}
}
