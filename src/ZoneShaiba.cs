/*
 * Tracks every collider overlapping this trigger zone except its own player's and judges from them
 * whether the zone is a valid spot for the puck. Show and Hide set the animator trigger only when
 * the visible state actually changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class ZoneShaiba : MonoBehaviour {

    public Animator anim;
    public GameObject player;

    public bool isShow;
    public List<Collider2D> colliders = new List<Collider2D>();
    void OnTriggerStay2D(Collider2D collider)
    {
        // OnTriggerStay2D runs every physics step while colliders overlap; the Contains check
        // keeps each collider listed only once.
        if (collider.gameObject != player && !colliders.Contains(collider))
        {
            colliders.Add(collider);
        }
    }

    void OnTriggerExit2D(Collider2D collider)
    {
        if (colliders.Contains(collider))
        {
            colliders.Remove(collider);
        }
    }

    /// <summary>
    /// Проверяет возможность установки щайбы в зону
    /// </summary>
    public bool IsShaibaInZone()
    {
        print(colliders.Count);
        bool isInZone = false;

        bool borderIs = false;
        bool playerIs = false;
        bool shaibaIs = false;
        #region NULL
        foreach (var collider in colliders)
        {
            // Any collider tagged Border, Vorota1 or Vorota2 rules the zone out at once.
            if (collider.tag == "Border" || collider.tag == "Vorota1" || collider.tag == "Vorota2")
            {
                borderIs = true;
            }
        }

        if (!borderIs)
        {
            foreach (var collider in colliders)
            {
                if (collider.tag == "Player")
                {
                    // A player counts only when it is closer than 1.4 units, so one at 1.5 units
                    // does not block the zone.
                    if (Vector2.Distance(transform.position, collider.transform.position) < 1.4f)
                    {
                        playerIs = true;
                    }                    
                }
                if (collider.tag == "Shaiba")
                {
                    shaibaIs = true;
                }
            }


            // The result is true only with a puck present and no near player. For example, a puck
            // and a player at 2 units give true, while a player at 1 unit gives false.
            if (!playerIs)
            {
                if (shaibaIs)
                {
                    isInZone = true;
                }
            }
        }
        #endregion
        return isInZone;
    }

    public void Show()
    {
        if (!isShow)
        {
            anim.SetTrigger("Show");
            isShow = true;
        }
    }

    public void Hide()
    {
        if (isShow)
        {
            anim.SetTrigger("Idle");
            isShow = false;
        }
    }

    public void Clear()
    {
        // Forgets all tracked colliders; any that still overlap are added again on the next
        // OnTriggerStay2D.
        colliders.Clear();
    }

}
