/*
 * Trigger zone that marks a Player while its collider is inside, setting inVorota and, depending
 * on this zone's flags, leftVorota and/or rightVorota. On exit the same flags are cleared.
 */
using UnityEngine;

public class Vorota : MonoBehaviour {

    public bool leftVorota;
    public bool rightVorota;
    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.tag == "Player")
        {
            // Any object tagged "Player" must carry a Player component.
            Player player = collider.GetComponent<Player>();
            player.inVorota = true;
            if (leftVorota)
            {
                player.leftVorota = true;
            }
            if (rightVorota)
            {
                player.rightVorota = true;
            }
        }
    }


    void OnTriggerExit2D(Collider2D collider)
    {
        if (collider.tag == "Player")
        {
            Player player = collider.GetComponent<Player>();
            player.inVorota = false;
            if (leftVorota)
            {
                player.leftVorota = false;
            }
            if (rightVorota)
            {
                player.rightVorota = false;
            }
        }
    }
    
}
