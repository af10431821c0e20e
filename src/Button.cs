using UnityEngine;

/// <summary>
/// A pressable object: a click on its collider sends MouseDown to its scripts unless it is disabled.
/// </summary>
public class Button : MonoBehaviour
{
    public bool isDisable;

    void OnMouseDown()
    {
        if (!isDisable)
        {
            SendMessage("MouseDown");
        }
    }
}
