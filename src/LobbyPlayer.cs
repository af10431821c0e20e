/*
 * Shows one player's name, level and photo in the lobby. A Player1 slot fills itself from
 * Users.User1 at Start, and other slots wait for SetInfo. SetInfo asks PhotoCache for the photo,
 * and the reply is matched by login.
 */
using UnityEngine;

public class LobbyPlayer : MonoBehaviour {

    public enum ePlayer
    {
        none,
        Player1,
        Player2
    }

    public Animator anim;

    public TextMesh namePlayer;
    public GameObject levelObj;
    public TextMesh levelPlayer;


    

    public SpriteRenderer photoPlayer;

    public string login;

    public ePlayer Player = ePlayer.none;

    void Awake()
    {
        anim = GetComponent<Animator>();
    }

    public void SetInfo(string Name, int Level, string login)
    {
        namePlayer.text = Name;
        levelObj.SetActive(true);
        levelPlayer.text = Level.ToString();
        // The "find" trigger is set and the animator is then disabled in the same call.
        anim.SetTrigger("find");
        anim.enabled = false;

        this.login = login;

        // Only issues the request; the sprite arrives later through OnGetPhoto.
        PhotoCache.GetPhoto(login);
    }

    // Use this for initialization
    void Start ()
    {
        levelObj.SetActive(false);
        // Subscribes before Player1 calls SetInfo, so the reply to its own request is caught.
        PhotoCache.OnGetPhoto += OnGetPhoto;

        if (Player == ePlayer.Player1)
        {
            SetInfo(Users.User1.Name, Users.User1.Level, Users.User1.Login);
        }
    }

    void OnDestroy()
    {
        PhotoCache.OnGetPhoto -= OnGetPhoto;
    }

    void OnGetPhoto(PhotoCache.Photo photo)
    {
        // Replies for other logins are ignored. After the first matching reply this slot
        // unsubscribes, even when that reply carries no photo.
        if (photo.PlayerLogin == login)
        {
            if (photo.PlayerPhoto != null)
            {
                photoPlayer.sprite = photo.PlayerPhoto;
            }
            PhotoCache.OnGetPhoto -= OnGetPhoto;
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
	
	}
}
