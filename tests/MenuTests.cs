/*
 * Exercises the menu scene's components against a stubbed engine. Each test builds a fresh scene
 * with Host, assigns the components' fields by hand while the scene is inactive, then activates it
 * and steps frames with Engine before reading the shown text and the saved PlayerPrefs. Clicks and
 * drags go through Host.Click and Engine.Mouse, so the components react as they would to input.
 * Shared statics such as Stats.coins, EnergyTab.timeToNextTimer and the energy timers carry over
 * between steps, and the tests depend on that.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests
{
    [Fact]
    public void MainMenuPanelShowsPlayerAndGivesFirstRunCoinsOnce()
    {
        var scene = Host.NewScene();
        // With 120 total experience, the panel is expected to show level 2 and a bar at 10 of 70
        // points.
        PlayerPrefs.SetInt("totalExp", 120);
        Users.User1.SetInfo("Ann", 2, "menu_ann");
        PhotoCache.AddPhoto("menu_ann", Host.BlankSprite("ann"));
        var panel = Host.Add<StatInMainMenu>(scene, "Panel");
        panel.expLine = new GameObject("Line");
        panel.level = Host.Add<TextMesh>(scene, "Level");
        panel.namePlayer = Host.Add<TextMesh>(scene, "Name");
        panel.playerPhoto = Host.Add<SpriteRenderer>(scene, "Photo");
        scene.SetActive(true);
        Engine.Step();
        Assert.Equal("2", panel.level.text);
        Assert.Equal(10f / 70f, panel.expLine.transform.localScale.x, 4);
        Assert.Equal("Ann", panel.namePlayer.text);
        Assert.Equal("ann", panel.playerPhoto.sprite.name);
        // The first start in a fresh scene is expected to add the first-run coins, for 3000 in
        // all.
        Assert.Equal(3000, Stats.coins);

        // The second scene is built without Host.NewScene, so saved state stays and the gift must
        // not be paid again.
        Engine.Reset();
        scene = new GameObject("Menu");
        scene.SetActive(false);
        panel = Host.Add<StatInMainMenu>(scene, "Panel");
        panel.expLine = new GameObject("Line");
        // Level and name share one TextMesh because only the coin balance is checked in this pass.
        panel.level = panel.namePlayer = Host.Add<TextMesh>(scene, "Text");
        panel.playerPhoto = Host.Add<SpriteRenderer>(scene, "Photo");
        scene.SetActive(true);
        Engine.Step();
        Assert.Equal(3000, Stats.coins);
    }

    /// <summary>
    /// Adds an energy tab to an inactive scene, activates it and runs one frame so its start logic
    /// has run before the caller asserts.
    /// </summary>
    static EnergyTab Energy(GameObject scene)
    {
        var tab = Host.Add<EnergyTab>(scene, "Energy");
        tab.energyText = Host.Add<TextMesh>(scene, "Count");
        tab.time = Host.Add<TextMesh>(scene, "Time");
        scene.SetActive(true);
        Engine.Step();
        return tab;
    }

    [Fact]
    public void EnergyStartsFullAndComesBackOnePointPerTimer()
    {
        // One recovery period of 1800 seconds, which the expected timer values below are multiples
        // of.
        EnergyTab.timeToNextTimer = 1800;
        var tab = Energy(Host.NewScene());
        // A fresh scene starts with full energy (5 of 5), and no recovery timer exists while
        // energy is full.
        Assert.Equal(5, Stats.energy);
        Assert.Equal(1000, Stats.coins);
        Assert.Equal("5/5", tab.energyText.text);
        Assert.Null(Timer.Instance.GetTimer("Energy_0"));

        Stats.energy -= 2;
        // Losing 2 points queues two chained timers, 1800 and 3600 seconds out, and the clock
        // counts down to the nearest one.
        Engine.Run(1.1f);
        Assert.Equal("3/5", tab.energyText.text);
        Assert.Equal("29:59", tab.time.text);
        var first = Timer.Instance.GetTimer("Energy_0");
        var second = Timer.Instance.GetTimer("Energy_1");
        Assert.Equal(1800, first.GetSeconds(), 0);
        Assert.Equal(3600, second.GetSeconds(), 0);
        Assert.Null(Timer.Instance.GetTimer("Energy_2"));

        // Spent again: the new point comes one period after the last running one.
        Stats.energy -= 1;
        Engine.Run(1.1f);
        // The third point waits behind the 3600-second timer, so it ends near 3 × 1800 = 5400
        // seconds, less the time already run.
        Assert.InRange(Timer.Instance.GetTimer("Energy_2").GetSeconds(), 5398, 5400);

        // Kept in Prefs, so the timers go on after a restart.
        EnergyTab.timeToNextTimer = 4000;
        // Energy_0 is set to zero so it has already run out when the restarted scene loads; that
        // point comes back, taking energy from 2 to 3 while Energy_1 survives.
        Timer.Instance.AddTimer("Energy_0", 0);
        tab = Energy(Host.NewScene(keepSettings: true));
        Assert.Equal(3, Stats.energy);
        Assert.NotNull(Timer.Instance.GetTimer("Energy_1"));

        // A new timer in the free slot 0 ends after Energy_1, which is shown, then Energy_2; past an hour as hh:mm:ss.
        Stats.energy -= 1;
        Engine.Run(1.1f);
        Assert.Equal("59:59", tab.time.text);
        // With Energy_1 gone, the nearest timer is Energy_2, about 5400 seconds from its start.
        // Only the prefix is checked because the last digit depends on frame timing.
        Timer.Instance.RemoveTimer("Energy_1");
        Engine.Run(1.1f);
        Assert.StartsWith("01:29:5", tab.time.text);

        // Above the maximum, the count is shown on its own, without "/5".
        Stats.energy = 7;
        Engine.Run(1.1f);
        Assert.Equal("7", tab.energyText.text);
        // Restores the static period so later tests see the default.
        EnergyTab.timeToNextTimer = 1800;
    }

    [Fact]
    public void CoinsTabShowsBalanceAndChange()
    {
        var scene = Host.NewScene();
        // The tab's static last-shown balance starts at 0, so the first frame reports the whole
        // balance as a change.
        CoinsTab.coins = 0;
        Stats.coins = 1500;
        var tab = Host.Add<CoinsTab>(scene, "Coins", typeof(Animator));
        tab.anim = tab.GetComponent<Animator>();
        tab.coinsText = Host.Add<TextMesh>(scene, "Balance");
        tab.coinsAddRemove = Host.Add<TextMesh>(scene, "Change");
        scene.SetActive(true);
        Engine.Step();
        // Thousands are split by a space, while the change text is shown without the separator.
        Assert.Equal("1 500", tab.coinsText.text);
        Assert.Equal("+1500", tab.coinsAddRemove.text);

        Stats.coins -= 200;
        Engine.Step();
        Assert.Equal("1 300", tab.coinsText.text);
        Assert.Equal("-200", tab.coinsAddRemove.text);
        // Each change fires one trigger: "add" for the first rise and "remove" for the drop.
        Assert.Equal(new[] { "add", "remove" }, tab.anim.triggers);
    }

    [Fact]
    public void SoundButtonFlipsAndSavesTheSound()
    {
        var scene = Host.NewScene();
        var sound = Host.Add<SoundSettings>(scene, "Sound", typeof(Button), typeof(BoxCollider2D), typeof(SpriteRenderer));
        sound.spr = sound.GetComponent<SpriteRenderer>();
        sound.soundON = Host.BlankSprite("on");
        sound.soundOFF = Host.BlankSprite("off");
        scene.SetActive(true);
        Engine.Step();
        // With no saved sound setting, the button starts showing the off sprite.
        Assert.Equal("off", sound.spr.sprite.name);

        // Each click flips the saved "sound" value, the listener volume and the sprite together.
        Host.Click(sound.transform.position);
        Assert.Equal(1, PlayerPrefs.GetInt("sound"));
        Assert.Equal(1, AudioListener.volume);
        Assert.Equal("on", sound.spr.sprite.name);

        Host.Click(sound.transform.position);
        Assert.Equal(0, PlayerPrefs.GetInt("sound"));
        Assert.Equal(0, AudioListener.volume);
        Assert.Equal("off", sound.spr.sprite.name);
    }

    /// <summary>
    /// Builds a shop card at x so that clicks on different cards don't overlap. The aim, time and
    /// force star rows share one array of five objects, because only the card's state and prefs are
    /// asserted.
    /// </summary>
    static CardShop Card(GameObject scene, string name, float x, CardShop.eType type)
    {
        var card = Host.Add<CardShop>(scene, name, typeof(Button), typeof(BoxCollider2D), typeof(SpriteRenderer));
        card.transform.localPosition = new Vector3(x, 0, 0);
        card.type = type;
        card.button = card.GetComponent<Button>();
        card.buttonSPR = card.GetComponent<SpriteRenderer>();
        card.SelectButton = Host.BlankSprite("select");
        card.SelectedButton = Host.BlankSprite("selected");
        card.NameText = Host.Add<TextMesh>(scene, "Name");
        card.CostText = Host.Add<TextMesh>(scene, "Cost");
        card.buttonText = Host.Add<TextMesh>(scene, "ButtonText");
        var stars = new GameObject[5];
        for (int i = 0; i < 5; i++) stars[i] = new GameObject("Star");
        // Shared star array.
        card.teamConfig.aims = card.teamConfig.times = card.teamConfig.forces = stars;
        card.teamConfig.skin = Host.Add<SpriteRenderer>(scene, "Skin");
        card.teamConfig.Name = name;
        card.positionConfig.Name = name;
        return card;
    }

    [Fact]
    public void ShopBuysThenSelectsTeams()
    {
        var scene = Host.NewScene();
        Host.Add<SkinCache>(scene, "Skins");
        Stats.coins = 6000;
        var red = Card(scene, "Star Red", -3, CardShop.eType.Team);
        red.teamConfig.Aim = 2; red.teamConfig.Force = 1; red.teamConfig.Time = 3;
        var blue = Card(scene, "Star Blue", 0, CardShop.eType.Team);
        blue.isFree = true;
        var gold = Card(scene, "Gold", 3, CardShop.eType.Team);
        gold.teamConfig.Aim = 5; gold.teamConfig.Force = 5; gold.teamConfig.Time = 5;
        scene.SetActive(true);
        Engine.Step();
        // Red's cost is shown with the thousands space, while the free card shows the free label
        // in place of a price.
        Assert.Equal("5 000", red.CostText.text);
        Assert.Equal("Бесплатно", blue.CostText.text);
        // Gold costs more than the 6000 coins, so its button is disabled and clicking it neither
        // charges nor buys.
        Assert.True(gold.button.isDisable);

        Host.Click(gold.transform.position);
        Assert.Equal(6000, Stats.coins);
        Assert.False(gold.isBuy);

        Analytics.events.Clear();
        // The first click on an unbought card charges 5000, records buyTeam_<name> = 1, logs one
        // analytics event and switches the label to select.
        Host.Click(red.transform.position);
        Assert.Equal(1000, Stats.coins);
        Assert.Equal(1, PlayerPrefs.GetInt("buyTeam_Star Red"));
        Assert.Equal(new[] { "Team: Name=Star Red" }, Analytics.events);
        Assert.Equal("Выбрать", red.buttonText.text);

        // The second click selects the team: it saves the name and Time stat, copies the config
        // into User1, and disables the button.
        Host.Click(red.transform.position);
        Assert.Equal("Star Red", PlayerPrefs.GetString("selectedTeam"));
        Assert.Equal(3, PlayerPrefs.GetInt("selectedTeamTime"));
        Assert.Equal("Star Red", Users.User1.Team.Name);
        Assert.Equal(2, Users.User1.Team.Aim);
        Assert.Equal("Выбрано", red.buttonText.text);
        Assert.True(red.button.isDisable);

        // Selecting the free card needs no purchase and charges nothing, and it clears red's
        // selected state.
        Host.Click(blue.transform.position);
        Assert.Equal("Star Blue", PlayerPrefs.GetString("selectedTeam"));
        Assert.Equal(1000, Stats.coins);
        Assert.Equal("Выбрать", red.buttonText.text);
        Assert.False(red.button.isDisable);
    }

    [Fact]
    public void ShopBuysThenSelectsPositionsById()
    {
        var scene = Host.NewScene();
        Stats.coins = 500;
        var wide = Card(scene, "Wide", -3, CardShop.eType.Position);
        wide.cost = 400;
        wide.positionConfig.ID = 2;
        var basic = Card(scene, "Basic", 0, CardShop.eType.Position);
        basic.isFree = true;
        scene.SetActive(true);
        Engine.Step();
        // The free card is shown as selected before any click.
        Assert.Equal("Выбрано", basic.buttonText.text);

        // Costs 400 of the 500 coins, leaving 100. Selecting then saves the position's ID (2), not
        // its name.
        Host.Click(wide.transform.position);
        Assert.Equal(1, PlayerPrefs.GetInt("buyPosition_Wide"));
        Assert.Equal(100, Stats.coins);
        Host.Click(wide.transform.position);
        Assert.Equal(2, PlayerPrefs.GetInt("selectedPosition"));
        Assert.Equal("Выбрать", basic.buttonText.text);
    }

    [Fact]
    public void ScrollLaysOutItemsAndDragsWithinLimits()
    {
        var scene = Host.NewScene();
        var scroll = Host.Add<Scroll>(scene, "Scroll");
        // With padding 1 and width 4, each item's center is padding + width/2 = 3, then 3 + 5k for
        // the k-th item, so 3, 8, 13, 18, 23.
        scroll.padding = 1;
        scroll.minTouchY = -1;
        scroll.maxTouchY = 1;
        var items = new ScrolElement[5];
        for (int i = 0; i < 5; i++)
        {
            items[i] = Host.Add<ScrolElement>(scroll.gameObject, "Item" + i);
            items[i].Width = 4;
        }
        scene.SetActive(true);
        Engine.Step();
        Assert.Equal(new[] { 3f, 8f, 13f, 18f, 23f }, Array.ConvertAll(items, e => e.transform.localPosition.x));
        // Half the view width is 5 × 1920 / 1080 ≈ 8.889, so the expected max seek is 23 − 17.778
        // + 2.5 ≈ 7.722.
        float half = 5f * 1920 / 1080;
        Assert.Equal(23 - 2 * half + 2.5f, scroll.maxSeekX, 3);

        // A drag outside the band does nothing.
        Drag(new Vector2(0, 3), new Vector2(-2, 3));
        Engine.Run(0.5f);
        Assert.Equal(0, scroll.seekX);

        Drag(new Vector2(0, 0), new Vector2(-2, 0));
        // A 2-unit drag to the left moves seekX by at least 2, and every item shifts left by
        // seekX.
        Assert.True(scroll.seekX >= 2);
        Assert.Equal(3 - scroll.seekX, items[0].transform.localPosition.x, 3);

        // The fling goes on after the release and stops at either end.
        Engine.Run(3);
        Assert.Equal(scroll.maxSeekX, scroll.seekX);
        Assert.Equal(3 - scroll.maxSeekX, items[0].transform.localPosition.x, 3);
        // A long drag to the right is clamped at seekX 0, which puts the first item back at 3.
        Drag(new Vector2(0, 0), new Vector2(20, 0));
        Engine.Run(3);
        Assert.Equal(0, scroll.seekX);
        Assert.Equal(3, items[0].transform.localPosition.x, 3);
    }

    /// <summary>
    /// Press, move and release on three separate frames, so the scroll sees a full drag and then a
    /// release.
    /// </summary>
    static void Drag(Vector2 from, Vector2 to)
    {
        Engine.Mouse(from, true);
        Engine.Step();
        Engine.Mouse(to, true);
        Engine.Step();
        Engine.Mouse(to, false);
        Engine.Step();
    }

    /// <summary>
    /// Builds the statistics panel in a scene that keeps PlayerPrefs, so the counts set just before
    /// the call are the ones shown.
    /// </summary>
    static StatInStats Statistics()
    {
        var scene = Host.NewScene(keepSettings: true);
        var stats = Host.Add<StatInStats>(scene, "Stats");
        stats.userPhoto = Host.Add<SpriteRenderer>(scene, "Photo");
        stats.NamePlayer = Host.Add<TextMesh>(scene, "Name");
        stats.LevelPlayer = Host.Add<TextMesh>(scene, "Level");
        stats.Goals = Host.Add<TextMesh>(scene, "Goals");
        stats.Wins = Host.Add<TextMesh>(scene, "Wins");
        stats.Games = Host.Add<TextMesh>(scene, "Games");
        stats.EXP = Host.Add<TextMesh>(scene, "Exp");
        stats.expLine = new GameObject("Line").transform;
        scene.SetActive(true);
        Engine.Step();
        return stats;
    }

    [Fact]
    public void StatisticsShowWinRateAndItsLabel()
    {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("CountGoals", 1234);
        PlayerPrefs.SetInt("CountGames", 9);
        PlayerPrefs.SetInt("CountWins", 7);
        PlayerPrefs.SetInt("totalExp", 120);
        var stats = Statistics();
        Assert.Equal("1 234", stats.Goals.text);
        Assert.Equal("9", stats.Games.text);
        // 7 wins of 9 games gives 77.7%, shown as 77, so the percentage is truncated. The label
        // after it depends on that rate.
        Assert.Equal("7 (77%) Сильный", stats.Wins.text);
        Assert.Equal("2", stats.LevelPlayer.text);
        Assert.Equal("10 / 70", stats.EXP.text);
        Assert.Equal(10f / 70f, stats.expLine.localScale.x, 4);

        // Against 9 games these give 55%, 66%, 88% and 100%, each expected to fall in a different
        // label band.
        foreach (var (wins, label) in new[] { (5, "Новичок"), (6, "Опытный"), (8, "Профи"), (9, "Несокрушимый") })
        {
            PlayerPrefs.SetInt("CountWins", wins);
            Assert.EndsWith("%) " + label, Statistics().Wins.text);
        }

        // With no wins, or with zero games (which would make a rate undefined), only the win count
        // is shown.
        PlayerPrefs.SetInt("CountWins", 0);
        Assert.Equal("0", Statistics().Wins.text);
        PlayerPrefs.SetInt("CountGames", 0);
        PlayerPrefs.SetInt("CountWins", 3);
        Assert.Equal("3", Statistics().Wins.text);
    }

    /// <summary>
    /// Builds a game opener with a bid of 500, 3 goals, 1 energy and layer 2. Online mode pairs
    /// with the blitz type, local with the two-player type.
    /// </summary>
    static OpenGame Opener(GameObject scene, bool online)
    {
        var open = Host.Add<OpenGame>(scene, "Open", typeof(Button), typeof(BoxCollider2D));
        open.button = open.GetComponent<Button>();
        open.typeGame = online ? Session.eType.blitz : Session.eType.vs2players;
        open.isOnlineMode = online;
        open.bid = 500; open.goals = 3; open.energy = 1; open.layer = 2;
        open.prizeText = Host.Add<TextMesh>(scene, "Prize");
        open.goalsText = Host.Add<TextMesh>(scene, "Goals");
        open.entryText = Host.Add<TextMesh>(scene, "Entry");
        open.energyText = Host.Add<TextMesh>(scene, "EnergyCost");
        open.onlineText = Host.Add<TextMesh>(scene, "Online");
        return open;
    }

    [Fact]
    public void OpenGameShowsTermsAndConfiguresTheMatch()
    {
        var scene = Host.NewScene();
        PlayerPrefs.SetInt("coins", 400);
        PlayerPrefs.SetInt("energy", 3);
        var open = Opener(scene, false);
        scene.SetActive(true);
        Engine.Step();
        // The expected prize of 1 000 is twice the 500 bid.
        Assert.Equal("Приз: 1 000", open.prizeText.text);
        Assert.Equal("3", open.goalsText.text);
        Assert.Equal("500", open.entryText.text);
        Assert.Equal("1", open.energyText.text);
        // 400 coins is below the 500 bid, so the button is disabled and a click loads no scene.
        Assert.True(open.button.isDisable);
        Host.Click(open.transform.position);
        Assert.Null(SceneManager.loadedScene);

        PlayerPrefs.SetInt("coins", 600);
        // The opener re-reads the coins each frame, so raising them to 600 enables it without a
        // rebuild.
        Engine.Step();
        Assert.False(open.button.isDisable);
        Host.Click(open.transform.position);
        Assert.Equal("Game", SceneManager.loadedScene);
        Assert.Equal(Session.eType.vs2players, Session.InstanceType);
        // The click copies bid, goals, layer and energy into Session before loading the game
        // scene.
        Assert.Equal((500, 3, 2, 1), (Session.bidCoins, Session.goals, Session.layer, Session.bidEnergy));
    }

    [Fact]
    public void OnlineOpenGameShowsPlayersOfItsLayer()
    {
        Host.SignInAsGuest();
        // A second client joins a room on layer 77, and the opener on the same layer should count
        // it.
        using var waiting = new Peer(77);
        Assert.True(Host.StepUntil(() => waiting.sfs.JoinedRooms.Count > 0));

        var scene = new GameObject("Menu");
        scene.SetActive(false);
        var open = Opener(scene, true);
        open.layer = 77;
        scene.SetActive(true);
        Engine.Step();
        // "-" is shown until the first count arrives from the server.
        Assert.Equal("Играют: -", open.onlineText.text);
        Assert.True(Host.StepUntil(() => open.onlineText.text != "Играют: -"));
        Assert.Equal("Играют: 1", open.onlineText.text);
    }

    [Fact]
    public void VersionCheckOpensUpdateWindowOrLoadsTheScene()
    {
        var file = Path.GetTempFileName();
        // Only a version above the local 4 opens the update window. An equal version, an empty
        // answer and an HTML error page all go on to the scene.
        foreach (var (answer, opens) in new[] { ("5", true), ("4", false), ("", false), ("<html>Not Found</html>", false) })
        {
            File.WriteAllText(file, answer);
            var scene = Host.NewScene();
            var window = Engine.Prefab(new GameObject("UpdateWindow"));
            var check = Host.Add<CheckUpdate>(scene, "Check");
            // Served from a temp file through a file URI.
            check.urlToCheck = new Uri(file).AbsoluteUri;
            check.version = 4;
            check.pauseInSec = 1;
            check.SceneToLoad = "Login";
            check.prefabUpdateWindow = window;
            scene.SetActive(true);
            Func<int> windows = () => Array.FindAll(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "UpdateWindow").Length;
            // Waits for either outcome, then checks that the other one did not happen.
            Assert.True(Host.StepUntil(() => SceneManager.loadedScene != null || windows() > 0));
            Assert.Equal(opens ? null : "Login", SceneManager.loadedScene);
            Assert.Equal(opens ? 1 : 0, windows());
        }
    }

    [Fact]
    public void SceneTimeLoaderLoadsAfterItsTime()
    {
        var scene = Host.NewScene();
        var loader = Host.Add<SceneTimeLoader>(scene, "Loader");
        loader.TimeToLoad = 2;
        loader.Scene = "Login";
        scene.SetActive(true);
        // At 1.9 of 2 seconds nothing has loaded yet, and after 2.1 seconds the scene has loaded.
        Engine.Run(1.9f);
        Assert.Null(SceneManager.loadedScene);
        Engine.Run(0.2f);
        Assert.Equal("Login", SceneManager.loadedScene);
    }
}
