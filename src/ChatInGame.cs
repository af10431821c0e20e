/*
 * A quick-phrase chat panel for a match. Each MessageInChat button reports its phrase here. The
 * phrase is shown in the local player's balloon, the panel closes, and in online mode a
 * "MessageInGame" object carrying the phrase is queued through Net.AddSystemData.
 * SetMessagePlayer2 shows the other player's phrase in the second balloon. Clicking the component
 * itself toggles the panel.
 */
using UnityEngine;

using System.Collections.Generic;
using Sfs2X.Entities.Data;

public class ChatInGame : MonoBehaviour {

    public static ChatInGame Instance;

    public GameObject content;
    public Animator baloon1;
    public Animator baloon2;
    public TextMesh textMessage1;
    public TextMesh textMessage2;
    public List<MessageInChat> messages;

    bool isShow;

    void Awake()
    {
        // The static Instance is overwritten on every Awake, so the most recently awakened panel
        // receives SetMessagePlayer2 calls.
        Instance = this;
    }

	void Start () {
        foreach (var message in messages)
        {
            // Handlers are attached in Start and removed in OnDestroy.
            message.OnMessage += OnMessage;
        }

        isShow = false;
        content.SetActive(false);
	}

    void OnDestroy()
    {
        foreach (var message in messages)
        {
            message.OnMessage -= OnMessage;
        }
    }

    void OnMessage(string message)
    {
        // Only the local display is localized. The unlocalized phrase is sent, and
        // SetMessagePlayer2 localizes it on the receiving side.
        textMessage1.text = Loc.Get(message);
        baloon1.SetTrigger("show");

        Hide();

        if (Session.IsOnlineMode())
        {
            SFSObject data = new SFSObject();
            data.PutUtfString("CMD", "MessageInGame");
            data.PutUtfString("Message", message);

            Net.AddSystemData(data);
        }
    }

    public void SetMessagePlayer2(string message)
    {
        textMessage2.text = Loc.Get(message);
        baloon2.SetTrigger("show");
    }

    void Show()
    {
        isShow = true;
        content.SetActive(true);
    }

    void Hide()
    {
        isShow = false;
        content.SetActive(false);
    }

    void MouseDown()
    {
        if(isShow)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    // Update is called once per frame
    void Update () {
	
	}
}
