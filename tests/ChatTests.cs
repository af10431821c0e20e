using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ChatTests
{
    /// <summary>The chat window with the message line prefab it copies.</summary>
    static SendMessageToChat Window(string id)
    {
        var prefab = Engine.Prefab(new GameObject("Message", typeof(RectTransform)));
        var line = prefab.AddComponent<ChatMessage>();
        prefab.AddComponent<Animator>();
        foreach (var part in new[] { "Photo", "Level", "Name", "Text", "Time" })
        {
            var child = new GameObject(part);
            child.transform.SetParent(prefab.transform);
            Engine.Prefab(child);
            // Photo gets an Image for playerPhoto; the other parts get a Text set by reflection,
            // Name into namePlayer and the rest into the field named by the lowercased part
            // (level, text, time), so renaming one of those fields makes GetField return null and
            // SetValue throw.
            if (part == "Photo") line.playerPhoto = child.AddComponent<Image>();
            else typeof(ChatMessage).GetField(part == "Name" ? "namePlayer" : part.ToLower()).SetValue(line, child.AddComponent<Text>());
        }
        var scene = Host.SceneRoot();
        var window = Host.Add<SendMessageToChat>(scene, "Chat", typeof(InputField), typeof(ScrollRect));
        window.messageInstance = prefab;
        window.messagesTransform = new GameObject("Lines", typeof(RectTransform)).GetComponent<RectTransform>();
        window.inputMessageText = window.GetComponent<InputField>();
        window.scroll = window.GetComponent<ScrollRect>();
        window.idChat = id;
        // Activating the root wakes the components, and one step runs the scene's first frame
        // before any input.
        scene.SetActive(true);
        Engine.Step();
        return window;
    }

    /// <summary>
    /// Counts only the copies placed under messagesTransform; the prefab sits outside it, and the
    /// stub's subtree walk includes inactive objects too.
    /// </summary>
    static ChatMessage[] Lines(SendMessageToChat window) => window.messagesTransform.GetComponentsInChildren<ChatMessage>();

    [Fact]
    public void TypedTextGoesToEveryoneAndComesBackAsALine()
    {
        Host.SignInAsGuest();

        var window = Window("general");
        window.inputMessageText.text = "   ";
        window.MessageToChat();
        Assert.Equal("   ", window.inputMessageText.text);
        window.inputMessageText.text = "  hello world  ";
        window.MessageToChat();
        // Sending clears the input at once, while the line only appears after later steps, so it
        // is waited for.
        Assert.Equal("", window.inputMessageText.text);
        Assert.True(Host.StepUntil(() => Lines(window).Length == 1));
        Engine.Step();
        var line = Lines(window)[0];
        Assert.Equal("hello world", line.text.text);
        Assert.Equal(Users.User1.Name, line.namePlayer.text);
        Assert.Equal(Stats.level.ToString(), line.level.text);
        Assert.Matches("^[0-9]{2}:[0-9]{2}$", line.time.text);
        Assert.Null(line.playerPhoto.sprite);
        Assert.Contains("in", line.GetComponent<Animator>().triggers);
        // The prefab's own animator has no triggers, so the "in" trigger went to the copy and the
        // prefab stays untouched.
        Assert.Empty(window.messageInstance.GetComponent<Animator>().triggers);
        Assert.Equal(0, window.scroll.verticalNormalizedPosition);

        // The sender's photo, when there is one, is copied into the line.
        PhotoCache.AddPhoto("chat_ann", Tools.CreateSprite(new Texture2D(8, 8).EncodeToPNG(), "ann"));
        Chat.AddMessage("general", "hi", "", "chat_ann", "Ann", 3);
        Engine.Step();
        Assert.Equal(8, Lines(window)[1].playerPhoto.sprite.texture.width);

        // A window opened later shows what is stored for its chat only.
        Chat.AddMessage("other", "elsewhere", "", "x", "X", 1);
        var again = Window("general");
        Assert.Equal(new[] { "hello world", "hi" }, System.Array.ConvertAll(Lines(again), l => l.text.text));
    }

    [Fact]
    public void ChatListEntryShowsTheLastMessageCutAtAWord()
    {
        var scene = Host.NewScene();
        var entry = Host.Add<ChatButtonMessage>(scene, "Entry", typeof(SpriteRenderer));
        entry.chatID = "list";
        entry.playerPhoto = entry.GetComponent<SpriteRenderer>();
        entry.playerName = Host.Add<TextMesh>(scene, "Name");
        entry.playerMessage = Host.Add<TextMesh>(scene, "Text");
        entry.defPlayerPhoto = Host.BlankSprite("default");
        scene.SetActive(true);
        Engine.Step();
        Assert.Equal("Написать сообщение", entry.playerMessage.text);

        PhotoCache.AddPhoto("list_ann", Host.BlankSprite("ann"));
        Chat.AddMessage("list", "Hello there my friend how are you", "", "list_ann", "Ann", 2);
        Assert.Equal("Ann", entry.playerName.text);
        // The 33-character text is cut after "my", at a word boundary, and "..." is added.
        Assert.Equal("Hello there my...", entry.playerMessage.text);
        Assert.Equal("ann", entry.playerPhoto.sprite.name);

        PhotoCache.AddPhoto("list_bob", null);
        Chat.AddMessage("list", "short", "", "list_bob", "Bob", 1);
        Assert.Equal("short", entry.playerMessage.text);
        // A null photo in the cache makes the entry fall back to defPlayerPhoto.
        Assert.Equal("default", entry.playerPhoto.sprite.name);
        Chat.AddMessage("elsewhere", "not this one", "", "x", "X", 1);
        Assert.Equal("Bob", entry.playerName.text);
    }

    [Fact]
    public void HistoryKeepsTheNewestHundred()
    {
        for (int i = 0; i < 105; i++) Chat.AddMessage("history", "m" + i, "", "h", "H", 1);
        var messages = Chat.GetMessages();
        Assert.Equal(100, messages.Count);
        Assert.Equal("m104", Chat.GetLastMessages("history").text);
        // 105 messages against a cap of 100 drop the oldest five, m0 to m4, so m5 is the oldest
        // kept.
        Assert.DoesNotContain(messages, m => m.text == "m4");
        Assert.Contains(messages, m => m.text == "m5");
    }
}
