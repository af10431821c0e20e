/*
 * One row in a chat list. Its creator fills in the texts and login before Start runs. Start
 * subscribes to photo replies, requests the sender's photo, and plays the "in" animation when
 * isAnim is set.
 */
using UnityEngine;
using UnityEngine.UI;

using Sfs2X;
using Sfs2X.Entities.Data;

public class ChatMessage : MonoBehaviour {

    public Image playerPhoto;
    public Text level;
    public Text namePlayer;
    public Text text;
    public Text time;

    public string login;
    public string lang;
    public string id;
    public bool isAnim;

    void Start()
    {
        PhotoCache.OnGetPhoto += OnGetPhoto;
        PhotoCache.GetPhoto(login);

        if(isAnim)
            GetComponent<Animator>().SetTrigger("in");
    }
	void OnGetPhoto(PhotoCache.Photo photo)
    {
        if(photo.PlayerLogin == login)
        {
            if(photo.PlayerPhoto != null)
            {
                // The photo texture is encoded to PNG and rebuilt into a sprite with
                // Tools.CreateSprite, using a 1.5f argument.
                playerPhoto.sprite = Tools.CreateSprite(photo.PlayerPhoto.texture.EncodeToPNG(), 1.5f, string.Empty);
            }

            // The handler detaches after the first matching reply, even a null one, so the
            // placeholder image stays.
            PhotoCache.OnGetPhoto -= OnGetPhoto;
        }
    }

    void OnDestroy()
    {
        PhotoCache.OnGetPhoto -= OnGetPhoto;
    }
}
