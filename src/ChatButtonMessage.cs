/*
 * Previews the latest message of one chat on a button. Start subscribes to the chat and photo
 * events, shows the last stored message for chatID, and requests the sender's photo. Incoming
 * messages for the same chat replace the preview. OnDestroy removes both handlers.
 */
using UnityEngine;

using Sfs2X.Entities.Data;

public class ChatButtonMessage : MonoBehaviour {

    public string chatID;
    public SpriteRenderer playerPhoto;
    public TextMesh playerName;
    public TextMesh playerMessage;
    public Sprite defPlayerPhoto;

    /// <summary>
    /// Holds the login of the last shown sender. Photo replies for any other login are ignored.
    /// </summary>
    string login;

    // Use this for initialization
    void Start () {
        Chat.OnReciveMessage += OnReciveMessage;
        PhotoCache.OnGetPhoto += OnGetPhoto;

        playerName.text = string.Empty;
        playerMessage.text = Loc.Get("Написать сообщение");

        var message = Chat.GetLastMessages(chatID);

        if(message != null)
        {
            playerName.text = message.name;
            // Long text is cut with Tools.TruncateLongStringAtWord, using a limit of 20 and an
            // "..." suffix.
            playerMessage.text = Tools.TruncateLongStringAtWord(message.text, 20, "...");
            login = message.login;
            PhotoCache.GetPhoto(login);
        }
    }

    void OnDestroy()
    {
        Chat.OnReciveMessage -= OnReciveMessage;
        PhotoCache.OnGetPhoto -= OnGetPhoto;
    }

    void OnGetPhoto(PhotoCache.Photo photo)
    {
        if(photo.PlayerLogin == login)
        {
            playerPhoto.sprite = photo.PlayerPhoto;

            // A reply with no photo falls back to the default sprite, so a previous sender's photo
            // does not stay on screen.
            if(photo.PlayerPhoto == null)
            {
                playerPhoto.sprite = defPlayerPhoto;
            }
        }
    }

    /// <summary>
    /// A new message in this chat updates the name and text and requests the new sender's photo.
    /// </summary>
    void OnReciveMessage(Chat.Message message)
    {
        if(message.id == chatID)
        {
            playerName.text = message.name;
            playerMessage.text = Tools.TruncateLongStringAtWord(message.text, 20, "...");
            login = message.login;
            PhotoCache.GetPhoto(login);
        }
    }

    // Update is called once per frame
    void Update () {
	
	}
}
