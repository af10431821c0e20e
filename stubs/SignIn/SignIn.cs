// Stand-ins for the Facebook and Google Play sign-in plugins. Nobody is signed in by itself: the host
// sets the account (SPFacebook.account, GooglePlayManager.player) and its picture's address, and
// the calls answer from it.
using System;
using UnityEngine;

public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject(typeof(T).Name).AddComponent<T>();
                DontDestroyOnLoad(instance);
            }
            return instance;
        }
    }
}

public class FB_Result
{
    public bool IsSucceeded;
    public FB_Result(bool succeeded) { IsSucceeded = succeeded; }
}

public class FB_LoginResult : FB_Result
{
    public FB_LoginResult(bool succeeded) : base(succeeded) { }
}

public enum FB_ProfileImageSize { large }

public class FB_UserInfo
{
    public string Id;
    public string FirstName;
    public string PictureUrl;
    public string GetProfileUrl(FB_ProfileImageSize size) => PictureUrl;
}

public class SPFacebook : SA_Singleton<SPFacebook>
{
    public static event Action OnInitCompleteAction = delegate { };
    public static event Action<FB_LoginResult> OnAuthCompleteAction = delegate { };
    public static event Action<FB_Result> OnUserDataRequestCompleteAction = delegate { };

    /// <summary>The account the host signs in with; null when there is none.</summary>
    public FB_UserInfo account;

    public bool IsInited { get; private set; }
    public bool IsLoggedIn { get; set; }
    public string UserId => IsLoggedIn ? account.Id : string.Empty;
    public FB_UserInfo userInfo { get; private set; }

    public void Init()
    {
        IsInited = true;
        OnInitCompleteAction();
    }

    public void Login()
    {
        IsLoggedIn = account != null;
        OnAuthCompleteAction(new FB_LoginResult(IsLoggedIn));
    }

    public void LoadUserData()
    {
        userInfo = IsLoggedIn ? account : null;
        OnUserDataRequestCompleteAction(new FB_Result(userInfo != null));
    }

    public void Logout()
    {
        IsLoggedIn = false;
        userInfo = null;
    }
}

public enum GooglePlayConnectionCodes { SUCCESS, SIGN_IN_REQUIRED }

public class GooglePlayConnectionResult
{
    public GooglePlayConnectionCodes code;
}

public class GooglePlayerTemplate
{
    public string playerId;
    public string name;
    public string hiResImageUrl;
}

public class GooglePlayManager : SA_Singleton<GooglePlayManager>
{
    /// <summary>The player once connected.</summary>
    public GooglePlayerTemplate player;

    /// <summary>The account the host signs in with; null when there is none.</summary>
    public GooglePlayerTemplate account;
}

public class GooglePlayConnection : SA_Singleton<GooglePlayConnection>
{
    public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived = delegate { };

    public void Connect()
    {
        var manager = SA_Singleton<GooglePlayManager>.Instance;
        manager.player = manager.account;
        var code = manager.player != null ? GooglePlayConnectionCodes.SUCCESS : GooglePlayConnectionCodes.SIGN_IN_REQUIRED;
        ActionConnectionResultReceived(new GooglePlayConnectionResult { code = code });
    }

    public void Disconnect() => SA_Singleton<GooglePlayManager>.Instance.player = null;
}
