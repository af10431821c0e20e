/*
 * A preset phrase button that raises OnMessage with its text when clicked.
 */
using UnityEngine;

public class MessageInChat : MonoBehaviour {

    public string text;

    /// <summary>
    /// The empty default lambda lets a click fire safely with no subscribers.
    /// </summary>
    public System.Action<string> OnMessage = (x) => { };
    
    void MouseDown()
    {
        OnMessage(text);
    }
}
