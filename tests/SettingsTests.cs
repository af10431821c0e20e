/*
 * Checks, in a new scene, that clicking the language button switches a localized label and the
 * button's icon between Russian and English and stores the choice in PlayerPrefs, and that an
 * unknown text id comes back wrapped in a marker.
 */
using UnityEngine;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void LanguageButtonSwitchesTextsAndIsSaved()
    {
        var scene = Host.NewScene();
        var language = Host.Add<LanguageSettings>(scene, "Language", typeof(Button), typeof(BoxCollider2D));
        language.ico = language.gameObject.AddComponent<SpriteRenderer>();
        language.rus_ico = Host.BlankSprite("rus");
        language.eng_ico = Host.BlankSprite("eng");
        var label = Host.Add<TextLocalization>(scene, "Label", typeof(TextMesh));
        label.local_id = "Купить";
        scene.SetActive(true);
        // One engine step lets the new components run before the label text and icon are read.
        Engine.Step();
        Assert.Equal("Купить", label.GetComponent<TextMesh>().text);
        Assert.Equal("rus", language.ico.sprite.name);

        Host.Click(language.transform.position);

        Assert.Equal(SystemLanguage.English, Loc.DefaultLanguage);
        Assert.Equal("English", PlayerPrefs.GetString("Language"));
        Assert.Equal("Buy", label.GetComponent<TextMesh>().text);
        Assert.Equal("eng", language.ico.sprite.name);

        // A second click brings the Russian text back, so the button toggles between the two
        // languages.
        Host.Click(language.transform.position);
        Assert.Equal("Купить", label.GetComponent<TextMesh>().text);
    }

    [Fact]
    public void UnknownTextIdShowsItsMarker()
    {
        Host.NewScene();
        Assert.Equal("-|nothing|-", Loc.Get("nothing"));
    }
}
