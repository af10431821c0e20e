/*
 * Looks up display strings by id, in Russian or English, from a TextAsset named localization
 * loaded from Resources. The first Get call loads every loc element into a dictionary. The
 * language comes from DefaultLanguage, which is resolved once from the system language and a saved
 * Language pref, or set directly.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

public static class Loc {

    public struct s_loc
    {
        public string id;
        public string rus_st;
        public string eng_st;
    }

    /// <summary>
    /// Scratch entry reused for every element; because it is a struct, each Add stores its own
    /// copy.
    /// </summary>
    static s_loc l;


    static Dictionary<string, s_loc> localization;

    static SystemLanguage DefaultLanguage_;
    static bool isInitDefLanguage;
    /// <summary>
    /// Resolved lazily on first read: the system language, replaced by the saved Language pref when
    /// that pref names Russian or English. Any assignment marks it resolved, so later reads skip
    /// the pref.
    /// </summary>
    public static SystemLanguage DefaultLanguage {
        get {
            if (!isInitDefLanguage) {
                DefaultLanguage_ = Application.systemLanguage;
                string lang = Prefs.GetString("Language");
                if (lang == SystemLanguage.Russian.ToString()) {
                    DefaultLanguage_ = SystemLanguage.Russian;
                }
                if (lang == SystemLanguage.English.ToString()) {
                    DefaultLanguage_ = SystemLanguage.English;
                }
                isInitDefLanguage = true;
            }
            return DefaultLanguage_;
        }
        set {
            DefaultLanguage_ = value;
            isInitDefLanguage = true;
        } 
    }

    static bool isLoad;

    public static void load_localization()
    {
        localization = new Dictionary<string, s_loc> ();

        string xmlLoc = Resources.Load<TextAsset>("localization").ToString();
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;

        doc.LoadXml(xmlLoc);

        XmlTextReader reader = new XmlTextReader(new StringReader(xmlLoc));
        reader.XmlResolver = null;
        // Each loc element must carry id, rus and en attributes. A literal backslash-n in the text
        // becomes a newline, and a repeated id makes Add throw.
        while (reader.Read())
        {
            if(reader.Name == "loc")
            {
                string id = reader.GetAttribute("id");
                string rus = reader.GetAttribute("rus");
                string eng = reader.GetAttribute("en");
                l.id = id;
                l.rus_st = rus.Replace("\\n","\n");
                l.eng_st = eng.Replace("\\n", "\n");
                localization.Add(id,l);
            }

            isLoad = true;
        }
    }

    public static string Get(string id)
    {
        if (!isLoad) {
            load_localization();
        }

        string res = string.Empty;

        // An unknown id shows as a marker instead, e.g. id title gives -|title|-.
        if (!localization.ContainsKey(id)) {
            return "-|" + id + "|-";
        }
        // Belarusian, Ukrainian and Russian read the Russian text; every other language gets
        // English.
        switch (DefaultLanguage) {
            case SystemLanguage.Belarusian:
            case SystemLanguage.Russian:
            case SystemLanguage.Ukrainian:
            res = localization[id].rus_st;
            break;
            case SystemLanguage.English:
            res = localization[id].eng_st;
            break;
            default:
            res = localization[id].eng_st;
            break;                
        }

        return res;
    }


    public static string Get(string id,SystemLanguage language)
    {
        if (!isLoad) {
            load_localization();
        }

        string res = string.Empty;
        // Only Russian selects the Russian text here; other languages get English.
        switch (language) {
            
            case SystemLanguage.Russian:
            res = localization[id].rus_st;
            break;
            case SystemLanguage.English:
            res = localization[id].eng_st;
            break;
            default:
            res = localization[id].eng_st;
            break;
        }

        return res;
    }
}
