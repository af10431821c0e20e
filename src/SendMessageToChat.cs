/*
 * The full chat window for the chat idChat. Start subscribes to incoming messages, builds a row
 * for each stored message that belongs to this chat, and snaps to the bottom 0.1 s later. Each new
 * message appends an animated row and scrolls down only if the view is already near the bottom.
 * MessageToChat sends the trimmed input through Chat.SendMessage and clears the field. It adds no
 * row itself.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

using Sfs2X.Entities.Data;
using Sfs2X.Entities;
using Sfs2X.Extensions;

using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Logging;

public class SendMessageToChat : MonoBehaviour {

    public GameObject messageInstance;
    public RectTransform messagesTransform;
    public InputField inputMessageText;
    public ScrollRect scroll;

    public string idChat;

    void OnReciveMessage(Chat.Message message)
    {
        if (message.id == idChat)
        {
            ChatMessage mes = CreateMessage();
            mes.text.text = message.text;
            mes.level.text = message.level.ToString();
            mes.namePlayer.text = message.name;
            mes.login = message.login;
            mes.time.text = message.time;
            mes.lang = message.lang;
            mes.id = message.id;
            mes.isAnim = true;

            // The scroll is adjusted 0.1 s after the row is parented, not in the same call.
            Invoke("SetToLastMessage", 0.1f);
        }
    }

    /// <summary>
    /// Instantiates the template, parents it under messagesTransform and resets its scale to one.
    /// Callers fill in the fields right away, before the row's Start requests the photo for its
    /// login.
    /// </summary>
    ChatMessage CreateMessage()
    {
        var instance = Instantiate(messageInstance);
        var mes = instance.GetComponent<ChatMessage>();
        instance.GetComponent<RectTransform>().SetParent(messagesTransform);
        instance.GetComponent<RectTransform>().localScale = Vector3.one;

        return mes;
    }

    Text CreateMessageInput()
    {
        var instance = Instantiate(messageInstance);
        Text text = instance.GetComponent<ChatMessage>().text;
        instance.GetComponent<RectTransform>().SetParent(messagesTransform);

        return text;
    }

    /// <summary>
    /// Send message if intput field have text
    /// </summary>
    public void MessageToChat()
    {
        var message = inputMessageText.text.Trim();

        // Input that is empty or only whitespace sends nothing.
        if (message != string.Empty)
        {
            // Passes an empty string as the third argument, along with the user's login, name and
            // level.
            Chat.SendMessage(idChat, message, string.Empty, Users.User1.Login, Users.User1.Name, Stats.level);
            inputMessageText.text = string.Empty;
        }
    }

    void OnDestroy()
    {
        Chat.OnReciveMessage -= OnReciveMessage;
    }

    void SetToLastMessage()
    {
        // Snaps to the bottom only when content height minus the content's y position is under 50.
        // Otherwise the current scroll position is kept.
        if (messagesTransform.rect.height - messagesTransform.position.y < 50)
        {
            scroll.verticalNormalizedPosition = 0;
        }
    }

    void ForceSetToLastMessage()
    {
        // A vertical normalized position of 0 is the bottom of a ScrollRect.
        scroll.verticalNormalizedPosition = 0;
    }

    void Start()
    {
        Chat.OnReciveMessage += OnReciveMessage;

        var messages = Chat.GetMessages();

        foreach(var message in messages)
        {
            if(message.id == idChat)
            {
                var mes = CreateMessage();
                mes.text.text = message.text;
                mes.level.text = message.level.ToString();
                mes.namePlayer.text = message.name;
                mes.login = message.login;
                mes.time.text = message.time;
                mes.lang = message.lang;
                mes.id = message.id;
            }
        }

        // Unlike new messages, the initial load always scrolls to the bottom.
        Invoke("ForceSetToLastMessage", 0.1f);
    }

    void Update()
    {

    }
}
