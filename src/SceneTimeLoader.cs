/*
 * Loads the Scene named in the inspector TimeToLoad seconds after Start, using Invoke by method
 * name.
 */
using UnityEngine;

using UnityEngine.SceneManagement;

public class SceneTimeLoader : MonoBehaviour {

    public float TimeToLoad;
    public string Scene;
	// Use this for initialization
	void Start () {
        Invoke("LoadScene", TimeToLoad);
	}

    void LoadScene()
    {
        SceneManager.LoadScene(Scene);
    }
}
