/*
 * Drives the login screen. Start subscribes to every adapter and to Fox events and connects. On
 * connection it either logs in through the adapter whose providerID is saved in Prefs or shows the
 * provider buttons. Adapter results become Fox.Registration or Fox.Login calls. A successful
 * OnActionLogin saves the returned credentials and provider, and Update shows sync progress until
 * Prefs.Instance.prefs is empty, then requests prefs from the server and loads scene. Failures
 * clear the saved provider so the user picks again.
 */
using Sfs2X.Entities.Data;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoginSystem : MonoBehaviour
{
	public AdapterLogin[] adapters;

	public string providerID;

	public GameObject mobileProviders;

	public GameObject refresh;

	public GameObject messageLine;

	public TextMesh message;

	public GameObject errorObj;

	public GameObject infoObj;

	public string scene;

	private bool isSync;

	private bool isEndSync;

	/// <summary>
	/// Pref count at Start, taken as the 100% mark for sync progress.
	/// </summary>
	private int maxCountPrefSync;

	private float timeToCloseMessage;

	private void Start()
	{
		foreach (AdapterLogin adapterLogin in adapters)
		{
			adapterLogin.OnRegistered += Resitration;
			adapterLogin.OnLogin += Login;
			adapterLogin.OnError += Error;
		}
		mobileProviders.SetActive(false);
		Fox.Instance.OnConnectionToServer += OnConnectionToServer;
		Fox.Instance.OnActionLogin += OnActionLogin;
		if (!Fox.Instance.isConnected)
		{
			Fox.Instance.Connect();
			SetMessage(Loc.Get("Подключение к серверу"), error: false);
			refresh.SetActive(true);
		}
		else
		{
			OnConnectionToServer(succes: true);
		}
		maxCountPrefSync = Prefs.Instance.prefs.Count;
	}

	public void SetMessage(string mess, bool error)
	{
		messageLine.SetActive(true);
		if (error)
		{
			errorObj.SetActive(true);
			infoObj.SetActive(false);
		}
		if (!error)
		{
			errorObj.SetActive(false);
			infoObj.SetActive(true);
		}
		message.text = mess;
		timeToCloseMessage = Time.time + 5f;
		if (Time.time > timeToCloseMessage)
		{
			Invoke("CloseMessage", 5f);
		}
	}

	private void CloseMessage()
	{
		messageLine.SetActive(false);
	}

	private void Error()
	{
		OnActionLogin(null, error: true);
	}

	private void OnConnectionToServer(bool succes)
	{
		if (succes)
		{
			SetMessage(Loc.Get("Подключились к серверу"), error: false);
			// An empty saved provider means no earlier successful login, so the user must pick a
			// provider.
			if (Prefs.GetString("ProviderID") != string.Empty)
			{
				providerID = Prefs.GetString("ProviderID");
				foreach (AdapterLogin adapterLogin in adapters)
				{
					if (adapterLogin.providerID == providerID)
					{
						// Every adapter whose providerID matches is asked to log in.
						adapterLogin.Login();
					}
				}
			}
			else
			{
				mobileProviders.SetActive(true);
				refresh.SetActive(false);
			}
		}
		else
		{
			mobileProviders.SetActive(false);
			SetMessage(Loc.Get("Невозможно подключиться к серверу"), error: true);
		}
	}

	private void OnActionLogin(SFSObject sfs, bool error)
	{
		if (!error)
		{
			string password = sfs.GetUtfString("Password");
			string login = sfs.GetUtfString("Login");
			string name = sfs.GetUtfString("Name");
			Prefs.SetString("Password", password, isLocal: true);
			Prefs.SetString("Login", login, isLocal: true);
			Prefs.SetString("Name", name, isLocal: true);
			// providerID comes from Prefs before auto-login or from Resitration, so it names the
			// provider that produced these credentials.
			Prefs.SetString("ProviderID", providerID, isLocal: true);
			Users.User1.SetInfo(name, Stats.level, login);
			SetMessage(Loc.Get("Авторизация пройдена: ") + name, error: false);
			// Subscribes for the prefs reply now; Update sends the request once the local queue is
			// empty.
			Fox.Instance.OnGetPref += OnGetPref;
			isSync = true;
		}
		else
		{
			Prefs.SetString("ProviderID", string.Empty, isLocal: true);
			mobileProviders.SetActive(true);
			refresh.SetActive(false);
			SetMessage(Loc.Get("Ошибка авторизации"), error: true);
		}
	}

	private void GetPref()
	{
		Fox.Instance.GetPref();
		SetMessage(Loc.Get("Синхронизация..."), error: false);
	}

	private void OnGetPref()
	{
		// Unsubscribes first so a later pref reply can't load the scene a second time.
		Fox.Instance.OnGetPref -= OnGetPref;
		SetMessage(Loc.Get("Синхронизация завершена"), error: false);
		LoadScene();
	}

	public void LoadScene()
	{
		SceneManager.LoadScene(scene);
	}

	private void OnDestroy()
	{
		foreach (AdapterLogin adapterLogin in adapters)
		{
			adapterLogin.OnRegistered -= Resitration;
			adapterLogin.OnLogin -= Login;
		}
		Fox.Instance.OnGetPref -= OnGetPref;
		Fox.Instance.OnConnectionToServer -= OnConnectionToServer;
		Fox.Instance.OnActionLogin -= OnActionLogin;
	}

	private void Resitration(AdapterLogin.Info info)
	{
		// Registers the adapter's data as a new server account and keeps its provider id to be
		// saved once OnActionLogin succeeds.
		Fox.Instance.Registration(info.login, info.password, info.namePlayer, info.photo);
		providerID = info.providerID;
		SetMessage(Loc.Get("Регистрация"), error: false);
		refresh.SetActive(true);
		mobileProviders.SetActive(false);
	}

	private void Login(AdapterLogin.Info info)
	{
		Fox.Instance.Login(info.login, info.password);
		SetMessage(Loc.Get("Авторизация: ") + info.providerID, error: false);
	}

	private void Update()
	{
		if (isSync && maxCountPrefSync > 0 && !isEndSync)
		{
			// Progress is 100 minus remaining*100/max in integer math, e.g. max 40 with 10 left
			// gives 100 - 25 = 75%; the maxCountPrefSync > 0 check avoids dividing by zero.
			SetMessage(Loc.Get("Синхронизия :") + (100 - Prefs.Instance.prefs.Count * 100 / maxCountPrefSync) + "%", error: false);
		}
		if (isSync && Prefs.Instance.prefs.Count == 0 && !isEndSync)
		{
			// isEndSync makes GetPref run only once, on the first frame the queue is empty.
			isEndSync = true;
			GetPref();
		}
	}
}
