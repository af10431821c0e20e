/*
 * Fills the attached TextMesh and UI Text, whichever are present, with the localized string for
 * local_id, wrapped in the before and after texts. Start converts a literal backslash-n in those
 * texts to newlines and renders once. Update renders again whenever Loc.DefaultLanguage differs
 * from the language last used.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextLocalization : MonoBehaviour {

    public string local_id;

    SystemLanguage lang;

    public string addBeforeText;
    public string addAfterText;

    // Use this for initialization
    void Start () {


        if (addAfterText != null)
        {
            addAfterText = addAfterText.Replace("\\n", "\n");
        }

        if (addBeforeText != null)
        {
            addBeforeText = addBeforeText.Replace("\\n", "\n");
        }

        if (GetComponent<TextMesh>() != null)
        {
            GetComponent<TextMesh>().text = addBeforeText + Loc.Get(local_id) + addAfterText;
        }

        if (GetComponent<Text>() != null)
        {
            GetComponent<Text>().text = addBeforeText + Loc.Get(local_id) + addAfterText;
        }

        // Recorded after rendering, so Update only redraws on a later language change.
        lang = Loc.DefaultLanguage;
    }
	
	// Update is called once per frame
	void Update () {
        if(Loc.DefaultLanguage != lang)
        {
            lang = Loc.DefaultLanguage;
            if (GetComponent<TextMesh>() != null)
            {
                GetComponent<TextMesh>().text = addBeforeText + Loc.Get(local_id) + addAfterText;
            }

            if (GetComponent<Text>() != null)
            {
                GetComponent<Text>().text = addBeforeText + Loc.Get(local_id) + addAfterText;
            }
        }
	}
}
