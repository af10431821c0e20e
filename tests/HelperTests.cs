/*
 * Exercises small scene helpers: the camera letterbox, sorting-layer and order setters, a texture
 * scratch pad, the named sound player and the formation editor that writes an XML file. Each test
 * builds an inactive scene with Host, sets fields, activates it and advances the engine with
 * Engine.Step or Engine.Run before reading the results, so values assigned before activation are
 * the ones the components start from.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using Xunit;

public class HelperTests
{
    [Fact]
    public void CameraRectLetterboxesKnownRatiosOnly()
    {
        // Each tuple is screen width, height, then the expected rect y and height; for 4:3 the
        // band is 0.75 tall and centred, (1 - 0.75) / 2 = 0.125, while 1920x1080 fills the whole
        // view.
        foreach (var (w, h, y, height) in new[] { (1024, 768, 0.125f, 0.75f), (1500, 1000, 0.0825f, 0.845f), (1600, 1000, 0.05f, 0.9f), (1920, 1080, 0f, 1f) })
        {
            // Host.NewScene resets the engine, so each CameraRect starts fresh and reads the
            // screen size set on the next line.
            var scene = Host.NewScene();
            (Screen.width, Screen.height) = (w, h);
            var rect = Host.Add<CameraRect>(scene, "Rect");
            scene.SetActive(true);
            Engine.Step();
            Assert.Equal((0f, y, 1f, height), (Camera.main.rect.x, Camera.main.rect.y, Camera.main.rect.width, Camera.main.rect.height));
        }

        // A new main camera gets the rect too; a second CameraRect goes away.
        Camera.main.tag = "Untagged";
        var next = new GameObject("Camera 2").AddComponent<Camera>();
        next.tag = "MainCamera";
        next.rect = new Rect(0, 0, 0.5f, 0.5f);
        var second = new GameObject("Rect 2").AddComponent<CameraRect>();
        Engine.Step();
        Assert.Equal(new Rect(0, 0, 1, 1), next.rect);
        // Unity's overloaded equality makes a destroyed component compare equal to null, which
        // Assert.Null would not see.
        Assert.True(second == null);
        (Screen.width, Screen.height) = (1920, 1080);
    }

    [Fact]
    public void LayerModeOrderZAndParentRotationSetTheirRenderers()
    {
        var scene = Host.NewScene();
        var layer = Host.Add<LayerMode>(scene, "Layer", typeof(SpriteRenderer));
        layer.layer = "UI";
        layer.order = 7;
        var low = Host.Add<OrderZ>(scene, "Low", typeof(SpriteRenderer));
        low.transform.localPosition = new Vector3(0, -2, 0);
        var flipped = Host.Add<OrderZ>(scene, "Flipped", typeof(SpriteRenderer));
        flipped.isFlip = true;
        flipped.transform.localPosition = new Vector3(0, -2, 0);
        var frozen = Host.Add<ParentRotation>(scene, "Frozen");
        frozen.freezRotation = true;
        frozen.transform.rotation = Quaternion.Euler(0, 0, 30);
        scene.SetActive(true);
        Engine.Step();
        var renderer = layer.GetComponent<SpriteRenderer>();
        Assert.Equal(("UI", 7), (renderer.sortingLayerName, renderer.sortingOrder));
        // Overwriting the order and stepping again shows LayerMode writes it back on later
        // updates, not only at start.
        renderer.sortingOrder = 1;
        Engine.Step();
        Assert.Equal(7, renderer.sortingOrder);
        // Both pieces stand at y = -2; the unflipped one gets 1080 minus the flipped one's order,
        // 756 against 324.
        Assert.Equal(1080 - 324, low.GetComponent<SpriteRenderer>().sortingOrder);
        Assert.Equal(324, flipped.GetComponent<SpriteRenderer>().sortingOrder);

        // Turning the parent by 90 degrees must leave the frozen child at its own 30 degrees of
        // world rotation.
        scene.transform.rotation = Quaternion.Euler(0, 0, 90);
        Engine.Step();
        Assert.Equal(30, frozen.transform.rotation.eulerAngles.z, 3);
    }

    [Fact]
    public void ScratchDrawsLinesAndDotsOnItsOwnCopy()
    {
        var scene = Host.NewScene();
        var field = new Texture2D(100, 50);
        var scratch = Host.Add<Scratch>(scene, "Field", typeof(SpriteRenderer));
        scratch.spr = scratch.GetComponent<SpriteRenderer>();
        scratch.spr.sprite = Sprite.Create(field, new Rect(0, 0, 100, 50), new Vector2(0.5f, 0.5f));
        // With this origin the asserted pixels fit x = (wx + 5) * 10 and y = 50 - (wy + 2.5) * 10,
        // so the line at wy = 0 from wx -2.5 to 2.5 covers x 25 to 75 on row 25.
        scratch.zero = new Vector2(-5, -2.5f);
        scene.SetActive(true);

        scratch.SetLine(new Vector2(-2.5f, 0), new Vector2(2.5f, 0));
        for (int x = 25; x <= 75; x++) Assert.Equal(50 / 255f, scratch.tex.GetPixel(x, 25).a, 3);
        Assert.Equal(0, scratch.tex.GetPixel(24, 25).a);
        Assert.Equal(0, scratch.tex.GetPixel(76, 25).a);
        // The sprite's source texture stays blank: drawing goes to scratch.tex, and the renderer
        // gets a new sprite named GeneratedSpritePole.
        Assert.Equal(0, field.GetPixel(50, 25).a);
        Assert.Equal("GeneratedSpritePole", scratch.spr.sprite.name);

        // A line a hundredth of a unit long marks one pixel, (50, 15), at full alpha, unlike the
        // 50/255 of the long line.
        scratch.SetLine(new Vector2(0, 1), new Vector2(0.01f, 1));
        Assert.Equal(1, scratch.tex.GetPixel(50, 15).a);
        Assert.Equal(0, scratch.tex.GetPixel(51, 15).a);

        // The dot at (-2, -1) maps to (30, 35) and fills a 2 by 2 block from there.
        scratch.SetPixel(new Vector2(-2, -1));
        foreach (var (x, y) in new[] { (30, 35), (31, 35), (30, 36), (31, 36) }) Assert.Equal(1, scratch.tex.GetPixel(x, y).r);
        Assert.Equal(0, scratch.tex.GetPixel(32, 35).a);
    }

    [Fact]
    public void SoundPlaysTracksAndStopsByName()
    {
        var scene = Host.NewScene();
        var sound = Host.Add<Sound>(scene, "Sound");
        // Two entries share the name Hit and both play; the unknown name Nothing adds none, giving
        // three tracks.
        sound.sounds.Add(new Sound.sound { name = "Hit", clip = AudioClip.Create("a", 22050, 1, 44100, false) });
        sound.sounds.Add(new Sound.sound { name = "Hit", clip = AudioClip.Create("b", 22050, 1, 44100, false) });
        sound.sounds.Add(new Sound.sound { name = "Crowd", clip = AudioClip.Create("c", 22050, 1, 44100, false) });
        scene.SetActive(true);
        sound.PlaySound("Hit");
        sound.PlaySound("Nothing");
        sound.PlaySound("Crowd", 0.3f, true);
        Engine.Step();
        Assert.Equal(3, sound.playSounds.Count);
        Assert.All(sound.playSounds, p => Assert.True(p.aus.isPlaying));
        Assert.Equal(0.3f, sound.playSounds.Find(p => p.nameSound == "Crowd").aus.volume);

        // Each clip is 22050 samples at 44100 Hz, half a second, so after 0.6 s only the looping
        // Crowd track is left.
        Engine.Run(0.6f);
        Assert.Single(sound.playSounds);
        sound.StopSound("Crowd");
        Engine.Step();
        Assert.Empty(sound.playSounds);
    }

    [Fact]
    public void BluePrintStoresAndSavesItsFormations()
    {
        // The formation file is read and written by a path relative to the working directory, so
        // the test moves into a temporary folder and restores the old directory in finally; Host's
        // assembly attribute keeps tests from running in parallel while this process-wide setting
        // is changed.
        var folder = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(folder, "Assets", "Resources"));
        File.WriteAllText(Path.Combine(folder, "Assets", "Resources", "positions.xml"), "<Positions><pos id=\"3\" pos=\"0\" x=\"1\" y=\"1\"/><pos id=\"7\" pos=\"1\" x=\"9\" y=\"9\"/></Positions>");
        var working = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(folder);
        try
        {
            var scene = Host.NewScene();
            Host.Add<Net>(scene, "Net");
            var piece = Host.Add<BluePrint>(scene, "Piece", typeof(NetObject));
            piece.netObj = piece.GetComponent<NetObject>();
            piece.id = 7;
            piece.positions = new Vector2[2];
            scene.SetActive(true);
            piece.transform.localPosition = new Vector3(-1.5f, 2, 0);
            piece.posI = 1;
            piece.set = true;
            // With set raised, the next step copies the local position into positions[posI].
            Engine.Step();
            Assert.Equal(new Vector2(-1.5f, 2), piece.positions[1]);

            piece.save = true;
            Engine.Step();
            piece.save = true;
            Engine.Step();
            var saved = XDocument.Load("Assets/Resources/positions.xml").Root.Elements().Select(e => string.Join(" ", e.Attributes().Select(a => a.Value)));
            // Saving twice leaves one row per id and slot: the file's old row for id 7 is
            // replaced, id 3 is kept, and the unset slot 0 saves as 0 0. Attributes come out as
            // id, pos, x, y.
            Assert.Equal(new[] { "3 0 1 1", "7 0 0 0", "7 1 -1.5 2" }, saved);
        }
        finally
        {
            Directory.SetCurrentDirectory(working);
        }
    }
}
