/*
 * Switches the attached NetObject between rigidbody-driven and position-lerped syncing. The isLerp
 * flag makes each switch apply only once until the opposite call. Trigger and collision contacts
 * become goal calls and sounds.
 */
using UnityEngine;
using UnityEngine.UI;
using Sfs2X.Entities.Data;

public class Shaiba : MonoBehaviour {

public NetObject netObj;

private Rigidbody2D rig;
private bool isLerp;

private void Awake()
{
    rig = gameObject.GetComponent<Rigidbody2D>();
}

public void SetLerp ()
{
    if (isLerp == false)
    {
        netObj.isRigidbody = false;
        netObj.isPosLerp = true;
        isLerp = true;

        // The "ShaibaToLerp" message is queued only when Session.GetTryMove() is true and
        // Config.isMotion is false.
        if (Session.GetTryMove() == true && Config.isMotion == false)
        {
            SFSObject data = new SFSObject ();
            data.PutUtfString ("CMD", "ShaibaToLerp");
            Net.AddSystemData (data);
        }
    }
}

public void SetRigidBody ()
{
    // This only undoes an earlier SetLerp, so repeated calls do nothing.
    if (isLerp == true)
    {
        netObj.isRigidbody = true;
        netObj.isPosLerp = false;
        isLerp = false;
    }
}

void OnTriggerEnter2D (Collider2D collider) {
    // A goal counts only when Game.Instance.isGoal is false; the DangerZone sound plays
    // regardless.
    if (Game.Instance.isGoal == false && Session.GetTryMove() == true)
    {
        if (collider.tag == "Vorota1" || collider.tag == "Vorota2")
        {
            if (collider.tag == "Vorota1")
                Game.Instance.Goal (false, true);
            
            if (collider.tag == "Vorota2")
                Game.Instance.Goal (true, false);
        }
    }

    if (collider.tag == "DangerZone")
    {
        Sound.Instance.PlaySound ("TimeEnd", 0.3f, false, true);
    }
}

void OnCollisionEnter2D (Collision2D collision) {
    // Speed 5 gives 0.5, then 0.35 after scaling; speeds of 10 or more cap at 0.7.
    float vol = Mathf.Clamp01 (rig.velocity.magnitude / 10);
    float newVol = vol * 0.7f / 1;

    if (collision.collider.tag == "Player")
    {
        Sound.Instance.PlaySound ("Player", newVol, false, true);
    }

    if (collision.collider.tag == "Border")
    {
        Sound.Instance.PlaySound ("Board", newVol, false, true);
    }
}

}//EOF Class
