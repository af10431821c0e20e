// The start: does the engine's part for the login screen. It builds the scene's objects as the scene
// would, steps the loop against the server stand-in, clicks the guest button once the providers show,
// and prints what the screen shows and the scene that is loaded.
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main(string[] args)
    {
        var login = LoginScreen.Build(args.Length > 0 ? int.Parse(args[0]) : 9933);
        var guest = login.adapters[0].gameObject;

        string shown = null;
        bool clicked = false;
        var end = DateTime.UtcNow.AddSeconds(20);
        while (SceneManager.loadedScene == null && DateTime.UtcNow < end)
        {
            Engine.Step();
            Thread.Sleep(5);
            if (login.message.text != shown)
            {
                shown = login.message.text;
                Console.WriteLine((login.errorObj.activeInHierarchy ? "[error] " : "[info]  ") + shown);
                if (login.errorObj.activeInHierarchy) break;
            }
            if (!clicked && guest.activeInHierarchy)
            {
                clicked = true;
                Console.WriteLine("(click: guest)");
                Engine.Mouse(guest.transform.position, true);
                Engine.Step();
                Engine.Mouse(guest.transform.position, false);
            }
        }
        if (SceneManager.loadedScene != null)
        {
            Console.WriteLine("Loaded scene: " + SceneManager.loadedScene + " (signed in as " + PlayerPrefs.GetString("Name") + ")");
        }
        Engine.Reset();
    }
}

/// <summary>
/// The login scene's objects, as the scene holds them: the camera, Fox (a root object, kept across
/// loads) pointed at the server on this machine, LoginSystem with its message line, and the guest,
/// Facebook and Google providers. Their buttons sit under Providers, which stays hidden until nobody
/// is signed in; one more adapter of each provider sits under the active Adapters object, for
/// LoginSystem to sign in the saved account while Providers is hidden.
/// </summary>
public static class LoginScreen
{
    public static LoginSystem Build(int port)
    {
        var fox = new GameObject("Fox").AddComponent<Fox>();
        fox.isLocalTest = true;
        fox.localServer = "127.0.0.1";
        fox.port = port;
        fox.zone = "TableFootball";

        var scene = new GameObject("Login");
        scene.SetActive(false);
        var camera = Child(scene, "Main Camera").AddComponent<Camera>();
        camera.tag = "MainCamera";
        camera.transform.localPosition = new Vector3(0, 0, -10);

        var login = Child(scene, "LoginSystem").AddComponent<LoginSystem>();
        login.messageLine = Child(scene, "MessageLine");
        login.message = Child(login.messageLine, "Message").AddComponent<TextMesh>();
        login.errorObj = Child(login.messageLine, "Error");
        login.infoObj = Child(login.messageLine, "Info");
        login.refresh = Child(scene, "Refresh");
        login.mobileProviders = Child(scene, "Providers");
        var saved = Child(scene, "Adapters");
        login.adapters = new AdapterLogin[]
        {
            Provider<GuestLogin>(login.mobileProviders, "Guest", 0),
            Provider<FacebookLogin>(login.mobileProviders, "Facebook", 2),
            Provider<GoogleLogin>(login.mobileProviders, "Google", 4),
            Adapter<GuestLogin>(saved, "Guest"),
            Adapter<FacebookLogin>(saved, "Facebook"),
            Adapter<GoogleLogin>(saved, "Google"),
        };
        login.scene = "Menu";
        // Hidden until LoginSystem shows them.
        login.messageLine.SetActive(false);
        login.mobileProviders.SetActive(false);

        scene.SetActive(true);
        return login;
    }

    /// <summary>A provider's button: its adapter, clickable at x.</summary>
    static AdapterLogin Provider<T>(GameObject parent, string providerID, float x) where T : AdapterLogin
    {
        var adapter = Adapter<T>(parent, providerID);
        adapter.transform.localPosition = new Vector3(x, -2, 0);
        adapter.gameObject.AddComponent<Button>();
        adapter.gameObject.AddComponent<BoxCollider2D>();
        return adapter;
    }

    static AdapterLogin Adapter<T>(GameObject parent, string providerID) where T : AdapterLogin
    {
        var adapter = Child(parent, providerID).AddComponent<T>();
        adapter.providerID = providerID;
        return adapter;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }
}
