/*
 * A button that switches Loc.DefaultLanguage between Russian and English. Russian, Ukrainian and
 * Belarusian all use the Russian icon. A click moves English to Russian and any of the other three
 * to English, and saves the new language's enum name, for example "English", under the "Language"
 * key. For any other language, neither the icon nor the click changes anything.
 */
using UnityEngine;

public class LanguageSettings : MonoBehaviour {

    public SpriteRenderer ico;
    public Sprite rus_ico;
    public Sprite eng_ico;

	// Use this for initialization
	void Start () {
        SetIcon();
	}

    void SetIcon()
    {
        switch (Loc.DefaultLanguage) 
        {
            case SystemLanguage.Russian:
                ico.sprite = rus_ico;
                break;
            case SystemLanguage.English:
                ico.sprite = eng_ico;
                break;
            case SystemLanguage.Ukrainian:
                ico.sprite = rus_ico;
                break;
            case SystemLanguage.Belarusian:
                ico.sprite = rus_ico;
                break;
        }
    }

    void MouseDown()
    {
        switch (Loc.DefaultLanguage)
        {
            case SystemLanguage.Russian:
                Loc.DefaultLanguage = SystemLanguage.English;
                Prefs.SetString("Language", Loc.DefaultLanguage.ToString());
                break;
            case SystemLanguage.English:
                Loc.DefaultLanguage = SystemLanguage.Russian;
                Prefs.SetString("Language", Loc.DefaultLanguage.ToString());
                break;
            case SystemLanguage.Ukrainian:
                Loc.DefaultLanguage = SystemLanguage.English;
                Prefs.SetString("Language", Loc.DefaultLanguage.ToString());
                break;
            case SystemLanguage.Belarusian:
                Loc.DefaultLanguage = SystemLanguage.English;
                Prefs.SetString("Language", Loc.DefaultLanguage.ToString());
                break;
        }

        SetIcon();
    }
}
