/*
 * Caches player photos by login and hands them out through OnGetPhoto. GetPhoto answers at once
 * from the cache, or else asks Fox for the photo, with Query keeping a second request for the same
 * login from going out. AddPhoto runs when the server reply arrives; it stores the sprite and
 * raises OnGetPhoto.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public static class PhotoCache
{
    public static Dictionary<string,Sprite> Photos = new Dictionary<string, Sprite>();

    public class Photo
    {
        public string PlayerLogin;
        public Sprite PlayerPhoto;

        public Photo(string login, Sprite sp)
        {
            PlayerLogin = login;
            PlayerPhoto = sp;
        }
    }
    public static Action<Photo> OnGetPhoto = (a) => { };
    private static List<string> Query = new List<string>();

    public static void GetPhotoCache(string login)
    {
        // Unlike GetPhoto, this never sends a request; a missing login does nothing.
        if (Photos.ContainsKey(login))
        {
            OnGetPhoto(new Photo(login, Photos[login]));
        }
    }


    public static void GetPhoto(string login)
    {
        if (login != null)
        {
            if (Photos.ContainsKey(login))
            {
                OnGetPhoto(new Photo(login, Photos[login]));
            }
            else if (!Query.Contains(login))
            {

                Query.Add(login);
                Fox.Instance.GetPhoto(login);

            }
        }
    }

    public static void AddPhoto(string login, Sprite sp)
    {

        if (!Photos.ContainsKey(login))
        {
            Query.Remove(login);
            Photos.Add(login, sp);
        }

        // Raised even when the login was already cached; in that case the dictionary keeps its
        // first sprite, but listeners receive the new one.
        OnGetPhoto(new Photo(login, sp));
    }
}
