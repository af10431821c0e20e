/*
 * Maps a team name to a sprite by searching three pairs of parallel arrays in turn: default,
 * flags, then premium. Player reaches it through the static instance set in Awake.
 */
using UnityEngine;

public class SkinCache : MonoBehaviour {

    public static SkinCache instance;

    public string[] NamesDef;
    public Sprite[] SkinsDef;

    public string[] NamesFlags;
    public Sprite[] SkinsFlags;

    public string[] NamesPremium;
    public Sprite[] SkinsPremium;

    /// <summary>
    /// The first name match wins, and the sprite at the same index is returned, or null if no table
    /// matches. Each Names array must line up with its Skins array index by index. A match whose
    /// sprite is null lets the search go on to the next table.
    /// </summary>
    public Sprite GetSkin(string name)
    {
        Sprite s = null;

        int index = 0;
        foreach (var item in NamesDef)
        {
            if(name == item)
            {
                s = SkinsDef[index];
                break;
            }   
            index++;
        }               

        if (s == null)
        {
            index = 0;
            foreach (var item in NamesFlags)
            {
                if (name == item)
                {
                    s = SkinsFlags[index];
                    break;
                }
                index++;
            }
        }

        if (s == null)
        {
            index = 0;
            foreach (var item in NamesPremium)
            {
                if (name == item)
                {
                    s = SkinsPremium[index];
                    break;
                }
                index++;
            }
        }
        

        return s;
    }

    void Awake()
    {
        instance = this;
    }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
