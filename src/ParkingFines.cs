/*
 * Assigns pieces to free parking slots of their own side and releases them. Parking starts the
 * piece's teleport animation, stores the slot position in player.teleportPos and marks the slot
 * taken. The one-argument form also reports the move through Net. The form with reciveID only
 * accepts a slot with that ID and sends nothing. UnParking frees the piece's slot and reports that
 * through Net.
 */
using UnityEngine;
using System.Collections.Generic;
using Sfs2X.Entities.Data;

public class ParkingFines : MonoBehaviour {

    public static ParkingFines Instance;

    void Awake()
    {
        Instance = this;
    }

    public List<ParkingFine> parkings = new List<ParkingFine>();

    /// <summary>
    /// Stops at the first free slot of the piece's side. If a teleport is already pending, that
    /// slot is left untouched and the piece's current position is returned; otherwise the slot's
    /// localPosition is returned.
    /// </summary>
    public Vector3 Parking(Player player)
    {
        Vector3 pos = player.transform.position;
        foreach (var item in parkings)
        {
            if (item.player == null && player.type == item.type)
            {
                if (!player.isAnimTeleportCheck)
                {
                    pos = item.transform.localPosition;
                    player.GetComponent<Animator>().SetTrigger("teleport");
                    player.isAnimTeleportCheck = true;
                    player.teleportPos = pos;
                    item.player = player;
                    var data = new SFSObject();
                    data.PutUtfString("CMD", "ParkingFine");
                    data.PutUtfString("ID", player.GetComponent<NetObject>().SendID);
                    data.PutUtfString("ParkinID", item.sentID);
                    Net.AddSystemData(data);
                }
               
                break;
            }
        }
        return pos;
    }

    /// <summary>
    /// Same search as Parking, but only a slot whose reciveID matches qualifies.
    /// </summary>
    public Vector3 Parking(Player player, string reciveID)
    {
        Vector3 pos = player.transform.position;
        foreach (var item in parkings)
        {
            if (item.player == null && player.type == item.type && item.reciveID == reciveID)
            {
                if (!player.isAnimTeleportCheck)
                {
                    pos = item.transform.localPosition;
                    player.GetComponent<Animator>().SetTrigger("teleport");
                    player.isAnimTeleportCheck = true;
                    player.teleportPos = pos;
                    item.player = player;
                }

                break;
            }
        }
        return pos;
    }

    /// <summary>
    /// Tolerates null and does nothing if the piece holds no slot.
    /// </summary>
    public void UnParking(Player player)
    {
        if (player != null)
        {
            foreach (var item in parkings)
            {
                if (item.player == player)
                {
                    var data = new SFSObject();
                    data.PutUtfString("CMD", "UnParking");
                    data.PutUtfString("ID", player.GetComponent<NetObject>().SendID);
                    Net.AddSystemData(data);

                    item.player = null;
                    break;
                }
            }
        }
    }
}
