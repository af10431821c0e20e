/*
 * On MouseDown, marks the game lost, leaves rooms and destroys a window.
 */
using UnityEngine;

public class LeaveGame : MonoBehaviour {

    public GameObject DestroyWin;

	void MouseDown()
    {
        Game.Instance.SetLose(true);
        Fox.Instance.LeaveRooms();
        DestroyObject(DestroyWin);
    }
}
