/*
 * Decides at startup whether to continue to the next scene or show an update prompt. It fetches a
 * number from urlToCheck and compares it with version. After pauseInSec seconds, Next either loads
 * SceneToLoad or instantiates the update window.
 */
using UnityEngine;
using System.Collections;

public class CheckUpdate : MonoBehaviour
{

    public GameObject prefabUpdateWindow;
    public string urlToCheck;
    public int version;

    public bool normalVersion = false;
    public int pauseInSec;

	public string SceneToLoad;
	
	void Start ()
	{
	    // Starts true so a failed or empty request still ends in loading the scene.
	    normalVersion = true;
        StartCoroutine(LoadConfig(urlToCheck));
	}

    IEnumerator LoadConfig(string url)
    {
        WWW www = new WWW(url);
        yield return www;

        // An empty or non-numeric response keeps normalVersion true. Only a number greater than
        // version opens the update window.
        if (www.text != string.Empty)
        {
            int latest;
            if (int.TryParse(www.text, out latest) && latest > version)
            {
                normalVersion = false;
            }
        }
        Invoke("Next", pauseInSec);
    }

    void Next()
    {
        if (normalVersion)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(SceneToLoad);
        }
        else
        {
            Instantiate(prefabUpdateWindow);
        }

    }

}
