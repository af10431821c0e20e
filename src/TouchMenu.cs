/*
 * Shows a pop-up over a tapped piece with a reverse-shot button and, while the current side has
 * uses left, a mega-shot button. While open it registers its layer with Config. A click on a
 * button sends RevertShot or MegaShot by name to the stored piece. Any click closes the menu and
 * unregisters the layer. Each side starts with three mega shots, and MegaShotUsed takes one away.
 */
using UnityEngine;

public class TouchMenu : MonoBehaviour {

	public int layer;

	public bool isRegistered;
	public GameObject revertObj;
	public GameObject forceObj;

    Component toSend;

    
	/// <summary>
	/// Unregisters first, so repeated calls leave a single registration.
	/// </summary>
	void Register() {
		if (isRegistered) UnRegister ();

		Config.RegisterLayer (layer);
		isRegistered = true;
	}

	void UnRegister() {
		if (isRegistered) {
			Config.UnRegisterLayer (layer);
			// The hide animation plays only when the menu was open.
			anim.SetTrigger ("hide");
		}
			
		isRegistered = false;
	}

    public Animator anim;

    public TextMesh countText;
    public int count1 = 3;
    public int count2 = 3;

    public void SetObject(Component obj)
    {
        toSend = obj;
        Register();
        anim.SetTrigger("show");
        transform.position = obj.transform.position;
   
        // The mega button appears only while the current side's count is above zero.
        if (Session.CurrentPlayer == Player.eType.Player1)
        {
            if (count1 <= 0)
                forceObj.SetActive(false);
            else
                forceObj.SetActive(true);
            countText.text = count1.ToString();
        }
        if (Session.CurrentPlayer == Player.eType.Player2)
        {
            if (count2 <= 0)
                forceObj.SetActive(false);
            else
                forceObj.SetActive(true);
            countText.text = count2.ToString();
        }
    }

    public void MegaShotUsed()
    {
        if (Session.CurrentPlayer == Player.eType.Player1)
        {
            count1--;
        }
        if (Session.CurrentPlayer == Player.eType.Player2)
        {
            count2--;
        }
    }

	public void Hide() {
        toSend = null;
		UnRegister ();
	}

	// Update is called once per frame
	void Update () {
		
		// Reacts only while this menu's layer is active in Config.
		if (Input.GetMouseButtonDown (0) && Config.GetActiveLayer (layer)) {
			RaycastHit2D[] hits = Physics2D.RaycastAll(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector3.forward);
			for(int i = 0; i < hits.Length; i++) {
				if(hits[i].collider != null) {
                    if (hits[i].collider.gameObject == revertObj)
                    {
                        toSend.SendMessage("RevertShot");
                        Hide();
                    }
                    if (hits[i].collider.gameObject == forceObj)
                    {
                        toSend.SendMessage("MegaShot");
                        Hide();
                    }
				}
			}

			// A click that hit neither button still closes the menu.
			if (toSend != null) {
				Hide ();
			}
		}
		
	}
}
