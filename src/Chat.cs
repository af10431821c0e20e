/*
 * Keeps an in-memory chat history shared by the whole game and passes outgoing messages to the
 * server. Server replies are unpacked into a Message and appended to the list. Listeners are told
 * through OnReciveMessage, and then the oldest entry is dropped once more than 100 are held.
 * Outgoing text is packed into an SFSObject under the same keys and handed to Fox.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public static class Chat
{

    public class Message
    {
        public string id;
        public string text;
        public string lang;
        public string login;
        public string name;
        public string time;
        public int level;

        public Message(string id, string text, string lang, string login, string name, int level)
        {
            this.id = id;
            this.text = text;
            this.lang = lang;
            this.login = login;
            this.name = name;
            this.level = level;
            // The time stamp is the local clock as two-digit hour and minute, so 9:05 becomes
            // "09:05".
            this.time = DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00");
        }
    }
    /// <summary>
    /// Starts as an empty lambda so it can be invoked without a null check; listeners attach with
    /// +=.
    /// </summary>
    public static Action<Message> OnReciveMessage = (a) => { };

    private static List<Message> messages = new List<Message>();
    public static void AddMessage(string id, string text, string lang, string login, string name, int level)
    {
        var message = new Message(id, text, lang, login, name, level);
        messages.Add(message);   
        // Listeners run before trimming, so for that moment the list can hold 101 entries; since
        // each call adds one, removing one keeps the count at 100.
        OnReciveMessage(message);
        if (messages.Count > 100)
        {
            messages.RemoveAt(0);
        }
    }

    public static void AddMessage(Sfs2X.Entities.Data.SFSObject obj)
    {
        // These keys must match the ones SendMessage writes.
        AddMessage(obj.GetUtfString("id"), obj.GetUtfString("text"), obj.GetUtfString("lang"), obj.GetUtfString("login"), obj.GetUtfString("name"), obj.GetInt("level"));
       
    }

    public static void SendMessage(string id, string text, string lang, string login, string name, int level)
    {
        Sfs2X.Entities.Data.SFSObject Params = new Sfs2X.Entities.Data.SFSObject();
        Params.PutUtfString("id", id);
        Params.PutUtfString("text", text);
        Params.PutUtfString("lang", lang);
        Params.PutUtfString("login", login);
        Params.PutUtfString("name", name);
        Params.PutInt("level", level);
        // Nothing is added locally here; the message reaches the list only when the server's
        // "Chat" reply comes back through AddMessage(SFSObject).
        Fox.Instance.SendMessageToChat(Params);
    }

    public static List<Message> GetMessages()
    {
        // Returns the live list rather than a copy, so callers see later additions and trims.
        return messages;
    }
    

    public static Message GetLastMessages(string id)
    {
        Message message = null;
        if (messages.Count > 0)
        {
            // Searching from the end gives the newest message with that id, or null when none
            // matches.
            message = messages.LastOrDefault(mess => mess.id == id);
        }

        return message;
    }
}
