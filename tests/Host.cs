using System;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Does the engine's part for the tests: builds a scene's objects as the scene would hold them,
/// clicks and steps the loop.
/// </summary>
public static class Host
{
    /// <summary>A fresh engine and empty settings, with the language and the match state cleared.</summary>
    public static GameObject NewScene(bool keepSettings = false)
    {
        Engine.Reset();
        if (!keepSettings) PlayerPrefs.DeleteAll();
        // Read first, so that the language is cached and the value set here stays.
        _ = Loc.DefaultLanguage;
        Loc.DefaultLanguage = SystemLanguage.Russian;
        Config.isKicked = Config.isMotion = Config.isResetFouls = false;
        return SceneRoot();
    }

    /// <summary>An inactive root for the next scene's objects, with its camera.</summary>
    public static GameObject SceneRoot()
    {
        var scene = new GameObject("Scene");
        scene.SetActive(false);
        var camera = Add<Camera>(scene, "Main Camera");
        camera.tag = "MainCamera";
        camera.transform.localPosition = new Vector3(0, 0, -10);
        return scene;
    }

    /// <summary>A new object under parent with a component of type T and the others given.</summary>
    public static T Add<T>(GameObject parent, string name, params Type[] others) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        var component = go.AddComponent<T>();
        foreach (var type in others) go.AddComponent(type);
        return component;
    }

    public static Sprite BlankSprite(string name = "blank")
    {
        var sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    /// <summary>A press and a release of the mouse at a point of the world, one step each.</summary>
    public static void Click(Vector2 world)
    {
        Engine.Mouse(world, true);
        Engine.Step();
        Engine.Mouse(world, false);
        Engine.Step();
    }

    /// <summary>Signs in as a new guest on the login screen, against the server stand-in, and goes on to the menu.</summary>
    public static void SignInAsGuest()
    {
        NewScene();
        var login = LoginScreen.Build(TestServer.Port);
        Xunit.Assert.True(StepUntil(() => login.mobileProviders.activeSelf));
        Click(login.adapters[0].transform.position);
        Xunit.Assert.True(StepUntil(() => UnityEngine.SceneManagement.SceneManager.loadedScene == "Menu"));
    }

    /// <summary>Steps until the condition holds or the seconds of real time pass.</summary>
    public static bool StepUntil(Func<bool> condition, float seconds = 5)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) return false;
            Engine.Step();
            System.Threading.Thread.Sleep(2);
        }
        return true;
    }
}

/// <summary>One server stand-in for the whole run, on a free port of 127.0.0.1.</summary>
public static class TestServer
{
    static GameServer server;

    public static int Port
    {
        get
        {
            if (server == null)
            {
                server = new GameServer(0);
                server.Start();
            }
            return server.Port;
        }
    }
}
