/*
 * Plays named sound effects by spawning a one-off 2D AudioSource object per call. Each object is
 * tagged with a PlayAtPoint component that carries the sound name. PlaySound looks names up in the
 * sounds list, and StopSound stops every playSounds entry whose name matches. PlaySound2DPoint
 * works like PlaySound2D without an instance, so its object is not parented under Sound.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Sound : MonoBehaviour {

    public static Sound Instance;

    [Serializable]
    public class sound
    {
        public AudioClip clip;
        public string name;
    }

    public List<sound> sounds;

    public List<PlayAtPoint> playSounds;

    /// <summary>
    /// Plays every entry with that name, so duplicates overlap and an unknown name plays nothing.
    /// </summary>
    public void PlaySound(string name, float volume = 0.5f, bool loop = false, bool randomPitch = false)
    {
        foreach (var item in sounds)
        {
            if(item.name == name)
            {
                PlaySound2D(name, item.clip, volume, loop, randomPitch);
            }
        }
    }

    public void StopSound(string name)
    {
        foreach (var item in playSounds)
        {
            if(item.nameSound == name)
            {
                item.aus.Stop();
            }
        }
    }

	void Awake ()
    {
        Instance = this;
    }

    public void PlaySound2D(string name, AudioClip clip, float volume = 0.5f, bool loop = false, bool randomSpeed = false)
    {
        // Each call makes a new GameObject named after the sound. spatialBlend 0 makes it 2D, and
        // random pitch falls in 0.75 to 1.25.
        AudioSource aus = new GameObject(name).AddComponent<AudioSource>().GetComponent<AudioSource>();
		aus.volume = volume;
		aus.clip = clip;
        aus.spatialBlend = 0;
        aus.loop = loop;
        aus.transform.parent = gameObject.transform;
        if (randomSpeed)
            aus.pitch = 1 + UnityEngine.Random.Range(-0.25f, 0.25f);
        aus.Play();

        PlayAtPoint pa = aus.gameObject.AddComponent<PlayAtPoint>();
        // The name stored here is what StopSound compares against.
        pa.nameSound = name;
    }

    public static void PlaySound2DPoint(string name, AudioClip clip, float volume = 0.5f, bool loop = false, bool randomSpeed = false)
    {
        AudioSource aus = new GameObject(name).AddComponent<AudioSource>().GetComponent<AudioSource>();
        aus.volume = volume;
        aus.clip = clip;
        aus.spatialBlend = 0;
        aus.loop = loop;
        if (randomSpeed)
            aus.pitch = 1 + UnityEngine.Random.Range(-0.25f, 0.25f);
        aus.Play();

        PlayAtPoint pa = aus.gameObject.AddComponent<PlayAtPoint>();
        pa.nameSound = name;        
    }
}
