/*
 * Drives the login screen end to end against the shared local game server: connecting, signing in
 * as a guest or through the Facebook and Google singletons, rejecting a bad saved password,
 * logging out, syncing queued settings and caching player photos. Each test begins with Start,
 * which switches the language to English so the asserted messages are English, and steps the
 * engine until a scene name is loaded or the error object shows. Passing keepSettings keeps
 * PlayerPrefs from the earlier sign-in, which is how the second half of several tests checks the
 * automatic login.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LoginTests
{
    /// <summary>Steps the login screen until the condition holds; every message it showed, in order.</summary>
    static List<string> Run(LoginSystem login, Func<bool> until)
    {
        var shown = new List<string>();
        // Allows ten seconds instead of StepUntil's default five, and the failure text lists every
        // message seen so far.
        Assert.True(Host.StepUntil(() =>
        {
            // Only non-empty texts that differ from the last recorded one are added, so a message
            // shown over many steps appears once.
            if (login.message.text != "" && (shown.Count == 0 || shown[shown.Count - 1] != login.message.text)) shown.Add(login.message.text);
            return until();
        }, 10), "timed out after: " + string.Join(" | ", shown));
        return shown;
    }

    static LoginSystem Start(int port, bool keepSettings = false)
    {
        Host.NewScene(keepSettings);
        // Host.NewScene sets Russian; overriding it here makes the screen produce the English
        // texts the tests compare.
        Loc.DefaultLanguage = SystemLanguage.English;
        return LoginScreen.Build(port);
    }

    static void ClickProvider(LoginSystem login, string providerID)
    {
        // A click before the provider panel is shown would land on nothing, so it first waits for
        // the panel.
        Run(login, () => login.mobileProviders.activeSelf);
        Host.Click(Array.Find(login.adapters, a => a.providerID == providerID).transform.position);
    }

    static string PngFile(int width, int height)
    {
        var tex = new Texture2D(width, height);
        // Only row 0 is painted; the photo tests depend on the image's width and height.
        for (int x = 0; x < width; x++) tex.SetPixel(x, 0, new Color(1, 0, 0));
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
        File.WriteAllBytes(path, tex.EncodeToPNG());
        // A file URI lets the image be passed where a picture URL is expected.
        return new Uri(path).AbsoluteUri;
    }

    [Fact]
    public void ConnectShowsProvidersOrTheError()
    {
        var login = Start(TestServer.Port);
        var shown = Run(login, () => login.mobileProviders.activeSelf);
        Assert.Equal("Connected to the server", shown[shown.Count - 1]);
        Assert.False(login.errorObj.activeInHierarchy);

        // Port 1 is one where the test expects nothing to listen, so the connection fails and the
        // error object shows instead of the providers.
        login = Start(1);
        shown = Run(login, () => login.errorObj.activeInHierarchy);
        Assert.Equal("Cannot connect to the server", shown[shown.Count - 1]);
        Assert.False(login.mobileProviders.activeSelf);
    }

    [Fact]
    public void GuestRegistersThenLogsInByItself()
    {
        var login = Start(TestServer.Port);
        ClickProvider(login, "Guest");
        Run(login, () => SceneManager.loadedScene != null);
        Assert.Equal("Menu", SceneManager.loadedScene);
        string name = PlayerPrefs.GetString("Name");
        Assert.StartsWith("Guest ", name);
        Assert.StartsWith("guest_", PlayerPrefs.GetString("Login"));
        Assert.NotEqual("", PlayerPrefs.GetString("Password"));
        Assert.Equal("Guest", PlayerPrefs.GetString("ProviderID"));
        Assert.Equal(name, Users.User1.Name);

        // With the saved login kept, the screen signs in on its own: the provider panel never
        // shows and the guest adapter is not readied.
        login = Start(TestServer.Port, keepSettings: true);
        var shown = Run(login, () => SceneManager.loadedScene != null);
        Assert.Contains("Authorization: Guest", shown);
        Assert.False(login.mobileProviders.activeSelf);
        Assert.False(login.adapters[0].isReady);
        Assert.Equal(name, PlayerPrefs.GetString("Name"));
    }

    [Fact]
    public void FacebookRegistersWithSquaredPhotoThenLogsIn()
    {
        var login = Start(TestServer.Port);
        var id = Guid.NewGuid().ToString("N");
        // The account carries a 200 by 100 picture; the stored photo comes back 128 by 128.
        SA_Singleton<SPFacebook>.Instance.account = new FB_UserInfo { Id = id, FirstName = "Ann", PictureUrl = PngFile(200, 100) };
        ClickProvider(login, "Facebook");
        Run(login, () => SceneManager.loadedScene != null);
        Assert.Equal("fbID_" + id, PlayerPrefs.GetString("Login"));
        // The expected password is the MD5 of the login followed by a fixed salt string, in
        // uppercase hex as Convert.ToHexString writes it.
        var password = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes("fbID_" + id + "PASSWORD_SALT_PLACEHOLDER"));
        Assert.Equal(Convert.ToHexString(password), PlayerPrefs.GetString("Password"));
        Assert.Equal("Ann", PlayerPrefs.GetString("Name"));
        // The photo arrives after the menu loads, so the test steps until it is set.
        Assert.True(Host.StepUntil(() => Users.User1.Photo != null));
        Assert.Equal(128, Users.User1.Photo.texture.width);
        Assert.Equal(128, Users.User1.Photo.texture.height);

        login = Start(TestServer.Port, keepSettings: true);
        // The second run gives the same id with no picture; the login still goes through and keeps
        // Facebook as the provider.
        SA_Singleton<SPFacebook>.Instance.account = new FB_UserInfo { Id = id, FirstName = "Ann" };
        Run(login, () => SceneManager.loadedScene != null);
        Assert.Equal("Facebook", PlayerPrefs.GetString("ProviderID"));
    }

    [Fact]
    public void GoogleRegistersAndRefusalShowsTheError()
    {
        var login = Start(TestServer.Port);
        var id = Guid.NewGuid().ToString("N");
        SA_Singleton<GooglePlayManager>.Instance.account = new GooglePlayerTemplate { playerId = id, name = "Bob", hiResImageUrl = PngFile(64, 64) };
        ClickProvider(login, "Google");
        Run(login, () => SceneManager.loadedScene != null);
        Assert.Equal("gID_" + id, PlayerPrefs.GetString("Login"));
        Assert.Equal("Bob", PlayerPrefs.GetString("Name"));
        Assert.Equal("Google", PlayerPrefs.GetString("ProviderID"));

        // Nobody signed in to Google: the provider reports an error.
        login = Start(TestServer.Port);
        PlayerPrefs.SetString("ProviderID", "");
        // With no account the provider fails and the screen reports an authorization error.
        SA_Singleton<GooglePlayManager>.Instance.account = null;
        ClickProvider(login, "Google");
        var shown = Run(login, () => login.errorObj.activeInHierarchy);
        Assert.Equal("Authorization error", shown[shown.Count - 1]);

        // Connected before the player is loaded: an error too, not a wait.
        login = Start(TestServer.Port);
        Run(login, () => login.mobileProviders.activeSelf);
        ((GoogleLogin)Array.Find(login.adapters, a => a is GoogleLogin)).Connect(new GooglePlayConnectionResult());
        shown = Run(login, () => login.errorObj.activeInHierarchy);
        Assert.Equal("Authorization error", shown[shown.Count - 1]);
    }

    [Fact]
    public void WrongSavedPasswordShowsErrorAndProviders()
    {
        var login = Start(TestServer.Port);
        ClickProvider(login, "Guest");
        Run(login, () => SceneManager.loadedScene != null);

        login = Start(TestServer.Port, keepSettings: true);
        // Only the password is spoiled; login and provider from the guest run stay, so the
        // automatic sign-in is tried and rejected.
        PlayerPrefs.SetString("Password", "wrong");
        var shown = Run(login, () => login.errorObj.activeInHierarchy);
        Assert.Equal("Authorization error", shown[shown.Count - 1]);
        // The rejection clears ProviderID, brings back the provider panel, and loads no scene.
        Assert.Equal("", PlayerPrefs.GetString("ProviderID"));
        Assert.True(login.mobileProviders.activeSelf);
        Assert.Null(SceneManager.loadedScene);
    }

    [Fact]
    public void LogoutTellsProvidersDisconnectsAndLoadsLogin()
    {
        var login = Start(TestServer.Port);
        ClickProvider(login, "Guest");
        Run(login, () => SceneManager.loadedScene != null);
        // Marking Facebook as the provider and as logged in gives the Facebook logout something to
        // undo.
        PlayerPrefs.SetString("ProviderID", "Facebook");
        SA_Singleton<SPFacebook>.Instance.IsLoggedIn = true;

        // SceneRoot does not reset the engine, so the logout button is built on top of the
        // signed-in state.
        var scene = Host.SceneRoot();
        var logout = Host.Add<Logout>(scene, "Logout", typeof(Button), typeof(BoxCollider2D));
        logout.namePlayer = logout.gameObject.AddComponent<TextMesh>();
        logout.providersLogout = new Component[]
        {
            logout.gameObject.AddComponent<GuestLogout>(), logout.gameObject.AddComponent<FacebookLogout>(), logout.gameObject.AddComponent<GoogleLogout>(),
        };
        scene.SetActive(true);
        // Clearing the loaded scene name lets the later assertions tell when the logout loads a
        // scene.
        SceneManager.loadedScene = null;
        Engine.Step();
        // On activation the button shows the stored player name.
        Assert.Equal(PlayerPrefs.GetString("Name"), logout.namePlayer.text);

        Host.Click(logout.transform.position);
        Assert.False(SA_Singleton<SPFacebook>.Instance.IsLoggedIn);
        Assert.Equal("", PlayerPrefs.GetString("ProviderID"));
        Assert.False(Fox.Instance.isConnected);
        Assert.False(Fox.Instance.isLogin);
        // The Login scene loads only after a delay: not yet at 0.5 s, done by 1.1 s.
        Engine.Run(0.5f);
        Assert.Null(SceneManager.loadedScene);
        Engine.Run(0.6f);
        Assert.Equal("Login", SceneManager.loadedScene);
    }

    [Fact]
    public void SettingsGoUpOneAtATimeAndComeBackOnLogin()
    {
        var login = Start(TestServer.Port);
        // Four values are queued in Prefs while signed out, and the restart with kept settings
        // still holds all four.
        Prefs.SetInt("coins", 700);
        Prefs.SetString("selectedTeam", "Star Red");
        Prefs.SetFloat("volume", 0.5f);
        Prefs.SetInt("CountGames", 4);
        login = Start(TestServer.Port, keepSettings: true);
        Assert.Equal(4, Prefs.Instance.prefs.Count);
        ClickProvider(login, "Guest");
        var shown = Run(login, () => SceneManager.loadedScene != null);
        // They are sent one at a time: with four items the progress reads 25% after the first and
        // 75% after the third, and the queue ends empty.
        Assert.Contains("Synchronization: 25%", shown);
        Assert.Contains("Synchronization: 75%", shown);
        Assert.Empty(Prefs.Instance.prefs);

        // Another device: only the sign-in is kept locally, the rest comes from the server.
        var saved = new[] { PlayerPrefs.GetString("Login"), PlayerPrefs.GetString("Password") };
        // A fresh start clears everything, then only login, password and provider are put back, as
        // on a second device.
        login = Start(TestServer.Port);
        PlayerPrefs.SetString("Login", saved[0]);
        PlayerPrefs.SetString("Password", saved[1]);
        PlayerPrefs.SetString("ProviderID", "Guest");
        Run(login, () => SceneManager.loadedScene != null);
        Assert.Equal(700, PlayerPrefs.GetInt("coins"));
        Assert.Equal("Star Red", PlayerPrefs.GetString("selectedTeam"));
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("volume"));
        // The synced CountGames also shows up in Stats.countGames.
        Assert.Equal(4, Stats.countGames);
        Assert.Empty(Prefs.Instance.prefs);
    }

    [Fact]
    public void PhotoIsAskedOnceKeptAndAnnouncedToEveryListener()
    {
        // SignInAsGuest resets the scene and ends with the Menu scene loaded.
        Host.SignInAsGuest();
        // A fresh random login each run, so no earlier test has cached it.
        var login = "nobody_" + Guid.NewGuid().ToString("N");
        var scene = new GameObject("Lobby");
        scene.SetActive(false);
        var panels = new LobbyPlayer[2];
        for (int i = 0; i < 2; i++)
        {
            panels[i] = Host.Add<LobbyPlayer>(scene, "Panel" + i, typeof(Animator));
            panels[i].namePlayer = panels[i].gameObject.AddComponent<TextMesh>();
            panels[i].levelPlayer = Host.Add<TextMesh>(scene, "Level" + i);
            panels[i].levelObj = panels[i].levelPlayer.gameObject;
            panels[i].photoPlayer = panels[i].gameObject.AddComponent<SpriteRenderer>();
        }
        scene.SetActive(true);
        Engine.Step();
        int answers = 0;
        // The handler counts only announcements for this login and stays subscribed to the static
        // event after the test.
        PhotoCache.OnGetPhoto += photo => answers += photo.PlayerLogin == login ? 1 : 0;

        // Two panels ask before the answer: one request, one answer, kept in the cache.
        panels[0].SetInfo("Eve", 3, login);
        panels[1].SetInfo("Eve", 3, login);
        Assert.True(Host.StepUntil(() => PhotoCache.Photos.ContainsKey(login)));
        // Half a second without a second announcement shows the two panels' requests produced one
        // answer.
        Assert.False(Host.StepUntil(() => answers > 1, 0.5f));
        // Once cached, a request is announced straight away, before any step.
        PhotoCache.GetPhoto(login);
        Assert.Equal(2, answers);

        // A later sprite is announced but the first (none: nobody has that login) stays cached; both
        // panels heard the first answer and stopped listening.
        PhotoCache.AddPhoto(login, Host.BlankSprite());
        // The handler still counts the new sprite, but the cache keeps the first value.
        Assert.Equal(3, answers);
        Assert.Null(PhotoCache.Photos[login]);
        Assert.All(panels, p => Assert.Null(p.photoPlayer.sprite));
    }
}
