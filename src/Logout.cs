/*
 * Logs the player out. Each listed component receives a "Logout" message with the stored provider
 * ID, the saved ProviderID is cleared, the Fox connection is closed, and loadScene is loaded one
 * second later.
 */
using UnityEngine;

using UnityEngine.SceneManagement;

/// <summary>
/// Logout
/// </summary>
public class Logout : MonoBehaviour {

    public TextMesh namePlayer;
    public string providerID;

    public Component[] providersLogout;

    public string loadScene = "Login";

    void MouseDown()
    {
        foreach(var provider in providersLogout)
        {
            provider.SendMessage("Logout", providerID);
        }

        // Cleared on this device only; no record is queued for the server.
        Prefs.SetString("ProviderID", string.Empty, true);
        
        Fox.Instance.Disconnect();

        // Invoke looks the method up by its name string, so renaming Load would silently stop the
        // scene load.
        Invoke("Load", 1);
    }

    void Load()
    {
        SceneManager.LoadScene(loadScene);
    }

    void Start()
    {
        providerID = Prefs.GetString("ProviderID");
        namePlayer.text = Users.User1.Name;
    }
}
