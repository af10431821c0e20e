/*
 * Parking slot data: allowed side, current occupant and two network IDs.
 */
using UnityEngine;

public class ParkingFine : MonoBehaviour
{
    public Player.eType type = Player.eType.None;
    public Player player;

    public string sentID;
    public string reciveID;
}
