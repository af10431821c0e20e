/*
 * Destroys its GameObject once its AudioSource stops playing. While Sound.Instance exists, it is
 * listed in playSounds from Start until destruction.
 */
using UnityEngine;

public class PlayAtPoint : MonoBehaviour {

    public bool isPlay;

    public AudioSource aus;

    public string nameSound;

    void Start () {
        isPlay = true;
        aus = GetComponent<AudioSource>();
        if (Sound.Instance != null)
        {
            Sound.Instance.playSounds.Add(this);
        }
    }

    void OnDestroy()
    {   
        if (Sound.Instance != null)
        {
            Sound.Instance.playSounds.Remove(this);
        }
    }

    // Update is called once per frame
    void Update () {
	    // Clearing isPlay keeps the object alive after playback.
	    if(isPlay && !aus.isPlaying)
        {
            Destroy(gameObject);
        }
    }
}
